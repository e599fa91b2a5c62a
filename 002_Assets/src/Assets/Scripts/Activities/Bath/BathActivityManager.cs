/*
 * Runs a bath mini-game. Clicking a starter object locks the environment, loads the owned bath
 * toys and moves the character into the tub behind a screen transition. From then on the pointer,
 * soap, towel, foam bottle and toys drive character animations through input callbacks and tween
 * callbacks. Every character action goes through TryAction, whose shared timestamp
 * m_lastActionTime acts both as a cooldown and as the idle clock read by the ActivityUpdate
 * coroutine. Suds are pooled between m_sudsInUse and m_sudsUnused. EndActivity undoes the setup:
 * it unsubscribes the input handlers, destroys the toy instances and restores the objects to their
 * cached rest poses.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BathActivityManager : ActivityManager
{
	/// <summary>
	/// Clicking any of these calls StartActivity. They are hidden once the bath begins and shown
	/// again when it ends.
	/// </summary>
	public PressableObject[] m_activiyStarters;
	/// <summary>
	/// Clicking any of these calls EndActivity. They are shown two seconds into the bath and hidden
	/// again on exit.
	/// </summary>
	public PressableObject[] m_activiyEnders;
	public Camera m_activityCamera;

	public Transform m_characterSpot;

	public Transform m_exitSpot;

	public Animator m_waterAnimator;
    public Animator m_tapWaterAnimator;
    public Transform m_waterLevel;

    public Animator m_towel;
    /// <summary>
    /// Overwritten in Start with the towel's scene pose. Release and exit tween or snap the towel
    /// back to this pose.
    /// </summary>
    public Vector3 m_towelPosition;
    public Vector3 m_towelEuler;

    public Transform m_dropSplashTransform;
	public Transform m_bathtubLimitLeft;
	public Transform m_bathtubLimitRight;

    public Transform m_soapTransform;
    /// <summary>
    /// Rest pose captured in Start. The soap returns here after each release or soap action, and on
    /// exit.
    /// </summary>
    private Vector3 m_soapPosition;
    private Vector3 m_soapAngles;

    public Transform m_toy;
    public Transform m_toyFallingPosition;
    public Transform m_toyDropPosition;
    public Recipient m_toyRecipient;

    /// <summary>
    /// Holds the toy objects instantiated in StartActivity, not prefab assets. BringToyBoat picks
    /// m_toy from this list, and EndActivity destroys each entry.
    /// </summary>
    private List<GameObject> m_toyPrefabs = new List<GameObject>();

    /// <summary>
    /// Target pose of the floating toy. MoveToyPivotRoutine shifts it temporarily, and
    /// m_toyRestPosition keeps the original so that exit can restore it.
    /// </summary>
    private Vector3 m_toyPosition;
    private Vector3 m_toyRestPosition;
    private Vector3 m_toyEuler;

    /// <summary>
    /// Suds currently shown on the character. The unused list is a pool that AddSud takes from
    /// before it instantiates a new one.
    /// </summary>
    private List<Transform> m_sudsInUse = new List<Transform>();
    private List<Transform> m_sudsUnused = new List<Transform>();
    public Transform m_sudPrefab;
    /// <summary>
    /// Minimum world distance between the newest sud and a new one, so a slow drag does not stack
    /// suds on one spot.
    /// </summary>
    private float m_sudMinSpacing = 0.3f;

    public ParticleSystem m_bubblesParticleSystem;

	public Spawner m_bathBubbleSpawner;

	public AudioSource m_bubblesAudioSource;
	public AudioSource m_diveAudioSource;
	public AudioSource m_splashAudioSource;
	public AudioSource m_pickUpToyAudioSource;
	public AudioSource m_toyAudioSource;
	public AudioSource m_putDownToyAudioSource;
    public AudioSource m_tapLoopAudioSource;
    public AudioSource m_tubBubblesAudioSource;

    [SerializeField]
    private string m_backgroundSound = null;

    [SerializeField]
    private StringItemReference m_beginActivityString = null;

    [SerializeField]
    private StringItemReference m_endActivityString = null;

    [SerializeField]
    private GameObject m_bubbleBathObject = null;

    [SerializeField]
	private List<TweenScale> m_bathFoam;
    
	private CharacterBehaviour m_character;
	private ScreenTransitionManager m_screenTransition;

	private bool m_started;

	/// <summary>
	/// Serves two purposes. TryAction refuses to run while Time.time is below it, and
	/// ActivityUpdate counts idle time from it.
	/// </summary>
	private float m_lastActionTime;
	private float m_lastPressTime;
	private bool m_rubbing;
    private bool m_rubbingSoap;
    private bool m_rubbingHitCharacter;
    private bool m_rubbingCharacter;
    private bool m_removingBubble;
    private bool m_playingToy;
    private bool m_pickingToy;
    private bool m_droppedToy;
    private float m_toyPressTime;

    private Vector2 m_pressPosition = new Vector2();
	/// <summary>
	/// Replaced in Start by 5% of the screen height in pixels (54 on a 1080-pixel screen).
	/// BathRelease uses it to tell a tap from a drag.
	/// </summary>
	private float m_clickDistanceThreshold = 100;

    private Color m_bubbleColor = Color.white;
    /// <summary>
    /// Kept so that the previous foam click handler can be removed before a new one captures a
    /// different bubble bath item.
    /// </summary>
    private PressableObject.PressableObjectDelegate m_useFoam;

	/// <summary>
	/// Wires one toy instance's drag events. Pressing starts a pick-up. Clicking either drops the
	/// toy back into the water (while m_droppedToy is set) or starts play. Releasing decides
	/// between a drop into the tub and a throw, and dropping the toy on m_toyRecipient starts play.
	/// </summary>
	private void SetupToy(Transform toyTransform)
    {
        DraggableObject toy = toyTransform.GetComponent<DraggableObject>();
        toy.OnPressed += () =>
        {
            m_pickingToy = true;
            m_pickUpToyAudioSource.Play();
            m_toyPressTime = Time.time;
        };

        toy.OnClicked += () =>
                             {
                                 // While m_droppedToy is set, the toy is still coming back or out
                                 // of place. A click sends it to the falling point, then down onto
                                 // m_toyPosition with a splash, instead of starting play.
                                 if(m_droppedToy)
                                 {
                                     Tweens.StopTweens(toyTransform);
                                     Tweens.PlayTweenPosition(toyTransform, m_toyFallingPosition.position,0f, 0.4f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad, null);
                                     Tweens.PlayTweenPosition(toyTransform, m_toyPosition,0.4f, 0.2f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.inQuad,()=>SplashWater(toyTransform.position));
                                     Tweens.PlayTweenRotation(toyTransform, m_toyEuler, 0.6f, Tweens.EasingMode.outQuad);

                                     m_droppedToy = false;
                                     m_toyAudioSource.Play();
                                 }
                                 else
                                 {
                                     PlayWithToy();
                                 }
                                 
                             };

        toy.OnReleased += () =>
                              {
                                  if(m_pickingToy)
                                  {
                                      // The toy counts as inside the tub when its x lies between
                                      // the two limits and it is more than 0.3 above the float
                                      // height. For this test to pass, the right limit must have
                                      // the smaller x.
                                      if (toyTransform.position.x > m_bathtubLimitRight.position.x && toyTransform.position.x < m_bathtubLimitLeft.position.x &&
                                          toyTransform.position.y > m_toyPosition.y + 0.3f)
                                      {
                                          Tweens.StopTweens(toyTransform);
                                          // The toy lands at its current x, 0.05 below the float
                                          // height. When the tween finishes, both flags are
                                          // cleared, so ActivityUpdate resumes lifting it to the
                                          // water level.
                                          Tweens.PlayTweenPosition(toyTransform, new Vector3(toyTransform.position.x, m_toyPosition.y-0.05f, m_toyPosition.z), 0f, 0.4f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad, () =>
                                              {
                                                  m_droppedToy = false;
                                                  m_pickingToy = false;
                                              });
                                          Tweens.PlayTweenRotation(toyTransform, m_toyEuler, 0.6f, Tweens.EasingMode.outQuad);
                                      }
                                      else
                                      {
                                          // Outside the tub, the toy is thrown along its drag
                                          // delta scaled by 50. Once it lands, BringToyBoat hides
                                          // it and brings back a randomly chosen toy.
                                          Tweens.PlayTweenPositionWithGravity(toyTransform, toyTransform.position + toy.GetDelta() * 50f, 1f, Tweens.EasingMode.outQuad, () =>
                                              {                                              
                                                  m_droppedToy = false;
                                                  m_pickingToy = false;
                                                  StartCoroutine("BringToyBoat");
                                              });
                                      }                                                                            
                                  }
                              };

        toy.OnDroppedOnRecipient += (Recipient r) =>
                                        {
                                            if(r == m_toyRecipient)
                                            {                                                
                                                m_putDownToyAudioSource.PlayDelayed(0.5f);
                                                PlayWithToy();
                                            }
                                        };
    }

	/// <summary>
	/// Subscribes the starter and ender objects, caches the rest poses of the toy, towel and soap,
	/// and wires the towel and soap drag events. The rest poses must be read here, before any tween
	/// moves these objects.
	/// </summary>
	private void Start()
	{
	    for (int i = 0; i < m_activiyStarters.Length; i++)
	    {
	        m_activiyStarters[i].OnClicked += StartActivity;
	    }

	    for (int i = 0; i < m_activiyEnders.Length; i++)
	    {
	        m_activiyEnders[i].OnClicked += EndActivity;
	    }

        m_toyPosition = m_toy.position;
        m_toyRestPosition = m_toyPosition;
        m_toyEuler = m_toy.eulerAngles;

		m_character = FindObjectOfType<CharacterBehaviour>();

		m_clickDistanceThreshold = Screen.height * 0.05f;

        DraggableObject towel = m_towel.GetComponent<DraggableObject>();
        m_towelPosition = m_towel.transform.position;
        m_towelEuler = m_towel.transform.eulerAngles;
        towel.OnClicked += () => UseTowel();
        // Pressing the towel enters suds-removal mode. BathDrag then deactivates suds under the
        // pointer instead of adding them.
        towel.OnPressed += () =>
                               {
                                   m_towel.ResetTrigger("Drop");
                                   m_removingBubble = true;
                                   m_towel.SetTrigger("Hang");
                               };
        towel.OnReleased += () =>
        {                            
                              m_removingBubble = false;
                              Tweens.PlayTweenPosition(m_towel.transform, m_towelPosition, 0.35f, Tweens.EasingMode.inQuad);
                              Tweens.PlayTweenRotation(m_towel.transform, m_towelEuler, 0.3f, Tweens.EasingMode.outQuad);
                              m_towel.SetTrigger("Drop");
        };

        m_soapPosition = m_soapTransform.position;
        m_soapAngles = m_soapTransform.eulerAngles;

        DraggableObject soap = m_soapTransform.GetComponent<DraggableObject>();
        soap.OnClicked += () => UseSoap();
        // Pressing the soap starts rubbing without TryAction. With m_rubbingSoap set, BathDrag
        // also turns the soap's up axis toward the body normal.
        soap.OnPressed += () =>
                              {
                                  m_rubbing = true;
                                  m_rubbingSoap = true;
                                  m_rubbingHitCharacter = false;
                                  m_rubbingCharacter = false;                                  
                              };
        soap.OnReleased += () =>
        {            
                               if(m_rubbing)
                               {
                                   m_rubbing = false;
                                   m_rubbingSoap = false;
                                   m_rubbingHitCharacter = false;
                                   m_rubbingCharacter = false;
                                   
                                 
                                   Tweens.PlayTweenPosition(m_soapTransform, m_soapPosition, 0.3f, Tweens.EasingMode.outQuad);
                                   Tweens.PlayTweenRotation(m_soapTransform, m_soapAngles, 0.3f, Tweens.EasingMode.outQuad);

                                   // A zero duration makes StopRubbing run only when no action
                                   // cooldown is active, and it then sets m_lastActionTime to now.
                                   // Otherwise the same stop steps run inline without touching the
                                   // cooldown.
                                   if (!TryAction(0f, StopRubbing))
                                   {                                        
                                       m_rubbingCharacter = false;
                                       m_bubblesAudioSource.Stop();
                                       m_bubblesParticleSystem.Stop();
                                       m_character.Expressions.SetExpression(CharacterExpressions.Expressions.PokerFace);
                                       CancelInvoke("ContinuousLaugh");
                                   }

                                   CancelInvoke("ContinuousLaugh");
                               }
        };
    }

    /// <summary>
    /// The predicate accepts every item, so the result is the first BubbleBathItem in the
    /// inventory, or null and false when there is none.
    /// </summary>
    private bool TryGetBubbles(out BubbleBathItem item)
    {
        if ((item = Singleton<InventoryManager>.Instance.First<BubbleBathItem>((BubbleBathItem iItem) =>
        {            
                return true;
           } )) != null)
        {
            return true;
        }
        return false;
    }

	/// <summary>
	/// Refuses to start during an environment transition or while already started. It loads toys
	/// and starts the tap audio right away, then does the character, input and camera setup inside
	/// the transition callback.
	/// </summary>
	private void StartActivity()
	{
        if (EnvironmentManager.GetInstance().Transitioning)
        {
            Debug.Log("BathActivityManager::StartActivity - Belvidex is transitioning, cannot start bath activity.");
            return;
        }

        if (m_started == false)
        {
            Singleton<AnalyticsManager>.Instance.BathStartActivity();

            EnvironmentManager.GetInstance().LockEnvironment(true);
            WorldInteractionManager.GetInstance().SuspendInput = true;
            m_character.SuppressYawn = true;
            m_tapWaterAnimator.SetTrigger("PourStraight");
            m_tapLoopAudioSource.Play();
            m_tubBubblesAudioSource.Play();
            // The tub bubbles fade in over 2 s and the tap loop fades in over 0.25 s. Both fade
            // out again in the transition callback and stop when their fades finish.
            Tweens.PlayTweenVolume(m_tubBubblesAudioSource, 1f, 2f, Tweens.EasingMode.inQuad, null);
            Tweens.PlayTweenVolume(m_tapLoopAudioSource, 1f, 0.25f, Tweens.EasingMode.outQuad, null);

            // Clears the toys left over from the previous bath, whose objects EndActivity has
            // already scheduled for destruction.
            m_toyPrefabs.Clear();

            Debug.Log(IAPManager.FreemiumUnlocked);

            // Only non-consumable bath items become toys. Freemium-locked items are skipped until
            // the freemium unlock is owned, and items with an empty or unloadable prefab path are
            // skipped with a warning.
            foreach (InventoryItem item in Singleton<InventoryManager>.Instance.All((InventoryItem item) =>
            {
                return item.ItemType == ItemType.Bath && item.Consumable == false;
            }))
            {
                
                if (item.FreemiumLocked && !IAPManager.FreemiumUnlocked)
                {
                    continue;
                }
                
                Debug.Log(item);
                BathToyItem bathToyItem = item as BathToyItem;
                if (bathToyItem != null)
                {
                    if (string.IsNullOrEmpty(bathToyItem.Prefab))
                    {
                        continue;
                    }

                    var res = Resources.Load(bathToyItem.Prefab);
                    if (res == null)
                    {
                        Debug.LogWarning(string.Format("The BathToy prefab '{0}' could not be loaded as a resource.", bathToyItem.Prefab));
                        continue;
                    }

                    // Each toy starts inactive. BringToyBoat activates the one it selects.
                    GameObject toyObject = Instantiate(res as GameObject);

                    toyObject.SetActive(false);

                    m_toyPrefabs.Add(toyObject);

                    SetupToy(toyObject.transform);
                }


            }

            m_started = true;

			if(m_screenTransition == null)
			{
				m_screenTransition = FindObjectOfType<ScreenTransitionManager>();
			}

			AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Bath.Next(), 0f, 2f, 2f, 2f);
            FadeInAmbientAudio(2f, 2f);

			// The work below runs in the callback given to the screen transition. It picks the
			// bubble-bath colour, places the character, subscribes input and starts the
			// coroutines. It then releases input and shows the UI after 2 s.
			m_screenTransition.Transition(2f, 1f, () => 
			{                
                BubbleBathItem bubbleBath = null;

                if (TryGetBubbles(out bubbleBath))
                {
                    Color color = Color.white;

                    // Maps the item colour to a brand colour for the bottle material. Any value
                    // other than Green or Red uses white.
                    switch (bubbleBath.Color)
                    {
                        case BubbleBathColor.Green:
                            color = BrandColors.Green;
                            break;
                        case BubbleBathColor.Red:
                            color = BrandColors.Red;
                            break;
                        case BubbleBathColor.White:
                        default:
                            color = BrandColors.White;
                            break;
                    }

                    m_bubbleColor = color;

                    m_bubbleBathObject.GetComponentInChildren<Renderer>().materials[0].color = color;

                    // Removing the old delegate first keeps repeated baths from stacking several
                    // UseFoam handlers on the bottle.
                    m_bubbleBathObject.GetComponent<PressableObject>().OnClicked -= m_useFoam;
                    m_useFoam = () =>
                       {
                           UseFoam(bubbleBath);
                       };
                    m_bubbleBathObject.GetComponent<PressableObject>().OnClicked += m_useFoam;

                    m_bubbleBathObject.SetActive(true);
                }
                else
                {
                    
                    m_bubbleBathObject.SetActive(false);
                }

				if(m_character == null)
				{
					m_character = FindObjectOfType<CharacterBehaviour>();
				}

				// The character drops whatever it holds and stops before it is moved onto the tub
				// spot and switched to the bath animator.
				m_character.GetComponent<Holder>().Drop();
				m_character.Stop();

                m_character.transform.position = m_characterSpot.position;
                m_character.transform.rotation = m_characterSpot.rotation;

                m_character.SetAnimator(CharacterBehaviour.AnimatorType.Bath);
				m_character.Bath();
				m_character.Naked();

                m_waterAnimator.SetTrigger("Idle");

                InputHandler handler = InputHandler.GetInstance();
                // These three handlers must be removed in EndActivity. Otherwise presses keep
                // driving the bath after exit.
                handler.OnPressed += BathPress;
                handler.OnReleased += BathRelease;
                handler.OnDragged += BathDrag;

                for (int i = 0; i < m_activiyStarters.Length; i++)
                {
                    m_activiyStarters[i].gameObject.SetActive(false);
                }

                Invoke("EnableActivityEnders", 2f);

                StartCoroutine("BringToyBoat");

                m_bathBubbleSpawner.StartSpawning();

                CameraManager.GetInstance().SetCamera(m_activityCamera);

                // Turns off the colliders of the character's recipients during the bath.
                // EndActivity turns them back on.
                Recipient[] recipients = m_character.GetComponentsInChildren<Recipient>();
                for (int i = 0; i < recipients.Length; i++)
                {
                    recipients[i].GetComponent<Collider>().enabled = false;
                }

                m_soapTransform.gameObject.SetActive(true);

                m_tapWaterAnimator.SetTrigger("Stop");

                StartCoroutine("ActivityUpdate");

                Tweens.PlayTweenVolume(m_tubBubblesAudioSource, 0, 2f, Tweens.EasingMode.inQuad, m_tubBubblesAudioSource.Stop);
                Tweens.PlayTweenVolume(m_tapLoopAudioSource, 0, 2f, Tweens.EasingMode.outQuad, m_tapLoopAudioSource.Stop);
                
                m_towel.GetComponent<Collider>().enabled = true;
                m_soapTransform.gameObject.SetActive(true);

                WorldInteractionManager.GetInstance().SuspendInput = false;
                Invoke("ShowUI", 2f);
            }, ScreenTransitionManager.TransitionColors.Blue, "TransitionBath");
		}
	}

    /// <summary>
    /// Called through Invoke two seconds after the bath starts. EndActivity cancels it if the
    /// player leaves first.
    /// </summary>
    private void EnableActivityEnders()
    {
        for (int i = 0; i < m_activiyEnders.Length; i++)
        {
            m_activiyEnders[i].gameObject.SetActive(true);
        }
    }

    private void ShowUI()
    {
        ActivityUI.GetInstance().ShowUI(()=> EndActivity());
        ActivityUI.GetInstance().ShowButtonCancel(true);
    }

    /// <summary>
    /// Hides the current toy and selects a random instance from m_toyPrefabs. It places that toy
    /// one unit down and one unit back from m_toyPosition, tilted 90 degrees on X, and then waits.
    /// m_droppedToy stays true for the whole 6 s, which keeps the floating logic in ActivityUpdate
    /// from moving the toy.
    /// </summary>
    private IEnumerator BringToyBoat()
    {
        if (m_toy != null)
        {
            m_toy.gameObject.SetActive(false);
        }

        m_droppedToy = true;
        // The integer overload excludes the maximum, so with three toys the index is 0, 1 or 2.
        int randomToy = UnityEngine.Random.Range(0, m_toyPrefabs.Count);
        m_toy = m_toyPrefabs[randomToy].transform;
        m_toy.transform.position = m_toyPosition + Vector3.down - Vector3.forward;
        m_toy.transform.eulerAngles = m_toyEuler + new Vector3(90f, 0f, 0f);

        yield return new WaitForSeconds(5f);

        // After 5 s hidden, the toy appears and rises back to its float pose over 1 s. The
        // rotation tween uses a 0.5 s delay.
        m_toy.gameObject.SetActive(true);
        Tweens.PlayTweenPosition(m_toy, m_toyPosition, 1f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_toy, m_toyEuler, 0.5f, 1f, Tweens.EasingMode.inQuad);

        yield return new WaitForSeconds(1f);

        m_droppedToy = false;
        m_toyAudioSource.Play();
        
    }
	
    /// <summary>
    /// Exits only while started. Audio, analytics and time accounting begin immediately. The scene
    /// teardown runs in the transition callback and mirrors each setup step of StartActivity.
    /// </summary>
    private void EndActivity()
	{
        if (m_started)
        {
            Singleton<AnalyticsManager>.Instance.ExitActivity();

            WorldInteractionManager.GetInstance().SuspendInput = true;
            m_character.SuppressYawn = false;

            AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 0f, 2f, 2f, 2f);
            FadeOutAmbientAudio(1.6f);

            // Passes the configured bath modifier to the time controller along with this manager.
            Singleton<TimeController>.Instance.EndActivity(this, Singleton<GameConfigurationManager>.Instance.Gameplay.BathActivityModifier);
            
            m_screenTransition.Transition(0f, 1f, () => 
			{
				m_character.GetComponentInChildren<Animator>().Play("Bath");
                EnvironmentManager.GetInstance().LockEnvironment(false);
                DragManager.GetInstance().Release();

				// Called with a zero position to clear the rubbing state and effects. Any DiveWash
				// this schedules is removed by the CancelInvoke further down.
				BathRelease(Vector2.zero);

                m_soapTransform.position = m_soapPosition;
                m_soapTransform.eulerAngles = m_soapAngles;

                Debug.Log("Destroying Toys");
                foreach (GameObject obj in m_toyPrefabs)
                {
                    obj.SetActive(false);
                    // Toys are deactivated now and destroyed after 1 s. The list is emptied at the
                    // next StartActivity.
                    Destroy(obj.gameObject, 1f);
                }
                m_bubbleBathObject.SetActive(false);

                if (m_playingToy)
                {
                    StopPlayingWithToy();
                }

		        m_character.transform.position = m_exitSpot.position;
                m_character.Dressed();
                m_character.Idle(0.15f);

                m_started = false;                

                // Stops ActivityUpdate, BringToyBoat and MoveToyPivotRoutine, and cancels every
                // pending Invoke, including EnableSoap. That is why the soap collider is
                // re-enabled directly on the next line.
                StopAllCoroutines();
                CancelInvoke();
                EnableSoap();

                m_soapTransform.parent = this.transform;
                m_soapTransform.gameObject.SetActive(false);

                for (int i = 0; i < m_activiyStarters.Length; i++)
				{
				    m_activiyStarters[i].gameObject.SetActive(true);
				}

                for (int i = 0; i < m_activiyEnders.Length; i++)
                {
                    m_activiyEnders[i].gameObject.SetActive(false);
                }

                StopCoroutine("BringToyBoat");
                m_toy.gameObject.SetActive(false);
                m_toy.parent = this.transform;
                // MoveToyPivotRoutine may have been stopped before it restored the pivot, so the
                // pivot is reset from the saved rest position.
                m_toyPosition = m_toyRestPosition;
                m_toy.position = m_toyPosition;
                m_toy.eulerAngles = m_toyEuler;

                m_bathBubbleSpawner.Stop();

                InputHandler handler = InputHandler.GetInstance();
                handler.OnPressed -= BathPress;
                handler.OnReleased -= BathRelease;
                handler.OnDragged -= BathDrag;

                DestroyAll(m_sudsInUse);

                Recipient[] recipients = m_character.GetComponentsInChildren<Recipient>();
                for (int i = 0; i < recipients.Length; i++)
                {
                    recipients[i].GetComponent<Collider>().enabled = true;
                }

                CameraManager.GetInstance().ReturnToMainCamera();

                StopCoroutine("ActivityUpdate");

                m_towel.GetComponent<Collider>().enabled = false;
                m_soapTransform.gameObject.SetActive(false);
                m_bubbleBathObject.SetActive(false);
                for (int i = 0; i < m_bathFoam.Count; i++)
                {
                    m_bathFoam[i].gameObject.SetActive(false);
                }

                WorldInteractionManager.GetInstance().SuspendInput = false;

                // The towel collider has just been disabled, so this branch resets the towel's
                // parent, pose and animator trigger on exit.
                if (m_towel.GetComponent<Collider>().enabled == false)
                {
                    m_character.StopUsingTowel();
                    Tweens.StopTweens(m_towel.transform);
                    m_towel.transform.parent = this.transform;
                    m_towel.transform.position = m_towelPosition;
                    m_towel.transform.eulerAngles = m_towelEuler;
                    m_towel.SetTrigger("Drop");
                }

                m_bubblesAudioSource.Stop();
                m_bubblesParticleSystem.Stop();

                // Runs 0.1 s later. It switches the character back to the general animator, then
                // unloads unused assets and forces a garbage collection.
                Invoke("ReturnToGeneralAnimator", 0.1f);

            }, ScreenTransitionManager.TransitionColors.Blue, "TransitionHouse");

            ActivityUI.GetInstance().ShowButtonCancel(false);

            CancelInvoke("EnableActivityEnders");
        }
    }

    private void ReturnToGeneralAnimator()
    {
        m_character.SetAnimator(CharacterBehaviour.AnimatorType.General);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Runs once per frame while m_started is true. It eases the idle toy toward the water level
    /// and, after 12 s without an action, triggers a random splash or look-around.
    /// </summary>
    private IEnumerator ActivityUpdate()
    {
        while (m_started)
        {
            // Lerps only y (to the water surface) and z (to the pivot), keeping x, at 10 ×
            // deltaTime per frame. At 60 fps that closes about a sixth of the remaining gap each
            // frame.
            if (m_playingToy == false && m_droppedToy == false && m_pickingToy == false)
            {
                Vector3 noY = m_toyPosition;
                noY.y = m_waterLevel.position.y;
                m_toy.position = Vector3.Lerp(m_toy.position, new Vector3(m_toy.position.x, noY.y, noY.z), 10f * Time.deltaTime);
            }

            // Example: an action at t = 10 with an 8 s cooldown sets the stamp to 18, so an idle
            // action can fire after t = 30 unless rubbing. Adding 0.25 s after firing keeps the
            // next check from running before the triggered action takes the stamp.
            if (Time.time - m_lastActionTime > 12f && m_rubbing == false)
            {
                // The integer range gives 0 to 9, so values 5 to 9 (half the cases) splash and the
                // rest look around.
                if (UnityEngine.Random.Range(0,10) > 4)
                {
                    MakeSplash();
                }
                else
                {
                    IdleVariation();
                }
                m_lastActionTime = Time.time + 0.25f;
            }
            
            yield return null;
        }
    }


    /// <summary>
    /// Pours the bubble bath. The bottle lifts and tilts 105 degrees, the stream and foam are
    /// tinted, the bottle drops and splashes after a 1 s delay, and its pose is restored. The item
    /// is removed from the inventory and saved immediately, so it cannot be used again.
    /// </summary>
    private void UseFoam(BubbleBathItem bubbleBath)
    {
        Vector3 position = m_bubbleBathObject.transform.position;
        Vector3 euler = m_bubbleBathObject.transform.eulerAngles;

        Color fluidColor = new Color(0.7f, 0.7f, 0.7f, 0.6f);
        Color color = Color.white;

        switch (bubbleBath.Color)
        {
            case BubbleBathColor.Red:
                color = Color.red;
                break;
            case BubbleBathColor.Green:
                color = Color.green;
                break;

        }

        // The grey base gains 0.3 of the item colour. Red gives (1.0, 0.7, 0.7, 0.9), green gives
        // (0.7, 1.0, 0.7, 0.9), and white gives (1.0, 1.0, 1.0, 0.9).
        fluidColor += color * 0.3f;

        Animator fluid = m_bubbleBathObject.GetComponentInChildren<Animator>(true);
        fluid.GetComponentInChildren<Renderer>().material.color = fluidColor;

        Tweens.PlayTweenPosition(m_bubbleBathObject.transform, position + new Vector3(0, 0.6f, 0.35f), 0f, 0.3f, Tweens.EasingMode.outQuad,
        () =>
        {
            fluid.gameObject.SetActive(true);
            fluid.SetTrigger("PourCurved");
            m_bathBubbleSpawner.SetColor(fluidColor);
        });

        Tweens.PlayTweenRotation(m_bubbleBathObject.transform, euler + new Vector3(0f, 0f, 105f), 0.3f, Tweens.EasingMode.outQuad);

        for (int i = 0; i < m_bathFoam.Count; i++)
        {
            m_bathFoam[i].gameObject.SetActive(true);
            // Foam starts at zero scale before its scale tween plays, so it grows out of the
            // water.
            m_bathFoam[i].transform.localScale = Vector3.zero;
            m_bathFoam[i].GetComponentInChildren<Renderer>().material.color = fluidColor;
            m_bathFoam[i].Play();
        }

        // The second tween is delayed 1 s, which leaves the pour time to play before the bottle
        // drops 1 unit and hides.
        Tweens.PlayTweenPosition(m_bubbleBathObject.transform, position + new Vector3(0f, -1f, 0.35f), 1f, 0.5f, Tweens.EasingMode.inQuad,
            () =>
            {
                SplashWater(position);

                DisableFoamBottle();

                m_bubbleBathObject.transform.position = position;
                m_bubbleBathObject.transform.eulerAngles = euler;

                fluid.SetTrigger("Stop");
                fluid.gameObject.SetActive(false);

            });

        Singleton<InventoryManager>.Instance.Remove(bubbleBath);
        Singleton<InventoryManager>.Instance.Serialize();
    }

    private void DisableFoamBottle()
    {
        m_bubbleBathObject.SetActive(false);
    }

    /// <summary>
    /// Soap action with an 8 s cooldown. The soap collider is off for 7 s, the particles follow the
    /// soap, and SoapSuds places suds while the particles stop at 5.8 s.
    /// </summary>
    private void UseSoap()
    {
        TryAction(8f, () =>
        {
            m_soapTransform.GetComponent<Collider>().enabled = false;
            Invoke("EnableSoap", 7f);
            m_character.Bath();
            m_character.UseSoap(m_soapTransform, () =>
            {
                Tweens.PlayTweenPosition(m_soapTransform, m_soapPosition, 0.3f, Tweens.EasingMode.outQuad);
                Tweens.PlayTweenRotation(m_soapTransform, m_soapAngles, 0.3f, Tweens.EasingMode.outQuad);
            });

            // Parenting the particle system to the soap keeps the bubbles at the soap until
            // SoapSuds or BathRelease moves them.
            m_bubblesParticleSystem.transform.parent = m_soapTransform;
            m_bubblesParticleSystem.transform.localPosition = Vector3.zero;

            StartCoroutine(SoapSuds());

            Invoke("StopBubbles", 5.8f);           
        });
    }

    private void EnableSoap()
    {
        m_soapTransform.GetComponent<Collider>().enabled = true;
    }

    /// <summary>
    /// Measures from its own start. It waits 2.3 s, then for about 3.5 s more casts 1 unit down the
    /// soap's negative up axis each frame, leaving a sud on the body at most every 0.3 units and
    /// moving the particles to the hit point.
    /// </summary>
    private IEnumerator SoapSuds()
    {
        float time = Time.time;
        yield return new WaitForSeconds(2.3f);

        PlayBubbles();

        while (Time.time - time < 5.8f)
        {
            Ray ray = new Ray(m_soapTransform.position, -m_soapTransform.up);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 1f, LayerMasksDefinitions.GetInstance().characterBodyLayerMask))
            {
                if (hit.transform.gameObject.layer == LayerMask.NameToLayer("CharacterBody"))
                {
                    // A destroyed last sud compares equal to null, so its position is not read and
                    // a new sud is placed.
                    if (m_sudsInUse.Count == 0 ||
                        m_sudsInUse[m_sudsInUse.Count - 1] == null ||
                        Vector3.Distance(m_sudsInUse[m_sudsInUse.Count - 1].position, hit.point) > m_sudMinSpacing)
                    {
                        float scale = UnityEngine.Random.Range(10f, 25f);
                        Transform sud = Instantiate(m_sudPrefab);
                        // These suds are instantiated outside the pool, with a random scale of 10
                        // to 25 that is flattened to 60% along z.
                        Tweens.PlayTweenLocalScale(sud.GetChild(0), new Vector3(scale, scale, scale*0.6f), 0.6f, Tweens.EasingMode.outQuad);
                        sud.transform.parent = hit.transform.parent;
                        sud.transform.position = hit.point;
                        sud.transform.forward = hit.normal;
                        m_sudsInUse.Add(sud);
                    }

                    m_bubblesParticleSystem.transform.position = hit.point;
                }
            }          
            
            yield return null;
        }
    }

    private void PlayBubbles()
    {
        m_bubblesParticleSystem.Play();
    }

    private void StopBubbles()
    {
        m_bubblesParticleSystem.Stop();
    }

	/// <summary>
	/// Dive action with a 3 s cooldown. It raises the water and, when suds exist, turns off their
	/// colliders so drags stop hitting them, then clears them 1.25 s later while the character is
	/// under.
	/// </summary>
	private void DiveWash()
	{
		TryAction(3f, () =>
		{
			m_character.Bath();
			m_character.DiveInBath();
			m_diveAudioSource.PlayDelayed(1.2f);
			m_waterAnimator.SetTrigger("Raise");

            if (m_sudsInUse.Count > 0)
            {
                Debug.Log("BathActivityManager::DiveWash - Disabling Mesh Colliders");
                for (int i = 0; i < m_sudsInUse.Count; i++)
                {
                    MeshCollider collider = m_sudsInUse[i].GetComponentInChildren<MeshCollider>();
                    if (collider != null)
                    {
                        collider.enabled = false;
                    }                    
                }

                Invoke("DestroySuds", 1.25f);
            }

			NarratorManager.GetInstance().StartDialog(2.5f, m_character.AudioClips.Bathroom.Submerged.Pick());
		});
	}

    private void DestroySuds()
    {
        DestroyAll(m_sudsInUse);
    }

    /// <summary>
    /// Defers the clearing by one frame, so suds hit in the current frame are not changed while
    /// that frame's code still uses them.
    /// </summary>
    private void DestroyAll(List<Transform> objects)
    {
        StartCoroutine(DestroyAllRoutine(objects));
    }

    /// <summary>
    /// Deactivates each live entry, puts it into the unused pool, and then empties the given list
    /// in place. With m_sudsInUse this empties the live list itself.
    /// </summary>
    private IEnumerator DestroyAllRoutine(List<Transform> objects)
    {
        yield return 0;

        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i] != null)
            {
                Tweens.StopTweens(objects[i]);
                objects[i].gameObject.SetActive(false);
                m_sudsUnused.Add(objects[i]);
            }        
        }
        objects.Clear();
    }

	/// <summary>
	/// Splash action with a 4 s cooldown. It sets a smiling expression with the timing arguments 0
	/// and 3, and plays the water droplets trigger.
	/// </summary>
	private void MakeSplash()
	{
		TryAction(4f, () =>
		{
			m_character.BathSplash();
			m_splashAudioSource.Play();
			m_character.Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling_EyesClosed, 3f);
			m_waterAnimator.SetTrigger("Droplets");
		});
	}

	private void IdleVariation()
	{
		TryAction(5f, () =>
		{
			m_character.BathLookAround();
		});
	}

	/// <summary>
	/// Play action with a 10 s cooldown. With a 50% chance, a boat or duck line plays, chosen by
	/// the toy's name. The toy collider is off while playing. After about 10 s, the play ends in
	/// one of two ways, each half the time: StopPlayingWithToy at 10.5 s or DropToy at 10 s.
	/// </summary>
	private void PlayWithToy()
	{	
		TryAction(10f, () =>
		{
			if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
			{
                if (m_toy.name.Contains("Boat"))
				{
					NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Bathroom.BoatSongs.Next());
				}
                else if (m_toy.name.Contains("Duck"))
				{
                    NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Bathroom.DuckyInteractions.Next());
				}
			}

			m_splashAudioSource.PlayDelayed(1f);

			m_toy.GetComponent<Collider>().enabled = false;
			Tweens.StopTweens(m_toy);
			Tweens.PlayTweenPosition(m_toy, m_toyPosition, 0.5f, Tweens.EasingMode.outQuad);
			Tweens.PlayTweenRotation(m_toy, new Vector3(0f, 90f, 0f), 0.5f, Tweens.EasingMode.outQuad);
			m_playingToy = true;

			m_character.Bath();
			m_character.BathPlayWithToy(m_toy);

			if (UnityEngine.Random.Range(0, 10) > 4)
			{
				Invoke("StopPlayingWithToy", 10.5f);
			}
			else
			{
				Invoke("DropToy", 10f);
			}
		});
	}

	/// <summary>
	/// Cancels both pending play endings, so only one can ever take effect. It resets the idle
	/// clock, re-enables the toy collider and tweens the toy back to its pivot.
	/// </summary>
	private void StopPlayingWithToy()
	{
		CancelInvoke("DropToy");
        CancelInvoke("StopPlayingWithToy");

        m_lastActionTime = Time.time;
        m_toy.GetComponent<Collider>().enabled = true;
        m_playingToy = false;
		m_character.BathStopPlayingWithToy();
		m_character.Bath();
		m_toy.parent = this.transform;
		Tweens.StopTweens(m_toy);
		Tweens.PlayTweenPosition(m_toy, m_toyPosition, 0.3f, Tweens.EasingMode.inQuad);
		Tweens.PlayTweenRotation(m_toy, m_toyEuler, 0.2f, Tweens.EasingMode.inQuad);
        Debug.Log("Stop Playig");
        Tweens.PlayTweenPosition(m_toy, m_toyPosition, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenLocalRotation(m_toy, new Vector3(0f, 90f, 0f), 0.5f, Tweens.EasingMode.outQuad);

    }

	/// <summary>
	/// If the player is rubbing when the drop is due, the drop is replaced by a normal stop.
	/// Otherwise the toy falls out to m_toyDropPosition and the next click on it sends it back into
	/// the water.
	/// </summary>
	private void DropToy()
	{
		if(m_rubbing)
		{            
            Debug.Log("Cancel Drop");
			StopPlayingWithToy();
			return;
		}
        m_toy.GetComponent<Collider>().enabled = true;

        m_droppedToy = true;
        m_playingToy = false;
        // Sets a 1 s cooldown and restarts the 12 s idle count from the drop.
        m_lastActionTime = Time.time + 1f;

		m_character.BathDropToy();
        Debug.Log("Drop toy");
        
        m_character.Expressions.SetExpression(0.5f,CharacterExpressions.Expressions.OhNoes, 2f);

        Tweens.PlayTweenPosition(m_toy, m_toyFallingPosition.position, 0f, 0.25f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad, null);
        Tweens.PlayTweenPosition(m_toy, m_toyDropPosition.position, 0.25f, 1f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad, null);
        Tweens.PlayTweenRotation(m_toy, m_toyDropPosition.eulerAngles, 1f , Tweens.EasingMode.inQuad);
      
		m_splashAudioSource.Play();

		NarratorManager.GetInstance().StartDialog(1f, m_character.AudioClips.Bathroom.DropItemsOutOfBath.Pick());
	}

	/// <summary>
	/// Presses on a bubble or on the current toy are left to their own handlers and do not record a
	/// press for tap detection. A press on the body starts rubbing when the action cooldown allows,
	/// with a 1 s cooldown.
	/// </summary>
	private void BathPress(Vector2 position)
	{
		Ray ray = CameraManager.GetInstance().GetActiveCamera().ScreenPointToRay(position);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 200f, LayerMasksDefinitions.GetInstance().interactiveLayerMask))
		{            
            if (hit.transform.tag == "Bubble")
            {                
                return;
            }

            if (hit.transform == m_toy)
            {                
                return;
            }
		}

        if (Physics.Raycast(ray, out hit, 200f, LayerMasksDefinitions.GetInstance().characterBodyLayerMask))
			{
				TryAction(1f, () =>
				{
					m_rubbing = true;   
                    m_rubbingHitCharacter = false;
				});
			}
		

		m_lastPressTime = Time.time;
		m_pressPosition = position;
	}

	/// <summary>
	/// Ends rubbing and its effects. A release within 0.3 s of the press and within
	/// m_clickDistanceThreshold pixels counts as a tap and triggers DiveWash 0.1 s later.
	/// </summary>
	private void BathRelease(Vector2 position)
	{       
        if (m_rubbing)
        {
            Tweens.PlayTweenVolume(m_bubblesAudioSource, 0, 0.25f, Tweens.EasingMode.outQuad, null);
            m_bubblesParticleSystem.Stop();

            m_bubblesParticleSystem.transform.parent = this.transform;
            m_character.Expressions.SetExpression(CharacterExpressions.Expressions.PokerFace);
            
            m_lastActionTime = Time.time;
            m_character.Bath();
            m_rubbing = false;
            m_rubbingHitCharacter = false;
            m_rubbingCharacter = false;

            CancelInvoke("ContinuousLaugh");            

            if (Time.time - m_lastPressTime < 0.3f &&
                Vector2.Distance(m_pressPosition, position) < m_clickDistanceThreshold)
            {
                Invoke("DiveWash", 0.1f);
            }
        }
	}

    /// <summary>
    /// While rubbing, it adds suds where the drag ray meets the body and starts the tickle feedback
    /// on the first body contact. When the ray leaves the body, StopRubbing is scheduled in 1 s. In
    /// towel mode, it instead deactivates each sud the ray crosses.
    /// </summary>
    private void BathDrag(Vector2 position, Vector2 delta)
    {
        if (m_rubbing)
        {
            // The spacing checks below read the position of the last sud, so a list whose last
            // entry was destroyed is emptied first.
            if (m_sudsInUse.Count > 0 && m_sudsInUse[m_sudsInUse.Count - 1] == null)
            {
                m_sudsInUse.Clear();
            }

            Ray ray = CameraManager.GetInstance().GetActiveCamera().ScreenPointToRay(position);
            RaycastHit[] hit = Physics.RaycastAll(ray, 200f, LayerMasksDefinitions.GetInstance().characterBodyLayerMask);

            Transform parent = null;
            Transform parentSud = null;
            Vector3 hitPoint = Vector3.zero;
            Vector3 hitSud = Vector3.zero;

            Vector3 normal = Vector3.forward;
            for (int i = 0; i < hit.Length; i++)
            {
                // RaycastAll returns hits in no fixed order. Any hit on the mask layer cancels the
                // whole contact; otherwise the last body hit and the last sud hit seen are kept.
                if (hit[i].transform.gameObject.layer == LayerMask.NameToLayer("CharacterBodyMask"))
                {
                    parent = null;
                    parentSud = null;
                    break;
                }
                if (hit[i].transform.gameObject.layer == LayerMask.NameToLayer("CharacterBody"))
                {
                    parent = hit[i].transform;
                    hitPoint = hit[i].point;
                    normal = hit[i].normal;
                }
                else if (hit[i].transform.gameObject.layer == LayerMask.NameToLayer("Suds"))
                {
                    parentSud = hit[i].transform;
                    hitSud = hit[i].point;
                }
            }

            if (parent != null)
            {
                if (parentSud != null)
                {
                    // When the body hit lies within 0.1 of a sud hit, the new sud goes onto the
                    // existing sud's surface point. Otherwise the usual 0.3 spacing decides.
                    if (Vector3.Distance(hitPoint, hitSud) < 0.1f)
                    {
                        AddSud(parent, hitSud, normal);
                    }
                    else if (m_sudsInUse.Count == 0 || Vector3.Distance(m_sudsInUse[m_sudsInUse.Count - 1].position, hitPoint) > m_sudMinSpacing)
                    {
                        AddSud(parent, hitPoint, normal);
                    }
                }
                else if (m_sudsInUse.Count == 0 || Vector3.Distance(m_sudsInUse[m_sudsInUse.Count - 1].position, hitPoint) > m_sudMinSpacing)
                {
                    AddSud(parent, hitPoint, normal);
                }

                if (m_rubbingSoap)
                {
                    m_soapTransform.up = Vector3.Lerp(m_soapTransform.up, normal, Time.deltaTime*10f);
                }

                // The first body contact of a rub starts audio, particles and a smiling
                // expression. It also starts a tickle every 4 s beginning now, and ends any toy
                // play.
                if (m_rubbingCharacter == false)
                {
                    m_character.Expressions.SetExpression(CharacterExpressions.Expressions.Smiling_EyesClosed);
                    Tweens.PlayTweenVolume(m_bubblesAudioSource, 1, 0.25f, Tweens.EasingMode.outQuad, null);
                    
                    m_bubblesAudioSource.Play();
                    m_bubblesParticleSystem.Play();
                    m_rubbingCharacter = true;
                    InvokeRepeating("ContinuousLaugh", 0f, 4f);

                    if (m_playingToy)
                    {
                        StopPlayingWithToy();
                    }


                }

                // Returning to the body cancels a pending StopRubbing, so leaving the body for
                // less than 1 s does not end the tickle.
                if (m_rubbingHitCharacter == false)
                {
                    CancelInvoke("StopRubbing");
                    m_rubbingHitCharacter = true;
                }
            }
            else
            {
                if (m_rubbingHitCharacter == true)
                {
                    m_rubbingHitCharacter = false;
                    Invoke("StopRubbing", 1f);
                }
            }
        }
        else if(m_removingBubble && m_sudsInUse.Count > 0)
        {
            Ray ray = CameraManager.GetInstance().GetActiveCamera().ScreenPointToRay(position);
            RaycastHit[] hit = Physics.RaycastAll(ray, 200f, LayerMasksDefinitions.GetInstance().characterBodyLayerMask);

            for (int i = 0; i < hit.Length; i++)
            {
                if (hit[i].transform.gameObject.layer == LayerMask.NameToLayer("Suds"))
                {
                    // Suds are hit through a child collider, so the parent transform is the pooled
                    // object.
                    m_sudsInUse.Remove(hit[i].transform.parent);
                    m_sudsUnused.Add(hit[i].transform.parent);
                    hit[i].transform.parent.gameObject.SetActive(false);
                }
            }
        }
    }

    private void ContinuousLaugh()
    {        
        m_character.BathTickles();                    
    }

    /// <summary>
    /// Ends the tickle effects but leaves m_rubbing set, so dragging back onto the body restarts
    /// them.
    /// </summary>
    private void StopRubbing()
    {
        m_character.Bath();                    
        m_rubbingCharacter = false;
        m_bubblesAudioSource.Stop();
        m_bubblesParticleSystem.Stop();
        m_character.Expressions.SetExpression(CharacterExpressions.Expressions.PokerFace);        
        CancelInvoke("ContinuousLaugh");        
    }

    /// <summary>
    /// Takes the last pooled sud or instantiates a new one. It re-enables a collider that DiveWash
    /// turned off, flattens the random scale of 10 to 20 to half along z, and attaches the sud to
    /// the body part. When the sud's scale tween finishes, the sud returns to the pool.
    /// </summary>
    private void AddSud(Transform parent, Vector3 position, Vector3 normal)
    {
        float scale = UnityEngine.Random.Range(10f, 20f);
        Transform sud = null;
        if (m_sudsUnused.Count > 0)
        {
            sud = m_sudsUnused[m_sudsUnused.Count - 1];
            m_sudsUnused.RemoveAt(m_sudsUnused.Count - 1);
            sud.localScale = Vector3.one;
            sud.gameObject.SetActive(true);
        }
        else
        {
            sud = Instantiate(m_sudPrefab);
        }

        MeshCollider collider = sud.GetComponentInChildren<MeshCollider>();
        if (collider != null && collider.enabled == false)
        {
            collider.enabled = true;
        }
        TweenScale tween = sud.GetComponent<TweenScale>();
        tween.Play();
        tween.SetFinishedAction(() =>
        {
            sud.gameObject.SetActive(false);
            m_sudsUnused.Add(sud);
            m_sudsInUse.Remove(sud);
        });
        Tweens.PlayTweenLocalScale(sud.GetChild(0), new Vector3(scale, scale, scale/2f), 0.6f, Tweens.EasingMode.outQuad);
        sud.transform.parent = parent;
        sud.transform.position = position;
        sud.transform.forward = normal;
        m_sudsInUse.Add(sud);
        m_bubblesParticleSystem.transform.position = position;
    }

    /// <summary>
    /// Towel action with a 7 s cooldown. The character dries itself, the toy pivot moves aside, and
    /// each sud's scale tween is replayed with a random delay of 3.5 to 5.2 s. The original delay
    /// is then restored, so later plays keep their normal timing.
    /// </summary>
    private void UseTowel()
    {
        TryAction(7f, () =>
        {
            m_towel.GetComponent<Collider>().enabled = false;
            m_character.BathUseTowel(m_towel, m_towelPosition, m_towelEuler);
            MoveToyPivot();

            foreach (Transform suds in m_sudsInUse)
            {                
                TweenScale moveScales = suds.GetComponent<TweenScale>();
                float delay = moveScales.delay;
                moveScales.delay = UnityEngine.Random.Range(3.5f, 5.2f);
                Tweens.StopTweens(suds);
                moveScales.Play();
                moveScales.delay = delay;
            }
        });
    }

   /// <summary>
   /// Only moves the pivot while the toy is in the water, because a dropped toy is positioned by
   /// its own tweens.
   /// </summary>
   private void MoveToyPivot()
   {
        if(m_droppedToy == false)
        {
            StartCoroutine(MoveToyPivotRoutine());
        }
   }

    /// <summary>
    /// Shifts the float pivot by (-0.3, 0, 0.2) after 0.2 s and restores it 6.8 s later, 7 s in
    /// total, matching the towel cooldown.
    /// </summary>
    private IEnumerator MoveToyPivotRoutine()
    {
        Vector3 initialPosition = m_toyPosition;
        yield return new WaitForSeconds(0.2f);
        m_toyPosition += new Vector3(-0.3f, 0, 0.2f);
        yield return new WaitForSeconds(6.8f);
        m_toyPosition = initialPosition;
    }
    
	/// <summary>
	/// Runs the action and returns true only when the previous cooldown has passed. It then sets
	/// the next allowed time to now plus duration, so a zero duration just marks the action time.
	/// </summary>
	private bool TryAction(float duration, Action action)
	{
		if (Time.time >= m_lastActionTime)
		{
			m_lastActionTime = Time.time + duration;
			action();
			return true;
		}
		return false;
	}

	private void SplashWater(Vector3 position)
	{
		m_putDownToyAudioSource.Play();
        // Keeps the splash at the water surface height and moves it only to the x and z of the
        // given point before playing the splash state on animator layer 1.
        position.y = m_dropSplashTransform.position.y;
        m_dropSplashTransform.position = position;
		m_waterAnimator.Play("BathWaterDropletSplash", 1);
	}
}

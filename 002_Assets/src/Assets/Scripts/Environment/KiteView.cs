/*
 * Runs a kite-flying activity on a draggable kite. Dropping the kite on the character starts it
 * through CharacterBehaviour, and Lift detaches the kite and starts two coroutines:
 * PlayingRoutine, which waits out the lift, flies the kite under a MissileBehaviour that chases
 * kitePositionReference, and sets that target each frame from character movement, and
 * ExtraStringCoroutine, which draws a line for the string. LateUpdate places the reference and
 * kite joint according to the flags playing, updatePosition, draggingKite and finishing. Stop
 * brings the kite to the character's hand, and Down, one second later, restores the saved parents
 * and local poses, unsubscribes and releases input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KiteView : DraggableObject
{
    /// <summary>
    /// Target for kitePositionReference while flying; written by the PlayingRoutine loop and read
    /// by LateUpdate.
    /// </summary>
    private Vector3 m_desiredPosition = Vector3.zero;

    public Transform pivot;
    public Animator kiteAnimator;
    public Transform kitePositionReference;
    public Transform kiteHandler;
    public Transform kiteJoint;
    public Vector3 kiteRotationOffsetAngles;
    /// <summary>
    /// Parent and local poses saved in Start, so Down can put the joint, joint group and handler
    /// back after flying re-parents them.
    /// </summary>
    private Transform kiteJointParent;
    public Transform kiteJointsGroup;
    private Vector3 kiteJointsGroupPosition;
    private Vector3 kiteJointsGroupAngles;
    private Vector3 kiteHandlerPosition;
    private Vector3 kiteHandlerAngles;

    /// <summary>
    /// playing is true while the flying loop runs; updatePosition lets LateUpdate move the kite;
    /// finishing holds between Stop and Down; m_moving follows the character's movement events.
    /// </summary>
    private bool playing = false;
    private bool updatePosition = false;
    private bool finishing = false;
    private bool m_moving = false;

    /// <summary>
    /// Seconds since takeoff, clamped to 0..2, feeding the easing of the desired position.
    /// </summary>
    private float tweenProgress = 0;
    private bool draggingKite = false;
    private Vector3 draggingKitePosition = Vector3.zero;

    public MissileBehaviour kiteMissileBehaviour;

    private InputHandler inputHandler;

    public Collider movementCollider = null;

    public AudioSource AudioSource;
    public AudioClip TakeOffClip;
    public AudioClip FlyingClip;

    public Environment kiteEnvironment = null;

    public Transform miffyHand;

    public Transform stringRoot;
    /// <summary>
    /// String root parent and local position saved in Start, used by Down and as the fixed end of
    /// the extra string.
    /// </summary>
    private Transform stringParent;
    private Vector3 stringInitLocPos;

    private LineRenderer extraStringLineRenderer = null;
	private bool renderingExtraString = false;

    // Timers
    private float m_moveEncouragementTimer = 0;
    /// <summary>
    /// Counts down to the next excited line while the character moves; Move resets it to 5.
    /// </summary>
    private float m_moveExcitementTimer = 0;

    void Start()
    {
        //	Init savings for removing
        if (stringParent == null) {
            stringParent = stringRoot.parent;
            stringInitLocPos = stringRoot.localPosition;
        }

        // 	Create LineRenderer
        if (extraStringLineRenderer == null) {
            extraStringLineRenderer = CreateExtraString ();
            extraStringLineRenderer.enabled = false;
        }

        inputHandler = InputHandler.GetInstance();

		Recipient recipient = CharacterBehaviour.GetInstance().GetComponent<Recipient>();
        // Adds the character's Recipient as a drop target; the handler below reacts when the kite
        // is dropped on it.
        AddSpecifiedRecipient(recipient);

        OnDroppedOnRecipient += delegate(Recipient activatedRecipient)
        {
            // Keeps x and z but takes the recipient's height, so the kite rests level with where
            // it was dropped.
            Vector3 newPos = transform.position;
            newPos.y = activatedRecipient.transform.position.y;
            transform.position = newPos;

            //  Launch kite playing mechanic
            CharacterBehaviour.GetInstance().GoPlayWithKite(this);
            CharacterBehaviour.GetInstance().ArrivedAtKite(transform, transform.position);
        };

        kiteJointParent = kiteJoint.parent;
        kiteJointsGroupPosition = kiteJointsGroup.localPosition;
        kiteJointsGroupAngles = kiteJointsGroup.localEulerAngles;
        kiteHandlerPosition = kiteHandler.localPosition;
        kiteHandlerAngles = kiteHandler.localEulerAngles;

        Collider collider = GetComponent<Collider>();
        // The kite can be pressed only while the environment being entered is kiteEnvironment.
        EnvironmentManager.GetInstance().BeginTransition += delegate(EnvironmentTransitionEventArgs transition) 
        {
            if (transition.Environment == kiteEnvironment)
            {
                collider.enabled = true;
            }
            else
            {
                collider.enabled = false;
            }
        };
    }

    // LIFTING UP THE KITE
    // Press kite and move your character to the target
    public void Lift()
    {
        // Entry point of the flight; its callers are outside this class. Order matters: the
        // reference must be detached before PlayingRoutine places it in world space.
        AnalyticsManager.Instance.KiteBeginActivity();

        //  Kite reference floating on air
        kitePositionReference.SetParent(null);
        
        //  Animate rise up
        kiteAnimator.SetTrigger("Lift");
        StartCoroutine(PlayingRoutine ());
        // Start extra string
        StartCoroutine (ExtraStringCoroutine ());

        GetComponent<Collider>().enabled = false;
        // Passes a list holding the character's PressableObject to RestrictInput; UnrestrictInput
        // in Down undoes it.
        List<PressableObject> inputToDeactivate = new List<PressableObject>();
        inputToDeactivate.Add(CharacterBehaviour.GetInstance().GetComponent<PressableObject>());
        WorldInteractionManager.GetInstance().RestrictInput(inputToDeactivate);

        CharacterBehaviour.GetInstance().OnMoveToPosition += Move;
        CharacterBehaviour.GetInstance().OnArrivedAtPosition += StoppedMoving;
        CharacterBehaviour.GetInstance().OnCanceledMovement += StoppedMoving;
        // Disabled while flying; PlayingRoutine later treats it being enabled again as a sign that
        // Down has already run.
        movementCollider.enabled = false;
        
        // After 8 seconds StopButton shows the activity UI whose cancel action stops the kite;
        // Stop cancels it if called first.
        Invoke("StopButton", 8);
    }

    void StopButton()
    {
        ActivityUI.GetInstance().ShowUI(delegate() {
            CharacterBehaviour.GetInstance().StopPlayingWithKite();
        });         
        ActivityUI.GetInstance().ShowButtonCancel(true);
    }

    // STOP FLYING
    public void Stop()
    {
        WorldInteractionManager.GetInstance().SuspendInput = true;
        ActivityUI.GetInstance().ShowButtonCancel(false);

        Debug.Log("Stop()");

        CancelInvoke("StopButton");
        finishing = true;

        kiteMissileBehaviour.Stop();
        Tweens.PlayTweenPosition(kiteMissileBehaviour.transform, CharacterBehaviour.GetInstance().HandPivotLeft, 0.9f, Tweens.EasingMode.inQuad);

        playing = false;
        updatePosition = false;

        Invoke("Down", 1f);
    }

    // DONE FLYING
    public void Down()
    {
        AnalyticsManager.Instance.CompleteActivity();
        Debug.Log("Down()");
        FadeOutAmbient();

        kiteJoint.parent = kiteJointParent;
        kiteMissileBehaviour.transform.SetParent(transform);

        kiteJointsGroup.localPosition = kiteJointsGroupPosition;
        kiteJointsGroup.localEulerAngles = kiteJointsGroupAngles;
        kiteHandler.SetParent(kiteJointsGroup);
        kiteHandler.localPosition = kiteHandlerPosition;
        kiteHandler.localEulerAngles = kiteHandlerAngles;

        finishing = false;

        // Reset string position
        stringRoot.SetParent(stringParent, false);
        stringRoot.localPosition = stringInitLocPos;
        // ExtraStringCoroutine checks this flag each frame and hides its line once it is false.
        renderingExtraString = false;

        kiteAnimator.SetTrigger("Down");

        playing = false;

        WorldInteractionManager.GetInstance().UnrestrictInput();

        CharacterBehaviour.GetInstance().OnMoveToPosition -= Move;
        CharacterBehaviour.GetInstance().OnArrivedAtPosition -= StoppedMoving;
        CharacterBehaviour.GetInstance().OnCanceledMovement -= StoppedMoving;
        Invoke("RestartKite", 2.4f );
        movementCollider.enabled = true;
    }

    /// <summary>
    /// Repeats the re-parenting from Down and lets the kite be pressed again.
    /// </summary>
    void RestartKite()
    {
        GetComponent<Collider>().enabled = true;
        kiteJoint.parent = kiteJointParent;
        kiteMissileBehaviour.transform.SetParent(transform);
    }

    /// <summary>
    /// Runs after Update, so these placements win over other per-frame moves. While dragging the
    /// reference jumps to the drag point; while playing it eases toward m_desiredPosition at rate
    /// deltaTime*5, about 8% of the gap per frame at 60 fps; in the last branch the reference eases
    /// toward the joint and the joint snaps to it with the missile's rotation plus the offset.
    /// </summary>
    void LateUpdate()
    {
        if(updatePosition)
        {
            if(draggingKite)
            {
                kitePositionReference.position = draggingKitePosition;
                kiteJoint.localPosition = Vector3.zero;
                kiteJoint.localEulerAngles = kiteRotationOffsetAngles;
            }
            else if(playing)
            {
                kitePositionReference.position = Vector3.Lerp(kitePositionReference.position, m_desiredPosition, Time.deltaTime * 5);
                kiteJoint.localPosition = Vector3.zero;
                kiteJoint.localEulerAngles = kiteRotationOffsetAngles;
            }
            else
            {
                kitePositionReference.position = Vector3.Lerp(kitePositionReference.position, kiteJoint.position, Time.deltaTime * 6.0f);
                kiteJoint.position = kitePositionReference.position;
                kiteJoint.eulerAngles = kiteMissileBehaviour.transform.eulerAngles + kiteRotationOffsetAngles;
            }
        }
        else if(finishing)
        {
            // Between Stop and Down the joint stays at its parent's origin, so the kite rides the
            // missile as it tweens to the hand.
            kiteJoint.localPosition = Vector3.zero;
            kiteJoint.localEulerAngles = kiteRotationOffsetAngles;
        }
    }

    void FadeInAmbient()
    {
        AudioManager.GetInstance().PlaySound(AudioSource, FlyingClip, true);
    }

    void FadeOutAmbient()
    {
        // The volume tween's callback stops the source once it completes; the background sound
        // switches to the next environment track.
        Tweens.PlayTweenVolume(AudioSource, 0, 1, Tweens.EasingMode.inQuad, delegate {
            AudioSource.Stop();
        });
        AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 2f);
    }

    /// <summary>
    /// Input handlers are hooked first so presses during the lift are already routed here; every
    /// exit path removes them again.
    /// </summary>
    IEnumerator PlayingRoutine ()
    {
        inputHandler.OnPressed += PlayingPress;
        inputHandler.OnReleased += PlayingRelease;
        inputHandler.OnDragged += PlayingDrag;

        //  Start missile behaviour
        kiteMissileBehaviour.transform.position = kiteJoint.position;
        kiteMissileBehaviour.transform.eulerAngles = Vector3.zero;

        // A fixed wait before takeoff; Stop or Down may run during it.
        yield return new WaitForSeconds(5.6f);

        // Stopped during the lift: Stop() sets finishing, Down() enables the movement collider again.
        if (finishing || movementCollider.enabled)
        {
            inputHandler.OnPressed -= PlayingPress;
            inputHandler.OnReleased -= PlayingRelease;
            inputHandler.OnDragged -= PlayingDrag;
            yield break;
        }

        AudioManager.GetInstance().PlaySound(AudioSource, TakeOffClip, false);
        AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Kite.Next(), 2f);
        Invoke("FadeInAmbient", 2);

        playing = true;
        float startTime = Time.time;

        // Starts the target 1 unit up and 5 units along world z from the joint.
        kitePositionReference.position = kiteJoint.position + new Vector3(0,1f,5f);
        kitePositionReference.rotation = kiteJoint.rotation;

        updatePosition = true;

        float movementFactor = 0;

        // The missile is moved to the joint in world space and the joint becomes its child, so the
        // kite moves with the missile; the tween's callback then makes the missile chase
        // kitePositionReference.
        kiteMissileBehaviour.transform.SetParent(null);
        kiteMissileBehaviour.transform.position = kiteJoint.position;
        kiteMissileBehaviour.transform.eulerAngles = Vector3.zero;
        kiteJoint.SetParent(kiteMissileBehaviour.transform);
        Tweens.PlayTweenPosition(kiteMissileBehaviour.transform, kitePositionReference, 0, 0.5f, Tweens.EasingMode.outQuad, delegate() {
            kiteMissileBehaviour.SetTarget(kitePositionReference);
        });

        // Local zero under miffyHand puts the string's end in the hand; the extra string bridges
        // back to the old parent.
        stringRoot.SetParent (miffyHand, false);
        stringRoot.localPosition = Vector3.zero;

        CharacterBehaviourAudioClips.ToysVoiceOvers clips = CharacterBehaviour.GetInstance().AudioClips.Toys;

        // The first nudge to move comes 4 seconds after takeoff.
        m_moveEncouragementTimer = 4;

        while (playing)
        {
            // Update timers
            m_moveExcitementTimer -= Time.deltaTime;
            if (m_moving && m_moveExcitementTimer <= 0)
            {
                // Random.Range(0f,1f) is above 0.65 about 35% of the time, giving a kite-flying
                // line; otherwise a giggle.
                if (Random.Range(0f, 1f) > 0.65f)
                {
                    NarratorManager.GetInstance().StartDialog(clips.KiteFlying.Pick());
                }
                else
                {
                    NarratorManager.GetInstance().StartDialog(CharacterBehaviour.GetInstance().AudioClips.VoiceGiggles.Next());
                }
                m_moveExcitementTimer = 5;
            }

            m_moveEncouragementTimer -= Time.deltaTime;
            // This timer counts down while moving too, so on stopping a line can play at once
            // unless the two-argument StoppedMoving has reset it. KiteFalls needs at least two
            // clips; the next nudge comes after 10 plus 5..12, i.e. 15 to 22 seconds.
            if (!m_moving && m_moveEncouragementTimer <= 0)
            {
                //Narrator
                NarratorManager.GetInstance().StartDialog(clips.KiteFalls[0], clips.KiteFalls[1]);
                ResetMoveTimer(Random.Range(5f, 12f));
            }

            tweenProgress = Mathf.Clamp(Time.time - startTime, 0, 2);

            // movementFactor ramps over about 5 seconds between 0 and 1, and can pass either end
            // by one frame's step.
            if (m_moving && movementFactor < 1)
            {
                movementFactor += Time.deltaTime / 5;
            }
            else if (!m_moving && movementFactor > 0)
            {
                movementFactor -= Time.deltaTime / 5;
            }

			// Example on a 1920x1080 screen: at factor 0, x swings 960±64 and y is 756; at factor
			// 1, x swings 960±704 (1.1*640) and y is 972. Screen.width/3 and /2 use integer
			// division.
			Vector2 point = new Vector2( Mathf.Sin(Time.time) * (movementFactor+0.1f) * (Screen.width/3) + Screen.width/2, movementFactor * (Screen.height * 0.2f) + Screen.height * 0.7f );
            // Mathematiks.FindPointInScreenBasedOnDepth turns the screen point into a world point
            // using -50; dragging uses -40.
            Vector3 desiredPosition = Mathematiks.FindPointInScreenBasedOnDepth(-50, point);

            // The start is re-read from the missile every frame, so the easing starts from where
            // the kite is now, and tweenProgress stops at 2 seconds.
            Vector3 startPosition = kiteMissileBehaviour.transform.position;
            desiredPosition.x = Mathematiks.easeInQuad(tweenProgress, startPosition.x, (desiredPosition.x - startPosition.x), 2f);
            desiredPosition.y = Mathematiks.easeInQuad(tweenProgress, startPosition.y, (desiredPosition.y - startPosition.y), 2f);
            desiredPosition.z = Mathematiks.easeInQuad(tweenProgress, startPosition.z, (desiredPosition.z - startPosition.z), 2f);

            m_desiredPosition = desiredPosition;

            yield return null;
        }

        inputHandler.OnPressed -= PlayingPress;
        inputHandler.OnReleased -= PlayingRelease;
        inputHandler.OnDragged -= PlayingDrag;

        updatePosition = false;
    }

    /// <summary>
    /// Sets the encouragement countdown to 10 seconds plus the given offset.
    /// </summary>
    void ResetMoveTimer(float offset)
    {
        m_moveEncouragementTimer = 10 + offset;
    }

    /// <summary>
    /// Called on each movement order, so excitement lines wait at least 5 seconds after the latest
    /// one.
    /// </summary>
    void Move(Transform navigator, Vector3 position, bool input)
    {
        m_moving = true;
        m_moveExcitementTimer = 5;
    }

    /// <summary>
    /// Both stop events subscribe StoppedMoving; which overload each uses depends on its delegate
    /// type. This one only clears m_moving, while the two-argument one also resets the nudge timer
    /// to 10 seconds.
    /// </summary>
    void StoppedMoving(Transform navigator, Vector3 position, bool input)
    {
        m_moving = false;
    }

    void StoppedMoving(Transform navigator, Vector3 position)
    {
        ResetMoveTimer(0);
        m_moving = false;
    }

    /// <summary>
    /// Only a press above half the screen height starts a drag; character movement is blocked until
    /// release.
    /// </summary>
    void PlayingPress(Vector2 point)
    {
        if(point.y > Screen.height * 0.5f)
        {
            CharacterBehaviour.GetInstance().AllowMovement (false);
            draggingKitePosition = Mathematiks.FindPointInScreenBasedOnDepth(-40.0f, point);
            draggingKite = true;
        }
    }

    /// <summary>
    /// Releasing below 35% of the screen height ends the flight, e.g. below 378 on a 1080-pixel
    /// screen.
    /// </summary>
    void PlayingRelease(Vector2 point)
    {
        if(draggingKite)
        {
            draggingKite = false;
            CharacterBehaviour.GetInstance().AllowMovement (true);
            if(point.y < Screen.height * 0.35f)
            {
                CharacterBehaviour.GetInstance().StopPlayingWithKite();
            }

        }
    }

    void PlayingDrag(Vector2 point, Vector2 delta)
    {
        if(draggingKite)
        {
            draggingKitePosition = Mathematiks.FindPointInScreenBasedOnDepth(-40.0f, point);

            // Miffy is not throwing dirt :)
            if (draggingKitePosition.y < 1.5f)
                draggingKitePosition.y = 1.5f;
        }
    }

	/// <summary>
	/// Builds a separate, unparented two-point line, 0.01 wide, grey fading from transparent at the
	/// start to 0.75 alpha at the end.
	/// </summary>
	LineRenderer CreateExtraString()
	{
		GameObject newString = new GameObject ("ExtraString");

		LineRenderer lineRenderer = newString.AddComponent<LineRenderer> ();
		lineRenderer.material = new Material (Shader.Find ("Sprites/Default"));
		lineRenderer.SetWidth (0.01f, 0.01f);
		lineRenderer.SetColors (new Color (0.75f, 0.75f, 0.75f, 0.0f), new Color (0.75f, 0.75f, 0.75f, 0.75f));
		lineRenderer.SetVertexCount (2);
		return lineRenderer;
	}

	/// <summary>
	/// Each frame joins the string's original parent to the current string root, covering the gap
	/// once the root moves to the hand; Down ends it by clearing renderingExtraString.
	/// </summary>
	IEnumerator ExtraStringCoroutine()
	{
		renderingExtraString = true;
		extraStringLineRenderer.enabled = true;

		Vector3[] positions = new Vector3[2];
		while(renderingExtraString)
		{
			positions[0] = stringParent.position;
			positions[1] = stringRoot.position;
			extraStringLineRenderer.SetPositions (positions);
			yield return null;
		}

		extraStringLineRenderer.enabled = false;

	}
}

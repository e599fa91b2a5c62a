/*
 * Drives the player character's animation, facial expressions, voice lines and scripted
 * interactions on top of a navigator base class that supplies movement, Move/Stop and the arrival,
 * path-change and cancel events. Awake wires listeners on the holder, drop recipient, navigation
 * events, cosmetics holder, time controller and clickable component, so that picking things up,
 * walking, arriving and dressing turn into animator triggers and changes to the animator's integer
 * "State". ChangeState is the gate for writing that integer and raises exit and enter events
 * around each change. Scripted interactions share one pattern: store the target in
 * m_currentInteraction, subscribe an arrival handler, call Move, subscribe cancel handlers, and on
 * arrival detach them all and run a timed coroutine. BlockInteractions and m_preventMovementInput
 * decide whether CanMove allows player-driven movement.
 */
using Newtonsoft.Json.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// The character's logical state is not kept in a field; it lives in the animator's "State"
/// integer, so GetState reads it back from the animator on every call and every method that changes
/// state goes through ChangeState.
/// </summary>
public class CharacterBehaviour : NavigatorBehaviour
{
    /// <summary>
    /// Filled lazily by GetInstance on first use; Awake never assigns it.
    /// </summary>
    private static CharacterBehaviour _instance = null;

    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    private AudioSource m_audioSourceSFX;
    [SerializeField]
    private CharacterBehaviourAudioClips m_audioClips;
    [SerializeField]
    private CharacterAnimationCallbacks m_animationCallbacks;

    public Transform HandPivotLeft;
    public Transform HandPivotRight;

    /// <summary>
    /// SetAnimator compares against this to skip reloading, so the inspector value must match the
    /// controller the animator actually starts with, or the first switch to that type is ignored.
    /// </summary>
    public AnimatorType m_animatorType;

    public CharacterExpressions Expressions;

    public LookAtOverride HeadLookAt;

    private CharacterRecipient m_recipient;
    private Holder m_holder;

    public GameObject NakedTorso;

    private Coroutine m_lookAtCameraRoutine;

    /// <summary>
    /// Handlers receive the integer State value being left or entered.
    /// </summary>
    public delegate void StateChangeHandler(int state);

    /// <summary>
    /// Set when the time period becomes evening or through SetSleepy, and cleared by WakeUp; while
    /// set, Idle schedules yawns instead of idle variations.
    /// </summary>
    private bool m_sleepy = false;
    /// <summary>
    /// While true, movement and idle use the scooter triggers, Update stops scaling animator speed,
    /// and door handling skips walking to the door.
    /// </summary>
    private bool m_scooter = false;
    /// <summary>
    /// True from arrival at the kite until the kite-down sequence ends; also makes GoPlayWithKite
    /// and character clicks do nothing.
    /// </summary>
    private bool m_kite = false;
    private bool m_sitting = false;
    /// <summary>
    /// Tracks the holder's events rather than the holder itself: set by OnHoldObject, cleared by
    /// OnDroppedObject.
    /// </summary>
    private bool m_holdingObject = false;

    /// <summary>
    /// Remembered arm pose, with 0 released, 1 one hand, 2 side, 3 two hands and 4 watering can, so
    /// the parameterless UpdateArmsPosition can restore it after a harvest.
    /// </summary>
    private int m_armsPosition = 0;

    /// <summary>
    /// Handles kept only so StopUsingTowel and BathStopPlayingWithToy can end these sequences
    /// early.
    /// </summary>
    private Coroutine m_useTowerCoroutine;
    private Coroutine m_playingWithToyBoatCoroutine;

    /// <summary>
    /// SuppressAmbientAudio sets both flags together; Yawn, Idle and IdleVariation check them
    /// before scheduling or playing anything.
    /// </summary>
    public bool SuppressYawn = false;
    public bool SuppressIdle = false;

    /// <summary>
    /// Target of the scripted interaction in progress. Each Go/Open/Close/Play call overwrites it,
    /// and the routines read it again after their waits, so it must still point at the same object
    /// when they resume.
    /// </summary>
    private Transform m_currentInteraction;
    /// <summary>
    /// Time of the last accepted click, used to allow at most one giggle every 2 seconds.
    /// </summary>
    private float m_lastClickTime;

    private AudioManager m_audioManager;

    public enum AnimatorType
    {
        General,
        Bath,
        Baking
    }

    /// <summary>
    /// Starts true, so CanMove returns false until AllowMovement(true) or BlockInteractions(false)
    /// clears it.
    /// </summary>
    private bool m_preventMovementInput = true;


    /// <summary>
    /// Searches the scene on the first call and caches the result; because of Unity's null
    /// comparison a destroyed instance also triggers a new search, and the result is null when the
    /// scene has no character.
    /// </summary>
    public static CharacterBehaviour GetInstance()
    {
        if (_instance == null)
        {
            _instance = GameObject.FindObjectOfType<CharacterBehaviour>();
        }
        return _instance;
    }

    public event StateChangeHandler OnEnterState;
    public event StateChangeHandler OnExitState;

    /// <summary>
    /// Read-only access to the voice and sound clip sets for callers outside the class.
    /// </summary>
    public CharacterBehaviourAudioClips AudioClips { get { return m_audioClips; } }

    /// <summary>
    /// Swaps the whole animator controller for the bath or baking scenes. A newly assigned
    /// controller starts from its own parameter defaults, so the State integer is read before the
    /// swap and written back afterwards to keep the same logical state. Requesting the type already
    /// recorded does nothing.
    /// </summary>
    public void SetAnimator(AnimatorType type)
    {
        if (type != m_animatorType)
        {
            m_animatorType = type;

            switch (type)
            {
                case AnimatorType.General:
                    // Loaded from Resources on every switch to this type.
                    RuntimeAnimatorController controller = Resources.Load<RuntimeAnimatorController>("AnimationController/MiffyController");
                    int state = GetState();
                    m_animator.runtimeAnimatorController = controller;
                    m_animator.SetInteger("State", state);
                    break;
                case AnimatorType.Bath:
                    RuntimeAnimatorController bathAnimatorController = Resources.Load<RuntimeAnimatorController>("AnimationController/MiffyController_Bath");
                    int bathState = GetState();
                    m_animator.runtimeAnimatorController = bathAnimatorController;
                    m_animator.SetInteger("State", bathState);
                    break;

                case AnimatorType.Baking:
                    RuntimeAnimatorController bakingAnimatorController = Resources.Load<RuntimeAnimatorController>("AnimationController/MiffyController_Baking");
                    int bakingState = GetState();
                    m_animator.runtimeAnimatorController = bakingAnimatorController;
                    m_animator.SetInteger("State", bakingState);
                    break;
            }
        }
    }

    /// <summary>
    /// Values written by the methods in this class: 0 sleeping, 1 waking, 2 idle, 3 dressing, 4
    /// walking, 6 cooking, 7 gardening, 8 bath, 9 playing, 10 dragged, 11 to 17 ball throwing and
    /// 30 to 34 reactions to a new cosmetic.
    /// </summary>
    public int GetState()
    {
        return m_animator.GetInteger("State");
    }

    public bool HoldingObject()
    {
        return m_holdingObject;
    }

    void Awake()
    {
        // Both components are required: Awake subscribes to their events straight away, so a
        // missing one throws here.
        m_recipient = GetComponent<CharacterRecipient>();
        m_holder = GetComponent<Holder>();

        // Listen for object pick up/drop.
        m_holder.OnHoldObject += (Transform t) =>
            {
                // The Holdable's arm pose is applied only when the object has that component;
                // anything else still counts as held but keeps the previous pose.
                Holdable holdable = t.GetComponent<Holdable>();
                if (holdable != null)
                {
                    UpdateArmsPosition(holdable.armsPosition);
                }
                m_holdingObject = true;
            };

        m_holder.OnDroppedObject += (Transform t) =>
            {
                ReleaseHands();
                m_holdingObject = false;
            };

        // An object dropped onto the character is picked up when it is carriable and not flagged
        // against carrying. A basket is handled by a separate check, held by its own transform and
        // posed at the side, so the two checks do not exclude each other.
        m_recipient.OnDroppedObject += (DraggableObject draggable) =>
            {
                ICarriableView ic = draggable.Target.GetComponent<ICarriableView>();
                if (ic != null && !ic.PreventFromCarrying)
                {
                    m_holder.Hold(draggable.Target);
                }

                BasketView b = draggable.GetComponent<BasketView>();
                if (b != null)
                {
                    m_holder.Hold(b.transform);
                    HoldSide();
                }
            };

        m_recipient.OnHoverEnter += (DraggableObject d) =>
            {
                // Hovering a dragged object over the character turns it toward the camera at once.
                LookAtCamera(0f);
            };

        m_recipient.OnHoverExit += (DraggableObject d) =>
        {

        };

        m_recipient.OnAteFood += (EdibleObject food) =>
            {
                Expressions.SetExpression(CharacterExpressions.Expressions.Eating);
            };

        // Listen for moving action.
        OnMoveToPosition += (Transform navigator, Vector3 destination, bool userInput) =>
            {
                // Triggers fire only on the transition into walking (4), so repeated move events
                // while already walking do not restart the walk animation. The Idle trigger is
                // reset first so an idle queued before the move cannot pull the character out of
                // the walk.
                if (GetState() != 4)
                {
                    m_animator.ResetTrigger("Idle");
                    if (!m_scooter)
                    {
                        m_animator.SetTrigger("Walking");
                    }
                    else
                    {
                        m_animator.SetTrigger("ScooterLoop");
                    }

                    ChangeState(4);
                }
            };

        // Listen for path changes.
        OnChangedPath += (Transform navigator, Vector3 destination, bool userInput) =>
            {
                // Same transition into walking as a new move, but without resetting a pending Idle
                // trigger.
                if (GetState() != 4)
                {
                    if (!m_scooter)
                    {
                        m_animator.SetTrigger("Walking");
                    }
                    else
                    {
                        m_animator.SetTrigger("ScooterLoop");
                    }
                    ChangeState(4);
                }
            };

        // Both arriving and cancelling end in Idle, which re-triggers walking instead if the
        // navigator still reports Moving.
        OnArrivedAtPosition += (Transform navigator, Vector3 destination) =>
            {
                Idle();
            };

        OnCanceledMovement += (Transform navigator, Vector3 destination, bool input) =>
        {
            Idle();
        };

        // Any state change stops a pending look-at-camera turn. ChangeState raises this before
        // writing the new State, so handlers that call ChangeState and then LookAtCamera keep
        // their new turn.
        OnExitState += (int state) =>
            {
                if (m_lookAtCameraRoutine != null)
                {
                    StopCoroutine(m_lookAtCameraRoutine);
                }
            };

        CosmeticEquipmentHolder equipmentHolder = GetComponent<CosmeticEquipmentHolder>();

        equipmentHolder.OnEquippedCosmetic += (CosmeticEquipment c) =>
            {
                // The integer overload of Random.Range excludes its upper bound, so index is 0 to
                // 4 and the reaction state is 30 to 34. Cosmetics whose name contains either
                // listed word always use index 3.
                int index = UnityEngine.Random.Range(0, 5);

                if (c.name.Contains("Backpack") || c.name.Contains("LittleRed"))
                {
                    index = 3;
                }

                // ChangeState comes before LookAtCamera because its exit event stops any running
                // look routine; the reverse order would cancel the turn just started.
                ChangeState(30 + index);

                LookAtCamera(0f);

                // Each index pairs an expression with a duration and schedules Idle after that
                // same time; for example index 1 keeps the head on the active camera and smiles
                // for 3.2 s, then Idle runs.
                if (index == 0)
                {
                    HeadLookAt.Stop();
                    Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling, 3f);
                    Invoke("Idle", 3f);
                }
                else if (index == 1)
                {
                    HeadLookAt.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);
                    Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling, 3.2f);
                    Invoke("Idle", 3.2f);
                }
                else if (index == 2)
                {
                    HeadLookAt.Stop();
                    Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling, 2.1f);
                    Invoke("Idle", 2.1f);
                }
                else if (index == 3)
                {
                    HeadLookAt.Stop();
                    Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling_EyesClosed, 1.2f);
                    Invoke("Idle", 1.2f);
                }
                else if (index == 4)
                {
                    HeadLookAt.Stop();
                    Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling_EyesClosed, 1f);
                    Invoke("Idle", 1f);
                }

                // Plays the next dressing response after every successful equip, whichever index
                // was chosen.
                NarratorManager.GetInstance().StartDialog(m_audioClips.Dressing.DressingActivityResponses.Next());
            };

        equipmentHolder.OnFailedToEquipCosmetic += (c) =>
        {
            // A cosmetic that cannot be equipped gives a shrug and opens the purchase panel on its
            // wardrobe screenshots.
            Shrug();
            IAPView.GetInstance().OpenPanel(IAPView.IAPScreenshots.Wardrobe);
        };

        // Both subscriptions are removed in OnDestroy.
        Singleton<TimeController>.Instance.OnTimePeriodChange += TimePeriodChanged;
        EnvironmentManager.GetInstance().EndTransition += EnvironmentManagerEndTransition;

        GetComponent<PressableObject>().OnClicked += () =>
        {
            // Clicking the character giggles only when it is not on the scooter, flying the kite,
            // sitting or mid environment transition, is in the Idle state, and more than 2 s have
            // passed since the last accepted click: a click at 10 s is accepted, one at 11.5 s is
            // ignored, one at 12.1 s is accepted.
            if (!m_scooter && !m_kite && !m_sitting && !EnvironmentManager.GetInstance().Transitioning)
            {
                if (Time.time - m_lastClickTime > 2f && GetState() == CharacterStates.Idle)
                {
                    // Stop halts navigation even if the giggle is suppressed, and the click time
                    // is still recorded, so suppression does not lift the 2 s throttle.
                    Stop();
                    if (!SuppressYawn)
                    {
                        Giggle();
                    }
                    m_lastClickTime = Time.time;
                }
            }
        };

        m_audioManager = AudioManager.GetInstance();
    }

    void OnDestroy()
    {
        // The time controller is reached through its singleton Instance, while the environment
        // manager is read with GetInstance and null-checked, since it may already be gone during
        // teardown.
        Singleton<TimeController>.Instance.OnTimePeriodChange -= TimePeriodChanged;

        // intentionally using GetInstance to not create one.
        var envManager = EnvironmentManager.GetInstance();
        if (envManager != null)
            envManager.EndTransition -= EnvironmentManagerEndTransition;
    }

    void TimePeriodChanged(TimeController.TimePeriod period)
    {
        // Only evening changes anything. Sleepiness takes effect at the next Idle; a yawn plays
        // right away only if the character is already idle.
        if (period == TimeController.TimePeriod.Evening)
        {
            m_sleepy = true;

            //HACK
            if (GetState() == CharacterStates.Idle)
            {
                Yawn();
            }
        }
    }

    /// <summary>
    /// Runs when an environment transition finishes and releases any head look-at target.
    /// </summary>
    void EnvironmentManagerEndTransition()
    {
        //HACK:
        //Stop character LookAtCamera() when returning to recently loaded environment.
        HeadLookAt.Stop();
    }

    /// <summary>
    /// Silently does nothing without an audio source or clip. All effects share one source, so a
    /// new clip replaces one that is still playing or waiting; delay is in seconds.
    /// </summary>
    private void PlaySfxClip(AudioClip clip, float delay = 0f, bool loop = false)
    {
        if (m_audioSourceSFX == null)
        {
            return;
        }

        if (clip == null)
        {
            return;
        }

        m_audioSourceSFX.clip = clip;
        m_audioSourceSFX.loop = loop;
        m_audioSourceSFX.PlayDelayed(delay);
    }

    /// <summary>
    /// Player movement is allowed only while movement is not blocked and the state is waking (1),
    /// idle (2), walking (4) or the first ball-throw state (11); for example gardening (7) or
    /// dragged (10) returns false.
    /// </summary>
    public override bool CanMove()
    {
        int state = GetState();

        return m_preventMovementInput == false && (state == 2 || state == 4 || state == 11 || state == 1);
    }

    /// <summary>
    /// On the scooter this only switches to the scooter idle. On foot, if the navigator is still
    /// moving, for example when a delayed Idle fires mid-walk, it re-triggers walking and leaves
    /// the state alone.
    /// </summary>
    public void Idle()
    {
        if (!m_scooter)
        {

            if (Moving)
            {
                m_animator.SetTrigger("Walking");
            }
            else
            {

                // Update scales animator speed while walking, so it is reset to normal before the
                // idle plays.
                m_animator.speed = 1f;
                m_animator.SetTrigger("Idle");
                ChangeState(2);

                LookAtCamera(1f);
                // Pending calls are cancelled before new ones are scheduled, so at most one yawn
                // and one idle variation are ever waiting.
                CancelInvoke("IdleVariation");
                CancelInvoke("Yawn");
                // With 60% odds, a sleepy character yawns 1 to 15 s later; otherwise an idle
                // variation comes 3 to 15 s later. Each is skipped entirely while its suppress
                // flag is set.
                if (m_sleepy)
                {
                    if (!SuppressYawn && Random.Range(0f, 1f) < 0.6f)
                    {
                        Invoke("Yawn", Random.Range(1f, 15f));
                    }
                }
                else
                {
                    if (!SuppressIdle && Random.Range(0f, 1f) < 0.6f)
                    {
                        Invoke("IdleVariation", Random.Range(3f, 15f));
                    }
                }
            }
        }
        else
        {
            m_animator.SetTrigger("ScooterIdle");
            ChangeState(2);
        }
    }

    /// <summary>
    /// Schedules the idle by name through Unity's Invoke, so CancelInvoke("Idle") can withdraw it.
    /// </summary>
    public void Idle(float delay)
    {
        Invoke("Idle", delay);
    }

    void IdleVariation()
    {
        // Checked again at run time because suppression may have been switched on after this call
        // was scheduled.
        if (SuppressIdle)
        {
            return;
        }

        m_animator.SetTrigger("IdleVariation");
        // Passes the whole idle voice set to the ambient player rather than one clip.
        AudioManager.GetInstance().PlayAmbient(m_audioClips.VoiceIdles);
    }

    public void Shrug()
    {
        m_animator.SetTrigger("Shrug");

        // Range(0, 10) gives 0 to 9, so only 8 or 9 pass: a spoken shrug 2 times in 10.
        if (UnityEngine.Random.Range(0, 10) > 7)
        {
            NarratorManager.GetInstance().StartDialog(m_audioClips.VoiceShrugs.Pick());
        }
    }

    /// <summary>
    /// When called mid-walk, the base class's arrival handling ends the walk before the state is
    /// set to dressing (3).
    /// </summary>
    public void Dress()
    {
        if (GetState() == 4)
        {
            ArrivedAtPosition();
        }
        ChangeState(3);

    }

    public void Cook()
    {
        ChangeState(6);
        m_animator.SetTrigger("Cooking");
    }

    /// <summary>
    /// Clears a leftover tickles trigger so it cannot fire as soon as the bath starts.
    /// </summary>
    public void Bath()
    {
        ChangeState(8);
        m_animator.SetTrigger("Bath");
        m_animator.ResetTrigger("BathTickles");
    }

    public void BathLookAround()
    {
        m_animator.SetTrigger("BathIdleVariation");
    }

    public void DiveInBath()
    {
        m_animator.SetTrigger("BathDiveWash");
    }

    /// <summary>
    /// The coroutine handle is stored so StopUsingTowel can cut the sequence short.
    /// </summary>
    public void BathUseTowel(Animator towel, Vector3 towelPosition, Vector3 towelEuler)
    {
        m_animator.SetTrigger("BathTowel");
        m_useTowerCoroutine = StartCoroutine(BathUseTowelRoutine(towel, towelPosition, towelEuler));
    }

    /// <summary>
    /// Timeline from the call: at 0.9 s the towel moves to the right hand and tweens into place
    /// over 0.25 s, at 1.9 s it moves closer, at 5.9 s it moves back out, and at 6.7 s it returns
    /// to its old parent and its given world position and rotation, and its collider is switched
    /// back on. If stopped early, the later steps do not run.
    /// </summary>
    IEnumerator BathUseTowelRoutine(Animator towel, Vector3 towelPosition, Vector3 towelEuler)
    {
        // Captured before reparenting so the towel can be put back under the same parent at the
        // end.
        Transform towelParent = towel.transform.parent;

        yield return new WaitForSeconds(0.9f);

        towel.transform.SetParent(HandPivotRight);
        towel.SetTrigger("Use");
        Tweens.PlayTweenLocalPosition(towel.transform, new Vector3(-0.101f, -0.095f, 0.54f), 0.25f, Tweens.EasingMode.inQuad);
        Tweens.PlayTweenLocalRotation(towel.transform, new Vector3(-2.82f, -88.661f, -86.69601f), 0.25f, Tweens.EasingMode.inQuad);

        yield return new WaitForSeconds(1f);

        Tweens.PlayTweenLocalPosition(towel.transform, new Vector3(0.003f, -0.128f, 0.235f), 0.25f, Tweens.EasingMode.inQuad);

        yield return new WaitForSeconds(4f);

        Tweens.PlayTweenLocalPosition(towel.transform, new Vector3(-0.101f, -0.095f, 0.54f), 0.25f, Tweens.EasingMode.inQuad);

        yield return new WaitForSeconds(0.8f);

        towel.transform.SetParent(towelParent);
        // World-space tweens, because the towel is back under its original parent and the target
        // values passed in are world pose values.
        Tweens.PlayTweenPosition(towel.transform, towelPosition, 0.25f, Tweens.EasingMode.inQuad);
        Tweens.PlayTweenRotation(towel.transform, towelEuler, 0.25f, Tweens.EasingMode.inQuad);
        towel.GetComponent<Collider>().enabled = true;
    }

    public void StopUsingTowel()
    {
        if (m_useTowerCoroutine != null)
        {
            StopCoroutine(m_useTowerCoroutine);
        }
    }

    public void UseSoap(Transform soap, System.Action finishedAction)
    {
        StartCoroutine(UseSoapRoutine(soap, finishedAction));
    }

    /// <summary>
    /// The soap goes to the left hand 1.5 s after the trigger and is returned to its old parent 5.5
    /// s later, about 7 s in all; finishedAction must not be null, since it is invoked without a
    /// check.
    /// </summary>
    IEnumerator UseSoapRoutine(Transform soap, System.Action finishedAction)
    {
        m_animator.SetTrigger("BathSoap");

        Vector3 soapPosition = soap.position;
        Vector3 soapEuler = soap.eulerAngles;
        Transform soapParent = soap.parent;

        yield return new WaitForSeconds(1.5f);

        // Assigning parent keeps the world position, so the tween then slides the soap from where
        // it was to the hand pivot.
        soap.parent = HandPivotLeft;
        Tweens.PlayTweenLocalPosition(soap, Vector3.zero, 0.2f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(5.5f);

        soap.parent = soapParent;

        finishedAction.Invoke();
    }

    public void BathSplash()
    {
        m_animator.SetTrigger("BathSplash");
    }

    /// <summary>
    /// The handle is stored so BathStopPlayingWithToy can end the sequence, which leaves the toy in
    /// the hand.
    /// </summary>
    public void BathPlayWithToy(Transform toy)
    {
        m_playingWithToyBoatCoroutine = StartCoroutine(BathPlayWithToyRoutine(toy));
    }

    IEnumerator BathPlayWithToyRoutine(Transform toy)
    {
        // Clears leftover bath and drop-toy triggers so neither cuts the toy animation short.
        m_animator.ResetTrigger("Bath");
        m_animator.ResetTrigger("BathDropToy");
        Transform toyParent = toy.parent;

        m_animator.SetTrigger("BathToyPlay");

        yield return new WaitForSeconds(0.5f);

        // Half a second into the animation the toy is moved to the right hand and turned -90
        // degrees about y over 0.5 s.
        toy.parent = HandPivotRight;
        Tweens.PlayTweenLocalPosition(toy, Vector3.zero, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenLocalRotation(toy, new Vector3(0f, -90f, 0f), 0.5f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(10f);

        // The toy may have been destroyed during the 10 s of play; Unity's null check skips
        // reparenting in that case.
        if (toy != null)
        {
            toy.parent = toyParent;
        }
    }

    public void BathStopPlayingWithToy()
    {
        if (m_playingWithToyBoatCoroutine != null)
        {
            StopCoroutine(m_playingWithToyBoatCoroutine);
        }
    }

    public void BathDropToy()
    {
        m_animator.SetTrigger("BathDropToy");
    }

    public void BathTickles()
    {
        m_animator.SetTrigger("BathTickles");
        // Clearing the bath trigger keeps a pending bath re-entry from overriding the tickle.
        m_animator.ResetTrigger("Bath");
        NarratorManager.GetInstance().StartDialog(m_audioClips.Bathroom.Tickles.Pick());
    }

    /// <summary>
    /// The walk has two points, 2 units in front of the sink pivot along +z and then the pivot, so
    /// the approach ends facing in. The cancel handlers are attached only after Move is called, so
    /// movement events raised by that call do not count as a cancellation; later moves, path
    /// changes or cancels do.
    /// </summary>
    public void BathroomGoWashHands(Transform washingHands)
    {
        m_currentInteraction = washingHands;

        // Listen for arrival.
        OnArrivedAtPosition += BathroomWashHands;
        Move(new Vector3[] { washingHands.GetComponent<WashHands>().m_pivot.position + new Vector3(0, 0, 2), washingHands.GetComponent<WashHands>().m_pivot.position });

        // Listen for changes (should stop doing the washing hands)
        OnChangedPath += CancelWashHands;
        OnMoveToPosition += CancelWashHands;
        OnCanceledMovement += CancelWashHands;
    }

    /// <summary>
    /// Runs once on arrival: all four handlers are detached so neither the arrival nor a later move
    /// can trigger this flow again, and world input stays suspended until the routine ends.
    /// </summary>
    public void BathroomWashHands(Transform nav, Vector3 position)
    {
        StartCoroutine(BathroomWashHandsRoutine());

        OnArrivedAtPosition -= BathroomWashHands;
        OnChangedPath -= CancelWashHands;
        OnMoveToPosition -= CancelWashHands;
        OnCanceledMovement -= CancelWashHands;

        //HACK:
        WorldInteractionManager.GetInstance().SuspendInput = true;
    }

    /// <summary>
    /// Timeline: 0.5 s snapping onto the sink pivot, a 1 s wait before the tap opens, 3.6 s of
    /// running water, 1 s before the finishing line, then camera, collider and input are restored
    /// and the character steps back. The own collider is off throughout so the character cannot be
    /// clicked or dragged mid-wash.
    /// </summary>
    public IEnumerator BathroomWashHandsRoutine()
    {
        BlockInteractions(true);
        GetComponent<Collider>().enabled = false;

        //HACK
        WashHands washHands = m_currentInteraction.GetComponent<WashHands>();
        washHands.transitionCamera.ActivateCamera();

        StopCoroutine(m_lookAtCameraRoutine);
        Tweens.PlayTweenPosition(transform, washHands.m_pivot, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(transform, washHands.m_pivot.eulerAngles, 0.5f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.5f);

        // Range(0, 1) above 0.75 gives roughly 1 chance in 4 of an idle line, delayed by 2 s.
        if (Random.Range(0f, 1f) > 0.75f)
        {
            NarratorManager.GetInstance().StartDialog(2f, m_audioClips.VoiceIdles.Pick());
        }

        // With the toothbrush flag false the shared tap trigger plays the hand-washing variant;
        // brushing sets it true.
        m_animator.SetBool("Toothbrush", false);
        m_animator.SetTrigger("BathroomTap");

        yield return new WaitForSeconds(1f);

        washHands.Tap();

        yield return new WaitForSeconds(3.6f);

        washHands.Stop();

        yield return new WaitForSeconds(1f);

        NarratorManager.GetInstance().StartDialog(m_audioClips.Bathroom.FinishedTeeth.Pick());

        GetComponent<Collider>().enabled = true;

        //camera->camera cut.
        washHands.transitionCamera.ReturnToPreviousCamera();

        washHands.Stop();

        //HACK:
        WorldInteractionManager.GetInstance().SuspendInput = false;

        // CanMove reads m_preventMovementInput, which BlockInteractions sets, so movement is
        // released just for the Move that steps 2 units back, then blocked again for 0.6 s of that
        // walk before being freed.
        BlockInteractions(false);
        Move(washHands.m_pivot.position + new Vector3(0, 0, 2), false);
        BlockInteractions(true);
        yield return new WaitForSeconds(0.6f);
        BlockInteractions(false);
    }

    /// <summary>
    /// Detaches every handler of the wash flow, releases world input and stops the sink if the
    /// stored interaction has one; the Unity null check on m_currentInteraction covers a destroyed
    /// target.
    /// </summary>
    private void CancelWashHands(Transform nav, Vector3 position, bool input)
    {
        OnArrivedAtPosition -= BathroomWashHands;
        OnChangedPath -= CancelWashHands;
        OnMoveToPosition -= CancelWashHands;
        OnCanceledMovement -= CancelWashHands;

        //HACK:
        WorldInteractionManager.GetInstance().SuspendInput = false;

        if (m_currentInteraction != null)
        {
            WashHands wash = m_currentInteraction.GetComponent<WashHands>();
            if (wash != null)
            {
                wash.Stop();
            }
        }
    }

    public void BathroomGoBrushTeeth(Transform toothBrush)
    {
        m_currentInteraction = toothBrush;

        // Listen for arrival.
        OnArrivedAtPosition += BathroomBrushTeeth;
        // Same two-point approach as hand washing, ending on the brush pivot; the cancel handlers
        // are again attached only after Move is called.
        Move(new Vector3[] { toothBrush.GetComponent<ToothBrush>().pivot.position + new Vector3(0, 0, 2), toothBrush.GetComponent<ToothBrush>().pivot.position });

        // Listen for changes (should stop doing the brushing teeth)
        OnMoveToPosition += CancelBrushTeeth;
        OnChangedPath += CancelBrushTeeth;
        OnCanceledMovement += CancelBrushTeeth;
    }

    /// <summary>
    /// Reached through any move, path change or cancelled move before arrival; undoes the
    /// subscriptions and stops the brush on the stored target, if it still exists.
    /// </summary>
    private void CancelBrushTeeth(Transform nav, Vector3 pos, bool input)
    {
        OnArrivedAtPosition -= BathroomBrushTeeth;
        OnMoveToPosition -= CancelBrushTeeth;
        OnChangedPath -= CancelBrushTeeth;
        OnCanceledMovement -= CancelBrushTeeth;

        //HACK
        WorldInteractionManager.GetInstance().SuspendInput = false;

        if (m_currentInteraction != null)
        {
            ToothBrush toothBrush = m_currentInteraction.GetComponent<ToothBrush>();
            if (toothBrush != null)
            {
                toothBrush.Stop();
            }
        }
    }

    /// <summary>
    /// Runs once on arrival, detaches the cancel context and suspends world input for the length of
    /// the routine.
    /// </summary>
    public void BathroomBrushTeeth(Transform nav, Vector3 pos)
    {
        StartCoroutine(BathroomBrushTeethRoutine());

        //disconnect the CancelBrushTeeth context.
        OnArrivedAtPosition -= BathroomBrushTeeth;
        OnMoveToPosition -= CancelBrushTeeth;
        OnChangedPath -= CancelBrushTeeth;
        OnCanceledMovement -= CancelBrushTeeth;

        //HACK
        WorldInteractionManager.GetInstance().SuspendInput = true;
    }

    /// <summary>
    /// Timeline from arrival: 0.5 s align, 1.04 s to the brushing start, 4 s brushing, 2 s of tap,
    /// 6.28 s before the finished line, 2 s more, then the step back with 0.6 s blocked, about 16.4
    /// s in all. Idle voices and yawns stay suppressed until the step back.
    /// </summary>
    IEnumerator BathroomBrushTeethRoutine()
    {
        Singleton<AnalyticsManager>.Instance.BathroomBrushTeeth();

        ToothBrush toothBrush = m_currentInteraction.GetComponent<ToothBrush>();

        SuppressAmbientAudio(true, 0f);

        BlockInteractions(true);

        StopCoroutine(m_lookAtCameraRoutine);

        Tweens.PlayTweenPosition(transform, toothBrush.pivot, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(transform, toothBrush.pivot.eulerAngles, 0.5f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.5f);

        // About 1 chance in 4 of a step line as the character reaches the sink.
        if (Random.Range(0f, 1f) > 0.75f)
        {
            NarratorManager.GetInstance().StartDialog(m_audioClips.Bathroom.Step);
        }

        m_animator.SetBool("Toothbrush", true);
        m_animator.SetTrigger("BathroomTap");

        yield return new WaitForSeconds(1.04f);

        HeadLookAt.Stop();
        NarratorManager.GetInstance().StartDialog(m_audioClips.Bathroom.BrushTeeth);

        toothBrush.BrushTeeth();

        yield return new WaitForSeconds(4f);

        toothBrush.Tap();

        yield return new WaitForSeconds(2f);

        toothBrush.StopTap();

        yield return new WaitForSeconds(6.28f);

        NarratorManager.GetInstance().StartDialog(m_audioClips.Bathroom.FinishedTeeth.Pick());

        toothBrush.Stop();

        yield return new WaitForSeconds(2f);

        // GetComponentInChildren also checks the parent object itself, so the first Animator in
        // the parent's hierarchy receives Stop.
        m_currentInteraction.parent.GetComponentInChildren<Animator>().SetTrigger("Stop");

        WorldInteractionManager.GetInstance().SuspendInput = false;

        BlockInteractions(false);
        SuppressAmbientAudio(false, 0f);
        Move(toothBrush.pivot.position + new Vector3(0, 0, 2), false);
        BlockInteractions(true);
        yield return new WaitForSeconds(0.6f);
        BlockInteractions(false);
    }

    public void Playing()
    {
        ChangeState(9);
    }

    /// <summary>
    /// state 0 starts a throw, but only when the current state is outside 11 to 17, so a throw
    /// already in progress is not retriggered. The new state is always 11 + state; for example
    /// PlayingThrowBall(2) enters state 13.
    /// </summary>
    public void PlayingThrowBall(int state)
    {
        if (state == 0)
        {
            bool playingCheck = GetState() < 11 || GetState() > 17;

            if (playingCheck)
            {
                CancelInvoke("Yawn");
                CancelInvoke("IdleVariation");
                m_animator.SetTrigger("PlayThrowBall");
            }
        }

        if (m_lookAtCameraRoutine != null)
        {
            StopCoroutine(m_lookAtCameraRoutine);
        }

        ChangeState(11 + state);
    }

    /// <summary>
    /// StopAllCoroutines on the expressions clears timed expressions still running so they cannot
    /// override the sleeping face.
    /// </summary>
    public void Sleep()
    {
        ChangeState(0);
        m_animator.SetTrigger("Sleeping");
        Expressions.StopAllCoroutines();
        Expressions.SetDefaultExpression(CharacterExpressions.Expressions.Sleeping);
    }

    public void PrepareToSleepYawn()
    {
        ChangeState(0);
        m_animator.SetTrigger("PrepareToSleepYawn");
        NarratorManager.GetInstance().StartDialog(AudioClips.VoiceYawns.Next());
        Expressions.SetExpression(0f, CharacterExpressions.Expressions.Yawn, 2f);
    }

    /// <summary>
    /// Whatever is held is dropped before the sleep preparation starts.
    /// </summary>
    public void PrepareToSleep()
    {
        m_holder.Drop();
        ChangeState(0);
        m_animator.SetTrigger("PrepareToSleep");
    }

    /// <summary>
    /// Both staged wake triggers are cleared so a leftover stage cannot replay after the full
    /// wake-up, and sleepiness and yawn suppression are lifted.
    /// </summary>
    public void WakeUp()
    {
        m_animator.ResetTrigger("WakeUp_1");
        m_animator.ResetTrigger("WakeUp_2");
        ChangeState(1);
        m_animator.SetTrigger("WakeUp");
        m_sleepy = false;
        SuppressYawn = false;
    }

    /// <summary>
    /// The trigger name is built from position, so 2 fires "WakeUp_2"; for stages above 1 the first
    /// stage's trigger is cleared so it does not replay.
    /// </summary>
    public void WakingUp(int position)
    {
        if (position > 1)
        {
            m_animator.ResetTrigger("WakeUp_1");
        }

        ChangeState(1);
        m_animator.SetTrigger("WakeUp_" + position);
    }

    public void SetSleepy()
    {
        m_sleepy = true;
    }

    /// <summary>
    /// Delays up to 0.1 s are applied at once; longer ones go through a coroutine, for example 0.05
    /// is immediate while 2 waits 2 s. A delayed call is not cancelled by a later immediate one and
    /// still applies when its wait ends.
    /// </summary>
    public void SuppressAmbientAudio(bool value, float delay = 0f)
    {
        if (delay > 0.1f)
        {
            StartCoroutine(SetCharacterAmbientAudioCoroutine(value, delay));
        }
        else
        {
            SuppressYawn = SuppressIdle = value;
        }
    }

    IEnumerator SetCharacterAmbientAudioCoroutine(bool value, float delay)
    {
        yield return new WaitForSeconds(delay);
        SuppressIdle = SuppressYawn = value;
    }

    public void Yawn()
    {
        Yawn(true);
    }

    /// <summary>
    /// Does nothing while yawns are suppressed; otherwise a pending idle variation is cancelled so
    /// it cannot play over the yawn, which holds the yawn face for 5 s.
    /// </summary>
    public void Yawn(bool playAudio)
    {
        if (SuppressYawn)
        {
            return;
        }
        CancelInvoke("IdleVariation");
        m_animator.SetTrigger("Yawn");
        Expressions.SetExpression(0f, CharacterExpressions.Expressions.Yawn, 5f);
        if (playAudio)
        {
            AudioManager.GetInstance().PlayAmbient(m_audioClips.VoiceYawns);
        }
    }

    /// <summary>
    /// Picking up the character only takes effect when CanMove allows it; it then stops walking,
    /// enters the dragged state (10) and faces the camera.
    /// </summary>
    public void Dragging()
    {
        if (CanMove())
        {
            Stop();
            Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling_EyesClosed, 2f);
            ChangeState(10);
            LookAtCamera(0f);
        }
    }

    public void Cheer()
    {
        m_animator.SetTrigger("Cheer");
        Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling_EyesClosed, 3f);
    }

    /// <summary>
    /// Does nothing, and raises no events, when the requested state is the current one. Leaving the
    /// idle state cancels scheduled yawns and idle variations. The exit event gets the old state
    /// because State is still unchanged when it fires; RandomValue, from 0 to 100, is refreshed
    /// before State is written.
    /// </summary>
    public void ChangeState(int state)
    {
        int currentState = m_animator.GetInteger("State");

        if (currentState != state)
        {
            if (currentState == CharacterStates.Idle)  // if changing from Idle state, prevent waking up voice interrupting narration.
            {
                CancelInvoke("Yawn");
                CancelInvoke("IdleVariation");
            }

            if (OnExitState != null)
            {
                OnExitState(GetState());
            }

            m_animator.SetFloat("RandomValue", UnityEngine.Random.Range(0f, 100f));
            m_animator.SetInteger("State", state);

            if (OnEnterState != null)
            {
                OnEnterState(state);
            }
        }
    }

    public void HoldOneHand()
    {
        m_animator.SetTrigger("HoldOneHand");
    }

    public void HoldTwoHands()
    {
        m_animator.SetTrigger("HoldTwoHands");
    }

    public void HoldSide()
    {
        m_animator.SetTrigger("HoldSide");
    }

    /// <summary>
    /// Layer 1 is checked for both the current and the next animator state, so the trigger is set
    /// only when the watering-can pose is neither playing nor being entered; a trigger set while
    /// already there would stay armed and fire later.
    /// </summary>
    public void HoldWateringCan()
    {
        //check current state first, if it is not the one, then trigger.
        if (!m_animator.GetCurrentAnimatorStateInfo(1).IsName("Hold_WateringCan"))
        {
            if (!m_animator.GetNextAnimatorStateInfo(1).IsName("Hold_WateringCan"))
            {
                m_animator.SetTrigger("HoldWateringCan");
            }
        }
    }

    public void ReleaseHands()
    {
        m_animator.SetTrigger("ReleaseHands");
    }

    /// <summary>
    /// Restarts the turn so only one look-at routine runs at a time.
    /// </summary>
    public void LookAtCamera(float delay)
    {
        if (m_lookAtCameraRoutine != null)
        {
            StopCoroutine(m_lookAtCameraRoutine);
        }
        m_lookAtCameraRoutine = StartCoroutine(LookAtCameraRoutine(delay));
    }

    /// <summary>
    /// After the delay the target is the active camera's position moved to the character's own
    /// height, so only yaw changes. The turn runs at 360 degrees per second until within 1 degree;
    /// a 90 degree gap takes about 0.25 s. It also writes the inherited m_desiredRotation.
    /// </summary>
    public IEnumerator LookAtCameraRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        Vector3 flatCameraPosition = CameraManager.GetInstance().GetActiveCamera().transform.position;
        flatCameraPosition.y = transform.position.y;

        m_desiredRotation = Quaternion.LookRotation(flatCameraPosition - transform.position);

        while (Quaternion.Angle(m_desiredRotation, transform.rotation) > 1f)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, m_desiredRotation, Time.deltaTime * 360f);
            yield return 0;
        }
    }

    //HACK: Draggable's block all interactions, another mechanism would be better,
    //I tried many times to get something done correctly but it has ended always in this hack.  
    public void AllowMovement(bool allow)
    {
        // Direct switch for CanMove's movement flag; unlike BlockInteractions it leaves the
        // environment lock alone.
        m_preventMovementInput = !allow;
        Debug.Log("Allow Movement: " + allow);
    }

    public void BakingIdle()
    {
        m_animator.SetTrigger("BakingIdle");
    }

    public void BakingGiggle()
    {
        m_animator.SetTrigger("BakingGiggle");
    }

    public void BakingMix()
    {
        m_animator.SetTrigger("BeginStirring");
    }

    public void BakingDropMixture()
    {
        m_animator.SetTrigger("DropMixture");
    }

    public void BakingPreparePourMixture()
    {
        m_animator.SetTrigger("PrepareToPourMixture");
    }

    public void BakingIcing()
    {
        m_animator.SetTrigger("Icing");
    }

    public void PickUpTray()
    {
        m_animator.SetTrigger("PickUpTray");
    }

    public void PutDownTray()
    {
        m_animator.SetTrigger("PutDownTray");
    }

    /// <summary>
    /// Faces the chair horizontally over 0.25 s and moves to the point halfway along the flat line
    /// to climbPosition, at climbPosition's height; for example from (0,0,0) to (2,1,0) the halfway
    /// point is (1,1,0). The two later tweens pass an extra number ahead of their time, 1 and 1.5,
    /// which stages the final step and the reset to zero rotation after the first move.
    /// </summary>
    public void ClimbChair(Vector3 climbPosition)
    {
        StopCoroutine(m_lookAtCameraRoutine);

        Vector3 directionVector = (new Vector3(climbPosition.x, transform.position.y, climbPosition.z) - transform.position);
        Quaternion rotQ = Quaternion.LookRotation(directionVector, Vector3.up);

        Tweens.PlayTweenRotation(transform, rotQ.eulerAngles, 0.25f, Tweens.EasingMode.outQuad);
        m_animator.SetTrigger("ClimbChairUp");

        Tweens.PlayTweenPosition(transform, climbPosition - directionVector/2, 1f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenPosition(transform, climbPosition, 1f, 0.5f, Tweens.EasingMode.inQuad);
        Tweens.PlayTweenRotation(transform, Vector3.zero, 1.5f, 1f, Tweens.EasingMode.inQuad);
    }

    /// <summary>
    /// Every garden action enters state 7 through this method before its own trigger.
    /// </summary>
    public void Gardening()
    {
        ChangeState(7);
    }

    public void SitDown()
    {
        Gardening();
        m_animator.SetTrigger("SitDown");
    }

    public void Dig()
    {
        Gardening();
        m_animator.SetTrigger("Dig");

        // The dig sound is delayed 1.65 s to land with the animation.
        PlaySfxClip(m_audioClips.DigClips.Pick(), 1.65f);

        //--------> Audio

        if (Random.Range(0f, 1f) > 0.8f)
        {
            NarratorManager.GetInstance().StartDialog(AudioClips.Garden.MiffyDigging.Next());
        }
        else
        {
            NarratorManager.GetInstance().StartDialog(AudioClips.VoiceIdles.Next());
        }
    }

    public void WaterPlant()
    {
        Gardening();
        m_animator.SetTrigger("WaterPlant");
        // Turns the character 35 degrees about y on every call, so repeated waterings add up.
        transform.Rotate(0f, 35f, 0f);
        NarratorManager.GetInstance().StartDialog(AudioClips.Garden.MiffyWatering.Next());
    }

    public void Sow()
    {
        Gardening();
        m_animator.SetTrigger("PlantSeed");

        // About one sow in four adds a seed line after a 3 s delay.
        if (Random.Range(0f, 1f) > 0.75f)
        {
            NarratorManager.GetInstance().StartDialog(3f, AudioClips.Garden.SeedPlanted.Next());
        }
    }

    public void TendPlant()
    {
        Gardening();
        m_animator.SetTrigger("TendPlant");

        PlaySfxClip(m_audioClips.PatClips.Pick(), 1.5f);

        // Half the time the no-harvest line plays; of the rest, a second 50% draw picks the
        // tending line or an idle line, about 25% each.
        if (Random.Range(0f, 1f) > 0.5)
        {
            NarratorManager.GetInstance().StartDialog(AudioClips.Garden.NoHarvest.Next());
        }
        else if (Random.Range(0f, 1f) > 0.5f)
        {
            NarratorManager.GetInstance().StartDialog(AudioClips.Garden.MiffyTending.Next());
        }
        else
        {
            NarratorManager.GetInstance().StartDialog(AudioClips.VoiceIdles.Next());
        }
    }

    public void Harvest(GardenPlantView plantView)
    {
        StartCoroutine(HarvestRoutine(plantView));
    }

    /// <summary>
    /// The plant's harvest animation index selects entries in both three-element time arrays, so it
    /// must be 0 to 2. For index 1 the plant is taken into the hand 2.18 s after the trigger, and
    /// the reaction line comes 1.62 s after that.
    /// </summary>
    IEnumerator HarvestRoutine(GardenPlantView plantView)
    {
        HeadLookAt.Stop();

        int animIndex = plantView.Model.HarvestAnimation;
        m_animator.SetInteger("PickAnimIndex", animIndex);
        m_animator.SetTrigger("Pick");

        float[] harvestTimes = new float[]{ 1.6f, 2.18f, 2f };
        float[] harvestEndTimes = new float[]{ 0.20f, 1.62f, 4.7f };

        //HACK: 
        //Garden tomatoes need the pot to rotate.
        if (animIndex == 2)
        {
            Tweens.PlayTweenLocalRotation(plantView.transform, new Vector3(38f, 0f, -15f),  0.3f, 0.5f, Tweens.EasingMode.outQuad); 
        }

        yield return new WaitForSeconds(harvestTimes[animIndex]);

        PlaySfxClip(m_audioClips.HarvestFlower);
        plantView.UpdateViewHarvested();

        // The plant is detached from its bed before the holder takes it, and its draggable is
        // switched on so it can then be dragged like any other held object.
        plantView.transform.parent = null;
        m_holder.Hold(plantView.transform);

        // Hands are released first and the remembered arm pose is re-applied at the end of the
        // routine.
        ReleaseHands();

        plantView.GetComponentInChildren<DraggableObject>().enabled = true;

        yield return new WaitForSeconds(harvestEndTimes[animIndex]);

        if (plantView.GetModel().ItemCategory == "Vegetables")
        {
            // rand below 0.3 plays the first pair of clips; rand - 0.3 below 0.3 means rand below
            // 0.6, giving the second pair; the rest plays the fifth clip, so 30/30/40 odds, and
            // the list needs at least five entries.
            float rand = Random.Range(0f, 1f);

            if (rand < 0.3f)
            {
                NarratorManager.GetInstance().StartDialog(AudioClips.Garden.CarrotHarvested[0], AudioClips.Garden.CarrotHarvested[1]);
            }
            else if (rand - 0.3f < 0.3f)
            {
                NarratorManager.GetInstance().StartDialog(AudioClips.Garden.CarrotHarvested[2], AudioClips.Garden.CarrotHarvested[3]);
            }
            else
            {
                NarratorManager.GetInstance().StartDialog(AudioClips.Garden.CarrotHarvested[4]);
            }
        }
        else
        {
            NarratorManager.GetInstance().StartDialog(AudioClips.Garden.PickFlower.Pick());
        }

        Singleton<AnalyticsManager>.Instance.GardenHarvest(plantView.GetModel().ItemID);

        UpdateArmsPosition();
    }

    /// <summary>
    /// Shows the bare torso mesh and hides every active cosmetic found under the character.
    /// </summary>
    public void Naked()
    {
        NakedTorso.SetActive(true);
        CosmeticEquipment[] cosmeticEquipment = GetComponentsInChildren<CosmeticEquipment>();
        for (int i = 0; i < cosmeticEquipment.Length; i++)
        {
            cosmeticEquipment[i].gameObject.SetActive(false);
        }
    }

    public void NodPositive()
    {
        Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling_EyesClosed, 2f);
        m_animator.SetTrigger("NodPositive");
    }

    /// <summary>
    /// Reactivates each equipped cosmetic; if none of them uses the torso slot, the default
    /// cosmetics are shown too so the torso is covered.
    /// </summary>
    public void Dressed()
    {
        NakedTorso.SetActive(false);

        CosmeticEquipmentHolder equipmentHolder = GetComponent<CosmeticEquipmentHolder>();
        List<CosmeticEquipment> equippedCosmetics = equipmentHolder.GetEquippedCosmetics();
        bool wearingTop = false;
        for (int i = 0; i < equippedCosmetics.Count; i++)
        {
            equippedCosmetics[i].gameObject.SetActive(true);

            if (equippedCosmetics[i].GetSlotsUsed().Contains(CosmeticEquipment.CosmeticEquipmentSlotType.TORSO))
            {
                wearingTop = true;
            }
        }

        // enable default if not wearing any tops
        if (!wearingTop)
        {
            List<CosmeticEquipment> defaultCosmetics = equipmentHolder.GetDefaultCosmetics();
            for (int i = 0; i < defaultCosmetics.Count; i++)
            {
                defaultCosmetics[i].gameObject.SetActive(true);
            }
        }
    }

    public void UpdateArmsPosition()
    {
        UpdateArmsPosition(m_armsPosition);
    }

    /// <summary>
    /// The pose is stored before use and a pending release trigger is cleared so an earlier drop
    /// cannot undo the new pose. Values other than 0 to 4 are stored but play nothing.
    /// </summary>
    public void UpdateArmsPosition(int armsPosition)
    {
        m_armsPosition = armsPosition;

        m_animator.ResetTrigger("ReleaseHands");

        if (armsPosition == 0)
        {
            ReleaseHands();
        }
        else if (armsPosition == 1)
        {
            HoldOneHand();
        }
        else if (armsPosition == 2)
        {
            HoldSide();
        }
        else if (armsPosition == 3)
        {
            HoldTwoHands();
        }
        else if (armsPosition == 4)
        {
            HoldWateringCan();
        }
    }

    /// <summary>
    /// Pending idle variations and yawns are cancelled so they cannot interrupt the giggle.
    /// </summary>
    public void Giggle()
    {
        CancelInvoke("IdleVariation");
        CancelInvoke("Yawn");

        m_animator.SetTrigger("Giggle");
        Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling_EyesClosed, 1.5f);
        NarratorManager.GetInstance().StartDialog(m_audioClips.VoiceGiggles.Pick());
    }


    public void GiggleOneHand()
    {
        m_animator.SetTrigger("GiggleOneHand");
    }

    /// <summary>
    /// On the scooter or while holding something the door simply opens without the character
    /// walking there; otherwise it walks to the door's open pivot, with cancel handlers attached
    /// after the Move call, and the scripted sequence runs on arrival.
    /// </summary>
    public void OpenDoor(Transform doorView)
    {
        if (UsingScooter() || HoldingObject())
        {
            doorView.GetComponent<DoorView>().Open();
        }
        else
        {
            m_currentInteraction = doorView;
            OnArrivedAtPosition += ArrivedToOpenDoor;
            Move(doorView.GetComponent<DoorView>().openPivot.position, true);
            OnMoveToPosition += CancelOpenDoor;
            OnChangedPath += CancelOpenDoor;
            OnCanceledMovement += CancelOpenDoor;
        }
    }

    /// <summary>
    /// Chained tweens: 0.3 s to align with the pivot, the open animation over a 0.7 s hold, the
    /// door opens, a 45 degree turn over 0.5 s, then interactions are unblocked. The call to
    /// CancelOpenDoor only detaches handlers so this runs once.
    /// </summary>
    void ArrivedToOpenDoor(Transform nav, Vector3 pos)
    {
        StopCoroutine(m_lookAtCameraRoutine);

        CancelOpenDoor(nav, pos, true);
        BlockInteractions(true);
        DoorView door = m_currentInteraction.GetComponent<DoorView>();
        Tweens.PlayTweenRotation(transform, door.openPivot.eulerAngles, 0f, 0.3f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenPosition(transform, door.openPivot.position, 0f, 0.3f, Tweens.EasingMode.outQuad, () =>
        {
            m_animator.SetTrigger("OpenDoor");
            Tweens.PlayTweenPosition(transform, door.openPivot.position, 0f, 0.7f, Tweens.EasingMode.outQuad, () =>
            {
                door.Open();
                Tweens.PlayTweenRotation(transform, door.openPivot.eulerAngles + new Vector3(0, 45f, 0f), 0f, 0.5f, Tweens.EasingMode.outQuad, () =>
                {
                    BlockInteractions(false);
                });
            });
        });
    }

    private void CancelOpenDoor(Transform nav, Vector3 pos, bool input)
    {
        OnArrivedAtPosition -= ArrivedToOpenDoor;
        OnMoveToPosition -= CancelOpenDoor;
        OnChangedPath -= CancelOpenDoor;
        OnCanceledMovement -= CancelOpenDoor;
    }

    public void CloseDoor(Transform doorView)
    {
        if (UsingScooter() || HoldingObject())
        {
            doorView.GetComponent<DoorView>().Close();
        }
        else
        {
            m_currentInteraction = doorView;
            OnArrivedAtPosition += ArrivedToCloseDoor;
            Move(doorView.GetComponent<DoorView>().closePivot.position, true);
            OnMoveToPosition += CancelCloseDoor;
            OnChangedPath += CancelCloseDoor;
            OnCanceledMovement += CancelCloseDoor;
        }
    }

    /// <summary>
    /// Same chain as opening but with a 0.8 s hold, and world input is also suspended until the
    /// final turn finishes.
    /// </summary>
    void ArrivedToCloseDoor(Transform nav, Vector3 pos)
    {
        StopCoroutine(m_lookAtCameraRoutine);

        CancelCloseDoor(nav, pos, true);
        BlockInteractions(true);
        WorldInteractionManager.GetInstance().SuspendInput = true;
        DoorView door = m_currentInteraction.GetComponent<DoorView>();
        Tweens.PlayTweenRotation(transform, door.closePivot.eulerAngles, 0f, 0.3f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenPosition(transform, door.closePivot.position, 0f, 0.3f, Tweens.EasingMode.outQuad, () =>
        {
            m_animator.SetTrigger("CloseDoor");
            Tweens.PlayTweenPosition(transform, door.closePivot.position, 0f, 0.8f, Tweens.EasingMode.outQuad, () =>
            {
                door.Close();
                Tweens.PlayTweenRotation(transform, door.closePivot.eulerAngles + new Vector3(0, 45f, 0f), 0f, 0.5f, Tweens.EasingMode.outQuad, () =>
                {
                    BlockInteractions(false);
                    WorldInteractionManager.GetInstance().SuspendInput = false;
                });
            });
        });
    }

    private void CancelCloseDoor(Transform nav, Vector3 pos, bool input)
    {
        OnArrivedAtPosition -= ArrivedToCloseDoor;
        OnMoveToPosition -= CancelCloseDoor;
        OnChangedPath -= CancelCloseDoor;
        OnCanceledMovement -= CancelCloseDoor;
    }

    /// <summary>
    /// Interactions are blocked and world input suspended from the moment the walk starts, not only
    /// on arrival.
    /// </summary>
    public void PlayJackInTheBox(Transform jackInTheBox)
    {
        m_currentInteraction = jackInTheBox;
        OnArrivedAtPosition += ArrivedAtJackInTheBox;
        Move(jackInTheBox.GetComponent<JackInTheBox>().m_pivot.position, true);
        OnChangedPath += CancelJackInTheBox;
        OnMoveToPosition += CancelJackInTheBox;
        OnCanceledMovement += CancelJackInTheBox;
        //HACK
        BlockInteractions(true);
        WorldInteractionManager.GetInstance().SuspendInput = true;
    }

    /// <summary>
    /// CancelJackInTheBox clears the input suspension, so it is set again right after the handlers
    /// are detached.
    /// </summary>
    private void ArrivedAtJackInTheBox(Transform navigator, Vector3 position)
    {
        CancelJackInTheBox(navigator, position, true);
        WorldInteractionManager.GetInstance().SuspendInput = true;
        StartCoroutine(JackInTheBox());
    }

    private void CancelJackInTheBox(Transform navigator, Vector3 position, bool input)
    {
        OnArrivedAtPosition -= ArrivedAtJackInTheBox;
        OnChangedPath -= CancelJackInTheBox;
        OnMoveToPosition -= CancelJackInTheBox;
        OnCanceledMovement -= CancelJackInTheBox;

        //HACK
        WorldInteractionManager.GetInstance().SuspendInput = false;
    }

    /// <summary>
    /// Raised once the character is aligned with the box, just before the winding animation starts.
    /// </summary>
    public event System.Action BeginJackInBoxEvent;

    /// <summary>
    /// The end trigger is cleared first so a leftover one cannot skip the winding. The routine
    /// leaves interactions blocked; PlayJackInTheBoxEnd or PlayJackInTheBoxFail must follow to
    /// release them.
    /// </summary>
    IEnumerator JackInTheBox()
    {
        m_animator.ResetTrigger("JackInTheBox_End");

        JackInTheBox jackInTheBox = m_currentInteraction.GetComponent<JackInTheBox>();
        BlockInteractions(true);
        StopCoroutine(m_lookAtCameraRoutine);

        HeadLookAt.Stop();
        Tweens.PlayTweenPosition(transform, jackInTheBox.m_pivot.position, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(transform, jackInTheBox.m_pivot.eulerAngles, 0.5f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.5f);

        if (BeginJackInBoxEvent != null)
            BeginJackInBoxEvent();

        m_animator.SetTrigger("JackInTheBox");
        m_currentInteraction.GetComponentInParent<Animator>().SetTrigger("Play");

        // About one time in three a winding line plays.
        if (Random.Range(0f, 1f) > 0.65f)
        {
            NarratorManager.GetInstance().StartDialog(m_audioClips.Toys.JackWinding.Pick());
        }
    }

    public void PlayJackInTheBoxEnd()
    {
        StartCoroutine(JackInTheBoxEndRoutine());
    }

    /// <summary>
    /// The box pops with the character's reaction, a giggle comes 1.2 s later, and 1.4 s after that
    /// the head watches the box for 4 s while control returns and the character idles.
    /// </summary>
    IEnumerator JackInTheBoxEndRoutine()
    {
        m_currentInteraction.GetComponentInParent<Animator>().SetTrigger("Pop");
        m_animator.SetTrigger("JackInTheBox_End");
        yield return new WaitForSeconds(1.2f);

        Expressions.SetExpression(0f, CharacterExpressions.Expressions.Smiling_EyesClosed, 3f);
        NarratorManager.GetInstance().StartDialog(m_audioClips.VoiceGiggles.Pick());

        yield return new WaitForSeconds(1.4f);

        HeadLookAt.LookAt(m_currentInteraction);
        HeadLookAt.Invoke("Stop", 4f);

        BlockInteractions(false);
        Idle();
    }

    public void PlayJackInTheBoxFail()
    {
        m_currentInteraction.GetComponentInParent<Animator>().SetTrigger("Fail");
        BlockInteractions(false);
        Idle();
    }

    /// <summary>
    /// m_sitting is set before the sit finishes, so character clicks stop giggling at once;
    /// StandUpFromSitting clears it.
    /// </summary>
    public void SitOnCouch(SeatView seat)
    {
        m_holder.Drop();
        StartCoroutine(SitOnCouchRoutine(seat));
        m_sitting = true;
    }

    /// <summary>
    /// Interactions stay blocked for the whole sit; the stand-up routine releases them 1 s after
    /// its trigger.
    /// </summary>
    IEnumerator SitOnCouchRoutine(SeatView seat)
    {
        BlockInteractions(true);
        StopCoroutine(m_lookAtCameraRoutine);
        Tweens.PlayTweenPosition(transform, seat.m_frontPivot, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(transform, seat.m_frontPivot.eulerAngles, 0.5f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.5f);

        m_animator.SetTrigger("SitOnCouch");
    }

    public void StandUpFromSitting()
    {
        StartCoroutine(StandUpFromSittingRoutine());
    }

    IEnumerator StandUpFromSittingRoutine()
    {
        m_animator.SetTrigger("StandFromSitting");

        yield return new WaitForSeconds(1f);

        BlockInteractions(false);

        m_sitting = false;
    }

    /// <summary>
    /// While walking on foot, animator speed follows the navigator's relative speed; Idle sets it
    /// back to 1.
    /// </summary>
    public override void Update()
    {
        base.Update();

        if (Moving && !m_scooter)
        {
            m_animator.speed = GetRelativeSpeed();
        }
    }

    /// <summary>
    /// Calls to this method are compiled out unless DEBUG is defined. Number keys 1 to 7 each look
    /// up a scene object by name and move the environment manager to it.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private void JumpToEnv()
    {
        EnvironmentManager environmentManager = GameObject.FindObjectOfType<EnvironmentManager>();

        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            Environment env1 = GameObject.Find("GardeningActivityEnvironment").GetComponent<Environment>();
            environmentManager.MoveToEnvironment(env1);
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            Environment env2 = GameObject.Find("MiffyLivingRoom").GetComponent<Environment>();
            environmentManager.MoveToEnvironment(env2);
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            Environment env3 = GameObject.Find("MiffyHouseExterior").GetComponent<Environment>();
            environmentManager.MoveToEnvironment(env3);
        }

        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            Environment env4 = GameObject.Find("MiffyKitchen").GetComponent<Environment>();
            environmentManager.MoveToEnvironment(env4);
        }

        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            Environment env5 = GameObject.Find("MiffyDownstairs").GetComponent<Environment>();
            environmentManager.MoveToEnvironment(env5);
        }

        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            Environment env6 = GameObject.Find("MiffyBedroom").GetComponent<Environment>();
            environmentManager.MoveToEnvironment(env6);
        }

        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            Environment env7 = GameObject.Find("MiffyBathroom").GetComponent<Environment>();
            environmentManager.MoveToEnvironment(env7);
        }
    }

    public void ReadBook()
    {
        m_animator.SetTrigger("ReadSitting");
    }

    public void TurnPage()
    {
        m_animator.SetTrigger("TurnPage");
    }

    public void StopReading()
    {
        m_animator.SetTrigger("StopReadSitting");
    }

    public event System.Action JumpedOnScooter;
    public event System.Action JumpedOffScooter;

    /// <summary>
    /// Anything held is dropped before mounting.
    /// </summary>
    public void JumpOnScooter()
    {
        Debug.Log("CharacterBehaviour::JumpOnScooter");

        m_holder.Drop();

        m_scooter = true;
        m_animator.SetTrigger("JumpOnScooter");

        if (JumpedOnScooter != null)
            JumpedOnScooter();
    }

    /// <summary>
    /// Only acts while on the scooter. The pressable's Clicked is called while m_scooter is still
    /// true, so if that raises OnClicked the Awake handler sees the scooter flag and does not
    /// giggle.
    /// </summary>
    public void JumpOffScooter()
    {
        if (m_scooter)
        {
            Debug.Log("CharacterBehaviour::JumpOffScooter");

            Stop();
            GetComponent<PressableObject>().Clicked();

            m_scooter = false;
            m_animator.SetTrigger("JumpOffScooter");

            if (JumpedOffScooter != null)
                JumpedOffScooter();
        }
    }

    public bool UsingScooter()
    {
        return m_scooter;
    }

    /// <summary>
    /// Looks up the environment manager on every call, locks or unlocks it, and sets the same
    /// movement flag CanMove reads.
    /// </summary>
    public void BlockInteractions(bool block)
    {
        EnvironmentManager env = FindObjectOfType<EnvironmentManager>();

        env.LockEnvironment(block);
        m_preventMovementInput = block;
    }

    //------------ KITE ----------

    public void GoPlayWithKite(KiteView kite)
    {
        // Ignored while a kite session is already running; otherwise walking stops and the kite is
        // recorded as the current interaction.
        if (m_kite)
        {
            return;
        }

        Stop();

        m_currentInteraction = kite.transform;
    }

    public void CancelKite(Transform nav, Vector3 position, bool input)
    {
        // Only input-driven events detach the kite handlers; ArrivedAtKite passes true to detach
        // them itself.
        if (input)
        {
            OnArrivedAtPosition -= ArrivedAtKite;
            OnMoveToPosition -= CancelKite;
            OnChangedPath -= CancelKite;
            OnCanceledMovement -= CancelKite;
        }
    }

    /// <summary>
    /// Stops any tweens on the kite, parents it to the character facing world forward and snaps it
    /// onto the character's pose. The routine is started by name because Unity can only stop a
    /// coroutine by name when it was started by name, as StopPlayingWithKite does.
    /// </summary>
    public void ArrivedAtKite(Transform nav, Vector3 position)
    {
        Tweens.StopTweens(m_currentInteraction);

        m_kite = true;

        CancelKite(nav, position, true);

        StopCoroutine(m_lookAtCameraRoutine);

        m_animator.ResetTrigger("Idle");
        BlockInteractions(true);

        KiteView currentInteraction = m_currentInteraction.GetComponent<KiteView>();

        currentInteraction.transform.SetParent(transform);

        Tweens.PlayTweenRotation(transform, new Vector3(0f, 0f, 0f), 0.25f, Tweens.EasingMode.outQuad);

        currentInteraction.transform.position = transform.position;
        currentInteraction.transform.rotation = transform.rotation;

        StartCoroutine("StartPlayingWithKite");
    }

    /// <summary>
    /// Timeline: lift, 2 s, start line with a 4 s delay and the handle goes into the hand, 4.7 s,
    /// flying loop, 0.3 s. Only then is movement allowed, clicking the character ends the session,
    /// and the head follows the kite.
    /// </summary>
    IEnumerator StartPlayingWithKite()
    {
        KiteView kite = m_currentInteraction.GetComponent<KiteView>();
        m_animator.SetTrigger("KiteLift");
        kite.Lift();
        yield return new WaitForSeconds(2f);

        NarratorManager.GetInstance().StartDialog(4f, AudioClips.Toys.KiteStart.Pick());

        m_holder.Hold(kite.kiteHandler);

        yield return new WaitForSeconds(4.7f);

        m_animator.SetTrigger("KitePlaying");

        yield return new WaitForSeconds(.3f);

        m_preventMovementInput = false;

        GetComponent<PressableObject>().OnClicked += StopPlayingWithKite;
        HeadLookAt.LookAt(kite.kiteMissileBehaviour.transform);
    }

    /// <summary>
    /// Sequence: face the camera, lock movement, stop walking, put the kite at the character and
    /// stop it, 1 s, end line, drop the handle, 2.4 s of the kite-down animation, unparent the
    /// kite, then release every lock, idle and report the finished activity with the configured
    /// kite modifier.
    /// </summary>
    IEnumerator StopPlayingWithKiteRoutine()
    {
        LookAtCamera(0f);
        HeadLookAt.Stop();
        m_preventMovementInput = true;

        Stop();

        KiteView kite = m_currentInteraction.GetComponent<KiteView>();

        m_currentInteraction.position = transform.position;
        m_currentInteraction.rotation = transform.rotation;
        kite.Stop();

        yield return new WaitForSeconds(1f);

        NarratorManager.GetInstance().StartDialog(AudioClips.Toys.KiteEnd.Pick());

        m_holder.Drop();

        ReleaseHands();

        m_animator.SetTrigger("KiteDown");
        yield return new WaitForSeconds(2.4f);

        kite.transform.SetParent(null);

        m_kite = false;

        BlockInteractions(false);
        WorldInteractionManager.GetInstance().SuspendInput = false;
        Idle();

        Singleton<TimeController>.Instance.EndActivity(this, Singleton<GameConfigurationManager>.Instance.Gameplay.KiteActivityModifier);
    }

    /// <summary>
    /// Unsubscribes itself first so a second click cannot start another stop, and halts the start
    /// routine in case the session is ended before it finished.
    /// </summary>
    public void StopPlayingWithKite()
    {
        GetComponent<PressableObject>().OnClicked -= StopPlayingWithKite;
        StopCoroutine("StartPlayingWithKite");
        StartCoroutine(StopPlayingWithKiteRoutine());
    }

    /// <summary>
    /// Aligns rotation and position to the given pose over 0.25 s, then starts the feeding routine
    /// from the position tween's callback.
    /// </summary>
    public void FeedFish(Transform characterPosition)
    {
        BlockInteractions(true);
        StopCoroutine(m_lookAtCameraRoutine);
        Tweens.PlayTweenRotation(transform, characterPosition.eulerAngles, 0.25f, Tweens.EasingMode.outQuad);

        Tweens.PlayTweenPosition(transform, characterPosition.position, 0f, 0.25f, Tweens.EasingMode.outQuad, () =>
            {
                StartCoroutine(FeedFishRoutine());
            });
    }

    /// <summary>
    /// Idle voices are suppressed during the 3 s feed; afterwards the character steps 2 units along
    /// +z, blocked for 1 s of that walk, then idles and voices resume.
    /// </summary>
    IEnumerator FeedFishRoutine()
    {
        SuppressAmbientAudio(true, 0f);
        m_animator.SetTrigger("FeedFish");

        NarratorManager.GetInstance().StartDialog(m_audioClips.LivingRoom.FeedFish.Pick());

        yield return new WaitForSeconds(3f);

        BlockInteractions(false);
        Move(transform.position + new Vector3(0, 0, 2), false);
        BlockInteractions(true);
        yield return new WaitForSeconds(1f);
        BlockInteractions(false);
        Idle();
        SuppressAmbientAudio(false, 0f);
    }

    public void JumpOutOfBed()
    {
        m_animator.SetTrigger("JumpFromBed");
    }

    /// <summary>
    /// Play jumps the animator straight into the walking state instead of waiting on a trigger. The
    /// upstairs trigger fires only when the 0.3 s turn toward the stairs completes, while the move
    /// to the pivot runs over 0.5 s.
    /// </summary>
    public void GoUpstairs(Transform stairsPivot)
    {
        if (m_lookAtCameraRoutine != null)
        {
            StopCoroutine(m_lookAtCameraRoutine);
        }

        m_animator.ResetTrigger("Idle");

        ChangeState(4);
        m_animator.Play("Walking");

        Tweens.PlayTweenRotation(transform, stairsPivot.eulerAngles, 0, 0.3f, Tweens.EasingMode.outQuad, () =>
        {
            m_animator.SetTrigger("Upstairs");
        });

        Tweens.PlayTweenPosition(transform, stairsPivot.position, 0, 0.5f, Tweens.EasingMode.outQuad);
    }
}

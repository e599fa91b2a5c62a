/*
 * Keeps track of which environment the character and camera are in and moves between environments,
 * either by swipe or by direct calls. A swipe passes lock, pressed-object and drag checks, becomes
 * one of four neighbor transitions and is then validated. Timed transitions run as a coroutine
 * that moves the character and tweens the ambient light, while zero-time ones jump the camera,
 * character and lighting at once. BeginTransition and EndTransition are raised around both kinds
 * and switch dragging off in between. Locking blocks swipes, transitions and MoveToEnvironment,
 * but not SetCurrentEnvironment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentManager : MonoBehaviour
{
    private static EnvironmentManager _instance;

    //Input manager reference necessary to listen to swipe actions.
    [SerializeField]
    private InputHandler m_inputHandler;

    [SerializeField]
    private SelectionManager m_selectionManager;

    [SerializeField]
    private DragManager m_dragManager;

    [SerializeField]
    private CharacterMovementManager m_movementManager;

    [SerializeField]
    private Environment m_currentEnvironment;

    /// <summary>
    /// Set when the drag manager starts a drag and cleared on pointer release or by the next swipe,
    /// so a swipe during a drag does not change environment.
    /// </summary>
    private bool m_draggingItem;
    private bool m_movingToEnvironment;
    private bool m_lockEnvironment;

    [SerializeField]
    private Transform m_cameraTarget;

    [SerializeField]
    private CameraBehaviour m_cameraBehaviour;

    public event Action<EnvironmentTransitionEventArgs> BeginTransition;
    public event Action EndTransition;

    // Dynamic lighting for environment
    [SerializeField]
    private Light m_environmentUnderlight;

    [SerializeField]
    private CharacterBehaviour m_character;
    /// <summary>
    /// False between BeginTransition and EndTransition through the handlers added in Start. CanDrag
    /// requires it.
    /// </summary>
    private bool m_canDrag = true;

    [SerializeField]
    private TutorialManager m_tutorialManager;

    public event Action<string> EnvironmentLockedTutorial;

    public Environment CurrentEnvirontment
    {
        get
        {
            return m_currentEnvironment;
        }
    }

    public bool Locked
    {
        get
        {
            return m_lockEnvironment;
        }
    }

    public static EnvironmentManager GetInstance()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<EnvironmentManager>();
        }
        return _instance;
    }

    /// <summary>
    /// True only while DoTransition runs, and ValidateTransition rejects new transitions meanwhile.
    /// Instant jumps never set it.
    /// </summary>
    public bool Transitioning
    {
        get;
        private set;
    }

    /// <summary>
    /// Earliest time a null transition may be logged again. ValidateTransition pushes it 5 seconds
    /// ahead after each log.
    /// </summary>
    private DateTime reportNullParameterTime = DateTime.Now;

    public bool CanDrag()
    {
        // Allowed only outside transitions, and only when the character state is Idle or one of
        // the numeric states 4 or 5.
        var state = m_character.GetState();

        return m_canDrag && //Simple conditional to prevent the player from dragging things around while switching environments
               (state == CharacterStates.Idle || state == 4 || state == 5); //Extra check not to mix exploring and carrying items
    }

    // Use this for initialization
    void Start()
    {
        // Subscribe to dragmanager events, give them standard anonyous delegates.
        m_dragManager.OnDraggedObject += delegate (DraggableObject draggable) { m_draggingItem = true; };
        m_inputHandler.OnReleased += delegate (Vector2 position) { m_draggingItem = false; };
        m_inputHandler.OnSwiped += SwipeEnvironmentInteraction;
        // The camera starts at the midground. JumpToEnvironmentPosition at the end of Start moves
        // it to the spawn point if there is one.
        m_cameraTarget.position = m_currentEnvironment.Midground;
        if (m_cameraBehaviour == null)
        {
            m_cameraBehaviour = FindObjectOfType<CameraBehaviour>();
        }

        // Added before the initial jump, so that jump's Begin and End pair leaves dragging
        // enabled.
        BeginTransition += delegate (EnvironmentTransitionEventArgs t) { m_canDrag = false; };
        EndTransition += delegate () { m_canDrag = true; };

        if (GameModeSelection.SNUFFY_ACTIVITY)
        {
            // In this game mode, the serialized environment is replaced by a scene object found by
            // name before the first jump.
            m_currentEnvironment = GameObject.Find("SnuffyBallActivityEnvironment").GetComponent<Environment>();
            Debug.Log("Snuffy!");
        }

        AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 2.0f);

        JumpToEnvironmentPosition(true);
    }

    private void SwipeEnvironmentInteraction(Vector2 startPosition, Vector2 endPosition)
    {
        if (m_lockEnvironment)
        {
            return;
        }

        // Based on a rudimentary premise that if there is a pressed object, do not swipe.
        if (m_selectionManager.LastPressSelectionObject != null)
        {
            Debug.Log("Can't transition, presed> " + m_selectionManager.LastPressSelectionObject);
            return;
        }

        // A swipe that arrives while a drag is flagged is swallowed and clears the flag.
        if (m_draggingItem)
        {
            m_draggingItem = false;
            return;
        }

        //Only transition when the user is in the default state, of using the Scooter or the Closet.
        if (CanDrag())
        {
            m_character.Stop();
            // The character is stopped first. The snapped swipe direction is negated, so the
            // neighbor on the side opposite the snapped direction is chosen.
            Transition(-InputHandler.SnappedDirection(startPosition, endPosition));
        }
    }

    void JumpToEnvironmentPosition(bool changedEnvironment)
    {
        if (m_currentEnvironment.SpawnPoint != null)
        {
            // The camera target goes to the spawn point if one is set, otherwise to the midground.
            m_cameraTarget.position = m_currentEnvironment.SpawnPoint.position;
        }
        else
        {
            m_cameraTarget.position = m_currentEnvironment.Midground;
        }

        if (changedEnvironment)
        {
            // A jump raises Begin and End back to back, so listeners see a complete transition
            // with no delay. The character is then placed at the spawn point and sent to the
            // midground.
            OnBeginTransition(new EnvironmentTransitionEventArgs(m_currentEnvironment));
            OnEndTransition();
            m_character.transform.position = m_currentEnvironment.SpawnPoint.position;
            m_character.transform.rotation = m_currentEnvironment.SpawnPoint.rotation;
            m_character.Move(m_currentEnvironment.Midground, false);
            // Lighting is set instantly here, unlike the one-second tween at the end of
            // DoTransition.
            SetAmbientColor(m_currentEnvironment, false);
            CameraManager.GetInstance().ReturnToMainCamera();
        }

        // Runs for every jump, whether or not the environment changed.
        m_cameraBehaviour.FixPosition();
    }

    public bool Transition(Vector2 direction)
    {
        // Only exact unit directions pick a neighbor. Any other vector, such as zero or a
        // diagonal, returns false.
        if (direction == Vector2.left)
        {
            return Transition(CurrentEnvirontment.LeftEnvironmentTransition);
        }
        if (direction == Vector2.right)
        {
            return Transition(CurrentEnvirontment.RightEnvironmentTransition);
        }
        if (direction == Vector2.up)
        {
            return Transition(CurrentEnvirontment.UpEnvironmentTransition);
        }
        if (direction == Vector2.down)
        {
            return Transition(CurrentEnvirontment.DownEnvironmentTransition);
        }
        return false;
    }

    public bool Transition(EnvironmentTransition transition)
    {
        if (ValidateTransition(transition))
        {
            // StartCoroutine runs DoTransition up to its first yield right away, so
            // BeginTransition listeners and the first move see the old current environment. The
            // assignment below switches it before the wait ends, so the ambient color set after
            // the wait comes from the target environment.
            if (transition.TransitionTime > 0.0f)
            {
                StartCoroutine(DoTransition(transition));
            }
            else
            {
                // An instant transition must set the environment before jumping, because the jump
                // reads its spawn point, midground and colors.
                m_currentEnvironment = transition.Environment;
                JumpToEnvironmentPosition(true);
            }
            m_currentEnvironment = transition.Environment;
            return true;
        }
        return false;
    }

    bool ValidateTransition(EnvironmentTransition transition)
    {
        // Checks run in this order. A transition to the current environment fails silently, and
        // the tutorial gate reports through an event instead of the log.
        if (m_lockEnvironment)
        {
            Debug.Log("EnvironmentManager::ValidateTransition - Cannot transition, as the environment is locked.");
            return false;
        }

        if (transition == null)
        {
            // Null parameters are logged at most once per 5 seconds. A null at time t logs and
            // moves the next report to t+5, so any nulls before then are silent.
            var now = DateTime.Now;
            if (now > reportNullParameterTime)
            {
                Debug.Log("EnvironmentManager::ValidateTransition - Cannot transition, the parameter is null.");
                reportNullParameterTime = now.AddSeconds(5.0);
            }
            return false;
        }

        if (Transitioning)
        {
            Debug.Log("EnvironmentManager::ValidateTransition - Cannot transition, Already transitioning.");
            return false;
        }

        if (transition.Environment == CurrentEnvirontment)
        {
            return false;
        }

        if (transition.Environment == null)
        {
            Debug.Log("EnvironmentManager::ValidateTransition - No environment reference found on transition");
            return false;
        }

        if (m_character.UsingScooter() && !transition.Environment.CanScooter)
        {
            Debug.Log("EnvironmentManager::ValidateTransition - You can't use the scooter in this environmet. You silly Miffy.");
            return false;
        }

        // During the tutorial, environments are gated by object name: the living room only outside
        // freemium mode and until it is unlocked, the kitchen until it is unlocked.
        // EnvironmentLockedTutorial receives the blocked name.
        if (m_tutorialManager.TutorialActive)
        {
            switch (transition.Environment.name)
            {
                case "MiffyLivingRoom":
                    if (!IAPManager.Freemium && !m_tutorialManager.LivingRoomUnlocked)
                    {
                        if (EnvironmentLockedTutorial != null)
                        {
                            EnvironmentLockedTutorial(transition.Environment.name);
                        }
                        return false;
                    }
                    break;
                case "MiffyKitchen":
                    if (!m_tutorialManager.KitchenUnlocked)
                    {
                        if (EnvironmentLockedTutorial != null)
                        {
                            EnvironmentLockedTutorial(transition.Environment.name);
                        }
                        return false;
                    }
                    break;
                default:
                    break;
            }
        }

        return true;
    }

    IEnumerator DoTransition(EnvironmentTransition transition)
    {
        // The flag spans the whole wait, which blocks overlapping transitions.
        Transitioning = true;
        EnvironmentTransitionEventArgs args = new EnvironmentTransitionEventArgs(transition);
        OnBeginTransition(args);

        m_movingToEnvironment = true;
        // The move is issued at the start and again after TransitionTime seconds, with the same
        // target and offset.
        m_movementManager.MoveToEnvironment(args.MiffyTarget, m_character, transition.SpawnTargetXOffset);

        yield return new WaitForSeconds(transition.TransitionTime);
        m_movementManager.MoveToEnvironment(args.MiffyTarget, m_character, transition.SpawnTargetXOffset);
        SetAmbientColor(m_currentEnvironment, true);
        OnEndTransition();
        m_movingToEnvironment = false;

        Transitioning = false;
    }

    protected void OnBeginTransition(EnvironmentTransitionEventArgs args)
    {
        if (BeginTransition != null)
        {
            BeginTransition(args);
        }
    }

    protected void OnEndTransition()
    {
        if (EndTransition != null)
        {
            EndTransition();
        }
    }

    public void MoveToEnvironment(Environment environment)
    {
        // A direct move skips ValidateTransition. Apart from the lock and null checks it always
        // jumps, even to the current environment.
        if (m_lockEnvironment)
        {
            return;
        }

        if (environment == null)
        {
            return;
        }

        m_currentEnvironment = environment;
        JumpToEnvironmentPosition(true);
    }

    private void SetAmbientColor(Environment environment, bool smooth)
    {
        if (smooth)
        {
            // Smooth mode tweens all three ambient colors over 1 second. Otherwise the
            // RenderSettings colors are set at once.
            Tweens.PlayTweenAmbientColor(environment.SkyColor, environment.EquatorColor, environment.GroundColor, 1.0f, Tweens.EasingMode.outQuad, null);
        }
        else
        {
            RenderSettings.ambientSkyColor = environment.SkyColor;
            RenderSettings.ambientEquatorColor = environment.EquatorColor;
            RenderSettings.ambientGroundColor = environment.GroundColor;
        }
    }

    public void LockEnvironment(bool lockEnvironment)
    {
        // Blocks swipes, Transition calls and MoveToEnvironment. SetCurrentEnvironment still works
        // while locked.
        m_lockEnvironment = lockEnvironment;
    }

    public void SetCurrentEnvironment(Environment environment)
    {
        // Unlike MoveToEnvironment, this jumps only when the environment differs, and it ignores
        // the lock.
        if (m_currentEnvironment != environment)
        {
            m_currentEnvironment = environment;
            JumpToEnvironmentPosition(true);
        }
    }
}

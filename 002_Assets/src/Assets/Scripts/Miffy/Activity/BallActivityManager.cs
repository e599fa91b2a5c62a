/*
 * Runs a fetch-and-throw play activity between the player's character and a dog that is spawned
 * fresh for each session. Entering the activity environment, or completing an in-app unlock, calls
 * StartActivity. By day, StartActivity builds toy objects from the inventory into two alternating
 * buffers and wires dog, drag and collision events. The user then drags and throws the current
 * toy, or the character picks it up and throws it on timers. EndActivity reports throw counts,
 * restores camera, input and audio, and destroys the dog and toys. When the freemium gate is
 * locked, StartActivity shows a preview camera move instead and waits for the unlock event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// Camera, input, audio and character state are switched on in StartActivity or FreemiumLocked and
/// undone in EndActivity or FreemiumExit, so changes to one side usually need a matching change to
/// the other.
/// </summary>
public class BallActivityManager: MonoBehaviour {
    [SerializeField]
    private GameObject m_ballPrefab;
    [SerializeField]
    private GameObject m_bonePrefab;
    [SerializeField]
    private GameObject m_stickPrefab;
    [SerializeField]
    private GameObject m_treatPrefab;
    [SerializeField]
    private Transform m_ballSpot;
    [SerializeField]
    private Transform m_userBallSpot;
    [SerializeField]
    private Transform m_switchToySpot;


    [SerializeField]
    private WorldInteractionManager m_worldInteractionManager;


    public delegate void BallEventHandler(Rigidbody ball);

    public event BallEventHandler OnBallPicked;
    public event BallEventHandler OnBallThrown;

    /// <summary>
    /// Minimum seconds between position samples taken by LateUpdate; throw velocity is measured
    /// over this spacing.
    /// </summary>
    private float m_dragThreshold = 0.1f;
    private float m_dragTime;
    /// <summary>
    /// Holds at most the two latest toy positions; entry 0 is the oldest and is the reference for
    /// throw velocity.
    /// </summary>
    private List<Vector3> m_lastPositionBall = new List<Vector3>(2);



    [SerializeField]
    private Environment m_activityEnvironment;
    [SerializeField]
    private Environment m_exitEnvironment;
    [SerializeField]
    private EnvironmentManager m_environmentManager;
    [SerializeField]
    private PressableObject m_pressableActivityEnder;
    [SerializeField]
    private CharacterBehaviour m_character;
    [SerializeField]
    private DogBehaviour m_dogBehaviour;
    [SerializeField]
    private Camera m_activityCamera;
    [SerializeField]
    private CameraBoundsColliders m_cameraBoundsColliders;

    [SerializeField]
    private Transform m_snuffySleepTransform;
    [SerializeField]
    private Transform m_snuffyAwakeTransform;
    [SerializeField]
    private string m_backgroundSound;

    /// <summary>
    /// Chance, from 0 to 1, that the dog touching the collider named "RightCollider" swaps the
    /// current toy for the next one.
    /// </summary>
    [SerializeField]
    private float m_switchToyProbability = 0.6f;

    /// <summary>
    /// The yield instructions are created once and reused by every run of PrepareCharacterPickBall.
    /// </summary>
    private WaitForSeconds miffyFirstThrowDelay = new WaitForSeconds(16.0f);
    private WaitForSeconds miffyThrowDelay = new WaitForSeconds(10.0f);
    private WaitForSeconds halfSecondDelay = new WaitForSeconds(0.5f);

    private int m_userThrowCount;
    private int m_miffyThrowCount;

    /// <summary>
    /// Two toy stacks used like a deck and discard pile; the last element of the active buffer is
    /// the current toy, and played toys move to the other buffer.
    /// </summary>
    private List<CompositionNode> m_toyBufferA = new List<CompositionNode>();
    private List<CompositionNode> m_toyBufferB = new List<CompositionNode>();

    /// <summary>
    /// Set by a user throw and cleared by a character throw or by the first dog collision after it,
    /// so the user-throw voice line plays at most once per user throw.
    /// </summary>
    bool m_userThrewBall;

    Vector3 m_camPosition;

    /// <summary>
    /// True only between the daytime arrival in MiffyArrived and EndActivity; input handlers, look
    /// coroutines and the daytime end logic all check it.
    /// </summary>
    bool m_startedActivity;

    /// <summary>
    /// Time period captured at activity start; later checks compare only against Night, so the mood
    /// of a session does not change if the clock moves during play.
    /// </summary>
    TimeController.TimePeriod m_periodOnEntry;

    /// <summary>
    /// True only while the treat placed on top of buffer A is the current toy, so the dog's
    /// eaten-treat handler consumes exactly that one item.
    /// </summary>
    private bool m_firstItemIsConsumable;

    private void GreetingsVoice() {
        // At night only the sleeping lines play; by day the tutorial pair plays the first time and
        // sets the tutorial flag, so every later start picks a random opening line.
        if (m_periodOnEntry == TimeController.TimePeriod.Night) {
            NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Snuffy.SnuffySleeping[0], m_character.AudioClips.Snuffy.SnuffySleeping[1]);
        } else {
            if (!TutorialManager.Instance.DayTwoFirstSnuffyPlay) {
                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Snuffy.TutorialActivityStart[0], m_character.AudioClips.Snuffy.TutorialActivityStart[1]);
                TutorialManager.Instance.DayTwoFirstSnuffyPlay = true;
            } else {
                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Snuffy.ActivityStart.Pick());
            }
        }
    }

    private void ThrowVoice(bool user = false) {
        if (user) {
            // The user-throw line plays on roughly 38.57% of throws; a character throw plays a
            // giggle about 60% of the time and a throw line otherwise.
            if (Random.Range(0.0f, 1.0f) < 0.3857f) {
                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Snuffy.UserThrowBall.Pick());
            }
        } else {
            if (Random.Range(0.0f, 1.0f) > 0.4) {
                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.VoiceGiggles.Next());
            } else {
                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Snuffy.MiffyThrowBall.Next());
            }
        }
    }

    private void IncentiveVoice() {
    }

    private void GoodCatchVoice() {
    }

    private void MiffyVoiceCallingSnuffy() {
        NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Snuffy.BeckonSnuffy.Next());
    }

    private void MiffyVoicePraising() {
        // Praise plays on about a quarter of calls and always uses the second beckon clip.
        if (Random.Range(0.0f, 1.0f) < 0.25) {
            NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Snuffy.BeckonSnuffy[1]);
        }
    }

    private void MiffyVoiceGiggles() {
        NarratorManager.GetInstance().StartDialog(m_character.AudioClips.VoiceGiggles.Pick());

        // A giggle always plays; about 15% of the time a generic narrator line is also queued,
        // using the overload that takes a leading float.
        if (Random.Range(0.0f, 1.0f) < 0.15) {
            NarratorManager.GetInstance().StartDialog(0.75f, m_character.AudioClips.Snuffy.NarratorGeneric.Pick());
        }
    }

    /// <summary>
    /// Pick and release events from the world interaction manager drive the user's drag-and-throw;
    /// the handlers are removed on disable so a disabled manager reacts to no presses.
    /// </summary>
    private void OnEnable() {
        m_worldInteractionManager.OnPressedObject += PickBall;
        m_worldInteractionManager.OnReleasedObject += ThrowBall;
    }

    private void OnDisable() {
        m_worldInteractionManager.OnPressedObject -= PickBall;
        m_worldInteractionManager.OnReleasedObject -= ThrowBall;
    }

	private void Awake()
	{
		// Each transition into the activity environment drops whatever the character holds before
		// the activity begins, so the held object cannot stay parented to the character.
		m_environmentManager.BeginTransition += (EnvironmentTransitionEventArgs t) => {
			if(t.Environment == m_activityEnvironment)
			{
				m_character.GetComponent<Holder>().Drop();
				StartActivity();
			}
		};
		m_pressableActivityEnder.OnReleased += EndActivity;
		// The activity camera's resting position is read once here; every start tweens the camera
		// from the current view back to this point.
		m_camPosition = m_activityCamera.transform.position;
		Singleton<TimeController>.Instance.OnDayStarted += DayStarted;
	}

	private void OnDestroy() {
		Singleton<TimeController>.Instance.OnDayStarted -= DayStarted;
	}

	/// <summary>
	/// Cleared at each day start and set by the first throw after it, so UpdatePersistenceCounter
	/// adds to the stored play count at most once between day starts.
	/// </summary>
	bool m_counterSetThisInstance;
	private void DayStarted(int day) {
		m_counterSetThisInstance = false;
    }

    private void SetStartPosition() {
        m_dogBehaviour.transform.position = m_snuffyAwakeTransform.position;
        m_dogBehaviour.transform.rotation = m_snuffyAwakeTransform.rotation;
    }

    private void AwardDefaultToy() {
        // A ball with the yellow material is added only when the inventory holds no item of the
        // toy type, which keeps SetupActiveToys from finding nothing to build.
        InventoryItem defaultToy = Singleton<InventoryManager>.Instance.First(o => o.ItemType == ItemType.SnuffyToy);
        if (defaultToy == null) {
            Singleton<InventoryManager>.Instance.Add(new SnuffyToyItem {
                SnuffyToyType = SnuffyToyType.Ball,
                SnuffyToyMaterial = "Materials/YELLOW_Resx"
            });
        }
    }

    /// <summary>
    /// Reads the last element of the active buffer, so the active buffer must hold at least one toy
    /// whenever this is read.
    /// </summary>
    private CompositionNode CurrentToy {
        get {
            return m_currentToyBuffer == 0 ? m_toyBufferA[m_toyBufferA.Count - 1] : m_toyBufferB[m_toyBufferB.Count - 1];
        }
    }



    /// <summary>
    /// Selects the active buffer: 0 for A and 1 for B.
    /// </summary>
    private int m_currentToyBuffer = 0;

    /// <summary>
    /// Advances like a card deck. The current toy is parked and popped from the active buffer and,
    /// unless it is a treat, pushed onto the other buffer. When the active buffer runs dry, the two
    /// swap roles and the new active one is shuffled.
    /// </summary>
    private CompositionNode NextToy() {
        List<CompositionNode> sourceCollection = m_currentToyBuffer == 0 ? m_toyBufferA : m_toyBufferB;
        List<CompositionNode> destinationCollection = m_currentToyBuffer == 0 ? m_toyBufferB : m_toyBufferA;

        // Example: A = [Stick, Treat] and B = [Ball, Bone]. The first call drops the treat and
        // leaves Stick current. The second moves Stick to B, empties A, switches to B, shuffles
        // [Ball, Bone, Stick] and returns B's last entry.
        CompositionNode currentItem = CurrentToy;
        StopToy(currentItem);

        sourceCollection.RemoveAt(sourceCollection.Count - 1);

        if (currentItem.Model.SnuffyToyType != SnuffyToyType.Treat) {
            destinationCollection.Add(currentItem);
        }

        // The buffer switches only after the shuffle target has been chosen; destinationCollection
        // is then the new active buffer, so the shuffle reorders the toys about to be played.
        if (sourceCollection.Count == 0) {
            m_currentToyBuffer = (m_currentToyBuffer + 1) % 2;
            destinationCollection.Shuffle();
        }

        return CurrentToy;
    }

    /// <summary>
    /// Adds the node to a buffer, parks it, and attaches two handlers. One catches the toy being
    /// dropped on the character, which makes the character hold and throw it. The other catches dog
    /// collisions that may swap the toy.
    /// </summary>
    private void SetupToy(CompositionNode node, List<CompositionNode> destination, Recipient recipient) {
        destination.Add(node);

        StopToy(node);

        // Pending invokes are cancelled before holding, so a scheduled idle pose cannot override
        // the hold animation that CharacterHoldBall starts.
        node.Instance.GetComponent<DraggableObject>().OnDroppedOnRecipient += (Recipient r) => {
            if (r == recipient) {
                CancelInvoke("ThrowVoice");
                CancelInvoke("CharacterIdle");
                CharacterHoldBall();
            }
        };

        // set up collision detection for build-in collider
        node.Instance.GetComponent<SnuffyToyCollider>().ToyCollision += (string name) => {
            // The handler resolves the current toy when it fires, not the node it was attached to,
            // so a collision reported by any toy acts on whichever toy is current.
            CompositionNode currentToyNode = CurrentToy;

            if (currentToyNode.Model.SnuffyToyType == SnuffyToyType.Treat) {
                return;
            }

            switch (name) {
                case "RightCollider":
                    // m_collisionDetected is cleared on every throw, so at most one swap roll
                    // happens per throw, even if the dog touches the collider several times.
                    if (m_collisionDetected) { return; }

                    m_collisionDetected = true;

                    if (m_dogBehaviour.HoldingBall) {
                        UnityEngine.Debug.Log("Snuffy collided with the RightCollider but already has the ball. No switch occuring.");
                        return;
                    }

                    if (m_userThrewBall) {
                        ThrowVoice(true);

                        m_userThrewBall = false;
                    }

                    // With the default 0.6, a roll of 0.5 swaps to the next toy and a roll of 0.7
                    // keeps the current one.
                    if (UnityEngine.Random.Range(0.0f, 1.0f) < m_switchToyProbability) {
                        StopToy(currentToyNode);
                        StartToy(NextToy());
                    }
                    break;
            }
        };
    }

    /// <summary>
    /// Just for debugging.
    /// </summary>
    [Conditional("DEBUG")]
    private void Output(string name, List<CompositionNode> collection) {
        // The Conditional attribute on this method removes its calls from builds that do not
        // define DEBUG.
        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        builder.AppendLine(string.Format(" ==== {0}  ==== ", name));
        foreach (CompositionNode node in collection) {
            builder.AppendLine(string.Format("Type: {0} Material: {1}", node.Model.SnuffyToyType, node.Model.SnuffyToyMaterial));
        }

        UnityEngine.Debug.Log(builder);
    }

    /// <summary>
    /// For each SnuffyToyItem that we have in our InventoryManager, this method does two things:
    /// 
    ///     1. Create a GameObject instance of the proper gameObject inside the SnuffyToyItem.SnuffyToyType enumeration:
    ///         Ball, Bone, Stick, Treat
    ///         
    ///     2. Set up the default material with the SnuffyToyItem.SnuffyToyMaterial string.
    /// </summary>
    private void SetupActiveToys() {
        // Toys are dropped onto this recipient to hand them to the character; every SetupToy
        // handler compares against it.
        Recipient recipient = m_character.GetComponent<Recipient>();

        CompositionNode optionalTreat = null;
        CompositionNode consumableItem = null;

        // Resetting to buffer A here matters because the final toy and the treat are placed in A
        // below, so they become the first toys played.
        m_firstItemIsConsumable = false;
        m_currentToyBuffer = 0;

        IEnumerable<SnuffyToyItem> snuffyItems = Singleton<InventoryManager>.Instance.All<SnuffyToyItem>();
        foreach (SnuffyToyItem toy in snuffyItems) {
            // FIRST up the last consumable. Then proceed to cue the first consumable.
            if (consumableItem != null) {
                SetupToy(consumableItem, m_toyBufferB, recipient);
                consumableItem = null;
            }

            GameObject compositioningInstance = null;

            // Only balls take the stored material, loaded from Resources by path; an empty path or
            // "NONE" keeps the prefab's own material.
            switch (toy.SnuffyToyType) {
                case SnuffyToyType.Ball:
                    compositioningInstance = Instantiate(m_ballPrefab.gameObject);
                    if (!string.IsNullOrEmpty(toy.SnuffyToyMaterial) && toy.SnuffyToyMaterial != "NONE") {
                        Material material = Resources.Load<Material>(toy.SnuffyToyMaterial);
                        compositioningInstance.GetComponent<MeshRenderer>().material = material;
                    }
                    break;
                case SnuffyToyType.Bone:
                    compositioningInstance = Instantiate(m_bonePrefab.gameObject);
                    break;
                case SnuffyToyType.Stick:
                    compositioningInstance = Instantiate(m_stickPrefab.gameObject);
                    break;
                case SnuffyToyType.Treat:
                    // Only the first treat in the inventory is built; later treats are skipped,
                    // and a skipped entry leaves no held toy behind.
                    if (optionalTreat == null) {
                        compositioningInstance = Instantiate(m_treatPrefab.gameObject);
                        optionalTreat = new CompositionNode(compositioningInstance, toy);
                    }
                    continue;
                default:
                    continue;
            }

            // Example: with inventory [Ball, Bone, Treat, Stick], Ball and Bone go to B and Stick
            // is held. After the loop A becomes [Stick, Treat], so the treat is played first.
            consumableItem = new CompositionNode(compositioningInstance, toy);
        }

        if (consumableItem != null) {
            SetupToy(consumableItem, m_toyBufferA, recipient);
        }
        // The treat is added last so it sits on top of buffer A and becomes CurrentToy.
        if (optionalTreat != null) {
            SetupToy(optionalTreat, m_toyBufferA, recipient);

            // also; set up treats to be our first toy
            m_firstItemIsConsumable = true;
        }
    }

    /// <summary>
    /// Toggles only the colliders on the rigidbody's own GameObject, not those on child objects.
    /// </summary>
    private void SetColliders(Rigidbody item, bool state) {
        Collider[] colliders = item.GetComponents<Collider>();
        for (int i = 0; i < colliders.Length; i++) {
            colliders[i].enabled = state;
        }
    }

    /// <summary>
    /// Makes the node the toy in play. The toy stays kinematic with colliders enabled until thrown,
    /// and the dog is told whether it is a treat and how long to wait.
    /// </summary>
    private void StartToy(CompositionNode node, float delay = 0.0f) {
        // set up collider behaviour
        SetColliders(node.RigidBody, true);

        node.RigidBody.velocity = Vector3.zero;
        node.RigidBody.isKinematic = true;

        m_dogBehaviour.SetBall(node.RigidBody.transform, node.Model.SnuffyToyType == SnuffyToyType.Treat, delay);
    }

    /// <summary>
    /// Parks a toy out of play: colliders off, no motion, parented to this manager and moved to the
    /// switch spot with no rotation.
    /// </summary>
    private void StopToy(CompositionNode node) {
        SetColliders(node.RigidBody, false);

        node.RigidBody.velocity = Vector3.zero;
        node.RigidBody.isKinematic = true;
        node.RigidBody.transform.parent = this.transform;
        node.RigidBody.transform.position = m_switchToySpot.position;
        node.RigidBody.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Runs the same camera, input and audio entry as StartActivity, but with no dog, toys or
    /// throws. The cancel UI leads to FreemiumExit, and the subscription to the unlock event lets a
    /// purchase start the real activity.
    /// </summary>
    private void FreemiumLocked() {
        m_character.JumpOffScooter();
        m_worldInteractionManager.SuspendInput = true;
        m_pressableActivityEnder.gameObject.SetActive(true);
        FindObjectOfType<DragManager>().Release();
        m_environmentManager.LockEnvironment(true);

        // Stop current animations and movement.
        m_character.GetComponentInChildren<Animator>().Play("Idle");
        m_character.Stop();

        m_character.AllowMovement(false);
        m_activityCamera.transform.position = CameraManager.GetInstance().GetActiveCamera().transform.position;
        CameraManager.GetInstance().SetCamera(m_activityCamera);
        Tweens.PlayTweenPosition(m_activityCamera.transform, m_camPosition, 0, 2, Tweens.EasingMode.outQuad, () => {
            CameraManager.GetInstance().GetMainCamera().transform.position = m_activityCamera.transform.position;

            m_character.Stop();
            m_character.AllowMovement(true);

            FindObjectOfType<CharacterMovementManager>().MoveToEnvironment(m_activityEnvironment.SpawnPoint.position, m_character, 1.0f);
            m_character.AllowMovement(false);

            // Need this because of character smoothing.
            Invoke("LookAtCamera", 5.0f);

            WorldInteractionManager.GetInstance().SuspendInput = false;

            ActivityUI.GetInstance().ShowUI(() => {
                FreemiumExit();
            });
            ActivityUI.GetInstance().ShowButtonCancel(true);
        });

        CharacterIdle();

        m_cameraBoundsColliders.SetupColliders();

        AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Snuffy.Next(), 0.0f, 2.0f, 1.8f, 2.0f);

        m_character.HeadLookAt.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);

        // The subscription is removed in both FreemiumExit and FreemiumPurchased, so an unlock
        // after leaving does not restart the activity.
        Singleton<IAPManager>.Instance.OnUnlockedFreemium += FreemiumPurchased;
    }

    private void FreemiumExit() {
        CameraManager.GetInstance().GetMainCamera().transform.position = CameraManager.GetInstance().GetActiveCamera().transform.position;
        CameraManager.GetInstance().ReturnToMainCamera();
        m_character.HeadLookAt.Stop();

        m_character.BlockInteractions(false);

        m_environmentManager.Transition(Vector2.left);

        ActivityUI.GetInstance().ShowButtonCancel(false);

        Singleton<IAPManager>.Instance.OnUnlockedFreemium -= FreemiumPurchased;

        AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 0.0f, 2.0f, 1.8f, 2.0f);
    }

    private void FreemiumPurchased() {
        FreemiumStart();
        Singleton<IAPManager>.Instance.OnUnlockedFreemium -= FreemiumPurchased;
    }

    /// <summary>
    /// Passing true treats the session as daytime even at night. The dog is then moved 8 units
    /// along negative X from its waiting spot, so it visibly arrives.
    /// </summary>
    private void FreemiumStart() {
        StartActivity(true);
        m_dogBehaviour.transform.position = m_dogBehaviour.waitingSpot.position + new UnityEngine.Vector3(-8.0f, 0, 0);
        m_dogBehaviour.Prepare();
        m_dogBehaviour.Bark();
    }

    /// <summary>
    /// Entry point for a session. The character is frozen, input is suspended and a new dog is
    /// spawned. By day the toys and event handlers are set up. The camera then tweens in and walks
    /// the character to the spawn point, where MiffyArrived re-enables input.
    /// </summary>
    public void StartActivity(bool ignoreNightTime = false) {
        if (IAPManager.Freemium && !IAPManager.FreemiumUnlocked) {
            FreemiumLocked();
            return;
        }

        m_character.JumpOffScooter();
        m_worldInteractionManager.SuspendInput = true;
        m_pressableActivityEnder.gameObject.SetActive(true);
        FindObjectOfType<DragManager>().Release();
        m_environmentManager.LockEnvironment(true);

        // Stop current animations and movement.
        m_character.GetComponentInChildren<Animator>().Play("Idle");
        m_character.Stop();

        // A new dog is loaded and instantiated for every session and destroyed two seconds after
        // EndActivity, so event handlers attached to it last for one session only.
        DogBehaviour dogPrefab = Resources.Load<DogBehaviour>("Prefabs/Characters/Snuffy");
        m_dogBehaviour = GameObject.Instantiate(dogPrefab);
        m_dogBehaviour.waitingSpot = m_snuffyAwakeTransform;
        m_dogBehaviour.master = m_character.transform;
        m_dogBehaviour.userBallSpot = m_userBallSpot;
        m_dogBehaviour.Idle();

        // A purchase (ignoreNightTime) plays as by day even at night; only Night is ever compared.
        m_periodOnEntry = ignoreNightTime ? TimeController.TimePeriod.Evening : Singleton<TimeController>.Instance.CurrentTimePeriod;
        m_userThrowCount = 0;
        m_miffyThrowCount = 0;

        // At night the dog only sleeps at its sleep transform; no toys are built and no dog or
        // ball handlers are attached.
        if (m_periodOnEntry == TimeController.TimePeriod.Night && !ignoreNightTime) {
            m_dogBehaviour.transform.position = m_snuffySleepTransform.position;
            m_dogBehaviour.transform.rotation = m_snuffySleepTransform.rotation;
        } else {
            SetStartPosition();

            m_character.SuppressYawn = true;

            // Here is where we cue up the active toy(s).
            AwardDefaultToy();
            SetupActiveToys();

            // Fires each time the dog eats a treat, but only the first-item treat is consumed. It
            // is removed from the inventory, which is saved only if the removal succeeded. The
            // object is destroyed after one second, and the next toy starts with a three second
            // delay.
            m_dogBehaviour.OnEatenTreat += () => {
                if (!m_firstItemIsConsumable) {
                    return;
                }

                m_firstItemIsConsumable = false;

                CompositionNode currentItem = CurrentToy;
                StopToy(currentItem);
                currentItem.Instance.SetActive(false);

                if (!Singleton<InventoryManager>.Instance.Remove(currentItem.Model)) {
                    UnityEngine.Debug.LogError("BallActivityManager::Snuffy_OnEatenTreat - No consumable Snuffy item exists in the player's inventory.");
                } else {
                    Singleton<InventoryManager>.Instance.Serialize();
                }

                Destroy(currentItem.Instance, 1.0f);

                StartToy(NextToy(), 3.0f);
            };

            // When the dog brings the toy back, the character reacts, and the pickup timer starts
            // only if the toy lies within 2.5 units of the character. Otherwise the character
            // gestures and faces the camera, and waits for the user.
            m_dogBehaviour.OnDroppedBall += () => {
                bool randomVoiceLine = false;
                // A roll above 60 out of 100, about 40% of the time, plays the gesture and giggle.
                // The praise line below then plays only when this roll did not.
                if (Random.Range(0.0f, 100.0f) > 60.0f) {
                    m_character.PlayingThrowBall(3);

                    MiffyVoiceGiggles();
                    randomVoiceLine = true;
                }

                m_character.HeadLookAt.LookAt(m_dogBehaviour.head);
                SetExpression(0.2f, CharacterExpressions.Expressions.Smiling_EyesClosed, 2.0f, CharacterExpressions.Expressions.PokerFace);

                // The idle pose is set on the next invoke tick rather than immediately, so it
                // follows the gesture triggered just above.
                Invoke("CharacterIdle", 0.01f);

                if (Vector3.Distance(m_character.transform.position, CurrentToy.Instance.transform.position) <= 2.5f) {
                    if (!randomVoiceLine) {
                        MiffyVoicePraising();
                    }
                    StartCoroutine("PrepareCharacterPickBall");
                } else {
                    m_character.PlayingThrowBall(3);

                    MiffyVoiceGiggles();

                    m_character.HeadLookAt.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);
                    StopCoroutine("CharacterLookAtDog");
                    m_character.LookAtCamera(2.0f);
                }
            };

            m_dogBehaviour.OnPickedBall += () => {
                // Within 16 units the character calls the dog on half of the pickups (rand 50 to
                // 99 out of 0 to 99). Farther away it always calls, using gesture 5.
                float distanceToSnuffy = Vector3.Distance(m_character.transform.position, m_dogBehaviour.transform.position);
                if (distanceToSnuffy < 16.0f) {
                    int rand = Random.Range(0, 100);
                    if (rand >= 50) {
                        m_character.PlayingThrowBall(2);
                        MiffyVoiceCallingSnuffy();
                    }
                } else {
                    m_character.PlayingThrowBall(5);
                    MiffyVoiceCallingSnuffy();
                }

                SetExpression(0.2f, CharacterExpressions.Expressions.Smiling, 2.0f, CharacterExpressions.Expressions.PokerFace);

                Invoke("CharacterIdle", 0.01f);
                LookAtDog();
            };

            // Petting cancels the pending pickup timer, and the end of petting restarts it only if
            // the toy is still within 2.5 units of the character.
            m_dogBehaviour.OnPettingStart += () => {
                StopCoroutine("PrepareCharacterPickBall");
            };

            m_dogBehaviour.OnPettingEnd += () => {
                if (Vector3.Distance(CurrentToy.Instance.transform.position, m_character.transform.position) <= 2.5f) {
                    StartCoroutine("PrepareCharacterPickBall");
                }
            };

            // This handler is added on every daytime start, and EndActivity nulls the event, so
            // handlers from earlier sessions do not pile up.
            OnBallPicked += (Rigidbody ball) => {
                CancelInvoke("IncentiveVoice");
                StopCoroutine("PrepareCharacterPickBall");
                m_character.HeadLookAt.LookAt(CurrentToy.RigidBody.transform);
            };





            // The first toy starts at the ball spot; StartToy keeps it kinematic, so it stays
            // where it is placed.
            CurrentToy.Instance.transform.position = m_ballSpot.position;
            StartToy(CurrentToy);

            // Fixes the position of the toy to snap to the ground if a BoxCollider is found on the model.
            BoxCollider currentToyBox = CurrentToy.Instance.GetComponent<BoxCollider>();
            if (currentToyBox != null) {
                Vector3 newPos = CurrentToy.Instance.transform.position;
                // The bottom of the box is its centre minus the half-height. Example: centre y 0.2
                // and extent 0.3 give a bottom at -0.1; a floor hit at y 0 then sets the toy's y
                // to 0.1, so its bottom rests on the floor.
                Vector3 localCentreOfBox = currentToyBox.center - new Vector3(0, currentToyBox.bounds.extents.y, 0);
                Ray findCentreOfCurrentToyOnFloor = new Ray(newPos, -Vector3.up);
                RaycastHit hitInfo;
                if (Physics.Raycast(findCentreOfCurrentToyOnFloor, out hitInfo, 100, LayerMasksDefinitions.GetInstance().floorLayerMask)) {
                    newPos.y = hitInfo.point.y - localCentreOfBox.y;
                    CurrentToy.Instance.transform.position = newPos;
                }
            }




            // Started by name so that StopCoroutine with the same string can cancel it from the
            // petting and pick handlers.
            StartCoroutine("PrepareCharacterPickBall");
        }

        m_character.AllowMovement(false);
        // The activity camera first jumps to the current view, so the tween to m_camPosition
        // starts from where the player was looking.
        m_activityCamera.transform.position = CameraManager.GetInstance().GetActiveCamera().transform.position;
        CameraManager.GetInstance().SetCamera(m_activityCamera);
        Tweens.PlayTweenPosition(m_activityCamera.transform, m_camPosition, 0, 2, Tweens.EasingMode.outQuad, () => {
            CameraManager.GetInstance().GetMainCamera().transform.position = m_activityCamera.transform.position;

            m_character.Stop();
            m_character.AllowMovement(true);
            
            // Movement is enabled just long enough to issue the move to the spawn point and is
            // then blocked again, so only this scripted walk can move the character.
            FindObjectOfType<CharacterMovementManager>().MoveToEnvironment(m_activityEnvironment.SpawnPoint.position, m_character, 1.0f);
            m_character.AllowMovement(false);
            
            // Arrival triggers MiffyArrived, which removes itself, so each start handles exactly
            // one arrival.
            m_character.OnArrivedAtPosition += MiffyArrived;

            if (m_periodOnEntry == TimeController.TimePeriod.Night) {
                m_character.HeadLookAt.LookAt(m_snuffySleepTransform);
                Invoke("LookAtCamera", 3.0f);
            } else {
                LookAtDog();
                Invoke("LookAtBall", 3.0f);
                Invoke("LookAtCamera", 6.0f);
            }
        });
        CharacterIdle();

        m_cameraBoundsColliders.SetupColliders();

        AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Snuffy.Next(), 0.0f, 2.0f, 1.8f, 2.0f);

        m_character.HeadLookAt.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);

		// Points the drag manager at this environment's midground and foreground layers for the
		// session.
		FindObjectOfType<DragManager>().SetReferences(m_activityEnvironment.Midground, m_activityEnvironment.Foreground);
    }

    /// <summary>
    /// Guards the toy-swap roll so it runs once per throw; it is cleared on user and character
    /// throws.
    /// </summary>
    private bool m_collisionDetected;

    /// <summary>
    /// Finishes the entrance once the character reaches the spawn point. At night the dog is put to
    /// sleep; by day m_startedActivity opens the input handlers and the dog's play starts. In both
    /// cases input returns and the end UI is shown.
    /// </summary>
    private void MiffyArrived(Transform nav, Vector3 pos) {
        GreetingsVoice();

        if (m_periodOnEntry == TimeController.TimePeriod.Night) {
            m_dogBehaviour.Sleeping = true;
        } else {
            Singleton<AnalyticsManager>.Instance.SnuffyBeginActivity();

            m_dogBehaviour.Sleeping = false;

            m_startedActivity = true;
            m_character.PlayingThrowBall(0);
            m_character.Expressions.SetExpression(0, CharacterExpressions.Expressions.Smiling, 2.0f);

            Invoke("IncentiveVoice", 3.0f);

            m_dogBehaviour.StartActivity();
        }

        m_character.OnArrivedAtPosition -= MiffyArrived;

        m_worldInteractionManager.SuspendInput = false;

        ActivityUI.GetInstance().ShowUI(() => {
            EndActivity();
        });
        ActivityUI.GetInstance().ShowButtonCancel(true);
    }

    /// <summary>
    /// Waits, then destroys every toy object in the list and clears it. The empty buffers then also
    /// stop LateUpdate from sampling toy positions.
    /// </summary>
    private IEnumerator DestroyToys(List<CompositionNode> nodes, float delay) {
        yield return new WaitForSeconds(delay);

        UnityEngine.Debug.Log("BallActivityManager::DestroyToys");

        foreach (CompositionNode node in nodes) {
            node.Instance.transform.parent = this.transform;
            Destroy(node.Instance);
        }

        nodes.Clear();
    }

    /// <summary>
    /// Tears down the session. With the freemium gate locked, only the preview exit runs. A night
    /// session resets the character, camera and dog. A day session that reached MiffyArrived also
    /// reports counts, clears events and schedules the toys for destruction.
    /// </summary>
    public void EndActivity() {

        if (IAPManager.Freemium && !IAPManager.FreemiumUnlocked) {
            FreemiumExit();
            return;
        }

        if (m_periodOnEntry == TimeController.TimePeriod.Night) {
            AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 0.0f, 2.0f, 1.8f, 2.0f);

            m_pressableActivityEnder.gameObject.SetActive(false);
            m_character.GetComponent<Holder>().Drop();
            // Update animations.
            m_character.GetComponentInChildren<Animator>().Play("Idle");
            m_character.AllowMovement(true);
            m_character.Stop();
            m_character.Idle();
            m_dogBehaviour.Stop();

            CameraManager.GetInstance().GetMainCamera().transform.position = CameraManager.GetInstance().GetActiveCamera().transform.position;
            CameraManager.GetInstance().ReturnToMainCamera();
            m_character.HeadLookAt.Stop();
            m_environmentManager.LockEnvironment(false);
            m_environmentManager.Transition(Vector2.left);

            m_startedActivity = false;
            StopAllCoroutines();
            CancelInvoke();
            m_character.OnArrivedAtPosition -= MiffyArrived;

            Destroy(m_dogBehaviour.gameObject, 2.0f);
        } else {
            if (m_startedActivity) {
                // Analytics and the time controller are told about the session only if at least
                // one throw happened.
                if (m_miffyThrowCount > 0 || m_userThrowCount > 0) {
                    Singleton<AnalyticsManager>.Instance.SnuffyUpdateCounters(m_userThrowCount, m_miffyThrowCount);
                    Singleton<AnalyticsManager>.Instance.ExitActivity();
                }

                m_character.SuppressYawn = false;

                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Snuffy.ActivityEnd.Pick());

                AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 0.0f, 2.0f, 1.8f, 2.0f);

                m_pressableActivityEnder.gameObject.SetActive(false);
                // Clearing both events drops every subscriber, including the handler added in
                // StartActivity.
                OnBallPicked = null;
                OnBallThrown = null;
                m_character.GetComponent<Holder>().Drop();

                // Update animations.
                m_character.GetComponentInChildren<Animator>().Play("Idle");
                m_character.AllowMovement(true);
                m_character.Stop();
                m_character.Idle();
                m_dogBehaviour.Stop();

                m_character.GetComponent<Recipient>().OnHoverEnter -= StopLookRoutinesOnHover;

                CameraManager.GetInstance().GetMainCamera().transform.position = CameraManager.GetInstance().GetActiveCamera().transform.position;
                CameraManager.GetInstance().ReturnToMainCamera();
                m_character.HeadLookAt.Stop();
                m_environmentManager.LockEnvironment(false);
                m_environmentManager.Transition(Vector2.left);

                m_startedActivity = false;
                // Coroutines and invokes are stopped before the toy destruction coroutines are
                // started below; in the other order, those coroutines would be stopped too.
                StopAllCoroutines();
                CancelInvoke();

                if (m_userThrowCount + m_miffyThrowCount > 0) {
                    Singleton<TimeController>.Instance.EndActivity(this, Singleton<GameConfigurationManager>.Instance.Gameplay.SnuffyActivityModifier);
                }

                m_character.OnArrivedAtPosition -= MiffyArrived;

                StartCoroutine(DestroyToys(m_toyBufferA, 2.0f));
                StartCoroutine(DestroyToys(m_toyBufferB, 2.0f));

                Destroy(m_dogBehaviour.gameObject, 2.0f);
            }
        }

        ActivityUI.GetInstance().ShowButtonCancel(false);
    }

    /// <summary>
    /// Handles the user pressing the current toy: colliders off, parented to this manager and
    /// kinematic while dragged. Position sampling is restarted so the throw velocity reflects this
    /// drag only.
    /// </summary>
    public void PickBall(PressableObject pressable, Vector3 position) {
        if (!m_startedActivity) { return; }

        if (pressable.gameObject == CurrentToy.RigidBody.gameObject) {

            // set up collider behaviour
            SetColliders(CurrentToy.RigidBody, false);

            CurrentToy.RigidBody.transform.parent = this.transform;

            // Clearing and adding one sample guarantees that GetBallDeltaPosition has an entry 0
            // when the toy is released.
            m_lastPositionBall.Clear();
            UpdateDrag(CurrentToy.RigidBody);

            // set up physics behaviour
            CurrentToy.RigidBody.isKinematic = true;

            if (OnBallPicked != null) {
                OnBallPicked(CurrentToy.RigidBody);
            }

            m_character.PlayingThrowBall(0);
        }
    }

    /// <summary>
    /// Handles the user releasing the current toy. Physics takes over, with a velocity of three
    /// times the distance moved since the oldest sample. The user throw is counted, and the flag
    /// for the user-throw voice is set.
    /// </summary>
    public void ThrowBall(PressableObject pressable, Vector3 position) {
        if (!m_startedActivity) { return; }

        if (pressable.gameObject == CurrentToy.RigidBody.gameObject) {

            m_collisionDetected = false;

            SetColliders(CurrentToy.RigidBody, true);

            CurrentToy.RigidBody.transform.parent = this.transform;

            // set up physics behaviour
            CurrentToy.RigidBody.isKinematic = false;
            // Example: the oldest sample at (0,0,0) and a release at (1,0.5,0) give a velocity of
            // (3,1.5,0).
            CurrentToy.RigidBody.velocity = GetBallDeltaPosition(CurrentToy.RigidBody) * 3.0f;
            // Every user throw gets the same fixed spin.
            CurrentToy.RigidBody.angularVelocity = new Vector3(1, 0, 3.0f);

            if (OnBallThrown != null) {
                OnBallThrown(CurrentToy.RigidBody);
            }

            m_userThrowCount++;
            UpdatePersistenceCounter();

            m_userThrewBall = true;
        }
    }

    /// <summary>
    /// Samples the current toy about every 0.1 seconds for the whole session, not only while it is
    /// dragged; it stops once both buffers are empty.
    /// </summary>
    void LateUpdate() {
        if (m_toyBufferA == null || m_toyBufferB == null) { return; }
        if (m_toyBufferA.Count == 0 && m_toyBufferB.Count == 0) { return; }

        if (Time.time - m_dragTime >= m_dragThreshold) {
            UpdateDrag(CurrentToy.RigidBody);
        }
    }

    private void UpdateDrag(Rigidbody item) {
        m_dragTime = Time.time;

        // Drops the oldest sample before adding, so the list never holds more than two positions.
        if (m_lastPositionBall.Count >= 2) {
            m_lastPositionBall.RemoveAt(0);
        }
        m_lastPositionBall.Add(item.position);
    }

    private Vector3 GetBallDeltaPosition(Rigidbody item) {
        return item.position - m_lastPositionBall[0];
    }

    /// <summary>
    /// Releases the held toy from the character's hand. It is parented to the environment, made
    /// dynamic and launched forward and upward, then counted as a character throw.
    /// </summary>
    private void CharacterThrowBall() {
        m_collisionDetected = false;

        Rigidbody item = CurrentToy.RigidBody;

        m_character.HeadLookAt.LookAt(item.transform);

        m_character.GetComponent<Holder>().Drop();

        item.transform.parent = m_environmentManager.transform;

        SetColliders(item, true);

        item.isKinematic = false;
        // Example: a forward of (0,0,1) and a speed roll of 5 give a velocity of (0,3,5); the 0.6
        // upward part keeps the arc rising at any speed.
        item.velocity = (m_character.transform.forward + (Vector3.up * 0.6f)) * Random.Range(5.0f, 10.0f);

        if (OnBallThrown != null) {
            OnBallThrown(item);
        }

        CharacterIdle();

        Invoke("LookAtBall", 0.7f);

        m_userThrewBall = false;

        ThrowVoice();

        m_miffyThrowCount++;
        UpdatePersistenceCounter();
    }

    /// <summary>
    /// Night sessions leave the animation unchanged; by day it resets to throw pose 0.
    /// </summary>
    private void CharacterIdle() {
        if (m_periodOnEntry == TimeController.TimePeriod.Night) {
        } else {
            m_character.PlayingThrowBall(0);
        }
    }

    /// <summary>
    /// First step of the character's pickup chain: the toy is frozen and the character turns to it,
    /// then holds it after 1.1 seconds. The hold routine then throws it 0.8 seconds later.
    /// </summary>
    private void CharacterPickUpBall() {
        Rigidbody item = CurrentToy.RigidBody;
        SetColliders(item, false);
        item.isKinematic = true;

        m_character.HeadLookAt.LookAt(item.transform);

        StopCoroutine("CharacterLookAtDog");
        StartCoroutine("CharacterLookAtBall");

        // wave off
        m_character.PlayingThrowBall(4);

        Invoke("CharacterHoldBall", 1.1f);
    }

    private void CharacterHoldBall() {
        StartCoroutine(CharacterHoldBallRoutine());
    }

    /// <summary>
    /// The 0.05 second wait lets a drop on the recipient and a scheduled hold settle before the toy
    /// is attached to the character's hand.
    /// </summary>
    private IEnumerator CharacterHoldBallRoutine() {
        yield return new WaitForSeconds(0.05f);

        StopCoroutine("CharacterLookAtBall");
        StopCoroutine("CharacterLookAtDog");

        Rigidbody item = CurrentToy.RigidBody;
        SetColliders(item, false);

        // The character turns toward a yaw between -130 and -60 degrees before throwing, so throws
        // go in varied directions.
        StartCoroutine(LookAtPosition(new Vector3(0, -90.0f + Random.Range(-40.0f, 30.0f), 0.0f)));

        m_character.GetComponent<Holder>().Hold(item.transform);
        m_character.PlayingThrowBall(1);

        Invoke("CharacterThrowBall", 0.8f);
        SetExpression(0.2f, CharacterExpressions.Expressions.HeavyEffort, 1.0f, CharacterExpressions.Expressions.PokerFace);

        if (OnBallPicked != null) {
            OnBallPicked(item);
        }


        m_character.HeadLookAt.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);
    }

    /// <summary>
    /// Waits 16 seconds before the session's first throw and 10 seconds otherwise. It then looks at
    /// the toy and picks it up half a second later; cancelling the coroutine by name stops the
    /// pickup.
    /// </summary>
    private IEnumerator PrepareCharacterPickBall() {
        if (m_miffyThrowCount == 0 && m_userThrowCount == 0) {
            yield return miffyFirstThrowDelay;
        } else {
            yield return miffyThrowDelay;
        }

        LookAtBall();

        yield return halfSecondDelay;

        CharacterPickUpBall();
    }

    /// <summary>
    /// The target is flattened to the character's height, so only yaw changes. It keeps easing
    /// toward the toy every frame until the activity ends or the coroutine is stopped.
    /// </summary>
    private IEnumerator CharacterLookAtBall() {
        while (m_startedActivity) {
            Vector3 ballPosition = CurrentToy.Instance.transform.position;
            ballPosition.y = m_character.transform.position.y;
            m_character.transform.rotation = UnityEngine.Quaternion.Lerp(m_character.transform.rotation, UnityEngine.Quaternion.LookRotation(ballPosition - m_character.transform.position, Vector3.up), Time.deltaTime * 10);
            yield return 0;
        }
    }

    private IEnumerator CharacterLookAtDog() {
        while (m_startedActivity) {
            Vector3 dogPosition = m_dogBehaviour.transform.position;
            dogPosition.y = m_character.transform.position.y;
            m_character.transform.rotation = UnityEngine.Quaternion.Lerp(m_character.transform.rotation, UnityEngine.Quaternion.LookRotation(dogPosition - m_character.transform.position, Vector3.up), Time.deltaTime * 10);
            yield return 0;
        }
    }

    /// <summary>
    /// Eases toward the given rotation for at most one second, so the character may stop short of
    /// it, and it ends early if the activity stops.
    /// </summary>
    private IEnumerator LookAtPosition(Vector3 eulerAngles) {
        Quaternion target = Quaternion.Euler(eulerAngles);

        float startTime = Time.time;

        while ((Time.time - startTime) < 1.0f && m_startedActivity) {
            m_character.transform.rotation = Quaternion.Lerp(m_character.transform.rotation, target, Time.deltaTime * 2);

            yield return null;
        }
    }

    /// <summary>
    /// Body and head turn together. The ball-facing coroutine is stopped first, because the two
    /// would otherwise fight over the rotation each frame.
    /// </summary>
    private void LookAtDog() {
        StopCoroutine("CharacterLookAtBall");
        StartCoroutine("CharacterLookAtDog");
        m_character.HeadLookAt.LookAt(m_dogBehaviour.head);
    }

    private void LookAtBall() {
        StopCoroutine("CharacterLookAtDog");
        StartCoroutine("CharacterLookAtBall");
        m_character.HeadLookAt.LookAt(CurrentToy.Instance.transform);
    }

    private void LookAtCamera() {
        m_character.HeadLookAt.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);
        m_character.LookAtCamera(2.0f);
    }

    private void SetExpression(float delay, CharacterExpressions.Expressions expression, float duration, CharacterExpressions.Expressions finalExpression) {
        m_character.Expressions.SetExpression(delay, expression, duration, finalExpression);
    }

    private void StopLookRoutinesOnHover(DraggableObject draggable) {
        StopCoroutine("CharacterLookAtDog");
        StopCoroutine("CharacterLookAtBall");
        m_character.HeadLookAt.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);
    }
    
    /// <summary>
    /// Need to cue up and handle the following:
    ///     1. Store off the current play count in Unity's Player Prefs file.
    ///     2. Ensure that this method can handle being called for each throw that's done, and ONLY update playerprefs once per instance of the activity.
    /// </summary>
    private void UpdatePersistenceCounter() {
        // PlayerPrefs returns 0 for a missing key, so the first stored count is 1.
        if (!m_counterSetThisInstance) {
            int playCount = PlayerPrefs.GetInt("SnuffyPlayCount");
            playCount++;

            UnityEngine.Debug.Log(string.Format("BallActivityManager::UpdatePersistenceCounter - Setting Snuffy play count to: {0}", playCount));

            PlayerPrefs.SetInt("SnuffyPlayCount", playCount);

            m_counterSetThisInstance = true;
        }
    }

    /// <summary>
    /// Links a spawned toy object to the inventory item it was built from. The rigidbody is cached
    /// once at construction, and all physics calls go through that cached reference.
    /// </summary>
    private class CompositionNode {
        public readonly GameObject Instance;
        public readonly SnuffyToyItem Model;
        public readonly Rigidbody RigidBody;

        public CompositionNode(GameObject instance, SnuffyToyItem model) {
            this.Instance = instance;
            this.Model = model;
            this.RigidBody = instance.GetComponent<Rigidbody>();
        }
    }
}

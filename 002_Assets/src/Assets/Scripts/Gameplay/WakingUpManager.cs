/*
 * Runs the bedroom sleep and wake cycle of the player character as a small state machine held in
 * m_sleepingState. While Sleeping, two presses on the pressable objects trigger WakeUp. WakeUp
 * schedules a timed chain of Invoke calls that tween the character through m_wakeUpPivots and
 * animate the duvet; the chain ends in Idle, which locks the bed for a configured number of
 * minutes that Update counts down. Pressing the bed while Awake and unlocked walks the character
 * to m_goToBedPivots. ReadyToSleep then waits for a click to yawn, a second click to Sleep, or a
 * press on nothing to JumpOutOfBed. Handlers are added and removed in pairs as the stages advance,
 * so each click stage listens to one handler.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class WakingUpManager : MonoBehaviour
{
    /// <summary>
    /// Starts at Awake and moves to PreparingToSleep, ReadyToSleep, Sleeping, WakingUp and then
    /// back to Awake; Update and GoToBed act only in Awake, and IncrementWake acts only in
    /// Sleeping.
    /// </summary>
    public enum SleepingState
    {
        WakingUp = 0,
        Awake,
        PreparingToSleep,
        ReadyToSleep,
        Sleeping
    }

    /// <summary>
    /// Each press on these objects goes to IncrementWake, which PrepareWakeUp subscribes once at
    /// start.
    /// </summary>
    [SerializeField]
    private PressableObject[] m_pressableObjects;
	/// <summary>
	/// These are set to state 0 one second after falling asleep and to state 1 when the bedroom is
	/// entered in the evening or at night; null entries are skipped.
	/// </summary>
	[SerializeField]
	private PressableWithState[] m_pressableSleepingObjects;
	[SerializeField]
	private PressableObject[] m_sleepResetObjects;
	[SerializeField]
    private CharacterBehaviour m_character;
    /// <summary>
    /// Index 0 is the in-bed pose used at start and by PutInBed, and indices 1 to 4 are the
    /// successive wake-up poses, so at least five entries are needed.
    /// </summary>
    [SerializeField]
    private Transform[] m_wakeUpPivots;
    /// <summary>
    /// Index 0 is the walk target and the first climb-in tween; indices 1 and 2 are the later
    /// climb-in poses.
    /// </summary>
    [SerializeField]
    private Transform[] m_goToBedPivots;
    [SerializeField]
    private Animator m_duvetAnimator;

    /// <summary>
    /// Presses below this count only call m_character.WakingUp with the running count; reaching it
    /// calls WakeUp.
    /// </summary>
    private int m_pressesNeededToWakeUp = 2;

    public Color nightTimeFadeColor;

    /// <summary>
    /// Counted only while Sleeping, and reset to zero by ResetInteractiveElementsForNightTime one
    /// second after Sleep.
    /// </summary>
    private int m_pressesWakingUp;

	[SerializeField]
	private PressableObject m_pressableGoToBed;
	private int m_pressesGoingToSleep = 2;
	private int m_pressesNeededToSleep = 2;

	[SerializeField]
	private Collider m_frontBedFloorCollider;

	/// <summary>
	/// Seconds left before the bed accepts GoToBed again, set in Idle from the configured minutes.
	/// </summary>
	private float m_bedLockedElapsedTimer;
	private bool m_bedLocked;


	[SerializeField]
	private TutorialManager m_tutorialManager;

	[SerializeField]
	private VoiceOverItemReference[] m_tutorialLetsWakeMiffy;
	[SerializeField]
	private VoiceOverItemReference[] m_tutorialFirstClick;
	[SerializeField]
	private VoiceOverItemReference[] m_tutorialSecondClick;
	[SerializeField]
	private VoiceOverItemReference[] m_tutorialGreeting;
	[SerializeField]
	private VoiceOverItemReference[] m_tutorialUnclePilotPending;

	private SleepingState m_sleepingState = SleepingState.Awake;

	private string m_environmentSleepAudio = "Audio/Environment/miffy_music_bedtime_music_cue_01.wav";
	[SerializeField]
	private Environment m_bedroomEnvironment;

	/// <summary>
	/// Set when Sleep ends the day, so the next WakeTween03 switches back to environment background
	/// audio; WakeTween03 then clears it, so later calls skip that switch.
	/// </summary>
	private bool m_playerPutToSleep;

	/// <summary>
	/// This holds the Time.time value before which GoToBed won't replay the tutorial-blocking voice
	/// line, so repeats come at least 5 or 10 seconds apart.
	/// </summary>
	private float m_tutorialBlockingVOTimer;

	// Use this for initialization
	private void Start()
    {
        // The character starts on the in-bed pivot.
        PrepareWakeUp();

		// Removed again in OnDestroy.
		Singleton<TimeController>.Instance.OnDayStarted += DayStarted;
	}

	private void DayStarted(int day)
	{
		// On tutorial day one, the prompt to wake the character plays after a 2 second delay.
		if (m_tutorialManager.TutorialActive && m_tutorialManager.CurrentTutorialDay == 1)
		{
			NarratorManager.GetInstance().StartDialog(2.0f, m_tutorialLetsWakeMiffy[0]);
		}

		TryInAppReview(day);
	}

	private void OnDestroy()
	{
		Singleton<TimeController>.Instance.OnDayStarted -= DayStarted;
	}

	private void PrepareWakeUp()
    {
        Debug.Log("WakingUpManager::PrepareWakeUp");

        for (int i = 0; i < m_pressableObjects.Length; i++)
        {
            m_pressableObjects[i].OnPressed += IncrementWake;
        }

        m_character.transform.position = m_wakeUpPivots[0].position;

		m_pressableGoToBed.OnPressed += GoToBed;

		// The floor blocker in front of the bed is on only while the bed is locked: WakeUp enables
		// it and Update disables it again on unlock, the reverse of the bed's own collider.
		m_frontBedFloorCollider.enabled = false;

		// The lambda captures this flag, so the first BeginTransition after setup is ignored; only
		// later transitions into the bedroom during Evening or Night reset the sleeping objects to
		// state 1.
		bool firstTransition = true;

		EnvironmentManager.GetInstance ().BeginTransition += ( EnvironmentTransitionEventArgs transition ) => 
		{
			if( firstTransition )
			{
				firstTransition = false;
			}
			else if( Singleton<TimeController>.Instance.CurrentTimePeriod == TimeController.TimePeriod.Evening ||
			         Singleton<TimeController>.Instance.CurrentTimePeriod == TimeController.TimePeriod.Night )
			{
				if( transition.Environment == m_bedroomEnvironment )
				{
					ResetInteractiveElementsBeforeSleeping();
				}
			}
		};
	}

	public void SetSleepingState( SleepingState state )
	{
		m_sleepingState = state;
	}

	// Update is called once per frame
	void Update()
	{
		// The countdown runs only while Awake with the bed locked.
		if( m_sleepingState != SleepingState.Awake || !m_bedLocked )
		{
			return;
		}

		m_bedLockedElapsedTimer -= Time.deltaTime;

		if( m_bedLockedElapsedTimer <= 0.0f )
		{
			// Unlocking swaps the colliders back, making the bed pressable and removing the floor
			// blocker.
			m_pressableGoToBed.GetComponent<Collider>().enabled = true;
			m_frontBedFloorCollider.enabled = false;

			m_bedLockedElapsedTimer = 0.0f;

			m_bedLocked = false;

			Debug.Log("Bed Unlocked at: " + DateTime.Now.ToLongTimeString());
		}
	}

    void IncrementWake()
    {
        if( m_sleepingState != SleepingState.Sleeping )
        {
            return;
        }

		// Voice lines play only for the first and second press, when the count is still 0 or 1
		// before incrementing.
		switch (m_pressesWakingUp)
		{
			case 0:
				NarratorManager.GetInstance().StartDialog(m_tutorialFirstClick[1]);
				break;

			case 1:
				NarratorManager.GetInstance().StartDialog(m_tutorialSecondClick[0], m_tutorialSecondClick[1]);
				break;
		}

		m_pressesWakingUp++;
        // With two presses needed, the first press makes the count 1 and calls WakingUp(1); the
        // second makes it 2 and calls WakeUp.
        if (m_pressesWakingUp == m_pressesNeededToWakeUp)
        {
            WakeUp();
        }
        else if (m_pressesWakingUp < m_pressesNeededToWakeUp)
        {
            m_character.WakingUp(m_pressesWakingUp);
        }
    }

    void WakeUp()
    {
		// The bed stays unpressable until the lock that Idle sets runs out in Update.
		m_pressableGoToBed.GetComponent<Collider>().enabled = false;
		m_frontBedFloorCollider.enabled = true;

		// WakingUp stops further IncrementWake presses and makes DuvetSit play a yawn instead of
		// bed music.
		m_sleepingState = SleepingState.WakingUp;

        m_character.WakeUp();

        // Seconds after WakeUp: expressions change at 1 and 5, the duvet sits, unfolds and folds
        // at 3.2, 5.2 and 9.05, tweens to pivots 1 to 4 start at 3.3, 5.2, 6.35 and 7.1, movement
        // is allowed at 8 and Idle runs at 10.1. Invoke finds these methods by name, so renaming
        // any of them breaks the sequence without a compile error.
        Invoke("SetWakingExpression", 1.0f);
        Invoke("DuvetSit", 3.2f);
        Invoke("WakeTween01", 3.3f);

        Invoke("SetIdleExpression", 5.0f);
        Invoke("WakeTween02", 5.2f);
        Invoke("DuvetUnfold", 5.2f);

        Invoke("WakeTween03", 6.35f);

        Invoke("WakeTween04", 7.1f);
        Invoke("DuvetFold", 9.05f);

        Invoke("AllowMovement", 8.0f);
        Invoke("Idle", 10.1f);
    }

	void TryInAppReview( int day )
	{
	}

	/// <summary>
	/// Bedtime waits until the current day's box is opened: in Freemium only day one is checked,
	/// otherwise days one to three each check their own flag, and later days return false.
	/// </summary>
	bool IsTutorialBlocking()
	{
		if (IAPManager.Freemium)
		{
			return Singleton<TimeController>.Instance.Day == 1 && !m_tutorialManager.DayOneBoxOpened;
		}

		switch (Singleton<TimeController>.Instance.Day)
		{
			case 1:
				return !m_tutorialManager.DayOneBoxOpened;

			case 2:
				return !m_tutorialManager.DayTwoBoxOpened;

			case 3:
				return !m_tutorialManager.DayThreeBoxOpened;
		}
		return false;
	}

	void GoToBed()
	{
		if (!m_bedLocked)
		{
			if (m_sleepingState == SleepingState.Awake)
			{
				// Drops any pending timed steps on this component before the bed sequence starts.
				CancelInvoke();

				if (IsTutorialBlocking())
				{
					// Pressing the bed again within the cooldown does nothing.
					if( Time.time > m_tutorialBlockingVOTimer )
					{
						if (!m_tutorialManager.UnclePilotIntroduced)
						{
							Debug.Log("VO: (Tutorial) I should see what Uncle Pilot brings (Pre Introduction).");
							NarratorManager.GetInstance().StartDialog(m_tutorialUnclePilotPending[0]);
							m_tutorialBlockingVOTimer = (Time.time + 5.0f);
						}
						else
						{
							Debug.Log("VO: (Tutorial) I should see what Uncle Pilot brought before I go to bed (Post Introduction).");
							NarratorManager.GetInstance().StartDialog(m_tutorialUnclePilotPending[2], m_tutorialUnclePilotPending[3]);
							m_tutorialBlockingVOTimer = (Time.time + 10.0f);
						}
					}
					// The state stays Awake, so the bed can be pressed again later.
					return;
				}

				// PrepareToSleep runs when the walk ends and unsubscribes itself, so it fires once
				// per bedtime.
				m_character.OnArrivedAtPosition += PrepareToSleep;
				m_character.Move(m_goToBedPivots[0].position, false);
				m_character.BlockInteractions(false);

				// Input stays suspended until ReadyToSleep.
				WorldInteractionManager.GetInstance().SuspendInput = true;

				m_sleepingState = SleepingState.PreparingToSleep;

				// Stays locked until Idle, AllowMovement or FinishJumpOutOfBed unlocks it.
				EnvironmentManager.GetInstance ().LockEnvironment (true);
			}
		}
		else
		{
			Debug.Log("VO: It's too early to go to bed, Miffy. Why don't to go outside and play or help your mom in the Kitchen?");
		}
	}

	/// <summary>
	/// The character tweens to pivot 0 over 0.5 s at once, to pivot 1 at 1.8 s and to pivot 2 at
	/// 2.0 s. The duvet unfolds at 0.5 s and sits at 2.0 s; because the state is PreparingToSleep,
	/// DuvetSit plays bed music. ReadyToSleep follows at 3.3 s.
	/// </summary>
	void PrepareToSleep(Transform navigator, Vector3 destination)
	{
		m_character.PrepareToSleep();
		m_character.OnArrivedAtPosition -= PrepareToSleep;

		GoSleepTween01();

		Invoke("DuvetUnfold", 0.5f);
		Invoke("GoSleepTween02", 1.8f);

		Invoke("DuvetSit", 2.0f);
		Invoke("GoSleepTween03", 2.0f);

		Invoke("ReadyToSleep", 3.3f);
	}

	void GoSleepTween01()
	{
		Tweens.PlayTweenPosition(m_character.transform, m_goToBedPivots[0].position, 0.5f, Tweens.EasingMode.outQuad);
		Tweens.PlayTweenRotation(m_character.transform, m_goToBedPivots[0].eulerAngles, 0.5f, Tweens.EasingMode.outQuad);
	}

	void GoSleepTween02()
	{
		Tweens.PlayTweenPosition(m_character.transform, m_goToBedPivots[1].position, 0.5f, Tweens.EasingMode.outQuad);
		Tweens.PlayTweenRotation(m_character.transform, m_goToBedPivots[1].eulerAngles, 0.5f, Tweens.EasingMode.outQuad);
	}

	void GoSleepTween03()
	{
		Tweens.PlayTweenPosition(m_character.transform, m_goToBedPivots[2].position, 1.0f, Tweens.EasingMode.outQuad);
		Tweens.PlayTweenRotation(m_character.transform, m_goToBedPivots[2].eulerAngles, 1.0f, Tweens.EasingMode.outQuad);
	}

	/// <summary>
	/// Opens the first click stage: clicking the character or the bed yawns, and pressing empty
	/// space jumps out of bed.
	/// </summary>
	void ReadyToSleep()
	{
		m_sleepingState = SleepingState.ReadyToSleep;

		m_pressesGoingToSleep = 0;
		m_character.GetComponent<PressableObject>().OnClicked += CharacterYawn;
		m_pressableGoToBed.OnClicked += CharacterYawn;
		WorldInteractionManager.GetInstance().OnPressedNothing += JumpOutOfBed;

		WorldInteractionManager.GetInstance().SuspendInput = false;
	}

	void Sleep()
	{
		// Narrator or character bedtime line, with even odds.
		if( Random.Range( 0.0f, 1.0f ) < 0.5f )
		{
			NarratorManager.GetInstance().StartDialog( m_character.AudioClips.Bed.NarratorBedTime.Pick() );
		}
		else
		{
			NarratorManager.GetInstance().StartDialog( m_character.AudioClips.Bed.MiffyBedTime.Pick() );
		}

		WorldInteractionManager worldInteractionManager = WorldInteractionManager.GetInstance();
		{
			// Pressing nothing no longer leaves the bed once sleep has begun.
			worldInteractionManager.OnPressedNothing -= JumpOutOfBed;
			worldInteractionManager.SuspendInput = true;
		}

		m_character.GetComponent<PressableObject>().OnClicked -= CharacterSleep;
		m_pressableGoToBed.OnClicked -= CharacterSleep;

		m_character.BlockInteractions(true);

		PutInBed();

		m_character.Sleep();
		DuvetSleeping();

		// Sleeping lets IncrementWake count the next presses.
		m_sleepingState = SleepingState.Sleeping;

		Invoke("ResetInteractiveElementsForNightTime",1.0f);

		// If any of the three boxes is still closed, the introduction flag is cleared, so GoToBed
		// plays the pre-introduction line again.
		if (!m_tutorialManager.DayThreeBoxOpened ||
			!m_tutorialManager.DayTwoBoxOpened ||
			!m_tutorialManager.DayOneBoxOpened)
			{
				m_tutorialManager.UnclePilotIntroduced = false;
			}

		ScreenTransitionManager scManager = FindObjectOfType<ScreenTransitionManager>();
		AudioManager.GetInstance().DuckBackgroundAudio( 6.5f, 2.0f );
		// The callback ends the day and sets m_playerPutToSleep; the transition name follows the
		// day's parity, so day 4 uses TransitionNight and day 3 uses TransitionNight_Alt.
		scManager.Transition(2.0f, 6.5f, () =>
		{
			m_playerPutToSleep = true;
			Singleton<TimeController>.Instance.EndDay();

			Invoke("UnloadAssets", 6.26f);

			if( Singleton<TimeController>.Instance.Day > 1 &&
			   Random.Range( 0.0f, 100.0f ) >= 105.0f )
			{
				Singleton<TimeController>.Instance.StartDay();
			}
			else
			{
				Invoke("StartDream", 6.25f );
			}
		}, ScreenTransitionManager.TransitionColors.DarkBlue
		  , (Singleton<TimeController>.Instance.Day % 2 == 0) ? "TransitionNight" : "TransitionNight_Alt");
	}

	void StartDream()
	{
		// The context is set before the load, so the next scene can read it.
		Singleton<SceneTransitionManager>.Instance.SetContext(new WakeUpSceneContext());
		UnityEngine.SceneManagement.SceneManager.LoadScene("Dreaming");
	}

	void UnloadAssets()
	{
		// Unused resources are unloaded first, then a garbage collection runs.
		Resources.UnloadUnusedAssets();

		GC.Collect();
	}

	void PutInBed()
	{
		Tweens.PlayTweenPosition(m_character.transform, m_wakeUpPivots[0].position, 0.5f, Tweens.EasingMode.outQuad);
		Tweens.PlayTweenRotation(m_character.transform, m_wakeUpPivots[0].eulerAngles, 0.5f, Tweens.EasingMode.outQuad);
	}

	void WakeTween01()
	{
		Tweens.PlayTweenPosition(m_character.transform, m_wakeUpPivots[1].position, 1.0f, Tweens.EasingMode.outQuad);
		Tweens.PlayTweenRotation(m_character.transform, m_wakeUpPivots[1].eulerAngles, 1.0f, Tweens.EasingMode.outQuad);
	}

	void WakeTween02()
	{
		Tweens.PlayTweenPosition(m_character.transform, m_wakeUpPivots[2].position, 0.6f, Tweens.EasingMode.outQuad);
		Tweens.PlayTweenRotation(m_character.transform, m_wakeUpPivots[2].eulerAngles, 0.5f, Tweens.EasingMode.outQuad);
	}

	void WakeTween03()
	{
		// Only the first WakeTween03 after Sleep restores environment background audio.
		if( m_playerPutToSleep )
		{
			AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 4.0f);
		}
		m_playerPutToSleep = false;

		Tweens.PlayTweenPosition (m_character.transform, m_wakeUpPivots [3].position, 0.0f, 0.35f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
		Tweens.PlayTweenRotation(m_character.transform, m_wakeUpPivots[3].eulerAngles, 0.35f, Tweens.EasingMode.outQuad);
	}

	void WakeTween04()
	{
		Tweens.PlayTweenPosition (m_character.transform, m_wakeUpPivots [4].position, 0.6f, Tweens.EasingMode.outQuad);
		Tweens.PlayTweenRotation (m_character.transform, m_wakeUpPivots [4].eulerAngles, 0.6f, Tweens.EasingMode.outQuad);
	}

	void SetWakingExpression()
	{
		m_character.Expressions.SetExpression (0.0f, CharacterExpressions.Expressions.Waking, 2.0f, CharacterExpressions.Expressions.Sleeping);
	}

	void SetSleepingExpression()
	{
		m_character.Expressions.SetExpression (0.0f, CharacterExpressions.Expressions.Sleeping, 1.0f, CharacterExpressions.Expressions.Sleeping);
	}

	void SetIdleExpression()
	{
		m_character.Expressions.SetExpression (0.0f, CharacterExpressions.Expressions.PokerFace, 1.0f, CharacterExpressions.Expressions.PokerFace);
	}
	void Idle()
    {
		// Converts the configured minutes to seconds for Update, so 1.5 becomes 90.
		m_bedLockedElapsedTimer = Singleton<GameConfigurationManager>.Instance.Gameplay.BedUnlockTimer * 60.0f;
		m_bedLocked = true;
		Debug.Log("Bed is locked until: " + (System.DateTime.Now + TimeSpan.FromMinutes(Singleton<GameConfigurationManager>.Instance.Gameplay.BedUnlockTimer)).ToLongTimeString());

		if( m_tutorialManager.TutorialActive && m_tutorialManager.CurrentTutorialDay < 4 )
		{
			// Picks greeting index 1 or 2 with about even odds, played after index 0.
			int value = Random.Range( 0.0f, 1.0f ) > 0.5f ? 1 : 2;
			NarratorManager.GetInstance().StartDialog(1.0f, m_tutorialGreeting[0], m_tutorialGreeting[value] );
		}
		else
		{
			// Outside the early tutorial, a start-of-day line plays about 16% of the time.
			if( Random.Range(0.0f, 1.0f) < 0.16f )
			{
					NarratorManager.GetInstance().StartDialog( m_character.AudioClips.Bed.StartDay[0] );
			}
		}

		EnvironmentManager.GetInstance ().LockEnvironment (false);
		m_character.Idle();
        m_character.AllowMovement(true);
		m_character.Expressions.SetDefaultExpression(CharacterExpressions.Expressions.PokerFace);

		m_sleepingState = SleepingState.Awake;
	}
    
	void DuvetUnfold()
	{
		m_duvetAnimator.SetTrigger ("Unfold");
	}

	void DuvetFold()
	{
		m_duvetAnimator.SetTrigger ("Fold");
	}

	void DuvetSleeping()
	{
		m_duvetAnimator.SetTrigger ("Sleep");
	}

	void DuvetSit()
	{
		m_duvetAnimator.SetTrigger ("Sit");

		// During wake-up the sit plays a yawn, and in the tutorial after day three it may add a
		// greeting. During bedtime it starts bed music; in other states it only animates.
		if( m_sleepingState == SleepingState.WakingUp )
		{
			NarratorManager.GetInstance().StartDialog(0.15f, m_character.AudioClips.VoiceYawns.Pick());

			if( m_tutorialManager.TutorialActive &&
				m_tutorialManager.CurrentTutorialDay > 3 &&
				Random.Range(0.0f, 1.0f) > 0.5f )
			{
				NarratorManager.GetInstance().StartDialog(1.5f, m_character.AudioClips.Bed.NarratorGreeting.Pick(), m_character.AudioClips.Bed.MiffyGreeting.Pick() );
			}
		}
		else if( m_sleepingState == SleepingState.PreparingToSleep )
		{
			AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Bed.Next(), 1.5f);
		}
	}

	/// <summary>
	/// Every non-null sleeping object goes to state 0 with its collider enabled, and the wake press
	/// count is reset so the next two presses wake the character.
	/// </summary>
	void ResetInteractiveElementsForNightTime()
	{
		if (m_pressableSleepingObjects != null)
		{
			for( int sleepingObjectIterator = 0; sleepingObjectIterator < m_pressableSleepingObjects.Length; ++sleepingObjectIterator )
			{
				if( m_pressableSleepingObjects [ sleepingObjectIterator ] != null )
				{
					m_pressableSleepingObjects[ sleepingObjectIterator ].SetState(0);
					m_pressableSleepingObjects[ sleepingObjectIterator ].GetComponent<Collider>().enabled = true;
				}
			}
		}
		m_pressesWakingUp = 0;
	}

	/// <summary>
	/// Same loop as the night-time reset, but it sets state 1.
	/// </summary>
	void ResetInteractiveElementsBeforeSleeping()
	{
		if (m_pressableSleepingObjects != null)
		{
			for( int sleepingObjectIterator = 0; sleepingObjectIterator < m_pressableSleepingObjects.Length; ++sleepingObjectIterator )
			{
				if( m_pressableSleepingObjects [ sleepingObjectIterator ] != null )
				{
					m_pressableSleepingObjects[ sleepingObjectIterator ].SetState(1);
					m_pressableSleepingObjects[ sleepingObjectIterator ].GetComponent<Collider>().enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Runs partway through a sequence (8 s into wake-up, 3 s into jump-out). It releases the
	/// environment, interactions and input and sets Awake before Idle or FinishJumpOutOfBed
	/// finishes.
	/// </summary>
	void AllowMovement()
	{
		Debug.Log("Allow Movement");
		EnvironmentManager.GetInstance ().LockEnvironment (false);
		m_character.BlockInteractions(false);
		m_character.ChangeState(CharacterStates.Idle);
		m_sleepingState = SleepingState.Awake;

		WorldInteractionManager.GetInstance().SuspendInput = false;
	}

	/// <summary>
	/// Removes the first-stage handlers, including JumpOutOfBed, so presses during the 3 second
	/// yawn do nothing; CharacterYawnFinish then arms CharacterSleep and JumpOutOfBed.
	/// </summary>
	void CharacterYawn()
	{
		WorldInteractionManager.GetInstance().OnPressedNothing -= JumpOutOfBed;
		m_character.GetComponent<PressableObject>().OnClicked -= CharacterYawn;
		m_pressableGoToBed.OnClicked -= CharacterYawn;

		m_character.PrepareToSleepYawn();
		NarratorManager.GetInstance().StartDialog(0.15f, m_character.AudioClips.VoiceYawns.Pick());
		Invoke("CharacterYawnFinish", 3.0f);
	}

	void CharacterYawnFinish()
	{
		WorldInteractionManager.GetInstance().OnPressedNothing += JumpOutOfBed;
		m_character.GetComponent<PressableObject>().OnClicked += CharacterSleep;
		m_pressableGoToBed.OnClicked += CharacterSleep;
	}

	void CharacterSleep()
	{
		Sleep();
	}

	/// <summary>
	/// Removes the handlers of both click stages, whichever one was armed, then replays the tail of
	/// the wake-up sequence with shorter delays.
	/// </summary>
	void JumpOutOfBed(Vector2 position)
	{
		AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 2.0f);
		WorldInteractionManager.GetInstance().OnPressedNothing -= JumpOutOfBed;

		m_character.GetComponent<PressableObject>().OnClicked -= CharacterSleep;
		m_pressableGoToBed.OnClicked -= CharacterSleep;
		m_character.GetComponent<PressableObject>().OnClicked -= CharacterYawn;
		m_pressableGoToBed.OnClicked -= CharacterYawn;

		m_character.JumpOutOfBed();

		Invoke("WakeTween02", 0.2f);
		Invoke("DuvetUnfold", 0.2f);
		Invoke("WakeTween03", 1.25f);

		Invoke("WakeTween04", 2.0f);
		Invoke("DuvetFold", 4.05f);

		Invoke("AllowMovement", 3.0f);
		Invoke("FinishJumpOutOfBed", 4.8f);

		// Input stays suspended until AllowMovement runs at 3 s.
		WorldInteractionManager.GetInstance().SuspendInput = true;
	}

	/// <summary>
	/// Ends the jump-out like Idle but sets no bed lock and plays no voice line.
	/// </summary>
	void FinishJumpOutOfBed()
	{
		EnvironmentManager.GetInstance().LockEnvironment(false);
		m_character.Idle();
		m_character.AllowMovement(true);
		m_character.Expressions.SetDefaultExpression(CharacterExpressions.Expressions.PokerFace);

		m_sleepingState = SleepingState.Awake;
	}
}

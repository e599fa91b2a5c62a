/*
 * Plays tutorial narration and audio cues as the character moves between named environments. Start
 * subscribes lambdas to the environment manager's begin-transition, end-transition and
 * locked-environment events, and to the day-start event. BeginTransition records the destination,
 * and EndTransition then switches on that destination's name. Most prompts set a flag on the
 * tutorial manager so they play once. The per-day and per-visit state lives in private flags here.
 * Update finishes the living-room introduction that EndTransition arms, once the character comes
 * near a trigger point.
 */
using UnityEngine;

public class EnvironmentTriggers : MonoBehaviour
{
	/// <summary>
	/// Destination set by BeginTransition and read by EndTransition, so each end relies on an
	/// earlier begin having set it.
	/// </summary>
	private Environment m_nextEnvironment;

	[SerializeField]
	private EnvironmentManager m_environmentManager;

	[SerializeField]
	private TutorialManager m_tutorialManager;

	[SerializeField]
	private NarratorManager m_narratorManager;

	/// <summary>
	/// Dialog arrays are passed to StartDialog by index 0 and 1 (the day-two garden array also uses
	/// index 2), so the inspector must fill at least that many entries.
	/// </summary>
	[SerializeField]
	private VoiceOverItemReference[] m_tutorialExploreBathroom;

	[SerializeField]
	private VoiceOverItemReference[] m_tutorialUnclePilotIntroduction;

	[SerializeField]
	private VoiceOverItemReference[] m_tutorialLivingRoomLockedPrimary;

	[SerializeField]
	private VoiceOverItemReference m_tutorialLivingRoomLockedRepetitive;

	/// <summary>
	/// Cleared at the start of every transition, so the repeat "living room locked" line plays at
	/// most once per transition.
	/// </summary>
	private bool m_tutorialLivingRoomTransitionTrapped;

	[SerializeField]
	private VoiceOverItemReference m_tutorialLivingRoomUnlocked;

	[SerializeField]
	private VoiceOverItemReference[] m_tutorialKitchenBlocked;

	[SerializeField]
	private VoiceOverItemReference[] m_tutorialKitchenUnblocked;

	[SerializeField]
	private VoiceOverItemReference[] m_tutorialPromptBathBeforeBed;

	/// <summary>
	/// Set only by arriving downstairs, so the day-one bath prompt upstairs waits until the
	/// character has been down at least once.
	/// </summary>
	private bool m_hasBeenDownstairs;

	[SerializeField]
	private VoiceOverItemReference[] m_tutorialPromptGotoBed;

	[SerializeField]
	private VoiceOverItemReference[] m_tutorialOrchardIntroduced;

	[SerializeField]
	private VoiceOverItemReference[] m_tutorialGardenLockedDayTwo;

	[SerializeField]
	private VoiceOverItemReference[] m_tutorialGardenLockedDayThree;

	[SerializeField]
	private AudioSource m_unclePilotSfxAudio;

	[SerializeField]
	private AudioClip[] m_unclePilotSfxClips;

	/// <summary>
	/// True from each day start until the first arrival downstairs, so the chime and the generic
	/// acknowledgement happen once per day.
	/// </summary>
	private bool m_unclePilotSfx;

	private CharacterBehaviour m_character;

	/// <summary>
	/// Armed on living-room arrival until the introduction is done, and cleared at every transition
	/// end, so only proximity during the current visit counts.
	/// </summary>
	private bool m_introduceLivingRoom;

	[SerializeField]
	private Transform m_introduceLivingRoomTrigger;

	/// <summary>
	/// Lets a return from baking to the kitchen skip the greeting.
	/// </summary>
	private bool m_wasBaking;

	/// <summary>
	/// Stops the toys background track from restarting on repeat living-room arrivals, and tells
	/// the downstairs case to switch back to the environment track.
	/// </summary>
	private bool m_inLivingRoom;

	private void DayStarted(int day)
	{
		m_unclePilotSfx = true;
	}

	private void OnDestroy()
	{
		Singleton<TimeController>.Instance.OnDayStarted -= DayStarted;
	}

	private void Start()
	{
		m_hasBeenDownstairs = false;
		m_character = CharacterBehaviour.GetInstance();
		Singleton<TimeController>.Instance.OnDayStarted += DayStarted;
		m_environmentManager.BeginTransition += delegate(EnvironmentTransitionEventArgs t)
		{
			m_tutorialLivingRoomTransitionTrapped = false;
			m_nextEnvironment = t.Environment;
			// Chime only when heading downstairs on the day's first trip and UnlockManager's
			// CacheCount is above zero.
			if (m_unclePilotSfx && Singleton<UnlockManager>.Instance.CacheCount > 0 && m_nextEnvironment.name == "MiffyDownstairs")
			{
				// Integer Random.Range excludes the upper bound, so any clip index from 0 to
				// Length-1 can be picked.
				m_unclePilotSfxAudio.clip = m_unclePilotSfxClips[Random.Range(0, m_unclePilotSfxClips.Length)];
				m_unclePilotSfxAudio.Play();
			}
		};
		m_environmentManager.EndTransition += delegate
		{
			m_introduceLivingRoom = false;
			switch (m_nextEnvironment.name)
			{
			case "MiffyBakingActivity":
				m_wasBaking = true;
				break;
			case "MiffyUpstairs":
				// The first upstairs arrival ever plays the bathroom line. Later, on day one after
				// the cake and after a downstairs visit, the bath prompt plays once.
				if (!m_tutorialManager.DayOneBrushTeethEncouragement)
				{
					m_narratorManager.StartDialog(m_tutorialExploreBathroom[0], m_tutorialExploreBathroom[1]);
					m_tutorialManager.DayOneBrushTeethEncouragement = true;
				}
				else if (m_tutorialManager.CurrentTutorialDay == 1 && m_tutorialManager.DayOneCakeComplete && !m_tutorialManager.DayOnePromptBathBeforeBed && m_hasBeenDownstairs)
				{
					m_narratorManager.StartDialog(m_tutorialPromptBathBeforeBed[0], m_tutorialPromptBathBeforeBed[1]);
					m_tutorialManager.DayOnePromptBathBeforeBed = true;
				}
				break;
			case "MiffyDownstairs":
				m_hasBeenDownstairs = true;
				if (!m_tutorialManager.UnclePilotIntroduced)
				{
					if (Singleton<UnlockManager>.Instance.CacheCount > 0)
					{
						Debug.Log("VO: Introduce Uncle Pilot for Day " + m_tutorialManager.CurrentTutorialDay);
						m_narratorManager.StartDialog(m_tutorialUnclePilotIntroduction[0], m_tutorialUnclePilotIntroduction[1]);
					}
					// Marked done even when CacheCount is zero, so the full introduction never
					// plays afterwards. Later days get only the second line, after a 2 s delay.
					m_tutorialManager.UnclePilotIntroduced = true;
				}
				else if (m_unclePilotSfx && Singleton<UnlockManager>.Instance.CacheCount > 0)
				{
					Debug.Log("VO: Generic Uncle Pilot Acknowledgement");
					m_narratorManager.StartDialog(2f, m_tutorialUnclePilotIntroduction[1]);
				}
				// Cleared here after either branch, so the acknowledgement cannot repeat until the
				// next day start.
				m_unclePilotSfx = false;
				if (m_inLivingRoom)
				{
					AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 2f);
					m_inLivingRoom = false;
				}
				break;
			case "MiffyKitchen":
				if (!m_tutorialManager.DayOneKitchenUnlockedIntroduced)
				{
					m_narratorManager.StartDialog(m_tutorialKitchenUnblocked[0], m_tutorialKitchenUnblocked[1]);
					m_tutorialManager.DayOneKitchenUnlockedIntroduced = true;
				}
				else if (!m_wasBaking)
				{
					// Greeting plays after 0.65 s, except right after baking.
					m_narratorManager.StartDialog(0.65f, m_character.AudioClips.Kitchen.GreetMum.Next());
				}
				m_wasBaking = false;
				break;
			case "MiffyHall":
				if (m_tutorialManager.CurrentTutorialDay == 1 && m_tutorialManager.DayOneCakeComplete && !m_tutorialManager.DayOnePromptGotoBed)
				{
					m_character.Yawn(false);
					m_narratorManager.StartDialog(m_tutorialPromptGotoBed[0], m_tutorialPromptGotoBed[1]);
					m_tutorialManager.DayOnePromptGotoBed = true;
				}
				break;
			case "MiffyLivingRoom":
				if (!m_inLivingRoom)
				{
					AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Toys.Next(), 2f);
					m_inLivingRoom = true;
				}
				if (!m_tutorialManager.DayTwoLivingRoomIntroduced)
				{
					// Narration is deferred to Update, which waits until the character is near the
					// trigger.
					m_introduceLivingRoom = true;
				}
				break;
			case "FruitTreesActivityEnvironment":
				if (!m_tutorialManager.DayTwoOrchardIntroduced)
				{
					m_narratorManager.StartDialog(m_tutorialOrchardIntroduced[0], m_tutorialOrchardIntroduced[1]);
					m_tutorialManager.DayTwoOrchardIntroduced = true;
				}
				break;
			case "GardeningActivityEnvironment":
				if (m_tutorialManager.CurrentTutorialDay == 2 && !m_tutorialManager.DayTwoGardenLocked && !IAPManager.Freemium)
				{
					m_narratorManager.StartDialog(m_tutorialGardenLockedDayTwo[0], m_tutorialGardenLockedDayTwo[1], m_tutorialGardenLockedDayTwo[2]);
					m_tutorialManager.DayTwoGardenLocked = true;
				}
				else if (m_tutorialManager.CurrentTutorialDay == 3 && !m_tutorialManager.DayThreeBoxOpened)
				{
					m_narratorManager.StartDialog(m_tutorialGardenLockedDayThree[0], m_tutorialGardenLockedDayThree[1]);
				}
				break;
			}
		};
		m_environmentManager.EnvironmentLockedTutorial += delegate(string name)
		{
			// Fired with the name of a locked environment the character tried to enter.
			switch (name)
			{
			case "MiffyLivingRoom":
				if (!m_tutorialManager.DayOneLivingRoomIntroduced)
				{
					m_narratorManager.StartDialog(m_tutorialLivingRoomLockedPrimary[0], m_tutorialLivingRoomLockedPrimary[1]);
					m_tutorialManager.DayOneLivingRoomIntroduced = true;
					m_tutorialLivingRoomTransitionTrapped = true;
				}
				else if (!m_tutorialLivingRoomTransitionTrapped)
				{
					m_narratorManager.StartDialog(m_tutorialLivingRoomLockedRepetitive);
					m_tutorialLivingRoomTransitionTrapped = true;
				}
				break;
			case "MiffyKitchen":
				if (!m_tutorialManager.DayOneKitchenLockedIntroduced)
				{
					m_narratorManager.StartDialog(m_tutorialKitchenBlocked[0], m_tutorialKitchenBlocked[1]);
					m_tutorialManager.DayOneKitchenLockedIntroduced = true;
				}
				break;
			}
		};
	}

	private void Update()
	{
		// Checked every frame. For example, a distance of 4.8 plays the line and clears the flag,
		// while 5.2 keeps waiting.
		if (m_introduceLivingRoom && Vector3.Distance(m_character.transform.position, m_introduceLivingRoomTrigger.position) <= 5f)
		{
			m_narratorManager.StartDialog(m_tutorialLivingRoomUnlocked);
			m_tutorialManager.DayTwoLivingRoomIntroduced = true;
			m_introduceLivingRoom = false;
		}
	}
}

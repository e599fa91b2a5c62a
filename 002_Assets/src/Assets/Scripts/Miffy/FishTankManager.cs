/*
 * Shows either a bowl or a tank, fills it with fish, and runs feeding and a dirt-rubbing cleanup.
 * Setup derives a level (0 none, 1 bowl, 2 tank) and a fish count from the inventory, or uses
 * fixed values outside the tutorial. It reruns at start, on each day start, when a fish item is
 * added and on freemium unlock. Other methods index m_fishTanks by level minus one, so they depend
 * on Setup having chosen a visible tank. On a day start, if three or more days have passed since
 * the cleanup day stored in PlayerPrefs, dirt spots are spawned. Pressing the tank attaches a drag
 * handler that rubs them off, and the last one raises OnCleanedTank, which saves the day.
 */
using System;
using UnityEngine;

public class FishTankManager : MonoBehaviour
{
	public delegate void CleaningTankHandler();

	[SerializeField]
	private FishView m_fishPrefab;

	[SerializeField]
	private Transform m_fishFoodPrefab;

	[SerializeField]
	private FishTankView[] m_fishTanks;

	[SerializeField]
	private Color[] m_fishColors;

	[SerializeField]
	private Transform m_dirtyPrefab;

	/// <summary>
	/// Reset on every day start, so FishFeedCount rises at most once per day.
	/// </summary>
	private bool m_fishFedToday;

	/// <summary>
	/// Used unchecked as m_fishTanks[level - 1] in feeding and cleanup, so those paths need a level
	/// of 1 or 2.
	/// </summary>
	private int m_fishTankLevel;

	/// <summary>
	/// Count of spawned dirt spots still on the tank, which decides whether a press starts
	/// cleaning.
	/// </summary>
	private int m_dirtCount;

	private bool m_cleaning;

	/// <summary>
	/// Starts empty, so the first Setup with a nonzero count spawns fish.
	/// </summary>
	private FishView[] m_fishes = new FishView[0];

	public LayerMask dirtLayerMask;

	public AudioSource m_audioSourceSFX;

	public AudioClip m_cleaningFinishSFX;

	public event CleaningTankHandler OnCleanedTank;

	/// <summary>
	/// Defaults to 4 when never cleaned, so the first dirtying can happen on day 7 (7 - 4 = 3).
	/// </summary>
	public int GetLastCleanUpDay()
	{
		return PlayerPrefs.GetInt("fish_tank_clean_up", 4);
	}

	private void Start()
	{
		Setup();
		Singleton<TimeController>.Instance.OnDayStarted += TimeController_DayStarted;
		for (int i = 0; i < m_fishTanks.Length; i++)
		{
			m_fishTanks[i].OnClicked += FeedFish;
			m_fishTanks[i].OnPressed += FishTank_Pressed;
			m_fishTanks[i].OnReleased += FishTank_Released;
		}
		Singleton<InventoryManager>.Instance.ItemAdded += InventoryManager_ItemAdded;
		OnCleanedTank += FishTankManager_OnCleanedTank;
		if (IAPManager.Freemium)
		{
			Singleton<IAPManager>.Instance.OnUnlockedFreemium += IAPManager_UnlockedFreemium;
		}
	}

	private void OnDestroy()
	{
		Singleton<TimeController>.Instance.OnDayStarted -= TimeController_DayStarted;
		for (int i = 0; i < m_fishTanks.Length; i++)
		{
			m_fishTanks[i].OnClicked -= FeedFish;
			m_fishTanks[i].OnPressed -= FishTank_Pressed;
			m_fishTanks[i].OnReleased -= FishTank_Released;
		}
		Singleton<InventoryManager>.Instance.ItemAdded -= InventoryManager_ItemAdded;
		OnCleanedTank -= FishTankManager_OnCleanedTank;
		if (IAPManager.Freemium)
		{
			Singleton<IAPManager>.Instance.OnUnlockedFreemium -= IAPManager_UnlockedFreemium;
		}
	}

	private void TimeController_DayStarted(int day)
	{
		m_fishFedToday = false;
		// Setup runs first so the dirt spawns on the tank that is currently shown.
		Setup();
		// For example, cleaned on day 5 and now day 8 gives 3, so dirt spawns. A nonzero dirt
		// count prevents stacking a second set.
		if (Singleton<TimeController>.Instance.Day - GetLastCleanUpDay() >= 3 && m_dirtCount == 0)
		{
			SetDirtyFishTank();
		}
	}

	private void FishTank_Pressed()
	{
		if (m_dirtCount > 0 && !m_cleaning)
		{
			// The m_cleaning guard keeps repeated presses from attaching the drag handler twice.
			m_cleaning = true;
			InputHandler.GetInstance().OnDragged += RubbingFishTank;
		}
	}

	private void FishTank_Released()
	{
		if (m_cleaning)
		{
			m_cleaning = false;
			InputHandler.GetInstance().OnDragged -= RubbingFishTank;
		}
	}

	private void InventoryManager_ItemAdded(InventoryItem item)
	{
		if (item.ItemType == ItemType.Fish)
		{
			Setup();
		}
	}

	private void FishTankManager_OnCleanedTank()
	{
		Debug.Log("Cleaned Tank");
		PlaySfxClip(m_cleaningFinishSFX);
		// Storing today restarts the three-day countdown.
		PlayerPrefs.SetInt("fish_tank_clean_up", Singleton<TimeController>.Instance.Day);
		m_fishTanks[m_fishTankLevel - 1].particleSystem.Play();
	}

	private void IAPManager_UnlockedFreemium()
	{
		Setup();
	}

	private void GetCounters(out int level, out int fishCount)
	{
		if (!TutorialManager.Instance.TutorialActive)
		{
			// Outside the tutorial the full tank with two fish is always used.
			level = 2;
			fishCount = 2;
			return;
		}
		// Every bowl, fish or tank item adds one fish. The level follows whichever of bowl or tank
		// is enumerated last: Bowl, Fish, Tank gives level 2 with 3 fish.
		level = (fishCount = 0);
		foreach (FishActivityItem item in Singleton<InventoryManager>.Instance.All<FishActivityItem>((FishActivityItem candidate) => true))
		{
			switch (item.FishItemType)
			{
			case FishItemType.Bowl:
				level = 1;
				fishCount++;
				break;
			case FishItemType.Fish:
				fishCount++;
				break;
			case FishItemType.Tank:
				level = 2;
				fishCount++;
				break;
			}
		}
	}

	private void Setup()
	{
		// While freemium is locked, Setup leaves the tanks and fish as they are.
		if (IAPManager.Freemium && !IAPManager.FreemiumUnlocked)
		{
			return;
		}
		int fishCount;
		int level;
		GetCounters(out level, out fishCount);
		m_fishTankLevel = level;
		switch (level)
		{
		case 0:
			m_fishTanks[0].gameObject.SetActive(false);
			m_fishTanks[1].gameObject.SetActive(false);
			break;
		case 1:
			m_fishTanks[0].gameObject.SetActive(true);
			m_fishTanks[1].gameObject.SetActive(false);
			break;
		case 2:
			m_fishTanks[0].gameObject.SetActive(false);
			m_fishTanks[1].gameObject.SetActive(true);
			break;
		}
		// Fish are rebuilt only when the count changes, so a level change with the same count
		// keeps the existing fish. fishCount must fit fishPivots and m_fishColors.
		if (level != 0 && m_fishes.Length != fishCount)
		{
			DestroyFish();
			m_fishes = new FishView[fishCount];
			for (int i = 0; i < m_fishes.Length; i++)
			{
				m_fishes[i] = UnityEngine.Object.Instantiate(m_fishPrefab);
				m_fishes[i].SetPosition(m_fishTanks[level - 1].fishPivots[i], m_fishTanks[level - 1].fishEatingPivot);
				m_fishes[i].GetComponentInChildren<Renderer>().material.color = m_fishColors[i];
			}
		}
	}

	private void DestroyFish()
	{
		if (m_fishes != null)
		{
			for (int i = 0; i < m_fishes.Length; i++)
			{
				UnityEngine.Object.DestroyImmediate(m_fishes[i].gameObject);
			}
		}
	}

	public void FeedFish()
	{
		// Any later move, path change or cancelled movement runs CancelFeedFish, which detaches
		// the arrival handler.
		CharacterBehaviour instance = CharacterBehaviour.GetInstance();
		instance.Stop();
		instance.OnArrivedAtPosition += ArrivedAtFishTank;
		instance.Move(m_fishTanks[m_fishTankLevel - 1].characterFeedingPivot.position, false);
		instance.OnMoveToPosition += CancelFeedFish;
		instance.OnChangedPath += CancelFeedFish;
		instance.OnCanceledMovement += CancelFeedFish;
	}

	public void ArrivedAtFishTank(Transform nav, Vector3 position)
	{
		CharacterBehaviour.GetInstance().FeedFish(m_fishTanks[m_fishTankLevel - 1].characterFeedingPivot);
		for (int i = 0; i < m_fishes.Length; i++)
		{
			// Food drops at 1.5 s and the fish start eating at 2 s.
			m_fishes[i].Invoke("Eat", 2f);
		}
		Invoke("DropFishFood", 1.5f);
		if (!m_fishFedToday)
		{
			// A missing key reads as 0, so the first feed stores 1.
			int feedCount = PlayerPrefs.GetInt("FishFeedCount");
			PlayerPrefs.SetInt("FishFeedCount", feedCount + 1);
			m_fishFedToday = true;
		}
	}

	public void CancelFeedFish(Transform nav, Vector3 position, bool input)
	{
		CharacterBehaviour instance = CharacterBehaviour.GetInstance();
		instance.OnArrivedAtPosition -= ArrivedAtFishTank;
		instance.OnMoveToPosition -= CancelFeedFish;
		instance.OnChangedPath -= CancelFeedFish;
		instance.OnCanceledMovement -= CancelFeedFish;
	}

	public void SetDirtyFishTank()
	{
		if (m_fishTankLevel > 0)
		{
			// One dirt per dirty spot, turned by a random multiple of 45 degrees (0 to 315) with
			// alpha from 0.2 to 0.7.
			for (int i = 0; i < m_fishTanks[m_fishTankLevel - 1].dirtySpots.Length; i++)
			{
				Transform dirt = UnityEngine.Object.Instantiate(m_dirtyPrefab);
				dirt.position = m_fishTanks[m_fishTankLevel - 1].dirtySpots[i].position;
				dirt.rotation = m_fishTanks[m_fishTankLevel - 1].dirtySpots[i].rotation;
				dirt.Rotate(Vector3.forward, 45f * UnityEngine.Random.Range(0, 8), Space.Self);
				dirt.GetComponentInChildren<Renderer>().material.color = new Color(1f, 1f, 1f, UnityEngine.Random.Range(0.2f, 0.7f));
				m_dirtCount++;
			}
		}
	}

	private void RubbingFishTank(Vector2 position, Vector2 delta)
	{
		RaycastHit hitInfo;
		Ray ray = CameraManager.GetInstance().GetActiveCamera().ScreenPointToRay(position);
		if (Physics.Raycast(ray, out hitInfo, 100f, dirtLayerMask.value))
		{
			// The collider is disabled at once so the same spot cannot be hit and counted again
			// during the 0.25 s fade.
			hitInfo.collider.enabled = false;
			Tweens.PlayTweenColor(hitInfo.transform.GetComponentInChildren<Renderer>(), new Color(1f, 1f, 1f, 0f), 0f, 0.25f, Tweens.EasingMode.outQuad, delegate
			{
				UnityEngine.Object.DestroyImmediate(hitInfo.transform.gameObject, false);
			});
			m_dirtCount--;
			// The last spot plays a narrator line and raises OnCleanedTank.
			if (m_dirtCount == 0)
			{
				NarratorManager.GetInstance().StartDialog(CharacterBehaviour.GetInstance().AudioClips.LivingRoom.CleanFish.Next());
				if (this.OnCleanedTank != null)
				{
					this.OnCleanedTank();
				}
			}
		}
	}

	private void DropFishFood()
	{
		Transform food = UnityEngine.Object.Instantiate(m_fishFoodPrefab);
		food.position = CharacterBehaviour.GetInstance().HandPivotRight.position;
		food.forward = Vector3.left;
		if (m_fishTankLevel == 2)
		{
			// Only in the large tank does the food slide 0.35 units left over 0.25 s.
			Tweens.PlayTweenPosition(food, food.position + new Vector3(-0.35f, 0f, 0f), 0.25f, Tweens.EasingMode.outQuad);
		}
	}

	private void PlaySfxClip(AudioClip clip, float delay = 0f, bool loop = false)
	{
		// A missing source or clip just plays nothing.
		if (m_audioSourceSFX != null && clip != null)
		{
			m_audioSourceSFX.clip = clip;
			m_audioSourceSFX.loop = loop;
			m_audioSourceSFX.PlayDelayed(delay);
		}
	}
}

/*
 * Runs the gardening activity by building one garden slot and one view for each configured
 * position, restoring them from saved PlayerPrefs JSON. It then wires the shovel, watering can,
 * seed bags and slot presses so they can dig, water, sow or harvest. A tool either acts directly
 * on a slot, locking there for a few seconds while usingTool is set, or is held by the character,
 * who walks to the chosen slot and acts on arrival. The flags usingTool, draggingTool and
 * wateringPlant, together with m_characterTool, decide which path runs. Environment transitions
 * switch cameras, drop held items and charge activity time, while day events grow plants and save
 * the garden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

public class GardeningManager : ActivityManager
{
	[SerializeField] string m_backgroundSound;
	[SerializeField] AudioSource m_audioSourceSFX;
	[SerializeField] InputHandler m_inputHandler;
	[SerializeField] SelectionManager m_selectionManager;
	[SerializeField] DraggableObject m_toolShovel;
	/// <summary>
	/// Rest pose of the shovel, captured in Start and used to tween it back after release or when
	/// leaving the activity.
	/// </summary>
	Vector3 m_shovelPosition;
	Vector3 m_shovelEulers;
	[SerializeField] DraggableObject m_wateringCan;
	/// <summary>
	/// Rest pose of the watering can, captured in Start and used the same way as the shovel pose.
	/// </summary>
	Vector3 m_wateringCanPosition;
	Vector3 m_wateringCanEulers;
	[SerializeField] GardenSlotView m_gardenSlotViewPrefab;
	[SerializeField] List<Transform> m_gardenSlotsPositions;
	/// <summary>
	/// Models and views share indexes, because SetupGardenSlot appends one of each in the order of
	/// m_gardenSlotsPositions.
	/// </summary>
	List<GardenSlot> m_gardenSlots = new List<GardenSlot>();
	List<GardenSlotView> m_gardenSlotViews = new List<GardenSlotView>();
	[SerializeField] List<SeedBag> m_seeds = new List<SeedBag>();
	CharacterBehaviour m_character;
	[SerializeField] Camera m_activityCamera;
	[SerializeField] Environment m_activityEnvironment;
	/// <summary>
	/// Slot the character is walking to, read by CharacterArrivedAtGardenSlot and SowSelectedSeed.
	/// </summary>
	GardenSlot m_selectedGardenSlot;
	/// <summary>
	/// Last seed collected from a bag, set in the OnCollectedSeed handler and used when the
	/// character sows or drops it.
	/// </summary>
	SeedView m_selectedSeed;
	[SerializeField] GameObject m_digEffect;
	[SerializeField] AudioClip m_seedBagTap;
	public enum CharacterTool
	{
		None,
		Trowel,
		WateringCan,
		Seed
	}
	/// <summary>
	/// draggingTool is true from a tool's press until its release. usingTool blocks new actions
	/// while a lock or seed tween runs. wateringPlant stops ReleasedWateringCan from moving the can
	/// during a watering lock.
	/// </summary>
	bool draggingTool = false;
	bool usingTool = false;
	bool wateringPlant = false;
	/// <summary>
	/// Slot hovered by a dragged tool while that tool was busy; it is replayed when the lock ends
	/// so the action can continue on it.
	/// </summary>
	GardenSlotView m_hoveredSlot;
	Coroutine m_userHarvestRoutine;
	[SerializeField] AudioClip m_harvestAudioClip;
	/// <summary>
	/// Item the character holds, set by the holder events and the seed drop handler, and reset to
	/// None after a drop or a sow.
	/// </summary>
	private CharacterTool m_characterTool;
	/// <summary>
	/// Counts digs, waterings and sowings; when it is above zero on leaving, the activity is ended
	/// with the time controller.
	/// </summary>
	private int m_actionsPerformed;

	/// <summary>
	/// At each day start, every planted slot grows one level and needs water again. Tools are then
	/// shown or hidden according to ToolsAvailable.
	/// </summary>
	private void DayStarted(int day)
	{
		// Update garden plants
		for(int i =0; i< m_gardenSlots.Count; i++)
		{
			if (m_gardenSlots[i].Plant!=null)
			{
				m_gardenSlots[i].Plant.ChangeLevel(1);
	            m_gardenSlots[i].Watered = false;
			}
		}

		// Display/Hide tools
		if (!ToolsAvailable())
		{
			m_toolShovel.gameObject.SetActive(false);
			m_wateringCan.gameObject.SetActive(false);
		}
		else
		{
			m_toolShovel.gameObject.SetActive(true);
			m_wateringCan.gameObject.SetActive(true);
		}
  }

  /// <summary>
  /// Saves all slots at the end of each day.
  /// </summary>
  private void DayEnded(int day)
	{
		SaveGarden(); // Save progress
	}
	/// <summary>
	/// Removes the two handlers that Start added, so the time controller no longer calls into this
	/// destroyed manager.
	/// </summary>
	void OnDestroy()
	{
		// Unsubscribe events
		Singleton<TimeController>.Instance.OnDayStarted -= DayStarted;
		Singleton<TimeController>.Instance.OnDayEnd -= DayEnded;
	}
	void Start ()
	{
		m_actionsPerformed = 0;
		var environmentManager = FindObjectOfType<EnvironmentManager>();
		// Subscribe events
		Singleton<TimeController>.Instance.OnDayEnd += DayEnded;
		Singleton<TimeController>.Instance.OnDayStarted += DayStarted;
		// Get character behaviour and recipient
		m_character = CharacterBehaviour.GetInstance();
    var characterRecipient = m_character.GetComponent<Recipient>();
		var holder = m_character.GetComponent<Holder>();
		// LoadGarden must run before the handlers and recipient loops below, because they iterate
		// m_gardenSlotViews.
		LoadGarden(); // Load the garden

    #region ToolShovel methods
    // Dropping the shovel on the character makes him hold it; the holder's OnHoldObject handler
    // then sets m_characterTool to Trowel.
    m_toolShovel.OnDroppedOnRecipient += delegate(Recipient r) {
      if (characterRecipient == r)
      {
        // If we've dropped the shovel over the character, we need to stop him and hold the shovel
        m_character.Stop();
        Tweens.StopTweens(m_toolShovel.Target);
        holder.Hold(m_toolShovel.transform);
      }
    };
    m_toolShovel.OnPressed += delegate() {
    	// Pressing turns the shovel to its drag pose and marks a tool as dragged, which
    	// UseShovel's lock callback checks.
    	m_toolShovel.Target.eulerAngles = new Vector3(90,90,90);
    	draggingTool=true;
    };
    // A click digs the first slot, in list order, that is neither dug nor planted, unless a tool
    // is busy or the character already holds the shovel.
    m_toolShovel.OnClicked += delegate() {
    	if (!usingTool && m_characterTool!=CharacterTool.Trowel)
    	{
	    	for (int i=0;i<m_gardenSlotViews.Count;i++)
	    	{
    			if(!m_gardenSlotViews[i].Model.Dug && m_gardenSlotViews[i].Model.Plant == null)
    			{
    				UseShovel(m_gardenSlotViews[i]);
    				break;
    			}
    		}
    	}
    };
    // Rest pose is read after LoadGarden and before any drag, so ReleasedShovel and
    // ReturnToolsToPlace tween the shovel back here.
    m_shovelPosition = m_toolShovel.Target.position;
    m_shovelEulers   = m_toolShovel.Target.eulerAngles;
    m_toolShovel.OnReleased += delegate() {
    	ReleasedShovel();
    };
    #endregion

    #region WateringCan methods
    m_wateringCan.OnDroppedOnRecipient += delegate(Recipient r) {
      if (characterRecipient == r)
      {
        // If we've dropped the watering can over the character, we need to stop him and hold the can
        m_character.Stop();
        Tweens.StopTweens(m_wateringCan.Target);
        holder.Hold(m_wateringCan.transform);
        // The arm pose update is deferred by 0.1 s through Unity's Invoke.
        m_character.Invoke("UpdateArmsPosition",0.1f);
      }
    };
    // A click waters the first unwatered plant still below its last level. With LevelLimit 4,
    // levels 0 to 2 qualify, while level 3 is the one UserHarvestRoutine harvests.
    m_wateringCan.OnClicked += delegate () {
    	if (!usingTool && m_characterTool!=CharacterTool.WateringCan)
    	{
	    	for (int i=0;i<m_gardenSlotViews.Count;i++)
	    	{
    			if (!m_gardenSlotViews[i].Model.Watered && m_gardenSlotViews[i].Model.Plant!=null
    				&& m_gardenSlotViews[i].Model.Plant.Level < m_gardenSlotViews[i].Model.Plant.LevelLimit-1)
    			{
    				WaterPlant (m_gardenSlotViews[i]);
    				break;
    			}
    		}
    	}
    };
    // Pressing stops any return tween and straightens the can before it is dragged.
    m_wateringCan.OnPressed += delegate() {
    	Tweens.StopTweens(m_wateringCan.Target);
    	m_wateringCan.Target.rotation = Quaternion.identity;
    	draggingTool=true;
    };
    m_wateringCanPosition = m_wateringCan.Target.position;
    m_wateringCanEulers = m_wateringCan.Target.eulerAngles;
    m_wateringCan.OnReleased += delegate() {
    	ReleasedWateringCan();
    };
    #endregion

    #region TouchableSeed methods
    for (int i=0;i<m_seeds.Count;i++)
    {
    	// seedBag is copied into a local so each closure sees its own bag rather than the shared
    	// loop index.
    	SeedBag seedBag = m_seeds[i];
    	// A seed taken from a bag becomes the selected seed and can be dropped on any slot view or
    	// on the character. Each collected seed gets its own drop handler; dropping it on the
    	// character makes him hold it and sets the tool to Seed.
    	seedBag.OnCollectedSeed += delegate(SeedView seed) {
    		m_selectedSeed = seed;
		    foreach(GardenSlotView slotView in m_gardenSlotViews)
		    {
		    	seed.AddSpecifiedRecipient(slotView);
		    }
		    seed.AddSpecifiedRecipient(characterRecipient);
		    seed.OnDroppedOnRecipient += delegate(Recipient recipient) {
		    	// The seed was dropped over the character
		      if(recipient == characterRecipient)
		      {
		        m_character.Stop();
		        Tweens.StopTweens(seed.Target);
		        m_character.GetComponent<Holder>().Hold(seed.Target);
		        m_characterTool = CharacterTool.Seed;
		      }
		    };
    	};
    	// A click plants into the first dug, empty slot in list order; nothing happens if no such
    	// slot exists or a tool is busy.
    	seedBag.OnClicked += delegate() {
    		if (!usingTool)
    		{
	    		foreach (GardenSlotView view in m_gardenSlotViews)
	    		{
	    			if (view.Model.Dug && view.Model.Plant==null)
	    			{
	    				PlaySfxClip(m_seedBagTap);
	    				PlantSeed(seedBag, view);
	    				break;
	    			}
	    		}
	    	}
    	};
    }
    #endregion

    // Subscribe to character holder
    holder.OnHoldObject += (Transform t) => {
    	// Only the shovel and can are mapped here, because seeds set Seed in their own drop
    	// handler.
    	if (t == m_toolShovel.transform)
    		m_characterTool = CharacterTool.Trowel;
    	else if (t == m_wateringCan.transform)
    		m_characterTool = CharacterTool.WateringCan;
    };
    // Any drop clears the tool, whatever was held.
    holder.OnDroppedObject += (Transform t) => {
    	m_characterTool = CharacterTool.None;
    };
	
		// Authored pose of the activity camera, used as the end point of the entry tween.
		Vector3 cameraPosition = m_activityCamera.transform.position;
		Vector3 cameraAngles = m_activityCamera.transform.eulerAngles;

		// Locals shared by both transition handlers. suspendedInput records that leaving turned
		// input off, so EndTransition can turn it back on. inGardenArea keeps the background sound
		// from restarting on repeated transitions.
		bool suspendedInput = false;
		bool inGardenArea = false;
		environmentManager.BeginTransition += t =>
		{
			// Music follows the environment name. Entering the fruit-tree area from elsewhere
			// starts garden sound, the gardening area changes nothing, and any other area restores
			// environment sound once.
			switch(t.Environment.name)
			{
				case "FruitTreesActivityEnvironment":
					if (!inGardenArea)
					{
                  		AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Garden.Next(), 0f, 2f, 1.8f, 2f);
					}
					inGardenArea = true;
					// Entering the fruit-tree area always drops whatever the character holds.
					holder.Drop();
		    		break;
				case "GardeningActivityEnvironment":
					break;
				default:
					if (inGardenArea)
					{
                  		AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 0f, 2f, 1.8f, 2f);
					}
					inGardenArea = false;
		    		break;
			}
			
			// On entry, the activity camera starts at the active camera's pose and tweens to its
			// own pose over the transition time, and CheckLeavingGarden begins watching user
			// moves.
			if(t.Environment == m_activityEnvironment)
			{
				// Available to play!
				m_character.SuppressYawn = true;
                m_character.OnMoveToPosition += CheckLeavingGarden;
				m_activityCamera.transform.position = CameraManager.GetInstance().GetActiveCamera().transform.position;
				m_activityCamera.transform.rotation = CameraManager.GetInstance().GetActiveCamera().transform.rotation;
				CameraManager.GetInstance().SetCamera(m_activityCamera);
				Tweens.PlayTweenPosition(m_activityCamera.transform, cameraPosition, 0, t.TransitionTime, Tweens.EasingMode.outQuad);
				Tweens.PlayTweenRotation(m_activityCamera.transform, cameraAngles, 0, t.TransitionTime, Tweens.EasingMode.outQuad);

			}
			else if(environmentManager.CurrentEnvirontment == m_activityEnvironment)
			{
				// We're leaving, release character hands
				WorldInteractionManager.GetInstance().SuspendInput = true;
				suspendedInput = true;
                m_character.OnMoveToPosition -= CheckLeavingGarden;
				Tweens.PlayTweenPosition(m_activityCamera.transform, CameraManager.GetInstance().GetMainCamera().transform, 0.0f, t.TransitionTime,
                    Tweens.EasingMode.outQuad, () => {
                        CameraManager.GetInstance().ReturnToMainCamera();
                    });
				Tweens.PlayTweenRotation(m_activityCamera.transform, CameraManager.GetInstance().GetMainCamera().transform.eulerAngles, 0.0f, t.TransitionTime, Tweens.EasingMode.outQuad);
				Debug.Log(m_characterTool);
				Invoke("ReturnToolsToPlace",0.1f);
			    if (m_characterTool != CharacterTool.None)
			    {
			    	holder.Drop();
					if (m_selectedSeed != null)
						m_selectedSeed.Released();
					m_characterTool = CharacterTool.None;
				}
				// Timer
				if (m_actionsPerformed>0)
					Singleton<TimeController>.Instance.EndActivity(this, Singleton<GameConfigurationManager>.Instance.Gameplay.GardeningActivityModifier);
				m_character.SuppressYawn = false;
			}
		};

		// After a transition that ends outside the activity, a still-held can or shovel is dropped
		// and tweened home over 0.5 s. The selected seed is released, and input is restored if the
		// leaving branch suspended it.
		environmentManager.EndTransition += () => {
			if (environmentManager.CurrentEnvirontment !=m_activityEnvironment)
			{
			    if (m_characterTool != CharacterTool.None)
			    {
			    	if (m_characterTool== CharacterTool.WateringCan)
			    	{
				        holder.Drop();
				        Tweens.PlayTweenPosition(m_wateringCan.Target, m_wateringCanPosition, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
				        Tweens.PlayTweenRotation(m_wateringCan.Target, m_wateringCanEulers, 0.5f, Tweens.EasingMode.outQuad);
			    	}
			    	if (m_characterTool== CharacterTool.Trowel)
			    	{
				        holder.Drop();
				        Tweens.PlayTweenPosition(m_toolShovel.Target, m_shovelPosition, 0.0f, 0.5f, Tweens.EasingMode.outQuad,Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
				        Tweens.PlayTweenRotation(m_toolShovel.Target, m_shovelEulers, 0.5f, Tweens.EasingMode.outQuad);
				    }
					if (m_selectedSeed != null)
						m_selectedSeed.Released();
					m_characterTool = CharacterTool.None;
					holder.Drop();
				}
				if (suspendedInput)
				{
					WorldInteractionManager.GetInstance().SuspendInput = false;
					suspendedInput = false;
				}
			}
		};
	    // Set specific seed recipients
	    List<Recipient> r = new List<Recipient>();
	    for (int i =0;i<m_gardenSlotViews.Count;i++)
	    {
	    	r.Add(m_gardenSlotViews[i]);
	    }
        for (int i =0;i<m_seeds.Count;i++)
        {
			m_seeds[i].SetSpecifiedRecipients(r);
        }
	}

    /// <summary>
    /// Subscribed only while in the activity. A user-driven move whose target x is below the
    /// environment's right border x triggers a transition to the right.
    /// </summary>
    void CheckLeavingGarden (Transform navigator, Vector3 position, bool userInput)
    {
        if(userInput)
        {
            if(position.x < m_activityEnvironment.BorderLimitRight.x)
            {
				EnvironmentManager.GetInstance().Transition(Vector2.right);
            }
        }
    }

	/// <summary>
	/// Registers one slot. A plant without an item ID is cleared and Dug is reset to false. The
	/// view is placed at position index Count-1, so slots must arrive in position order and never
	/// outnumber m_gardenSlotsPositions.
	/// </summary>
	public void SetupGardenSlot(GardenSlot gardenSlot)
	{
		if (gardenSlot.Plant != null && string.IsNullOrEmpty(gardenSlot.Plant.ItemID))
			gardenSlot.Plant = null;
    	gardenSlot.Dug = false; // Reset slot to allow for interaction
    	m_gardenSlots.Add(gardenSlot); // Add slot to list
    	// Create and position new GardenSlotView
    	var view = Instantiate(m_gardenSlotViewPrefab);
	    view.transform.parent = m_gardenSlotsPositions[m_gardenSlots.Count - 1];
	    view.transform.position = m_gardenSlotsPositions[m_gardenSlots.Count - 1].position;
	    view.transform.rotation = m_gardenSlotsPositions[m_gardenSlots.Count - 1].rotation;
	    // Set its model
    	view.SetModel(gardenSlot);
	    // Hovering
	    view.OnHoverStay += delegate(DraggableObject draggable) {
	    	// Hover handling for dragged tools is shared through OnHoverGardenSlotView.
	    	OnHoverGardenSlotView(draggable,view);
	    };
	    // Hover stop
	    view.OnHoverExit += delegate(DraggableObject draggable) {
	    	m_hoveredSlot = null;
	    };
	    // When a seed bag is released over us
	    view.OnDroppedObject += delegate(DraggableObject draggable) {
    		if (ToolsAvailable())
    		{
	    		SeedView seedView = draggable.GetComponent<SeedView>();
		    	if (seedView!=null)
		    	{
		    		if (gardenSlot.Dug)
		    		{
				      gardenSlot.Sow(seedView.plant);
					  // Clean up
				      Tweens.StopTweens(seedView.Target);
				      Destroy(seedView.gameObject);
				      m_actionsPerformed++;
					}
		      		CharacterBehaviour.GetInstance().Invoke("Stop",0.01f);
		    	}
		    }
	    };
	    // Add the tools available
	    m_wateringCan.AddSpecifiedRecipient(view);
	    m_toolShovel.AddSpecifiedRecipient(view);
	    // Custom click actions
	    var pressable = view.GetComponent<PressableObject>();
	    // Press-and-hold starts a harvest check after 0.25 s; releasing before then stops the
	    // coroutine, so a short click never harvests through this path.
	    pressable.OnPressed += delegate() {
    		if (ToolsAvailable() && EnvironmentManager.GetInstance().CurrentEnvirontment == m_activityEnvironment)
    			m_userHarvestRoutine = StartCoroutine(UserHarvestRoutine(view));
	    };
	    pressable.OnReleased += delegate () {
    		if (ToolsAvailable() && EnvironmentManager.GetInstance().CurrentEnvirontment == m_activityEnvironment && m_userHarvestRoutine!=null)
    			StopCoroutine(m_userHarvestRoutine);
	    };
	    // Click order: a held item sends the character to the slot. Otherwise an empty undug slot
	    // is dug, and an empty dug slot is sown from the selected seed or a random active bag. A
	    // growing unwatered plant is watered, and anything else sends the character over, where
	    // arrival decides between tending, harvest and a shrug.
	    pressable.OnClicked += delegate() {
    		if (ToolsAvailable() && EnvironmentManager.GetInstance().CurrentEnvirontment == m_activityEnvironment)
    		{
	    	    if (m_characterTool != CharacterTool.None)
	    	    {
			    	CharacterGoToGardenSlot(view);
	    	    }
		    	else if (view.Model.Plant == null && !view.Model.Dug)
		    	{
		        	// Not dug. Use shovel
		        	UseShovel (view);
		    	}
		    	else if (view.Model.Plant == null && view.Model.Dug)
		    	{
		    		if (m_selectedSeed != null)
		    		{
	    	        	// Already clicked on a seed bag, walk character towards this position
				    	CharacterGoToGardenSlot(view);
		    		}
		    		else
		    		{
				    	// Get a random seed bag available
				    	List<int> available = new List<int>();
				    	// Only bags active in the hierarchy can be picked. With three active bags,
				    	// Range(0,3) returns 0, 1 or 2 as an index into available, not into
				    	// m_seeds.
				    	for (int i=0;i<m_seeds.Count;i++)
				    	{
				    		if (m_seeds[i].gameObject.activeInHierarchy)
				    			available.Add(i);
				    	}
				    	if (available.Count>0)
				    	{
					    	int seedBagIndex = UnityEngine.Random.Range(0,available.Count);
					    	// Plant seed
					    	PlantSeed (m_seeds[(available[seedBagIndex])] ,view);
					    }
				    }
		    	}
		    	else if (view.Model.Plant != null && !view.Model.Watered && view.Model.Plant.Level < view.Model.Plant.LevelLimit-1)
		    	{
			        // Watering
			        WaterPlant (view);
		    	}
		    	else if(!usingTool)
		    	{
			    	// Can't do anything, go to when you'll be able to do it
			    	CharacterGoToGardenSlot(view);
			    }
		    }
	    };
	    // Added last, at the same index as its model in m_gardenSlots.
	    m_gardenSlotViews.Add(view);
	}

	/// <summary>
	/// Harvests only a plant at level LevelLimit-1. The unroot action, handed to the plant view and
	/// fired by a manual press, records analytics, plays the harvest clip, detaches the plant view
	/// and clears the model's plant.
	/// </summary>
	IEnumerator UserHarvestRoutine(GardenSlotView view)
	{
		yield return new WaitForSeconds(0.25f);
	    if (view.Model.Plant != null && view.Model.Plant.Level == view.Model.Plant.LevelLimit-1)
	    {
            // Make it automatic using a routine
            var plantView = view.GetComponentInChildren<GardenPlantView>();
			plantView.SetUnrootAction(() => {
				Singleton<AnalyticsManager>.Instance.GardenHarvest(view.Model.Plant.ItemID);
				PlaySfxClip(m_harvestAudioClip);
				plantView.Target.SetParent(null);
				plantView.UpdateViewHarvested();
				view.Model.Plant = null;
			});
            WorldInteractionManager.GetInstance().ManualPress (plantView);
	    }
	}
	/// <summary>
	/// Walks the character to one unit before the slot along -z, or two units when holding the can;
	/// with no tool the hands are emptied first. Arrival runs the action, any other move cancels
	/// it, and interactions and input stay blocked until UnblockInteractions.
	/// </summary>
	void CharacterGoToGardenSlot(GardenSlotView view)
	{
        m_selectedGardenSlot = view.Model;
        m_character.OnArrivedAtPosition += CharacterArrivedAtGardenSlot;
        Vector3 position = view.transform.position - Vector3.forward;
        if(m_characterTool == CharacterTool.WateringCan)
      	{
	        position = view.transform.position - Vector3.forward*2;
      	}
	    else if (m_characterTool == CharacterTool.None)
	    {
	    	CharacterBehaviour.GetInstance().GetComponent<Holder>().Drop();
	    }
        m_character.Move(position,false);
        m_character.OnMoveToPosition += CancelMoveToGardenSlot;
        // Look at directly
        m_character.HeadLookAt.LookAt(view.transform);
        // Block interaction
        m_character.BlockInteractions(true);
        WorldInteractionManager.GetInstance().SuspendInput = true;
	}

    /// <summary>
    /// Both trip handlers are removed first so the action runs once per arrival. The slot index
    /// falls back to 0 when the selected slot is not found in the views.
    /// </summary>
    void CharacterArrivedAtGardenSlot (Transform navigator, Vector3 position)
    {
        m_character.OnArrivedAtPosition -= CharacterArrivedAtGardenSlot;
        m_character.OnMoveToPosition -= CancelMoveToGardenSlot;
        // Find index
	    int index = 0;
        for (int i=0;i<m_gardenSlotViews.Count;i++)
        {
        	if(m_gardenSlotViews[i].Model == m_selectedGardenSlot)
        	{
        		index = i;
        		break;
	        }
	    }
        // Execute action
        switch (m_characterTool)
        {
        	// If no tool was selected
        	case CharacterTool.None:
        	// If garden slot contains plant and its fully grown, harvest it
        	if(m_gardenSlots[index].Plant != null)
        	{
        		if (m_gardenSlots[index].Plant.Level < m_gardenSlots[index].Plant.LevelLimit-1)
        		{
        			m_character.TendPlant ();
	        		m_character.Idle (4.0f); // Unblock interactions after
        			// Each branch unblocks after a delay equal to its idle time, so input returns
        			// once the character is free.
        			Invoke ("UnblockInteractions",4.0f);
        			m_character.HeadLookAt.Invoke("Stop",4.5f);
        			Tweens.PlayTweenRotation(navigator, Quaternion.LookRotation(m_gardenSlotViews[index].transform.position - navigator.transform.position).eulerAngles, 0.5f, Tweens.EasingMode.outQuad);
        		}
        		else
        		{
        			Tweens.PlayTweenRotation(navigator, Quaternion.LookRotation(m_gardenSlotViews[index].transform.position - navigator.transform.position).eulerAngles, 0.5f, Tweens.EasingMode.outQuad);
					GardenPlantView plant = m_gardenSlotViews[index].GetComponentInChildren<GardenPlantView>();
					plant.rooted = 0;
	            	m_character.Harvest(plant); // Unblock interactions during animation
	            	Invoke("UnblockInteractions",2.0f);
        		}
        	}
        	else
        	{
	            m_character.Shrug();
	            Invoke("UnblockInteractions",1.0f); // Unblock interaction after
            }
            break;

			// Trowel
			case CharacterTool.Trowel:
	        	Tweens.PlayTweenRotation(navigator, Quaternion.LookRotation(m_gardenSlotViews[index].transform.position - navigator.transform.position).eulerAngles, 0.5f, Tweens.EasingMode.outQuad);
	        	// The trowel digs only an empty, undug slot; otherwise the hands are released and
	        	// the character shrugs.
	        	if (m_selectedGardenSlot.Dug || m_selectedGardenSlot.Plant!=null)
	        	{
		        	m_character.ReleaseHands();
					m_character.Shrug();
					m_character.Invoke("UpdateArmsPosition",0.75f);
					m_character.HeadLookAt.Invoke("Stop",2.0f);
	            	Invoke("UnblockInteractions",1.0f); // Unblock interactions after
	        	}
	        	else
	        	{
		        	m_character.ReleaseHands();
					m_character.Dig(); // Play dig animation
					m_selectedGardenSlot.Dig(); // Dig the slot
					m_actionsPerformed++;
					// The dig effect appears 1.5 s later, through DigEffect.
					StartCoroutine(DigEffect(m_gardenSlotViews[index].transform.position)); // Shovel effect
					m_character.Idle(4.5f); // Unblock interactions after
					Invoke("UnblockInteractions",4.5f);
        			m_character.HeadLookAt.Invoke("Stop",5.0f);
					m_character.Invoke("UpdateArmsPosition",4.5f);
				}
				break;

			// Watering can
			case CharacterTool.WateringCan:
				// Hands release at 0.4 s while the body turns to 30 degrees. Particles run from 1
				// s to 4 s and interactions return at 4 s, matching the idle time.
				m_character.Invoke("ReleaseHands",0.4f);
				Tweens.PlayTweenRotation(m_character.transform, new Vector3(0,30,0), 0.4f, Tweens.EasingMode.outQuad);
				m_character.WaterPlant(); // Play watering animation
				m_actionsPerformed++;
				m_selectedGardenSlot.Water(); // Water the slot
				var can = m_wateringCan.GetComponent<WateringCan>();
				can.Invoke("StartParticles",1.0f);
				can.Invoke("StopParticles",4.0f);
				m_character.Idle(4.0f); // Unblock interactions after
				Invoke("UnblockInteractions",4.0f);
        		m_character.HeadLookAt.Invoke("Stop",7.0f);
				m_character.Invoke("UpdateArmsPosition",4.0f);
				break;
			case CharacterTool.Seed:
	        	// Sowing needs a dug slot and a selected seed. If the seed is gone, the hands are
	        	// emptied and the tool is cleared before the shrug.
	        	if (m_gardenSlots[index].Dug && m_selectedSeed!=null)
	        	{
		            Tweens.PlayTweenRotation(navigator, Quaternion.LookRotation(m_gardenSlotViews[index].transform.position - navigator.transform.position).eulerAngles, 0.5f, Tweens.EasingMode.outQuad);
	            	m_character.Sow();
	            	SowSelectedSeed(m_gardenSlotViews[index]);
	            	m_actionsPerformed++;
		            m_character.Idle(4.0f); // Unblock interactions after
		            Invoke("UnblockInteractions",4.5f);
	        		m_character.HeadLookAt.Invoke("Stop",5.0f);
	        	}
	        	else
	        	{
		            if(m_selectedSeed==null)
		            {
		            	CharacterBehaviour.GetInstance().GetComponent<Holder>().Drop();
		            	m_characterTool = CharacterTool.None;
		    		}
		            m_character.Shrug();
		            Invoke("UnblockInteractions",1.5f); // Unblock interaction after
		            m_character.HeadLookAt.Invoke("Stop",1.0f);
	        	}
	        	break;
        }
    }
    /// <summary>
    /// The seed tweens to the slot after 1.4 s over 0.25 s, and only then is it sown into
    /// m_selectedGardenSlot and destroyed. The tool is cleared at once, before the tween ends.
    /// </summary>
    void SowSelectedSeed (GardenSlotView view)
    {
    	if (m_selectedSeed != null)
    	{
    		// Move the seed to the garden slot at this point
	        Tweens.PlayTweenPosition(m_selectedSeed.Target, view.transform.position, 1.4f, 0.25f, Tweens.EasingMode.inQuad, () => {
		        // Plant a seed, update the model of the garden slot
		        m_selectedGardenSlot.Sow(m_selectedSeed.plant);
		        m_selectedSeed.DestroySeed();
		    });
	    }
	    m_characterTool = CharacterTool.None;
    }
    /// <summary>
    /// Undoes the blocking done by CharacterGoToGardenSlot; it is called through a delayed Invoke
    /// or on cancel.
    /// </summary>
    void UnblockInteractions()
    {
        m_character.BlockInteractions(false);
        WorldInteractionManager.GetInstance().SuspendInput = false;
    }
    /// <summary>
    /// Spawns the dig effect 1.5 s after the call, at the slot position and unrotated.
    /// </summary>
    IEnumerator DigEffect (Vector3 position)
    {
    	yield return new WaitForSeconds(1.5f);
    	Instantiate(m_digEffect, position, Quaternion.Euler(0,0,0));
    }
    void HoldWateringCan()
    {
    	if (m_characterTool==CharacterTool.WateringCan)
    	{
	    	m_character.HoldWateringCan();
    	}
    }

    /// <summary>
    /// Any move during the trip cancels it: all trip handlers are removed and input is restored, so
    /// the slot action never runs.
    /// </summary>
    void CancelMoveToGardenSlot (Transform navigator, Vector3 position, bool userInput)
    {
        m_character.OnArrivedAtPosition -= CharacterArrivedAtGardenSlot;
        m_character.OnMoveToPosition -= CancelMoveToGardenSlot;
        m_character.OnChangedPath -= CancelMoveToGardenSlot;
        Debug.Log("Cancel");
        UnblockInteractions();
    }

    /// <summary>
    /// Each slot is written as JSON under the key "GardenSlot" plus its index, and PlayerPrefs is
    /// flushed once at the end.
    /// </summary>
    public void SaveGarden()
    {
      for (int i=0;i<m_gardenSlots.Count;i++)
      {
        var serializerSettings = new JsonSerializerSettings ();
        serializerSettings.TypeNameHandling = TypeNameHandling.All;
        serializerSettings.Formatting = Formatting.Indented;
        string json = JsonConvert.SerializeObject(m_gardenSlots[i]);
        PlayerPrefs.SetString("GardenSlot"+i, json);
      }
      PlayerPrefs.Save();
    }
    /// <summary>
    /// Reads one key per slot position. A missing or empty entry yields a fresh slot carrying its
    /// index; otherwise the JSON is deserialized with TypeNameHandling.All. Slots are set up in
    /// index order, which SetupGardenSlot relies on to place views.
    /// </summary>
    public void LoadGarden()
    {
      for (int i=0;i<m_gardenSlotsPositions.Count;i++)
      {
        string json = PlayerPrefs.GetString("GardenSlot"+i);
        if (string.IsNullOrEmpty(json))
        {
	        GardenSlot slot = new GardenSlot();
	        slot.index = i;
	        SetupGardenSlot(slot);
        }
        else
        {
        	var serializerSettings = new JsonSerializerSettings ();
	        serializerSettings.TypeNameHandling = TypeNameHandling.All;
	        serializerSettings.Formatting = Formatting.Indented;
	        GardenSlot slot = JsonConvert.DeserializeObject<GardenSlot>(json, serializerSettings);
	        SetupGardenSlot(slot);
        }
      }
    }

    /// <summary>
    /// A released shovel that the character does not hold tweens back to its rest pose in 0.5 s.
    /// </summary>
    private void ReleasedShovel()
    {
    	if (m_characterTool != CharacterTool.Trowel)
    	{
	        Tweens.PlayTweenPosition(m_toolShovel.Target, m_shovelPosition, 0.0f, 0.5f, Tweens.EasingMode.outQuad,Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
	        Tweens.PlayTweenRotation(m_toolShovel.Target, m_shovelEulers, 0.5f, Tweens.EasingMode.outQuad);
	    }
	    draggingTool = false;
    }
    /// <summary>
    /// During a watering lock nothing moves, and the lock callback calls this again when it ends.
    /// The rotation is always restored, but the position only when the character does not hold the
    /// can.
    /// </summary>
    private void ReleasedWateringCan()
    {
      if (!wateringPlant)
      {
      	if (m_characterTool != CharacterTool.WateringCan)
      	{
	        Tweens.PlayTweenPosition(m_wateringCan.Target, m_wateringCanPosition, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
      	}
        Tweens.PlayTweenRotation(m_wateringCan.Target, m_wateringCanEulers, 0.5f, Tweens.EasingMode.outQuad);
      }
      draggingTool = false;
    }
    void OnApplicationQuit()
    {
    	SaveGarden();
    }
    /// <summary>
    /// While a tool is busy the slot is only remembered, and the lock callback replays this call
    /// afterwards. Otherwise a hovering can waters a plant below its last level, and a hovering
    /// shovel digs an undug slot.
    /// </summary>
    void OnHoverGardenSlotView (DraggableObject draggable, GardenSlotView view)
    {
		// Water plant
		// Dig using shovel
    	if (usingTool)
    	{
	   		m_hoveredSlot = view;
    	}
    	else
    	{
	   		m_hoveredSlot = null;
			if (draggable == m_wateringCan
				&& view.Model.Plant!=null
				&& view.Model.Plant.Level < view.Model.Plant.LevelLimit-1)
			{
				// Watering plant
				WaterPlant (view);
			}
			else if ( draggable == m_toolShovel
				&& !view.Model.Dug)
			{
				// Dig the garden slot
				UseShovel (view);
			}
		}
    }

    #region Tool methods
    /// <summary>
    /// Locks the can over the slot for 2.5 s and waters the model immediately. When the lock ends,
    /// the can returns to the drag pivot if still pressed or goes home otherwise, and a slot
    /// hovered in the meantime is handled next.
    /// </summary>
    void WaterPlant (GardenSlotView view)
    {
    	if (!usingTool)
    	{
	    	wateringPlant = true;
	    	Tweens.StopTweens (m_wateringCan.Target);
	    	usingTool = true;
	    	// Detached from its parent before the lock places it over the slot.
	    	m_wateringCan.Target.parent = null;
	    	var wateringCan = m_wateringCan.GetComponent<WateringCan>();
	    	var lockPosition = m_wateringCan.GetComponent<LockPosition>();
		    lockPosition.Lock(view.transform.position,
		    	m_wateringCan.Target.rotation,
		    	2.5f, () => 
		    {
		    	wateringCan.StopParticles();
		    	usingTool=false;
		    	wateringPlant = false;
		    	if (draggingTool)
		    	{
	    		  m_wateringCan.Target.parent = DragManager.GetInstance().DragPivot;
				  Tweens.PlayTweenLocalPosition(m_wateringCan.Target,Vector3.zero,0.2f,Tweens.EasingMode.outQuad);
		    	}
		    	else
		    	{
		    		ReleasedWateringCan();
		    	}
		    	if (m_hoveredSlot!=null)
    				OnHoverGardenSlotView(m_wateringCan, m_hoveredSlot);
		    });
		    wateringCan.PlayWatering(2.0f);
			wateringCan.StartParticles();
	      view.Model.Water();
	      m_actionsPerformed++;
	  	}
    }

    /// <summary>
    /// Same lock pattern as WaterPlant, one unit above the slot for 2.0 s, restoring the original
    /// parent if the shovel is still dragged. The slot is dug immediately, and when Range(0,1)
    /// exceeds 0.8, about one dig in five, the narrator comments.
    /// </summary>
    void UseShovel (GardenSlotView view)
    {
    	if (!usingTool)
    	{
		    var parent = m_toolShovel.Target.parent;
		    m_toolShovel.Target.parent = null;
	    	usingTool = true;
		    m_toolShovel.GetComponent<LockPosition>().Lock(view.transform.position+Vector3.up, m_toolShovel.Target.rotation, 2.0f, () => 
		    {
		    	if (draggingTool)
		    	{
					m_toolShovel.Target.parent = parent;
		        	Tweens.PlayTweenLocalPosition(m_toolShovel.Target,Vector3.zero,0.2f,Tweens.EasingMode.outQuad);
		        }
		        else
		        {
		        	ReleasedShovel();
		        }
		        usingTool=false;
		    	if (m_hoveredSlot!=null)
    				OnHoverGardenSlotView(m_toolShovel, m_hoveredSlot);
		    });
			m_toolShovel.Target.GetComponent<Animator>().SetTrigger("Dig");
			PlaySfxClip(m_character.AudioClips.DigClips.Pick(), 1f);
			view.Model.Dig();
			m_actionsPerformed++;
	      if (UnityEngine.Random.Range(0f,1f)>0.8f)
	      {
	        NarratorManager.GetInstance().StartDialog(1.0f, m_character.AudioClips.Garden.HoleDug[0], m_character.AudioClips.Garden.HoleDug[1]);
	      }
		}
    }

    /// <summary>
    /// Does nothing without a source or a clip; the new clip replaces whatever the single SFX
    /// source was playing.
    /// </summary>
    void PlaySfxClip(AudioClip clip, float delay = 0, bool loop = false)
    {
        if (m_audioSourceSFX == null)
            return;

        if (clip == null)
            return;

        m_audioSourceSFX.clip = clip;
		m_audioSourceSFX.loop = loop;
        m_audioSourceSFX.PlayDelayed(delay);
    }

    /// <summary>
    /// Takes a seed from the bag, lifts it one unit above the slot in 0.3 s, then drops it in 0.2
    /// s; on landing it records analytics, sows and destroys the seed. usingTool is cleared at 0.5
    /// s, when both tweens are done, and the narrator speaks when the roll exceeds 0.75.
    /// </summary>
    void PlantSeed (SeedBag seedBag, GardenSlotView view)
    {
    	if (!usingTool && view.Model.Dug && view.Model.Plant==null)
    	{
    		usingTool = true;
    		SeedView seed = seedBag.GetSeed();
    		// The seed's collider is off while it flies to the slot.
    		seed.GetComponent<Collider>().enabled = false;
	        Tweens.PlayTweenPosition(seed.Target, view.transform.position+Vector3.up, 0f, 0.3f, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad,Tweens.EasingMode.inQuad);
	        Tweens.PlayTweenPosition(seed.Target, view.transform.position, 0.3f, 0.2f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad, () => {
				Singleton<AnalyticsManager>.Instance.GardenPlantSeed(seed.plant.ItemID);
	        	view.Model.Sow(seed.plant);
		        Destroy(seed.gameObject);
		    });
			seedBag.animator.SetTrigger("PuffClose");
	        Invoke ("FinishedUsingTool",0.5f);
	        // Talk
	        if (UnityEngine.Random.Range(0f,1f)>0.75f)
	        {
	        	NarratorManager.GetInstance().StartDialog (1.0f, m_character.AudioClips.Garden.SeedPlanted.Pick());
	        }
        }
    }

    void FinishedUsingTool()
    {
    	usingTool = false;
    }

    /// <summary>
    /// Tweens both tools home over 0.5 s; this is invoked 0.1 s after leaving the activity.
    /// </summary>
    void ReturnToolsToPlace()
    {
        Tweens.PlayTweenPosition(m_wateringCan.Target, m_wateringCanPosition, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_wateringCan.Target, m_wateringCanEulers, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenPosition(m_toolShovel.Target, m_shovelPosition, 0.0f, 0.5f, Tweens.EasingMode.outQuad,Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_toolShovel.Target, m_shovelEulers, 0.5f, Tweens.EasingMode.outQuad);
    }

    /// <summary>
    /// True from day 3 on, or whenever IAPManager.Freemium is set; it gates tool visibility, seed
    /// drops and slot presses.
    /// </summary>
    private bool ToolsAvailable()
    {
    	return Singleton<TimeController>.Instance.Day>=3 || IAPManager.Freemium;
    }
    #endregion
}

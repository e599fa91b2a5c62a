using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Manages the wrapper door found in EnvironmentPrefabs, which opens and closes.
/// </summary>
public class DoorView : PressableObjectRequireEnvironment {
	/// <summary>
	/// The open door pivot.
	/// </summary>
	public Transform openPivot;
	
	/// <summary>
	/// The close door pivot.
	/// </summary>
	public Transform closePivot;
	
	/// <summary>
	/// The animator, might be used by specific animations in between door states.
	/// </summary>
	public Animator animator;

	/// <summary>
	/// Whether the door is currently open
	/// </summary>
	private bool open;

	/// <summary>
	/// The pressable objects that open the door.
	/// </summary>
	public PressableObject[] openDoorPressables;
	
	/// <summary>
	/// The pressable objects that close the door.
	/// </summary>
	public PressableObject[] closeDoorPressables;

    public AudioClip openDoorAudio;
    public AudioClip closeDoorAudio;
    public AudioClip lockedDoorAudio;

    public AudioSource audioSource;

  	[SerializeField] private TutorialManager m_tutorialManager;

  	[SerializeField] private VoiceOverItemReference[] m_doorLockedVoiceOvers;
  	
    private float m_lastTapTime;

	/// <summary>
	/// Directly setups pressable objects according to the direction of action
	/// </summary>
	public override void Start()
	{
		base.Start();
		
		// Starts in the closed animation state to match the default open flag of false.
		animator.SetTrigger("Close");

		// Registers the OnClicked event between placed pressable objects and the private functions in DoorView class
		for (int i = 0; i < openDoorPressables.Length; i++)
		{
			openDoorPressables[i].OnClicked += Open;
		}
		for (int i = 0; i < closeDoorPressables.Length; i++)
		{
			closeDoorPressables[i].OnClicked += Close;
		}

    	// Unlocking the front door through the tutorial opens it directly.
    	m_tutorialManager.ValueSet += (key, value) => {
	        if (key == "FrontDoorUnlocked" && value)
	        {
	        	Open();
	        }
	    };
	}

	public override void Clicked()
	{
		// checks if the front door can't be opened yet
		if (!IAPManager.Freemium && !m_tutorialManager.DayTwoBoxOpened)
        {
            AudioManager.GetInstance().PlaySound(audioSource, lockedDoorAudio);

            // play tutorial VOs
            Debug.Log("VO: (Tutorial) It's too wet to go outside right now Miffy.");
            if (m_tutorialManager.TutorialActive)
            {
            	// Throttles voice lines: after one plays, taps are ignored for 8.5 seconds.
            	if (Time.time >= m_lastTapTime)
            	{
	            	// checks if the cake has been delivered
	            	// plays VO dependent on cake
	            	if (m_tutorialManager.CurrentTutorialDay == 1)
	            	{
		            	if (!m_tutorialManager.DayOneCakeComplete)
		            	{
			                // Requires at least four entries in m_doorLockedVoiceOvers.
			                NarratorManager.GetInstance().StartDialog(m_doorLockedVoiceOvers[0], m_doorLockedVoiceOvers[1]);
		            	}
		            	else
		            	{
			                NarratorManager.GetInstance().StartDialog(m_doorLockedVoiceOvers[2], m_doorLockedVoiceOvers[3]);
		            	}
	            	}
	            	else
	            	{
		                NarratorManager.GetInstance().StartDialog(m_doorLockedVoiceOvers[2]);
	            	}
	                m_lastTapTime = Time.time + 8.5f;
            	}

            	// While the tutorial is active, a locked tap always ends here, with or without a
            	// line.
            	return;
            }
        }


		// Opens or closes the door, dependent on the variable state of "open" bool and the open or close pivot position
		if (IsValidState())
		{
			if (open)
			{
				CharacterBehaviour.GetInstance().CloseDoor(transform);
			}
			else
			{
				CharacterBehaviour.GetInstance().OpenDoor(transform);
			}
		}
	}

	/// <summary>
	/// Sets a variable to indicate whether the door is open or closed and gives the movement action for the door
	/// </summary>
	public void Open()
	{
		// Repeated calls have no effect, so the trigger and sound fire only when the state
		// changes.
		if (!open)
		{
			open = true;
			animator.SetTrigger("Open");
			AudioManager.GetInstance().PlaySound(audioSource, openDoorAudio);
		}
	}

	/// <summary>
	/// Sets a variable to indicate whether the door is open or closed and gives the movement action for the door
	/// </summary>
	public void Close()
	{
		if (open)
		{
			open = false;
			animator.SetTrigger("Close");
			
			// The close sound plays only in the environment named "MiffyHall".
			if ((EnvironmentManager.GetInstance().CurrentEnvirontment.name == "MiffyHall"))
            {
                AudioManager.GetInstance().PlaySound(audioSource, closeDoorAudio);
			}
		}
	}

	/// <summary>
	/// Hard closes the door and resets the state.
	/// </summary>
	public override void Reset()
	{
		// Closes before the base reset so the door's own state and animation are reset too.
		Close();

		base.Reset();
	}
}

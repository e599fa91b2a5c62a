/*
 * Lets the character walk to a seat, sit, and read a picture book aloud page by page. Clicking a
 * seat starts a move and hooks arrival and cancellation events. Arriving seats the character,
 * after which clicks on the character or on empty space either turn a page or stand up. Picking
 * the book while seated opens it, narrates three pages of the next story from a shuffled list,
 * then closes it and tweens it back to its saved pose. The flags sitting, reading and
 * m_turningPage decide which clicks have an effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SittingManager : MonoBehaviour
{
    /// <summary>
    /// Story numbers are shuffled once per instance; PopulateVOs maps each number to a LivingRoom
    /// story clip set.
    /// </summary>
    private IList<int> m_bookItems = new List<int>()
    {
    	1,
    	2,
    	4,
    	5
    }.Shuffle();

    private int m_currentBookIndex = 0;
    private int m_currentPageIndex;

    public SeatView[] sits;
    public Animator book;
    Vector3 bookPosition;
    Vector3 bookEulerAngles;

    SeatView sit;
    CharacterBehaviour m_character;

    bool sitting = false;
    bool reading = false;
    /// <summary>
    /// Busy flag that is true while the book opens, a page turns or the book closes, so character
    /// clicks cannot start another TurnPage in the meantime.
    /// </summary>
    bool m_turningPage = false;

	AudioManager m_audioManager;
    
    const float StartBookDuration = 3f;
    const float TurnPageDuration = 2.5f;
    
    VoiceOverItemReference[] m_currentBookVOs;

    void Start()
    {
        m_audioManager = AudioManager.GetInstance();
        m_character = CharacterBehaviour.GetInstance();
        for (int i = 0; i < sits.Length;i++){
            // Copied per iteration so each lambda keeps its own seat.
            int index = i;
            sits[index].OnClicked += () =>{
                sit = sits[index];
                m_character.OnArrivedAtPosition += ArrivedAtSit;
                m_character.Move(sit.m_frontPivot.position, false);
                // Any new move, path change or cancel before arrival runs CancelSitting, which
                // removes these handlers again.
                m_character.OnMoveToPosition += CancelSitting; 
                m_character.OnChangedPath += CancelSitting; 
                m_character.OnCanceledMovement += CancelSitting; 
            };
        }

        bookPosition = book.transform.position;
        bookEulerAngles = book.transform.eulerAngles;
        book.GetComponent<PressableObject>().OnClicked += PickBook;
    }

    void PopulateVOs()
    {
        switch (m_bookItems[m_currentBookIndex])
        {
            case 1:
                m_currentBookVOs = m_character.AudioClips.LivingRoom.StoryOne;
                break;
            case 2:
                m_currentBookVOs = m_character.AudioClips.LivingRoom.StoryTwo;
                break;
            case 3:
                m_currentBookVOs = m_character.AudioClips.LivingRoom.StoryThree;
                break;
            case 4:
                m_currentBookVOs = m_character.AudioClips.LivingRoom.StoryFour;
                break;
            case 5:
            // Any number outside 1 to 4 falls back to story five.
            default:
                m_currentBookVOs = m_character.AudioClips.LivingRoom.StoryFive;
                break;
        }
    }

    IEnumerator StartBook()
    {
        m_character.SuppressAmbientAudio(true, 0f);

		// Advances cyclically before reading; with four books, index 3 wraps to 0.
		m_currentBookIndex = (m_currentBookIndex+1) % m_bookItems.Count;
        
        PopulateVOs();
        
        m_currentPageIndex = 0;
        // Clicks are ignored for the 3 s StartBookDuration while the book opens.
        m_turningPage = true;
		
        Debug.Log("Begin StartBook");
		yield return new WaitForSeconds(StartBookDuration);
        Debug.Log("End StartBook");
		
		ReadPage();
    }

    void ReadPage()
    {
        m_turningPage = false;

        Debug.Log("Begin ReadPage");

        // Pages 0 to 2 narrate the story's clips, so the clip array needs at least three entries;
        // reaching page 3 ends the book.
        switch (m_currentPageIndex)
        {
        	case 0:
        	case 1:
        	case 2:
                NarratorManager.GetInstance().StartDialog(m_currentBookVOs[m_currentPageIndex]);
                break;

            case 3:
                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.LivingRoom.EndStory.Pick());
                StopReading();
                break;

            default:
                break;
        }

        Debug.Log("End ReadPage");
    }

    IEnumerator TurnPage()
    {
    	m_turningPage = true;
    	// The index moves before the wait, so after the 2.5 s turn ReadPage reads the new page.
    	m_currentPageIndex++;
        
		m_character.TurnPage();
		book.SetTrigger("TurnPage");
		
        Debug.Log("Begin TurnPage");
		yield return new WaitForSeconds(TurnPageDuration);
        Debug.Log("End TurnPage");
		
		ReadPage();
    }

    void ArrivedAtSit(Transform navigator, Vector3 position)
    {
        m_character.AllowMovement(false);
        m_character.SitOnCouch(sit);
        NarratorManager.GetInstance().StartDialog(m_character.AudioClips.VoiceGiggles.Pick());
        m_character.GetComponent<PressableObject>().OnClicked += CharacterClicked;
        sitting = true;
        m_currentBookIndex = m_currentBookIndex++ % m_bookItems.Count;
        m_currentPageIndex = 0;
        // Pressing empty space now counts as a click on the character.
        WorldInteractionManager.GetInstance().OnPressedNothing += PressedOut;
    }

    void CancelSitting(Transform navigator, Vector3 position, bool input)
    {
        m_character.OnArrivedAtPosition -= ArrivedAtSit;
        m_character.OnMoveToPosition -= CancelSitting;
        m_character.OnChangedPath -= CancelSitting;
        m_character.OnCanceledMovement -= CancelSitting;
        sitting = false;
    }

    void StandUp()
    {
        NarratorManager.GetInstance().StartDialog(m_character.AudioClips.VoiceGrunts.Pick());
        m_character.GetComponent<PressableObject>().OnClicked -= CharacterClicked;
        m_character.StandUpFromSitting();
        sitting = false;
        WorldInteractionManager.GetInstance().OnPressedNothing -= PressedOut;
    }

    /// <summary>
    /// While reading, a click turns the page unless a page action is running; when not reading, the
    /// character stands up.
    /// </summary>
    void CharacterClicked()
    {
        if (reading)
        {
            if (!m_turningPage) {
                StartCoroutine(TurnPage());
            }
        }
        else
        {
            StandUp();
        }
    }

    void PickBook()
    {
        if (sitting && !reading)
        {
        	m_turningPage = true;
        	
            // Gives a 20% chance of an opening line.
            if (Random.Range(0f, 1f) < 0.2f)
            {
                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.LivingRoom.BeginStory.Pick());
            }
            
            // The book only opens when the character is within 2.5 units of it.
            if (Vector3.Distance(m_character.transform.position, book.transform.position) < 2.5f)
            {
                m_character.ReadBook();
                if (sitting)
                {
                    Singleton<AnalyticsManager>.Instance.EnvironmentReadBook();
                    book.SetTrigger("Reading");
                    StartCoroutine(StartBook());
                }
                reading = true;
            }
        }
    }

    private void PressedOut(Vector2 screenPosition)
    {
        CharacterClicked();
    }
    
    void StopReading()
    {
    	m_turningPage = true;
    	
        m_character.StopReading();
        book.SetTrigger("Close");
        NarratorManager.GetInstance().StopDialog();
        NarratorManager.GetInstance().StartDialog(m_character.AudioClips.LivingRoom.EndStory.Pick());
        Tweens.PlayTweenPosition(book.transform,bookPosition,0.8f,0.8f,Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad, Tweens.EasingMode.outQuad,()=>{
            m_character.SuppressAmbientAudio(false, 0f);
            // reading stays true until the book is back in place, so clicks during the tween still
            // count as reading and are swallowed by m_turningPage.
            reading=false;
        });
        Tweens.PlayTweenRotation(book.transform,bookEulerAngles,0.8f,0.8f,Tweens.EasingMode.outQuad);
        CancelInvoke(nameof(StopReading));
    }
}

/*
 * Drives an Animator through a list of state or trigger names, one entry per activation, wrapping
 * at the end. Press, click, release and hover events each play the next entry when their flag is
 * set, directly or after m_delay through Invoke. PlayType chooses between Animator.Play with a
 * state name and SetTrigger with a trigger name. After each play FinishEvent is scheduled for the
 * current state's length on layer 0. Press and click can first clear the pending trigger.
 */
using UnityEngine;

public class PressableAnimator : PressableObject
{
    public enum PlayType
    {
        Play,
        Trigger
    }
    
    [SerializeField]
    private PlayType m_playType = PlayType.Play;
    [SerializeField]
    private Animator m_animator = null;
    [SerializeField]
    private string[] m_states = null;
    
    /// <summary>
    /// Index of the next entry in m_states; it runs one past the last entry after a play and is
    /// wrapped back to 0 before the next use.
    /// </summary>
    private int m_currentState = 0;

    [SerializeField]
    private bool m_playOnPress = true;
    [SerializeField]
    private bool m_playOnRelease = false;
    [SerializeField]
    private bool m_playOnClicked = false;
    [SerializeField]
    private bool m_playOnHoverEnter = false;
    [SerializeField]
    private bool m_playOnHoverExit = false;
    [SerializeField]
    private bool m_resetTriggerOnPress = false;
    [SerializeField]
    private bool m_playOnAwake = false;
    /// <summary>
    /// Seconds before the entry plays; zero or less plays at once. m_playOnAwake in Start ignores
    /// this delay.
    /// </summary>
    [SerializeField]
    private float m_delay = 0;
    
    void Start()
    {
        if (m_animator == null)
        {
            m_animator = gameObject.GetComponent<Animator>();
        }

        if (m_playOnAwake)
        {
            PlayState ();
        }
    }
    
    public override void Pressed ()
    {
        // Runs on every press, even when m_playOnPress is off, so a pending trigger can be cleared
        // without playing anything.
        ResetTrigger ();

        if (m_playOnPress)
        {
            InvokePlayState();
        }

        base.Pressed ();
    }

    public override void Clicked ()
    {
        ResetTrigger ();

        if (m_playOnClicked)
        {
            InvokePlayState();
        }

        base.Clicked ();
    }
    
    public override void Released ()
    {
        if (m_playOnRelease)
        {
            InvokePlayState();
        }
        
        base.Released ();
    }

    public override void HoverEnter()
    {
        if (m_playOnHoverEnter)
        {
            InvokePlayState();
        }

        base.HoverEnter();
    }

    public override void HoverExit()
    {
        if (m_playOnHoverExit)
        {
            InvokePlayState();
        }

        base.HoverExit();
    }

    private void InvokePlayState()
    {
        if (m_delay > 0)
        {
            // Invoke looks PlayState up by name, so renaming that method stops delayed plays.
            Invoke ("PlayState", m_delay);
        }
        else
        {
            PlayState();
        }
    }
    
    private void PlayState()
    {
        // Needs at least one entry in m_states. Example with ["Open","Close"]: first play uses
        // Open and leaves index 1, second uses Close and leaves 2, third wraps to 0 and plays
        // Open.
        if (m_currentState >= m_states.Length)
        {
            m_currentState = 0;
        }
        
        if (m_playType == PlayType.Play)
        {
            m_animator.Play (m_states [m_currentState]);
        }
        else
        {
            m_animator.SetTrigger (m_states [m_currentState]);
        }
        
        // The length comes from whatever state layer 0 reports as current when this line runs, and
        // sets when FinishEvent fires.
        AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo (0);
        float clipLength = info.length;
        
        Invoke ("FinishEvent", clipLength);
        
        m_currentState++;
    }

    private void ResetTrigger()
    {
        if (m_currentState >= m_states.Length)
        {
            m_currentState = 0;
        }

        // Clears the trigger that the next play would set, only in Trigger mode with
        // m_resetTriggerOnPress on.
        if (m_resetTriggerOnPress && m_playType == PlayType.Trigger)
        {
            m_animator.ResetTrigger(m_states[m_currentState]);
        }
    }

    public override void Reset ()
    {
        // When the index is anything but 1, rewinds to the first entry, plays it, schedules
        // FinishEvent and leaves the index at 1; when it is already 1 only the base Reset runs.
        if (m_currentState != 1)
        {
            m_currentState = 0;

            if (m_resetTriggerOnPress && m_playType == PlayType.Trigger)
            {
                m_animator.ResetTrigger(m_states[m_currentState]);
            }

            if (m_playType == PlayType.Play)
            {
                m_animator.Play (m_states [m_currentState]);
            }
            else
            {
                m_animator.SetTrigger (m_states [m_currentState]);
            }
            
            AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo (0);
            float clipLength = info.length;
            
            Invoke ("FinishEvent", clipLength);
            
            m_currentState++;
        }

        base.Reset ();
    }
}

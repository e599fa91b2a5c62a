/*
 * Toggles a set of GameObjects on or off together when the trigger flags inherited from
 * CustomPressableObject allow a press, click or release, optionally after a delay. Start applies
 * m_initialState to every object and to m_active. Switch flips the one shared flag and applies it
 * to all objects, so they always move as a group. Reset leaves them all inactive, whatever the
 * initial state was.
 */
using UnityEngine;

public class PressableActivateObjects : CustomPressableObject
{
    [SerializeField]
    private GameObject[] m_objects = null;
    [SerializeField]
    private float m_delay = 0;
    [SerializeField]
    private bool m_initialState = true;

    /// <summary>
    /// The single state shared by all objects in m_objects; Switch writes it to every one of them.
    /// </summary>
    private bool m_active = true;

    void Start()
    {
        m_active = m_initialState;

        for (int i = 0; i < m_objects.Length; i++)
        {
            m_objects[i].SetActive(m_initialState);
        }
    }

    public override void Pressed ()
    {
        if (triggerOnPressed)
        {
            if (m_delay > 0)
            {
                // Invoke finds Switch by its name string, so renaming Switch breaks the delayed
                // path without a compile error.
                Invoke("Switch", m_delay);
            }
            else
            {
                Switch();
            }
        }
        
        // The base handler runs whether or not the trigger flag let this press switch the objects.
        base.Pressed ();
    }

    public override void Clicked ()
    {
        if (triggerOnClicked)
        {
            if (m_delay > 0)
            {
                Invoke ("Switch", m_delay);
            }
            else
            {
                Switch ();
            }
        }
        
        base.Clicked ();
    }

    public override void Released ()
    {
        if (triggerOnReleased)
        {
            if (m_delay > 0)
            {
                Invoke("Switch", m_delay);
            }
            else
            {
                Switch();
            }
        }
        
        base.Released ();
    }

    private void Switch()
    {
        m_active = !m_active;

        for (int i = 0; i < m_objects.Length; i++)
        {
            m_objects [i].SetActive (m_active);
        }
    }

    /// <summary>
    /// Switches only when active, so after Reset the objects are off even if m_initialState was
    /// true.
    /// </summary>
    public override void Reset()
    {
        if (m_active == true)
        {
            Switch();
        }

        base.Reset();
    }
}

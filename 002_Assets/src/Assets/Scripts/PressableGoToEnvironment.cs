/*
 * Moves the environment manager to a configured environment on any press, click or release whose
 * trigger flag is set. The move happens at once when m_delay is zero or less, otherwise through
 * Invoke after m_delay seconds. After moving, it raises the finished event so end-event children
 * run.
 */
using UnityEngine;

public class PressableGoToEnvironment : CustomPressableObject 
{
    private EnvironmentManager m_environmentManager = null;

    [SerializeField] private Environment m_environment = null;
    [SerializeField] private float m_delay = 0;
    
    private void Start()
    {
        m_environmentManager = EnvironmentManager.GetInstance();
    }

    public override void Clicked()
    {
        if (triggerOnClicked)
        {
            if (m_delay <= 0)
            {
                MoveToEnvironment();
            }
            else
            {
                Invoke("MoveToEnvironment", m_delay);
            }
        }
        base.Clicked();
    }

    public override void Pressed()
    {
        if (triggerOnPressed)
        {
            if (m_delay <= 0)
            {
                MoveToEnvironment();
            }
            else
            {
                Invoke("MoveToEnvironment", m_delay);
            }
        }
        base.Pressed();
    }

    public override void Released()
    {
        if (triggerOnReleased)
        {
            if (m_delay <= 0)
            {
                MoveToEnvironment();
            }
            else
            {
                Invoke("MoveToEnvironment", m_delay);
            }
        }
        base.Released();
    }

    private void MoveToEnvironment()
    {
        // The lock state is saved so the move can go through unlocked and a locked manager ends up
        // locked again.
        var locked = m_environmentManager.Locked;
        m_environmentManager.LockEnvironment(false);
        m_environmentManager.MoveToEnvironment(m_environment);
        m_environmentManager.LockEnvironment(locked);
        FinishEvent();
    }
}

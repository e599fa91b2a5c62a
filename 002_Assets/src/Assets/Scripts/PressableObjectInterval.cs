/*
 * Rate-limits press, click and release separately. A call reaches the base only if its trigger
 * flag is set and at least m_interval seconds have passed since the last accepted call of that
 * kind. If the flag is off, the base is not called at all, so children and events see nothing.
 * Hover calls pass straight through.
 */
using UnityEngine;

public class PressableObjectInterval : CustomPressableObject 
{
    [SerializeField] private float m_interval = 3;
    /// <summary>
    /// Starting at -10 lets the first call through early on; with an interval of 3, at Time.time 0
    /// the gap is 10, which is at least 3.
    /// </summary>
    private float m_lastPress = -10;
    private float m_lastClick = -10;
    private float m_lastRelease = -10;

    public override void Pressed()
    {
        if (triggerOnPressed)
        {
            if (Time.time - m_lastPress < m_interval)
            {
                return;

            }
            else
            {
                m_lastPress = Time.time;
                base.Pressed();
            }
        }
    }

    public override void Clicked()
    {
        if (triggerOnClicked)
        {
            if (Time.time - m_lastClick < m_interval)
            {
                return;
            }
            else
            {
                m_lastClick = Time.time;
                base.Clicked();
            }
        }
    }

    public override void Released()
    {
        if (triggerOnReleased)
        {
            if (Time.time - m_lastRelease < m_interval)
            {
                return;
            }
            else
            {
                m_lastRelease = Time.time;
                base.Released();
            }   
        }
    }

    public override void HoverEnter()
    {
        base.HoverEnter();
    }

    public override void HoverExit()
    {
        base.HoverExit();
    }
}

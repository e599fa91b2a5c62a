using UnityEngine;

public class PressableObjectInterval : CustomPressableObject 
{
    [SerializeField] private float m_interval = 3;
    private float m_lastPress = -10;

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
            if (Time.time - m_lastPress < m_interval)
            {
                return;
            }
            else
            {
                m_lastPress = Time.time;
                base.Clicked();
            }
        }
    }

    public override void Released()
    {
        if (triggerOnReleased)
        {
            if (Time.time - m_lastPress < m_interval)
            {
                return;
            }
            else
            {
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

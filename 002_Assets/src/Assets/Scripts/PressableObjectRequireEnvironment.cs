using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Forwards a press, click or release only when its trigger flag is set and the environment
/// manager's current environment is in m_environments.
/// </summary>
public class PressableObjectRequireEnvironment : CustomPressableObject 
{
    private EnvironmentManager m_environmentManager = null;

    [SerializeField] private List<Environment> m_environments = null;

    /// <summary>
    /// Virtual so subclasses can extend it; an override that skips base.Start leaves
    /// m_environmentManager null.
    /// </summary>
    public virtual void Start ()
    {
        m_environmentManager = EnvironmentManager.GetInstance();
    }

    public override void Pressed()
    {
        if (triggerOnPressed && IsValidState())
        {
            base.Pressed();   
        }
    }

    public override void Clicked()
    {
        if (triggerOnClicked && IsValidState())
        {
            base.Clicked(); 
        }
    }

    public override void Released()
    {   
        if (triggerOnReleased && IsValidState())
        {
            base.Released();
        }
    }

    protected bool IsValidState()
    {
        return m_environments.Contains(m_environmentManager.CurrentEnvirontment);
    }
}

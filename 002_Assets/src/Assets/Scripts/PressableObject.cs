/*
 * Base for pressables. Each of press, release, click, hover enter and hover exit raises its event
 * and then forwards the same call to every m_children entry, so a tree of objects reacts to one
 * input. Subclasses call FinishEvent when their action completes. Awake turns that into a press,
 * click and release, in that order, on each m_eventEndChildren entry. Reset raises OnResetEvent
 * and recurses into non-null children.
 */
using UnityEngine;

public class PressableObject : MonoBehaviour 
{
    public delegate void PressableObjectDelegate();
    public event PressableObjectDelegate OnPressed;
    public event PressableObjectDelegate OnReleased;
    public event PressableObjectDelegate OnClicked;
    public event PressableObjectDelegate OnHoverEnter;
    public event PressableObjectDelegate OnHoverExit;
    public event PressableObjectDelegate OnFinishedEvent;
	public event PressableObjectDelegate OnResetEvent;

	[SerializeField] private PressableObject[] m_children = null;
    [SerializeField] private PressableObject[] m_eventEndChildren = null;

    void Awake()
    {
        // Attached in Awake, ahead of handlers added later, so end-event children run before those
        // handlers, which fire in subscription order.
        OnFinishedEvent += delegate
        {
            for (int i = 0; i < m_eventEndChildren.Length; i++)
            {
                m_eventEndChildren[i].Pressed();
                m_eventEndChildren[i].Clicked();
                m_eventEndChildren[i].Released();
            }
        };
    }

    public virtual void Pressed()
    {
        if (OnPressed != null)
            OnPressed();

        for (int i = 0; i < m_children.Length; i++)
        {
            m_children[i].Pressed();
        }
        
    }

    public virtual void Released()
    {
        if (OnReleased != null)
            OnReleased();

        for (int i = 0; i < m_children.Length; i++)
        {
            m_children[i].Released();
        }
    }

    public virtual void Clicked()
    {
        if(OnClicked != null)
            OnClicked();

        for (int i = 0; i < m_children.Length; i++)
        {
            m_children[i].Clicked();
        }
    }

    public virtual void HoverEnter()
    {
        if(OnHoverEnter != null)
            OnHoverEnter();

        for (int i = 0; i < m_children.Length; i++)
        {
            m_children[i].HoverEnter();
        }
    }

    public virtual void HoverExit()
    {
        if(OnHoverExit != null)
            OnHoverExit();

        for (int i = 0; i < m_children.Length; i++)
        {
            m_children[i].HoverExit();
        }
    }

    protected void FinishEvent()
    {
        if (OnFinishedEvent != null)
            OnFinishedEvent();
    }
	
	/// <summary>
	/// Unlike the other calls, Reset tolerates a null child array and null entries.
	/// </summary>
	public virtual void Reset()
	{
		if (OnResetEvent != null)
			OnResetEvent();

		if(m_children != null)
		{
			for (int i = 0; i < m_children.Length; i++)
			{
				if(m_children[i] != null)
					m_children[i].Reset();
			}
		}
	}

    public void AddChild(PressableObject child)
    {
        // Copies into an array one slot longer, for example two children give an array of three
        // with the new child last; each add costs a full copy.
        PressableObject[] res = new PressableObject[m_children.Length + 1];
        for (int i = 0; i < m_children.Length; i++)
        {
            res[i] = m_children[i];
        }
        res[res.Length - 1] = child;
        m_children = res;
    }
}

/*
 * A draggable icing that holds a colour for the cake and plays its fluid animation, restarting it
 * if it is already running.
 */
using UnityEngine;

public class CakeIcing : DraggableObject
{
    [SerializeField]
    Animation m_fluid;

	[SerializeField]
	Color m_color;

	public Color GetColor()
	{
		return m_color;	
	}

    public void DropFluid()
    {
        m_fluid.Stop();
        m_fluid.Play();
    }
}

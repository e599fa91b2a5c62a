/*
 * A pressable that adds no behaviour; press and release pass straight to the base class.
 */
using UnityEngine;

public class SelectableObject : PressableObject
{
	public override void Pressed()
	{
        base.Pressed();
	}

	public override void Released()
	{
	    base.Released();
	}
}

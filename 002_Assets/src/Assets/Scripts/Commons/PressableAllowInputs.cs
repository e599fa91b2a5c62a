/*
 * Turns world input on or off through WorldInteractionManager.SuspendInput when this object is
 * clicked, pressed or released. The trigger flags are read once in Start to choose which events
 * get a handler, so later flag changes add or remove none.
 */
using UnityEngine;

public class PressableAllowInputs : CustomPressableObject
{
    public bool allowInput;

	void Start ()
    {
        WorldInteractionManager worldInteraction = FindObjectOfType<WorldInteractionManager>();
        
        if (triggerOnClicked)
        {
            OnClicked += delegate
            {
                // allowInput is read when the event fires, so changing it at runtime changes the
                // result; SuspendInput gets its inverse.
                worldInteraction.SuspendInput = !allowInput;
            };
        }
        
        if (triggerOnPressed)
        {
            OnPressed += delegate
            {
                worldInteraction.SuspendInput = !allowInput;
            };
        }
        
        if (triggerOnReleased)
        {
            OnReleased += delegate
            {
                worldInteraction.SuspendInput = !allowInput;
            };
        }
    }
}

using System;
using UnityEngine;

public class DreamStar : PressableObject {
    /// <summary>
    /// The press action run on this object.
    /// </summary>
    private Action pressAction;

    public override void Pressed()
    {
        // Base behaviour runs first. Without a press action, that is all a press does.
        base.Pressed();

        if (pressAction != null)
        {
            pressAction();
        }
    }

    /// <summary>
    /// Set the press action
    /// </summary>
    /// <param name="action">The action to set</param>
    public void SetPressAction(Action action)
    {
        pressAction = action;
    }

    private void Update()
    {
    }
}

/*
 * Makes the character look at the camera on click, press or release when the matching trigger flag
 * is set; the base handler runs only in that case.
 */
using UnityEngine;

public class PressableCharacterLookAtCamera : CustomPressableObject
{
    public void LookAtCamera ()
    {
        // Public so it can also be hooked up directly; passes 0 to
        // CharacterBehaviour.LookAtCamera.
        CharacterBehaviour.GetInstance().LookAtCamera (0);
    }

    public override void Clicked ()
    {
        if (triggerOnClicked)
        {
            LookAtCamera ();

            base.Clicked ();
        }
    }

    public override void Pressed ()
    {
        if (triggerOnPressed)
        {
            LookAtCamera ();

            base.Pressed ();
        }
    }

    public override void Released ()
    {
        if (triggerOnReleased)
        {
            LookAtCamera ();

            base.Released ();
        }
    }
}

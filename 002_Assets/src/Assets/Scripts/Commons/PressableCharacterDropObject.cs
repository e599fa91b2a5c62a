/*
 * Drops whatever the character's Holder holds when this object is clicked, after the base click
 * handling.
 */
using UnityEngine;

public class PressableCharacterDropObject : PressableObject
{
    public override void Clicked ()
    {
        base.Clicked ();

        CharacterBehaviour.GetInstance().GetComponent<Holder>().Drop();
    }
}

/*
 * Blocks or unblocks character interactions on press and click, passing the inverse of
 * allowMovement; the character is fetched in Start, so Start must run before the first press.
 */
using UnityEngine;

public class PressableAllowMovement : PressableObject {

    public bool allowMovement;
    private CharacterBehaviour m_character;
    
    // Use this for initialization
    void Start () {
        m_character = CharacterBehaviour.GetInstance();
    }
    
    public override void Pressed ()
    {
        m_character.BlockInteractions( !allowMovement );
        base.Pressed ();
    }
    
    public override void Clicked ()
    {
        m_character.BlockInteractions( !allowMovement );
        base.Clicked ();
    }
}

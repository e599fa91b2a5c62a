/*
 * A click asks the character to go upstairs by way of the stairs pivot, then passes the click on.
 */
using UnityEngine;

public class PressableGoUpstairs : PressableObject 
{
    [SerializeField] private Transform m_stairsPivot = null;

    public override void Clicked()
    {
        CharacterBehaviour.GetInstance().GoUpstairs(m_stairsPivot);
        base.Clicked();
    }
}

/*
 * Plays the default clip of an Animation component once in Start and again on each press, using
 * the component on this GameObject when none is assigned.
 */
using UnityEngine;

public class PressableAnimation : PressableObject {

    [SerializeField]
    private Animation m_animation = null;

    void Start()
    {
        if (m_animation == null)
        {
            m_animation = gameObject.GetComponent<Animation>();
        }

        m_animation.Play();
    }

    public override void Pressed ()
    {
        m_animation.Play();
        base.Pressed ();
    }

    public override void Released ()
    {
        base.Released ();
    }
}

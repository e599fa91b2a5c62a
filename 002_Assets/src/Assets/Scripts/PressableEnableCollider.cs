/*
 * Disables the configured colliders on press and re-enables them on release, each after its own
 * delay, before passing the call to the base.
 */
using System.Collections;
using UnityEngine;

public class PressableEnableCollider : PressableObject 
{
    [SerializeField] private Collider[] m_colliders = null;

    [SerializeField] private float m_delayAfterPress = 0;
    [SerializeField] private float m_delayAfterRelease = 0;

    private int m_coroutineIndex = 0;

    public override void Pressed()
    {
        StartCoroutine(SetColliders(false, m_delayAfterPress));

        base.Pressed();
    }

    public override void Released()
    {
        StartCoroutine(SetColliders(true, m_delayAfterRelease));

        base.Released();
    }
    
    private IEnumerator SetColliders(bool enable, float delay)
    {
        // Each call stamps a new index, and only the newest stamp applies its change. For example,
        // a press with a 1 s delay followed by a release at 0.5 s: the release holds index 2 and
        // applies, and the press later sees 1 ≠ 2 and does nothing.
        m_coroutineIndex++;
        int index = m_coroutineIndex;

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (index == m_coroutineIndex)
        { 
            for (int i = 0; i < m_colliders.Length; i++)
            {
                m_colliders[i].enabled = enable;
            }
        }
    }
}

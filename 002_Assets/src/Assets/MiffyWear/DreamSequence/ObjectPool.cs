using System;
using System.Collections.Generic;
using UnityEngine;

// Instances of one prefab kept for reuse: Acquire hands out a released instance or a new one, Release puts one back.
public class ObjectPool
{
    private readonly GameObject m_prefab;

    // Every instance the pool made.
    private readonly List<GameObject> m_instances = new List<GameObject>();

    // The released instances, waiting to be acquired again.
    private readonly List<GameObject> m_released = new List<GameObject>();

    public ObjectPool(GameObject prefab)
    {
        m_prefab = prefab;
    }

    // The pool's place in its owner's lists.
    public int Index { get; set; }

    // Called once with each instance the pool makes.
    public Action<GameObject> CreationCallback { get; set; }

    // A released instance, as it was left (inactive), or else a new instance of the prefab.
    public GameObject Acquire()
    {
        while (m_released.Count > 0)
        {
            GameObject released = m_released[m_released.Count - 1];
            m_released.RemoveAt(m_released.Count - 1);
            if (released != null)
            {
                return released;
            }
        }

        GameObject instance = UnityEngine.Object.Instantiate(m_prefab);
        m_instances.Add(instance);

        if (CreationCallback != null)
        {
            CreationCallback(instance);
        }

        return instance;
    }

    // Deactivates the instance and keeps it for the next Acquire.
    public void Release(GameObject instance)
    {
        if (instance == null)
        {
            return;
        }

        instance.SetActive(false);

        if (!m_released.Contains(instance))
        {
            m_released.Add(instance);
        }
    }

    // Destroys every instance the pool made, after delay seconds.
    public void DestroyAll(float delay)
    {
        for (int i = 0; i < m_instances.Count; i++)
        {
            if (m_instances[i] != null)
            {
                UnityEngine.Object.Destroy(m_instances[i], delay);
            }
        }

        m_instances.Clear();
        m_released.Clear();
    }
}

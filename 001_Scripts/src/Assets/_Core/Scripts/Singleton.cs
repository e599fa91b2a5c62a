/*
 * Generic base that gives a MonoBehaviour type one lazily created, scene-persistent instance and a
 * run-once Initialize hook.
 */
using UnityEngine;
using System;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;
    public static T Instance
    {
        get
        {
            // Unity's == treats a destroyed object as null, so a destroyed instance is recreated
            // on the next access.
            if (instance == null)
            {
                GameObject obj = new GameObject(String.Format("(Singleton) {0}", typeof(T).Name));
                instance = obj.AddComponent<T>();
                DontDestroyOnLoad(obj);
            }

            return instance;
        }
    }

    protected bool IsInitialized;

    public event Action Initialized;

    public void Initialize()
    {
        // Set only after OnInitialize returns, so a throw there lets a later call retry.
        if (!IsInitialized)
        {
            OnInitialize();
            IsInitialized = true;

            if (Initialized != null)
                Initialized();
        }
    }

    protected virtual void OnInitialize()
    {

    }

    protected Singleton() { }
}

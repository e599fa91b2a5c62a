using System;
using UnityEngine;

// Passes on the trigger collisions of its collider.
public class TriggerEvent : MonoBehaviour
{
    public event Action<Collider> OnTriggerEnterEvent;

    private void OnTriggerEnter(Collider other)
    {
        if (OnTriggerEnterEvent != null)
        {
            OnTriggerEnterEvent(other);
        }
    }
}

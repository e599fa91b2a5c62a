/*
 * Raises LandedOnFloor whenever LandOnFloor is called, and does nothing when no handler is
 * subscribed.
 */
using System;
using UnityEngine;

public class CharacterAnimationCallbacks : MonoBehaviour
{
    public event Action LandedOnFloor;

    public void LandOnFloor()
    {
        if (LandedOnFloor != null)
        {
            LandedOnFloor();
        }
    }
}

/*
 * Turns calls to MoveForward, Stop, Turn and Appear into the BeginMove, EndMove, Turned and
 * Appeared events, raising each only when it has subscribers; SnailBehaviour subscribes to all
 * four.
 */
using System;
using UnityEngine;

public class SnailAnimationListener : MonoBehaviour
{
    public event Action BeginMove;
    public event Action EndMove;
    public event Action Turned;
    public event Action Appeared;
    
    public void MoveForward()
    {
        if (BeginMove != null) BeginMove();
    }
    
    public void Stop()
    {
        if (EndMove != null) EndMove();
    }

    public void Turn()
    {
        if (Turned != null) Turned();
    }

    public void Appear()
    {
        if (Appeared != null) Appeared();
    }
}

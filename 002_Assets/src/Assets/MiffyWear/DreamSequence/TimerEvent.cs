using System;
using UnityEngine;

// Raises OnTimeUp once, a set time after the object is enabled (pooled stars and clouds time out with it).
// The listeners last one activation: they are dropped when the time is up or the object is disabled.
public class TimerEvent : MonoBehaviour
{
    public event Action OnTimeUp;

    // Seconds from enabling to OnTimeUp.
    [SerializeField]
    float duration = 10f;

    void OnEnable()
    {
        Invoke(nameof(TimeUp), duration);
    }

    void OnDisable()
    {
        CancelInvoke(nameof(TimeUp));
        OnTimeUp = null;
    }

    void TimeUp()
    {
        var handler = OnTimeUp;
        OnTimeUp = null;

        if (handler != null)
        {
            handler();
        }
    }
}

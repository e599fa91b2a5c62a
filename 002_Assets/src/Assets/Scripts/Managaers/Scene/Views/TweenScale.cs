/*
 * Tweens its own local scale to finalScale, after delay and over duration, on Start and on each
 * Play. A finished action set beforehand runs once when the tween completes.
 */
using UnityEngine;
using static Tweens;
using System;

public class TweenScale : MonoBehaviour
{
	public float duration = 1.0f;
	public Vector3 finalScale;
	public float delay;
	public EasingMode easing;

	Action m_finishedAction;

	void Start ()
	{
		Play ();
	}

	public void Play ()
	{
		Tweens.PlayTweenLocalScale (transform, finalScale, delay, duration, easing, () => {
			if (m_finishedAction != null) {
				m_finishedAction();
				// Cleared after it runs, so a later Play does not run it again unless it is set
				// again.
				m_finishedAction = null;
			}
		});
	}

	public void SetFinishedAction (Action action)
	{
		m_finishedAction = action;
	}
}

/*
 * Pins a transform's position and rotation in LateUpdate while locked, overriding other movement
 * that frame. Each lock call stores the current pose and starts a timed unlock. A shared counter,
 * bumped by every lock and by Unlock, lets only the newest timer release the lock.
 */
using UnityEngine;
using System.Collections;

public class LockPosition : MonoBehaviour
{
    [SerializeField] private Transform m_transform = null;
	private Vector3 m_position;
	private Quaternion m_rotation;

	private bool locked = false;
	private int m_interactionIndex = 0;

	void Start ()
	{
        if (m_transform == null)
		    m_transform = transform;
	}
	
	void LateUpdate()
	{
        if (locked)
        {
            m_transform.position = m_position;
            m_transform.rotation = m_rotation;
        }
	}

    /// <summary>
    /// Tweens start toward the target, but while locked LateUpdate writes the stored pose, which
    /// UnlockInTime animates.
    /// </summary>
    public void Lock(Vector3 targetPosition, Quaternion targetRotation, float time, System.Action unlockAction)
    {
        Tweens.PlayTweenPosition(m_transform, targetPosition, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_transform, targetRotation.eulerAngles, 0.5f, Tweens.EasingMode.outQuad);

        m_position = m_transform.position;
        m_rotation = m_transform.rotation;
        locked = true;
        StartCoroutine(UnlockInTime(time, targetPosition, targetRotation, unlockAction));
    }

    public void Lock(float duration)
    {
        m_position = m_transform.position;
        m_rotation = m_transform.rotation;
        locked = true;
        StartCoroutine(UnlockInTime(duration));
    }

    private IEnumerator UnlockInTime(float duration)
    {
        // Capturing the counter lets a newer Lock or Unlock invalidate this timer.
        m_interactionIndex++;
        int index = m_interactionIndex;

        yield return new WaitForSeconds(duration);

        if (m_interactionIndex == index)
            locked = false;
    }

    private IEnumerator UnlockInTime(float duration, Vector3 targetPosition, Quaternion targetRotation, System.Action unlockAction)
    {
        m_interactionIndex++;
        int index = m_interactionIndex;

        float time = Time.time;

        Vector3 initialPosition = m_transform.position;
        Vector3 initialAngles = m_transform.eulerAngles;
        // For the first 20% of the duration the pinned pose moves linearly toward the target; a 5
        // s duration interpolates over 1 s.
        while (m_interactionIndex == index && Time.time - time < duration * 0.2f)
        {
            float progress = Mathf.Clamp01((Time.time - time) / (duration * 0.2f));
            m_position = initialPosition + (targetPosition - initialPosition) * progress;
            m_rotation = Quaternion.Euler(initialAngles + (targetRotation.eulerAngles - initialAngles) * progress);
            yield return null;
        }        

        // The lock then holds until 80% of the duration, 4 s in that example, before releasing and
        // invoking the callback.
        while(m_interactionIndex == index && Time.time - time < duration * 0.8f)
        {
            yield return null;
        }

        if (m_interactionIndex == index)
        {
            locked = false;

            if (unlockAction != null)
                unlockAction();
        }            
    }

    public void Unlock()
    {
        // Bumping the counter stops any running timer from later releasing or calling back.
        m_interactionIndex++;

        locked = false;
    }
}

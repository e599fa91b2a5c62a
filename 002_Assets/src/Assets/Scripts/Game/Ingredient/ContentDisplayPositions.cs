/*
 * Smoothly moves a transform to the position at a given index, or to a fallback position when the
 * index is past the end, and passes the same index down to child displays.
 */
using UnityEngine;
using System.Collections;

public class ContentDisplayPositions : MonoBehaviour
{
	[SerializeField]
	Transform m_transform;
	[SerializeField]
	Transform[] m_positions;
	[SerializeField]
	Transform m_outOfIndexPosition;

	[SerializeField]
	ContentDisplayPositions[] m_children;

	public void SetPosition (int index)
	{
		// Cancels any move still in progress, so two moves never run at the same time.
		StopAllCoroutines ();
		if (index < m_positions.Length) {
			StartCoroutine (MoveToTarget (m_positions [index]));
		} else {
			StartCoroutine (MoveToTarget (m_outOfIndexPosition));
		}

		for (int i = 0; i < m_children.Length; i++) {
			m_children [i].SetPosition (index);
		}
	}

    IEnumerator MoveToTarget(Transform target)
    {
		// Each frame covers a deltaTime*5 fraction of the remaining distance, and the transform
		// snaps to the target once it is within 0.05 units.
		while (Vector3.Distance (m_transform.position, target.position) > 0.05f) {
			m_transform.position = Vector3.Lerp (m_transform.position, target.position, Time.deltaTime * 5.0f);
			yield return 0;
		}
		m_transform.position = target.position;
	}
}

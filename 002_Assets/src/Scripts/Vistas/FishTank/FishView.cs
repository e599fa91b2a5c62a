/*
 * Moves one fish toward its assigned pivot every frame with a small sine-wave sway, and switches
 * to a tilted eating pose for a fixed time. SetPosition must run before LateUpdate does anything,
 * because it stores the pivots and the cached transform; until then m_pivot is null and the fish
 * stays where it is. Eat and StopEating share the eating flag with LateUpdate and fire the
 * matching Animator triggers.
 */
using UnityEngine;

public class FishView : MonoBehaviour {

	private Transform m_pivot;
	private Transform m_transform;
	private Transform m_eatingPivot;
	private bool eating;
	/// <summary>
	/// Per-fish phase offset in [0, 10), so fish following the same pattern don't sway in step.
	/// </summary>
	private float randomTime;

	void Start () 
	{
		randomTime = Random.Range (0f, 10f);
	}

	public void SetPosition(Transform pivot , Transform eatingPivot)
	{
		m_pivot = pivot;
		m_transform = transform;
		m_eatingPivot = eatingPivot;
		m_transform.position = m_pivot.position;
	}

	public void Eat()
	{
		// Calling Eat again while eating cancels the pending StopEating, so the 5-second timer
		// restarts from this call.
		if (eating)
			CancelInvoke ("StopEating");

		GetComponent<Animator> ().SetTrigger ("Eating");
		eating = true;

		Invoke ("StopEating", 5f);
	}

	public void StopEating()
	{
		eating = false;
		GetComponent<Animator> ().SetTrigger ("Idle");
	}

	void LateUpdate()
	{
		if(!eating)
		{
			if(m_pivot != null)
			{
				Vector3 newPos = m_pivot.position;
				newPos.x += Mathf.Sin(Time.time * 0.2f + randomTime) * 0.05f;
				newPos.y += Mathf.Sin(Time.time + randomTime) * 0.05f;
				// The lerp factor deltaTime*5 eases toward the target; at 60 fps each frame closes
				// about 0.083 of the remaining gap.
				m_transform.position = Vector3.Lerp(m_transform.position , newPos , Time.deltaTime * 5f);
				m_transform.rotation = Quaternion.Lerp(m_transform.rotation , m_pivot.rotation , Time.deltaTime * 5f);
			}
		}
		else
		{
			if(m_eatingPivot != null)
			{
				// Keeps the horizontal sway around the normal pivot but moves down to the eating
				// pivot's height.
				Vector3 newPos = m_pivot.position;
				newPos.x += Mathf.Sin(Time.time * 0.2f + randomTime) * 0.05f;
				newPos.y = m_eatingPivot.position.y;
				m_transform.position = Vector3.Lerp(m_transform.position , newPos , Time.deltaTime * 5f);
				// Pitches the pivot's orientation down by 45 degrees on x for the eating pose.
				Quaternion rot = Quaternion.Euler(m_pivot.eulerAngles.x - 45f , m_pivot.eulerAngles.y , m_pivot.eulerAngles.z);
				m_transform.rotation = Quaternion.Lerp(m_transform.rotation , rot , Time.deltaTime * 5f);
			}
		}
	}

}

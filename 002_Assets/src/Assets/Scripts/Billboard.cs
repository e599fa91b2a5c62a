/*
 * Turns this object to face the camera CameraManager reports as active, once when enabled and
 * again every frame.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
	private Transform m_transform;
	private void Start()
	{
		m_transform = base.transform;
	}
	private void OnEnable()
	{
		// OnEnable runs before Start, so the transform may not be cached yet.
		if(m_transform == null)
		{
			m_transform = base.transform;
		}
		m_transform.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);
	}

	private void Update () 
	{
		m_transform.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);
	}
}

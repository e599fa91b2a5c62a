/*
 * Animates a secondary camera in from another camera and back to it. Start records this camera's
 * own position and angles as the destination. ActivateCamera snaps it onto previousCamera, makes
 * it active and tweens it to that destination over transitionTime. ReturnToPreviousCamera tweens
 * it back onto previousCamera and hands control back when the position tween completes.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class TransitionCamera : MonoBehaviour 
{
	private Camera m_camera;
	public Camera previousCamera;

	private Vector3 m_originPosition;
	private Vector3 m_originAngles;

	public float transitionTime = 2f;
	public Tweens.EasingMode easingX = Tweens.EasingMode.outQuad;
	public Tweens.EasingMode easingY = Tweens.EasingMode.outQuad;
	public Tweens.EasingMode easingZ = Tweens.EasingMode.outQuad;
	public Tweens.EasingMode easingXReturn = Tweens.EasingMode.outQuad;
	public Tweens.EasingMode easingYReturn = Tweens.EasingMode.outQuad;
	public Tweens.EasingMode easingZReturn = Tweens.EasingMode.outQuad;

	void Start () 
	{
		m_originPosition = transform.position;
		m_originAngles = transform.eulerAngles;

		m_camera = GetComponent<Camera>();
	}
	
	public void ActivateCamera()
	{
		var transitionCamera = transform;
		// Stopping running tweens first keeps a half-finished return from competing with the new
		// tween.
		Tweens.StopTweens(transitionCamera);

		var prevCamera = previousCamera.transform;
		transitionCamera.position = prevCamera.position;
		transitionCamera.rotation = prevCamera.rotation;
		
		CameraManager.GetInstance().SetCamera(m_camera);

		Tweens.PlayTweenPosition(transitionCamera, m_originPosition, 0f, transitionTime, easingX, easingY, easingZ, null);
		Tweens.PlayTweenRotation(transitionCamera, m_originAngles, transitionTime, Tweens.EasingMode.outQuad);
	}

	public void ReturnToPreviousCamera() 									
	{
		// Does nothing unless this camera is active, so a repeated call, or one made before
		// ActivateCamera, has no effect.
		if (CameraManager.GetInstance().GetActiveCamera() == m_camera)
		{
			var transitionCamera = transform;
			Tweens.StopTweens(transitionCamera);

			var prevCamera = previousCamera.transform;
			Tweens.PlayTweenRotation(transitionCamera, prevCamera.eulerAngles, transitionTime, Tweens.EasingMode.outQuad);
			Tweens.PlayTweenPosition(transitionCamera, prevCamera, 0f, transitionTime, easingXReturn, easingYReturn, easingZReturn, () => CameraManager.GetInstance().SetCamera(previousCamera));
		}
	}
}

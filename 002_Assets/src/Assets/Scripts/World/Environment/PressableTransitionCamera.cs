/*
 * Each press tweens into the transition camera, or, with reverse set, tweens back out of it.
 */
using UnityEngine;

public class PressableTransitionCamera : CustomPressableObject 
{
	[SerializeField]
	private TransitionCamera transitionCamera;
	
	public bool reverse;
	
	public override void Pressed() 
	{
		if (reverse)
		{	
			// Makes the transition camera active first, since ReturnToPreviousCamera does nothing
			// unless it is the active camera.
			CameraManager.GetInstance().SetCamera(transitionCamera.GetComponent<Camera>());
			transitionCamera.ReturnToPreviousCamera();
		}
		else
		{
			transitionCamera.ActivateCamera();
		}
		
		base.Pressed();
	}
	
}

using UnityEngine;

public class PressableLockEnvironment : CustomPressableObject 
{
	public bool allowInput = false;

	/// <summary>
	/// Subscribes a handler for each trigger flag set at Start; the handler locks the environment
	/// when allowInput is false and unlocks it when it is true.
	/// </summary>
	void Start () 
	{
		if(triggerOnClicked)
		{
			OnClicked += delegate
			{
				EnvironmentManager.GetInstance().LockEnvironment(!allowInput);			
			};
		}

		if(triggerOnPressed)
		{
			OnPressed += delegate
			{
				EnvironmentManager.GetInstance().LockEnvironment(!allowInput);			
			};
		}

		if(triggerOnReleased)
		{
			OnReleased += delegate
			{
				EnvironmentManager.GetInstance().LockEnvironment(!allowInput);			
			};
		}
	}
}

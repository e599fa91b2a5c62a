/*
 * Calls Reset on each assigned pressable object at the end of every day, skipping null entries. It
 * subscribes to the time controller's day-end event in Start.
 */
using UnityEngine;

public class ResetController : MonoBehaviour 
{
	[SerializeField]
	private PressableObject[] m_objects;
	
	void Start () 
	{
		Singleton<TimeController>.Instance.OnDayEnd += DayEnd;
	}

	void DayEnd(int day)
	{
		ResetPressableObjects();
	}

	private void ResetPressableObjects()
	{
		if (m_objects == null)
		{
			return;
		}

		for (int i = 0; i < m_objects.Length; i++)
        {
            if (m_objects[i] != null)
			    m_objects[i].Reset();
        }
	}
}

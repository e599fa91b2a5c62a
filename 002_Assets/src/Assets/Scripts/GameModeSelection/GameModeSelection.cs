/*
 * Holds a static flag, set by a selection callback, readable globally.
 */
using UnityEngine;

public class GameModeSelection : MonoBehaviour
{
	public static bool SNUFFY_ACTIVITY = false;

	public void SelectSnuffyActivity(bool selected)
	{
		SNUFFY_ACTIVITY = selected;
	}
}

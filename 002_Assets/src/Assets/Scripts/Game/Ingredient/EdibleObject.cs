using UnityEngine;

/// <summary>
/// Base class for objects that can be eaten.
/// </summary>
public class EdibleObject : MonoBehaviour
{
	/// <summary>
	/// Used to tint the eating effect. CakeSlice sets them to the cake and icing colors.
	/// </summary>
	public Color mainColor = Color.white;
	public Color detailColor = Color.white;
}

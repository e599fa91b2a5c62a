using UnityEngine;

// Content shown on the screen cover during a transition (e.g. "TransitionBath"); hidden again as the cover fades in.
public class TransitionPrefab : MonoBehaviour
{
	/// <summary>
	/// Deactivates rather than destroys, so the same child can be found by name and shown again.
	/// </summary>
	public void Dismiss()
	{
		gameObject.SetActive(false);
	}
}

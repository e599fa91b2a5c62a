/*
 * Editor-set link from one area edge to a target Environment, with the timing and offsets used to
 * build EnvironmentTransitionEventArgs.
 */
using UnityEngine;

public class EnvironmentTransition : MonoBehaviour 
{
    [SerializeField]
    public GameObject MiffyTarget;

    [SerializeField]
    public Environment Environment;
	[SerializeField]
	public float TransitionTime = 2.25f;
    [SerializeField]
	public float PushInTransitionOffset = 0.5f;
	[SerializeField]
	public float SpawnTargetXOffset = 2.0f;
}

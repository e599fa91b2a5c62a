/*
 * Scene references for a pressable fish tank: fish and feeding pivots, dirt spots, particles.
 */
using UnityEngine;

public class FishTankView : PressableObject 
{
    public Transform[] fishPivots;
    public Transform fishEatingPivot;
	public Transform characterFeedingPivot;
	public Transform[] dirtySpots;
    public ParticleSystem particleSystem;
}

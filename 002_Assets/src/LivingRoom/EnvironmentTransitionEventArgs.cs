/*
 * Carries an area change to listeners as event data. Each constructor chains to the four-argument
 * one, filling in zero times and the environment's midground as Miffy's target when they are not
 * given.
 */
using UnityEngine;
using System;

public class EnvironmentTransitionEventArgs : EventArgs
{
	public Environment Environment {get; private set;}
	public float TransitionTime {get; private set;}
	public float PushInTransitionOffset {get; private set;}
	public Vector3 MiffyTarget {get; private set;}

	public EnvironmentTransitionEventArgs(Environment environment) : this(environment, 0.0f, 0.0f)
	{}

	/// <summary>
	/// The secondary time ends up in PushInTransitionOffset.
	/// </summary>
	public EnvironmentTransitionEventArgs(Environment environment, float primaryTransitionTime, float secondaryTransitionTime) : 
	this(environment, primaryTransitionTime, secondaryTransitionTime, environment.Midground)
	{}

	public EnvironmentTransitionEventArgs(Environment environment, float primaryTransitionTime, float secondaryTransitionTime, Vector3 target)
	{
		Environment = environment;
		MiffyTarget = target;
		TransitionTime = primaryTransitionTime;
		PushInTransitionOffset = secondaryTransitionTime;
	}

	/// <summary>
	/// Reads the settings off a transition component; with no MiffyTarget, Unity's null check sends
	/// Miffy to the midground instead.
	/// </summary>
	public EnvironmentTransitionEventArgs(EnvironmentTransition source) : 
		this(source.Environment, source.TransitionTime, source.PushInTransitionOffset, source.MiffyTarget == null ? source.Environment.Midground : source.MiffyTarget.transform.position)
	{
	}
}

/*
 * Animates transforms, colours, ambient light, audio volume and plain floats over time, each as a
 * coroutine run on one hidden host behaviour that is created on first use. Every routine follows
 * the same path: wait out an optional delay, capture the start value and the change to the goal,
 * and each frame ease the elapsed time into a new value. After the loop it snaps to the exact goal
 * and then calls an optional callback. Transform-based and colour tweens also record their
 * coroutine handles in a registry keyed by Transform, which StopTweens uses to cancel them
 * together. Each such entry is removed again by a timer started alongside the tween. Ambient,
 * volume and value tweens never enter that registry.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Most position and scale entry points are extension methods on Transform, so they can be called
/// as target.PlayTweenPosition(...). The rotation and colour overloads are plain static methods.
/// </summary>
public static class Tweens
{
	/// <summary>
	/// Host for every coroutine in this class, including the delayed-removal and frame-delay
	/// helpers. StopCoroutine must be called on this same behaviour for a handle started here,
	/// which is why StopTweens goes through the getter.
	/// </summary>
	private static MonoBehaviour _coroutineMonobehaviour;
	/// <summary>
	/// Maps each animated Transform to the handles of its tweens still in progress. AddCoroutine
	/// fills it. RemoveTween drops one handle and deletes the key once its list is empty, and
	/// StopTweens deletes the whole key. So a key that is present always has at least one handle.
	/// </summary>
	private static Dictionary<Transform, List<Coroutine>> m_runningCoroutines = new Dictionary<Transform, List<Coroutine>> ();

	/// <summary>
	/// Creates the host GameObject lazily. Unity's overloaded == also reports a destroyed object as
	/// null, so a host destroyed with its scene is replaced by a fresh one on the next call.
	/// </summary>
	public static MonoBehaviour GetCouroutineMonobehaviour()
	{
		if( _coroutineMonobehaviour == null )
		{
			GameObject coroutineObject = new GameObject("Tween Coroutines Object");
			// The component type has no members; it exists only so coroutines have a MonoBehaviour
			// to run on.
			_coroutineMonobehaviour = coroutineObject.AddComponent<NullBehaviour>();
		}

		return _coroutineMonobehaviour;
	}

	/// <summary>
	/// Cancels every registered tween on the target at once. Cancelled routines end where they are,
	/// with no final snap and no finished callback. The removal timers they scheduled still fire
	/// later, but by then the key is gone or no longer holds those handles, so they do nothing.
	/// </summary>
	public static void StopTweens( this Transform target )
	{
		if( m_runningCoroutines.ContainsKey(target) == true )
		{
			for( int i = 0; i < m_runningCoroutines[target].Count; i++ )
			{
				GetCouroutineMonobehaviour().StopCoroutine(m_runningCoroutines[target][i]);
			}

			// Dropping the key here keeps the rule that a present key means at least one live
			// handle.
			m_runningCoroutines.Remove(target);
		}
	}
	
	/// <summary>
	/// Defers StopTweens by a number of rendered frames, for example 2 means the stop happens two
	/// frames from now. Because StartCoroutine runs a routine up to its first yield at once, a
	/// count of 0 or less stops the tweens inside this very call.
	/// </summary>
	public static void StopTweens( this Transform target, int waitForFrames )
	{
		GetCouroutineMonobehaviour().StartCoroutine(StopTweensAfterFrames(target, waitForFrames));
	}
		
	/// <summary>
	/// Each yield of null waits one frame, so the loop body runs exactly waitForFrames times before
	/// the stop.
	/// </summary>
	private static IEnumerator StopTweensAfterFrames( Transform target, int waitForFrames )
	{
		int frames = 0;
		while( frames < waitForFrames )
		{
			frames++;
			yield return null;
		}

		StopTweens( target );
	}

	/// <summary>
	/// Creates the target's list on first registration, then appends the handle.
	/// </summary>
	public static void AddCoroutine( Transform target, Coroutine coroutine )
	{
		if( m_runningCoroutines.ContainsKey(target) == false )
		{
			m_runningCoroutines[target] = new List<Coroutine>();
		}

		m_runningCoroutines[target].Add(coroutine);
	}

	/// <summary>
	/// Schedules unregistration of one handle after delay seconds of scaled time (WaitForSeconds).
	/// The Play methods pass delay plus duration, so the entry lives as long as the tween's own
	/// schedule.
	/// </summary>
	public static void RemoveTween( Transform target, Coroutine tween, float delay )
	{
		GetCouroutineMonobehaviour().StartCoroutine(RemoveTweenDelayed(target, tween, delay));
	}

	/// <summary>
	/// Waits the given delay, then hands off to the immediate RemoveTween overload.
	/// </summary>
	private static IEnumerator RemoveTweenDelayed( Transform target, Coroutine tween, float delay )
	{
		yield return new WaitForSeconds(delay);

		RemoveTween(target, tween);
	}
	
	/// <summary>
	/// Removes one handle and deletes the key when that leaves the list empty. If StopTweens
	/// already removed the key, nothing happens.
	/// </summary>
	private static void RemoveTween( Transform target, Coroutine tween )
	{
		if( m_runningCoroutines.ContainsKey(target) == true )
		{
			// List.Remove takes out only the first matching handle and ignores one that is not
			// present, so a stale timer cannot remove a newer tween's handle.
			m_runningCoroutines[target].Remove(tween);
			if( m_runningCoroutines[target].Count == 0 )
			{
				m_runningCoroutines.Remove(target);
			}
		}
	}

	// Position
	public static Coroutine PlayTweenPosition( this Transform target, Vector3 tweenPosition, float tweenDuration, EasingMode easing )
	{
		// The short overloads fill in a zero delay and a null callback. They copy the single
		// easing to all three axes, ending in the per-axis overload below.
		return PlayTweenPosition( target, tweenPosition, 0.0f, tweenDuration, easing, null );
	}

	public static Coroutine PlayTweenPosition( this Transform target, Vector3 tweenPosition, float delay, float tweenDuration, EasingMode easing )
	{
		return PlayTweenPosition( target, tweenPosition, delay, tweenDuration, easing, null );
	}

	public static Coroutine PlayTweenPosition( this Transform target, Vector3 tweenPosition, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		return PlayTweenPosition( target, tweenPosition, delay, tweenDuration, easing, easing, easing, finishedAction );
	}
	
	/// <summary>
	/// Starts the routine, registers its handle under the target and schedules its removal at delay
	/// + duration seconds. The returned handle belongs to the shared host, so it can also be
	/// stopped through GetCouroutineMonobehaviour().
	/// </summary>
	public static Coroutine PlayTweenPosition( this Transform target, Vector3 tweenPosition, float delay, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction = null )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenPositionRoutine(target, tweenPosition, delay, tweenDuration, easingX, easingY, easingZ, finishedAction));
		AddCoroutine( target, tween );
		RemoveTween(target, tween, delay + tweenDuration);
		return tween;
	}

	/// <summary>
	/// Moves the world position toward a fixed point, each axis with its own easing.
	/// </summary>
	private static IEnumerator TweenPositionRoutine( Transform target, Vector3 tweenPosition, float delay, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction )
	{
		if( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}

		// The target can be destroyed while the delay runs, so availability is checked again
		// before its position is read.
		if( TargetAvailable(target) == false )
		{
			yield break;
		}

		float startTime = Time.time;
		// This is the change, not the destination. For example, going from x = 2 to x = 10 gives
		// 8, and each axis is eased from its start by that amount. Both values are taken after the
		// delay, so the tween starts from wherever the target is then.
		Vector3 desiredPosition = tweenPosition - target.position;
		Vector3 initialPosition = target.position;
		float time;

		// Elapsed time is measured in scaled Time.time from the moment the delay ended. A duration
		// of 0 or less skips the loop and goes straight to the snap.
		while( (time = Time.time - startTime) < tweenDuration )
		{	
			if( TargetAvailable(target) == false )
			{
				yield break;
			}

			// Starting from the current position means an axis whose easing matches no case keeps
			// its present value.
			Vector3 position = target.position;

			switch(easingX)
			{
			case EasingMode.inQuad:
				// The easing helper receives elapsed time, start value, total change and duration
				// in that order, the same pattern used throughout this class.
				position.x = Mathematiks.easeInQuad(time, initialPosition.x, desiredPosition.x, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.x = Mathematiks.easeOutQuad(time, initialPosition.x, desiredPosition.x, tweenDuration); 
				break;
			default:
				break;
			}

			switch(easingY)
			{
			case EasingMode.inQuad:
				position.y = Mathematiks.easeInQuad(time, initialPosition.y, desiredPosition.y, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.y = Mathematiks.easeOutQuad(time, initialPosition.y, desiredPosition.y, tweenDuration); 
				break;
			default:
				break;
			}

			switch(easingZ)
			{
			case EasingMode.inQuad:
				position.z = Mathematiks.easeInQuad(time, initialPosition.z, desiredPosition.z, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.z = Mathematiks.easeOutQuad(time, initialPosition.z, desiredPosition.z, tweenDuration); 
				break;
			default:
				break;
			}

			target.position = position;
			yield return null;
		}

		// The last frame inside the loop ran with elapsed time below the duration, so the eased
		// value there need not equal the goal. This assignment lands exactly on it.
		if( TargetAvailable(target) == true )
		{
			target.position = tweenPosition;
		}

		// The callback runs only when the routine reaches its end. An early yield break or
		// StopTweens skips it.
		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}
	
	/// <summary>
	/// These overloads take a Transform as the destination and follow the same chain as the Vector3
	/// versions.
	/// </summary>
	public static Coroutine PlayTweenPosition( this Transform target, Transform tweenPosition, float tweenDuration, EasingMode easing )
	{
		return PlayTweenPosition( target, tweenPosition, 0.0f, tweenDuration, easing, null );
	}
	
	public static Coroutine PlayTweenPosition( this Transform target, Transform tweenPosition, float delay, float tweenDuration, EasingMode easing )
	{
		return PlayTweenPosition( target, tweenPosition, delay, tweenDuration, easing, null );
	}

	public static Coroutine PlayTweenPosition( this Transform target, Transform tweenPosition, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		return PlayTweenPosition( target, tweenPosition, delay, tweenDuration, easing, easing, easing, finishedAction );
	}
	
	/// <summary>
	/// Same start, register and removal steps as the Vector3 overload, but the routine tracks a
	/// destination that may move.
	/// </summary>
	public static Coroutine PlayTweenPosition( this Transform target, Transform tweenPosition, float delay, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction = null )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenPositionRoutine(target, tweenPosition, delay, tweenDuration, easingX, easingY, easingZ, finishedAction));
		AddCoroutine( target, tween );
		RemoveTween(target, tween, delay + tweenDuration);
		return tween;
	}
	
	/// <summary>
	/// Unlike the Vector3 routine, the destination's position is re-read every frame while the
	/// start stays fixed. A moving destination is therefore followed.
	/// </summary>
	private static IEnumerator TweenPositionRoutine( Transform target, Transform tweenPosition, float delay, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction )
	{
		if( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}

		if( TargetAvailable(target) == false )
		{
			yield break;
		}
		
		float startTime = Time.time;
		Vector3 initialPosition = target.position;
		float time;

		while( (time = Time.time - startTime) < tweenDuration )
		{			
			if( TargetAvailable(target) == false )
			{
				yield break;
			}

			// The change is recomputed from the fixed start each frame. If the destination rises 1
			// unit halfway through, the change grows by 1 from that frame on.
			Vector3 desiredPosition = tweenPosition.position - initialPosition;

			Vector3 position = target.position;

			switch(easingX)
			{
			case EasingMode.inQuad:
				position.x = Mathematiks.easeInQuad(time, initialPosition.x, desiredPosition.x, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.x = Mathematiks.easeOutQuad(time, initialPosition.x, desiredPosition.x, tweenDuration); 
				break;
			default:
				break;
			}

			switch(easingY)
			{
			case EasingMode.inQuad:
				position.y = Mathematiks.easeInQuad(time, initialPosition.y, desiredPosition.y, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.y = Mathematiks.easeOutQuad(time, initialPosition.y, desiredPosition.y, tweenDuration); 
				break;
			default:
				break;
			}

			switch(easingZ)
			{
			case EasingMode.inQuad:
				position.z = Mathematiks.easeInQuad(time, initialPosition.z, desiredPosition.z, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.z = Mathematiks.easeOutQuad(time, initialPosition.z, desiredPosition.z, tweenDuration); 
				break;
			default:
				break;
			}

			target.position = position;
			yield return null;
		}
		
		if( TargetAvailable(target) == true )
		{
			// Snaps to wherever the destination is at the end, not where it was when the tween
			// began.
			target.position = tweenPosition.position;
		}
		
		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}

	// Local Position
	public static Coroutine PlayTweenLocalPosition( this Transform target, Vector3 tweenPosition, float tweenDuration, EasingMode easing )
	{
		// Goes through the no-delay callback overload, which starts the routine with zero delay.
		return PlayTweenLocalPosition( target, tweenPosition, tweenDuration, easing, null );
	}

	/// <summary>
	/// Adds the delay and passes the single easing to all axes of the delayed overload.
	/// </summary>
	public static Coroutine PlayTweenLocalPosition( this Transform target, Vector3 tweenPosition, float delay, float tweenDuration, EasingMode easing )
	{
		return PlayTweenLocalPosition( target, tweenPosition, delay, tweenDuration, easing, easing, easing, null );
	}
	
	public static Coroutine PlayTweenLocalPosition( this Transform target, Vector3 tweenPosition, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		return PlayTweenLocalPosition( target, tweenPosition, tweenDuration, easing, easing, easing, finishedAction );
	}

	/// <summary>
	/// With no delay, the removal timer is set to the duration alone.
	/// </summary>
	public static Coroutine PlayTweenLocalPosition( this Transform target, Vector3 tweenPosition, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction = null )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenLocalPositionRoutine(target, tweenPosition, 0.0f, tweenDuration, easingX, easingY, easingZ, finishedAction));
		AddCoroutine( target, tween );
		RemoveTween(target, tween, tweenDuration);
		return tween;
	}
	
	public static Coroutine PlayTweenLocalPosition( this Transform target, Vector3 tweenPosition, float delay, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction = null )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenLocalPositionRoutine(target, tweenPosition, delay, tweenDuration, easingX, easingY, easingZ, finishedAction));
		AddCoroutine( target, tween );
		RemoveTween(target, tween, delay + tweenDuration);
		return tween;
	}
	
	/// <summary>
	/// Same scheme as the world-position routine, but it reads and writes localPosition, which is
	/// relative to the parent.
	/// </summary>
	private static IEnumerator TweenLocalPositionRoutine( Transform target, Vector3 tweenPosition, float delay, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction )
	{
		if( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}

		if( TargetAvailable(target) == false )
		{
			yield break;
		}
		
		float startTime = Time.time;
		Vector3 initialPosition = target.localPosition;
		// Both start and change are captured after the delay, e.g. moving from local (0,1,0) to
		// (0,3,0) eases y by a change of 2.
		Vector3 desiredPosition = tweenPosition - initialPosition;
		float time;

		while( (time = Time.time - startTime) < tweenDuration )
		{	
			if( TargetAvailable(target) == false )
			{
				yield break;
			}

			Vector3 position = target.localPosition;

			switch(easingX)
			{
			case EasingMode.inQuad:
				position.x = Mathematiks.easeInQuad(time, initialPosition.x, desiredPosition.x, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.x = Mathematiks.easeOutQuad(time, initialPosition.x, desiredPosition.x, tweenDuration); 
				break;
			default:
				break;
			}

			switch(easingY)
			{
			case EasingMode.inQuad:
				position.y = Mathematiks.easeInQuad(time, initialPosition.y, desiredPosition.y, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.y = Mathematiks.easeOutQuad(time, initialPosition.y, desiredPosition.y, tweenDuration); 
				break;
			default:
				break;
			}

			switch(easingZ)
			{
			case EasingMode.inQuad:
				position.z = Mathematiks.easeInQuad(time, initialPosition.z, desiredPosition.z, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.z = Mathematiks.easeOutQuad(time, initialPosition.z, desiredPosition.z, tweenDuration); 
				break;
			default:
				break;
			}

			target.localPosition = position;
			yield return null;
		}
		
		if( TargetAvailable(target) == true )
		{
			// Snaps to the exact local goal after the loop.
			target.localPosition = tweenPosition;
		}

		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}

	// Rotation
	public static Coroutine PlayTweenRotation( Transform target, Vector3 tweenEuler, float tweenDuration, EasingMode easing )
	{
		// Forwards with zero delay; the delay overload then adds a null callback.
		return PlayTweenRotation( target, tweenEuler, 0.0f, tweenDuration, easing );
	}

	public static Coroutine PlayTweenRotation( Transform target, Vector3 tweenEuler, float delay, float tweenDuration, EasingMode easing )
	{
		return PlayTweenRotation( target, tweenEuler, delay, tweenDuration, easing, null );
	}

	/// <summary>
	/// Starts, registers and schedules removal like the position tweens, with one easing for the
	/// whole rotation.
	/// </summary>
	public static Coroutine PlayTweenRotation( Transform target, Vector3 tweenEuler, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenRotationRoutine(target, tweenEuler, delay, tweenDuration, easing, finishedAction));
		AddCoroutine( target, tween );
		RemoveTween(target, tween, delay + tweenDuration);
		return tween;
	}

	private static IEnumerator TweenRotationRoutine( Transform target, Vector3 tweenEuler, float delay, float tweenDuration, EasingMode easingMode, System.Action finishedAction )
	{
		if( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}

		if( TargetAvailable(target) == false )
		{
			yield break;
		}
		
		float startTime = Time.time;
		// The Euler angles become an absolute world rotation, not an offset from the current one.
		Quaternion desiredRotation = Quaternion.Euler(tweenEuler);
		Quaternion rotation = target.rotation;
		float time;

		// Each frame, the easing is applied to a factor with start 0 and change 1. The quaternion
		// is then blended from the captured start toward the goal by that factor, so 0.5 means a
		// half blend.
		while( (time = Time.time - startTime) < tweenDuration )
		{		
			if( TargetAvailable(target) == false )
			{
				yield break;
			}
			
			// A mode matching neither case leaves the rotation untouched this frame.
			switch(easingMode)
			{
			case EasingMode.inQuad:
				target.rotation = Quaternion.Lerp(rotation, desiredRotation, Mathematiks.easeInQuad(time, 0.0f, 1.0f, tweenDuration));
				break;
			case EasingMode.outQuad:
				target.rotation = Quaternion.Lerp(rotation, desiredRotation, Mathematiks.easeOutQuad(time, 0.0f, 1.0f, tweenDuration));
				break;
			default:
				break;
			}
		
			yield return null;
		}

		if( TargetAvailable(target) == true )
		{
			// Sets the exact goal rotation, since the last eased factor was taken with elapsed
			// time below the duration.
			target.rotation = desiredRotation;
		}

		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}
	
	// Local Rotation
	public static Coroutine PlayTweenLocalRotation( Transform target, Vector3 tweenEuler, float tweenDuration, EasingMode easing )
	{
		return PlayTweenLocalRotation( target, tweenEuler, 0.0f, tweenDuration, easing, null );
	}

	/// <summary>
	/// Local-space counterpart of the rotation tween, with the same registration and removal
	/// timing.
	/// </summary>
	public static Coroutine PlayTweenLocalRotation( Transform target, Vector3 tweenEuler, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction = null )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenLocalRotationRoutine(target, tweenEuler, delay, tweenDuration, easing, finishedAction));
		AddCoroutine( target, tween );
		RemoveTween(target, tween, delay + tweenDuration);
		return tween;
	}
	
	private static IEnumerator TweenLocalRotationRoutine( Transform target, Vector3 tweenEuler, float delay, float tweenDuration, EasingMode easingMode, System.Action finishedAction )
	{
		if( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}

		if( TargetAvailable(target) == false )
		{
			yield break;
		}
		
		float startTime = Time.time;
		// The Euler goal is an absolute local rotation relative to the parent; the start is the
		// current localRotation captured after the delay.
		Quaternion desiredRotation = Quaternion.Euler(tweenEuler);
		Quaternion rotation = target.localRotation;
		float time;

		while( (time = Time.time - startTime) < tweenDuration )
		{	
			if( TargetAvailable(target) == false )
			{
				yield break;
			}

			switch(easingMode)
			{
			case EasingMode.inQuad:
				target.localRotation = Quaternion.Lerp(rotation, desiredRotation, Mathematiks.easeInQuad(time, 0.0f, 1.0f, tweenDuration));
				break;
			case EasingMode.outQuad:
				target.localRotation = Quaternion.Lerp(rotation, desiredRotation, Mathematiks.easeOutQuad(time, 0.0f, 1.0f, tweenDuration));
				break;
			default:
				break;
			}
			
			yield return null;
		}
		
		if( TargetAvailable(target) == true )
		{
			// Snaps to the exact local goal rotation once the loop ends.
			target.localRotation = desiredRotation;
		}
		
		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}

	// Scale
	public static Coroutine PlayTweenLocalScale( this Transform target, Vector3 tweenScale, float tweenDuration, EasingMode easing )
	{
		// The short scale overloads fill in a null callback, zero delay and the same easing on
		// every axis.
		return PlayTweenLocalScale(target, tweenScale, tweenDuration, easing, null);
	}

	public static Coroutine PlayTweenLocalScale( this Transform target, Vector3 tweenScale, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		return PlayTweenLocalScale(target, tweenScale, tweenDuration, easing, easing, easing, finishedAction);
	}

	public static Coroutine PlayTweenLocalScale( this Transform target, Vector3 tweenScale, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		return PlayTweenLocalScale(target, tweenScale, delay, tweenDuration, easing, easing, easing, finishedAction);
	}
	
	public static Coroutine PlayTweenLocalScale( this Transform target, Vector3 tweenScale, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction )
	{
		return PlayTweenLocalScale( target, tweenScale, 0.0f, tweenDuration, easingX, easingY, easingZ, finishedAction );
	}

	/// <summary>
	/// Every scale overload ends here: start the routine, register it and schedule removal at delay
	/// + duration.
	/// </summary>
	public static Coroutine PlayTweenLocalScale( this Transform target, Vector3 tweenScale, float delay, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenLocalScaleRoutine(target, tweenScale, delay, tweenDuration, easingX, easingY, easingZ, finishedAction));
		AddCoroutine( target, tween );
		RemoveTween(target, tween, delay + tweenDuration);
		return tween;
	}
	
	private static IEnumerator TweenLocalScaleRoutine( Transform target, Vector3 tweenScale, float delay, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction )
	{
		if( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}

		if( TargetAvailable(target) == false )
		{
			yield break;
		}

		float startTime = Time.time;
		// Change per axis, e.g. scaling from 1 to 0 gives -1, so the eased value shrinks toward
		// zero.
		Vector3 desiredScale = tweenScale - target.localScale;
		Vector3 initialScale = target.localScale;
		float time;

		while( (time = Time.time - startTime) < tweenDuration )
		{		
			if( TargetAvailable(target) == false )
			{
				yield break;
			}

			// Starting from the current scale keeps an axis with an unmatched easing unchanged.
			Vector3 scale = target.localScale;

			switch(easingX)
			{
			case EasingMode.inQuad:
				scale.x = Mathematiks.easeInQuad(time, initialScale.x, desiredScale.x, tweenDuration); 
				break;
			case EasingMode.outQuad:
				scale.x = Mathematiks.easeOutQuad(time, initialScale.x, desiredScale.x, tweenDuration); 
				break;
			default:
				break;
			}
			
			switch(easingY)
			{
			case EasingMode.inQuad:
				scale.y = Mathematiks.easeInQuad(time, initialScale.y, desiredScale.y, tweenDuration); 
				break;
			case EasingMode.outQuad:
				scale.y = Mathematiks.easeOutQuad(time, initialScale.y, desiredScale.y, tweenDuration); 
				break;
			default:
				break;
			}

			switch(easingZ)
			{
			case EasingMode.inQuad:
				scale.z = Mathematiks.easeInQuad(time, initialScale.z, desiredScale.z, tweenDuration); 
				break;
			case EasingMode.outQuad:
				scale.z = Mathematiks.easeOutQuad(time, initialScale.z, desiredScale.z, tweenDuration); 
				break;
			default:
				break;
			}

			target.localScale = scale;
			yield return null;
		}

		if( TargetAvailable(target) == true )
		{
			// Snaps to the exact goal scale after the loop.
			target.localScale = tweenScale;
		}

		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}
	
	// Position with Gravity
	public static Coroutine PlayTweenPositionWithGravity( this Transform target, Vector3 tweenPosition, float tweenDuration, EasingMode easing )
	{
		return PlayTweenPositionWithGravity(target, tweenPosition, tweenDuration, easing, null);
	}

	public static Coroutine PlayTweenPositionWithGravity( this Transform target, Vector3 tweenPosition, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		return PlayTweenPositionWithGravity( target, tweenPosition, tweenDuration, easing, easing, easing, finishedAction );
	}
	
	/// <summary>
	/// The gravity variant has no delay parameter, so removal is scheduled after the duration
	/// alone.
	/// </summary>
	public static Coroutine PlayTweenPositionWithGravity( this Transform target, Vector3 tweenPosition, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenPositionRoutineWithGravity(target, tweenPosition, tweenDuration, easingX, easingY, easingZ, finishedAction));
		AddCoroutine( target, tween );
		RemoveTween(target, tween, tweenDuration);
		return tween;
	}
	
	/// <summary>
	/// Runs without a delay, so its first step executes inside StartCoroutine with elapsed time 0.
	/// The y change is pulled lower as time passes, which bends the path downward.
	/// </summary>
	private static IEnumerator TweenPositionRoutineWithGravity( Transform target, Vector3 tweenPosition, float tweenDuration, EasingMode easingX, EasingMode easingY, EasingMode easingZ, System.Action finishedAction )
	{
		float startTime = Time.time;
		float lastFrameTime = Time.time;
		Vector3 desiredPosition = tweenPosition - target.position;
		Vector3 initialPosition = target.position;
		float time;

		while( (time = Time.time - startTime) < tweenDuration )
		{			
			if( TargetAvailable(target) == false )
			{
				yield break;
			}

			// Time since the previous step. It is 0 on the first step because lastFrameTime starts
			// equal to startTime.
			float deltaTime = Time.time - lastFrameTime;
			
			// The y change drops by 10 units per second in total. After 0.5 seconds of frames it
			// is 5 lower than at the start, and the eased y uses this growing drop.
			desiredPosition.y -= deltaTime * 10.0f;
			
			Vector3 position = target.position;

			switch(easingX)
			{
			case EasingMode.inQuad:
				position.x = Mathematiks.easeInQuad(time, initialPosition.x, desiredPosition.x, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.x = Mathematiks.easeOutQuad(time, initialPosition.x, desiredPosition.x, tweenDuration); 
				break;
			default:
				break;
			}
			
			switch(easingY)
			{
			case EasingMode.inQuad:
				position.y = Mathematiks.easeInQuad(time, initialPosition.y, desiredPosition.y, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.y = Mathematiks.easeOutQuad(time, initialPosition.y, desiredPosition.y, tweenDuration); 
				break;
			default:
				break;
			}
			
			switch(easingZ)
			{
			case EasingMode.inQuad:
				position.z = Mathematiks.easeInQuad(time, initialPosition.z, desiredPosition.z, tweenDuration); 
				break;
			case EasingMode.outQuad:
				position.z = Mathematiks.easeOutQuad(time, initialPosition.z, desiredPosition.z, tweenDuration); 
				break;
			default:
				break;
			}

			target.position = position;
			// Updated after writing the position, so the next step's deltaTime covers exactly one
			// frame.
			lastFrameTime = Time.time;
			yield return null;
		}
		
		if( TargetAvailable(target) == true )
		{
			// Snaps to the original goal, discarding whatever extra drop had built up in the y
			// change.
			target.position = tweenPosition;
		}
		
		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}
	
	// Color
	public static Coroutine PlayTweenColor( UnityEngine.Renderer target, Color tweenColor, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction = null )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenColor(target, tweenColor, delay, tweenDuration, easing, finishedAction));
		AddCoroutine(target.transform, tween);
		RemoveTween(target.transform, tween, delay + tweenDuration);
		return tween;
	}

	/// <summary>
	/// The camera overload has no delay, so its removal timer equals the duration.
	/// </summary>
	public static Coroutine PlayTweenColor( Camera target, Color tweenColor, float tweenDuration, EasingMode easing, System.Action finishedAction = null )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenColor(target, tweenColor, tweenDuration, easing, finishedAction));
		AddCoroutine(target.transform, tween );
		RemoveTween(target.transform, tween, tweenDuration);
		return tween;
	}
	
	/// <summary>
	/// UI graphic overload, with delay and removal timing like the renderer version.
	/// </summary>
	public static Coroutine PlayTweenColor( UnityEngine.UI.MaskableGraphic target, Color tweenColor, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction = null )
	{
		Coroutine tween = GetCouroutineMonobehaviour().StartCoroutine(TweenColor(target, tweenColor, delay, tweenDuration, easing, finishedAction));
		AddCoroutine(target.transform, tween);
		RemoveTween(target.transform, tween, delay + tweenDuration);
		return tween;
	}

	/// <summary>
	/// Elapsed time uses realtimeSinceStartup, which ignores Time.timeScale, so the fade keeps
	/// going at a time scale of 0. A positive delay still waits in scaled time.
	/// </summary>
	private static IEnumerator TweenColor( UnityEngine.Renderer target, Color tweenColor, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		if( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}
		
		float startTime = Time.realtimeSinceStartup;
		Color initialColor = target.material.color;
		// Colour subtraction works per channel and can go negative, e.g. alpha 1 to 0 gives a
		// change of -1.
		Color desiredColor = tweenColor - initialColor;
		float time;

		while( (time = Time.realtimeSinceStartup - startTime) < tweenDuration )
		{
			Color color = target.material.color;

			// The same easing applies to all four channels, including alpha.
			switch(easing)
			{
			case EasingMode.inQuad:
				color.r = Mathematiks.easeInQuad(time, initialColor.r, desiredColor.r, tweenDuration); 
				color.g = Mathematiks.easeInQuad(time, initialColor.g, desiredColor.g, tweenDuration);
				color.b = Mathematiks.easeInQuad(time, initialColor.b, desiredColor.b, tweenDuration);
				color.a = Mathematiks.easeInQuad(time, initialColor.a, desiredColor.a, tweenDuration);
				break;
			case EasingMode.outQuad:
				color.r = Mathematiks.easeOutQuad(time, initialColor.r, desiredColor.r, tweenDuration); 
				color.g = Mathematiks.easeOutQuad(time, initialColor.g, desiredColor.g, tweenDuration);
				color.b = Mathematiks.easeOutQuad(time, initialColor.b, desiredColor.b, tweenDuration);
				color.a = Mathematiks.easeOutQuad(time, initialColor.a, desiredColor.a, tweenDuration);
				break;
			default:
				break;
			}

			target.material.color = color;
			yield return null;
		}
		
		// Sets the exact goal colour after the loop.
		target.material.color = tweenColor;
		
		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}

	/// <summary>
	/// Tweens the camera's background colour in scaled Time.time, with no delay phase.
	/// </summary>
	private static IEnumerator TweenColor( Camera target, Color tweenColor, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		float startTime = Time.time;
		Color initialColor = target.backgroundColor;
		Color desiredColor = tweenColor - initialColor;
		float time;

		while( (time = Time.time - startTime) < tweenDuration )
		{
			Color color = target.backgroundColor;

			switch(easing)
			{
			case EasingMode.inQuad:
				color.r = Mathematiks.easeInQuad(time, initialColor.r, desiredColor.r, tweenDuration); 
				color.g = Mathematiks.easeInQuad(time, initialColor.g, desiredColor.g, tweenDuration);
				color.b = Mathematiks.easeInQuad(time, initialColor.b, desiredColor.b, tweenDuration);
				color.a = Mathematiks.easeInQuad(time, initialColor.a, desiredColor.a, tweenDuration);
				break;
			case EasingMode.outQuad:
				color.r = Mathematiks.easeOutQuad(time, initialColor.r, desiredColor.r, tweenDuration); 
				color.g = Mathematiks.easeOutQuad(time, initialColor.g, desiredColor.g, tweenDuration);
				color.b = Mathematiks.easeOutQuad(time, initialColor.b, desiredColor.b, tweenDuration);
				color.a = Mathematiks.easeOutQuad(time, initialColor.a, desiredColor.a, tweenDuration);
				break;
			default:
				break;
			}

			target.backgroundColor = color;
			yield return null;
		}
		
		// Sets the exact background colour after the loop.
		target.backgroundColor = tweenColor;
		
		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}
	
	/// <summary>
	/// Same as the renderer routine, but it writes the graphic's color directly and times itself
	/// with realtimeSinceStartup.
	/// </summary>
	private static IEnumerator TweenColor( UnityEngine.UI.MaskableGraphic target, Color tweenColor, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		if( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}
		
		float startTime = Time.realtimeSinceStartup;
		Color initialColor = target.color;
		Color desiredColor = tweenColor - initialColor;
		float time;

		while( (time = Time.realtimeSinceStartup - startTime) < tweenDuration )
		{
			Color color = target.color;

			switch(easing)
			{
			case EasingMode.inQuad:
				color.r = Mathematiks.easeInQuad(time, initialColor.r, desiredColor.r, tweenDuration); 
				color.g = Mathematiks.easeInQuad(time, initialColor.g, desiredColor.g, tweenDuration);
				color.b = Mathematiks.easeInQuad(time, initialColor.b, desiredColor.b, tweenDuration);
				color.a = Mathematiks.easeInQuad(time, initialColor.a, desiredColor.a, tweenDuration);
				break;
			case EasingMode.outQuad:
				color.r = Mathematiks.easeOutQuad(time, initialColor.r, desiredColor.r, tweenDuration); 
				color.g = Mathematiks.easeOutQuad(time, initialColor.g, desiredColor.g, tweenDuration);
				color.b = Mathematiks.easeOutQuad(time, initialColor.b, desiredColor.b, tweenDuration);
				color.a = Mathematiks.easeOutQuad(time, initialColor.a, desiredColor.a, tweenDuration);
				break;
			default:
				break;
			}

			target.color = color;
			yield return null;
		}
		
		target.color = tweenColor;
		
		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}

	// Ambient Light
	public static void PlayTweenAmbientColor( Color skyColor, Color equatorColor, Color groundColor, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		GetCouroutineMonobehaviour().StartCoroutine(TweenAmbientColor(skyColor, equatorColor, groundColor, tweenDuration, easing, finishedAction));
	}

	private static IEnumerator TweenAmbientColor( Color skyColor, Color equatorColor, Color groundColor, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		// All three starts and changes are captured once, so each gradient colour is eased
		// independently from its own starting value.
		float startTime = Time.time;
		Color initialSkyColor = RenderSettings.ambientSkyColor;
		Color initialEquatorColor = RenderSettings.ambientEquatorColor;
		Color initialGroundColor = RenderSettings.ambientGroundColor;
		Color desiredSkyColor = skyColor - initialSkyColor;
		Color desiredEquatorColor = equatorColor - initialEquatorColor;
		Color desiredGroundColor = groundColor - initialGroundColor;
		float time;

		while( (time = Time.time - startTime) < tweenDuration )
		{
			// Current values are read first so an unmatched mode writes them back unchanged.
			Color sColor = RenderSettings.ambientSkyColor;
			Color eColor = RenderSettings.ambientEquatorColor;
			Color gColor = RenderSettings.ambientGroundColor;

			switch(easing)
			{
			case EasingMode.inQuad:
				sColor.r = Mathematiks.easeInQuad(time, initialSkyColor.r, desiredSkyColor.r, tweenDuration); 
				sColor.g = Mathematiks.easeInQuad(time, initialSkyColor.g, desiredSkyColor.g, tweenDuration);
				sColor.b = Mathematiks.easeInQuad(time, initialSkyColor.b, desiredSkyColor.b, tweenDuration);
				sColor.a = Mathematiks.easeInQuad(time, initialSkyColor.a, desiredSkyColor.a, tweenDuration);
				eColor.r = Mathematiks.easeInQuad(time, initialEquatorColor.r, desiredEquatorColor.r, tweenDuration); 
				eColor.g = Mathematiks.easeInQuad(time, initialEquatorColor.g, desiredEquatorColor.g, tweenDuration);
				eColor.b = Mathematiks.easeInQuad(time, initialEquatorColor.b, desiredEquatorColor.b, tweenDuration);
				eColor.a = Mathematiks.easeInQuad(time, initialEquatorColor.a, desiredEquatorColor.a, tweenDuration);
				gColor.r = Mathematiks.easeInQuad(time, initialGroundColor.r, desiredGroundColor.r, tweenDuration); 
				gColor.g = Mathematiks.easeInQuad(time, initialGroundColor.g, desiredGroundColor.g, tweenDuration);
				gColor.b = Mathematiks.easeInQuad(time, initialGroundColor.b, desiredGroundColor.b, tweenDuration);
				gColor.a = Mathematiks.easeInQuad(time, initialGroundColor.a, desiredGroundColor.a, tweenDuration);
				break;
			case EasingMode.outQuad:
				sColor.r = Mathematiks.easeOutQuad(time, initialSkyColor.r, desiredSkyColor.r, tweenDuration); 
				sColor.g = Mathematiks.easeOutQuad(time, initialSkyColor.g, desiredSkyColor.g, tweenDuration);
				sColor.b = Mathematiks.easeOutQuad(time, initialSkyColor.b, desiredSkyColor.b, tweenDuration);
				sColor.a = Mathematiks.easeOutQuad(time, initialSkyColor.a, desiredSkyColor.a, tweenDuration);
				eColor.r = Mathematiks.easeOutQuad(time, initialEquatorColor.r, desiredEquatorColor.r, tweenDuration); 
				eColor.g = Mathematiks.easeOutQuad(time, initialEquatorColor.g, desiredEquatorColor.g, tweenDuration);
				eColor.b = Mathematiks.easeOutQuad(time, initialEquatorColor.b, desiredEquatorColor.b, tweenDuration);
				eColor.a = Mathematiks.easeOutQuad(time, initialEquatorColor.a, desiredEquatorColor.a, tweenDuration);
				gColor.r = Mathematiks.easeOutQuad(time, initialGroundColor.r, desiredGroundColor.r, tweenDuration); 
				gColor.g = Mathematiks.easeOutQuad(time, initialGroundColor.g, desiredGroundColor.g, tweenDuration);
				gColor.b = Mathematiks.easeOutQuad(time, initialGroundColor.b, desiredGroundColor.b, tweenDuration);
				gColor.a = Mathematiks.easeOutQuad(time, initialGroundColor.a, desiredGroundColor.a, tweenDuration);
				break;
			default:
				break;
			}

			RenderSettings.ambientSkyColor = sColor;
			RenderSettings.ambientEquatorColor = eColor;
			RenderSettings.ambientGroundColor = gColor;
			yield return null;
		}
		
		// All three goal colours are set exactly before the callback.
		RenderSettings.ambientSkyColor = skyColor;
		RenderSettings.ambientEquatorColor = equatorColor;
		RenderSettings.ambientGroundColor = groundColor;
		
		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}

	// Volume
	public static void PlayTweenVolume( AudioSource target, float targetVolume, float tweenDuration, EasingMode easing, System.Action finishedAction = null )
	{
		GetCouroutineMonobehaviour().StartCoroutine( TweenVolume(target, targetVolume, 0.0f, tweenDuration, easing, finishedAction) );
	}

	public static void PlayTweenVolume( AudioSource target, float targetVolume, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction = null )
	{
		GetCouroutineMonobehaviour().StartCoroutine( TweenVolume(target, targetVolume, delay, tweenDuration, easing, finishedAction) );
	}

	private static IEnumerator TweenVolume( AudioSource target, float targetVolume, float delay, float tweenDuration, EasingMode easing, System.Action finishedAction )
	{
		if( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}

		float startTime = Time.time;
		float initialVolume = target.volume;
		// The change can be negative, e.g. fading from 1 to 0.25 gives -0.75.
		float desiredVolume = targetVolume - initialVolume;
		float time;

		while( (time = Time.time - startTime) < tweenDuration )
		{
			float volume = target.volume;

			switch(easing)
			{
			case EasingMode.inQuad:
				volume = Mathematiks.easeInQuad(time, initialVolume, desiredVolume, tweenDuration); 
				break;
			case EasingMode.outQuad:
				volume = Mathematiks.easeOutQuad(time, initialVolume, desiredVolume, tweenDuration); 
				break;
			default:
				break;
			}

			target.volume = volume;
			yield return null;
		}
		
		// Sets the exact goal volume once the loop ends.
		target.volume = targetVolume;
		
		if( finishedAction != null )
		{
			finishedAction();
			finishedAction = null;
		}
	}

	// Value
	public static void TweenValue( float initialValue, float targetValue, float delay, float tweenDuration, EasingMode easingMode, System.Action<float> updateAction, System.Action finishAction = null )
	{
		GetCouroutineMonobehaviour().StartCoroutine(TweenValueRoutine(initialValue, targetValue, delay, tweenDuration, easingMode, updateAction, finishAction));
	}

	private static IEnumerator TweenValueRoutine( float initialValue, float targetValue, float delay, float tweenDuration, EasingMode easing, System.Action<float> updateAction, System.Action finishAction )
	{
		if( delay > 0.0f )
		{
			yield return new WaitForSeconds( delay );
		}

		float startTime = Time.time;
		// Starting at initialValue means an unmatched mode reports the initial value on every
		// frame.
		float currentValue = initialValue;
		float diff = targetValue - initialValue;
		float time;

		while( (time = Time.time - startTime) < tweenDuration )
		{
			switch(easing)
			{
			case EasingMode.inQuad:
				currentValue =  Mathematiks.easeInQuad(time, initialValue, diff, tweenDuration); 
				break;
			case EasingMode.outQuad:
				currentValue =  Mathematiks.easeOutQuad(time, initialValue, diff, tweenDuration); 
				break;
			default:
				break;
			}
			
			if( updateAction != null )
			{
				updateAction( currentValue );
			}

			yield return null;
		}

		// The final report always passes exactly targetValue. With a duration of 0 or less the
		// loop is skipped, so this is the only value the caller sees.
		currentValue = targetValue;

		if( updateAction != null )
		{
			updateAction( currentValue );
		}

		// finishAction runs after the last updateAction call, so the caller already holds the
		// final value.
		if( finishAction != null )
		{
			finishAction();
		}
	}

	/// <summary>
	/// The two modes are the only cases every switch above handles.
	/// </summary>
	public enum EasingMode
	{
		inQuad,
		outQuad,
	}
	
	/// <summary>
	/// Used at each step of the transform routines. When target compares equal to null, its
	/// registered tweens are cleared through StopTweens, and false tells the calling routine to end
	/// with yield break.
	/// </summary>
	private static bool TargetAvailable( Transform target )
	{
		// Check if the target is still available, otherwise stop
		if( target == null )
		{
			StopTweens( target );
			return false;
		}

		return true;
	}

	/// <summary>
	/// Empty component whose only job is to host coroutines on the hidden GameObject.
	/// </summary>
	private sealed class NullBehaviour : MonoBehaviour
	{
	}
}

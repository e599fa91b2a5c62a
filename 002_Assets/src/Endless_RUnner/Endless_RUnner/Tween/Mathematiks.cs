using UnityEngine;

/// <summary>
/// Penner easing equations (t: current time, b: start value, c: change in value, d: duration)
/// and screen to world helpers.
/// </summary>
public static class Mathematiks
{
	public static float easeInQuad( float t, float b, float c, float d )
	{
		t /= d;
		return c * t * t + b;
	}

	public static float easeInQuad( float t, float d )
	{
		return easeInQuad( t, 0f, 1f, d );
	}

	public static float easeOutQuad( float t, float b, float c, float d )
	{
		t /= d;
		return -c * t * ( t - 2f ) + b;
	}

	public static float easeInOutQuad( float t, float b, float c, float d )
	{
		t /= d / 2f;
		if( t < 1f )
		{
			return c / 2f * t * t + b;
		}
		t--;
		return -c / 2f * ( t * ( t - 2f ) - 1f ) + b;
	}

	public static float easeInOutQuad( float t, float d )
	{
		return easeInOutQuad( t, 0f, 1f, d );
	}

	/// <summary>
	/// The world point under a screen point, at the given depth in the main camera's view space
	/// (negative in front of the camera, as callers give it: target z - camera z, the camera looking down -z).
	/// </summary>
	public static Vector3 FindPointInScreenBasedOnDepth( float depth, Vector3 screenPos )
	{
		return Camera.main.ScreenToWorldPoint( new Vector3( screenPos.x, screenPos.y, -depth ) );
	}
}

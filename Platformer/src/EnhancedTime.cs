using UnityEngine;

/// <summary>
/// The frame clock the movement code reads.
/// </summary>
public static class EnhancedTime
{
	public static float TimeAtBeginningOfFrame { get { return Time.time; } }

	public static float DeltaTimeScaled { get { return Time.deltaTime; } }
}

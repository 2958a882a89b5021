/*
 * Caches the scene object named "Up Arrow" when the component wakes.
 */
using UnityEngine;

public class Climbable : MonoBehaviour

{
	GameObject upArrow;

	public void Awake()
	{
		upArrow = GameObject.Find("Up Arrow");
	}
}

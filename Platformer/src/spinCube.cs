using UnityEngine;

/// <summary>
/// Spins the object about the world up axis through its own position.
/// </summary>
public class spinCube : MonoBehaviour {

	public float rotateSpeed = 10f;

	// Update is called once per frame
	void Update () {

		// Scaling by Time.deltaTime makes rotateSpeed degrees per second, so 10 gives one full
		// turn every 36 seconds.
		gameObject.transform.RotateAround(transform.position, Vector3.up, rotateSpeed * Time.deltaTime);
	
	}
}

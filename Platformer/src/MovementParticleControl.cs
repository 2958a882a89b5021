/*
 * Drives a child particle system from the object's Transform2D velocity. It emits only while the
 * object moves and turns the emitter to face the direction of travel. Awake caches the components,
 * sets the sort layer and starts a coroutine that checks velocity again at the end of every frame.
 * FindAngleBetweenVectors supplies the heading in degrees.
 */
using UnityEngine;
using System.Collections;

public class MovementParticleControl : MonoBehaviour 
{
	[SerializeField] Transform particleObj;
	ParticleSystem mParticleSystem;
	
	[SerializeField] bool isActive;

	Transform2D mTransform;

	[SerializeField] bool allowMovementParticleControl = true;
	
	void Awake()
	{
		mTransform = GetComponent<Transform2D>();
		particleObj = transform.FindChild("InkParticles");
		mParticleSystem = particleObj.GetComponentInChildren<ParticleSystem>();
		mParticleSystem.enableEmission = false;

		mParticleSystem.renderer.sortingLayerName = "Player";
		mParticleSystem.renderer.sortingOrder = 3;

		ActivateMovementParticle();
	}

	public void ActivateMovementParticle()
	{		
		StartCoroutine("UpdateParticle");

		// The coroutine is started first and stopped here when there is no particle child or
		// control is switched off, so emission stays off.
		if(particleObj == null || !allowMovementParticleControl )
		{
			isActive=false;
			mParticleSystem.enableEmission = false;
			StopCoroutine("UpdateParticle");
		}
	}

	IEnumerator UpdateParticle()
	{
		while(true)
		{
         	if(Mathf.Abs(mTransform.CurrentVelocity.magnitude) > 0)
		 	{
		 		isActive = true;
				mParticleSystem.enableEmission = true;
				// Particle rotation is the negative of the object angle so particles keep the
				// heading of the movement; startRotation takes radians.
				mParticleSystem.startRotation = -FindAngleBetweenVectors(mTransform.CurrentVelocity) * Mathf.Deg2Rad;
				particleObj.eulerAngles = new Vector3(0,0,FindAngleBetweenVectors(mTransform.CurrentVelocity));
			}
			else
			{
				isActive = false;
				mParticleSystem.enableEmission = false;
			}
			yield return new WaitForEndOfFrame();
		}
	}


	float FindAngleBetweenVectors( Vector2 deltaXY, Vector2 deltaXY2 = default(Vector2))
	{
		if(deltaXY2 == default(Vector2))
			deltaXY2 = Vector2.right;

		float PI2 = Mathf.PI*2f;
		// Gives the angle from deltaXY2 (default +x) to deltaXY, wrapped into 0 to 360 degrees:
		// velocity (0,-1) gives -π/2, plus 2π is 3π/2, so 270.
		float angle = Mathf.Atan2(deltaXY.y,deltaXY.x) - Mathf.Atan2(deltaXY2.y,deltaXY2.x);
		if(angle < 0.0f)
			angle += PI2;
		
		angle *= Mathf.Rad2Deg;
		return angle;
	}
}

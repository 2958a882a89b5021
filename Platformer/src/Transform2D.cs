/*
 * Moves an object each frame by its velocity, lets CollisionResolver correct the result, then
 * updates movement state flags from how the position changed. ApplyVelocityUpdate loops as a
 * coroutine, started from Start when startEnabled is set or later through StartCoroutine(). Within
 * one frame the order is fixed: move, derive CurrentDirection from the last stored position, call
 * CollisionDetection, which may snap CurrentPosition and zero a velocity component, then set the
 * state flags and store previousPosition. CollisionResolver reads and writes CurrentPosition,
 * CurrentVelocity and CurrentDirection, so both components share that state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Transform2D : MonoBehaviour 
{
	[SerializeField] private bool startEnabled;

	private Transform mTransform;
	private CollisionResolver mCollisionResolver;
	private States mState;
	private AEAnimationControllerTk2d animator;

	[SerializeField] private Vector2 currentVelocity = Vector2.zero;
	private Vector2 finalVelocity = Vector2.zero;
	private Vector2 minimumVelocity = Vector2.zero;
	/// <summary>
	/// Holds the minimumVelocity seen on a previous frame, used to hand its speed over to
	/// currentVelocity when the minimum is cleared.
	/// </summary>
	private Vector2 minAboveZero = Vector2.zero;
	private Vector2 maximumVelocityEver = Vector2.zero;
	private Vector2 previousVelocity = Vector2.zero;

	[SerializeField] private Vector2 currentDirection = Vector2.zero;
	private Vector2 previousDirection = Vector2.zero;
	
	private Vector2 previousPosition = Vector2.zero;

	[SerializeField] private int facing = 1;
	[SerializeField] private int previousFacing = -1;

	[SerializeField] private string idleAnimation = string.Empty;

	public void Awake() 
	{
		mTransform = GetComponent<Transform>();
		mCollisionResolver = GetComponent<CollisionResolver>();
		mState = GetComponent<States>();
		animator = GetComponentInChildren<AEAnimationControllerTk2d>();
		if(animator != null)
			animator.returnToDefault = false;
	}

	public void Start() 
	{
		if(startEnabled) 
		{
			StartCoroutine();
		}
	}

	public void StartCoroutine()
	{
		StartCoroutine("ApplyVelocityUpdate");
	}

	public IEnumerator ApplyVelocityUpdate() 
	{
		while(true) 
		{
			// Whenever the minimum is nonzero it is copied here, so a drop from (3,0) to (1,0)
			// carries nothing over. Only a drop to zero reaches the next branch with the old
			// value.
			if(minimumVelocity.magnitude > Vector2.zero.magnitude)
			{
				minAboveZero = minimumVelocity;
			}

			if(minimumVelocity.magnitude < minAboveZero.magnitude) 
			{
				// Example: minimumVelocity goes from (2,0) to (0,0), so minAboveZero is still
				// (2,0), and currentVelocity gains (2,0) before minAboveZero resets.
				currentVelocity += minAboveZero - minimumVelocity;
				minAboveZero = minimumVelocity;
			}
			
			finalVelocity = currentVelocity + minimumVelocity;
			 
			// Moves localPosition by finalVelocity scaled by EnhancedTime.DeltaTimeScaled, while
			// collision checks read the world position.
			mTransform.localPosition = new Vector3(
				mTransform.localPosition.x + (finalVelocity.x * EnhancedTime.DeltaTimeScaled),
				mTransform.localPosition.y + (finalVelocity.y * EnhancedTime.DeltaTimeScaled));

			// Get Normalize Direction //
			Vector2 normDirection = -(previousPosition - CurrentPosition).normalized;
			// The direction is the unit vector of the move since the last stored position.
			// CollisionResolver uses the sign of its x to choose which side to probe, and a zero x
			// probes neither side.
			CurrentDirection = normDirection;

			// Check For Collision //
			mCollisionResolver.CollisionDetection();

			// Handle State //
			if(mState.CurrentHas(StateFlags.OnGround)) 
			{	
				// A fall that ends on the ground becomes Landed for one frame. On the next
				// grounded frame the else branch clears Landed.
				if(mState.CurrentHas(StateFlags.Falling) || mState.CurrentHas(StateFlags.FallingNonJump))
				{
					mState.Add(StateFlags.Landed);
					mState.Remove(StateFlags.Falling);
					mState.Remove(StateFlags.FallingNonJump);
					mState.Remove(StateFlags.InAir);
					mState.Remove(StateFlags.Jumping);
				}

				else if(mState.CurrentHas(StateFlags.Landed)) 
				{
					mState.Remove(StateFlags.Landed);
				}

				if(mState.CurrentHas(StateFlags.InAir)) 
				{
					mState.Remove(StateFlags.InAir);
				}
			}
		
			// If Current Position (.y, height) is greater then Previous Position (.y, height) //
			if(CurrentPosition.y > PreviousPosition.y && !mState.CurrentHas(StateFlags.Climbing))
			{
				// Rising outside Climbing marks the object InAir and cancels Idle and both falling
				// flags.
				mState.Add(StateFlags.InAir);
				mState.Remove(StateFlags.Idle);
				mState.Remove(StateFlags.Falling);
				mState.Remove(StateFlags.FallingNonJump);
			}

			// If Current Position (.y, height) is lesser then Previous Position (.y, height) && the player is NOT on the GROUND //
			else if(CurrentPosition.y < PreviousPosition.y && !mState.CurrentHas(StateFlags.OnGround) && !mState.CurrentHas(StateFlags.Climbing))
			{
				if(mState.CurrentHas(StateFlags.Jumping) && !mState.CurrentHas(StateFlags.Climbing)) 
				{
					// A descent after a jump becomes Falling, and a descent without one becomes
					// FallingNonJump. Jumping is then cleared, so a second downward frame yields
					// FallingNonJump.
					mState.Add(StateFlags.Falling);
				}

				else if(!mState.CurrentHas(StateFlags.Jumping) && !mState.CurrentHas(StateFlags.Climbing)) 
				{
					mState.Add(StateFlags.FallingNonJump);
				}

				mState.Add(StateFlags.InAir);
				mState.Remove(StateFlags.Jumping);
			}

			// If Current Position is the same as the Previous Position, Not in Air OR Landed, Not Attacking, Not Stunned, Not Hurting, Not Falling (NonJump), Not Charging, Not already Idle //
			if(CurrentPosition == PreviousPosition && animator != null && !mState.CurrentHas(StateFlags.Landed) 
			&& !mState.CurrentHas(StateFlags.InAir) && !mState.CurrentHas(StateFlags.Attacking) && !mState.CurrentHas(StateFlags.Stunned) && !mState.CurrentHas(StateFlags.Hurting) 
			&& !mState.CurrentHas(StateFlags.Falling) && !mState.CurrentHas(StateFlags.FallingNonJump) && !mState.CurrentHas(StateFlags.Charging) && !mState.CurrentHas(StateFlags.Idle))
			{
				// The Idle flag is part of the condition, so the idle animation is queued once per
				// stop rather than every frame.
				mState.Add(StateFlags.Idle);
				animator.AddToQueue(idleAnimation, false, true);
			}

			// If Current Position (.x) is NOT the same as the Previous Position (.x) then the player is no longer Idle //
			if(CurrentPosition.x != PreviousPosition.x) 
			{
				mState.Remove(StateFlags.Idle);
			}

			// Otherwise //
			else if(CurrentPosition.x == PreviousPosition.x) 
			{
				mState.Remove(StateFlags.Running);
			}
			
			// Stored after collision correction, so next frame's direction and comparisons start
			// from the snapped position.
			previousPosition = new Vector2(mTransform.position.x, mTransform.position.y);
			
			PreviousDirection = CurrentDirection;
			
			// Yields to resume on the next frame, giving one update per frame.
			yield return null;
		}
	}

	public Vector2 PreviousVelocity 
	{
		get 
		{
			return previousVelocity;
		}
		
		set 
		{
			previousVelocity = value;
		}
	}
	
	public Vector2 CurrentVelocity 
	{
		get 
		{
			return currentVelocity;
		}
		
		set 
		{
			currentVelocity = value;
			maximumVelocityEver = currentVelocity;
		}
	}

	public Vector2 MinimumVelocity 
	{
		get 
		{
			return minimumVelocity;
		}
		
		set 
		{
			minimumVelocity = value;
		}
	}
	
	public Vector2 PreviousDirection 
	{
		get 
		{
			return previousDirection;
		}
		
		set 
		{
			previousDirection = value;
		}
	}
	
	public Vector2 CurrentDirection 
	{
		get 
		{
			return currentDirection;
		}
		
		set
		{
			currentDirection = value;
		}
	}
	
	public Vector2 CurrentPosition
	{
		get 
		{
			return new Vector2(mTransform.position.x, mTransform.position.y);
		}
		
		set 
		{	
			Vector2 newPosition = value;		
			// Collision fixes write through here, and z is always reset to 0.
			mTransform.position = new Vector3(newPosition.x, newPosition.y, 0);
		}
	}
	
	public Vector2 PreviousPosition 
	{
		get 
		{
			return previousPosition;
		}
	}
	
	public int Facing 
	{
		get 
		{
			return facing;
		}
		
		set 
		{
			facing = value;
		}
	}
	
	public int PreviousFacing
	{
		get 
		{
			return previousFacing;
		}
		
		set 
		{
			previousFacing = value;
		}
	}
}

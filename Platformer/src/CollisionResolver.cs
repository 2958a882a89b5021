using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pushes the character out of ground, wall and solid colliders after Transform2D has moved it for
/// the frame. Needs Transform2D, Collider2D, States and Gravity on the same GameObject.
/// </summary>
public class CollisionResolver : MonoBehaviour 
{
	private Transform2D mTransform;
	private Collider2D mCollider2D;
	private States mStates;
	private Gravity mGravity;

	private int layerMask;

	public void Awake() 
	{
		mTransform = GetComponent<Transform2D>();
		mCollider2D = GetComponent<Collider2D>();
		mStates = GetComponent<States>();
		mGravity = GetComponent<Gravity>();

		layerMask = LayerMask.GetMask("Ground", "Wall", "Solid"); // ray queries will return hits on objects only if they are on one of the layers in this mask.
	}

	public void CollisionDetection() 
	{
		// Each ray is 0.25 long, longer than the 0.075 gap the fix methods leave, so a body
		// resting against a surface still reaches it next frame.
		float horizontalRayCastLength = 0.25f;
		float verticalRayCastLength = horizontalRayCastLength;
		float horizontalRayCast2Length = horizontalRayCastLength;

		// Cast Rays on the Horizontal Axis //
		Vector2 rightTop = new Vector2(mTransform.CurrentPosition.x + mCollider2D.bounds.extents.x, mTransform.CurrentPosition.y + mCollider2D.bounds.extents.y - 0.15f); // top right //
		// Side rays start 0.15 inside the top and bottom edges so a floor or ceiling level with
		// the collider's edge is not read as a wall.
		Vector2 leftTop = new Vector2(mTransform.CurrentPosition.x - mCollider2D.bounds.extents.x, mTransform.CurrentPosition.y + mCollider2D.bounds.extents.y - 0.15f);  // top left //
		Vector2 rightBottom = new Vector2(mTransform.CurrentPosition.x + mCollider2D.bounds.extents.x, mTransform.CurrentPosition.y - mCollider2D.bounds.extents.y + 0.15f);  // bottom right //
		Vector2 leftBottom = new Vector2(mTransform.CurrentPosition.x - mCollider2D.bounds.extents.x, mTransform.CurrentPosition.y - mCollider2D.bounds.extents.y + 0.15f);  // bottom left //

		// Cast Horizontal Rays when facing Left or Right //
		if(mTransform.CurrentDirection.x < 0) 
		{
			// Only the side the character moved toward is probed. With no horizontal movement
			// (direction x of 0) no side ray is cast.
			ResolveHorizontalRays(leftTop, leftBottom, horizontalRayCast2Length, -1f, Color.green);
		}
		
		if(mTransform.CurrentDirection.x > 0) 
		{
			ResolveHorizontalRays(rightTop, rightBottom, horizontalRayCast2Length, 1f, Color.magenta);
		}

		// Cast Rays on the Vertical Axis //
		Vector2 middleTop = new Vector2(mTransform.CurrentPosition.x + mCollider2D.bounds.extents.x - 0.15f, mTransform.CurrentPosition.y + mCollider2D.bounds.extents.y); // middle top //
		// These origins are read after the side fix, so they use the corrected x. They sit 0.15 in
		// from each side so an adjacent wall is not read as floor or ceiling.
		Vector2 middleTopLeft = new Vector2(mTransform.CurrentPosition.x - mCollider2D.bounds.extents.x + 0.15f, mTransform.CurrentPosition.y + mCollider2D.bounds.extents.y); // middle topleft //
		Vector2 middleBottom = new Vector2(mTransform.CurrentPosition.x + mCollider2D.bounds.extents.x - 0.15f, mTransform.CurrentPosition.y - mCollider2D.bounds.extents.y); // middle bottom //
		Vector2 middleBottomLeft = new Vector2(mTransform.CurrentPosition.x - mCollider2D.bounds.extents.x + 0.15f, mTransform.CurrentPosition.y - mCollider2D.bounds.extents.y); // middle bottom left //

		// Cast Vertical rays downward when Falling //
		if(mStates.CurrentHas(StateFlags.Falling) || mStates.CurrentHas(StateFlags.FallingNonJump)) 
		{
			// Floors are probed only while a falling flag is set, and ceilings only while Jumping
			// or KnockedBack.
			ResolveVerticalRays(middleBottomLeft, middleBottom, verticalRayCastLength, -1f, Color.cyan);
		}

		// Cast Vertical rays upward when Jumping or Knocked Back //
		if(mStates.CurrentHas(StateFlags.Jumping) || mStates.CurrentHas(StateFlags.KnockedBack)) 
		{
			ResolveVerticalRays(middleTopLeft, middleTop, verticalRayCastLength, 1f, Color.yellow);
		}
	}

	// Cast Horizontal Rays to Resolve Side Collisions //
	private void ResolveHorizontalRays(Vector2 top, Vector2 bottom, float rayLength, float xDirection, Color rayColor) 
	{
		RaycastHit2D rayCollider1 = Physics2D.Raycast(top, xDirection * Vector2.right, rayLength, layerMask);
		RaycastHit2D rayCollider2 = Physics2D.Raycast(bottom, xDirection * Vector2.right, rayLength, layerMask);
		
		Debug.DrawRay(top, xDirection * Vector2.right * rayLength, rayColor); // Draws a Debug.Line //
		Debug.DrawRay(bottom, xDirection * Vector2.right * rayLength, rayColor); // Draws a Debug.Line //

		bool hasCollider1 = false;
		bool hasCollider2 = false;

		// if the left or right (top) horizontal's raycast hit //
		if(rayCollider1.collider != null) 
		{
			hasCollider1 = true; // sets true //

			// A OneSided hit on either side ray cancels all side correction this frame, even if
			// the other ray hit a wall.
			if(rayCollider1.collider.tag == "OneSided")
			{
				return; // get out of the method if the hit object is One-Sided //
			}
		}

		// if the left or right (bottom) horizontals raycast hit //
		if(rayCollider2.collider != null) 
		{
			hasCollider2 = true; // sets true //

			if(rayCollider2.collider.tag == "OneSided")
			{
				return; // get out of the method if the hit object is One-Sided //
			}
		}

		// if the left or right (both, top and bottom) horizontals raycast hit //
		if(hasCollider1 && hasCollider2) 
		{
			// compares the top raycast's hit point x value to the bottom raycast's hit point x value //
			if(rayCollider1.point.x < rayCollider2.point.x) 
			{
				// Of two hits the one nearer the character wins. Moving left that is the larger
				// hit x, and moving right the smaller. Equal points use the top ray's collider.
				if(xDirection == -1f)
				{
					//calls the fix horizontal position method then passes in the rayCollider2's collider //
					FixHorizontalPosition(rayCollider2.collider, xDirection); // Handles Upward Slopes //
				}
				
				else 
				{
					//calls the fix horizontal position method then passes in the rayCollider1's collider //
					FixHorizontalPosition(rayCollider1.collider, xDirection); // Handles Downward Slopes //
				}
			}

			// compares the top raycast's hit point x value to the bottom raycast's hit point x value //
			else if(rayCollider1.point.x > rayCollider2.point.x) 
			{
				if(xDirection == -1f)
				{
					//calls the fix horizontal position method then passes in the rayCollider1's collider //
					FixHorizontalPosition(rayCollider1.collider, xDirection); // Handles Downward Slopes //
				}
				
				else 
				{
					//calls the fix horizontal position method then passes in the rayCollider2's collider //
					FixHorizontalPosition(rayCollider2.collider, xDirection); // Handles Upward Slopes //
				}
			}

			else 
			{
				//calls the fix horizontal position method then passes in the rayCollider1's collider //
				FixHorizontalPosition(rayCollider1.collider, xDirection);
			}
		}

		// if the top right or left horizontals raycast only hit //
		else if(hasCollider1 && !hasCollider2) 
		{
			//calls the fix horizontal position method then passes in the rayCollider1's collider //
			FixHorizontalPosition(rayCollider1.collider, xDirection);
		}

		// if the bottom right or left horizontals raycast only hit //
		else if(!hasCollider1 && hasCollider2)
		{
			//calls the fix horizontal position method then passes in the rayCollider2's collider //
			FixHorizontalPosition(rayCollider2.collider, xDirection);
		}
	}

	// Cast Vertical Rays to Resolve Up and Down Collisions //
	private void ResolveVerticalRays(Vector2 left, Vector2 right, float rayLength, float yDirection, Color rayColor) 
	{
		RaycastHit2D rayCollider1 = Physics2D.Raycast(left, yDirection * Vector2.up, rayLength, layerMask);
		RaycastHit2D rayCollider2 = Physics2D.Raycast(right, yDirection * Vector2.up, rayLength, layerMask);

		Debug.DrawRay(left, yDirection * Vector2.up * rayLength, rayColor); // Draws a Debug.Line //
		Debug.DrawRay(right, yDirection * Vector2.up * rayLength, rayColor); // Draws a Debug.Line //
		
		bool hasCollider1 = false;
		bool hasCollider2 = false;

		// if the (left) vertical's raycast hit //
		if(rayCollider1.collider != null) 
		{
			hasCollider1 = true; // sets true //

			// OneSided colliders are skipped only on the upward cast, so they can be jumped
			// through from below but landed on from above.
			if(rayCollider1.collider.tag == "OneSided" && yDirection == 1f)
			{
				return; // get out of the method if the hit object is One-Sided //
			}
		}

		// if the (right) vertical's raycast hit //
		if(rayCollider2.collider != null) 
		{
			hasCollider2 = true; // sets true //

			if(rayCollider2.collider.tag == "OneSided" && yDirection == 1f)
			{
				return; // get out of the method if the hit object is One-Sided //
			}
		}

		// if both (left and right) verticals' raycast hit //
		if(hasCollider1 && hasCollider2) 
		{
			// compares the left raycast's hit point y value to the right raycast's hit point y value //
			if(rayCollider1.point.y < rayCollider2.point.y) 
			{
				//if the collider is "down"/vertical //
				if(yDirection == -1f) 
				{
					// Falling, the higher of two hits is used; rising, the lower one. Either way
					// it is the surface nearer the character. Landing turns the ground check on
					// and gravity off.
					mGravity.EnableGroundCheck();
					mGravity.DisableGravity();

					//calls the fix vertical position method then passes in the rayCollider2's collider because the player is hitting downward //
					FixVerticalPosition(rayCollider2.collider, yDirection);
				}

				// else if the collider is "up"/vertical //
				else 
				{
					// A ceiling hit ends the jump or the knockback's rise. Clearing Jumping and
					// KnockedBack and setting Falling makes the next frame probe the floor instead.
					mStates.Remove(StateFlags.Jumping);
					mStates.Remove(StateFlags.KnockedBack);
					mStates.Add(StateFlags.Falling);
					
					//calls the fix vertical position method then passes in the rayCollider1's collider because the player is hitting upward //
					FixVerticalPosition(rayCollider1.collider, yDirection);
				}
			}

			// compares the left raycast's hit point y value to the right raycast's hit point y value //
			else if(rayCollider1.point.y > rayCollider2.point.y) 
			{ 
				//if the collider is "down"/vertical //
				if(yDirection == -1f) 
				{
					mGravity.EnableGroundCheck();
					mGravity.DisableGravity();

					//calls the fix vertical position method then passes in the rayCollider1's collider because the player is hitting downward //
					FixVerticalPosition(rayCollider1.collider, yDirection);
				}

				// else if the collider is "up"/vertical //
				else 
				{
					mStates.Remove(StateFlags.Jumping);
					mStates.Remove(StateFlags.KnockedBack);
					mStates.Add(StateFlags.Falling);
					
					//calls the fix vertical position method then passes in the rayCollider2's collider because the player is hitting upward //
					FixVerticalPosition(rayCollider2.collider, yDirection);
				}
			}

			else
			{
				//if the collider is "down"/vertical //
				if(yDirection == -1f) 
				{
					mGravity.EnableGroundCheck();
					mGravity.DisableGravity();
				}

				// else if the collider is "up"/vertical //
				else 
				{	
					mStates.Remove(StateFlags.Jumping);
					mStates.Remove(StateFlags.KnockedBack);
					mStates.Add(StateFlags.Falling);
				}

				// Equal heights use the left ray's collider in either direction.
				FixVerticalPosition(rayCollider1.collider, yDirection);
			}
		}

		// if only the left vertical raycast hit //
		else if(hasCollider1 && !hasCollider2) 
		{
			if(yDirection == -1f) 
			{
				mGravity.EnableGroundCheck();
				mGravity.DisableGravity();
			}

			// else if the collider is "up"/vertical //
			else 
			{
				mStates.Remove(StateFlags.Jumping);
				mStates.Remove(StateFlags.KnockedBack);
				mStates.Add(StateFlags.Falling);
			}

			//calls the fix vertical position method then passes in the rayCollider1's collider //
			FixVerticalPosition(rayCollider1.collider, yDirection);
		}

		// if only the right vertical raycast hit //
		else if(!hasCollider1 && hasCollider2)
		{
			if(yDirection == -1f) 
			{
				mGravity.EnableGroundCheck();
				mGravity.DisableGravity();
			}

			// else if the collider is "up"/vertical //
			else 
			{
				mStates.Remove(StateFlags.Jumping);
				mStates.Remove(StateFlags.KnockedBack);
				mStates.Add(StateFlags.Falling);
			}
			
			//calls the fix vertical position method then passes in the rayCollider2's collider //
			FixVerticalPosition(rayCollider2.collider, yDirection);
		}
	}

	// Handle Final Position along the Vertical Axis //
	// Set the finalized vertical position with the moveDirection y axis offset //
	private void FixVerticalPosition(Collider2D rayCollider, float yDirection) 
	{
		// The surface comes from the collider's bounding box, not the ray hit point: its top when
		// falling (yDirection -1), its bottom when rising. A sloped or rotated collider snaps to
		// its box edge.
		float ceilingHeight = rayCollider.bounds.center.y + (rayCollider.bounds.extents.y * -yDirection);
		// Example: floor center y 0, extents.y 0.5, falling. The surface is at 0.5, and with
		// character extents.y 1 the new y is 0.5 + 1.075 = 1.575.
		mTransform.CurrentPosition = new Vector3(mTransform.CurrentPosition.x, ceilingHeight + ((mCollider2D.bounds.extents.y + 0.075f) * -yDirection));
		mTransform.CurrentVelocity = new Vector2(mTransform.CurrentVelocity.x, 0);
	}

	// Handle Final Position along the Horizontal (X) Axis //
	// Set the finalized horizontal (x) position with the moveDirection x axis offset //
	private void FixHorizontalPosition(Collider2D rayCollider, float xDirection) 
	{
		// Moving right, the box's left edge is used. Example: center x 10, extents.x 0.5,
		// character extents.x 0.4. The wall is at 9.5 and the new x is 9.5 - 0.475 = 9.025.
		float wallLocation = rayCollider.bounds.center.x + (rayCollider.bounds.extents.x * -xDirection);
		mTransform.CurrentPosition = new Vector3(wallLocation + ((mCollider2D.bounds.extents.x + 0.075f) * -xDirection), mTransform.CurrentPosition.y); 
		mTransform.CurrentVelocity = new Vector2(0, mTransform.CurrentVelocity.y);
	}
}

/*
 * Applies gravity to a Transform2D's velocity, and detects ground while gravity is off. With
 * gravity on, Update adds downward acceleration, caps the fall speed and clears OnGround; with
 * gravity off and the ground check on, two short downward rays under the collider's bottom corners
 * look for the "Ground" layer, setting OnGround on a hit and turning gravity back on when both
 * miss. With both switched off, Update does nothing. Jump and Climber toggle the two switches to
 * pick the mode.
 */
using UnityEngine;

public class Gravity : MonoBehaviour
{
    [SerializeField]
    private float strength;

    [SerializeField]
    private float terminalVelocity;

    // helper classes
    private Transform2D mTransform;
    private Collider2D mCollider2D;
    private States mStates;

    // conditions
    private bool isGravityEnabled;
    private bool isGroundCheckEnabled;

    // scalers
    [SerializeField]
    private float gravityScale = 1f;

    public bool IsGravityEnabled { get { return isGravityEnabled; } }
    public float GravityScale
    {
        get { return gravityScale; }
        set { gravityScale = value; }
    }

    public void Awake()
    {
        mTransform = GetComponent<Transform2D>();
        mCollider2D = GetComponent<Collider2D>();
        mStates = GetComponent<States>();

        EnableGravity();
        EnableGroundCheck();
    }

    public void Update()
    {
        if (!isGravityEnabled && isGroundCheckEnabled)
        {
            float groundCheckRayLength = 0.25f;
            // Each origin sits 0.15 units inside a bottom corner: a collider centred at x=0 with
            // half-width 0.5 casts at x=0.35 and x=-0.35, each ray reaching 0.25 below the bottom
            // edge.
            Vector2 rayOrigin1 = new Vector2(mTransform.CurrentPosition.x + mCollider2D.bounds.extents.x - 0.15f, mTransform.CurrentPosition.y - mCollider2D.bounds.extents.y);
            Vector2 rayOrigin2 = new Vector2(mTransform.CurrentPosition.x - mCollider2D.bounds.extents.x + 0.15f, mTransform.CurrentPosition.y - mCollider2D.bounds.extents.y);

            RaycastHit2D hit1 = Physics2D.Raycast(rayOrigin2, -Vector2.up, groundCheckRayLength, 1 << LayerMask.NameToLayer("Ground"));
            RaycastHit2D hit2 = Physics2D.Raycast(rayOrigin1, -Vector2.up, groundCheckRayLength, 1 << LayerMask.NameToLayer("Ground"));

            Debug.DrawRay(rayOrigin2, -Vector2.up * groundCheckRayLength, Color.red);
            Debug.DrawRay(rayOrigin1, -Vector2.up * groundCheckRayLength, Color.red);

            if (hit1.collider == null && hit2.collider == null)
            {
                DisableGroundCheck();
                EnableGravity();
            }

            if (hit1.collider != null || hit2.collider != null)
            {
                mStates.Add(StateFlags.OnGround);
            }
        }
        else if (isGravityEnabled)
        {
            Vector2 currentVelocity = mTransform.CurrentVelocity;

            // gravityScale multiplies both the acceleration and the fall-speed cap.
            currentVelocity.y += -(strength * EnhancedTime.DeltaTimeScaled) * gravityScale;

            if (currentVelocity.y < -terminalVelocity * gravityScale)
            {
                currentVelocity.y = -terminalVelocity * gravityScale;
            }

            mTransform.CurrentVelocity = currentVelocity;

            mStates.Remove(StateFlags.OnGround);
        }
    }

    public void EnableGravity()
    {
        isGravityEnabled = true;
    }

    public void DisableGravity()
    {
        isGravityEnabled = false;
    }

    public void DisableGroundCheck()
    {
        isGroundCheckEnabled = false;
    }

    public void EnableGroundCheck()
    {
        isGroundCheckEnabled = true;
    }
}

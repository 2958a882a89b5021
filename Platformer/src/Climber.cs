/*
 * Lets a character climb surfaces on the "Climbable" layer. Each frame Update casts a short ray to
 * the right to find vines, offers the up arrow when a climb could start, and ends a climb when
 * Jumping, Stunned, Attacking, Hurting or KnockedBack appear or the vines run out. StartClimbing
 * and CancelClimbing switch the shared Climbing state flag and the arrows, SetDirection picks a
 * direction from an angle, and MovePlayer turns that direction into velocity on the Transform2D.
 * With choppyClimbing on, climbing alternates between moving for delayBetweenPause seconds and
 * standing still for pauseTime seconds, and PauseClimbing saves the time left so the cycle can
 * resume.
 */
using UnityEngine;
using System.Collections;

public class Climber : MonoBehaviour
{
    /// <summary>
    /// Update overwrites this every frame, so a value set through AllowedToClimb lasts only until
    /// the next Update.
    /// </summary>
    [HideInInspector]
    public bool allowedToClimb = false;

    public string climbingAnimation;

    public float climbingSpeed;
    float originalClimbingSpeed;
    public bool choppyClimbing = false;
    bool climbingPaused = false;
    public float delayBetweenPause;
    public float pauseTime;
    public float latchOnDelay;

    private bool overVines = false;
    private bool climbing = false;
    private bool moving = false;
    private bool restrictedClimbing = false;

    Vector2 direction;

    float angleOfMovement;

    bool vinesAbovePlayer;

    // movement functions
    States mStates;
    Transform2D mTransform;
    Collider2D mCollider;
    Gravity mGravity;

    // arrows anounicing climbing
    AEAnimationControllerTk2d animator;
    GameObject upArrow;
    GameObject downArrow;
    tk2dSprite upArrowSprite;
    tk2dSprite downArrowSprite;

    // variables relevant to dashing and jumping off of vines
    Vector2 currentJSDist;

    // jumping off vine climbing sections
    public bool allowAlternateJumping = false;
    public float preDashDelay;
    public float postDashDelay;
    float maxJSDist = 3.5f;
    public float climbDirections = 8;
    public bool allowClimbingSlow = false;
    public int numOfFinalFramesToBeSlowed;

    Vector2 currentClimbVelocity;

    /// <summary>
    /// Absolute times on the EnhancedTime clock: delayPauseTimer is when the current climbing
    /// stretch ends, pauseTimer when the current pause ends.
    /// </summary>
    float delayPauseTimer;
    float pauseTimer;
    float latchOnTimer;
    /// <summary>
    /// Seconds left on whichever phase timer was running when PauseClimbing ran; zero means there
    /// is nothing to restore.
    /// </summary>
    float timeLeftOnTimer;

    /// <summary>
    /// Extra height above the collider's top edge where the upward vine probe starts.
    /// </summary>
    public float vineCheckUpRayOffset;

    public bool Climbing
    {
        get { return climbing; }
        set { climbing = value; }
    }

    public Vector2 Direction
    {
        get { return direction; }
        set { direction = value; }
    }

    public bool AllowedToClimb
    {
        get { return allowedToClimb; }
        set { allowedToClimb = value; }
    }

    void Start()
    {
        mStates = GetComponent<States>();
        mTransform = GetComponent<Transform2D>();
        mCollider = GetComponent<BoxCollider2D>();
        mGravity = GetComponent<Gravity>();
        animator = GetComponentInChildren<AEAnimationControllerTk2d>();

        upArrow = GameObject.Find("UpArrow");
        downArrow = GameObject.Find("DownArrow");

        upArrowSprite = upArrow.GetComponent<tk2dSprite>();
        downArrowSprite = downArrow.GetComponent<tk2dSprite>();

        HideUpArrow();
        HideDownArrow();

        // Kept so MovePlayer can restore climbingSpeed when a pause ends.
        originalClimbingSpeed = climbingSpeed;
    }

    public void StartClimbing()
    {
        mStates.Add(StateFlags.Climbing);
        mStates.Remove(StateFlags.InAir);

        climbing = true;
        moving = true;

        HideUpArrow();
        upArrow.collider.enabled = false;

        ShowDownArrow();

        climbingPaused = false;

        // The phase timers restart from the frame start, so a choppy cycle always opens with a
        // full climbing stretch.
        delayPauseTimer = EnhancedTime.TimeAtBeginningOfFrame + delayBetweenPause;
        pauseTimer = EnhancedTime.TimeAtBeginningOfFrame + pauseTime;
        latchOnTimer = EnhancedTime.TimeAtBeginningOfFrame + latchOnDelay;

        // Latching on in mid-air blocks CanJump for latchOnDelay seconds, and while CanJump is
        // missing Update holds the character still instead of moving it.
        if (!mStates.CurrentHas(StateFlags.OnGround))
        {
            StartCoroutine("LatchOnDelay");
        }

        if (climbingAnimation != string.Empty)
        {
            animator.Play(climbingAnimation, false, true, true);
        }
    }

    /// <summary>
    /// Only the flag, the field and the down arrow change here; velocity and moving keep their
    /// values, and while Update stops disabling gravity once the flag is gone, nothing here turns
    /// it back on.
    /// </summary>
    public void CancelClimbing()
    {
        mStates.Remove(StateFlags.Climbing);
        climbing = false;

        HideDownArrow();
    }

    void Update()
    {
        // Repeated every frame because other components, such as Jump, can re-enable the ground
        // check.
        if (mStates.CurrentHas(StateFlags.Climbing))
        {
            mGravity.DisableGravity();
            mGravity.DisableGroundCheck();
        }

        // Any of these states both blocks a new climb and ends the current one; without them,
        // climbing is allowed again on the same frame.
        if (mStates.CurrentHas(StateFlags.Jumping) || mStates.CurrentHas(StateFlags.Stunned) || mStates.CurrentHas(StateFlags.Attacking) || mStates.CurrentHas(StateFlags.Hurting) || mStates.CurrentHas(StateFlags.KnockedBack))
        {
            allowedToClimb = false;
            if (mStates.CurrentHas(StateFlags.Climbing))
            {
                CancelClimbing();
            }
        }
        else
        {
            allowedToClimb = true;
        }

        // One-unit ray to the right from the transform's position; a miss clears overVines even
        // mid-climb, which leads to CancelClimbing below when climbing is allowed.
        RaycastHit2D overVinesHit = Physics2D.Raycast(transform.position, Vector2.right, 1f, 1 << LayerMask.NameToLayer("Climbable"));

        if (overVinesHit.collider != null)
        {
            // The arrow is offered only when not already climbing, and overVines is not updated
            // here during a climb.
            if (!climbing)
            {
                overVines = true;
                ShowUpArrow();
                upArrow.collider.enabled = true;
            }
        }
        else if (overVinesHit.collider == null)
        {
            overVines = false;
            HideUpArrow();
            upArrow.collider.enabled = false;
        }

        if (!allowedToClimb) { return; }

        if (mStates.CurrentHas(StateFlags.Climbing))
        {
            if (overVines)
            {
                // A probe 0.5 units long starting vineCheckUpRayOffset above the collider's top;
                // no hit means the character is at the top of the vines.
                Vector2 upOrigin = new Vector2(mCollider.transform.position.x, mCollider.transform.position.y + mCollider.bounds.extents.y + vineCheckUpRayOffset);
                RaycastHit2D checkUpHit = Physics2D.Raycast(upOrigin, Vector2.up, 0.5f, 1 << LayerMask.NameToLayer("Climbable"));

                Debug.DrawRay(upOrigin, Vector2.up * 0.5f, Color.green);

                if (checkUpHit.collider == null)
                {
                    vinesAbovePlayer = false;
                    // At the top, upward parts are dropped: up becomes zero, (1,1) becomes right
                    // and (-1,1) becomes left, so the character can still move sideways along the
                    // top edge.
                    if (Direction == Vector2.up)
                    {
                        Direction = Vector2.zero;
                    }
                    if (Direction == Vector2.one)
                    {
                        Direction = Vector2.right;
                    }

                    if (Direction == new Vector2(-1, 1))
                    {
                        Direction = -Vector2.right;
                    }
                }
                else if (checkUpHit.collider != null)
                {
                    vinesAbovePlayer = true;
                }

                // Without CanJump (during LatchOnDelay), Jumping is cleared first so that
                // StopMovementClimbing really zeroes velocity.
                if (moving && mStates.CurrentHas(StateFlags.CanJump))
                {
                    MovePlayer();
                }
                else if (!mStates.CurrentHas(StateFlags.CanJump))
                {
                    mStates.Remove(StateFlags.Jumping);
                    StopMovementClimbing();
                }
            }
            else if (!overVines)
            {
                CancelClimbing();
            }
        }

        // Jumping while climbing ends the climb unless allowAlternateJumping is set, in which case
        // Dash runs instead. Holding straight down (0,-1) always drops off: movement stops,
        // Jumping is swapped for FallingNonJump and the climb ends.
        if (mStates.CurrentHas(StateFlags.Jumping) && mStates.CurrentHas(StateFlags.Climbing))
        {
            if (!allowAlternateJumping)
            {
                CancelClimbing();
            }
            else if (allowAlternateJumping)
            {
                Dash();
            }

            if (Direction == -Vector2.up)
            {
                StopMovementClimbing();
                mStates.Remove(StateFlags.Jumping);
                mStates.Add(StateFlags.FallingNonJump);
                CancelClimbing();
            }
        }

        // Neither climbing nor grounded counts as off the vines; the repeated cancel only clears
        // flags and hides the down arrow.
        if (!mStates.CurrentHas(StateFlags.Climbing) && !mStates.CurrentHas(StateFlags.OnGround))
        {
            CancelClimbing();
        }
    }

    /// <summary>
    /// WaitForSeconds follows Unity's scaled time, so a slowed time scale lengthens the latch-on
    /// block.
    /// </summary>
    IEnumerator LatchOnDelay()
    {
        mStates.Remove(StateFlags.CanJump);
        yield return new WaitForSeconds(latchOnDelay);
        mStates.Add(StateFlags.CanJump);
    }

    /// <summary>
    /// The clamp keeps diagonals no faster than straight lines: direction (1,1) at speed 2 gives
    /// (2,2), length about 2.83, scaled back to about (1.41,1.41).
    /// </summary>
    void MovePlayer()
    {
        // Restarts the climbing clip if PauseClimbing paused it.
        if (climbingAnimation != string.Empty)
        {
            if (!animator.IsClipPlaying(climbingAnimation))
            {
                animator.Resume();
            }
        }

        currentClimbVelocity = direction * climbingSpeed;

        currentClimbVelocity = Vector2.ClampMagnitude(currentClimbVelocity, climbingSpeed);

        mTransform.CurrentVelocity = currentClimbVelocity;

        // In the paused phase velocity is zeroed, the end of the next climbing stretch keeps
        // moving forward, and the phase flips once pauseTimer passes; the climbing phase does the
        // same against delayPauseTimer. StopMovementClimbing also clears moving, so the paused
        // phase only advances while SetDirection keeps setting moving again.
        if (choppyClimbing)
        {
            if (climbingPaused)
            {
                StopMovementClimbing();

                delayPauseTimer = EnhancedTime.TimeAtBeginningOfFrame + delayBetweenPause;

                climbingSpeed = originalClimbingSpeed;

                // A remainder saved by PauseClimbing replaces the fresh timer once, so an
                // interrupted pause continues with the time it had left.
                if (timeLeftOnTimer > 0)
                {
                    pauseTimer = EnhancedTime.TimeAtBeginningOfFrame + timeLeftOnTimer;
                    timeLeftOnTimer = 0;
                }

                if (EnhancedTime.TimeAtBeginningOfFrame > pauseTimer)
                {
                    climbingPaused = false;
                }
            }
            else if (!climbingPaused)
            {
                pauseTimer = EnhancedTime.TimeAtBeginningOfFrame + pauseTime;

                if (timeLeftOnTimer > 0)
                {
                    // Same as above for an interrupted climbing stretch.
                    delayPauseTimer = EnhancedTime.TimeAtBeginningOfFrame + timeLeftOnTimer;
                    timeLeftOnTimer = 0;
                }

                if (EnhancedTime.TimeAtBeginningOfFrame > delayPauseTimer)
                {
                    climbingPaused = true;
                }
            }
        }
    }

    /// <summary>
    /// Freezes movement and the clip and saves the active phase's remaining time; pausing 0.3 s
    /// before pauseTimer runs out stores 0.3, which MovePlayer adds back onto the frame time on
    /// resuming.
    /// </summary>
    public void PauseClimbing()
    {
        StopMovementClimbing();

        if (climbingPaused)
        {
            timeLeftOnTimer = pauseTimer - EnhancedTime.TimeAtBeginningOfFrame;
        }
        else if (!climbingPaused)
        {
            timeLeftOnTimer = delayPauseTimer - EnhancedTime.TimeAtBeginningOfFrame;
        }

        if (climbingAnimation != string.Empty)
        {
            if (animator.IsClipPlaying(climbingAnimation))
            {
                animator.Pause();
            }
        }
    }

    /// <summary>
    /// Clears moving in every case, so Update stops calling MovePlayer until SetDirection or
    /// StartClimbing sets it again.
    /// </summary>
    public void StopMovementClimbing()
    {
        if (!mStates.CurrentHas(StateFlags.Jumping) && mStates.CurrentHas(StateFlags.Climbing)) //we don't want to halt movement if the player is about to jump off the vine.
        {
            mTransform.CurrentVelocity = Vector2.zero;
        }
        moving = false;
    }

    /// <summary>
    /// Only multiples of 45 from 0 to 315 change Direction; any other angle keeps the old direction
    /// but still sets moving. Diagonals such as (1,1) are longer than 1, which the clamp in
    /// MovePlayer corrects.
    /// </summary>
    public void SetDirection(int angle)
    {
        switch (angle)
        {
            case 0: Direction = Vector2.right; break;
            case 45: Direction = Vector2.one; break;
            case 90: Direction = Vector2.up; break;
            case 135: Direction = new Vector2(-1, 1); break;
            case 180: Direction = -Vector2.right; break;
            case 225: Direction = -Vector2.one; break;
            case 270: Direction = new Vector2(0, -1); break;
            case 315: Direction = new Vector2(1, -1); break;
            default: break;
        }

        moving = true;
    }

    void Dash()
    {
        Vector2 dashVector = Direction;
    }

    /// <summary>
    /// The arrow helpers only toggle renderers; callers switch the up arrow's collider separately.
    /// </summary>
    public void ShowUpArrow()
    {
        upArrow.renderer.enabled = true;
    }

    public void HideUpArrow()
    {
        upArrow.renderer.enabled = false;
    }

    public void ShowDownArrow()
    {
        downArrow.renderer.enabled = true;
    }

    public void HideDownArrow()
    {
        downArrow.renderer.enabled = false;
    }
}

using UnityEngine;

// controls the player's jumping
[System.Serializable]
public class Jump : MonoBehaviour
{
    // the jumps the player can perform
    [SerializeField]
    private JumpVariables[] jumpVariables;

    // current jump number not index number
    private int currentJumpCount;

    // animation names
    [SerializeField]
    private string landAnimation = string.Empty;
    [SerializeField]
    private string fallAnimation = string.Empty;
    [SerializeField]
    private string fallNonJumpAnimation = string.Empty;

    // helper classes
    private Transform2D mTransform;
    private Gravity mGravity;
    private States mStates;
    private AEAnimationControllerTk2d animator;

    // helper variables
    private float elapsedTimeJump;
    private bool continueJump;
    private float velocity;
    private float delay;

    // the gravity scale of the current jump
    private float gravityScale = 1f;

    public void Awake()
    {
        mTransform = GetComponent<Transform2D>();
        mGravity = GetComponent<Gravity>();
        mStates = GetComponent<States>();
        animator = GetComponentInChildren<AEAnimationControllerTk2d>();

        mStates.Add(StateFlags.CanJump);
    }

    public void Start()
    {
        foreach (JumpVariables jVar in jumpVariables)
        {
            Audio.RegisterSoundEffect(jVar.SoundEffect);
        }
    }

    /// <summary>
    /// Uses jumpVariables[currentJumpCount] and then advances the count, so successive presses step
    /// through the authored jumps.
    /// </summary>
    public void JumpStart()
    {
        // make sure the player has jumps authored to it
        if (jumpVariables.Length == 0) { return; }

        // if we are stunned then just return
        if (mStates.CurrentHas(StateFlags.Stunned)) { return; }

        // set the jump count to 0 if the player is on ground
        // we only want this done on the first frame the player is on ground
        if (mStates.CurrentHas(StateFlags.OnGround) && !mStates.CurrentHas(StateFlags.Jumping))
        {
            currentJumpCount = 0;
        }
        //reset back to first jump if player is climbing
        //allows us to only have one jump while climbing
        if (mStates.CurrentHas(StateFlags.Climbing))
        {
            currentJumpCount = 0;
        }

        // check if we are less than the jmup count
        if (currentJumpCount < jumpVariables.Length)
        {
            // if the jump count is the same as the index count
            // that means we have reached the end
            // so reset
            if (currentJumpCount >= jumpVariables.Length)
            {
                currentJumpCount = 0;
            }

            // if the player gets knockedback we want to make sure they can double jump
            if (mStates.CurrentHas(StateFlags.KnockedBack))
            {
                // A knocked-back player jumps with the last entry only, once the stun has ended,
                // since Stunned returns early above.
                currentJumpCount = jumpVariables.Length - 1;
            }

            // make sure we jump on ground too
            if (mStates.CurrentHas(StateFlags.InAir) && currentJumpCount <= 0)
            {
                // Leaving a ledge without jumping skips the first entry. With only one entry, no
                // jump happens in the air.
                currentJumpCount++;
            }

            // no jump left to perform
            if (currentJumpCount >= jumpVariables.Length) { return; }

            // continue with the jump
            continueJump = true;
            elapsedTimeJump = 0;

            // disable gravity and ground check
            mGravity.DisableGravity();
            mGravity.DisableGroundCheck();

            // set the states
            mStates.Add(StateFlags.Jumping);
            mStates.Add(StateFlags.InAir);

            mStates.Remove(StateFlags.Idle);
            mStates.Remove(StateFlags.OnGround);
            mStates.Remove(StateFlags.KnockedBack);

            // get the velocity and delay the player will jump with
            velocity = jumpVariables[currentJumpCount].Velocity;
            delay = jumpVariables[currentJumpCount].GravityDelay;

            // set the gravity scale properly
            if (jumpVariables[currentJumpCount].GravityScale != 0)
            {
                gravityScale = jumpVariables[currentJumpCount].GravityScale;
            }
            else
            {
                gravityScale = 1f;
            }
            mGravity.GravityScale = gravityScale;

            // play the animation
            animator.Play(jumpVariables[currentJumpCount].Animation,
                                           true, true, true);
            // Looks up the clip registered in Start by its name.
            Audio.PlaySoundEffect(jumpVariables[currentJumpCount].SoundEffect.name);

            // set the velocity
            mTransform.CurrentVelocity = new Vector2(mTransform.CurrentVelocity.x,
                                                     velocity);

            // increment the count
            // this needs to be here to make sure we jump with the first jump at the 0th index
            currentJumpCount++;
        }
    }

    public void JumpRelease()
    {
        // releasing the jump early allows us to stop the player's upward velocity in mid air
        if (mStates.CurrentHas(StateFlags.Jumping))
        {
            mGravity.EnableGroundCheck();
            // Cuts the rise short; gravity resumes once Gravity sees no ground under the player.
            mTransform.CurrentVelocity = new Vector3(mTransform.CurrentVelocity.x, 0);
            continueJump = false;
        }
    }

    public void Update()
    {
        // make sure the player has jumps authrored to it
        if (jumpVariables.Length == 0) { return; }

        // need to reset the jump count when player has stopped jumping
        if (mStates.CurrentHas(StateFlags.Stunned)) { return; }
        // Refills the jumps on every frame spent grounded and not jumping.
        if (mStates.CurrentHas(StateFlags.OnGround) && !mStates.CurrentHas(StateFlags.Jumping))
        {
            currentJumpCount = 0;
        }

        // the delay on the jump is the same as the hold down
        if (continueJump && mStates.CurrentHas(StateFlags.Jumping) && elapsedTimeJump >= delay)
        {
            mGravity.EnableGroundCheck();
            continueJump = false;
        }
        else if (continueJump && mStates.CurrentHas(StateFlags.Jumping) && elapsedTimeJump < delay)
        {
            elapsedTimeJump += EnhancedTime.DeltaTimeScaled;
        }
        else if (!mStates.CurrentHas(StateFlags.Jumping) && !mStates.CurrentHas(StateFlags.Climbing))
        {
            mGravity.EnableGroundCheck();
            continueJump = false;
        }

        // player has landed on the ground
        if (mStates.CurrentHas(StateFlags.Landed))
        {
            if (landAnimation != string.Empty)
            {
                Debug.Log("Trying to play landing animation");
                animator.Play(landAnimation, false, true, true);
            }
            else
            {
                Debug.Log("Landing animation was empty");
                animator.Stop();
            }
        }

        // the player is falling without having jumped
        if (mStates.CurrentHas(StateFlags.FallingNonJump) && !mStates.CurrentHas(StateFlags.Falling) && !mStates.CurrentHas(StateFlags.Attacking) && !mStates.CurrentHas(StateFlags.Climbing))
        {
            if (fallNonJumpAnimation == string.Empty) // if we don't have a falling animation play the first jump instead
            {
                animator.Play(jumpVariables[0].Animation, false, true, true);
            }
            else
            {
                animator.Play(fallNonJumpAnimation, false, true, true);
            }
        }
        else if (mStates.CurrentHas(StateFlags.Falling) && !mStates.CurrentHas(StateFlags.Attacking)) // player is falling with a jump
        {
            if (fallAnimation == string.Empty) //no fall animation
            {
                // Without a fall animation, the first jump clip is played again only if it is
                // already playing.
                if (animator.IsClipPlaying(jumpVariables[0].Animation))
                {
                    animator.Play(jumpVariables[0].Animation, false, true, true);
                }
            }
            else
            {
                animator.Play(fallAnimation, false, true, true);
            }
        }
    }

    /// <summary>
    /// Arrays cannot grow, so the entries are copied through a List and rebuilt with one more
    /// entry.
    /// </summary>
    public void AddNewJump()
    {
        System.Collections.Generic.List<JumpVariables> tempJumpList = new System.Collections.Generic.List<JumpVariables>(jumpVariables);

        // add a new one
        tempJumpList.Add(new JumpVariables());

        // make a new array with list size
        jumpVariables = new JumpVariables[tempJumpList.Count];

        // just put the original values into the array
        jumpVariables = tempJumpList.ToArray();
    }

    /// <summary>
    /// An index outside the array makes List.RemoveAt throw ArgumentOutOfRangeException.
    /// </summary>
    public void RemoveJump(int index)
    {
        System.Collections.Generic.List<JumpVariables> tempJumpList = new System.Collections.Generic.List<JumpVariables>(jumpVariables);

        // remove jumpVariable at index
        tempJumpList.RemoveAt(index);

        // make a new array with list size
        jumpVariables = new JumpVariables[tempJumpList.Count];

        // just put the original values into the array
        jumpVariables = tempJumpList.ToArray();
    }

    public JumpVariables[] JumpVariables
    {
        get { return jumpVariables; }
        set { jumpVariables = value; }
    }

    public int CurrentJumpCount
    {
        get { return currentJumpCount; }
        set { currentJumpCount = value; }
    }
}

/*
 * Turns damage events from Health into knockback. Fire sets velocity from the event's values plus
 * the extra velocities, multiplying the horizontal part by the attack direction, and adds Stunned
 * and KnockedBack. Update clears Stunned once stunDuration has passed since the hit; only after
 * that, once on the ground, it zeroes horizontal velocity and clears KnockedBack.
 */
using UnityEngine;

// handles movement for when a player is knocked backwards
public class Knockback : MonoBehaviour
{
    [SerializeField]
    private float extraVerticalVelocity;

    [SerializeField]
    private float extraHorizontalVelocity;

    [SerializeField]
    private float stunDuration;

    // holds the time the stuns starts at
    private float startTime;

    // cached transform2d
    private Transform2D mTransform;

    private States mState;

    private Health mHealth;

    public float ExtraHorizontalVelocity
    {
        get { return extraHorizontalVelocity; }
        set { extraHorizontalVelocity = value; }
    }

    public float ExtraVerticallVelocity
    {
        get { return extraVerticalVelocity; }
        set { extraVerticalVelocity = value; }
    }

    public void Awake()
    {
        mTransform = GetComponent<Transform2D>();
        mState = GetComponent<States>();
        mHealth = GetComponent<Health>();

        mHealth.OnTakeDamageEvent += Fire;
    }

    public void Update()
    {
        if (mState.CurrentHas(StateFlags.Stunned))
        {
            if (EnhancedTime.TimeAtBeginningOfFrame - startTime > stunDuration)
            {
                mState.Remove(StateFlags.Stunned);
            }
        }
        else if (mState.CurrentHas(StateFlags.OnGround) && !mState.CurrentHas(StateFlags.Stunned) && mState.CurrentHas(StateFlags.KnockedBack))
        {
            mTransform.CurrentVelocity = new Vector2(0, mTransform.CurrentVelocity.y);
            mState.Remove(StateFlags.KnockedBack);
        }
    }

    // sets the velocity of the transform2d
    public void Fire(object sender, DamageEventArgs eventArgs)
    {
        SetStunDuration(eventArgs.StunDuration);

        // Horizontal 3 plus extra 1 with direction -1 gives x = -4; vertical 5 plus extra 2 gives
        // y = 7.
        mTransform.CurrentVelocity = new Vector2((eventArgs.HorizontalVelocity + extraHorizontalVelocity) * eventArgs.AttackDirection, eventArgs.VerticalVelocity + extraVerticalVelocity);
        mState.Add(StateFlags.Stunned);
        mState.Add(StateFlags.KnockedBack);
    }

    // sets the stun duration of the player
    public void SetStunDuration(float duration)
    {
        // Each hit overwrites the serialized stunDuration and restarts the stun clock.
        startTime = EnhancedTime.TimeAtBeginningOfFrame;
        stunDuration = duration;
    }
}

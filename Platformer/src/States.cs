using UnityEngine;

/// <summary>
/// The state flags a character carries; several hold at once.
/// </summary>
[System.Flags]
public enum StateFlags
{
	None = 0,
	OnGround = 1 << 0, InAir = 1 << 1, Jumping = 1 << 2, Falling = 1 << 3, FallingNonJump = 1 << 4,
	Landed = 1 << 5, Idle = 1 << 6, Running = 1 << 7, Climbing = 1 << 8, CanJump = 1 << 9,
	Stunned = 1 << 10, KnockedBack = 1 << 11, Attacking = 1 << 12, Hurting = 1 << 13, Charging = 1 << 14,
}

/// <summary>
/// Holds the character's current flags. A change takes effect at once, so another component can
/// add flags from its own Awake.
/// </summary>
public class States : MonoBehaviour
{
	private StateFlags current;

	public StateFlags Current { get { return current; } }

	public void Add(StateFlags flag) { current |= flag; }

	public void Remove(StateFlags flag) { current &= ~flag; }

	public bool CurrentHas(StateFlags flag) { return (current & flag) == flag; }
}

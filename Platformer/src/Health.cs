using UnityEngine;

/// <summary>
/// What a hit carries: its damage, the side it came from (+1 or -1) and the knockback it gives.
/// </summary>
public class DamageEventArgs : System.EventArgs
{
	public float DamageAmount { get; set; }
	public int AttackDirection { get; set; }
	public float HorizontalVelocity { get; set; }
	public float VerticalVelocity { get; set; }
	public float StunDuration { get; set; }
}

/// <summary>
/// A component that reacts to the hits its GameObject takes.
/// </summary>
public interface ReactToDamage
{
	void React(DamageEventArgs damageEventArgs);
	bool IsHurt { get; set; }
}

/// <summary>
/// Takes hits: raises OnTakeDamageEvent and hands the same hit to every ReactToDamage on the
/// GameObject.
/// </summary>
public class Health : MonoBehaviour
{
	public event System.EventHandler<DamageEventArgs> OnTakeDamageEvent;

	public void TakeDamage(DamageEventArgs damage)
	{
		if (OnTakeDamageEvent != null)
		{
			OnTakeDamageEvent(this, damage);
		}
		foreach (ReactToDamage reaction in gameObject.GetComponents<ReactToDamage>())
		{
			reaction.React(damage);
		}
	}
}

/// <summary>
/// A playable character.
/// </summary>
public enum CharacterName { }

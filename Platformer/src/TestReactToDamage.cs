/*
 * Writes every field of an incoming damage event to the Unity console, and keeps a hurt flag that
 * React leaves unchanged.
 */
using UnityEngine;

public class TestReactToDamage : MonoBehaviour, ReactToDamage {

    /// <summary>
    /// Starts false and changes only through the IsHurt setter.
    /// </summary>
    bool hurt = false;

    public void React(DamageEventArgs damageEventArgs)
    {
        Debug.Log("REACT TO DAMAGE");
        Debug.Log("Damage: " + damageEventArgs.DamageAmount);
        Debug.Log("Facing: " + damageEventArgs.AttackDirection);
        Debug.Log("KB Horz: " + damageEventArgs.HorizontalVelocity);
        Debug.Log("KB Vert: " + damageEventArgs.VerticalVelocity);
        Debug.Log("Stun Dur: " + damageEventArgs.StunDuration);
    }

    public bool IsHurt
    {
        get
        {
            return hurt;
        }

        set
        {
            hurt = value;
        }
    }
}

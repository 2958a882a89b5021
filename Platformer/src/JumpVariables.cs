/*
 * Serializable set of jump settings that Unity shows in the inspector: gravity delay, velocity,
 * gravity scale, animation name and sound clip.
 */
using UnityEngine;

[System.Serializable]
public struct JumpVariables {
    [SerializeField]
    public float GravityDelay;
    [SerializeField]
    public float Velocity;
    [SerializeField]
    public float GravityScale;
    [SerializeField]
    public string Animation;
    [SerializeField]
    public AudioClip SoundEffect;
}

// Stand-in for 2D Toolkit's sprite component: only GetBounds, the sprite's size, which the scene sets.
using UnityEngine;

public class tk2dSprite : Component
{
    [SerializeField] Vector3 size = Vector3.one;

    public Bounds GetBounds() { return new Bounds(Vector3.zero, size); }
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The world theme a tile, prop or prefab folder belongs to.
/// </summary>
public enum Theme { None, Forest }

/// <summary>
/// Its number names a prefab folder.
/// </summary>
public enum Variant : byte { }

/// <summary>
/// Its name is the prefab name.
/// </summary>
public enum TileClassification { Top }

public enum TileType { Checkpoint, Collectable, Terrain, Hazard, KnockOnDrip, SkiParticle }

/// <summary>
/// What a ground tile is: the theme it belongs to.
/// </summary>
public class TileInfo : MonoBehaviour
{
	[SerializeField] private Theme worldAssociation = Theme.None;

	public Theme WorldAssociation
	{
		get { return worldAssociation; }
		set { worldAssociation = value; }
	}
}

/// <summary>
/// Links a tile to its neighbours on the same row: Left at one tile width to -x, Right at +x.
/// </summary>
public class AdjacentTiles : MonoBehaviour
{
	public AdjacentTiles Left { get; private set; }
	public AdjacentTiles Right { get; private set; }

	void Start()
	{
		SeekAdjacent();
	}

	/// <summary>
	/// Finds the neighbours from the tiles in the scene; a missing one is null.
	/// </summary>
	public void SeekAdjacent()
	{
		Left = null;
		Right = null;
		Vector3 here = transform.position;
		float width = Mathf.Abs(transform.lossyScale.x);
		foreach (AdjacentTiles other in Object.FindObjectsOfType<AdjacentTiles>())
		{
			Vector3 there = other.transform.position;
			if (other == this || Mathf.Abs(there.y - here.y) > 0.01f)
			{
				continue;
			}
			if (Mathf.Abs(there.x - (here.x - width)) < 0.01f)
			{
				Left = other;
			}
			else if (Mathf.Abs(there.x - (here.x + width)) < 0.01f)
			{
				Right = other;
			}
		}
	}
}

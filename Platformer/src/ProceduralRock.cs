/*
 * Scatters randomly chosen rock prefabs along the Ground runs whose theme matches this
 * generator's, using the same walk as the bush generator. Generate seeds Unity's random generator,
 * gathers runs through ProceduralBuilder and recreates the named root. Randomize picks a prefab at
 * each step, SetupPlacement positions the copy, and the walk advances by Padding.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public struct ProceduralPrefab
{
	[SerializeField] GameObject prefab;
	[SerializeField] float probability;
	
	[SerializeField] Theme world;

	public GameObject Prefab { get { return prefab; } set { prefab = value; } }
	public float Probability { get { return probability; } set { probability = value; } }
}

public class ProceduralRockGenerator : MonoBehaviour 
{
	[SerializeField] int randomSeed;
	[SerializeField] ProceduralPrefab [] prefabs = new ProceduralPrefab[0];
	[SerializeField] Vector2 xOffset = Vector2.zero;
	[SerializeField] Vector2 yOffset = Vector2.zero;
	[SerializeField] Vector2 rotationOffset = Vector2.zero;
	[SerializeField] Vector2 padding = Vector2.zero;
	[SerializeField] Theme worldAssociation = Theme.None;

	public void Generate()
	{
		Random.seed = randomSeed;
		List<List<AdjacentTiles>> segments = ProceduralBuilder.GatherSegments();

		GameObject root = FindRoot();
		foreach(List<AdjacentTiles> segment in segments)
		{
			Theme assoc = segment[0].GetComponent<TileInfo>().WorldAssociation;
			if(assoc != worldAssociation)
				continue;

			Vector4 bounds = ProceduralBuilder.GetSegmentBounds(segment);

			// The walk goes from the first tile's left edge to the last tile's centre.
			float curr = bounds.x - segment[0].collider2D.bounds.extents.x;
			float end = bounds.y;
			bool isFirst = true;
			while( curr < end )
			{
				Vector2 v = new Vector2(curr, bounds.z);
				ProceduralPrefab p = Randomize(root, end, v, isFirst);
				if(p.Prefab == null)
				{
					// With Padding.x at 0 or less, an empty roll would repeat forever, so the walk ends.
					if(Padding.x <= 0) break;
					curr += Padding.x;
				}
				else
				{
					// With no padding above 0 a placed rock cannot move the walk on either.
					if(Mathf.Max(Padding.x, Padding.y) <= 0) break;
					curr += Random.Range(Padding.x, Padding.y);
				}
				isFirst = false;
			}
		}
	}

	public GameObject FindRoot()
	{
		// Destroying the old root first means each Generate call replaces the earlier rocks. The
		// fresh root is at the origin, so local and world positions agree.
		GameObject root = GameObject.Find("Procedural Generated Rocks - " + worldAssociation);
		if(root != null)
			DestroyImmediate(root);

		 return new GameObject
		{
			name = "Procedural Generated Rocks - " + worldAssociation
		};
	}

	public ProceduralPrefab Randomize(GameObject root, float maxX, Vector2 atPosition, bool isFirst)
	{
		foreach(ProceduralPrefab prefab in prefabs)
		{
			// Random.Range with integers excludes the upper bound, so rolls run from 1 to 99.
			// Earlier array entries get the first chance, and no hit returns a default with a null
			// Prefab.
			int random = Random.Range(1, 100);
			if(random <= prefab.Probability)
			{
				GameObject bush = Instantiate(prefab.Prefab) as GameObject;
				bush.SetActive(true);
				bush.name = "Procedural Bush - " + bush.name;

				SetupPlacement(bush, maxX, atPosition, root, isFirst);
				return prefab;
			}
		}	
		return default(ProceduralPrefab);
	}

	GameObject SetupPlacement(GameObject bush, float maxX, Vector2 atPosition, GameObject root, bool isFirst)
	{
		float rotation = Random.Range(rotationOffset.x, rotationOffset.y);
		float yOff = Random.Range(yOffset.x, yOffset.y);
		float xOff = Random.Range(xOffset.x, xOffset.y);

		tk2dSprite sprite = bush.GetComponent<tk2dSprite>();
		bush.transform.parent = root.transform;
		
		// Every rock, the first included, gets the xOffset. Its centre sits half a sprite width
		// right of the start point and half a sprite height above the surface.
		bush.transform.localPosition = new Vector3( atPosition.x + xOff + sprite.GetBounds().size.x / 2, atPosition.y + sprite.GetBounds().size.y/2 + yOff,11.2f);
			// A rock crossing maxX slides left by the overshoot, so its right edge lands exactly
			// on maxX.
			if(bush.transform.localPosition.x + sprite.GetBounds().size.x / 2 > maxX )
			{
				float over = (bush.transform.localPosition.x + sprite.GetBounds().size.x / 2) - maxX;
				float clip = (bush.transform.localPosition.x - over);
				bush.transform.localPosition = new Vector3(clip,  bush.transform.localPosition.y, bush.transform.localPosition.z);
			}
		// Rotation is only about z, by an angle drawn from rotationOffset.
		bush.transform.localRotation = Quaternion.Euler(0,0,rotation);

		return bush;
	}

	#region Accessors
	public int RandomSeed
	{
		get { return randomSeed; }
		set { randomSeed = value; }
	}

	public ProceduralPrefab [] Prefabs
	{
		get { return prefabs; }
		set { prefabs = value; }
	}

	public Vector2 XOffset
	{
		get { return xOffset; }
		set { xOffset = value; }
	}

	public Vector2 YOffset
	{
		get { return yOffset; }
		set { yOffset = value; }
	}

	public Vector2 RotationOffset
	{
		get { return rotationOffset; }
		set { rotationOffset = value; }
	}

	public Vector2 Padding
	{
		get { return padding; }
		set { padding = value; }
	}

	public Theme WorldAssociation
	{
		get { return worldAssociation; }
		set { worldAssociation = value; }
	}
	#endregion
}

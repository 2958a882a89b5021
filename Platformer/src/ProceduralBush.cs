/*
 * Scatters randomly chosen bush prefabs along the Ground runs whose theme matches this
 * generator's. Generate seeds Unity's random generator, gathers runs through ProceduralBuilder and
 * replaces the previous root object. It then steps across each run, where RandomizeBush rolls for
 * a prefab and SetupPlacement parents, positions and rotates the copy. The step size comes from
 * Padding.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public struct ProceduralBushPrefab
{
	[SerializeField] GameObject prefab;
	[SerializeField] float probability;
	[SerializeField] Theme world;
	[SerializeField] int size;

	public GameObject Prefab { get { return prefab; } set { prefab = value; } }
	public float Probability { get { return probability; } set { probability = value; } }
	public int Size { get { return size; } set { size = value; } }
}

public class ProceduralBushGeneration : MonoBehaviour 
{
	[SerializeField] int randomSeed;
	[SerializeField] ProceduralBushPrefab [] prefabs = new ProceduralBushPrefab[0];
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

			// The walk starts at the first tile's left edge (its centre minus half its collider
			// width) and stops at the last tile's centre.
			float curr = bounds.x - segment[0].collider2D.bounds.extents.x;
			float end = bounds.y;
			bool isFirst = true;
			while( curr < end )
			{
				Vector2 v = new Vector2(curr, bounds.z);
				ProceduralBushPrefab p = RandomizeBush(root, end, v, isFirst);
				if(p.Prefab == null)
				{
					// A fixed step after an empty roll keeps the loop advancing. If Padding.x is 0
					// or less it cannot, so the walk ends.
					if(Padding.x <= 0) break;
					curr += Padding.x;
				}
				else
				{
					// With no padding above 0 a placed bush cannot move the walk on either.
					if(Mathf.Max(Padding.x, Padding.y) <= 0) break;
					curr += Random.Range(Padding.x, Padding.y);
				}
				isFirst = false;
			}
		}
	}

	public GameObject FindRoot()
	{
		// Any earlier root of the same name is destroyed first, so regenerating replaces the
		// previous bushes rather than adding to them. The new root sits at the origin, so local
		// positions under it equal world positions.
		GameObject root = GameObject.Find("Procedural Generated Bushes - " + worldAssociation);
		if(root != null)
			DestroyImmediate(root);

		 return new GameObject
		{
			name = "Procedural Generated Bushes - " + worldAssociation
		};
	}

	public ProceduralBushPrefab RandomizeBush(GameObject root, float maxX, Vector2 atPosition, bool isFirst)
	{
		foreach(ProceduralBushPrefab prefab in prefabs)
		{
			// Prefabs are tried in array order and the first to pass its roll wins. The integer
			// roll is 1 to 99, so a Probability of 99 or more always hits and 0 never does. A
			// default struct with a null Prefab means nothing was placed.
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
		return default(ProceduralBushPrefab);
	}

	GameObject SetupPlacement(GameObject bush, float maxX, Vector2 atPosition, GameObject root, bool isFirst)
	{
		float rotation = Random.Range(rotationOffset.x, rotationOffset.y);
		float yOff = Random.Range(yOffset.x, yOffset.y);
		float xOff = Random.Range(xOffset.x, xOffset.y);

		tk2dSprite sprite = bush.GetComponent<tk2dSprite>();
		bush.transform.parent = root.transform;

		// The first bush of a run has its left edge on the start point and ignores xOffset. Its y
		// puts the sprite half its height above the surface, plus yOff.
		if(isFirst){
			bush.transform.localPosition = new Vector3( atPosition.x + sprite.GetBounds().size.x / 2, atPosition.y + sprite.GetBounds().size.y/2 + yOff,11.2f);
		}else{
			bush.transform.localPosition = new Vector3( atPosition.x + xOff + sprite.GetBounds().size.x / 2, atPosition.y + sprite.GetBounds().size.y/2 + yOff,11.2f);
			// When the right edge passes maxX, the bush moves left by the overshoot: centre 9,
			// half width 1.5 and maxX 10 give over 0.5 and centre 8.5, so the right edge lands on
			// 10.
			if(bush.transform.localPosition.x + sprite.GetBounds().size.x / 2 > maxX )
			{
				float over = (bush.transform.localPosition.x + sprite.GetBounds().size.x / 2) - maxX;
				float clip = (bush.transform.localPosition.x - over);
				bush.transform.localPosition = new Vector3(clip,  bush.transform.localPosition.y, bush.transform.localPosition.z);
			}
		}

		bush.transform.localRotation = Quaternion.Euler(0,0,rotation);

		return bush;
	}

	#region Accessors
	public int RandomSeed
	{
		get { return randomSeed; }
		set { randomSeed = value; }
	}

	public ProceduralBushPrefab [] Prefabs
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

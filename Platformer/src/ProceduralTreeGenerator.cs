/*
 * Places randomly chosen tree prefabs along the Ground runs of one theme, and does nothing while
 * the theme is None. Generate seeds Unity's random generator, gathers runs from ProceduralBuilder
 * and recreates the root. RandomizeTree rolls through the prefabs and SetupPlacement parents and
 * positions the copy; null comes back when no prefab hits.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProceduralTreeGenerator : MonoBehaviour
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
		if(worldAssociation == Theme.None)
			return;
		
		float curr = 0;
		Random.seed = randomSeed;
		List<List<AdjacentTiles>> segments = ProceduralBuilder.GatherSegments();

		GameObject root = FindRoot();
		foreach(List<AdjacentTiles> segment in segments)
		{
			Theme assoc = segment[0].GetComponent<TileInfo>().WorldAssociation;
			if(assoc != worldAssociation)
				continue;

			Vector4 bounds = ProceduralBuilder.GetSegmentBounds(segment);
			// Trees walk from the first tile's centre, not its edge, up to the last tile's centre,
			// so a run of one tile gets no tree.
			curr = bounds.x;
			while( curr < bounds.y )
			{
				GameObject randTree = RandomizeTree(root, new Vector2(curr, bounds.z));
				if(randTree == null)
				{
					// The loop only advances here if Padding.x is greater than 0; else the walk ends.
					if(Padding.x <= 0) break;
					curr += Padding.x;
					continue;
				}

				// With no padding above 0 a placed tree cannot move the walk on either.
				if(Mathf.Max(Padding.x, Padding.y) <= 0) break;
				curr += Random.Range(Padding.x, Padding.y);
			}
		}
	}

	public GameObject FindRoot()
	{
		// Removing the old root first makes regenerating replace the earlier trees.
		GameObject root = GameObject.Find("Procedural Generated Trees - " + worldAssociation);
		if(root != null)
			DestroyImmediate(root);

		 return new GameObject
		{
			name = "Procedural Generated Trees - " + worldAssociation
		};
	}

	public GameObject RandomizeTree(GameObject root, Vector2 atPosition)
	{
		foreach(ProceduralPrefab prefab in prefabs)
		{
			// The integer range 1 to 101 yields 1 to 100, so a Probability of 100 always hits.
			// Prefabs earlier in the array are tried first.
			int random = Random.Range(1, 101);
			if(random <= prefab.Probability)
			{
				GameObject tree = Instantiate(prefab.Prefab) as GameObject;
				tree.SetActive(true);
				tree.name = "Procedural Tree - " + tree.name;

				return SetupPlacement(tree, atPosition, root);
			}
		}

		return null;
	}

	GameObject SetupPlacement(GameObject tree, Vector2 atPosition, GameObject root)
	{
		float rotation = Random.Range(rotationOffset.x, rotationOffset.y);
		float yOff = Random.Range(yOffset.x, yOffset.y);
		float xOff = Random.Range(xOffset.x, xOffset.y);

		tk2dSprite sprite = tree.GetComponent<tk2dSprite>();
		tree.transform.parent = root.transform;
		// The tree's x is the step point plus xOffset, with no clamp to the run's end. Its y lifts
		// it half its sprite height above the surface, and z is fixed at 11.2.
		tree.transform.localPosition = new Vector3( atPosition.x + xOff , atPosition.y + sprite.GetBounds().size.y/2 + yOff,11.2f);
		tree.transform.localRotation = Quaternion.Euler(0,0,rotation);

		return tree;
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

/*
 * Groups the scene's tiles into horizontal runs of Ground-tagged neighbours for the procedural
 * generators. GatherSegments refreshes each tile's links, walks left and right from each new seed,
 * collects the Ground tiles it reaches and sorts every run by x. GetSegmentBounds then reads one
 * run's extent. Both lists are static and cleared on each gather, so a list returned by one call
 * is emptied by the next.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ProceduralBuilder
{	
	private static List<AdjacentTiles> closedList = new List<AdjacentTiles>();
	private static List<List<AdjacentTiles>> segments = new List<List<AdjacentTiles>>();

	/// <summary>
	/// Needs a non-empty run sorted left to right. Tiles centred at x 2 and 8, with the first at y
	/// 1 and half-height 0.5, give (2, 8, 1.5, 6).
	/// </summary>
	public static Vector4 GetSegmentBounds(List<AdjacentTiles> segment)
	{
		Vector4 bounds = new Vector3();
		bounds.x = segment[0].transform.position.x;
		bounds.y = segment[segment.Count - 1].transform.position.x; 
		bounds.z = segment[0].transform.position.y + segment[0].collider2D.bounds.extents.y;
		bounds.w = Mathf.Abs(bounds.x - bounds.y);
		return bounds;
	}

	private static void OrderTilesFromLeftToRight()
	{
		for(int s = 0; s < segments.Count; s++)
		{
			segments[s].Sort(new System.Comparison<AdjacentTiles>((AdjacentTiles a, AdjacentTiles b) => { return a.transform.position.x.CompareTo(b.transform.position.x); }));
		}
	}	

	public static List<List<AdjacentTiles>> GatherSegments()
	{
		closedList.Clear();
		segments.Clear();

		TileInfo[] tiles = Object.FindObjectsOfType<TileInfo>();
		for (int i = 0; i < tiles.Length; i++)
		{
			AdjacentTiles seedAdjacent = tiles[i].GetComponent<AdjacentTiles>();
			if(seedAdjacent == null)
				continue;

			seedAdjacent.SeekAdjacent();

			// The closed list keeps a tile that is already grouped from starting a second run. A
			// seed not tagged Ground still walks to its Ground neighbours without joining them.
			if (closedList.Contains(seedAdjacent) || seedAdjacent.GetComponent<Collider2D>() == null)
                continue;

			List<AdjacentTiles> matchingNeighbors = new List<AdjacentTiles>();
			AdjacentTiles it = null;
			TileInfo itInfo = null;

			if (seedAdjacent.tag == "Ground")
			{
				matchingNeighbors.Add(seedAdjacent);
				closedList.Add(seedAdjacent);			
			} 

			it = seedAdjacent.Left;
			if (it != null)
			{
				itInfo = it.GetComponent<TileInfo>();
			}
			while (it != null && itInfo.tag == "Ground")
			{
				if (closedList.Contains(it))
				{
					it = it.Left;
					if (it != null)
						itInfo = it.GetComponent<TileInfo>();
					continue;
				}
				
				// A tile with no collider is closed and stepped over, so the run goes on past it
				// without including it.
				if(it.GetComponent<Collider2D>() == null)
				{
					closedList.Add(it);
					it = it.Left;
					if (it != null)
						itInfo = it.GetComponent<TileInfo>();
					continue;
				}
				
				matchingNeighbors.Add(it);
				closedList.Add(it);
				it = it.Left;
				if (it != null)
				{
					itInfo = it.GetComponent<TileInfo>();
				}
			}

			it = seedAdjacent.Right;
			if (it != null)
			{
				itInfo = it.GetComponent<TileInfo>();
			}
			while (it != null && itInfo.tag == "Ground")
			{
				if (closedList.Contains(it))
				{
					it = it.Right;
					if (it != null)
						itInfo = it.GetComponent<TileInfo>();
					continue;
				}
				
				if(it.GetComponent<Collider2D>() == null)
				{
					closedList.Add(it);
					it = it.Right;
					if (it != null)
						itInfo = it.GetComponent<TileInfo>();
					continue;
				}

				matchingNeighbors.Add(it);
				closedList.Add(it);
				it = it.Right;
				if (it != null)
				{
					itInfo = it.GetComponent<TileInfo>();
				}
			}

			if (matchingNeighbors.Count > 0)
			{
				segments.Add(matchingNeighbors);
			}
		}

		OrderTilesFromLeftToRight();
		return segments;
	}
}

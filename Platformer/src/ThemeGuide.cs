/*
 * Spawns theme prefabs for tiles and keeps track of them so they can be removed together.
 * ChangeTheme dispatches on the tile type, and only Terrain and Hazard spawn anything. Each
 * spawned object goes into the list that RemoveCurrentTheme later destroys.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThemeGuide : ScriptableObject
{
	[SerializeField] Variant variant;
	[SerializeField] Theme theme = Theme.None;
	[SerializeField] List<GameObject> objects = new List<GameObject>();

	public void ChangeTheme(Theme theme, Variant variant, TileClassification classification, TileType type, Vector3 position)
	{
		switch(type)
		{
			case TileType.Checkpoint: break;
			case TileType.Collectable: break;
			case TileType.Terrain: SetTerrainTheme(theme,variant,classification,position); break;
			case TileType.Hazard: SetHazardTheme(theme,classification,position); break;
			case TileType.KnockOnDrip: break;
			case TileType.SkiParticle: break;
		}
	}

	/// <summary>
	/// Destroys every spawned object and empties the list.
	/// </summary>
	public void RemoveCurrentTheme()
	{
		for(int i = 0; i < objects.Count; i++)
		{
			Destroy(objects[i]);
		}
		objects.Clear();
	}

	void SetTerrainTheme(Theme theme, Variant variant, TileClassification classification, Vector3 position)
	{
		// The variant is cast to byte, so its folder is named by number: a variant of value 2
		// loads from .../Terrain/2/<classification>. A prefab must exist at that Resources path.
		string path = "Prefabs/Environments/"+theme.ToString()+"/Terrain/"+(byte)variant+"/"+classification.ToString();
		GameObject obj = Instantiate(Resources.Load(path)) as GameObject;
		obj.transform.position = position;
		objects.Add(obj);
	}

	void SetHazardTheme(Theme theme, TileClassification classification, Vector3 position)
	{
		string path = "Prefabs/Environments/"+theme.ToString()+"/Hazards/"+classification.ToString();
		GameObject obj = Instantiate(Resources.Load(path)) as GameObject;
		obj.transform.position = position;
		objects.Add(obj);
	}

}

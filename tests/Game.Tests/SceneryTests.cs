/*
 * Builds small tile scenes and scatter tools, runs one frame so the components start, then checks
 * ground segments, seeded prop placement, theme prefab placement, the title-to-game camera switch
 * and text shaping. Tiles come from Tile and sprite templates from Prefab. Scattered children are
 * read back through the children extension, which scans every Transform in the scene. Each test
 * relies on the Scene base for an empty scene, so lookups by name or tag find only that test's
 * objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs P6-P9: prop scatter, theme tiles, camera switch, Arabic text.</summary>
public class SceneryTests : Scene
{
    /// <summary>
    /// Makes a tile at (x, y), tagged Ground by default, that carries its theme in TileInfo and has
    /// an AdjacentTiles component. The collider is optional so a test can leave a gap in the
    /// physical row while keeping the tile.
    /// </summary>
    static GameObject Tile(float x, float y, Theme theme, string tag = "Ground", bool collider = true)
    {
        GameObject tile = new GameObject("tile" + x) { tag = tag };
        tile.transform.position = new Vector3(x, y, 0);
        tile.AddComponent<TileInfo>().WorldAssociation = theme;
        tile.AddComponent<AdjacentTiles>();
        if (collider) tile.AddComponent<BoxCollider2D>();
        return tile;
    }

    /// <summary>
    /// Makes an inactive template whose tk2dSprite size field is set directly, so each template has
    /// a known width: 1 for bushes and trees, 2 for rocks.
    /// </summary>
    static GameObject Prefab(string name, float width)
    {
        GameObject prefab = new GameObject(name);
        Host.SetField(prefab.AddComponent<tk2dSprite>(), "size", new Vector3(width, 1, 0));
        prefab.SetActive(false);
        return prefab;
    }

    [Fact]
    public void SegmentsFollowJoinedGroundRuns()
    {
        // The tiles are created right to left, yet the first segment is expected in ascending x,
        // so GatherSegments is expected to order a run by position rather than by creation. The
        // tiles at 8 and 9 are expected to form a second run, apart from 0 to 4.
        for (int x = 4; x >= 0; x--) Tile(x, 0, Theme.Forest);
        Tile(8, 0, Theme.Forest);
        Tile(9, 0, Theme.Forest);
        Host.RunFrame();
        List<List<AdjacentTiles>> segments = ProceduralBuilder.GatherSegments();
        Assert.Equal(2, segments.Count);
        Assert.Equal(new float[] { 0, 1, 2, 3, 4 }, segments[0].Select(t => t.transform.position.x).ToArray());
        Vector4 bounds = ProceduralBuilder.GetSegmentBounds(segments[0]);
        // The bounds are compared through their string forms rather than through Vector4 equality.
        // For the run from 0 to 4 the expected value is (0, 4, 0.5, 4).
        Assert.Equal(new Vector4(0, 4, 0.5f, 4).ToString(), bounds.ToString());
    }

    [Fact]
    public void TileWithoutColliderDoesNotCarryTheWalkAcrossAWall()
    {
        // Tile 1 has no collider and tile 2 is tagged Wall, so tiles 0 and 3 must end up in
        // separate segments, and neither segment may hold the wall.
        Tile(0, 0, Theme.Forest);
        Tile(1, 0, Theme.Forest, "Ground", false);
        Tile(2, 0, Theme.Forest, "Wall");
        Tile(3, 0, Theme.Forest);
        Host.RunFrame();
        List<List<AdjacentTiles>> segments = ProceduralBuilder.GatherSegments();
        Assert.Equal(2, segments.Count);
        Assert.All(segments, s => Assert.DoesNotContain(s, t => t.tag == "Wall"));
    }

    [Fact]
    public void ScatterToolsPlaceTheSameLayoutForTheSameSeed()
    {
        // Nine Forest tiles at x = 0 to 8 form one run; the tile at x = 20 sits apart and has the
        // None theme.
        for (int x = 0; x < 9; x++) Tile(x, 0, Theme.Forest);
        Tile(20, 0, Theme.None);
        Host.RunFrame();
        ProceduralBushGeneration bushes = new GameObject("bush tool").AddComponent<ProceduralBushGeneration>();
        bushes.Prefabs = new[] { new ProceduralBushPrefab { Prefab = Prefab("bush", 1), Probability = 100 } };
        bushes.Padding = new Vector2(2, 3);
        bushes.WorldAssociation = Theme.Forest;
        bushes.RandomSeed = 7;
        // With seed 7 there must be at least three bushes, the first at x = 0 and all within -0.5
        // to 8. Running Generate again must leave the root unparented and reproduce exactly the
        // same x positions.
        bushes.Generate();
        GameObject root = GameObject.Find("Procedural Generated Bushes - Forest");
        float[] first = root.transform.children().Select(t => t.position.x).ToArray();
        Assert.True(first.Length >= 3);
        Assert.Equal(0f, first[0]);
        Assert.All(first, x => Assert.InRange(x, -0.5f, 8f));
        bushes.Generate();
        Assert.Null(root.transform.parent);
        Assert.Equal(first, GameObject.Find("Procedural Generated Bushes - Forest").transform.children().Select(t => t.position.x).ToArray());

        ProceduralRockGenerator rocks = new GameObject("rock tool").AddComponent<ProceduralRockGenerator>();
        rocks.Prefabs = new[] { new ProceduralPrefab { Prefab = Prefab("rock", 2), Probability = 100 } };
        rocks.Padding = new Vector2(9, 9);
        rocks.XOffset = new Vector2(8, 8);
        rocks.WorldAssociation = Theme.Forest;
        // With padding 9, an x offset of 8 and a rock 2 wide on the run from 0 to 8, exactly one
        // rock is expected, at x = 7.
        rocks.Generate();
        Assert.Equal(7f, GameObject.Find("Procedural Generated Rocks - Forest").transform.children().Single().position.x);

        ProceduralTreeGenerator trees = new GameObject("tree tool").AddComponent<ProceduralTreeGenerator>();
        trees.Prefabs = new[] { new ProceduralPrefab { Prefab = Prefab("tree", 1), Probability = 100 } };
        trees.Padding = new Vector2(4, 4);
        // The tree tool still has its default theme here, and no root named for None may appear.
        trees.Generate();
        Assert.Null(GameObject.Find("Procedural Generated Trees - None"));
        trees.WorldAssociation = Theme.Forest;
        trees.Generate();
        // With padding 4 the trees are expected at x = 0 and 4. The positions are sorted first
        // because children returns them in scene search order.
        Assert.Equal(new float[] { 0, 4 }, GameObject.Find("Procedural Generated Trees - Forest").transform.children().Select(t => t.position.x).OrderBy(x => x).ToArray());

        // A tool left at its defaults (no prefabs, no padding) ends its walk.
        ProceduralBushGeneration idle = new GameObject("idle tool").AddComponent<ProceduralBushGeneration>();
        idle.WorldAssociation = Theme.Forest;
        // Generate runs on a worker task, so a walk that never ends fails the test after five
        // seconds instead of blocking the whole run.
        Assert.True(System.Threading.Tasks.Task.Run(() => idle.Generate()).Wait(5000));
    }

    [Fact]
    public void ThemeGuidePlacesTerrainAndHazardsOnly()
    {
        ThemeGuide guide = new ThemeGuide();
        // The Terrain and Hazard calls must each create one clone named after its prefab path, and
        // the Collectable call must create none. The count of objects whose names start with
        // Prefabs/ confirms there are exactly two. The terrain path includes variant 2; the hazard
        // path has no variant.
        guide.ChangeTheme(Theme.Forest, (Variant)2, TileClassification.Top, TileType.Terrain, new Vector3(1, 2, 0));
        guide.ChangeTheme(Theme.Forest, (Variant)2, TileClassification.Top, TileType.Hazard, new Vector3(3, 2, 0));
        guide.ChangeTheme(Theme.Forest, (Variant)2, TileClassification.Top, TileType.Collectable, new Vector3(5, 2, 0));
        GameObject terrain = GameObject.Find("Prefabs/Environments/Forest/Terrain/2/Top(Clone)");
        Assert.Equal(new Vector3(1, 2, 0), terrain.transform.position);
        Assert.NotNull(GameObject.Find("Prefabs/Environments/Forest/Hazards/Top(Clone)"));
        Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("Prefabs/")));
        // RemoveCurrentTheme must take away the terrain clone.
        guide.RemoveCurrentTheme();
        Assert.Null(GameObject.Find("Prefabs/Environments/Forest/Terrain/2/Top(Clone)"));
    }

    [Fact]
    public void GameCamerasComeOnWhenTheTitleIsDone()
    {
        GameObject main = new GameObject("main") { tag = "MainCamera" };
        GameObject ui = new GameObject("ui") { tag = "UICamera" };
        GameObject title = new GameObject("titleScreen_camera");
        // After the first frame, the main and UI cameras (found by tag) must be off and the title
        // camera (found by name) on. The SwitchToGame broadcast turns all three around without
        // another frame.
        new GameObject("switch").AddComponent<CameraRenderTest>();
        Host.RunFrame();
        Assert.False(main.activeSelf);
        Assert.False(ui.activeSelf);
        Assert.True(title.activeSelf);
        Messenger.Broadcast("SwitchToGame");
        Assert.True(main.activeSelf);
        Assert.True(ui.activeSelf);
        Assert.False(title.activeSelf);
    }

    [Fact]
    public void ArabicTextIsShapedOnStart()
    {
        GameObject label = new GameObject("label");
        label.AddComponent<TextMesh>();
        // Each text component rewrites its text during the first frame. The checks compare that
        // output with fixed code points, and tashkeel is turned off for the GUIText case. The
        // example component's output must end with a lead-in line followed by the shaped text.
        label.AddComponent<Fix3dTextCS>().text = "\u0633\u0644\u0627\u0645 12 \u0634\u064A\u0621";
        GameObject gui = new GameObject("gui");
        gui.AddComponent<GUIText>();
        FixGUITextCS guiFix = gui.AddComponent<FixGUITextCS>();
        guiFix.text = "\u0628\u0650\u0628";
        guiFix.tashkeel = false;
        GameObject example = new GameObject("example");
        example.AddComponent<GUIText>();
        example.AddComponent<SetArabicTextExample>().text = "\u0628";
        Host.RunFrame();
        Assert.Contains("\uFEFC\uFEB3", label.GetComponent<TextMesh>().text);
        Assert.Contains("\u0661\u0662", label.GetComponent<TextMesh>().text);
        Assert.Contains("\uFE80\uFEF2\uFEB7", label.GetComponent<TextMesh>().text);
        Assert.Equal("\uFE90\uFE91", gui.guiText.text);
        Assert.EndsWith("Will appear correctly as:\n\uFE8F", example.guiText.text);
    }
}

static class TransformChildren
{
    /// <summary>
    /// Finds direct children by scanning every Transform in the scene and keeping those whose
    /// parent is t. The order follows the scene search, not the hierarchy.
    /// </summary>
    public static IEnumerable<Transform> children(this Transform t)
    {
        return Object.FindObjectsOfType<Transform>().Where(c => c.parent == t);
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using OBTEDOR;
using UnityEngine;
using Xunit;

/// <summary>Jobs L2 (device path), L12, L13, L16, L17.</summary>
public class ServicesTests : Scene
{
    static string GridFile(string folder, GlyphGrid grid)
    {
        string path = Path.Combine(folder, "capture.grid");
        BinaryWriter writer = new BinaryWriter(File.Create(path));
        grid.saveData(ref writer);
        writer.Close();
        return path;
    }

    [Fact]
    public void DeviceCaptureDeliversTheNativeGrid()
    {
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
        new GameObject("bridge").AddComponent<OBTEDORNativeInterface>();
        GlyphGrid drawn = new GlyphGrid(6, 4);
        drawn.stampInsideBlockAt(2, 3, 4080);
        Environment.SetEnvironmentVariable("OBTEDOR_GLYPH_GRID_FILE", GridFile(dataFolder, drawn));

        GlyphGrid captured = null;
        new OBTEDORProject(false).CaptureSheetGrid(default(SheetType), grid => captured = grid);
        Assert.True(Screen.autorotateToPortrait);
        Host.RunFrame();
        Assert.Equal(6, captured.columns());
        Assert.Equal(4080, captured.blockAt(2, 3) & 4080);

        bool hidden = false;
        Assert.True(OBTEDORNativeInterface.HideCaptureUI(() => hidden = true));
        Host.RunFrame();
        Assert.True(hidden);
        Assert.False(Screen.autorotateToPortrait);
        Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);

        OBTEDORNativeInterface.HANU_SetVersion("2.1");
        OBTEDORNativeInterface.HANU_SetDefaultWorldFilePath("/sdcard/Demo.zip");
        Assert.Equal("2.1", OBTEDORNativeInterface.GetVersion());
        Assert.Equal("/sdcard/Demo.zip", OBTEDORNativeInterface.PathToDefaultWorldFile());
    }

    [Fact]
    public void DeviceCaptureWithNoGridGivesNull()
    {
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
        new GameObject("bridge").AddComponent<OBTEDORNativeInterface>();
        GlyphGrid captured = new GlyphGrid(1, 1);
        new OBTEDORProject(false).CaptureSheetGrid(default(SheetType), grid => captured = grid);
        Host.RunFrame();
        Assert.Null(captured);
    }

    [Fact]
    public void UploadPublishesTheProjectAsAWorld()
    {
        ApiServer server = new ApiServer(0, Path.Combine(dataFolder, "server"));
        IWebProxy old = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
        try
        {
            OBTEDORProject project = OBTEDORProject.EmptyProject();
            project.SaveProjectToMyWorlds();
            string image = Path.Combine(dataFolder, "thumb.png");
            File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71, 0, 255 });
            string meta = Path.Combine(dataFolder, "meta.json");
            File.WriteAllText(meta, "{}");
            Dictionary<string, string> files = new Dictionary<string, string> { { "thumbnail", image }, { "meta", meta } };

            string worldID = PPFileUpload.uploadFile(files, project.ProjectID(), "user1");
            Assert.Equal(32, worldID.Length);
            Assert.Equal(new byte[] { 137, 80, 78, 71, 0, 255 }, File.ReadAllBytes(Path.Combine(dataFolder, "server", worldID, "thumb.png")));
            Assert.Equal("{}", File.ReadAllText(Path.Combine(dataFolder, "server", worldID, "meta.json")));

            OBTEDORProject.ProjectWasPublishedAsWorld(project.ProjectID(), worldID);
            Assert.Equal(new[] { worldID }, OBTEDORProject.MyLocalPublishedWorlds());
            Assert.True(Directory.Exists(Application.persistentDataPath + "/Worlds/" + worldID));
        }
        finally
        {
            WebRequest.DefaultWebProxy = old;
            server.Stop();
        }
    }

    [Fact]
    public void UploadWithNoServerGivesNone()
    {
        ApiServer server = new ApiServer(0, dataFolder);
        int port = server.Port;
        server.Stop();
        IWebProxy old = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        try
        {
            string file = Path.Combine(dataFolder, "a.png");
            File.WriteAllText(file, "x");
            Assert.Equal("none", PPFileUpload.uploadFile(new Dictionary<string, string> { { "f", file } }, "p", "u"));
        }
        finally { WebRequest.DefaultWebProxy = old; }
    }

    [Fact]
    public void DeepLinkLoadsTheLevelOnlyWithAServer()
    {
        GameObject go = new GameObject("util");
        go.AddComponent<PPUtil>();
        ApiServer server = new ApiServer(0, dataFolder);
        IWebProxy old = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
        try
        {
            go.SendMessage("urlHandler", "levelbuilder://loadlevel/w42");
            Assert.Equal("w42", PlayerPrefs.GetString("loadLevel"));
            Assert.Equal("Arcade", Application.loadedLevelName);

            server.Stop();
            go.SendMessage("urlHandler", "levelbuilder://loadlevel/w43");
            Assert.Equal("TitleScreen", Application.loadedLevelName);
            Assert.Equal("w42", PlayerPrefs.GetString("loadLevel"));

            Environment.SetEnvironmentVariable("UNITY_INTERNET_REACHABILITY", "NotReachable");
            Application.LoadLevel("Arcade");
            go.SendMessage("urlHandler", "levelbuilder://loadlevel/w44");
            Assert.Equal("TitleScreen", Application.loadedLevelName);

            Assert.Contains("no handler for: share", Console(() => go.SendMessage("urlHandler", "levelbuilder://share/w45")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_INTERNET_REACHABILITY", null);
            WebRequest.DefaultWebProxy = old;
            server.Stop();
        }
    }

    [Fact]
    public void HelpersGiveTheirResults()
    {
        Assert.Matches("^[0-9a-f]{32}$", PPUtil.CalculateMD5Hash("key"));
        Assert.Equal(PPUtil.CalculateMD5Hash("key"), PPUtil.CalculateMD5Hash("key"));
        Assert.Equal("avatar_finn_1", PPUtil.avatarSprite("NONE"));
        Assert.Equal("avatar_ice_king_2", PPUtil.avatarSprite("IceKing2"));
        Assert.Equal("avatar_bmo_1", PPUtil.avatarSprite("BMO1"));
        Assert.True(PPUtil.ArrayContains(new[] { "a", "b" }, "b"));
        Assert.False(PPUtil.ArrayContains(new[] { "a", "b" }, "c"));
        Assert.Equal(new[] { "a", "b", "c" }, PPUtil.MergeArrays(new[] { "a" }, new[] { "b", "c" }));
        Assert.Equal("16:9", PPUtil.AspectRatio(1920, 1080));
        Assert.Equal("4:3", PPUtil.AspectRatio(1024, 768));
        Assert.Equal("two", new Dictionary<string, int> { { "one", 1 }, { "two", 2 } }.FindKeyByValue(2));
        Assert.Null(new Dictionary<string, int> { { "one", 1 } }.FindKeyByValue(3));

        OBTEDORTrack.EventTimerStart(OBTEDORTrack.TRACK_capture__camera__capturetime);
        OBTEDORTrack.EventTimerStop(OBTEDORTrack.TRACK_capture__camera__capturetime);
        OBTEDORTrack.EventLogInt(OBTEDORTrack.TRACK_capture__recognition__numberofunknowns, 3);
    }

    [Fact]
    public void TakeRandomReachesEveryOrder()
    {
        HashSet<string> firsts = new HashSet<string>();
        HashSet<string> orders = new HashSet<string>();
        for (int i = 0; i < 400; i++)
        {
            firsts.Add(PPUtil.TakeRandom(new[] { "A", "B" }, 1).Single());
            string[] all = PPUtil.TakeRandom(new[] { "A", "B", "C" }, 3).ToArray();
            Assert.Equal(new[] { "A", "B", "C" }, all.OrderBy(s => s).ToArray());
            orders.Add(string.Concat(all));
        }
        Assert.Equal(2, firsts.Count);
        Assert.Equal(6, orders.Count);
        Assert.Equal(2, PPUtil.TakeRandom(new[] { "A", "B", "C" }, 2).Count());
    }

    static IEnumerator Answer(bool fail)
    {
        yield return null;
        if (fail) throw new InvalidOperationException("inner failed");
        yield return 42;
    }

    [Fact]
    public void CoroutineHelpersRunInTheFrameLoop()
    {
        PPUtility utility = new GameObject("utility").AddComponent<PPUtility>();
        bool done = false;
        utility.StartCoroutine(utility.tweenWait(utility.gameObject, () => done = true, 0.1f));
        Host.RunFrames(4, 0.02f);
        Assert.False(done);
        Host.RunFrames(2, 0.02f);
        Assert.True(done);

        Coroutine<int> value = utility.StartCoroutine<int>(Answer(false));
        Coroutine<int> failing = utility.StartCoroutine<int>(Answer(true));
        Host.RunFrames(2);
        Assert.Equal(42, value.Value);
        Assert.Throws<InvalidOperationException>(() => failing.Value);
    }

    [Fact]
    public void SplinesPassThroughTheirNodes()
    {
        List<Vector3> nodes = new List<Vector3> { new Vector3(-1, 0), new Vector3(0, 0), new Vector3(1, 1), new Vector3(2, 0), new Vector3(3, 0) };
        GoSplineCatmullRomSolver catmull = new GoSplineCatmullRomSolver(nodes);
        Assert.Equal(new Vector3(0, 0), catmull.getPoint(0));
        Assert.Equal(new Vector3(1, 1), catmull.getPoint(0.5f));
        Assert.Equal(new Vector3(2, 0), catmull.getPoint(1));
        catmull.closePath();
        Assert.Equal(nodes[1], nodes[nodes.Count - 2]);
        Assert.Equal(nodes[1], catmull.getPoint(0));
        Assert.Equal(nodes[1], catmull.getPoint(1));

        GoSplineCubicBezierSolver cubic = new GoSplineCubicBezierSolver(new List<Vector3> { new Vector3(0, 0), new Vector3(4, 0), new Vector3(0, 4), new Vector3(4, 4) });
        Assert.Equal(new Vector3(0, 0), cubic.getPoint(0));
        Assert.Equal(new Vector3(2, 3), cubic.getPoint(0.5f));
        Assert.Equal(new Vector3(4, 0), cubic.getPoint(1));

        GoSplineQuadraticBezierSolver quad = new GoSplineQuadraticBezierSolver(new List<Vector3> { new Vector3(0, 0), new Vector3(2, 4), new Vector3(4, 0) });
        Assert.Equal(new Vector3(0, 0), quad.getPoint(0));
        Assert.Equal(new Vector3(2, 2), quad.getPoint(0.5f));
        Assert.Equal(new Vector3(4, 0), quad.getPoint(1));

        Color before = Gizmos.color;
        catmull.drawGizmos(); cubic.drawGizmos(); quad.drawGizmos();
        Assert.Equal(before, Gizmos.color);
    }
}

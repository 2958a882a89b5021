/*
 * Drives the platform bridge, file upload, deep links and small utilities, using servers started
 * on this machine. Environment variables steer the code under test. UNITY_PLATFORM selects the
 * device path, OBTEDOR_GLYPH_GRID_FILE names the grid a capture returns, and OBTEDOR_API_URL, set
 * by ServerAt, points network calls at an ApiServer or at an HttpListener from Answering.
 * UNITY_INTERNET_REACHABILITY reports the network as cut off. Network tests advance frames through
 * RunUntil so that results arriving from other threads get picked up.
 */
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
    /// <summary>
    /// Writes the grid through its own saveData into capture.grid and closes the writer before
    /// returning, so the whole grid is on disk when the capture code reads the path.
    /// </summary>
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
        // Builds a 6 by 4 grid with one stamp at (2, 3). The later check masks the captured block
        // with the same value, so other bits set in that block don't matter.
        GlyphGrid drawn = new GlyphGrid(6, 4);
        drawn.stampInsideBlockAt(2, 3, 4080);
        Environment.SetEnvironmentVariable("OBTEDOR_GLYPH_GRID_FILE", GridFile(dataFolder, drawn));

        GlyphGrid captured = null;
        // The capture turns portrait autorotation on at once but hands the grid to the callback
        // only on the next frame.
        new OBTEDORProject(false).CaptureSheetGrid(default(SheetType), grid => captured = grid);
        Assert.True(Screen.autorotateToPortrait);
        Host.RunFrame();
        Assert.Equal(6, captured.columns());
        Assert.Equal(4080, captured.blockAt(2, 3) & 4080);

        bool hidden = false;
        // HideCaptureUI returns true, runs its callback on the next frame and restores
        // autorotation: portrait off and orientation AutoRotation.
        Assert.True(OBTEDORNativeInterface.HideCaptureUI(() => hidden = true));
        Host.RunFrame();
        Assert.True(hidden);
        Assert.False(Screen.autorotateToPortrait);
        Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);

        // Values set through the HANU_ setters must be read back unchanged by the getters.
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
        // Scene clears OBTEDOR_GLYPH_GRID_FILE, so there is no grid to deliver. Starting from a
        // non-null grid proves the callback ran and passed null.
        GlyphGrid captured = new GlyphGrid(1, 1);
        new OBTEDORProject(false).CaptureSheetGrid(default(SheetType), grid => captured = grid);
        Host.RunFrame();
        Assert.Null(captured);
    }

    [Fact]
    public void UploadPublishesTheProjectAsAWorld()
    {
        // Port 0 lets the server pick its own port, which is read back from Port. Uploads are
        // stored under a server folder inside this test's data folder.
        ApiServer server = new ApiServer(0, Path.Combine(dataFolder, "server"));
        ServerAt(server.Port);
        try
        {
            OBTEDORProject project = OBTEDORProject.EmptyProject();
            project.SaveProjectToMyWorlds();
            string image = Path.Combine(dataFolder, "thumb.png");
            File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71, 0, 255 });
            string meta = Path.Combine(dataFolder, "meta.json");
            File.WriteAllText(meta, "{}");
            Dictionary<string, string> files = new Dictionary<string, string> { { "thumbnail", image }, { "meta", meta } };

            // The returned world ID has 32 characters. The server keeps each file under that ID by
            // its local file name (thumb.png, meta.json), not by its dictionary key, with its
            // bytes unchanged.
            string worldID = PPFileUpload.uploadFile(files, project.ProjectID(), "user1");
            Assert.Equal(32, worldID.Length);
            Assert.Equal(new byte[] { 137, 80, 78, 71, 0, 255 }, File.ReadAllBytes(Path.Combine(dataFolder, "server", worldID, "thumb.png")));
            Assert.Equal("{}", File.ReadAllText(Path.Combine(dataFolder, "server", worldID, "meta.json")));

            // Recording the publish must add the world to MyLocalPublishedWorlds and create its
            // folder under Worlds in the persistent data path.
            OBTEDORProject.ProjectWasPublishedAsWorld(project.ProjectID(), worldID);
            Assert.Equal(new[] { worldID }, OBTEDORProject.MyLocalPublishedWorlds());
            Assert.True(Directory.Exists(Application.persistentDataPath + "/Worlds/" + worldID));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void UploadWithNoServerGivesNone()
    {
        // The server is stopped before any request, so the connection fails and uploadFile must
        // answer "none" rather than throw.
        ApiServer server = new ApiServer(0, dataFolder);
        ServerAt(server.Port);
        server.Stop();
        string file = Path.Combine(dataFolder, "a.png");
        File.WriteAllText(file, "x");
        Dictionary<string, string> files = new Dictionary<string, string> { { "f", file } };
        Assert.Equal("none", PPFileUpload.uploadFile(files, "p", "u"));

        // The first file is taken, the second refused: the upload as a whole has failed.
        files.Add("g", file);
        // This server answers 200 and then 500, so the first of the two files is accepted and the
        // second refused.
        HttpListener refusing = Answering(200, 500);
        Assert.Equal("none", PPFileUpload.uploadFile(files, "p", "u"));
        refusing.Stop();
    }

    [Fact]
    public void DeepLinkLoadsTheLevelOnlyWithAServer()
    {
        GameObject go = new GameObject("util");
        go.AddComponent<PPUtil>();
        ApiServer server = new ApiServer(0, dataFolder);
        ServerAt(server.Port);
        try
        {
            // With a server up, the loadlevel link stores w42 under loadLevel and loads Arcade
            // after some frames.
            go.SendMessage("urlHandler", "levelbuilder://loadlevel/w42");
            RunUntil(() => Application.loadedLevelName == "Arcade");
            Assert.Equal("w42", PlayerPrefs.GetString("loadLevel"));

            server.Stop();
            // Without a server, w43 is never stored and the game falls back to TitleScreen.
            go.SendMessage("urlHandler", "levelbuilder://loadlevel/w43");
            RunUntil(() => Application.loadedLevelName == "TitleScreen");
            Assert.Equal("w42", PlayerPrefs.GetString("loadLevel"));

            // When the network is reported unreachable, the link must send the game to TitleScreen
            // at once, without running a frame.
            Environment.SetEnvironmentVariable("UNITY_INTERNET_REACHABILITY", "NotReachable");
            Application.LoadLevel("Arcade");
            go.SendMessage("urlHandler", "levelbuilder://loadlevel/w44");
            Assert.Equal("TitleScreen", Application.loadedLevelName);

            // A route other than loadlevel only prints that it has no handler.
            Assert.Contains("no handler for: share", Console(() => go.SendMessage("urlHandler", "levelbuilder://share/w45")));
        }
        finally
        {
            // Reachability is cleared in finally, so a failed assertion can't leave the network
            // reported as down.
            Environment.SetEnvironmentVariable("UNITY_INTERNET_REACHABILITY", null);
            server.Stop();
        }

        // A server that takes the request and does not answer: the frames go on meanwhile.
        HttpListener silent = Answering();
        Application.LoadLevel("Arcade");
        // SendMessage must return within two seconds even though the server never answers. Two
        // more frames must still leave Arcade loaded.
        Assert.True(System.Threading.Tasks.Task.Run(() => go.SendMessage("urlHandler", "levelbuilder://loadlevel/w46")).Wait(2000));
        Host.RunFrames(2);
        Assert.Equal("Arcade", Application.loadedLevelName);
        silent.Stop();
    }

    /// <summary>Points the game's server address at this machine, reached directly whatever proxy the environment names.</summary>
    static void ServerAt(int port)
    {
        WebRequest.DefaultWebProxy = null;
        Environment.SetEnvironmentVariable("OBTEDOR_API_URL", "http://127.0.0.1:" + port + "/v1/");
    }

    /// <summary>A server on this machine that answers its requests in turn with these statuses.</summary>
    static HttpListener Answering(params int[] statuses)
    {
        // Binding a TcpListener to port 0 lets the system choose a free port. That port is read
        // and then released so the HttpListener can take it.
        System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        ServerAt(port);
        // For each status in turn, the responder reads the request body to the end, then sets the
        // status and a two-byte body. Once the statuses run out it stops, so later requests are
        // accepted but never answered. That is how Answering() with no statuses gives a silent
        // server.
        System.Threading.Tasks.Task.Run(() =>
        {
            foreach (int status in statuses)
            {
                HttpListenerContext context = listener.GetContext();
                context.Request.InputStream.CopyTo(Stream.Null);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(new byte[] { (byte)'w', (byte)'1' }, 0, 2);
                context.Response.Close();
            }
        });
        return listener;
    }

    static void RunUntil(Func<bool> done)
    {
        // Runs up to 2000 frames with a 2 ms sleep after each, giving background network work at
        // least four seconds to land. The final assert fails if the condition never held.
        for (int i = 0; i < 2000 && !done(); i++) { Host.RunFrame(); System.Threading.Thread.Sleep(2); }
        Assert.True(done());
    }

    [Fact]
    public void HelpersGiveTheirResults()
    {
        // The hash must be 32 lowercase hex digits and must be the same for the same input.
        Assert.Matches("^[0-9a-f]{32}$", PPUtil.CalculateMD5Hash("key"));
        Assert.Equal(PPUtil.CalculateMD5Hash("key"), PPUtil.CalculateMD5Hash("key"));
        // NONE falls back to avatar_finn_1. IceKing2 and BMO1 become a snake-case name followed by
        // their number.
        Assert.Equal("avatar_finn_1", PPUtil.avatarSprite("NONE"));
        Assert.Equal("avatar_ice_king_2", PPUtil.avatarSprite("IceKing2"));
        Assert.Equal("avatar_bmo_1", PPUtil.avatarSprite("BMO1"));
        Assert.True(PPUtil.ArrayContains(new[] { "a", "b" }, "b"));
        Assert.False(PPUtil.ArrayContains(new[] { "a", "b" }, "c"));
        Assert.Equal(new[] { "a", "b", "c" }, PPUtil.MergeArrays(new[] { "a" }, new[] { "b", "c" }));
        // The ratio is reduced to its lowest terms: 1920 by 1080 gives 16:9 and 1024 by 768 gives
        // 4:3.
        Assert.Equal("16:9", PPUtil.AspectRatio(1920, 1080));
        Assert.Equal("4:3", PPUtil.AspectRatio(1024, 768));
        Assert.Equal("two", new Dictionary<string, int> { { "one", 1 }, { "two", 2 } }.FindKeyByValue(2));
        Assert.Null(new Dictionary<string, int> { { "one", 1 } }.FindKeyByValue(3));

        // The tracking calls are only expected not to throw.
        OBTEDORTrack.EventTimerStart(OBTEDORTrack.TRACK_capture__camera__capturetime);
        OBTEDORTrack.EventTimerStop(OBTEDORTrack.TRACK_capture__camera__capturetime);
        OBTEDORTrack.EventLogInt(OBTEDORTrack.TRACK_capture__recognition__numberofunknowns, 3);
    }

    [Fact]
    public void TakeRandomReachesEveryOrder()
    {
        HashSet<string> firsts = new HashSet<string>();
        HashSet<string> orders = new HashSet<string>();
        // Over 400 draws, taking 1 of 2 must yield both items. Taking 3 of 3 must always be a
        // reordering of A, B and C and must show all 6 orders. A uniform draw misses some order
        // with a chance of at most 6 × (5/6)^400.
        for (int i = 0; i < 400; i++)
        {
            firsts.Add(PPUtil.TakeRandom(new[] { "A", "B" }, 1).Single());
            string[] all = PPUtil.TakeRandom(new[] { "A", "B", "C" }, 3).ToArray();
            Assert.Equal(new[] { "A", "B", "C" }, all.OrderBy(s => s).ToArray());
            orders.Add(string.Concat(all));
        }
        Assert.Equal(2, firsts.Count);
        Assert.Equal(6, orders.Count);
        // Taking fewer than all returns exactly that many items.
        Assert.Equal(2, PPUtil.TakeRandom(new[] { "A", "B", "C" }, 2).Count());
    }

    /// <summary>
    /// Yields null first so the outcome comes a frame later, then throws or yields 42 as the
    /// coroutine's value.
    /// </summary>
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
        // tweenWait waits 0.1 s. Four frames of 0.02 s reach 0.08 s, still short, and two more
        // reach 0.12 s.
        utility.StartCoroutine(utility.tweenWait(utility.gameObject, () => done = true, 0.1f));
        Host.RunFrames(4, 0.02f);
        Assert.False(done);
        Host.RunFrames(2, 0.02f);
        Assert.True(done);

        // The typed wrapper keeps the last yielded value as Value and rethrows the coroutine's
        // exception when Value is read.
        Coroutine<int> value = utility.StartCoroutine<int>(Answer(false));
        Coroutine<int> failing = utility.StartCoroutine<int>(Answer(true));
        Host.RunFrames(2);
        Assert.Equal(42, value.Value);
        Assert.Throws<InvalidOperationException>(() => failing.Value);
    }

    [Fact]
    public void SplinesPassThroughTheirNodes()
    {
        // The first and last nodes only shape the ends: getPoint at 0, 0.5 and 1 falls on nodes 1,
        // 2 and 3.
        List<Vector3> nodes = new List<Vector3> { new Vector3(-1, 0), new Vector3(0, 0), new Vector3(1, 1), new Vector3(2, 0), new Vector3(3, 0) };
        GoSplineCatmullRomSolver catmull = new GoSplineCatmullRomSolver(nodes);
        Assert.Equal(new Vector3(0, 0), catmull.getPoint(0));
        Assert.Equal(new Vector3(1, 1), catmull.getPoint(0.5f));
        Assert.Equal(new Vector3(2, 0), catmull.getPoint(1));
        // closePath changes the caller's list so that the second node equals the second to last,
        // and the curve then starts and ends on the same point.
        catmull.closePath();
        Assert.Equal(nodes[1], nodes[nodes.Count - 2]);
        Assert.Equal(nodes[1], catmull.getPoint(0));
        Assert.Equal(nodes[1], catmull.getPoint(1));

        // The list is read as start, end, first control, second control. At t = 0.5 the weights
        // 1/8, 3/8, 3/8 and 1/8 on (0,0), (0,4), (4,4) and (4,0) give (2, 3), and t = 1 ends at
        // (4, 0).
        GoSplineCubicBezierSolver cubic = new GoSplineCubicBezierSolver(new List<Vector3> { new Vector3(0, 0), new Vector3(4, 0), new Vector3(0, 4), new Vector3(4, 4) });
        Assert.Equal(new Vector3(0, 0), cubic.getPoint(0));
        Assert.Equal(new Vector3(2, 3), cubic.getPoint(0.5f));
        Assert.Equal(new Vector3(4, 0), cubic.getPoint(1));

        // The quadratic order is start, control, end. At t = 0.5 the weights 1/4, 1/2 and 1/4 give
        // (2, 2).
        GoSplineQuadraticBezierSolver quad = new GoSplineQuadraticBezierSolver(new List<Vector3> { new Vector3(0, 0), new Vector3(2, 4), new Vector3(4, 0) });
        Assert.Equal(new Vector3(0, 0), quad.getPoint(0));
        Assert.Equal(new Vector3(2, 2), quad.getPoint(0.5f));
        Assert.Equal(new Vector3(4, 0), quad.getPoint(1));

        // Collinear points: the control beyond the middle, and the control on the start.
        Assert.Equal(4f, new QuadLength().Of(new Vector3(0, 0), new Vector3(3, 0), new Vector3(4, 0)), 3);
        // Both curves only move forward along x. With the control at 3, for example, x(t) = 6t −
        // 2t² rises from 0 to 4, so the length is 4 to three decimal places.
        Assert.Equal(4f, new QuadLength().Of(new Vector3(0, 0), new Vector3(0, 0), new Vector3(4, 0)), 3);

        // Drawing the gizmos must restore Gizmos.color afterwards.
        Color before = Gizmos.color;
        catmull.drawGizmos(); cubic.drawGizmos(); quad.drawGizmos();
        Assert.Equal(before, Gizmos.color);
    }

    /// <summary>
    /// Subclasses the quadratic solver only to reach quadBezierLength. It is built with no node
    /// list because only the length helper is called.
    /// </summary>
    class QuadLength : GoSplineQuadraticBezierSolver
    {
        public QuadLength() : base(null) { }
        public float Of(Vector3 start, Vector3 control, Vector3 end) { return quadBezierLength(start, control, end); }
    }
}

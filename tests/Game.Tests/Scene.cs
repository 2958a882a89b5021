using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets an empty scene, a clock at 0 and its own persistent data folder; the project's
/// world lists are static, so the tests run one at a time.
/// </summary>
public abstract class Scene : IDisposable
{
    protected readonly string dataFolder;

    protected Scene()
    {
        Host.Reset();
        dataFolder = Path.Combine(Path.GetTempPath(), "obtedor-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataFolder);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataFolder);
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        Environment.SetEnvironmentVariable("OBTEDOR_GLYPH_GRID_FILE", null);
        Environment.SetEnvironmentVariable("OBTEDOR_API_URL", null);
        // The world lists are cached statically: point them at the new folder.
        OBTEDORProject.DownloadedWorldIDs();
        OBTEDORProject.MyLocalPublishedWorlds();
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../OBTEDOR/Assets")));
    }

    /// <summary>Runs the code and returns what it wrote to the console.</summary>
    protected static string Console(Action action)
    {
        TextWriter old = System.Console.Out;
        StringWriter captured = new StringWriter();
        System.Console.SetOut(captured);
        try { action(); } finally { System.Console.SetOut(old); }
        return captured.ToString();
    }

    public void Dispose()
    {
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }
}

using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the launcher as the start does: the stand-in server in-process, a fresh data folder, the
/// scene from LauncherScene, and the frame loop driven by typed input.
/// </summary>
public sealed class Launcher : IDisposable
{
    public readonly StandInServer Server;
    public readonly string DataDir;

    public Launcher(Action<StandInServer> setup = null, string dataDir = null, bool serverUp = true)
    {
        DataDir = dataDir ?? Directory.CreateTempSubdirectory("launcher-test").FullName;
        Server = new StandInServer(0);
        setup?.Invoke(Server);
        if (serverUp) Server.Start();
        Start();
    }

    /// <summary>Starts the launcher again in the same data folder, as a restart would.</summary>
    public void Start()
    {
        Environment.SetEnvironmentVariable("LAUNCHER_DATA", DataDir);
        EngineLoop.Reset();
        Https.promptNoInternet = 0;
        Https.cancelCurrentRequest = "";
        BuildsManager.gameDir = null;
        BuildsManager.activeDownloads.Clear();
        BuildsManager.activeDeletes.Clear();
        BuildsManager.ensuringMoving = false;
        BuildsManager.ensuringMovingProgress = 0;
        BuildsManager.currentlyPlayingVersion = "";
        AudioListener.volume = 1;
        LauncherScene.Build(Server.ConfigUrl);
        Assert.True(Wait(() => LauncherManager.instance.loadedConfig, 20), "the launcher did not load");
        // The tab selection that the load starts resumes a few frames later.
        Wait(() => false, 0.3f);
    }

    public static bool Wait(Func<bool> condition, float seconds = 10) => EngineLoop.RunUntil(condition, seconds);

    /// <summary>Types one input line and runs the frame that takes it.</summary>
    public void Type(string line)
    {
        TypedInput.Enqueue(line);
        EngineLoop.RunFrames(2);
    }

    public string Screen => TypedInput.DescribeScreen();

    public static bool Logged(string text) { lock (EngineLoop.log) return EngineLoop.log.Any(l => l != null && l.Contains(text)); }

    /// <summary>The component of the first active object of that name, or null.</summary>
    public static T Find<T>(string name) where T : Component =>
        EngineLoop.SceneObjects().FirstOrDefault(o => o.name == name && o.activeInHierarchy)?.GetComponent<T>();

    public static string TextOf(string name) => Find<UnityEngine.UI.Text>(name)?.text;

    public void Dispose()
    {
        Server.Dispose();
        EngineLoop.Reset();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}

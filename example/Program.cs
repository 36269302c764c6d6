// The start: the host's part. Builds the launcher's objects, then runs the frame loop on typed
// input until the launcher quits. Usage: Example CONFIG_URL
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        string configURL = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/config";
        TypedInput.StartReadingConsole();
        SFB.StandaloneFileBrowser.ReadLine = TypedInput.TakeLine;
        LauncherScene.Build(configURL);
        EngineLoop.Run();
    }
}

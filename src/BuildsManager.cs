/*
 * Installs, launches, moves and removes game builds. Builds live at gameDir/gameName/version, and
 * each holds one fixed executable. Play starts that executable on a pool thread, freezes time and
 * mutes audio until the process exits, and sends start and end analytics. Download fetches a zip
 * and unpacks it, and reports its state through the static activeDownloads map keyed
 * "game_version". EnsureFilesMoved moves builds when the install folder changes. UI code reads the
 * static flags and maps while these async methods run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using UnityEngine.Analytics;

public class BuildsManager : MonoBehaviour
{
    public static BuildsManager instance;

    /// <summary>
    /// Set for the length of a Play call, and cleared after the process exits or when the files are
    /// missing.
    /// </summary>
    public static string currentlyPlayingVersion = "";

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// While a move runs, ensuringMoving is true and ensuringMovingProgress goes from 0 to 100.
    /// </summary>
    public static bool ensuringMoving = false;
    public static float ensuringMovingProgress = 0;
    /// <summary>
    /// Cached by the first GetGameDirectory call and returned by later calls whatever game they
    /// name. Download reads this field directly, so it must be set before a download starts.
    /// </summary>
    public static string gameDir;
    /// <summary>
    /// A value of zero or more is the fetch progress. A negative value is the unpack progress as a
    /// negative fraction. The value -10 is read by the fetch callback as a cancel request.
    /// </summary>
    public static Dictionary<string, float> activeDownloads = new Dictionary<string, float>();
    public static Dictionary<string, float> activeDeletes = new Dictionary<string, float>();

    public static string GetDefaultDirectory()
    {
        // The doubled separator is collapsed by GetFullPath; for a data path of C:\L\App_Data this
        // gives C:\L\Games\.
        string path = Path.GetFullPath(Application.dataPath + "/..//Games/");
        
        if(!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path;
    }

    public static string GetGameDirectory(string gameName)
    {
        if (!string.IsNullOrEmpty(gameDir))
        {
            return gameDir;
        }
        string dir = FileHelper.LoadDataFile("GameDirectory");
        if(string.IsNullOrEmpty(dir))
        {
            dir = GetDefaultDirectory() + gameName + "/";
        }
        else
        {
            dir = dir + "/" + gameName + "/";
        }
        // GetParent of a path with a trailing slash returns that folder, and .Parent goes one
        // level up. So C:\L\Games\G/ becomes C:\L\Games, the base to which callers add the game
        // name and version.
        gameDir = Directory.GetParent(dir).Parent.FullName;
        return gameDir;
    }

    public static string GetPreviousGameDirectory(string gameName)
    {
        // The game name is not used; the raw saved value is returned and may be empty.
        return FileHelper.LoadDataFile("GameDirectoryPrevious");
    }

    static string GetExecutableName()
    {
        return "LoK-Rebirth.exe";
    }

    public static bool HasGameversion(string gameName, string version)
    {
        string dir = GetGameDirectory(gameName);
        string executableName = GetExecutableName();

        // A build counts as installed when its executable path exists, either as a file or as a
        // folder.
        if(File.Exists(dir + "/" + gameName + "/" + version + "/" + executableName))
        {
            return true;
        }
        if(Directory.Exists(dir + "/" + gameName + "/" + version + "/" + executableName))
        {
            return true;
        }

        return false;
    }

    static string GetOSCode()
    {
        return "win64";
    }

    public static async void Play(string gameName, string version, BuildsModule module)
    {
        currentlyPlayingVersion = version;
        module.activeBuild = version;

        Dictionary<string, object> eventDictionary = new Dictionary<string, object>();

        if (AccountManager.instance.authCredentials != null)
        {
            eventDictionary.Add("name", AccountManager.instance.authCredentials.Fullname);
            eventDictionary.Add("title", AccountManager.instance.authCredentials.Title);
            eventDictionary.Add("titleIndex", AccountManager.instance.authCredentials.TitleIndex);
            eventDictionary.Add("totalDonated", AccountManager.instance.authCredentials.TotalDonated);
        }

        eventDictionary.Add("game", gameName);
        eventDictionary.Add("version", version);

        // Unscaled time keeps running while timeScale is zero, so the session length is measured
        // correctly. A launch at 100 s and an exit at 1900 s give a sessionTime of 1800.
        float startTime = Time.unscaledTime;

        eventDictionary.Add("startTime", Time.time);
        AnalyticsEvent.Custom("[START SESSION] " + gameName + "-" + version, eventDictionary);
        AccountManager.instance.SaveFileInTemporary();

        string gameDirectory = GetGameDirectory(gameName);
        string executableName = GetExecutableName();
        string gameFile = gameDirectory + "/" + gameName + "/" + version + "/" + executableName;

        if(!File.Exists(gameFile) && !Directory.Exists(gameFile))
        {
            currentlyPlayingVersion = "";
            PopupModule.instance.Open(true, "Cannot find game files",
    "Could not find game files to play. Please contact us and let us know about this error.", "Continue", "Cancel");
            return;
        }

        float lastvolume = AudioListener.volume;
        // The previous volume is kept and restored once the game exits.
        AudioListener.volume = 0.0f;

        await Task.Delay(1);
        Time.timeScale = 0;

        // WaitForExit blocks a pool thread instead of the main thread. The code after the await
        // resumes on Unity's main thread through its synchronization context.
        await Task.Factory.StartNew(() =>
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            // Shell execution is turned off, so the executable starts directly and CreateNoWindow
            // takes effect.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = gameFile;
            process.EnableRaisingEvents = true;
            process.Start();

            process.WaitForExit();
            process.Dispose();
        });

        Time.timeScale = 1;
        AudioListener.volume = lastvolume;

        eventDictionary = new Dictionary<string, object>();

        if (AccountManager.instance.authCredentials != null)
        {
            eventDictionary.Add("name", AccountManager.instance.authCredentials.Fullname);
            eventDictionary.Add("title", AccountManager.instance.authCredentials.Title);
            eventDictionary.Add("titleIndex", AccountManager.instance.authCredentials.TitleIndex);
            eventDictionary.Add("totalDonated", AccountManager.instance.authCredentials.TotalDonated);
        }

        eventDictionary.Add("game", gameName);
        eventDictionary.Add("version", version);

        eventDictionary.Add("sessionTime", Time.unscaledTime - startTime);
        AnalyticsEvent.Custom("[END SESSION] " + gameName + "-" + version, eventDictionary);

        currentlyPlayingVersion = "";
        module.activeBuild = version;
    }

    public static string NormalizePath(string path)
    {
        if (string.IsNullOrEmpty(path))
            return "";
        // Paths are made comparable, so c:/games/ and C:\Games become the same string. A relative
        // path makes the Uri constructor throw.
        return Path.GetFullPath(new Uri(path).LocalPath)
                   .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                   .ToUpperInvariant();
    }

    /// <summary>
    /// Moves the game's installed builds from the previous install folder into the current one,
    /// off the main thread, when the two differ; a move that a restart interrupted is finished on
    /// the next call.
    /// </summary>
    public static async void EnsureFilesMoved(string gameName, Action Callback)
    {
        string previousDir = GetPreviousGameDirectory(gameName);
        string currentDir = FileHelper.LoadDataFile("GameDirectory");
        // Empty saved values fall back to the default folder, so two empty values compare equal
        // and nothing is moved.
        if (string.IsNullOrEmpty(previousDir))
            previousDir = GetDefaultDirectory();
        if (string.IsNullOrEmpty(currentDir))
            currentDir = GetDefaultDirectory();

        if (NormalizePath(previousDir) != NormalizePath(currentDir))
        {
            ensuringMoving = true;
            ensuringMovingProgress = 0;
            string source = Path.Combine(previousDir, gameName);
            string destination = Path.Combine(currentDir, gameName);
            try
            {
                // MoveVersions runs on a pool thread, and its exceptions are rethrown at this
                // await into the catch below.
                await Task.Run(() => MoveVersions(source, destination));
            }
            catch (Exception e)
            {
                // The new folder can't be written: nothing is moved, and it can be changed again.
                Debug.LogError(e);
            }
            // Progress ends at 100 whether or not the move worked.
            ensuringMovingProgress = 100;
        }

        ensuringMoving = false;
        // The callback runs in every case, after the flag is cleared, including when no move was
        // needed.
        Callback.Invoke();
    }

    static void MoveVersions(string source, string destination)
    {
        // A missing source folder means there is nothing to move.
        if (!Directory.Exists(source))
            return;

        string[] versions = Directory.GetDirectories(source);
        Directory.CreateDirectory(destination);
        for (int i = 0; i < versions.Length; i++)
        {
            string target = Path.Combine(destination, Path.GetFileName(versions[i]));
            try
            {
                // A version already present in the destination is left at the source, so an
                // interrupted move does not overwrite finished copies.
                if (!Directory.Exists(target))
                {
                    try
                    {
                        Directory.Move(versions[i], target);
                    }
                    catch (IOException)
                    {
                        // Another drive or file system: copy, then delete the source.
                        CopyDirectory(versions[i], target);
                        Directory.Delete(versions[i], true);
                    }
                }
            }
            catch (IOException e)
            {
                // An IOException during a copy or delete is logged, and the loop goes on to the
                // next version. Other exceptions end the move and reach EnsureFilesMoved's catch.
                Debug.LogError(e);
            }
            // With four versions, progress reads 25, 50, 75 and then 100. With no versions it
            // stays at 0 until the caller sets it.
            ensuringMovingProgress = 100f * (i + 1) / versions.Length;
        }
    }

    static void CopyDirectory(string source, string destination)
    {
        // The copy recurses through each subfolder, so the whole tree is reproduced before the
        // source is deleted.
        Directory.CreateDirectory(destination);
        foreach (string file in Directory.GetFiles(source))
            File.Copy(file, Path.Combine(destination, Path.GetFileName(file)));
        foreach (string directory in Directory.GetDirectories(source))
            CopyDirectory(directory, Path.Combine(destination, Path.GetFileName(directory)));
    }

    public async void Uninstall(string gameName, string version)
    {
        Dictionary<string, object> eventDictionary = new Dictionary<string, object>();

        if (AccountManager.instance.authCredentials != null)
        {
            eventDictionary.Add("name", AccountManager.instance.authCredentials.Fullname);
            eventDictionary.Add("title", AccountManager.instance.authCredentials.Title);
            eventDictionary.Add("titleIndex", AccountManager.instance.authCredentials.TitleIndex);
            eventDictionary.Add("totalDonated", AccountManager.instance.authCredentials.TotalDonated);
        }

        eventDictionary.Add("game", gameName);
        eventDictionary.Add("version", version);
        // The uninstall event is sent before the checks below, even if the delete is then skipped.
        AnalyticsEvent.Custom("[UNINSTALL] " + gameName + "-" + version, eventDictionary);

        // A second uninstall of a version already being deleted returns here.
        if(activeDeletes.ContainsKey(gameName + "_" + version))
        {
            return;
        }

        string gameDirectory = GetGameDirectory(gameName);
        string path = gameDirectory + "/" + gameName + "/" + version;

        if(!Directory.Exists(path))
        {
            return;
        }

        activeDeletes.Add(gameName + "_" + version, 0);

        try
        {
            // The path is passed as the task's state object, and the recursive delete runs off the
            // main thread.
            await Task.Factory.StartNew((path) =>
            {
                Directory.Delete((string)path, true);
            }, path);
        }
        catch(Exception e)
        {
            PopupModule.instance.Open(true, "Could not delete all files", 
            "An error was encountered when trying to uninstall all files for this game version", "Continue", "Cancel");
            Debug.LogError(e);
        }

        // The key is removed after both success and failure, so the version can be uninstalled
        // again.
        activeDeletes.Remove(gameName + "_" + version);
    }

    public static async void Download(string version, string game, BuildsModule module)
    {
        if(activeDownloads == null)
        {
            activeDownloads = new Dictionary<string, float>();
        }

        Debug.Log("[Build Manager] Requesting to Download: " + version + " for, " + game);

        string key = game + "_" + version;
        // Dictionary.Add throws when the key is already present, so a second download of the same
        // version fails here.
        activeDownloads.Add(key, 0);
        string os = "windows";
        if (os == "")
        {
            os = "unkn";
        }
        string destination = gameDir + "/" + game + "/" + version;
        string zipDestination = destination + "/" + game + "_" + version + ".zip";

        // A leftover zip from an earlier attempt is deleted before the new fetch.
        if (File.Exists(zipDestination))
        {
            File.Delete(zipDestination);
        }
        if (!Directory.Exists(Application.temporaryCachePath))
        {
            Directory.CreateDirectory(Application.temporaryCachePath);
        }

        if (AccountManager.instance == null)
        {
            Debug.Log("Account Manager null");
            // Each early exit removes the key, so the UI stops showing the download and it can be
            // tried again.
            activeDownloads.Remove(key);
            return;
        }
        if (LauncherManager.instance == null)
        {
            Debug.LogError("Launcher Manager null");
            activeDownloads.Remove(key);
            return;
        }
        if (LauncherManager.instance.configData.apiDownloadGameURL == null)
        {
            Debug.LogError("Download link null");
            activeDownloads.Remove(key);
            return;
        }

        if (AccountManager.instance.authCredentials == null)
        {
            Debug.Log("Auth credentials null");
        }
        AuthCredentialsModel authCredentials = AccountManager.instance.authCredentials != null
        ? AccountManager.instance.authCredentials : new AuthCredentialsModel();

        string url = LauncherManager.instance.configData.apiDownloadGameURL + "?version=" + version + "&accessToken=" + authCredentials.AccessToken + "&game=" + game + "&os=" + os;
        Debug.Log("[Start: " + activeDownloads + " has " + activeDownloads.Count + "entries................ " + LauncherManager.instance.configData.apiDownloadGameURL);
        // The callback gets the fetch progress x. It does nothing once the key has been removed,
        // and it turns a stored -10 into a cancel before recording progress.
        DownloadHandler download = await Https.GetWebRequest(url, false, zipDestination, (x) =>
        {
            if(activeDownloads == null)
            {
                activeDownloads = new Dictionary<string, float>();
            }
            if(!activeDownloads.ContainsKey(key))
            {
                return;
            }

            if(activeDownloads[key] == -10)
            {
                Https.cancelCurrentRequest = module.activeBuild;
                activeDownloads.Remove(key);
                module.activeBuild = module.activeBuild;
                return;
            }

            if(module.activeBuild == version)
            {
                module.activeBuild = version;
            }
            activeDownloads[key] = x;
        }, true);
        Debug.Log("[End");
        // && binds tighter than ||. So this is a cancel, or else a missing zip while the key is
        // still present with progress at or below 0.05.
        if(Https.cancelCurrentRequest == module.activeBuild || !File.Exists(zipDestination) && activeDownloads.ContainsKey(key) && activeDownloads[key] <= 0.05f)
        {
            Debug.Log("[3");
            // The failure popup appears only when the request was not cancelled.
            if(!File.Exists(zipDestination) && Https.cancelCurrentRequest != module.activeBuild)
            {
                PopupModule.instance.Open(true, "Could not download", "The download was not able to be completed, this may be due to it not being available on your platform or it is not available at all.", "Continue", "");
            }
            activeDownloads.Remove(key);
            if (download != null)
            {
                download.Dispose();
            }
            return;
        }
        Debug.Log("[4");
        // A negative value tells readers that the fetch is done and unpacking is starting.
        activeDownloads[key] = -0.01f;
        module.activeBuild = module.activeBuild;

        Debug.Log("[5");
        await Task.Delay(200);
        Debug.Log("[6");

        Debug.Log("placed into: " + zipDestination);

        if (!Directory.Exists(destination))
        {
            Directory.CreateDirectory(destination);
        }

        // The unpacker fills element 0 of this one-item array, and the loop below treats
        // progress[0] reaching size as completion.
        int[] progress = new int[1];
        int size = lzip.getTotalFiles(zipDestination, null);
        Debug.Log("Unzipping, " + zipDestination + ", has: " + size + " files.");
        // StartNew with an async lambda returns a Task<Task>. Awaiting the outer task does not
        // wait for the unpacking, so control goes on to the polling loop while the unpacking runs.
        await Task.Factory.StartNew<Task>(async () =>
        {
            Debug.Log("[");
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    lzip.decompress_File(zipDestination, destination, progress);
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Debug.Log($"Error unzipping: {e}");
                PopupModule.instance.Open(true, "Could not download", "The download was not able to be completed, the download had an error while unpacking in directory", "Continue", "");
                activeDownloads.Remove(key);
                download.Dispose();
                return;
            }
            download.Dispose();
        });
        float currentTime = Time.time;
        // An archive with zero files ends the loop at once, because progress[0] starts at 0.
        while (progress[0] != size)
        {
            // The unpacking failed: its catch has shown the popup and removed the download.
            if (!activeDownloads.ContainsKey(key))
                return;
            // An unchanged value means no files were unpacked since the last poll, and after 600 s
            // without change the unpacking is treated as failed.
            if(activeDownloads[key] == -((float)progress[0] / size))
            {
                if (Time.time > currentTime + 600)
                {
                    Debug.Log("Error unzipping");
                    PopupModule.instance.Open(true, "Could not download", "The download was not able to be completed, the download had an error while unpacking in directory", "Continue", "");
                    activeDownloads.Remove(key);
                    download.Dispose();
                    return;
                }
            }
            else
            {
                // Any change in progress restarts the stall timer.
                currentTime = Time.time;
            }
            // For example, 50 of 200 files gives -0.25.
            activeDownloads[key] = -((float)progress[0] / size);
            await Task.Delay(10);
        }

        Debug.Log("Unzipped into: " + destination);
        download.Dispose();
        // Once unpacking is done, the zip is deleted and the key removed, which marks the build as
        // installed.
        File.Delete(zipDestination);
        Debug.Log("Deleted Zip");
        activeDownloads.Remove(key);

        module.activeBuild = module.activeBuild;

        Dictionary<string, object> eventDictionary = new Dictionary<string, object>();
        eventDictionary.Add("name", authCredentials.Fullname);
        eventDictionary.Add("title", authCredentials.Title);
        eventDictionary.Add("titleIndex", authCredentials.TitleIndex);
        eventDictionary.Add("totalDonated", authCredentials.TotalDonated);
        eventDictionary.Add("game", game);
        eventDictionary.Add("os", os);
        eventDictionary.Add("version", version);
        AnalyticsEvent.Custom("[DOWNLOADED] " + game + "-" + version, eventDictionary);
    }
}

/*
 * Exercises the LoK builds screen: listing and rank gating, downloading, installing, playing,
 * uninstalling and moving the install folder. Open starts a Launcher, accepts the terms, opens the
 * game and its second tab, and waits for the four public build rows. Rows and Texts read the
 * active scene objects by name in scene order, so index 0 is the first listed build. Account sets
 * the server's login-status answer, and SignIn waits until the list has been rebuilt with the
 * wanted row count. Tests that answer the folder picker swap SFB.StandaloneFileBrowser.ReadLine
 * and put Console.ReadLine back right after the click.
 */
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

public class BuildsTests
{
    static Launcher Open(Action<StandInServer> setup = null)
    {
        var l = new Launcher(setup);
        ShowBuilds(l);
        return l;
    }

    static void ShowBuilds(Launcher l)
    {
        // The terms panel is accepted first so it is out of the way before the game view opens.
        l.Type("click TermsAccept");
        l.Type("click GameLoK");
        l.Type("click TabButton(Clone)#2");
        // Four rows is the list shown before anyone signs in.
        Assert.True(Launcher.Wait(() => Rows().Length == 4));
    }

    static BuildEntry[] Rows() => EngineLoop.SceneObjects().Where(o => o.activeInHierarchy && o.name == "BuildEntry(Clone)").Select(o => o.GetComponent<BuildEntry>()).ToArray();

    static string[] Texts(string name) => EngineLoop.SceneObjects().Where(o => o.activeInHierarchy && o.name == name).Select(o => o.GetComponent<Text>().text).ToArray();

    static Button Interact => Launcher.Find<Button>("InteractButton");

    /// <summary>
    /// Builds live at dir/LoK/version/LoK-Rebirth.exe. The default version 1.0.0 is the first row's
    /// build.
    /// </summary>
    static string Exe(string dir, string version = "1.0.0") => Path.Combine(dir, "LoK", version, "LoK-Rebirth.exe");

    // The sign-in answer: an account double-encoded as a JSON string.
    static Action<StandInServer> Account(string title, int index) => s => s.Override("/api/login-status", "\"" + JsonSerializer.Serialize(
        new { AccessToken = "test-access", RefreshToken = "test-refresh", Expiration = 3600, Fullname = "Tester", Title = title, TitleIndex = index }).Replace("\"", "\\\"") + "\"");

    static void SignIn(Launcher l, int rows)
    {
        // The first row is kept by reference because sign-in rebuilds the rows. A matching count
        // alone could pass before the rebuild, when the first row is still the old object.
        var old = Rows()[0];
        l.Type("click PatreonLogin");
        Assert.True(Launcher.Wait(() => Rows() is var r && r.Length == rows && r[0] != old && Interact.interactable));
    }

    static void Install(Launcher l)
    {
        // Installs whichever build is selected, which is the first one unless a test picked
        // another.
        l.Type("click InteractButton");
        Assert.True(Launcher.Wait(() => Rows()[0].installedText.text == "Installed"));
    }

    [Fact]
    public void BuildListShowsRanksAndTheSelectedBuildIsSavedAndRestored()
    {
        using var l = Open();
        // Each title joins the build name and version with two spaces. A "+" on a rank means that
        // rank and those above it.
        Assert.Equal(new[] { "Public Release 1.0  1.0.0", "Patron Build 0.9  0.9.0", "Warrior Preview 0.8  0.8.0", "Early Access 0.1  0.1.0" }, Texts("BuildEntryTitle"));
        Assert.Equal(new[] { "Public", "Peon +", "Warrior +", "Public" }, Texts("Rank"));
        Assert.Equal(new[] { "Public Alpha Release", "Patreon Early Alpha Release", "Patreon Early Alpha Release", "Public Alpha Release" }, Texts("BuildType"));
        l.Type("click BuildToggle#2");
        // Only one toggle is on at a time. Picking row 2 saves its version under
        // LoK_LastActiveBuild, and the restart reads that back to select row 2 again.
        Assert.Equal(new[] { false, true, false, false }, Rows().Select(r => r.toggleBtn.isOn));
        Assert.Equal("Patron Build 0.9", Launcher.TextOf("BuildTitle"));
        Assert.Equal("0.9.0", PlayerPrefs.GetString("LoK_LastActiveBuild"));
        l.Start();
        ShowBuilds(l);
        Assert.Equal("0.9.0", Launcher.Find<BuildsModule>("Builds").activeBuild);
        Assert.True(Rows()[1].toggleBtn.isOn);
    }

    [Fact]
    public void DevBuildsAreListedOnlyForTheDeveloperTitle()
    {
        // The account has the Developer title with TitleIndex -1. Before sign-in no developer-only
        // row is listed, and after it there are 5 rows with the dev build second.
        using var l = Open(Account("Developer", -1));
        Assert.DoesNotContain("Developers ONLY", Texts("Rank"));
        SignIn(l, 5);
        Assert.Equal("Developer Build 0.9.5  0.9.5-dev", Texts("BuildEntryTitle")[1]);
        Assert.Equal("Developers ONLY", Texts("Rank")[1]);
        l.Type("click BuildToggle#2");
        // The dev build is listed for this account, but its availability still reads "Only for
        // Developers" and it cannot be started.
        Assert.Equal("Only for Developers", Launcher.TextOf("BuildAvailability"));
        Assert.False(Interact.interactable);
    }

    [Fact]
    public void DownloadShowsProgressInstallsDeletesTheZipAndOffersPlay()
    {
        // A 1500 ms server delay keeps the download open long enough to see a percentage above 0%.
        using var l = Open(s => s.DownloadDelayMilliseconds = 1500);
        var row = Rows()[0];
        l.Type("click InteractButton");
        Assert.True(Launcher.Wait(() => Launcher.TextOf("InteractButtonText") is var t && t.EndsWith("%") && t != "0%"));
        // GetValueOrDefault gives 0 for a missing key, so the wait passes only once the LoK_1.0.0
        // entry exists with a negative value.
        Assert.True(Launcher.Wait(() => BuildsManager.activeDownloads.GetValueOrDefault("LoK_1.0.0") < 0));
        // "Installing..." lasts only a few frames, so frames are stepped one at a time, up to 400,
        // to catch it.
        for (int i = 0; i < 400 && row.installedText.text != "Installing..."; i++) EngineLoop.RunFrame();
        Assert.Equal("Installing...", row.installedText.text);
        Assert.True(Launcher.Wait(() => row.installedText.text == "Installed"));
        string games = Path.Combine(l.DataDir, "Games");
        Assert.True(File.Exists(Exe(games)));
        // The archive is removed from the version folder after it is unpacked.
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(Exe(games)), "*.zip"));
        Assert.True(Launcher.Wait(() => Interact.interactable && Launcher.Find<Image>("InteractButton").sprite.name == "PlaySprite"));
        // The first look-up of the install folder gives the same folder as the later ones.
        BuildsManager.gameDir = null;
        Assert.True(BuildsManager.HasGameversion("LoK", "1.0.0"));
    }

    [Fact]
    public void UnauthorizedInvalidAndFailedDownloadsAreRefused_ARankUnlocksItsBuilds()
    {
        // Downloads fail with an empty 500 answer. The Warrior account is only configured here and
        // is not signed in until later.
        using var l = Open(s => { s.Override("/api/download", "", 500); Account("Warrior", 2)(s); });
        // Before sign-in each gated build shows its reason and stays locked. Build 4 reads "Not
        // Available Anymore" and is not among those that unlock later.
        foreach (var (n, text) in new[] { (2, "Only for Patrons"), (3, "Only for Warriors +"), (4, "Not Available Anymore") })
        {
            l.Type("click BuildToggle#" + n);
            Assert.Equal(text, Launcher.TextOf("BuildAvailability"));
            Assert.False(Interact.interactable);
        }
        l.Type("click BuildToggle#1");
        l.Type("click InteractButton");
        // The public build may be downloaded, but the failed request ends in a popup and leaves no
        // executable behind.
        Assert.True(Launcher.Wait(() => Launcher.Logged("Displaying popup: True, Could not download")));
        Assert.False(File.Exists(Exe(Path.Combine(l.DataDir, "Games"))));
        // Signing in as Warrior at index 2 unlocks builds 2 and 3 and clears their availability
        // text.
        SignIn(l, 4);
        foreach (var n in new[] { 2, 3 })
        {
            l.Type("click BuildToggle#" + n);
            Assert.True(Interact.interactable);
            Assert.Equal("", Launcher.TextOf("BuildAvailability"));
        }
    }

    [Fact]
    public void CancelAbortsTheDownloadWithoutAPopup()
    {
        // A 4000 ms delay keeps the download running until the Cancel click lands.
        using var l = Open(s => s.DownloadDelayMilliseconds = 4000);
        l.Type("click InteractButton");
        Assert.True(Launcher.Wait(() => Launcher.TextOf("NegativeButtonText") == "Cancel"));
        l.Type("click NegativeButton");
        Assert.True(Launcher.Wait(() => Launcher.Logged("[End")));
        // A few more frames give any late popup time to appear before the test checks that none
        // did.
        EngineLoop.RunFrames(5);
        Assert.False(Launcher.Logged("[Popup]"));
        Assert.Empty(BuildsManager.activeDownloads);
        Assert.False(File.Exists(Exe(Path.Combine(l.DataDir, "Games"))));
        Assert.True(Interact.interactable);
    }

    [Fact]
    public void PlayRunsTheGameMutedAndPausedThenRestores_MissingFilesSaySo()
    {
        // An account with an empty title at index -1 is enough to install and play the public
        // build under the name Tester.
        using var l = Open(Account("", -1));
        SignIn(l, 4);
        Install(l);
        AudioListener.volume = 0.6f;
        bool paused = false;
        l.Type("click InteractButton");
        // The mute and pause last only while the game runs, so `paused` is latched with |= on
        // whichever poll sees them. The wait then also needs the session-end log.
        Assert.True(Launcher.Wait(() => (paused |= AudioListener.volume == 0 && Time.timeScale == 0) && Launcher.Logged("[END SESSION] LoK-1.0.0")));
        Assert.True(Launcher.Logged("[START SESSION] LoK-1.0.0 name=Tester"));
        // After the session the volume set before play, 0.6, and the time scale 1 are both
        // restored.
        Assert.Equal(0.6f, AudioListener.volume);
        Assert.Equal(1, Time.timeScale);
        // The access token is written to Credentials.json in the temporary cache for the game to
        // read.
        Assert.Contains("test-access", File.ReadAllText(Path.Combine(Application.temporaryCachePath, "Credentials.json")));
        Assert.True(Launcher.Wait(() => Interact.interactable));

        // With the executable gone, Play shows a popup and the button falls back to Download.
        File.Delete(Exe(Path.Combine(l.DataDir, "Games")));
        l.Type("click InteractButton");
        Assert.True(Launcher.Wait(() => Launcher.Logged("Displaying popup: True, Cannot find game files")));
        Assert.True(Launcher.Wait(() => Interact.interactable && Launcher.Find<Image>("InteractButton").sprite.name == "DownloadSprite"));
    }

    [Fact]
    public void UninstallAfterConfirmDeletesTheBuildAndOffersDownload()
    {
        using var l = Open();
        Install(l);
        // An installed build turns the negative button into Uninstall. The confirm popup is opened
        // with false, which also shows a cancel choice.
        Assert.Equal("Uninstall", Launcher.TextOf("NegativeButtonText"));
        l.Type("click NegativeButton");
        Assert.True(Launcher.Logged("Displaying popup: False, Are you sure?"));
        string version = Path.GetDirectoryName(Exe(Path.Combine(l.DataDir, "Games")));
        // Enough files that the deletion lasts past the frame that starts it.
        for (int i = 0; i < 2000; i++) File.WriteAllText(Path.Combine(version, "data" + i), "");
        // The click is queued and exactly one frame is run, so the "Uninstalling..." text can be
        // read while the 2000 extra files are still being deleted.
        TypedInput.Enqueue("click PopupConfirm");
        EngineLoop.RunFrame();
        Assert.Equal("Uninstalling...", Launcher.TextOf("NegativeButtonText"));
        Assert.True(Launcher.Wait(() => !Directory.Exists(version) && Interact.interactable && Launcher.Find<Image>("InteractButton").sprite.name == "DownloadSprite"));
        // With nothing installed the negative button is hidden.
        Assert.DoesNotContain("NegativeButton", l.Screen);
    }

    [Fact]
    public void InstallFolderIsShownChangedWithTheBuildsMovedAndOpened_ViewPost()
    {
        using var l = Open();
        Install(l);
        // A folder name of 130 characters makes the directory label shorten the path.
        string old = Path.Combine(l.DataDir, "Games"), moved = Path.Combine(l.DataDir, new string('n', 130));
        l.Type("hover OpenDirectory");
        Assert.Equal("Open Install Directory (" + old + ")", Launcher.TextOf("DirectoryText"));
        SFB.StandaloneFileBrowser.ReadLine = () => moved;
        // Queuing the click and running one frame lets the picker read the swapped ReadLine during
        // that frame, before the original is put back.
        TypedInput.Enqueue("click ChangeDirectory");
        EngineLoop.RunFrame();
        SFB.StandaloneFileBrowser.ReadLine = Console.ReadLine;
        // The chosen folder is saved in the GameDirectory data file.
        Assert.Equal(moved, FileHelper.LoadDataFile("GameDirectory"));
        Assert.True(Launcher.Wait(() => File.Exists(Exe(moved)) && !BuildsManager.ensuringMoving));
        // A move can end before a frame shows it; while one runs, the button shows its progress.
        BuildsManager.ensuringMoving = true;
        // With the flag on and progress at 42, the interact button reads "Moving Directories...
        // 42%".
        BuildsManager.ensuringMovingProgress = 42;
        EngineLoop.RunFrame();
        Assert.Equal("Moving Directories... 42%", Launcher.TextOf("InteractButtonText"));
        BuildsManager.ensuringMoving = false;
        EngineLoop.RunFrames(2);
        // Once the flag clears, the progress goes back to 0 within two frames, and the old version
        // folder no longer exists.
        Assert.Equal(0, BuildsManager.ensuringMovingProgress);
        Assert.False(Directory.Exists(Path.GetDirectoryName(Exe(old))));
        l.Type("hover ChangeDirectory");
        // A long path is shown as its first 60 and last 60 characters joined by "...", which makes
        // 123 characters.
        Assert.Equal("Change Install Directory (" + moved[..60] + "..." + moved[^60..] + ")", Launcher.TextOf("DirectoryText"));
        l.Type("click OpenDirectory");
        Assert.True(Launcher.Logged("[File browser] Open " + moved));
        Assert.True(Launcher.Wait(() => Rows()[0].installedText.text == "Installed"));
        l.Type("click ViewPost");
        Assert.True(Launcher.Logged("[Browser] Open " + l.Server.BaseUrl + "/posts/1.0.0"));
        // Build 4 has no post, so ViewPost is hidden once it is selected.
        l.Type("click BuildToggle#4");
        Assert.DoesNotContain("ViewPost", l.Screen);

        // A folder that can't be made: nothing moves, and the folder can be changed again.
        File.WriteAllText(Path.Combine(l.DataDir, "file"), "");
        // A path below a regular file cannot be made into a folder.
        SFB.StandaloneFileBrowser.ReadLine = () => Path.Combine(l.DataDir, "file", "games");
        l.Type("click ChangeDirectory");
        SFB.StandaloneFileBrowser.ReadLine = Console.ReadLine;
        // After the failed change the button works again and the build stays where it was.
        Assert.True(Launcher.Wait(() => Launcher.Find<Button>("ChangeDirectory").interactable));
        Assert.True(File.Exists(Exe(moved)));
    }

    [Fact]
    public void InstallFolderOnAnotherFileSystemGetsTheBuildsCopiedAndTheOldOnesDeleted()
    {
        // A folder on a separate file system is needed, so the test runs only where /dev/shm
        // exists and not on Windows.
        if (OperatingSystem.IsWindows() || !Directory.Exists("/dev/shm"))
            return; // no second file system here
        using var l = Open();
        Install(l);
        string moved = Path.Combine("/dev/shm", "launcher-test-" + Path.GetRandomFileName());
        try
        {
            SFB.StandaloneFileBrowser.ReadLine = () => moved;
            l.Type("click ChangeDirectory");
            SFB.StandaloneFileBrowser.ReadLine = Console.ReadLine;
            Assert.True(Launcher.Wait(() => File.Exists(Exe(moved)) && !BuildsManager.ensuringMoving));
            // The UserExecute bit must survive the copy to the other file system, or the game
            // could not be started there.
            Assert.True(File.GetUnixFileMode(Exe(moved)).HasFlag(UnixFileMode.UserExecute));
            Assert.False(Directory.Exists(Path.GetDirectoryName(Exe(Path.Combine(l.DataDir, "Games")))));
            Assert.True(Launcher.Wait(() => Rows()[0].installedText.text == "Installed"));
        }
        finally
        {
            // The temporary folder is removed even when an assertion fails.
            Directory.Delete(moved, true);
        }
    }
}

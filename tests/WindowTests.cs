/*
 * xUnit tests that drive a Launcher through typed text commands and step the engine with
 * EngineLoop, then read window, zoom, audio and UI state through static lookups. Each test builds
 * its own Launcher in a using declaration, so it is disposed when the test method ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowTests
{
    /// <summary>
    /// Sends one separate "click" command per repetition, so stepped controls such as zoom advance
    /// once per call.
    /// </summary>
    static void Click(Launcher l, string name, int times = 1)
    {
        for (int i = 0; i < times; i++) l.Type("click " + name);
    }

    [Fact]
    public void WindowDragsResizesMaximizesMinimizesAndCloses()
    {
        using var l = new Launcher();
        Assert.True(Launcher.Logged("[Window] min width 700") && Launcher.Logged("[Window] min height 400"));
        Assert.True(Window.GetRect().width >= 700 && Window.GetRect().height >= 400);
        // A press near the top edge starts a move with the default cursor, while one near the
        // bottom-right corner starts a resize with the diagonal cursor; each release ends the
        // drag.
        l.Type("press 600 10");
        Assert.True(Window.MoveWindow);
        Assert.Equal("DefaultCursor", Cursor.current);
        l.Type("release 600 10");
        Assert.False(Window.MoveWindow);
        l.Type("press 1270 710");
        Assert.True(Window.ResizeWindow);
        Assert.Equal("DiagonalRightCursor", Cursor.current);
        l.Type("release 1270 710");
        Assert.False(Window.ResizeWindow);
        Click(l, "Maximize");
        Assert.True(Window.IsMaximized());
        Assert.Equal(1920, Window.GetRect().width);
        Click(l, "Maximize");
        Assert.False(Window.IsMaximized());
        Assert.Equal(1280, Window.GetRect().width);
        Click(l, "Minimize");
        Assert.True(Window.IsMinimized());
        // The debug text only refreshes on a frame, so one frame is run after enabling it.
        Launcher.Find<WindowModule>("Window").showText = true;
        EngineLoop.RunFrames(1);
        Assert.Contains("Window Is Maximized: False", Launcher.TextOf("WindowDebugText"));
        Click(l, "Close");
        Assert.True(EngineLoop.quitRequested);
    }

    [Fact]
    public void ZoomStepsWithinItsClampScalesTheCanvasAndIsRestoredAtStart()
    {
        using var l = new Launcher();
        var a = LauncherModule.instance.aspectRatio;
        // Six steps in stop at 1.5 and nine steps out stop at 0.7; nine steps of 0.1 down from 1.5
        // would give 0.6, so 0.7 is the lower clamp.
        Click(l, "ZoomIn", 6);
        Assert.Equal(1.5f, a.zoom, 3);
        Click(l, "ZoomOut", 9);
        Assert.Equal(0.7f, a.zoom, 3);
        Click(l, "ZoomIn");
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("Zoom"), 3);
        // The canvas width scales with zoom: 1280 × 1.8 × 0.8 = 1843.2.
        Assert.Equal(1280 * 1.8f * 0.8f, Launcher.Find<CanvasScaler>("Canvas").referenceResolution.x, 1);
        // Start reads the saved Zoom back, and a stored 3 comes back clamped to 1.5.
        l.Start();
        Assert.Equal(0.8f, LauncherModule.instance.aspectRatio.zoom, 3);
        PlayerPrefs.SetFloat("Zoom", 3);
        l.Start();
        Assert.Equal(1.5f, LauncherModule.instance.aspectRatio.zoom, 3);
    }

    [Fact]
    public void ButtonsPlayHoverClickAndViewSwitchSounds()
    {
        using var l = new Launcher();
        var audio = AudioManager.instance.audioSource;
        l.Type("hover ShowDataPath");
        Assert.Equal("HoverClip", audio.lastPlayed?.name);
        Click(l, "ShowDataPath");
        Assert.Equal("ClickClip", audio.lastPlayed?.name);
        // Switching views plays two sounds, and the switch-views clip is the last one.
        int played = audio.playCount;
        Click(l, "GameLoK");
        Assert.Equal(played + 2, audio.playCount);
        Assert.Equal("SwitchViewsClip", audio.lastPlayed?.name);
    }

    [Fact]
    public void SmallPartsLoadingScrollRankTogglesConfettiAndDataPath()
    {
        // The news endpoint returns unparsable text, so the feed has to fall back, and "Not Found
        // Cached" is logged.
        using var l = new Launcher(s => s.Override("/news/launcher", "garbage"));
        // Counts the dots after the seven letters of "Loading". Each 0.4 s skip adds one dot,
        // wrapping modulo 4, so 3 dots become 0.
        int dots = Launcher.TextOf("LoadingTextLabel").Length - 7;
        for (int i = 1; i <= 4; i++)
        {
            EngineLoop.Skip(0.4f);
            EngineLoop.RunFrames(1);
            Assert.Equal("Loading" + new string('.', (dots + i) % 4), Launcher.TextOf("LoadingTextLabel"));
        }
        var background = Launcher.Find<RawImage>("Background");
        float x = background.uvRect.x;
        EngineLoop.RunFrames(3);
        // A rising uvRect.x shows that the background scrolls every frame.
        Assert.True(background.uvRect.x > x);
        // Selecting Warrior after Peon switches Peon back to its off sprite.
        Click(l, "RankPeon");
        Click(l, "RankWarrior");
        Assert.Equal("WarriorOn", Launcher.Find<Image>("RankWarrior").sprite.name);
        Assert.Equal("PeonOff", Launcher.Find<Image>("RankPeon").sprite.name);
        Assert.Equal("Warrior", Launcher.TextOf("RankName"));
        Assert.Equal("The Warrior tier.", Launcher.TextOf("RankDescription"));
        Click(l, "WelcomeConfetti");
        Assert.True(Launcher.Find<ParticleSystem>("Confetti").isPlaying);
        Click(l, "ShowDataPath");
        Assert.Equal(Path.Combine(l.DataDir, "Games") + "/", Launcher.TextOf("DataPathText"));
        Assert.True(Launcher.Wait(() => Launcher.Logged("Not Found Cached")));
        EngineLoop.RunFrames(1);
        var news = Launcher.Find<NewsFeedModule>("LauncherNews").transform;
        Assert.Equal(5, news.childCount);
        for (int i = 0; i < 5; i++)
        {
            // Each of the five children is 0.2 less opaque than the one before, and its Loading
            // animation starts 0.5 s later.
            Assert.Equal(1 - 0.2f * i, news.GetChild(i).GetComponent<CanvasGroup>().alpha, 3);
            Assert.Equal(-0.5f * i, news.GetChild(i).GetComponent<Animation>()["Loading"].time);
        }
    }
}

/*
 * Covers start-up and the launcher's views: config, policies, ranks, news, featured items, social
 * links, game tabs, credits search, terms, the update check and popups. OnlineThenDown waits for
 * the game and home news, then for every logged HTTPS request to be marked done or lost, and then
 * stops the server so a later Start runs offline from the caches. EngineLoop.Skip advances time so
 * timeouts and timed refetches can be checked without waiting in real time. Count reads the shared
 * log under its lock, and Shown reads an entry title by its child index.
 */
using UnityEngine;

public class StartTests
{
    /// <summary>
    /// Null lines are skipped before matching.
    /// </summary>
    static int Count(string text) { lock (EngineLoop.log) return EngineLoop.log.Count(l => l != null && l.Contains(text)); }

    static string Shown(string module, int i) =>
        Launcher.Find<EntriesModule<News.Entry>>(module).entryHolder.GetChild(i).GetComponent<NewsEntry>().titleText.text;

    static Launcher OnlineThenDown()
    {
        var launcher = new Launcher();
        Assert.True(Launcher.Wait(() => launcher.Screen.Contains("Version 1.0.0 released")));
        launcher.Type("click Home");
        // Both feeds are loaded first so their caches exist for the offline starts.
        Assert.True(Launcher.Wait(() => launcher.Screen.Contains("Launcher 1.0 is out")));
        // The server goes down once no request of the start-up is still on its way.
        Func<bool> idle = () => Count("[HTTPS] Performing") == Count("[HTTPS] Performed") + Count("Network Connection Lost");
        // The launcher must be idle and then stay idle for 0.5, so stopping the server cuts off no
        // late start-up request.
        Assert.True(Launcher.Wait(idle) && !Launcher.Wait(() => !idle(), 0.5f));
        launcher.Server.Stop();
        return launcher;
    }

    [Fact]
    public void StartUpFetchesConfigPoliciesRanksAndShowsTheMainView()
    {
        using var launcher = new Launcher();
        // The fetched config is cached as Cache/Config.cache.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Cache", "Config.cache")));
        Assert.Equal(launcher.Server.BaseUrl + "/builds", LauncherManager.instance.configData.LoKBuildsURL);
        Assert.Equal(5, LauncherManager.instance.ranksData.Length);
        Assert.NotNull(LauncherManager.instance.ranksData[2].sprite);
        Assert.True(Launcher.Wait(() => LauncherModule.instance.mainCanvasGroup.alpha == 1));
        Assert.Equal(0, LauncherModule.instance.splashCanvasGroup.alpha);
        Assert.Contains("TermsAccept", launcher.Screen);

        // A load that hangs past 12.5 s: the splash shows, then the "Timedout" popup and the main view.
        LauncherManager.instance.loadedConfig = false;
        // With loadedConfig reset, Load shows the splash again at alpha 1.
        LauncherManager.instance.Load();
        Assert.Equal(1, LauncherModule.instance.splashCanvasGroup.alpha);
        // Skipping 13 s passes the 12.5 s limit, so the next frame marks the config loaded and
        // shows the Timedout popup.
        EngineLoop.Skip(13);
        EngineLoop.RunFrames(1);
        Assert.True(LauncherManager.instance.loadedConfig);
        Assert.Equal("Timedout", Launcher.TextOf("PopupTitle"));
        Assert.True(LauncherModule.instance.mainCanvasGroup.blocksRaycasts);
        Assert.True(Launcher.Wait(() => LauncherModule.instance.mainCanvasGroup.alpha == 1 && LauncherManager.instance.loadedConfig));

        // A config that does not parse: the cached one is used and kept.
        string cache = Path.Combine(Application.persistentDataPath, "Cache", "Config.cache"), cached = File.ReadAllText(cache);
        // A config that does not parse falls back to the cache, and the cache file keeps its
        // earlier text unchanged.
        launcher.Server.Override("/config", "{ not json");
        launcher.Start();
        Assert.Equal(launcher.Server.BaseUrl + "/builds", LauncherManager.instance.configData.LoKBuildsURL);
        Assert.Equal(cached, File.ReadAllText(cache));
    }

    [Fact]
    public void OfflineStartTakesConfigAndListsFromTheCaches()
    {
        using var launcher = OnlineThenDown();
        launcher.Start();
        Assert.Equal(launcher.Server.BaseUrl + "/news/launcher", LauncherManager.instance.configData.NewsURL);
        Assert.Equal(5, LauncherManager.instance.ranksData.Length);
        Assert.True(Launcher.Wait(() => launcher.Screen.Contains("Version 1.0.0 released")));
        // The offline start shows the Connection Lost prompt only once.
        Assert.Equal(1, Count("Connection Lost!"));

        File.Delete(Path.Combine(Application.persistentDataPath, "Cache", "Config.cache"));
        launcher.Start();
        // With the config cache deleted, the launcher uses its built-in config, whose news URL is
        // not the test server's.
        Assert.Equal("http://127.0.0.1:5080/news/launcher", LauncherManager.instance.configData.NewsURL);

        // No caches at all: the lists stay unloaded without errors.
        Directory.Delete(Path.Combine(Application.persistentDataPath, "Cache"), true);
        launcher.Start();
        foreach (var line in new[] { "click GameLoK", "click TabButton(Clone)#2", "click Home", "click CheckForUpdates" }) launcher.Type(line);
        // Lists with no cache log "Not Found Cached" and stay empty.
        Assert.True(Launcher.Wait(() => Launcher.Logged("Not Found Cached @ http://127.0.0.1:5080/launcher-versions")));
        EngineLoop.RunFrames(5);
        Assert.False(Launcher.Logged("Exception"));
    }

    [Fact]
    public void FailedFetchesPromptOncePer500SecondsAndKeepTheCache()
    {
        using var launcher = OnlineThenDown();
        string failed = "Error retrieving @ " + launcher.Server.BaseUrl + "/news/launcher";
        // Each pass skips 401 s, so the 400 s refetch is due and fails. Prompts come at the first
        // failure, about 401 s in, and at the third, about 1203 s. The second, about 802 s in, is
        // under 500 s after the first prompt, so it shows none.
        foreach (var (fails, prompts) in new[] { (1, 1), (2, 1), (3, 2) })
        {
            EngineLoop.Skip(401);
            launcher.Type("click Home");
            Assert.True(Launcher.Wait(() => Count(failed) == fails));
            Assert.Equal(prompts, Count("Connection Lost!"));
        }
        // Confirming the prompt sends a connectivity request. The news then shows from the cache
        // within a limit of 2.
        launcher.Type("click PopupConfirm");
        Assert.True(Launcher.Wait(() => Launcher.Logged("Web Request to: https://google.com/")));
        Assert.True(Launcher.Wait(() => launcher.Screen.Contains("Launcher 1.0 is out"), 2));
    }

    [Fact]
    public void HomeShowsNewsFeaturedAndSocialAndRefetchesAfter400Seconds()
    {
        using var launcher = new Launcher();
        launcher.Type("click Home");
        Assert.True(Launcher.Wait(() => launcher.Screen.Contains("Launcher 1.0 is out") && Launcher.TextOf("FeaturedHeader") != ""));
        Assert.Equal("Welcome", Shown("LauncherNews", 0));
        Assert.Equal("Launcher 1.0 is out", Shown("LauncherNews", 2));
        Assert.Equal("Welcome back", Launcher.TextOf("FeaturedHeader"));
        foreach (var header in new[] { "Join the community", "Support the game", "Welcome back" })
        {
            // NextFeatured steps through three items and wraps back to the first.
            launcher.Type("click NextFeatured");
            Assert.Equal(header, Launcher.TextOf("FeaturedHeader"));
        }
        Assert.Equal("Pick a build and play.", Launcher.TextOf("FeaturedDescription"));
        Assert.NotNull(Launcher.Find<UnityEngine.UI.Image>("FeaturedImage").sprite);
        Assert.True(Launcher.Wait(() => launcher.Screen.Contains("SocialMediaEntry(Clone)")));
        launcher.Type("click SocialMediaEntry(Clone)");
        Assert.True(Launcher.Logged("[SOCIAL MEDIA] Videos") && Launcher.Logged("[Browser] Open https://example.com/videos"));

        string fetch = "Getting @ " + launcher.Server.BaseUrl + "/news/launcher";
        int fetches = Count(fetch);
        launcher.Type("click Home");
        // Opening Home again within 400 s reuses the news, while after 401 s it fetches once more.
        // ForceRefresh fetches whatever the time.
        Assert.Equal(fetches, Count(fetch));
        EngineLoop.Skip(401);
        launcher.Type("click Home");
        Assert.True(Launcher.Wait(() => Count(fetch) == fetches + 1));
        Launcher.Find<NewsFeedModule>("LauncherNews").ForceRefresh();
        Assert.True(Launcher.Wait(() => Count(fetch) == fetches + 2));
        string featured = "Getting @ " + launcher.Server.BaseUrl + "/foregrounds/launcher";
        fetches = Count(featured);
        var image = Launcher.Find<UnityEngine.UI.Image>("FeaturedImage");
        var shown = image.sprite;
        Launcher.Find<ForegroundModule>("Featured").ForceRefresh();
        // A forced refresh of the featured items fetches them again and swaps in a new image.
        Assert.True(Launcher.Wait(() => Count(featured) == fetches + 1 && image.sprite != shown));
    }

    [Fact]
    public void GameViewBuildsOneTabPerScreenAndSwitchesTabs()
    {
        using var launcher = new Launcher();
        launcher.Type("click GameLoK");
        // gameEntryIndex is 0 for LoK and goes back to -1 on Home.
        Assert.Equal(0, LauncherModule.instance.gameEntryIndex);
        var tabs = EngineLoop.SceneObjects().Where(o => o.name == "TabButton(Clone)" && o.activeInHierarchy).ToList();
        Assert.Equal(4, tabs.Count);
        launcher.Type("click TabButton(Clone)#2");
        var screens = LauncherModule.instance.gameEntries[0].gameScreens;
        Assert.True(Launcher.Wait(() => screens[1].canvasGroup.interactable));
        Assert.False(screens[0].canvasGroup.interactable);
        // The selected tab hides its second child, while the unselected ones keep it shown.
        Assert.False(tabs[1].transform.GetChild(1).gameObject.activeSelf);
        Assert.True(tabs[0].transform.GetChild(1).gameObject.activeSelf);
        // The fourth tab opens the wiki in the browser and leaves the second screen selected.
        launcher.Type("click TabButton(Clone)#4");
        Assert.True(Launcher.Wait(() => Launcher.Logged("[Browser] Open " + launcher.Server.BaseUrl + "/wiki")));
        Assert.True(screens[1].canvasGroup.interactable);
        launcher.Type("click Home");
        Assert.Equal(-1, LauncherModule.instance.gameEntryIndex);
        Assert.True(LauncherModule.instance.launcherContent.interactable);
        Assert.False(LauncherModule.instance.gameEntries[0].canvasGroup.interactable);
    }

    [Fact]
    public void GameNewsEntriesExpandCollapseAndLinkOut()
    {
        using var launcher = new Launcher();
        launcher.Type("click GameLoK");
        Assert.True(Launcher.Wait(() => launcher.Screen.Contains("Version 1.0.0 released")));
        Assert.Equal("Thank you", Shown("GameNews", 0));
        var rows = Launcher.Find<NewsFeedModule>("GameNews").entryHolder.Cast<Transform>().Select(t => t.GetComponent<NewsEntry>()).ToList();
        Assert.False(rows[0].hyperLink.gameObject.activeSelf);
        launcher.Type("click NewsEntry(Clone)");
        // An entry is 80 high when collapsed and 180 when expanded.
        Assert.True(Launcher.Wait(() => rows[0].rectTransform.sizeDelta.y == 180));
        launcher.Type("click NewsEntry(Clone)");
        Assert.True(Launcher.Wait(() => rows[0].rectTransform.sizeDelta.y == 80));
        launcher.Type("click NewsLink#2");
        Assert.True(Launcher.Logged("[Browser] Open " + launcher.Server.BaseUrl + "/posts/1.0.0"));
    }

    [Fact]
    public void CreditsGroupRolesInColumnsAndSearchWraps()
    {
        using var launcher = new Launcher();
        launcher.Type("click GameLoK");
        launcher.Type("click TabButton(Clone)#3");
        Assert.True(Launcher.Wait(() => launcher.Screen.Contains("Dev Donor")));
        // Joins each child's text with "|". Children with no Text component come out as empty
        // pieces, which mark the gaps between groups.
        string Column(string name) => string.Join("|", Launcher.Find<Transform>(name).Cast<Transform>().Select(t => t.GetComponent<UnityEngine.UI.Text>()?.text));
        // The wait lasts until the left column no longer begins with an empty piece, which means
        // the layout has settled.
        Assert.True(Launcher.Wait(() => !Column("LeftColumn").StartsWith("|")));
        Assert.Equal("Programming|Alex Stone|Sam Rivers|Pat Brook|Music|Lee Moss|Dana Reed||Subscribers|Cleo Supporter|Dev Donor", Column("LeftColumn"));
        Assert.Equal("Art|Jo Fields|Kim Hale|Writing|Robin Vale||Subscribers|Ada Patron|Ben Backer", Column("RightColumn"));

        launcher.Type("type CreditsSearch RO");
        // "RO" gives 4 matches. The first is highlighted with the ffff00ff colour tag, and only
        // one text carries it.
        Assert.Equal("1/4", Launcher.TextOf("SearchResultsText"));
        Assert.Single(Launcher.Find<CreditsModule>("Credits").spawnedTexts, t => t.text.Contains("ffff00ff"));
        // Up from 1 wraps to 4, down from 4 wraps to 1, and down again goes to 2.
        foreach (var (button, shown) in new[] { ("SearchUp", "4/4"), ("SearchDown", "1/4"), ("SearchDown", "2/4") })
        {
            launcher.Type("click " + button);
            Assert.Equal(shown, Launcher.TextOf("SearchResultsText"));
        }
        launcher.Type("type CreditsSearch color");
        // "color" finds nothing, even though the highlight tag contains that word.
        Assert.Equal("No results...", Launcher.TextOf("SearchResultsText"));
        launcher.Type("type CreditsSearch");
        Assert.DoesNotContain("SearchResults", launcher.Screen);
    }

    [Fact]
    public void TermsShowUntilTheLatestPolicyIsAccepted()
    {
        using var launcher = new Launcher();
        Assert.StartsWith("By using", Launcher.TextOf("TermsText"));
        launcher.Type("click TermsReview");
        Assert.True(Launcher.Logged("[Browser] Open https://example.com/policies/2"));
        launcher.Type("click TermsAccept");
        Assert.DoesNotContain("TermsAccept", launcher.Screen);
        // The accepted policy version is saved under Policies_Ver1, so a restart with the same
        // version shows no terms.
        Assert.Equal("2", PlayerPrefs.GetString("Policies_Ver1"));
        launcher.Start();
        Assert.DoesNotContain("TermsAccept", launcher.Screen);
        launcher.Server.Override("/policies", "[{\"Version\":\"3\",\"URL\":\"https://example.com/policies/3\"}]");
        launcher.Start();
        // A newer policy version brings the terms back with the "updated" text after two frames.
        EngineLoop.RunFrames(2);
        Assert.StartsWith("The terms and conditions have been updated", Launcher.TextOf("TermsText"));
    }

    [Fact]
    public void CheckForUpdatesTellsUpToDateOrOutdated()
    {
        using var launcher = new Launcher();
        launcher.Type("click CheckForUpdates");
        Assert.True(Launcher.Wait(() => Launcher.TextOf("PopupTitle") == "You're up to date!"));
        // The newest listed version, 1.2.0, is higher than 1.0.0, so the popup reports it as
        // outdated.
        launcher.Server.Override("/launcher-versions", "[{\"Version\":\"1.0.0\"},{\"Version\":\"1.2.0\"}]");
        launcher.Type("click CheckForUpdates");
        Assert.True(Launcher.Wait(() => Launcher.TextOf("PopupTitle") == "Outdated! Up to date version - 1.2.0"));
        // Versions compare as numbers, not as text.
        launcher.Server.Override("/launcher-versions", "[{\"Version\":\"0.10.0\"},{\"Version\":\"1.0.00\"}]");
        launcher.Type("click CheckForUpdates");
        Assert.True(Launcher.Wait(() => Launcher.TextOf("PopupTitle") == "You're up to date!"));
    }

    [Fact]
    public void PopupCallsBackTrueOnConfirmAndFalseOnClose()
    {
        using var launcher = new Launcher();
        var answers = new List<bool>();
        // A popup opened with true shows only the confirm button, and one opened with false adds a
        // cancel button. Confirm passes true to the callback and cancel passes false.
        PopupModule.instance.Open(true, "Title", "Text", "Yes", "No", answers.Add);
        Assert.DoesNotContain("PopupCancel", launcher.Screen);
        launcher.Type("click PopupConfirm");
        Assert.Equal(new[] { true }, answers);
        PopupModule.instance.Open(false, "Title", "Text", "Yes", "No", answers.Add);
        Assert.Contains("PopupCancelText \"No\"", launcher.Screen);
        launcher.Type("click PopupCancel");
        Assert.Equal(new[] { true, false }, answers);
        Assert.DoesNotContain("PopupTitle", launcher.Screen);
    }
}

/*
 * Drives the launcher's account flow end to end by typing UI commands such as "click X" and "hover
 * X" into a Launcher, then checking the log, the rendered screen text and the shared
 * AccountManager instance. The helpers build a double-encoded login-status answer, sign in by
 * waiting for the welcome animation to play again, and open the supporter offer once its rank list
 * is filled. Each test owns a Launcher in a using block. Start launches it again with the same
 * server, which is how the tests check what survives a restart. Server.Override swaps a route's
 * answer, and later requests see the new body.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using static AccountManager;

public class AccountTests
{
    /// <summary>
    /// The property is read again on every use, so after a restart it points at the current
    /// singleton rather than an earlier one.
    /// </summary>
    static AccountManager M => AccountManager.instance;

    /// <summary>
    /// Serializes twice. The inner call makes the account object's JSON, and the outer call wraps
    /// that text as a JSON string literal, so the server answers with an account encoded twice.
    /// </summary>
    static string Account(string title, int index) => JsonConvert.SerializeObject(JsonConvert.SerializeObject(new AuthCredentialsModel
    {
        AccessToken = "standin-access-a", RefreshToken = "standin-refresh-a", Expiration = 3600,
        Fullname = "Sub", ProfilePic = "{base}/images/p.png", Title = title, TitleIndex = index,
    }));

    /// <summary>
    /// Shortens the status poll interval to 0.1 and notes the welcome animation's play count. It
    /// then clicks the given login button and waits for the count to rise, which is taken as the
    /// sign that the sign-in finished.
    /// </summary>
    static void SignIn(Launcher l, string via = "PatreonLogin")
    {
        M.loginPollInterval = 0.1f;
        int played = WelcomeModule.instance.animation.playCount;
        l.Type("click " + via);
        Assert.True(Launcher.Wait(() => WelcomeModule.instance.animation.playCount > played), "not signed in");
    }

    /// <summary>
    /// Takes a lock because the log list is shared with the code that appends to it while the test
    /// reads.
    /// </summary>
    static int Count(string text) { lock (EngineLoop.log) return EngineLoop.log.Count(x => x.Contains(text)); }

    static void Offer(Launcher l)
    {
        // The offer panel lists the rank entries, so it is opened only after they have arrived.
        Assert.True(Launcher.Wait(() => PatronAdModule.instance.rankEntries.Count > 0));
        l.Type("click SupporterOffer");
    }

    /// <summary>
    /// Polls the rendered screen text with a wait limit of 3 instead of Wait's default.
    /// </summary>
    static bool Shows(Launcher l, string text) => Launcher.Wait(() => l.Screen.Contains(text), 3);

    [Fact]
    public void BrowserSignInPollsTheStatusThenShowsTheAccount()
    {
        using var l = new Launcher();
        // Takes a baseline of builds requests before signing in, so the later check proves that
        // the sign-in itself triggered a fresh builds request.
        int builds = Count("Getting @ " + l.Server.BaseUrl + "/builds");
        // A 0.3 interval leaves room to see the status endpoint polled at least twice before the
        // account is accepted.
        M.loginPollInterval = 0.3f;
        l.Type("click PatreonLogin");
        // Only the prefix is matched because the session token appended to the URL varies.
        Assert.True(Launcher.Logged("[Browser] Open " + l.Server.BaseUrl + "/signin/patreon?sessionToken="));
        Assert.True(Launcher.Wait(() => M.loggedInUsing == LoginType.Patreon));
        Assert.True(Count("Performed GET Web Request to: " + l.Server.BaseUrl + "/api/login-status") >= 2);
        // The account bar shows the name cut short, while the welcome name further on holds it in
        // full.
        Assert.True(Shows(l, "UserName \"Stand-in Player With\""));
        Assert.NotNull(Launcher.Find<Image>("UserIcon").sprite);
        Assert.True(Launcher.Wait(() => Launcher.TextOf("WelcomeName") == "Stand-in Player With A Long Name"));
        Assert.StartsWith("Welcome to ", Launcher.TextOf("WelcomeText"));
        // An account without a supporter rank plays WelcomeRegular, while a ranked one plays
        // WelcomePatron, as the badge test shows.
        Assert.Equal("WelcomeRegular", WelcomeModule.instance.animation.playedClip);
        Assert.True(Count("Getting @ " + l.Server.BaseUrl + "/builds") > builds, "builds not refreshed");
        l.Type("click AccountMenu");
        l.Type("click HideMe");
        // HideMe replaces the shown name with asterisks.
        Assert.True(Shows(l, "UserName \"*************\""));
    }

    [Fact]
    public void ExpiredStatusOrMissingSignInUrlShowsItsPopup()
    {
        // Reads the config the server serves, so that a single route can be cut out of it.
        string config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "config.json"));
        using var l = new Launcher(s =>
        {
            // With the Patreon sign-in URL removed, a Patreon login fails before any browser
            // opens. Login status answers "Expired" for any provider.
            s.Override("/config", config.Replace("{base}/signin/patreon", ""));
            s.Override("/api/login-status", "Expired");
        });
        l.Type("click PatreonLogin");
        Assert.True(Launcher.Logged("Could not connect to our servers..."));
        Assert.False(Launcher.Logged("[Browser] Open"));
        // A failed attempt resets loggingInUsing to None, so another login can start.
        Assert.Equal(LoginType.None, M.loggingInUsing);
        l.Type("click SubscribeStarLogin");
        // The SubscribeStar attempt still reaches the status poll, and the Expired answer ends it
        // with a popup and no account.
        Assert.True(Launcher.Wait(() => Launcher.Logged(", Expired!,")));
        Assert.Equal(LoginType.None, M.loggingInUsing);
        Assert.Equal(LoginType.None, M.loggedInUsing);
        Assert.True(Shows(l, "PatreonLogin"));
    }

    [Fact]
    public void RememberMeAndHideMeAreKeptAcrossRestartsUntilLogout()
    {
        using var l = new Launcher();
        SignIn(l);
        l.Type("click AccountMenu");
        l.Type("click RememberMe");
        l.Type("click HideMe");
        // Restarts with RememberMe and HideMe on. The account comes back through the Patreon
        // refresh endpoint instead of a new browser sign-in, and the name stays masked.
        l.Start();
        Assert.Equal(LoginType.Patreon, M.loggedInUsing);
        Assert.True(Launcher.Logged(l.Server.BaseUrl + "/api/refresh/patreon"));
        Assert.True(Shows(l, "UserName \"*************\""));
        l.Type("click AccountMenu");
        Assert.True(Launcher.Find<Toggle>("RememberMe").isOn && Launcher.Find<Toggle>("HideMe").isOn);
        l.Type("click RefreshAccount");
        // The count covers every refresh request logged so far, so reaching 4 needs the manual
        // refresh on top of the earlier ones.
        Assert.True(Launcher.Wait(() => Count("/api/refresh/patreon") >= 4));
        Assert.Equal(LoginType.Patreon, M.loggedInUsing);
        l.Type("click AccountMenu");
        l.Type("click Logout");
        Assert.True(Shows(l, "PatreonLogin"));
        // After logout a restart has no account, yet the signed-out RememberMe toggle stays on, so
        // the preference outlives the logout.
        l.Start();
        Assert.Equal(LoginType.None, M.loggedInUsing);
        Assert.True(Launcher.Find<Toggle>("RememberMeSignedOut").isOn);
    }

    [Fact]
    public void RememberedSignInIsDroppedWhenRememberMeGoesOffOrTheRefreshIsRefused()
    {
        using var l = new Launcher();
        // RememberMe can be set from the signed-out panel before any sign-in.
        l.Type("click RememberMeSignedOut");
        SignIn(l, "SubscribeStarLogin");
        l.Start();
        Assert.Equal(LoginType.SubscribeStar, M.loggedInUsing);
        // An empty refresh answer counts as a refusal, so the next start drops the remembered
        // SubscribeStar account.
        l.Server.Override("/api/refresh/subscribestar", "");
        l.Start();
        Assert.Equal(LoginType.None, M.loggedInUsing);
        Assert.True(Shows(l, "PatreonLogin"));
        SignIn(l);
        l.Type("click AccountMenu");
        // Turning RememberMe off while signed in means the next start comes up with no account.
        l.Type("click RememberMe");
        l.Start();
        Assert.Equal(LoginType.None, M.loggedInUsing);
    }

    [Fact]
    public void RedeemedCodeSignsInThroughTheManualEndpoint()
    {
        using var l = new Launcher();
        Offer(l);
        l.Type("click EnterCode");
        // Confirming with no code, and again after the input is cleared, sends nothing, as the
        // zero count of manual requests shows.
        l.Type("click RedeemConfirm");
        l.Type("type CodeInput CODE");
        l.Type("type CodeInput");
        l.Type("click RedeemConfirm");
        Assert.Equal(0, Count("/api/refresh/manual"));
        l.Type("type CodeInput CODE");
        l.Type("click RedeemConfirm");
        // The confirm button goes back to interactable only after the request returns. Under the
        // default answer no account is made, and the back button works again too.
        Assert.True(Launcher.Wait(() => Launcher.Find<Button>("RedeemConfirm").interactable && Count("/api/refresh/manual") > 0));
        Assert.True(Launcher.Find<Button>("RedeemBack").interactable);
        Assert.Equal(LoginType.None, M.loggedInUsing);
        Assert.Null(M.authCredentials);
        // From here the manual endpoint returns a Peon account at rank index 1.
        l.Server.Override("/api/refresh/manual", Account("Peon", 1));
        l.Type("click RedeemConfirm");
        Assert.True(Launcher.Wait(() => M.authCredentials != null));
        Assert.Equal("standin-access-a", M.authCredentials.AccessToken);
        Assert.True(Shows(l, "SubscribedText \"Peon\""));
        // After a successful redeem the code panel no longer takes input.
        Assert.False(Launcher.Find<CanvasGroup>("RedeemCode").interactable);
        Assert.False(Launcher.Logged("Exception"));
    }

    [Fact]
    public void SupporterPanelShowsListedTiersAndOpensTheirLinks()
    {
        using var l = new Launcher();
        Offer(l);
        // The tier header joins the rank name with its monthly price, using size rich-text tags.
        Assert.True(Shows(l, "TierHeader \"Peon\\n<size=60>$5</size><size=50> per month</size>\""));
        Assert.Equal("Patron builds and your name in the credits.", Launcher.TextOf("TierDescription"));
        // Splitting the screen text on the entry's clone name gives one piece more than the number
        // of entries, so 4 pieces mean 3 tiers.
        Assert.Equal(3, l.Screen.Split("RankEntry(Clone)").Length - 1);
        // Hovering another entry switches the panel to that tier. Its Patreon and SubscribeStar
        // buttons then open that tier's join links.
        l.Type("hover RankEntry(Clone)#2");
        Assert.True(Shows(l, "TierHeader \"Warrior\\n<size=60>$10</size>"));
        l.Type("click TierPatreon");
        Assert.True(Launcher.Logged("[Browser] Open https://example.com/join/warrior"));
        l.Type("click TierSubscribeStar");
        Assert.True(Launcher.Logged("[Browser] Open https://example.com/subscribe/warrior"));
        l.Type("click EnterCode");
        Assert.True(Launcher.Find<CanvasGroup>("RedeemCode").interactable);
    }

    [Fact]
    public void SubscribedBadgeShowsTheRankAndTheOfferComparesTiers()
    {
        // Every sign-in in this test returns a Warrior account at rank index 2.
        using var l = new Launcher(s => s.Override("/api/login-status", Account("Warrior", 2)));
        SignIn(l);
        Assert.Equal("WelcomePatron", WelcomeModule.instance.animation.playedClip);
        Assert.Equal("Warrior", Launcher.TextOf("SubscribedText"));
        // The badge uses the sprite stored in ranksData at the account's TitleIndex.
        Assert.Same(LauncherManager.instance.ranksData[2].sprite, Launcher.Find<Image>("SubscribedIcon").sprite);
        Offer(l);
        Assert.True(Shows(l, "TierHeader \"Warrior"));
        // The offer opens on the subscribed tier as "Current". The button compares the hovered
        // tier with it: entry 1 is lower (Downgrade) and entry 3 is higher (Upgrade). The code
        // entry is hidden while subscribed.
        Assert.Equal("Current", Launcher.TextOf("ConfirmText"));
        Assert.DoesNotContain("EnterCode", l.Screen);
        l.Type("hover RankEntry(Clone)#1");
        Assert.Equal("Downgrade", Launcher.TextOf("ConfirmText"));
        l.Type("hover RankEntry(Clone)#3");
        Assert.Equal("Upgrade", Launcher.TextOf("ConfirmText"));
        l.Type("click CloseSupporterPanel");
        l.Type("click AccountMenu");
        l.Type("click Logout");
        // Developer sits at index 5. With the five ranks that start-up loads, valid indexes run 0
        // to 4, so the badge shows no sprite, and the welcome text becomes "Welcome back, ".
        l.Server.Override("/api/login-status", Account("Developer", 5));
        SignIn(l);
        Assert.Equal("Welcome back, ", Launcher.TextOf("WelcomeText"));
        Assert.Equal("Developer", Launcher.TextOf("SubscribedText"));
        Assert.Null(Launcher.Find<Image>("SubscribedIcon").sprite);
    }
}

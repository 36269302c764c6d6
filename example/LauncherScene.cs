// The start's scene: creates the launcher's objects in code, wired as the scene would be. Each
// button, toggle and input field calls the method the scene binds to it; list templates are
// prefabs; sprites and clips are blank placeholders.
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class LauncherScene
{
    /// <summary>
    /// Shared by every button that MakeButton creates. Build assigns both clips before its first
    /// MakeButton call. A later Build replaces them only for new buttons, because each ButtonAudio
    /// keeps the clip it was given.
    /// </summary>
    static AudioClip hoverClip, clickClip;

    /// <summary>Builds the scene inactive, sets its references, then activates it so every
    /// Awake runs with its references set.</summary>
    public static GameObject Build(string configURL)
    {
        hoverClip = new AudioClip { name = "HoverClip" };
        clickClip = new AudioClip { name = "ClickClip" };

        var root = new GameObject("Launcher");
        // The root is switched off before any child exists, so every object that Make or Add
        // parents under it sits in an inactive hierarchy until the root is switched back on at the
        // end of Build.
        root.SetActive(false);
        var t = root.transform;

        // Like every other object, the EventSystem is parented under the root, so it also stays
        // inactive until Build ends.
        new GameObject("EventSystem", typeof(EventSystem)).transform.SetParent(t);
        // Add parents the new object first and attaches the AudioManager after that, so the
        // component joins the inactive hierarchy. Its audio source and switch clip are then set by
        // hand.
        var audio = Add<AudioManager>("AudioManager", t);
        audio.audioSource = audio.gameObject.AddComponent<AudioSource>();
        audio.switchViewsClip = new AudioClip { name = "SwitchViewsClip" };
        Add<AccountManager>("AccountManager", t);
        Add<BuildsManager>("BuildsManager", t);

        // Canvas with the zoom.
        var canvas = Make("Canvas", t, typeof(Canvas), typeof(CanvasScaler));
        // The same AspectRatio reaches LauncherModule through aspectRatio. The side panel's ZoomIn
        // and ZoomOut buttons call the launcher, not this component.
        var aspect = canvas.AddComponent<AspectRatio>();
        // A zoom step of 0.1 and limits of 0.7 to 1.5, handed to AspectRatio, which decides how to
        // apply them.
        aspect.zoomChangeAmount = 0.1f;
        aspect.zoomClamp = new Vector2(0.7f, 1.5f);
        var c = canvas.transform;

        var background = Make("Background", c, typeof(RawImage));
        // RawImageScroll works on the background's RawImage. A scrollDir of (1, 0) points along
        // the x axis only.
        var scroll = background.AddComponent<RawImageScroll>();
        scroll.scrollDir = new Vector2(1, 0);
        scroll.scrollSpeed = 0.01f;

        var splash = Make("Splash", c, typeof(CanvasGroup));
        // The Text for LoadingTextModule is created as a child of Splash, next to the LoadingText
        // object, not under it.
        Add<LoadingTextModule>("LoadingText", splash.transform).text = Label("LoadingTextLabel", splash.transform);

        var main = Make("Main", c, typeof(CanvasGroup));
        var m = main.transform;
        // LauncherModule sits on Main itself. Below it is given both canvas groups, the main one
        // and the splash one.
        var launcher = main.AddComponent<LauncherModule>();
        launcher.mainCanvasGroup = main.GetComponent<CanvasGroup>();
        launcher.splashCanvasGroup = splash.GetComponent<CanvasGroup>();
        launcher.aspectRatio = aspect;

        // Side panel.
        var side = Make("SidePanel", m);
        launcher.versionText = Label("VersionText", side.transform);
        // The lambda captures launcher, which already exists. The Home button sends -1. The game
        // button sends 0, the index of the only entry placed in launcher.gameEntries further down.
        launcher.launcherHomeButton = MakeButton("Home", side.transform, () => launcher.SelectGameEntry(-1));
        // Kept in gameButton so that the GameEntry built below can use this same Button as its
        // button.
        var gameButton = MakeButton("GameLoK", side.transform, () => launcher.SelectGameEntry(0));
        MakeButton("ZoomIn", side.transform, launcher.ZoomIn);
        MakeButton("ZoomOut", side.transform, launcher.ZoomOut);
        // CheckForUpdatesModule lives on its own child of the side panel. The CheckForUpdates
        // button next to it is its only caller in this scene.
        var updates = Add<CheckForUpdatesModule>("CheckForUpdatesModule", side.transform);
        MakeButton("CheckForUpdates", side.transform, updates.CheckForUpdate);
        var dataPath = Add<TestShowDataPath>("DataPath", side.transform);
        // The path label is a child of the DataPath object. The ShowDataPath button is a sibling
        // of that object under SidePanel.
        dataPath.dataPathDisplay = Label("DataPathText", dataPath.transform);
        MakeButton("ShowDataPath", side.transform, dataPath.ShowDataPath);

        // Window controls.
        var window = Add<WindowModule>("Window", m);
        // WindowModule gets two new 8 by 8 cursor textures and a debug Text. Its Close, Minimize
        // and Maximize buttons are children of its own object.
        window.DefaultCursor = new Texture2D(8, 8) { name = "DefaultCursor" };
        window.DiagonalRightCursor = new Texture2D(8, 8) { name = "DiagonalRightCursor" };
        window.text = Label("WindowDebugText", window.transform);
        MakeButton("Close", window.transform, window.Close);
        MakeButton("Minimize", window.transform, window.Minimize);
        MakeButton("Maximize", window.transform, window.Maximize);

        // Supporter badge and top bar.
        var badge = Make("SupporterBadge", m);
        // Only the offer button's GameObject is stored, and its click calls launcher.PatreonAd.
        // SubscribedDisplay, made next, holds the icon and the text as its children.
        launcher.unsubscribedAd = MakeButton("SupporterOffer", badge.transform, launcher.PatreonAd).gameObject;
        launcher.subscribedDisplay = Make("SubscribedDisplay", badge.transform);
        launcher.subscribedIcon = Make("SubscribedIcon", launcher.subscribedDisplay.transform, typeof(Image)).GetComponent<Image>();
        launcher.subscribedText = Label("SubscribedText", launcher.subscribedDisplay.transform);
        // The Animator is passed as a constructor component so that GetComponent finds it on the
        // next line. TopBar also serves as headerButtonHolder.
        var topBar = Make("TopBar", m, typeof(Animator));
        launcher.topBarAnimator = topBar.GetComponent<Animator>();
        launcher.headerButtonHolder = topBar.transform;
        // With a null onClick, MakeButton adds no listener. This template stays a live child of
        // TopBar, with Selected, Unselected and LinkIcon images. The list templates, by contrast,
        // are made by Prefab with no parent.
        var tab = MakeButton("TabButton", topBar.transform, null).gameObject;
        Make("Selected", tab.transform, typeof(Image));
        Make("Unselected", tab.transform, typeof(Image));
        Make("LinkIcon", tab.transform, typeof(Image));
        launcher.headerButtonTemplate = tab;

        // Home view.
        var home = Make("Home View", m, typeof(CanvasGroup));
        // The home view's CanvasGroup goes to launcherContent. The game view's CanvasGroup goes
        // into its GameEntry instead.
        launcher.launcherContent = home.GetComponent<CanvasGroup>();
        // The home view gets a Launcher-type feed and the game view gets a separate LoK-type feed.
        // Each feed has its own NewsEntry template.
        var launcherNews = News("LauncherNews", home.transform, NewsFeedModule.NewsType.Launcher);
        var featured = Make("Featured", home.transform, typeof(Animator));
        var foreground = featured.AddComponent<ForegroundModule>();
        // ForegroundModule sits on Featured, next to its Animator, and gets the Launcher
        // foreground type. The NextFeatured button calls its Refresh.
        foreground.foregroundsType = ForegroundModule.ForegroundType.Launcher;
        foreground.foregroundImage = Make("FeaturedImage", featured.transform, typeof(Image)).GetComponent<Image>();
        foreground.headerText = Label("FeaturedHeader", featured.transform);
        foreground.descriptionText = Label("FeaturedDescription", featured.transform);
        MakeButton("NextFeatured", featured.transform, foreground.Refresh);
        var social = Add<SocialMediaModule>("SocialMedia", home.transform);
        // The social entry template has no parent. Its own Image becomes the icon, and the Button
        // added by Bind makes a click anywhere on the entry call Click.
        var socialTemplate = Prefab("SocialMediaEntry", typeof(CanvasGroup), typeof(Image));
        var socialEntry = socialTemplate.AddComponent<SocialMediaEntry>();
        socialEntry.icon = socialTemplate.GetComponent<Image>();
        Bind(socialTemplate, socialEntry.Click);
        // The module's own object is also the holder its entries go into.
        List(social, socialEntry, social.transform);

        // Game view with its tabs: news, builds, credits and the wiki link.
        var game = Make("Game View", m, typeof(CanvasGroup));
        // Screen makes a child of game named after the screen. GameScreen later finds that child
        // by the same string, so the names must match; otherwise Find returns null and
        // GetComponent throws.
        var gameNews = News("GameNews", Screen(game, "News Screen"), NewsFeedModule.NewsType.LoK);
        var builds = Builds(Screen(game, "Builds Screen"));
        var credits = Credits(Screen(game, "Credits Screen"));
        // There is only one GameEntry, so the game button's index 0 is the only valid index. Its
        // screens keep the order News, Builds, Credits, Wiki.
        launcher.gameEntries = new[]
        {
            new LauncherModule.GameEntry
            {
                // This is the same Button as GameLoK in the side panel. The Wiki screen is a
                // hyperlink of type LoKWiki, with a CanvasGroup made inline, no sprites and an
                // empty (not null) module array.
                button = gameButton,
                canvasGroup = game.GetComponent<CanvasGroup>(),
                gameScreens = new[]
                {
                    GameScreen("News", game, "News Screen", gameNews),
                    GameScreen("Builds", game, "Builds Screen", builds),
                    GameScreen("Credits", game, "Credits Screen", credits),
                    new LauncherModule.GameScreens { gameScreenName = "Wiki", hyperLink = true, linkType = LauncherModule.GameScreens.LinkType.LoKWiki,
                        canvasGroup = Make("Wiki Screen", game.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>(), networkedModules = new NetworkedModule[0] },
                },
            },
        };

        // Account, supporter panel, redeem, welcome, terms, subscriber ranks and the popup.
        var account = Account(m);
        // The supporter panel becomes launcher.patreonAdModule and is also one of the
        // launcherNetworkedModules below.
        var patronAd = PatronAd(m);
        launcher.patreonAdModule = patronAd;
        // Redeem, Welcome and SubscriberRanks connect their modules only through listeners and
        // SetField. Build keeps no reference to any of them.
        Redeem(m);
        Welcome(m);
        SubscriberRanks(m);
        var terms = Add<TermsPolicyAgreementModule>("Terms", m);
        terms.gameObject.AddComponent<CanvasGroup>();
        terms.canvasGroup = terms.GetComponent<CanvasGroup>();
        terms.text = Label("TermsText", terms.transform);
        MakeButton("TermsReview", terms.transform, terms.Review);
        MakeButton("TermsAccept", terms.transform, terms.Accept);
        Popup(m);
        // The launcher-wide modules: the home feed, the foreground, social media, the supporter
        // panel and the account. The game feed, builds and credits are listed per screen in
        // gameEntries instead.
        launcher.launcherNetworkedModules = new NetworkedModule[] { launcherNews, foreground, social, patronAd, account };

        // LauncherManager is added last, so it is the root's final child. Its configURL and
        // defaultConfig are set before activation, like every other reference.
        var manager = Add<LauncherManager>("LauncherManager", t);
        manager.configURL = configURL;
        manager.defaultConfig = ScriptableObject.CreateInstance<Config>();
        // ReadAllText throws if defaultConfig.json is missing from the application base directory,
        // and the exception leaves Build before the root is switched on. Json.NET sets only the
        // keys present in the file, so absent URLs keep their empty-string initializers.
        manager.defaultConfig.data = JsonConvert.DeserializeObject<Config.Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "defaultConfig.json")));

        root.SetActive(true);
        return root;
    }

    /// <summary>
    /// Makes the CanvasGroup child of game that GameScreen later looks up by name.
    /// </summary>
    static Transform Screen(GameObject game, string name) => Make(name, game.transform, typeof(CanvasGroup)).transform;

    /// <summary>
    /// Sprites are named from the tab name: for example, News gives NewsSelected and
    /// NewsUnselected. Each screen lists only its one module.
    /// </summary>
    static LauncherModule.GameScreens GameScreen(string name, GameObject game, string screen, NetworkedModule module) => new LauncherModule.GameScreens
    {
        gameScreenName = name,
        canvasGroup = game.transform.Find(screen).GetComponent<CanvasGroup>(),
        selectedSprite = Blank(name + "Selected"),
        unselectedSprite = Blank(name + "Unselected"),
        networkedModules = new[] { module },
    };

    /// <summary>
    /// Puts a feed module on its own child of parent, plus an unparented NewsEntry template that
    /// List connects to the module.
    /// </summary>
    static NewsFeedModule News(string name, Transform parent, NewsFeedModule.NewsType type)
    {
        var news = Add<NewsFeedModule>(name, parent);
        news.newsType = type;
        var template = Prefab("NewsEntry", typeof(CanvasGroup), typeof(Image));
        var entry = template.AddComponent<NewsEntry>();
        entry.oddSprite = Blank("NewsOdd");
        entry.evenSprite = Blank("NewsEven");
        entry.rectTransform = (RectTransform)template.transform;
        entry.dropdownImage = Make("Dropdown", template.transform, typeof(Image)).GetComponent<Image>();
        entry.titleText = Label("Title", template.transform);
        entry.entryText = Label("Description", template.transform);
        // Gives the description Text a height delta of 60 and a width delta of 0 relative to its
        // anchors.
        entry.entryText.rectTransform.sizeDelta = new Vector2(0, 60);
        entry.dateText = Label("Date", template.transform);
        // The link button is a child of the template and calls entry.Hyperlink. Bind, below, adds
        // a second Button on the template's root that calls entry.Click.
        entry.hyperLink = MakeButton("NewsLink", template.transform, entry.Hyperlink);
        Bind(template, entry.Click);
        List(news, entry, news.transform);
        return news;
    }

    /// <summary>
    /// Puts the action buttons, labels and directory controls on one module. It then lists a
    /// BuildEntry template into a BuildList child.
    /// </summary>
    static BuildsModule Builds(Transform screen)
    {
        var buildsModule = Add<BuildsModule>("Builds", screen);
        var b = buildsModule.transform;
        // The ToggleGroup sits on the module's object. This code never assigns it to the entry
        // toggle, so any grouping is left to BuildsModule.
        buildsModule.buildToggleGroup = buildsModule.gameObject.AddComponent<ToggleGroup>();
        // InteractButton and, below, NegativeButton get no click listener here. The interact
        // button's own Image becomes interactionButtonDefaultImage.
        buildsModule.interactButton = MakeButton("InteractButton", b, null);
        buildsModule.interactionButtonDefaultImage = buildsModule.interactButton.GetComponent<Image>();
        buildsModule.interactButtonText = Label("InteractButtonText", buildsModule.interactButton.transform);
        buildsModule.interactButtonProgress = Make("InteractProgress", buildsModule.interactButton.transform, typeof(Image)).GetComponent<Image>();
        buildsModule.buildAvailabilityText = Label("BuildAvailability", b);
        buildsModule.downloadSpriteBasic = Blank("DownloadSprite");
        buildsModule.playSpriteBasic = Blank("PlaySprite");
        buildsModule.negativeButton = MakeButton("NegativeButton", b, null);
        buildsModule.negativeButtonText = Label("NegativeButtonText", buildsModule.negativeButton.transform);
        buildsModule.viewPostButton = MakeButton("ViewPost", b, buildsModule.ViewPost);
        buildsModule.buildTitleText = Label("BuildTitle", b);
        buildsModule.selectFolderButton = MakeButton("OpenDirectory", b, buildsModule.OpenGameDirectory);
        // Hovering OpenDirectory calls ShowDirectory and hovering ChangeDirectory calls
        // ShowChange. Leaving either button calls HideDirectory.
        Hover(buildsModule.selectFolderButton.gameObject, buildsModule.ShowDirectory, buildsModule.HideDirectory);
        buildsModule.changeDirectoryButton = MakeButton("ChangeDirectory", b, buildsModule.ChangeGameDirectory);
        Hover(buildsModule.changeDirectoryButton.gameObject, buildsModule.ShowChange, buildsModule.HideDirectory);
        buildsModule.downloadDirectory = Label("DirectoryText", b);

        var template = Prefab("BuildEntry", typeof(CanvasGroup));
        var entry = template.AddComponent<BuildEntry>();
        entry.headerBG = Make("Header", template.transform, typeof(Image)).GetComponent<Image>();
        entry.oddSprite = Blank("BuildOdd");
        entry.evenSprite = Blank("BuildEven");
        entry.titleText = Label("BuildEntryTitle", template.transform);
        entry.rankText = Label("Rank", template.transform);
        entry.buildType = Label("BuildType", template.transform);
        // The toggle carries its own Image. Its value changes reach entry.ToggleValueChanged.
        entry.toggleBtn = Make("BuildToggle", template.transform, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
        entry.toggleBtn.onValueChanged.AddPersistentListener(entry.ToggleValueChanged);
        entry.selectedDropDown = Make("SelectedDropDown", template.transform);
        entry.selectIndicator_Header = Make("SelectIndicator", template.transform);
        // The downloading status object owns the progress text and the progress bar. The installed
        // status object owns the install text.
        entry.statusDownloadingObject = Make("StatusDownloading", template.transform);
        entry.progressText = Label("Progress", entry.statusDownloadingObject.transform);
        entry.foregroundImage = Make("ProgressBar", entry.statusDownloadingObject.transform, typeof(Image)).GetComponent<Image>();
        entry.statusInstalledObject = Make("StatusInstalled", template.transform);
        entry.installedText = Label("InstallStatus", entry.statusInstalledObject.transform);
        var holder = Make("BuildList", b);
        List(buildsModule, entry, holder.transform);
        return buildsModule;
    }

    /// <summary>
    /// Under the credits module: a scroll view with two columns, a search field with up and down
    /// buttons, and two unparented templates, one for roles and one for people.
    /// </summary>
    static CreditsModule Credits(Transform screen)
    {
        var credits = Add<CreditsModule>("Credits", screen);
        var scrollObject = Make("CreditsScroll", credits.transform, typeof(ScrollRect));
        credits.scrollRect = scrollObject.GetComponent<ScrollRect>();
        var content = Make("CreditsContent", scrollObject.transform, typeof(ContentSizeFitter));
        credits.scrollRect.content = (RectTransform)content.transform;
        credits.contentSizeFitter = content.GetComponent<ContentSizeFitter>();
        credits.entryHolderRight = Make("RightColumn", content.transform).transform;
        var left = Make("LeftColumn", content.transform).transform;
        // LeftColumn is made after RightColumn but moved to first place among CreditsContent's
        // children. It is the holder that List receives at the end.
        left.SetAsFirstSibling();
        var role = Prefab("CreditsRole", typeof(CanvasGroup), typeof(Text));
        // The role template goes to creditsRoleEntry. The person template gets its EntryModule
        // only at the List call and becomes entryTemplate.
        credits.creditsRoleEntry = role.AddComponent<EntryModule>();
        var person = Prefab("CreditsPerson", typeof(CanvasGroup), typeof(Text));
        var search = Make("CreditsSearch", credits.transform, typeof(InputField)).GetComponent<InputField>();
        // Each edit of the search field calls SearchCredits with the field's current text.
        search.onValueChanged.AddListener(credits.SearchCredits);
        credits.resultsDisplayObj = Make("SearchResults", credits.transform);
        credits.resultsText = Label("SearchResultsText", credits.resultsDisplayObj.transform);
        MakeButton("SearchUp", credits.resultsDisplayObj.transform, credits.GoUpSearch);
        MakeButton("SearchDown", credits.resultsDisplayObj.transform, credits.GoDownSearch);
        List(credits, person.AddComponent<EntryModule>(), left);
        return credits;
    }

    /// <summary>
    /// Builds two trees on the account object. NotLoggedIn holds the login buttons. LoggedIn holds
    /// the name, the icon and the AccountActions menu.
    /// </summary>
    static AccountModule Account(Transform parent)
    {
        var account = Add<AccountModule>("Account", parent);
        var a = account.transform;
        account.notLoggedIn = Make("NotLoggedIn", a).transform;
        MakeButton("PatreonLogin", account.notLoggedIn, account.LoginUsingPatreon);
        MakeButton("SubscribeStarLogin", account.notLoggedIn, account.LoginUsingSubscribeStar);
        // This remember-me toggle is a child of Account itself, not of NotLoggedIn. Both
        // remember-me toggles call the same ToggleRememberMe.
        account.rememberMeToggleNotLoggedIn = MakeToggle("RememberMeSignedOut", a, account.ToggleRememberMe);
        account.loggedIn = Make("LoggedIn", a).transform;
        account.userText = Label("UserName", account.loggedIn);
        account.userIcon = Make("UserIcon", account.loggedIn, typeof(Image)).GetComponent<Image>();
        MakeButton("AccountMenu", account.loggedIn, () => account.ToggleActive(true));
        account.activeArea = Make("AccountActions", account.loggedIn);
        // AccountMenuClose is a sibling of AccountActions under LoggedIn. It calls
        // ToggleActive(false), and its Image is kept as activeAreaCancelArea.
        account.activeAreaCancelArea = MakeButton("AccountMenuClose", account.loggedIn, () => account.ToggleActive(false)).GetComponent<Image>();
        var actions = account.activeArea.transform;
        account.rememberMeToggle = MakeToggle("RememberMe", actions, account.ToggleRememberMe);
        account.hideMeToggle = MakeToggle("HideMe", actions, value =>
        {
            // AccountManager.instance is read when the value changes, not at build time.
            // ToggleHideMe runs only when the new value differs from hideMe. For example, with
            // hideMe true, switching the toggle on does nothing and switching it off calls
            // ToggleHideMe once.
            if (value != AccountManager.instance.hideMe) account.ToggleHideMe();
        });
        MakeButton("RefreshAccount", actions, account.RefreshAccount);
        MakeButton("Logout", actions, account.Logout);
        return account;
    }

    /// <summary>
    /// Builds the supporter panel: an animated header, tier texts and icon, Patreon, SubscribeStar
    /// and code buttons, and RankEntry templates listed into a Tiers child.
    /// </summary>
    static PatronAdModule PatronAd(Transform parent)
    {
        var ad = Add<PatronAdModule>("SupporterPanel", parent);
        var p = ad.transform;
        ad.animator = ad.gameObject.AddComponent<Animator>();
        ad.animator.SetBool("Show", false);
        ad.headerCanvasGroup = Make("Header", p, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        ad.headerText = Label("TierHeader", ad.headerCanvasGroup.transform);
        ad.descriptionText = Label("TierDescription", Make("DescriptionArea", p).transform);
        ad.confirmButtonText = Label("ConfirmText", p);
        ad.specialRankIcon = Make("SpecialRankIcon", p, typeof(Image)).GetComponent<Image>();
        ad.specialRankName = Label("SpecialRankName", p);
        ad.specialRankDesc = Label("SpecialRankDescription", p);
        ad.patreonButton = MakeButton("TierPatreon", p, ad.ConfirmPatreon);
        ad.subscribeStarButton = MakeButton("TierSubscribeStar", p, ad.ConfirmSubscribeStar);
        // Only the EnterCode button's GameObject is kept. Its click calls ad.EnterCode.
        ad.redeemCredentialsButton = MakeButton("EnterCode", p, ad.EnterCode).gameObject;
        MakeButton("CloseSupporterPanel", p, ad.Close);
        var template = Prefab("RankEntry", typeof(CanvasGroup), typeof(Image), typeof(Animator));
        var rank = template.AddComponent<RankEntry>();
        rank.icon = template.GetComponent<Image>();
        rank.animator = template.GetComponent<Animator>();
        List(ad, rank, Make("Tiers", p).transform);
        return ad;
    }

    static void Redeem(Transform parent)
    {
        var redeem = Add<RedeemCredentialsModule>("RedeemCode", parent);
        redeem.canvasGroup = redeem.gameObject.AddComponent<CanvasGroup>();
        // The code field is not stored. Every edit passes its text to UpdateCode.
        Make("CodeInput", redeem.transform, typeof(InputField)).GetComponent<InputField>().onValueChanged.AddListener(redeem.UpdateCode);
        redeem.confirmButton = MakeButton("RedeemConfirm", redeem.transform, redeem.ConfirmCode);
        redeem.backButton = MakeButton("RedeemBack", redeem.transform, redeem.Close);
    }

    static void Welcome(Transform parent)
    {
        var welcome = Add<WelcomeModule>("Welcome", parent);
        var w = welcome.transform;
        // The Animation component starts empty, and both clips are new AnimationClips that carry
        // only a name.
        welcome.animation = welcome.gameObject.AddComponent<Animation>();
        welcome.regularAnimation = new AnimationClip { name = "WelcomeRegular" };
        welcome.patronAnimation = new AnimationClip { name = "WelcomePatron" };
        welcome.welcomeText = Label("WelcomeText", w);
        welcome.nameText = Label("WelcomeName", w);
        welcome.thanksText = Label("ThanksText", w);
        welcome.confettiParticles = Make("Confetti", w, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        // Stands in for the welcome animation's event, which runs the confetti.
        var runner = welcome.gameObject.AddComponent<UnityEventRunner>();
        runner.unityEvent.AddListener(welcome.LaunchConfetti);
        // The WelcomeConfetti button invokes the runner directly through ExecuteUnityEvent.
        MakeButton("WelcomeConfetti", w, runner.ExecuteUnityEvent);
    }

    /// <summary>
    /// The rank toggles share one ToggleGroup. The list, the group and both text fields are put
    /// into the module by name through SetField.
    /// </summary>
    static void SubscriberRanks(Transform parent)
    {
        var module = Add<SubscriberRankModule>("SubscriberRanks", parent);
        var group = module.gameObject.AddComponent<ToggleGroup>();
        var ranks = new System.Collections.Generic.List<SubscriberRankModule.SubscriberRankInfo>();
        // Ranks are built in the order Peon, Warrior, Chieftain, so they sit at indexes 0, 1 and 2
        // of the list. For example, Warrior gets the sprites WarriorOn and WarriorOff and the
        // description The Warrior tier.
        foreach (var name in new[] { "Peon", "Warrior", "Chieftain" })
        {
            var toggle = MakeToggle("Rank" + name, module.transform, null);
            toggle.group = group;
            var swapper = toggle.gameObject.AddComponent<SimpleToggleSpriteSwapper>();
            // The on sprite goes into the swapper's isOnSprite field. The off sprite is set
            // directly on the toggle's Image.
            SetField(swapper, "isOnSprite", Blank(name + "On"));
            toggle.GetComponent<Image>().sprite = Blank(name + "Off");
            ranks.Add(new SubscriberRankModule.SubscriberRankInfo { toggle = toggle, rankName = name, rankDescription = "The " + name + " tier." });
        }
        // SetField assigns a List of SubscriberRankInfo, so the field named ranks must accept that
        // type or SetValue throws.
        SetField(module, "ranks", ranks);
        SetField(module, "toggleGroup", group);
        SetField(module, "rankNameField", Label("RankName", module.transform));
        SetField(module, "rankDescriptionField", Label("RankDescription", module.transform));
    }

    static void Popup(Transform parent)
    {
        // The popup gets an Animator with Show false, a title and a description, plus confirm and
        // cancel buttons whose labels are their children.
        var popup = Add<PopupModule>("Popup", parent);
        var p = popup.transform;
        popup.animator = popup.gameObject.AddComponent<Animator>();
        popup.animator.SetBool("Show", false);
        popup.titleText = Label("PopupTitle", p);
        popup.descriptionText = Label("PopupDescription", p);
        var confirm = MakeButton("PopupConfirm", p, popup.Confirm);
        popup.confirmButtonText = Label("PopupConfirmText", confirm.transform);
        var cancel = MakeButton("PopupCancel", p, popup.Close);
        popup.cancelButtonText = Label("PopupCancelText", cancel.transform);
        // Only the cancel button's GameObject is kept. The confirm button is reached only through
        // its label and its listener.
        popup.cancelButton = cancel.gameObject;
    }

    /// <summary>An entries module's templates (prefabs) and holder, with a loading placeholder.</summary>
    static void List<T>(EntriesModule<T> module, EntryModule template, Transform holder) where T : class
    {
        module.entryTemplate = template;
        module.entryHolder = holder;
        var loading = Prefab("LoadingEntry", typeof(CanvasGroup), typeof(Animation));
        loading.AddComponent<LoadingEntry>().animation = loading.GetComponent<Animation>();
        module.loadingTemplate = loading;
    }

    /// <summary>
    /// Creates the object with the given components first, then parents it under parent.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// The component is added only after Make has parented the object. Under the inactive root,
    /// Unity therefore runs no Awake for it until Build switches the root on.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component => Make(name, parent).AddComponent<T>();

    /// <summary>
    /// Unlike Make, this gives the object no parent and passes it straight to
    /// GameObject.MakePrefab.
    /// </summary>
    static GameObject Prefab(string name, params Type[] components) => GameObject.MakePrefab(new GameObject(name, components));

    /// <summary>
    /// The sprite covers the whole 8 by 8 texture, with its pivot at the centre (0.5, 0.5).
    /// </summary>
    static Sprite Blank(string name)
    {
        var texture = new Texture2D(8, 8) { name = name };
        return Sprite.Create(texture, new Rect(0, 0, 8, 8), Vector2.one * 0.5f);
    }

    static Text Label(string name, Transform parent) => Make(name, parent, typeof(Text)).GetComponent<Text>();

    /// <summary>
    /// Every button gets an Image, a Button and a ButtonAudio with the shared clips. A method group
    /// such as window.Close is bound when the argument is evaluated, so its target must already
    /// exist; otherwise a NullReferenceException is thrown.
    /// </summary>
    static Button MakeButton(string name, Transform parent, UnityAction onClick)
    {
        var button = Make(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
        // A null onClick means no listener, as for TabButton and for the builds screen's interact
        // and negative buttons.
        if (onClick != null) button.onClick.AddListener(onClick);
        var sounds = button.gameObject.AddComponent<ButtonAudio>();
        sounds.hoverSound = hoverClip;
        sounds.clickSound = clickClip;
        return button;
    }

    /// <summary>
    /// Adds a Button to a template's root with no Image and no ButtonAudio, unlike MakeButton, so a
    /// click anywhere on the entry reaches the handler.
    /// </summary>
    static void Bind(GameObject template, UnityAction onClick) => template.AddComponent<Button>().onClick.AddListener(onClick);

    /// <summary>
    /// Toggles get an Image but no ButtonAudio. A null handler adds no listener, as for the rank
    /// toggles.
    /// </summary>
    static Toggle MakeToggle(string name, Transform parent, UnityAction<bool> onChanged)
    {
        var toggle = Make(name, parent, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
        if (onChanged != null) toggle.onValueChanged.AddListener(onChanged);
        return toggle;
    }

    /// <summary>
    /// Adds a PointerEvents to target and connects the enter and exit handlers to it.
    /// </summary>
    static void Hover(GameObject target, UnityAction enter, UnityAction exit)
    {
        var events = target.AddComponent<PointerEvents>();
        events.onEnter.AddListener(enter);
        events.onExit.AddListener(exit);
    }

    /// <summary>Sets a private serialized field, as the scene's inspector values are.</summary>
    static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}

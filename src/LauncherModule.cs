/*
 * Switches the launcher between a home view (gameEntryIndex -1) and per-game panels, each with a
 * row of tabs for its screens. SelectGameEntry fades every panel out and then fades the chosen one
 * in. For a game, it rebuilds the tab row with SetUpGameViews and passes the remembered screen to
 * SelectGameScreen, which waits for the launcher config, shows that screen and starts its
 * networked modules. Tab clicks call SelectGameScreen directly through listeners added when the
 * row is built. The zoom level is clamped and stored under the "Zoom" PlayerPrefs key, and the
 * supporter badge is refreshed whenever AccountManager raises onSignIn.
 */
using System;
using System.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LauncherModule : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; RedeemCredentialsModule reaches patreonAdModule through it.
    /// </summary>
    public static LauncherModule instance;

    public CanvasGroup mainCanvasGroup;
    public CanvasGroup splashCanvasGroup;
    public PatronAdModule patreonAdModule;

    [Header("Launcher")]
    public AspectRatio aspectRatio;
    public GameEntry[] gameEntries;
    public CanvasGroup launcherContent;
    public NetworkedModule[] launcherNetworkedModules;

    [Header("Top Panel")]
    public GameObject headerButtonTemplate;
    public Transform headerButtonHolder;
    public Animator topBarAnimator;
    public Button launcherHomeButton;

    public GameObject unsubscribedAd;
    public GameObject subscribedDisplay;
    public Image subscribedIcon;
    public Text subscribedText;

    [Header("Side Panel")]
    public Text versionText;

    [Header("Read-only")]
    public int gameEntryIndex = -1;

    void Awake()
    {
        instance = this;

        if (PlayerPrefs.HasKey("Zoom"))
        {
            aspectRatio.zoom = PlayerPrefs.GetFloat("Zoom");
            // Writing the clamped value back keeps the stored zoom in range. For example, with
            // zoomClamp (0.5, 2) a saved 3 is restored and saved again as 2.
            aspectRatio.zoom = Mathf.Clamp(aspectRatio.zoom, aspectRatio.zoomClamp.x, aspectRatio.zoomClamp.y);
            PlayerPrefs.SetFloat("Zoom", aspectRatio.zoom);
        }
    }

    public void Start()
    {
        headerButtonTemplate.gameObject.SetActive(false);

        // The -1 call shows the home content and starts launcherNetworkedModules. The 0 call then
        // opens the first game entry. Neither plays the switch sound.
        SelectGameEntry(-1, false);
        SelectGameEntry(0, false);

        versionText.text = "LAUNCHER\nv" + Application.version;

        // The supporter badge is refreshed on each sign-in, not at startup. Start runs again when
        // loading ends, so the handler is taken off before it is added.
        AccountManager.instance.onSignIn -= RefreshPatreonAd;
        AccountManager.instance.onSignIn += RefreshPatreonAd;
    }

    /// <summary>
    /// One-argument form, which always plays the switch sound.
    /// </summary>
    public void SelectGameEntry(int index)
    {
        SelectGameEntry(index, true);
    }

    public void SelectGameEntry(int index, bool playSound = true, bool forceUpdate = false)
    {
        // remove selected object so we can move with WASD freely
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        
        if (playSound)
        {
            AudioManager.instance.PlayClip(AudioManager.instance.switchViewsClip);
        }

        gameEntryIndex = index;
        // The top bar is shown only for game entries, not for the home view.
        topBarAnimator.SetBool("Show", gameEntryIndex >= 0);

        // Everything fades out over 0.4 s and stops taking input first, so only the panel chosen
        // below ends up interactive.
        launcherContent.DOFade(0, 0.4f);
        launcherContent.interactable = false;
        launcherContent.blocksRaycasts = false;

        Array.ForEach(gameEntries, x =>
        {
            x.canvasGroup.DOFade(0, 0.4f);
            x.canvasGroup.interactable = false;
            x.canvasGroup.blocksRaycasts = false;
        });

        // if index is negative then this is the articles view, if not then setup games window
        if (gameEntryIndex < 0)
        {
            // ColorBlock is a struct, so it is copied, edited and assigned back. White marks the
            // home button as current; grey, below, marks it as not current.
            ColorBlock colorBlock = launcherHomeButton.colors;
            colorBlock.normalColor = Color.white;
            launcherHomeButton.colors = colorBlock;
            
            launcherContent.DOFade(1, 0.4f);
            launcherContent.interactable = true;
            launcherContent.blocksRaycasts = true;
            
            for (int i = 0; i < launcherNetworkedModules.Length; i++)
            {
                // ProcessNetwork's task is not awaited, so the view switches without waiting for
                // network results.
                launcherNetworkedModules[i].ProcessNetwork();
            }
            return;
        }
        
        ColorBlock colorBlock2 = launcherHomeButton.colors;
        colorBlock2.normalColor = Color.grey;
        launcherHomeButton.colors = colorBlock2;

        SetUpGameViews();
        // If the config is already loaded, SelectGameScreen runs to the end before returning, and
        // the next line then resets selectedScreen to 0 so the entry reopens on its first screen.
        // If it is still waiting, its later write of the screen index stands instead.
        SelectGameScreen(gameEntries[gameEntryIndex].selectedScreen);

        topBarAnimator.SetTrigger("Popup");
        gameEntries[gameEntryIndex].selectedScreen = 0;

        gameEntries[gameEntryIndex].canvasGroup.DOFade(1, 0.5f);
        gameEntries[gameEntryIndex].canvasGroup.interactable = true;
        gameEntries[gameEntryIndex].canvasGroup.blocksRaycasts = true;
    }

    public async void SelectGameScreen(int screenIndex, bool forceRefresh = false)
    {
        // Polls about every millisecond until LauncherManager has loaded its config; configData is
        // read below for hyperlink URLs.
        while (!LauncherManager.instance.loadedConfig)
        {
            await Task.Delay(1);
        }

        // Out-of-range indexes, including the home view's -1, end the call with no change.
        if (gameEntryIndex < 0 || screenIndex < 0 || gameEntryIndex >= gameEntries.Length || screenIndex >= gameEntries[gameEntryIndex].gameScreens.Length)
        {
            return;
        }

        // A hyperlink tab opens a URL and leaves the current screen shown. LoKWiki is the only
        // link type.
        if (gameEntries[gameEntryIndex].gameScreens[screenIndex].hyperLink)
        {
            string URL = "";
            GameScreens.LinkType type = gameEntries[gameEntryIndex].gameScreens[screenIndex].linkType;
            if (type == GameScreens.LinkType.LoKWiki)
            {
                URL = LauncherManager.instance.configData.LoKWikiURL;
            }
            Application.OpenURL(URL);
            return;
        }
        
        // Resets every screen of the entry: each is hidden, its tab is made clickable, and child 1
        // of the tab is shown as its unselected look.
        Array.ForEach(gameEntries[gameEntryIndex].gameScreens, x =>
        {
            x.canvasGroup.DOFade(0, 0.4f);
            x.canvasGroup.interactable = false;
            x.canvasGroup.blocksRaycasts = false;
            x.button.transform.GetChild(0).gameObject.SetActive(true);
            SetTopBarImagesSelected(x.button.gameObject, false);
            x.button.interactable = true;
        });

        if (gameEntryIndex < 0) return;

        gameEntries[gameEntryIndex].selectedScreen = screenIndex;
        gameEntries[gameEntryIndex].gameScreens[screenIndex].canvasGroup.DOFade(1, 0.4f);
        gameEntries[gameEntryIndex].gameScreens[screenIndex].canvasGroup.interactable = true;
        gameEntries[gameEntryIndex].gameScreens[screenIndex].canvasGroup.blocksRaycasts = true;

        // The current tab is made non-clickable so it can't be selected again while shown.
        gameEntries[gameEntryIndex].gameScreens[screenIndex].button.interactable = false;
        SetTopBarImagesSelected(gameEntries[gameEntryIndex].gameScreens[screenIndex].button.gameObject, true);

        // Each module's ProcessNetwork task is started and not awaited.
        Array.ForEach(gameEntries[gameEntryIndex].gameScreens[screenIndex].networkedModules, x =>
        {
            if (forceRefresh)
            {
                x.lastUpdateTime = 0f;
            }

            x.ProcessNetwork();
        });
    }

    //sets the top bar icons to active/inactive
    void SetTopBarImagesSelected(GameObject topButton, bool isSelected)
    {
        if (isSelected)
        {
            // Hiding child 1 reveals the selected sprite of child 0 beneath it.
            topButton.transform.GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            topButton.transform.GetChild(1).gameObject.SetActive(true);
        }
    }

    //sets up all game views
    public void SetUpGameViews()
    {
        // Destroy takes effect at the end of the frame, so the old tabs stay in the hierarchy
        // until then.
        foreach (Transform child in headerButtonHolder)
        {
            if (child.gameObject != headerButtonTemplate)
            {
                Destroy(child.gameObject);
            }
        }

        // Assumes gameEntryIndex is a valid game index; SelectGameEntry calls this only after its
        // -1 branch has returned.
        for (int i = 0; i < gameEntries[gameEntryIndex].gameScreens.Length; i++)
        {
            GameObject button = Instantiate(headerButtonTemplate, headerButtonHolder);
            button.SetActive(true);

            Button tabButton = button.GetComponent<Button>();
            // A copy per iteration; capturing i itself would give every listener the loop's final
            // value.
            int temp = i;
            tabButton.onClick.AddListener(delegate {
                SelectGameScreen(temp);
            });
            // Starts hidden; SelectGameScreen then turns it on for every tab except the selected
            // one.
            button.transform.GetChild(1).gameObject.SetActive(false);
            button.transform.GetChild(1).GetComponent<Image>().sprite = gameEntries[gameEntryIndex].gameScreens[i].unselectedSprite;
            button.transform.GetChild(0).GetComponent<Image>().sprite = gameEntries[gameEntryIndex].gameScreens[i].selectedSprite;
            // Written through the array element because GameScreens is a struct; writing to a copy
            // would lose the button reference that SelectGameScreen reads.
            gameEntries[gameEntryIndex].gameScreens[i].button = tabButton;

            if (gameEntries[gameEntryIndex].gameScreens[i].hyperLink)
            {
                button.transform.GetChild(2).gameObject.SetActive(true);
            }
            else
            {
                button.transform.GetChild(2).gameObject.SetActive(false);
            }
        }
    }

    public void RefreshPatreonAd()
    {
        // A loggedInUsing of None is treated as not logged in. The "Developer" title has no
        // entry in ranksData, so it shows text with no icon; any other TitleIndex must be a valid
        // index into ranksData.
        if (AccountManager.instance.loggedInUsing != AccountManager.LoginType.None && AccountManager.instance.IsSubscribed)
        {
            if (AccountManager.instance.authCredentials.Title == "Developer")
            {
                subscribedIcon.sprite = null;
                subscribedText.text = AccountManager.instance.authCredentials.Title;
            }
            else
            {
                // TitleIndex is used as a position in ranksData here, whereas
                // PatronAdModule.Display looks the value up by each rank's RankIndex.
                subscribedIcon.sprite = LauncherManager.instance.ranksData[AccountManager.instance.authCredentials.TitleIndex].sprite;
                subscribedText.text = LauncherManager.instance.ranksData[AccountManager.instance.authCredentials.TitleIndex].Title;
            }
        }
    }

    public void PatreonAd()
    {
        // The ad panel picks which rank to show from the current login state.
        patreonAdModule.Open();
    }

    //launcher uses these for zoom in/out in the option panel
    public void ZoomIn()
    {
        // For example, zoom 1.4 with zoomChangeAmount 0.2 and zoomClamp.y 1.5 gives 1.6, clamped
        // to 1.5. The result is saved at once so Awake restores it on the next launch.
        aspectRatio.zoom = aspectRatio.zoom + aspectRatio.zoomChangeAmount;
        aspectRatio.zoom = Mathf.Clamp(aspectRatio.zoom, aspectRatio.zoomClamp.x, aspectRatio.zoomClamp.y);
        PlayerPrefs.SetFloat("Zoom", aspectRatio.zoom);
    }

    public void ZoomOut()
    {
        // Same as ZoomIn with the step subtracted, so repeated presses stop at zoomClamp.x.
        aspectRatio.zoom = aspectRatio.zoom - aspectRatio.zoomChangeAmount;
        aspectRatio.zoom = Mathf.Clamp(aspectRatio.zoom, aspectRatio.zoomClamp.x, aspectRatio.zoomClamp.y);
        PlayerPrefs.SetFloat("Zoom", aspectRatio.zoom);
    }

    [Serializable]
    public struct GameEntry
    {
        /// <summary>
        /// Runtime state: the screen index to reopen, read by SelectGameEntry.
        /// </summary>
        [HideInInspector]
        public int selectedScreen;
        public Button button;
        public CanvasGroup canvasGroup;
        public GameScreens[] gameScreens;
    }

    [Serializable]
    public struct GameScreens
    {
        public string gameScreenName;
        /// <summary>
        /// Filled in by SetUpGameViews each time the entry's tab row is rebuilt.
        /// </summary>
        [HideInInspector]
        public Button button;
        public Sprite unselectedSprite;
        public Sprite selectedSprite;
        public CanvasGroup canvasGroup;
        /// <summary>
        /// When set, the tab opens the URL for linkType instead of switching screens, and its child
        /// 2 marker is shown.
        /// </summary>
        public bool hyperLink;
        public LinkType linkType;
        public NetworkedModule[] networkedModules;

        public enum LinkType
        {
            LoKWiki
        }
    }
}

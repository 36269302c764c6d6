/*
 * Drives the build list and the Download/Play panel for one build type. GetData fills `versions`
 * and restores the saved selection. The activeBuild setter combines that selection with
 * BuildsManager's shared activeDownloads and activeDeletes dictionaries and its installed-version
 * check. From these it sets the interact button's state, text, sprites and click handler. Update
 * reassigns activeBuild every 0.1 seconds so progress repaints, and keeps the uninstall/cancel
 * button, post link and title matched to the selection. The directory methods read and save the
 * install location through FileHelper and pass the file move to BuildsManager.
 */
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class BuildsModule : EntriesModule<BuildVersions.BuildVersion>
{
    /// <summary>
    /// Its name string is the prefix of every BuildsManager key built here ("LoK_" plus a version)
    /// and selects the list URL in GetURL.
    /// </summary>
    public BuildType buildType = BuildType.LoK;
    #region Buttons
    [Header("Interact Button (Download/Play)")]
    public Button interactButton;
    public Text interactButtonText;
    public Text buildAvailabilityText;
    public Image interactionButtonDefaultImage;
    public Image interactButtonProgress;
    public Sprite downloadSpriteBasic;
    public Sprite downloadSpriteHover;
    public Sprite downloadSpriteSelected;
    public Sprite playSpriteBasic;
    public Sprite playSpriteHover;
    public Sprite playSpriteSelected;

    [Header("Negative Button")]
    public Button negativeButton;
    public Text negativeButtonText;

    [Header("View Post Button")]
    public Button viewPostButton;

    [Header("Build Title Text")]
    public Text buildTitleText;

    public ToggleGroup buildToggleGroup;

    public enum BuildType
    {
        LoK
    }

    [HideInInspector]
    private string _activeBuild = "";
    /// <summary>
    /// Any assignment, even of the same value, re-evaluates the whole interact button. The checks
    /// run in a fixed order: a running game disables everything, an empty selection shows a
    /// disabled download look, an installed build that is not downloading shows Play, and otherwise
    /// the matching version entry decides validity and rank.
    /// </summary>
    public string activeBuild
    {
        get
        {
            return _activeBuild;
        }
        set
        {
            _activeBuild = value;

            // Progress and texts are cleared first, so each branch below only writes what it shows
            // and stale text never survives a state change.
            interactButtonProgress.fillAmount = 0;
            interactButtonText.text = "";
            buildAvailabilityText.text = "";

            // if a build is currently playing, disable the interaction button
            // and do not update it's sprite. It's unnecessary.
            if (BuildsManager.currentlyPlayingVersion != "")
            {
                interactButton.interactable = false;
                UpdateInteractButtonSprites(false);

                return;
            }
            
            // PlayerPrefs is written only when the value changes, so the repeated self-assignment
            // from Update does not save every tick. This step runs after the running-game check,
            // so selections made while a game runs are not saved.
            if (_lastActiveBuild != value)
            {
                PlayerPrefs.SetString("LoK_LastActiveBuild", _activeBuild);
                _lastActiveBuild = value;
            }

            if (_activeBuild == "")
            {
                interactButton.interactable = false;
                UpdateInteractButtonSprites(true);

                return;
            }

            // Same key format as in UpdateNegativeButton; for example, version "1.2" gives
            // "LoK_1.2".
            string activeBuildKey = buildType.ToString() + "_" + _activeBuild;

            // present play button
            if (!BuildsManager.activeDownloads.ContainsKey(activeBuildKey) && BuildsManager.HasGameversion(buildType.ToString(), activeBuild))
            {
                interactButton.interactable = true;
                UpdateInteractButtonSprites(false);
                interactButton.onClick.RemoveAllListeners();
                interactButton.onClick.AddListener(delegate { BuildsManager.Play(buildType.ToString(), _activeBuild, this); });
            }
            // present download button
            else
            {
                // These defaults mean a selection with no matching entry in versions counts as
                // invalid and shows "Not Available Anymore".
                bool authorized = false;
                bool isValid = false;
                bool isDevBuild = false;
                int rankRequired = 0;

                // A negative MinimumRankRequired opens the build to everyone; otherwise the
                // signed-in TitleIndex must reach the rank. For example, rank 2 with TitleIndex 3
                // authorizes, while TitleIndex 1 does not. With no credentials, only negative
                // ranks pass. The loop breaks on the first authorizing match, so with duplicate
                // version strings later entries can overwrite the flags until one authorizes.
                for (int i = 0; i < versions.Length; i++)
                {
                    if (versions[i].Version == _activeBuild)
                    {
                        rankRequired = versions[i].MinimumRankRequired;
                        isValid = versions[i].IsValid;
                        isDevBuild = versions[i].IsDevBuild;
                        if (rankRequired < 0 || (AccountManager.instance.authCredentials != null && AccountManager.instance.authCredentials.TitleIndex >= rankRequired))
                        {
                            authorized = true;
                            break;
                        }
                    }
                }

                if (!isValid)
                {
                    interactButton.interactable = false;
                    UpdateInteractButtonSprites(true);
                    buildAvailabilityText.text = "Not Available Anymore";
                    interactButton.onClick.RemoveAllListeners();
                    interactButton.onClick.AddListener(delegate { });
                }
                else
                {
                    if (authorized)
                    {
                        // if activeDownloads contains key, it means it's actively downloading or awaiting canceling.
                        if (BuildsManager.activeDownloads.ContainsKey(activeBuildKey))
                        {
                            interactButton.interactable = false;
                            UpdateInteractButtonSprites(true);
                            interactButton.onClick.RemoveAllListeners();

                            // Sign carries state: a value of 0.45 shows "45%" with the bar at
                            // 0.45. A negative value marks a pending cancel: -0.3 shows "30%" with
                            // an empty bar.
                            float activeProgress = BuildsManager.activeDownloads[activeBuildKey];

                            // awaiting a cancel..
                            if (activeProgress < 0)
                            {
                                interactButtonText.text = (-activeProgress * 100).ToString("0") + "%";
                                interactButtonProgress.fillAmount = 0;
                            }
                            else
                            {
                                interactButtonText.text = (activeProgress * 100).ToString("0") + "%";
                                interactButtonProgress.fillAmount = activeProgress;
                            }   
                        }
                        else if (BuildsManager.activeDeletes.ContainsKey(activeBuildKey))
                        {
                            // While an uninstall is running, the button is disabled and keeps the
                            // play sprites.
                            interactButton.onClick.RemoveAllListeners();
                            interactButton.interactable = false;
                            UpdateInteractButtonSprites(false);
                        }
                        else
                        {
                            interactButton.interactable = true;
                            UpdateInteractButtonSprites(true);
                            interactButton.onClick.RemoveAllListeners();
                            interactButton.onClick.AddListener(delegate { BuildsManager.Download(_activeBuild, buildType.ToString(), this); });
                        }
                    }
                    else
                    {
                        interactButtonProgress.fillAmount = 0;
                        interactButton.interactable = false;
                        UpdateInteractButtonSprites(true);

                        // A rank above 0 labels with that rank's title from ranksData; for
                        // example, rank 3 gives that title plus "s +". Otherwise a dev build says
                        // "Developers" and anything else says "Patrons".
                        string rankLabel = "Patrons";

                        if (rankRequired > 0)
                            rankLabel = LauncherManager.instance.ranksData[rankRequired].Title + "s +";
                        else if (isDevBuild)
                            rankLabel = "Developers";

                        buildAvailabilityText.text = "Only for " + rankLabel;

                        interactButton.onClick.RemoveAllListeners();
                        interactButton.onClick.AddListener(delegate { });
                    }
                }
            }
        }
    }
    #endregion

    #region Directory Options
    public Button selectFolderButton;
    public Button changeDirectoryButton;
    public Text downloadDirectory;
    #endregion

    private string _lastActiveBuild = "";

    private void Awake()
    {
        // Disabled until Update finds no download, delete or move in progress.
        changeDirectoryButton.interactable = false;
        // Starts BuildsManager's file-move check for this build type at load; the callback is
        // empty.
        BuildsManager.EnsureFilesMoved(buildType.ToString(), () => FilesAreMoved());
    }

    private void Start()
    {
        // Subscribed in Start; every sign-in forces a list refresh and restores the saved
        // selection.
        AccountManager.instance.onSignIn += SignedIn;
        HideDirectory();
    }

    public BuildVersions.BuildVersion[] versions;

    /// <summary>
    /// Time.time at which Update next reruns the activeBuild setter.
    /// </summary>
    private float refreshTimer = 0;
    private void Update()
    {
        // Changing the directory starts a file move, so it stays blocked while any download,
        // delete or move is active.
        if(BuildsManager.activeDownloads.Count > 0 || BuildsManager.activeDeletes.Count > 0 || BuildsManager.ensuringMoving)
        {
            changeDirectoryButton.interactable = false;
        }
        else
        {
            changeDirectoryButton.interactable = true;
        }

        if (Time.time >= refreshTimer)
        {
            refreshTimer = Time.time + 0.1f;
            // Self-assignment reruns the setter about ten times per second, so download progress
            // and state flips appear without other triggers.
            activeBuild = activeBuild;
        }

        // set interactButtonText
        if (BuildsManager.ensuringMoving)
        {
            // Overwrites the text the setter wrote this frame, so the move progress wins while
            // moving.
            interactButtonText.text = "Moving Directories... " + Mathf.Round(BuildsManager.ensuringMovingProgress) + "%";
        }
        else if (BuildsManager.ensuringMovingProgress != 0)
        {
            // Zeroing the progress makes this branch run once after a move ends; the setter call
            // then repaints the normal button text.
            BuildsManager.ensuringMovingProgress = 0;

            activeBuild = _activeBuild;
        }

        if(BuildsManager.gameDir == "")
        {
            // ChangeGameDirectory clears gameDir, so the directory is requested again here on the
            // following frames.
            BuildsManager.GetGameDirectory(buildType.ToString());
        }

        // Null when nothing matches, for example with an empty selection; the helpers below and
        // the title skip that case.
        BuildVersions.BuildVersion activeVersion = versions.FirstOrDefault(x => x.Version == activeBuild);

        UpdateNegativeButton(activeVersion);
        UpdateViewPostLink(activeVersion);

        if (activeVersion != null)
        {
            buildTitleText.text = activeVersion.Title;
        }
    }

    /// <summary>
    /// With no selected version the button is left as it was; otherwise it is shown only when the
    /// version has a URL.
    /// </summary>
    private void UpdateViewPostLink(BuildVersions.BuildVersion activeVersion)
    {
        if (activeVersion != null)
        {
            if (String.IsNullOrEmpty(activeVersion.URL))
            {
                viewPostButton.gameObject.SetActive(false);
            }
            else
            {
                viewPostButton.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Rebuilt every frame from the current state, with this priority: uninstalling shows a
    /// disabled "Uninstalling...", an installed build offers Uninstall, a download with
    /// non-negative progress offers Cancel, and anything else hides the button.
    /// </summary>
    private void UpdateNegativeButton(BuildVersions.BuildVersion activeVersion)
    {
        string activeBuildKey = buildType.ToString() + "_" + activeBuild;

        // check for deletes first.
        if (BuildsManager.activeDeletes.ContainsKey(activeBuildKey))
        {
            negativeButton.interactable = false;
            negativeButton.gameObject.SetActive(true);
            negativeButton.onClick.RemoveAllListeners();
            negativeButtonText.text = "Uninstalling...";
        }
        else
        {
            if (BuildsManager.HasGameversion(buildType.ToString(), activeBuild))
            {
                negativeButton.interactable = true;
                negativeButton.gameObject.SetActive(true);
                negativeButton.onClick.RemoveAllListeners();

                if (activeVersion != null)
                {
                    // The handler captures this frame's activeVersion. The popup callback gets the
                    // user's choice, and only true starts the uninstall.
                    negativeButton.onClick.AddListener(delegate
                    {
                        PopupModule.instance.Open(false, "Are you sure?", "Are you sure you'd like to delete " + activeVersion.Title + ", version " + activeVersion.Version + "?",
                            "Yes", "No", (x) =>
                        {
                            if (x == false)
                                return;

                            BuildsManager.instance.Uninstall(buildType.ToString(), activeVersion.Version);
                        });
                    });

                    negativeButtonText.text = "Uninstall";
                }
                else
                {
                    // Installed but missing from versions: without a title and version there is
                    // nothing to confirm, so the button is hidden.
                    negativeButton.gameObject.SetActive(false);
                }
            }
            else if (BuildsManager.activeDownloads.ContainsKey(activeBuildKey) && BuildsManager.activeDownloads[activeBuildKey] >= 0)
            {
                negativeButton.interactable = true;
                negativeButton.gameObject.SetActive(true);
                negativeButton.onClick.RemoveAllListeners();

                negativeButton.onClick.AddListener(delegate
                {
                    // Any negative value is what the setter shows as a pending cancel and what
                    // hides this button on the next frame.
                    BuildsManager.activeDownloads[activeBuildKey] = -10;
                });

                negativeButtonText.text = "Cancel";
            }
            else
            {
                negativeButton.gameObject.SetActive(false);
            }
        }
    }

    private void SignedIn()
    {
        // ForceRefresh is async void and returns at its first await, so the saved selection below
        // is applied before the new list arrives. GetData restores it again afterwards.
        ForceRefresh();

        if (PlayerPrefs.HasKey("LoK_LastActiveBuild"))
        {
            activeBuild = PlayerPrefs.GetString("LoK_LastActiveBuild");
        }
        else
        {
            activeBuild = "";
        }
    }

    private void FilesAreMoved()
    {
    }

    public void ViewPost()
    {
        BuildVersions.BuildVersion activeVersion = versions.FirstOrDefault(x => x.Version == activeBuild);

        // activeVersion is null when the selection matches no entry; nothing opens in that case.
        if (activeVersion != null)
            Application.OpenURL(activeVersion.URL);
    }

    private string GetURL()
    {
        string result = "";

        // Only LoK is mapped; any other value returns an empty string.
        switch (buildType)
        {
            case BuildType.LoK:
                result = LauncherManager.instance.configData.LoKBuildsURL;
                break;
            default:
                break;
        }

        return result;
    }

    // GetData is overriding the entries module..
    internal override async Task<BuildVersions.BuildVersion[]> GetData()
    {
        // remove interact button logic
        interactButton.onClick.RemoveAllListeners();

        // to visually set it to update
        interactButtonProgress.fillAmount = 1;
        // While loading, the button shows a full, disabled download bar, and it has no listener.
        interactButton.interactable = false;
        UpdateInteractButtonSprites(true);

        // store currently active build
        string tempActiveBuild = "";

        // The saved selection is read before the await so it can be reapplied once new versions
        // are in place.
        if (PlayerPrefs.HasKey("LoK_LastActiveBuild"))
        {
            tempActiveBuild = PlayerPrefs.GetString("LoK_LastActiveBuild");
        }

        // await new data; a failed fetch with no cache keeps the list loaded before (empty at first)
        BuildVersions.BuildVersion[] fetched = await Https.GetBuildVersions(GetURL());
        // When the fetch returns null, the previous array stays, so the panel keeps working on the
        // last known list.
        versions = fetched ?? versions;

        // set activeBuild to the last played build, regardless if data was updated. if there is none, use the last version.
        activeBuild = tempActiveBuild;

        if (versions != null && versions.Length > 0)
        {
            if (activeBuild == "")
            {
                // When nothing was saved, the last array element is used; for example, with three
                // versions, versions[2] becomes active.
                activeBuild = versions[versions.Length - 1].Version;
            }
        }

        // Returns the raw fetch result, not versions. A null therefore makes ProcessNetwork stop
        // before SpawnEntries, and the loading placeholders stay.
        return fetched;
    }

    internal override void SpawnEntries(BuildVersions.BuildVersion[] buildEntries)
    {
        // Dev builds are listed only for credentials whose Title is exactly "Developer". Each
        // entry is moved to first sibling, so the last array element ends up at the top of the
        // list.
        for (int i = 0; i < buildEntries.Length; i++)
        {
            if (buildEntries[i].IsDevBuild)
            {
                if (!(AccountManager.instance.authCredentials != null && AccountManager.instance.authCredentials.Title == "Developer"))
                {
                    continue;
                }
            }

            GameObject buildEntryObject = Instantiate(entryTemplate.gameObject, entryHolder);
            CanvasGroup canvasGroup = buildEntryObject.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
            canvasGroup.DOFade(1, 0.15f);
            RectTransform entryRect = buildEntryObject.GetComponent<RectTransform>();
            // Zero width delta keeps the width set by the anchors; the height is fixed at 80.
            entryRect.sizeDelta = new Vector2(0, 80);
            entryRect.ForceUpdateRectTransforms();
            BuildEntry buildEntry = buildEntryObject.GetComponent<BuildEntry>();
            buildEntry.Show(buildEntries[i], this);
            buildEntryObject.transform.SetAsFirstSibling();
        }
    }

    public void ChangeGameDirectory()
    {
        // The browser opens at the saved directory, falling back to BuildsManager's default when
        // none is saved.
        string gameDir = FileHelper.LoadDataFile("GameDirectory");

        if (String.IsNullOrEmpty(gameDir))
            gameDir = BuildsManager.GetDefaultDirectory();

        string[] selectedDirectory = SFB.StandaloneFileBrowser.OpenFolderPanel("Select an Install Location Directory", gameDir, true);

        // A cancelled dialog returns an empty array and nothing changes. With several folders
        // picked, only the first is used.
        if (selectedDirectory.Length != 0)
        {
            bool previouslyUsed = false;
            string currentSavedDir = FileHelper.LoadDataFile("GameDirectory");
            if (String.IsNullOrEmpty(currentSavedDir))
                currentSavedDir = BuildsManager.GetGameDirectory(buildType.ToString());

            string newDir = selectedDirectory[0];
            DirectoryInfo openedDir = new DirectoryInfo(currentSavedDir);
            DirectoryInfo selectedDir = new DirectoryInfo(newDir);

            while (selectedDir.Parent != null)
            {
                if (selectedDir.Parent.FullName == openedDir.FullName)
                {
                    break;
                }
                else
                {
                    selectedDir = selectedDir.Parent;
                }
            }

            if (!previouslyUsed)
            {
                // Keeps the currently saved value under a second key before the new directory
                // overwrites it, then starts the file move for this build type.
                FileHelper.SaveDataFile(FileHelper.LoadDataFile("GameDirectory"), "GameDirectoryPrevious");
            }

            FileHelper.SaveDataFile(selectedDirectory[0], "GameDirectory");
            if (!previouslyUsed)
            {
                BuildsManager.EnsureFilesMoved(buildType.ToString(), () => FilesAreMoved());
            }
            // Clearing gameDir makes Update request the directory again.
            BuildsManager.gameDir = "";
        }

    }

    public void OpenGameDirectory()
    {
        OpenInFileBrowser.Open(BuildsManager.gameDir);
    }

    public void ShowDirectory()
    {
        string gameDir = BuildsManager.GetGameDirectory(buildType.ToString());

        // Paths over 60 characters keep their first and last 60 with "..." between them; for
        // example, a 150-character path becomes 123 characters.
        if (gameDir.Length > 60)
        {
            gameDir = gameDir.Substring(0, 60) + "..." + gameDir.Substring(gameDir.Length - 60, 60);
        }

        downloadDirectory.text = "Open Install Directory (" + gameDir + ")";
        downloadDirectory.DOFade(1, 0.12f);
    }

    public void ShowChange()
    {
        string gameDir = BuildsManager.GetGameDirectory(buildType.ToString());

        if (gameDir.Length > 60)
        {
            gameDir = gameDir.Substring(0, 60) + "..." + gameDir.Substring(gameDir.Length - 60, 60);
        }

        downloadDirectory.text = "Change Install Directory (" + gameDir + ")";
        downloadDirectory.DOFade(1, 0.12f);
    }

    public void HideDirectory()
    {
        downloadDirectory.text = "";
        // The text is emptied, but the fade still targets full opacity.
        downloadDirectory.DOFade(1, 0.12f);
    }

    /// <summary>
    /// true selects the download sprite set and false the play set. A null sprite leaves the
    /// current value in place. SpriteState is a struct, so the edited copy must be assigned back.
    /// </summary>
    private void UpdateInteractButtonSprites(bool isDownload)
    {
        if (interactButton != null)
        {
            SpriteState state = interactButton.spriteState;

            if (isDownload)
            {
                if (downloadSpriteBasic != null)
                    interactionButtonDefaultImage.sprite = downloadSpriteBasic;
                if (downloadSpriteHover != null)
                    state.highlightedSprite = downloadSpriteHover;
                if (downloadSpriteSelected != null)
                    state.pressedSprite = downloadSpriteSelected;
            }
            else
            {
                if (playSpriteBasic != null)
                    interactionButtonDefaultImage.sprite = playSpriteBasic;
                if (playSpriteHover != null)
                    state.highlightedSprite = playSpriteHover;
                if (playSpriteSelected != null)
                    state.pressedSprite = playSpriteSelected;
            }

            interactButton.spriteState = state;
        }
    }
}

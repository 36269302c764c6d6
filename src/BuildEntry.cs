/*
 * Displays one build version row in the build list and keeps its selection and install status in
 * step with the owning BuildsModule. Show must be called first, since it stores the entry and
 * module that Update, WaitFrames and Click all read. Selection goes through toggleBtn and
 * ToggleValueChanged, which writes the module's activeBuild, while Click walks the rows under
 * entryHolder and closes the others. Every 200 frames Update hides developer builds from
 * non-developer accounts and redraws the status panel from BuildsManager's download, delete and
 * installed data.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class BuildEntry : EntryModule
{
    [Header("Header")]
    public Image headerBG;

    public Sprite oddSprite;

    public Sprite evenSprite;

    public bool opened = false;

    public Text titleText;

    public GameObject selectedDropDown;

    public Text rankText;

    public Text buildType;

    public Toggle toggleBtn;

    public GameObject selectIndicator_Header;

    [Header("Status Downloading")]
    public GameObject statusDownloadingObject;

    public Text progressText;

    public Image foregroundImage;

    [Header("Status Installed")]
    public GameObject statusInstalledObject;

    public Text installedText;

    [HideInInspector]
    public RectTransform rectTransform;

    [HideInInspector]
    public BuildsModule buildsModule;

    private BuildVersions.BuildVersion entry;

    private int lastWidth;

    /// <summary>
    /// Starts at the threshold so the first Update runs the status check at once; Click sets it
    /// back to 200 to force a refresh on the next frame.
    /// </summary>
    private int updateLoop = 200;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // Alternates row backgrounds: sibling index 0 gets oddSprite, index 1 evenSprite, index 2
        // oddSprite again.
        headerBG.sprite = transform.GetSiblingIndex() % 2 != 0 ? evenSprite : oddSprite;
        selectedDropDown.SetActive(false);
        selectIndicator_Header.SetActive(false);
    }

    private void Start()
    {
        StartCoroutine(WaitFrames());
    }

    private void Update()
    {
        if (Screen.width != lastWidth)
        {
            lastWidth = Screen.width;
        }
        updateLoop++;
        if (updateLoop >= 200)
        {
            updateLoop = 0;
            // A dev build stays visible only while the signed-in credentials carry the title
            // Developer; once the row is deactivated its Update stops running.
            if (entry.IsDevBuild && (AccountManager.instance.authCredentials == null || AccountManager.instance.authCredentials.Title != "Developer"))
            {
                gameObject.SetActive(false);
            }
            // This buildType_version key is what UpdateInstallStatus looks up in
            // BuildsManager.activeDownloads and activeDeletes.
            string key = buildsModule.buildType + "_" + entry.Version;
            UpdateInstallStatus(key);
        }
    }

    private IEnumerator WaitFrames()
    {
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        // After four frames the row is marked opened if its version is the module's active build;
        // Open only sets the flag and changes no visuals.
        if (entry.Version == buildsModule.activeBuild)
        {
            Open();
        }
    }

    public void Close()
    {
        // Forcing opened to true first makes Click's toggle leave it false, so the row closes
        // without touching activeBuild or the other rows.
        opened = true;
        Click();
    }

    public void Open()
    {
        opened = true;
    }

    public void Click()
    {
        EventSystem.current.SetSelectedGameObject(null);
        opened = !opened;
        if (opened)
        {
            buildsModule.activeBuild = entry.Version;
            // GetComponent here expects every child of entryHolder to carry a BuildEntry.
            foreach (Transform item in buildsModule.entryHolder)
            {
                if (item != transform)
                {
                    item.GetComponent<BuildEntry>().Close();
                }
            }
        }
        updateLoop = 200;
    }

    public void Show(BuildVersions.BuildVersion entry, BuildsModule buildsModule)
    {
        this.buildsModule = buildsModule;
        this.entry = entry;
        toggleBtn.group = buildsModule.buildToggleGroup;
        opened = false;
        titleText.text = entry.Title + "  " + entry.Version;
        // A negative MinimumRankRequired means a public build; otherwise it indexes ranksData, and
        // a dev build replaces the rank title.
        if (entry.MinimumRankRequired >= 0)
        {
            string text = LauncherManager.instance.ranksData[entry.MinimumRankRequired].Title + " +";
            if (entry.IsDevBuild)
            {
                text = "Developers ONLY";
            }
            else if (LauncherManager.instance.ranksData[entry.MinimumRankRequired].Title == "Peon (old)")
            {
                text = "Peon +";
            }
            rankText.text = text;
        }
        else
        {
            rankText.text = "Public";
        }
        UpdateBuildTypeText();
        statusDownloadingObject.SetActive(false);
        statusInstalledObject.SetActive(false);
        // Setting isOn and then calling ToggleValueChanged makes the dropdown, header indicator
        // and activeBuild match the module's current selection.
        toggleBtn.isOn = entry.Version == buildsModule.activeBuild;
        ToggleValueChanged();
    }

    private void UpdateBuildTypeText()
    {
        if (buildType != null)
        {
            if (entry.IsDevBuild)
            {
                buildType.text = "Developer Release";
            }
            else if (entry.MinimumRankRequired < 0)
            {
                buildType.text = "Public Alpha Release";
            }
            else if (entry.MinimumRankRequired >= 0)
            {
                buildType.text = "Patreon Early Alpha Release";
            }
            else
            {
                buildType.text = "Alpha";
            }
        }
    }

    private void UpdateInstallStatus(string key)
    {
        statusInstalledObject.SetActive(false);
        statusDownloadingObject.SetActive(false);
        // Checks run in priority order: an active download, then an uninstall, then an installed
        // copy, else Not Installed.
        if (BuildsManager.activeDownloads.ContainsKey(key))
        {
            // A negative value marks the install phase; otherwise it is a 0 to 1 fraction, so
            // 0.456 shows 46% and fills the bar to 0.456.
            if (BuildsManager.activeDownloads[key] < 0f)
            {
                InstallOrDownloadObjActive(isInstallObjActive: true);
                installedText.text = "Installing...";
            }
            else
            {
                InstallOrDownloadObjActive(isInstallObjActive: false);
                progressText.text = (100f * BuildsManager.activeDownloads[key]).ToString("0") + "%";
                foregroundImage.fillAmount = BuildsManager.activeDownloads[key];
            }
        }
        else if (BuildsManager.activeDeletes.ContainsKey(key))
        {
            InstallOrDownloadObjActive(isInstallObjActive: true);
            installedText.text = "Uninstalling...";
        }
        else if (BuildsManager.HasGameversion(buildsModule.buildType.ToString(), entry.Version))
        {
            InstallOrDownloadObjActive(isInstallObjActive: true);
            installedText.text = "Installed";
        }
        else
        {
            InstallOrDownloadObjActive(isInstallObjActive: true);
            installedText.text = "Not Installed";
        }
    }

    /// <summary>
    /// Shows exactly one of the two status panels.
    /// </summary>
    private void InstallOrDownloadObjActive(bool isInstallObjActive)
    {
        statusInstalledObject.SetActive(isInstallObjActive);
        statusDownloadingObject.SetActive(!isInstallObjActive);
    }

    public void ToggleValueChanged()
    {
        if (toggleBtn != null)
        {
            if (toggleBtn.isOn)
            {
                opened = true;
                selectedDropDown.SetActive(true);
                selectIndicator_Header.SetActive(true);
                buildsModule.activeBuild = entry.Version;
            }
            else
            {
                opened = false;
                selectedDropDown.SetActive(false);
                selectIndicator_Header.SetActive(false);
            }
        }
    }
}

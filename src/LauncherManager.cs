/*
 * Starts the launcher. Awake calls Load, which shows the splash, fetches the config, policies,
 * ranks and rank icons, loads authentication, and then swaps the splash for the main canvas and
 * starts LauncherModule. Meanwhile Update clears the UI selection on mouse release. If loading has
 * not finished 12.5 s after it began, Update shows a timeout popup and makes the same swap.
 * loadedConfig stops that timeout from firing again.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class LauncherManager : MonoBehaviour
{
    public static LauncherManager instance;

    public Config.Data configData;
    public Ranks.Entry[] ranksData;
    public Policies.Entry[] policiesData;

    public bool useDebug;

    public string configURL = "";
    public string configURLDebug = "";

    public bool loadedConfig;

    private float startLoadTime = 0;

    public static bool IsDebug()
    {
        // Both conditions must hold, so a release build always uses configURL.
        return Debug.isDebugBuild && instance.useDebug;
    }

    private void Awake()
    {
        // A value of 2 presents every second vertical blank, which gives 30 fps on a 60 Hz
        // display.
        QualitySettings.vSyncCount = 2;

        instance = this;
        // Load runs from Awake, so LauncherModule.instance must already be set when this component
        // wakes.
        Load();
    }

    public Config defaultConfig;

    private void Update()
    {
        if(Input.GetMouseButtonUp(0))
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
        if(!loadedConfig && LauncherModule.instance.splashCanvasGroup.blocksRaycasts && Time.time - startLoadTime >= 12.5f)
        {
            PopupModule.instance.Open(true, "Timedout", "Timed out while launching...", "Okay", "");
            LauncherModule.instance.mainCanvasGroup.blocksRaycasts = true;
            LauncherModule.instance.splashCanvasGroup.blocksRaycasts = false;
            LauncherModule.instance.mainCanvasGroup.DOFade(1, 0.3f);
            LauncherModule.instance.splashCanvasGroup.DOFade(0, 0.3f);
            LauncherModule.instance.Start();
            loadedConfig = true;
        }
    }

    public async void Load()
    {
        startLoadTime = Time.time;
        LauncherModule.instance.mainCanvasGroup.blocksRaycasts = false;
        LauncherModule.instance.splashCanvasGroup.blocksRaycasts = true;
        LauncherModule.instance.mainCanvasGroup.alpha = 0;
        LauncherModule.instance.splashCanvasGroup.alpha = 1;

        try
        {
            if (IsDebug())
            {
                configData = await Https.GetConfig(configURLDebug);
            }
            else
            {
                configData = await Https.GetConfig(configURL);
            }
        }
        catch (System.Exception)
        {
        }

        Debug.Log("[Launcher Manager] Recieved Config");

        // An empty download URL is taken to mean no usable config, and the inspector's default
        // config is used instead.
        if(configData.apiDownloadGameURL == "")
        {
            configData = defaultConfig.data;
        }
        // Textures from the ranks held so far are destroyed before new ranks replace them.
        for(int i = 0; i < ranksData.Length; i++)
        {
            if(ranksData[i].sprite != null)
            {
                Destroy(ranksData[i].sprite.texture);
            }
        }
        policiesData = await Https.GetPolicies(configData.PoliciesURL);
        // The agreement is shown when the saved version differs from the version of the last
        // policy entry.
        if (policiesData != null && PlayerPrefs.GetString("Policies_Ver1") != policiesData.Last().Version)
            TermsPolicyAgreementModule.instance.Show();
        ranksData = await Https.GetRanks(configData.RanksURL);
        if (ranksData != null)
        {
            for (int i = 0; i < ranksData.Length; i++)
            {
                // Icons are fetched one at a time, in rank order.
                Texture2D texture = await Https.GetImageWebRequest(ranksData[i].IconURL);
                // Offline, ranks come from their cache but their icons can't be fetched.
                if (texture == null)
                    continue;
                texture.SetPixels(texture.GetPixels(0, 0, texture.width, texture.height));
                texture.Apply(true);
                ranksData[i].sprite = Sprite.Create(texture, new Rect(Vector2.zero, new Vector2(texture.width, texture.height)), Vector2.one * 0.5f);
            }

            Debug.Log("[Launcher Manager] Received Ranks");
        }
        await AccountManager.instance.LoadAuthentication();
        Debug.Log("[Launcher Manager] Authorized");
        // This makes the same swap as the timeout in Update: the main canvas takes input and fades
        // in while the splash fades out.
        LauncherModule.instance.mainCanvasGroup.blocksRaycasts = true;
        LauncherModule.instance.splashCanvasGroup.blocksRaycasts = false;
        LauncherModule.instance.mainCanvasGroup.DOFade(1, 0.3f);
        LauncherModule.instance.splashCanvasGroup.DOFade(0, 0.3f);
        LauncherModule.instance.Start();

        AnalyticsEvent.Custom("[Started Launcher] [" + Application.version + "]");

        loadedConfig = true;
    }
}

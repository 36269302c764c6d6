/*
 * Switches the account panel between its logged-out and logged-in views to match the login state
 * held by AccountManager, and loads the profile picture into the icon. A full Refresh closes the
 * active area and downloads the picture again. The toggle and logout handlers first change
 * AccountManager's flags and then call Refresh. The toggle handlers pass false, so only the
 * toggles and the name text are redrawn. Other code reaches this panel through the static instance
 * set in Awake.
 */
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AccountModule : NetworkedModule
{
    [Header("Not Logged In")]
    public Transform notLoggedIn;
    public Toggle rememberMeToggleNotLoggedIn;

    [Header("Logged In")]
    public Transform loggedIn;
    public Text userText;
    public Image userIcon;
    public Toggle rememberMeToggle, hideMeToggle;
    public GameObject activeArea;
    public Image activeAreaCancelArea;

    bool active;

    /// <summary>
    /// Assigned in Awake, so the last component to wake is the one this field holds.
    /// </summary>
    public static AccountModule instance;

    private void Awake() 
    {
        instance = this;    
    }

    void Start()
    {
        // Refresh is not awaited, so Start returns while the picture download is still running.
        Refresh();
    }

    public override async Task ProcessNetwork()
    {
        // NeedsUpdate is inherited, and the base network processing runs only when it reports
        // true.
        if(!NeedsUpdate())
        {
            return;
        }
        await base.ProcessNetwork();
    }

    /// <summary>
    /// With the default argument the active area closes and the picture is fetched again; passing
    /// false keeps the active area and the current picture.
    /// </summary>
    public async Task Refresh(bool disableActiveToggle = true, bool disableUserIcon = false)
    {
        if(disableActiveToggle)
        {
            ToggleActive(false);
        }
        if(AccountManager.instance.loggedInUsing == AccountManager.LoginType.None)
        {
            loggedIn.gameObject.SetActive(false);
            notLoggedIn.gameObject.SetActive(true);
            rememberMeToggleNotLoggedIn.gameObject.SetActive(true);
            // The logged-out view has its own remember-me toggle, so the flag is copied into that
            // one here.
            rememberMeToggleNotLoggedIn.isOn = AccountManager.instance.rememberMe;
        }
        else
        {
            loggedIn.gameObject.SetActive(true);
            notLoggedIn.gameObject.SetActive(false);
            rememberMeToggleNotLoggedIn.gameObject.SetActive(false);
            rememberMeToggle.isOn = AccountManager.instance.rememberMe;
            hideMeToggle.isOn = AccountManager.instance.hideMe;
            if (disableActiveToggle)
            {
                if (AccountManager.instance.profileSprite != null)
                {
                    // The old texture is destroyed before a new one is fetched, so repeated
                    // refreshes do not keep stale textures in memory.
                    Destroy(AccountManager.instance.profileSprite.texture);
                }
                userIcon.color = new Color(1, 1, 1, 0);
                // Without credentials an empty URL is requested, and a null result takes the error
                // branch below.
                Texture2D texture = await Https.GetImageWebRequest(AccountManager.instance.authCredentials != null
                ? AccountManager.instance.authCredentials.ProfilePic : "");
                if (texture == null)
                {
                    Debug.LogError("[Account Module] Could not get your profile picture!");
                    userIcon.sprite = null;
                }
                else
                {
                    // Writing back the texture's own pixels and calling Apply(true) regenerates
                    // its mipmaps and uploads them before the sprite is built.
                    texture.SetPixels(texture.GetPixels(0, 0, texture.width, texture.height));
                    texture.Apply(true);
                    AccountManager.instance.profileSprite = Sprite.Create(texture,
                    new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    userIcon.sprite = AccountManager.instance.profileSprite;
                }
            }
            string username = AccountManager.instance.authCredentials != null
            ? AccountManager.instance.authCredentials.Fullname : "";
            // Long names are cut, so a 25-character name keeps only its first 20 characters.
            username = username.Length <= 20 ? username : username.Substring(0, 20);
            if(AccountManager.instance.hideMe)
            {
                // The mask has a fixed length, so it reveals nothing about the name.
                userText.text = "*************";
            }
            else
            {
                userText.text = username;
            }
            userIcon.color = new Color(1, 1, 1, 1);
        }
        LauncherModule.instance.RefreshPatreonAd();
    }

    public void RefreshAccount()
    {
        // Authentication is reloaded with the current credentials and login type, then the panel
        // is redrawn without awaiting the redraw.
        AccountManager.instance.LoadAuthentication(AccountManager.instance.authCredentials, AccountManager.instance.loggedInUsing);
        Refresh();
        // Clearing the selection stops the clicked button from keeping its selected look.
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void LoginUsingPatreon()
    {
        string url = LauncherManager.instance.configData.patreonURL;
        if(string.IsNullOrEmpty(url))
        {
            // With no URL in the config, both popup buttons only hide the popup.
            PopupModule.instance.Open(true, "Could not connect to our servers...", "Please try again later or contact us", "Continue", "Cancel", (x) => {PopupModule.instance.animator.SetBool("Show", false);});
            return;
        }

        Debug.Log("[Account Module] Login Using Patreon");
        AccountManager.instance.Login(AccountManager.LoginType.Patreon, url, this);
    }

    public void LoginUsingSubscribeStar()
    {
        string url = LauncherManager.instance.configData.subscribestarURL;
        if(string.IsNullOrEmpty(url))
        {
            PopupModule.instance.Open(true, "Could not connect to our servers...", "Please try again later or contact us", "Continue", "Cancel", (x) => {PopupModule.instance.animator.SetBool("Show", false);});
            return;
        }

        Debug.Log("[Account Module] Login Using SubscriberStar");
        AccountManager.instance.Login(AccountManager.LoginType.SubscribeStar, url, this);
    }

    public void ToggleActive(bool val)
    {
        // Opening fades the cancel area to 0.2 alpha over 0.2 s; closing fades it to 0 over 0.3 s.
        // The area itself is shown or hidden at once.
        active = val;
        if(val)
        {
            activeAreaCancelArea.DOFade(0.2f, 0.2f);
        }
        else
        {
            activeAreaCancelArea.DOFade(0f, 0.3f);
        }
        activeArea.gameObject.SetActive(val);
    }

    public void ToggleRememberMe()
    {
        // This parameterless overload flips the flag. The overload below sets it to a given value,
        // which suits a toggle's value event.
        AccountManager.instance.rememberMe = !AccountManager.instance.rememberMe;
        Refresh(false);
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void ToggleRememberMe(bool val)
    {
        AccountManager.instance.rememberMe = val;
        Refresh(false);
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void ToggleHideMe()
    {
        AccountManager.instance.hideMe = !AccountManager.instance.hideMe;
        Refresh(false);
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void Logout()
    {
        // Logout is followed by a full Refresh, which closes the active area and redraws the
        // logged-out view.
        AccountManager.instance.Logout();
        Refresh();
        EventSystem.current.SetSelectedGameObject(null);
    }
}

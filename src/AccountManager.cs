using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Holds the signed-in supporter account: browser sign-in with a polled session token, token
/// refresh, the remembered sign-in and the remember-me and hide-me choices.
/// </summary>
public class AccountManager : MonoBehaviour
{
    public static AccountManager instance;

    /// <summary>
    /// 0 (None) is taken as not logged in.
    /// </summary>
    public enum LoginType
    {
        None,
        Patreon,
        SubscribeStar,
        Manual
    }

    [NonSerialized]
    public AuthCredentialsModel authCredentials;
    public LoginType loggedInUsing = LoginType.None;
    public LoginType loggingInUsing = LoginType.None;
    public Sprite profileSprite;
    public Action onSignIn;

    /// <summary>
    /// Seconds between two login status checks while a browser sign-in is pending.
    /// </summary>
    public float loginPollInterval = 2f;

    public bool IsSubscribed
    {
        get { return authCredentials != null && !string.IsNullOrEmpty(authCredentials.Title); }
    }

    public bool rememberMe
    {
        get { return PlayerPrefs.GetInt("RememberMe", 0) == 1; }
        set
        {
            PlayerPrefs.SetInt("RememberMe", value ? 1 : 0);
            if (value && authCredentials != null)
            {
                Remember();
            }
            else if (!value)
            {
                Forget();
            }
        }
    }

    public bool hideMe
    {
        get { return PlayerPrefs.GetInt("HideMe", 0) == 1; }
        set { PlayerPrefs.SetInt("HideMe", value ? 1 : 0); }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Restores a remembered sign-in by refreshing its token; otherwise stays signed out.
    /// </summary>
    public async Task LoadAuthentication()
    {
        if (!rememberMe || !PlayerPrefs.HasKey("AuthCredentials"))
        {
            return;
        }

        AuthCredentialsModel saved = null;
        try
        {
            saved = JsonConvert.DeserializeObject<AuthCredentialsModel>(PlayerPrefs.GetString("AuthCredentials"));
        }
        catch (Exception) { }
        if (saved == null)
        {
            return;
        }

        await LoadAuthentication(saved, (LoginType)PlayerPrefs.GetInt("AuthLoginType"));
        if (authCredentials != null)
        {
            await AccountModule.instance.Refresh();
        }
    }

    /// <summary>
    /// Refreshes the given token; with an answer the account is signed in, with none
    /// authCredentials is null.
    /// </summary>
    public async Task LoadAuthentication(AuthCredentialsModel credentials, LoginType loginType)
    {
        AuthCredentialsModel answer = null;
        if (credentials != null)
        {
            try
            {
                answer = await Https.RefreshAccessToken(loginType, credentials.AccessToken, credentials.RefreshToken, credentials.Expiration);
            }
            catch (Exception e)
            {
                Debug.LogError("[Account Manager] Could not refresh the token: " + e.Message);
            }
        }

        authCredentials = answer;
        loggedInUsing = answer != null ? loginType : LoginType.None;
        if (answer != null && rememberMe)
        {
            Remember();
        }
    }

    /// <summary>
    /// Opens the sign-in page with a new session token and polls the login status until
    /// credentials come or the login is cancelled.
    /// </summary>
    public async void Login(LoginType loginType, string url, AccountModule module)
    {
        loggingInUsing = loginType;
        string sessionToken = Guid.NewGuid().ToString("N");
        Application.OpenURL(url + "?sessionToken=" + sessionToken);

        while (loggingInUsing == loginType)
        {
            AuthCredentialsModel credentials = await Https.CheckLoginStatus(loginType, sessionToken);
            if (credentials != null && loggingInUsing == loginType)
            {
                loggingInUsing = LoginType.None;
                authCredentials = credentials;
                loggedInUsing = loginType;
                if (rememberMe)
                {
                    Remember();
                }

                await module.Refresh();
                if (onSignIn != null)
                {
                    onSignIn();
                }
                WelcomeModule.instance.OpenWelcome();
                return;
            }

            await Task.Delay((int)(loginPollInterval * 1000));
        }
    }

    public void CancelLoggingIn(bool refreshModule)
    {
        loggingInUsing = LoginType.None;
        if (refreshModule && AccountModule.instance != null)
        {
            _ = AccountModule.instance.Refresh();
        }
    }

    public void Logout()
    {
        authCredentials = null;
        loggedInUsing = LoginType.None;
        loggingInUsing = LoginType.None;
        Forget();
    }

    /// <summary>
    /// Writes the signed-in credentials where the game about to start reads them.
    /// </summary>
    public void SaveFileInTemporary()
    {
        string path = Path.Combine(Application.temporaryCachePath, "Credentials.json");
        Directory.CreateDirectory(Application.temporaryCachePath);
        if (authCredentials == null)
        {
            File.Delete(path);
            return;
        }
        File.WriteAllText(path, JsonConvert.SerializeObject(authCredentials));
    }

    void Remember()
    {
        PlayerPrefs.SetString("AuthCredentials", JsonConvert.SerializeObject(authCredentials));
        PlayerPrefs.SetInt("AuthLoginType", (int)loggedInUsing);
    }

    void Forget()
    {
        PlayerPrefs.DeleteKey("AuthCredentials");
        PlayerPrefs.DeleteKey("AuthLoginType");
    }
}

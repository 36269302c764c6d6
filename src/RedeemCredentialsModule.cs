/*
 * Handles manual sign-in with an access code. The typed text arrives through UpdateCode, and
 * ConfirmCode passes it to AccountManager as a Manual login. On success it closes this panel and
 * the ad panel and raises onSignIn, which refreshes LauncherModule's badge; on failure it resets
 * both login types to None. The panel fades in and out through its CanvasGroup and starts hidden.
 */
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RedeemCredentialsModule : NetworkedModule
{
    public static RedeemCredentialsModule instance;
    public CanvasGroup canvasGroup;
    public Button confirmButton;
    public Button backButton;
    public string authCodeInput;

    void Awake()
    {
        instance = this;
        // Called in Awake so the panel starts faded out and ignoring input.
        Close();
    }

    void Start()
    {
        _ = Refresh();
    }

    public void Open()
    {
        canvasGroup.DOFade(1, 0.275f);
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }

    public void Close()
    {
        canvasGroup.DOFade(0, 0.3f);
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    public override async Task ProcessNetwork()
    {
        // Only goes on to the base network step when NeedsUpdate allows it.
        if (!NeedsUpdate()) return;
        await base.ProcessNetwork();
    }

    public async Task Refresh(bool disableActiveToggle = true, bool disableUserIcon = false)
    {
    }

    public async void ConfirmCode()
    {
        if (authCodeInput.Length <= 0) return;

        // Both buttons stay disabled while the login request is awaited, so the code can't be sent
        // twice.
        backButton.interactable = false;
        confirmButton.interactable = false;

        AccountManager.instance.loggedInUsing = AccountManager.LoginType.Manual;
        AccountManager.instance.loggingInUsing = AccountManager.LoginType.None;

        AuthCredentialsModel credentials = new AuthCredentialsModel();
        credentials.AccessToken = authCodeInput;

        await AccountManager.instance.LoadAuthentication(credentials, AccountManager.LoginType.Manual);

        // Success is judged only by authCredentials being set after the load.
        if (AccountManager.instance.authCredentials != null)
        {
            Close();
            LauncherModule.instance.patreonAdModule.Close();
            if (AccountManager.instance.onSignIn != null)
            {
                AccountManager.instance.onSignIn();
            }
        }
        else
        {
            AccountManager.instance.loggedInUsing = AccountManager.LoginType.None;
            AccountManager.instance.loggingInUsing = AccountManager.LoginType.None;
        }

        backButton.interactable = true;
        confirmButton.interactable = true;
    }

    public void UpdateCode(string input)
    {
        authCodeInput = input;
    }
}

/*
 * Plays a welcome animation for the signed-in user, choosing the patron clip when the account's
 * title is non-empty and the regular clip otherwise. OpenWelcome waits for window focus, which
 * OnApplicationFocus tracks, then fills in the greeting, name and thanks text.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class WelcomeModule : MonoBehaviour
{
    public Animation animation;
    public Text welcomeText;
    public Text nameText;

    [Header("Patreon Objects")]
    public Text thanksText;
    public ParticleSystem confettiParticles;

    [Header("Animations")]
    public AnimationClip regularAnimation;
    public AnimationClip patronAnimation;

    public static WelcomeModule instance;

    bool focused;

    void Awake()
    {
        instance = this;
        focused = true;
    }

    void Start()
    {

    }

    void Update()
    {

    }

    void OnApplicationFocus(bool focus)
    {
        focused = focus;
    }

    public async void OpenWelcome()
    {
        // Without credentials there is no name or title to show, so nothing is played.
        if (AccountManager.instance.authCredentials == null)
        {
            return;
        }

        // Wait for window focus
        while (!focused)
        {
            // Polls about every millisecond while the window is unfocused.
            await Task.Delay(1);
        }

        // A further half-second pause after focus returns, before the text is set and the
        // animation starts.
        await Task.Delay(500);

        // The app version itself is the PlayerPrefs key, so the first-time greeting appears once
        // per installed version, for example again after an update.
        if (!PlayerPrefs.HasKey(Application.version))
        {
            welcomeText.text = "Welcome to The Tribe, ";
            PlayerPrefs.SetInt(Application.version, 1);
        }
        else
        {
            welcomeText.text = "Welcome back, ";
        }

        string title = AccountManager.instance.authCredentials.Title;
        string fullname = AccountManager.instance.authCredentials.Fullname;
        string subtitle = "";

        nameText.text = fullname;

        thanksText.text = "Thank You\n<b><size=90>" + title + "</size></b>" + (string.IsNullOrEmpty(subtitle) ? "" : "\n" + subtitle);

        if (AccountManager.instance.authCredentials.Title == "")
        {
            animation.clip = regularAnimation;
        }
        else
        {
            animation.clip = patronAnimation;
        }

        animation.Play();
    }

    public void LaunchConfetti()
    {
        confettiParticles.Play();
    }
}

/*
 * Shows the policy-acceptance window and records acceptance in PlayerPrefs under "Policies_Ver1",
 * storing the Version of the last entry in LauncherManager.policiesData. Review opens that same
 * entry's URL.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TermsPolicyAgreementModule : MonoBehaviour
{
    public static TermsPolicyAgreementModule instance;
    public CanvasGroup canvasGroup;
    public Text text;

    void Awake()
    {
        instance = this;
        Hide();
    }

    void Start()
    {

    }

    void Update()
    {
        // The message is set every frame while the window is visible.
        if (canvasGroup.alpha > 0)
        {
            // Any stored value, from any version, selects the "updated" message; a missing key
            // means nothing was accepted before.
            if (PlayerPrefs.HasKey("Policies_Ver1"))
            {
                text.text = "The terms and conditions have been updated, please review and accept.";
            }
            else
            {
                text.text = "By using The Tribe Launcher you are accepting the privacy policy and terms of conditions. Press Accept to confirm.";
            }
        }
    }

    //hide the window
    public void Hide()
    {
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    //show the window
    public void Show()
    {
        canvasGroup.alpha = 1;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }

    //link to the policies
    public void Review()
    {
        // Last() needs policiesData to have at least one entry.
        Application.OpenURL(LauncherManager.instance.policiesData.Last().URL);
    }

    //accept latest policies
    public void Accept()
    {
        Hide();
        PlayerPrefs.SetString("Policies_Ver1", LauncherManager.instance.policiesData.Last().Version);
    }
}

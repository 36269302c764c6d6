using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared modal dialog. Only the most recent Callback is kept: Confirm invokes it with true, Close
/// with false.
/// </summary>
public class PopupModule : MonoBehaviour
{
    public static PopupModule instance;
    public Text titleText;
    public Text descriptionText;
    public Text confirmButtonText;
    public Text cancelButtonText;
    public GameObject cancelButton;
    public Action<bool> Callback;
    public Animator animator;

    void Awake()
    {
        instance = this;
    }

    //required parameter requires the user to press confirm
    public async void Open(bool required, string title, string description, string confirmButtonName, string cancelButtonName, Action<bool> Callback = null)
    {
        Debug.Log($"[Popup] Displaying popup: {required}, {title}, {description}, confirm: {confirmButtonName}, cancel: {cancelButtonName}");

        if (required)
        {
            // Required popups hide cancel, so confirming is the only way out.
            descriptionText.text = description;
            cancelButton.SetActive(false);
        }
        else
        {
            cancelButton.SetActive(true);
        }

        this.Callback = Callback;
        cancelButtonText.text = cancelButtonName;
        confirmButtonText.text = confirmButtonName;
        titleText.text = title;
        descriptionText.text = description;

        // The description stays hidden for 100 ms after the show animation starts and is then
        // re-enabled.
        descriptionText.gameObject.SetActive(false);
        animator.SetBool("Show", true);
        await Task.Delay(100);
        descriptionText.gameObject.SetActive(true);
    }

    public void Close()
    {
        animator.SetBool("Show", false);

        if (Callback != null)
        {
            Callback(false);
        }
    }

    /// <summary>
    /// Confirm invokes the callback with true and clears it, so the Close that follows does not
    /// invoke it again with false.
    /// </summary>
    public void Confirm()
    {
        Action<bool> confirmed = Callback;
        Callback = null;
        if (confirmed != null)
        {
            confirmed(true);
        }
        PopupModule.instance.Close();
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps the Image sprite on the same GameObject between a chosen "on" sprite and its original
/// sprite.
/// </summary>
public class SimpleToggleSpriteSwapper : MonoBehaviour
{
  [SerializeField]
  private Sprite isOnSprite;
  
  // We can re-use isOffSprite from the image we already have.
  private Sprite isOffSprite;

  private Toggle toggle;
  private Image toggleImage;

  /// <summary>
  /// Needs a Toggle and an Image on the same object; the original sprite is captured before any
  /// change.
  /// </summary>
  private void Start()
  {
    toggle = GetComponent<Toggle>();
    toggleImage = GetComponent<Image>();

    // Store off the original. 
    isOffSprite = toggleImage.sprite;

    toggle.onValueChanged.AddListener(ToggleValueChangedListener);
  }

  private void ToggleValueChangedListener(bool isOn)
  {
    if (isOn)
    {
      toggleImage.sprite = isOnSprite;
    }
    else
    {
      toggleImage.sprite = isOffSprite;
    }
  }
}

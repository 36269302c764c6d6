// Stand-in of Unity's UI (UnityEngine.UI): graphics, selectables (Button, Toggle, InputField),
// toggle groups, canvas groups and the layout components, as plain holders of their state.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// This is empty here, while in Unity it brings every canvas up to date at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string textValue = "";
        public string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture2D texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1, 1, 1, 1),
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1,
            fadeDuration = 0.1f,
        };
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public SpriteState spriteState;

        /// <summary>Interactable, and so are the canvas groups above it (up to one that ignores
        /// its parents), as in Unity.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // This stub's CanvasGroup has no ignoreParentGroups, so, unlike Unity, nothing stops
            // the walk before the root.
            for (Transform t = transform; t != null; t = t.parent)
            {
                var group = t.gameObject.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable) return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // The event data is ignored, so any mouse button clicks it, while Unity acts only on
            // the left button.
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool isOnValue;
        internal ToggleGroup groupValue;

        public bool isOn
        {
            get => isOnValue;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>Setting the group while on turns the group's other toggles off, as in Unity.</summary>
        public ToggleGroup group
        {
            get => groupValue;
            set
            {
                groupValue = value;
                if (value != null && isOnValue && IsActive()) value.NotifyToggleOn(this, true);
            }
        }

        void Set(bool value, bool sendCallback)
        {
            if (isOnValue == value) return;
            isOnValue = value;
            if (groupValue != null && groupValue.isActiveAndEnabled && IsActive())
            {
                // A toggle in a group that must keep one on stays on when it is the last one.
                if (isOnValue || (!groupValue.AnyTogglesOn() && !groupValue.allowSwitchOff))
                {
                    isOnValue = true;
                    groupValue.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) onValueChanged.Invoke(isOnValue);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The pressed button is not checked here either, while Unity toggles only on a left
            // click.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        /// <summary>The group's members: the active toggles in the scene whose group is this one
        /// (Unity registers toggles while they are enabled).</summary>
        IEnumerable<Toggle> Members() =>
            EngineLoop.SceneObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.GetComponents<Toggle>())
                .Where(t => t.enabled && t.groupValue == this);

        public IEnumerable<Toggle> ActiveToggles() => Members().Where(t => t.isOn).ToList();

        public bool AnyTogglesOn() => Members().Any(t => t.isOn);

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // There is no check that the toggle is a member, while Unity throws ArgumentException
            // for a toggle that isn't.
            foreach (Toggle t in Members().ToList())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        string textValue = "";

        /// <summary>Setting a different text raises onValueChanged.</summary>
        public string text
        {
            get => textValue;
            set
            {
                // Only null is replaced here, and no character limit, content validation or
                // line-type filtering is applied, unlike Unity's InputField.
                value = value ?? "";
                if (textValue == value) return;
                textValue = value;
                onValueChanged.Invoke(value);
            }
        }

    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public Vector2 velocity;
    }

    public class ContentSizeFitter : UIBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// This is empty here, while in Unity it rebuilds the layout under the given root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

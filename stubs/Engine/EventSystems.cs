// Stand-in of Unity's event system (UnityEngine.EventSystems): the current EventSystem with its
// selection, the pointer handler interfaces, and PointerEvents standing in for EventTrigger.
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        /// <summary>The last EventSystem made; set as soon as one exists.</summary>
        public static EventSystem current { get; set; }

        GameObject selected;

        public EventSystem() { current = this; }

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { this.selected = selected; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
        public GameObject selectedObject { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    /// <summary>Stand-in of EventTrigger for hovering: the scene binds what entering and leaving
    /// the object do.</summary>
    public class PointerEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public UnityEvent onEnter = new UnityEvent();
        public UnityEvent onExit = new UnityEvent();

        public void OnPointerEnter(PointerEventData eventData) => onEnter.Invoke();
        public void OnPointerExit(PointerEventData eventData) => onExit.Invoke();
    }
}

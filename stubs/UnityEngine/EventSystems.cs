// Stand-in for Unity's UnityEngine.EventSystems: EventSystem.current, pointer event data, handler interfaces (Unity is not rebuilt here).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem last;

        /// <summary>The EventSystem enabled last (null when it is gone).</summary>
        public static EventSystem current => last ? last : null;

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only the object is stored; no deselect or select events are sent, unlike Unity, which
        /// calls OnDeselect and OnSelect.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => currentSelectedGameObject = selected;

        void OnEnable() => last = this;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerDrag;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IDropHandler { void OnDrop(PointerEventData eventData); }
}

// Stand-in for Unity's UnityEngine.EventSystems: the pointer handler interfaces and PointerEventData; no input module, nothing is raycast.
namespace UnityEngine.EventSystems
{
    /// <summary>Only a place for `current`; nothing else uses it here.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
    }

    /// <summary>The data passed to pointer handlers; the scripts only receive it.</summary>
    public class PointerEventData
    {
        public PointerEventData()
        {
        }

        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}

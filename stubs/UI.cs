// Stand-in for the Unity engine's UI, event and TextMeshPro parts, not the engine itself: only the
// members that the game's code calls. Nothing is drawn; the example prints what they hold.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public float fillAmount;
    }

    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }
}

namespace UnityEngine.Events
{
    /// <summary>Nothing in this project adds a listener, so an invoke calls nothing.</summary>
    public class UnityEvent
    {
        public void Invoke()
        {
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>What the event system hands to a handler; the example fills it as a pointer would.</summary>
    public class PointerEventData
    {
        public Vector2 position;
        public Vector2 delta;
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}

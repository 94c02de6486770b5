// Stand-in for the engine's UI (UnityEngine.UI, TMPro, UnityEngine.EventSystems, UnityEngine.Events): components that keep their state, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Image : Graphic { }

    public abstract class LayoutGroup : MonoBehaviour { }

    public class VerticalLayoutGroup : LayoutGroup { }

    /// <summary>Nothing is laid out here.</summary>
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which rebuilds the layout under the root.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public virtual string text { get; set; } = "";
        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>Host side: whether the pointer is over a UI object.</summary>
        public bool pointerOverGameObject;

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Each enabled instance becomes current until it is destroyed; in Unity, current is the
        /// first enabled one, and disabling it removes it.
        /// </summary>
        protected void OnEnable() => current = this;

        protected void OnDestroy()
        {
            if (current == this)
            {
                current = null;
            }
        }

        /// <summary>
        /// Returns the flag the host sets, unlike Unity, which checks the pointer against UI
        /// raycasts.
        /// </summary>
        public bool IsPointerOverGameObject() => pointerOverGameObject;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public GameObject pointerEnter;
        public GameObject pointerClick;
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id)
                {
                    entry.callback.Invoke(eventData);
                }
            }
        }

        /// <summary>
        /// Only enter, exit and click run entries here; Unity's EventTrigger also runs PointerDown
        /// and PointerUp ones.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }
}

namespace UnityEngine.UIElements
{
    /// <summary>Only imported by the client scripts.</summary>
    public class VisualElement { }
}

namespace UnityEngine.Animations.Rigging
{
    /// <summary>Only imported by the client scripts.</summary>
    public class RigBuilder : MonoBehaviour { }
}

// Stand-in for the Unity engine: UnityEngine.EventSystems (event system, pointer data, event triggers; only the members DrainPlan calls).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        // Enabled and on an active object (Unity's IsActive()).
        internal bool IsActiveUI()
        {
            return this != null && enabled && gameObject != null && gameObject.activeInHierarchy;
        }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public class BaseEventData
    {
        internal BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        internal EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public Camera pressEventCamera { get; internal set; }

        // 0 left, 1 right, 2 middle.
        internal int button { get; set; }

        internal Vector2 delta { get; set; }

        internal Vector2 pressPosition { get; set; }

        internal int clickCount { get; set; }

        internal RaycastResult pointerCurrentRaycast { get; set; }

        internal GameObject pointerEnter { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        internal int index { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        // Set by the player: fills the UI objects under the pointer, topmost first.
        internal static Action<PointerEventData, List<RaycastResult>> Raycaster;

        private GameObject selected;

        /// <summary>
        /// When no system is registered, this stub falls back to the first EventSystem it can find,
        /// if that one is active. Unity's getter just returns null in that case. Setting a system
        /// that is not registered does nothing here, where Unity logs an error.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                if (systems.Count > 0)
                    return systems[0];
                EventSystem found = FindFirstObjectByType<EventSystem>();
                return found != null && found.IsActiveUI() ? found : null;
            }
            set
            {
                if (value == null || !systems.Remove(value))
                    return;
                systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => selected != null ? selected : null;

        /// <summary>
        /// Unity sends the deselect and select events to every handler on the two objects; in this
        /// stub only event triggers and input fields react.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            GameObject old = currentSelectedGameObject;
            if (old == selected)
                return;
            this.selected = selected;

            // Deselecting an input field ends its editing if focused and raises its onDeselect, focused or not; selecting
            // one focuses it. Event triggers on the two objects get their Deselect and Select entries.
            if (old != null)
            {
                EventTrigger.FireOn(old, EventTriggerType.Deselect, new BaseEventData(this));
                TMP_InputField oldField = old.GetComponent<TMP_InputField>();
                if (oldField != null)
                {
                    bool wasFocused = oldField.isFocused;
                    oldField.DeactivateInputField();
                    if (!wasFocused)
                        oldField.onDeselect?.Invoke(oldField.text);
                }
            }
            if (selected != null)
            {
                EventTrigger.FireOn(selected, EventTriggerType.Select, new BaseEventData(this));
                TMP_InputField newField = selected.GetComponent<TMP_InputField>();
                if (newField != null && !newField.isFocused)
                    newField.ActivateInputField();
            }
        }

        /// <summary>
        /// Unity fills the list from every active raycaster and sorts it; here it holds only what
        /// Raycaster adds, and stays empty when Raycaster is unset.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Raycaster?.Invoke(eventData, raycastResults);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this))
                systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }
    }

    /// <summary>
    /// Unity's other members, such as Drop, Scroll, Submit and Cancel, are left out of this stub.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Select = 9,
        Deselect = 10,
        BeginDrag = 13,
        EndDrag = 14,
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
            public TriggerEvent()
            {
            }
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;

            public TriggerEvent callback = new TriggerEvent();

            public Entry()
            {
            }
        }

        private List<Entry> entries;

        public List<Entry> triggers
        {
            get
            {
                if (entries == null)
                    entries = new List<Entry>();
                return entries;
            }
            set
            {
                entries = value;
            }
        }

        // Runs the event type's entries of each enabled trigger on an active object.
        internal static void FireOn(GameObject go, EventTriggerType type, BaseEventData data)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is EventTrigger trigger && trigger.enabled && go.activeInHierarchy)
                    trigger.Fire(type, data);
            }
        }

        // Runs the callbacks of every entry registered for the event type.
        internal void Fire(EventTriggerType type, BaseEventData data)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry != null && entry.eventID == type && entry.callback != null)
                    entry.callback.Invoke(data);
            }
        }
    }
}

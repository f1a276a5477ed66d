// Stand-in for the engine's UI and event system (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems): plain state, nothing drawn. The host calls the pointer handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        /// <summary>
        /// Only listeners added through AddListener run here; Unity's UnityEvent also runs the
        /// persistent listeners set up in the Inspector.
        /// </summary>
        public void Invoke() { foreach (UnityAction l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 delta;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag }

    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IDragHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry e in triggers.ToArray())
                if (e.eventID == id) e.callback.Invoke(data);
        }

        public void OnPointerDown(PointerEventData d) { Execute(EventTriggerType.PointerDown, d); }
        public void OnPointerUp(PointerEventData d) { Execute(EventTriggerType.PointerUp, d); }
        public void OnPointerEnter(PointerEventData d) { Execute(EventTriggerType.PointerEnter, d); }
        public void OnPointerExit(PointerEventData d) { Execute(EventTriggerType.PointerExit, d); }
        public void OnPointerClick(PointerEventData d) { Execute(EventTriggerType.PointerClick, d); }
        public void OnDrag(PointerEventData d) { Execute(EventTriggerType.Drag, d); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Any click counts here because eventData is ignored; Unity's Button reacts only to
            // the left mouse button.
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        ToggleGroup toggleGroup;

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                if (toggleGroup != null) toggleGroup.toggles.Remove(this);
                toggleGroup = value;
                if (value != null) value.toggles.Add(this);
            }
        }

        /// <summary>Raises onValueChanged when it changes; one toggle on in a group turns the others off.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                // Setting false always turns the toggle off here, even when it is the only one on
                // in a group that disallows none; Unity keeps it on in that case.
                if (on == value) return;
                on = value;
                if (value && toggleGroup != null)
                    foreach (Toggle t in toggleGroup.toggles.ToArray())
                        if (t != this) t.isOn = false;
                onValueChanged.Invoke(value);
            }
        }

        // A tap flips it, except that the on toggle of a group stays on unless the group allows none.
        public void OnPointerClick(PointerEventData eventData)
        {
            // The pointer button is not checked here, unlike Unity, which flips a toggle only on a
            // left click.
            if (!interactable || !isActiveAndEnabled) return;
            if (on && toggleGroup != null && !toggleGroup.allowSwitchOff) return;
            isOn = !on;
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public void SetAllTogglesOff()
        {
            foreach (Toggle t in toggles.ToArray()) t.isOn = false;
        }

        public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn); }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }
}

// Stand-in for Unity's UI, event system, UnityEvents and TextMesh Pro: the components the scripts use.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in _calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        internal GameObject _selected;
        /// <summary>
        /// Made on first request here, while in Unity current is null when the scene has no event
        /// system.
        /// </summary>
        public static EventSystem current => Runtime.SceneObject<EventSystem>("EventSystem");
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => _selected = selected;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1, 1, 1, 1);
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Text : Graphic
    {
        public string text = "";
        // No fonts here: a fixed width per character.
        public float preferredWidth => (text?.Length ?? 0) * 10f;
    }

    public class Selectable : Behaviour { }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
        /// <summary>
        /// Only active and enabled are checked here, while Unity's Button also ignores clicks when
        /// it is not interactable.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled) onClick.Invoke(); }
        internal bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class Toggle : Selectable
    {
        bool _isOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool isOn { get => _isOn; set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
    }

    public class Slider : Selectable
    {
        float _value;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float value { get => _value; set { if (_value == value) return; _value = value; onValueChanged.Invoke(value); } }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    public class Dropdown : Selectable
    {
        int _value;
        internal List<string> _options = new List<string>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        public void ClearOptions() { _options.Clear(); _value = 0; }
        public void AddOptions(List<string> options) => _options.AddRange(options);
        public int value
        {
            get => _value;
            set { value = _options.Count == 0 ? 0 : Math.Clamp(value, 0, _options.Count - 1); if (_value == value) return; _value = value; onValueChanged.Invoke(value); }
        }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : Selectable
    {
        string _text = "";
        Graphic _placeholder;
        TMP_Text _textComponent;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public string text { get => _text; set { value ??= ""; if (_text == value) return; _text = value; onValueChanged.Invoke(value); } }
        // The prefab's child objects, made when first asked for.
        public Graphic placeholder => _placeholder ? _placeholder : _placeholder = transform.Find("Placeholder").GetComponent<TMP_Text>();
        public TMP_Text textComponent => _textComponent ? _textComponent : _textComponent = transform.Find("Text").GetComponent<TMP_Text>();
        /// <summary>
        /// Does nothing here, whereas TMP's input field selects itself and starts editing on a
        /// click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { }
    }
}

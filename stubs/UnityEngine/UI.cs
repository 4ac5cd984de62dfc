// Unity UI, TextMeshPro, UnityEvent, EventSystems 의 대역(stand-in): 값만 가지며 아무것도 그리지 않는다.
// `screen` 명령은 켜진 텍스트 컴포넌트의 글을 적는다.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public bool maskable { get; set; } = true;
    }

    public class Image : Graphic
    {
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
        public Type type { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public abstract class Selectable : Behaviour, IPointerDownHandler
    {
        public bool interactable { get; set; } = true;

        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);

        /// <summary>누름은 여기서 받는다(부모에게 가지 않는다): 왼쪽 단추면 이것을 고른다.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (interactable && eventData.button == PointerEventData.InputButton.Left) Select();
        }

        public Selectable FindSelectableOnUp() => FindSelectable(1);

        public Selectable FindSelectableOnDown() => FindSelectable(-1);

        /// <summary>자동 내비게이션: 그 방향(위 1, 아래 -1)에서 가장 가까운 켜진 Selectable.</summary>
        private Selectable FindSelectable(int direction)
        {
            Vector3 p = transform.position;
            return Object.FindObjectsOfType<Selectable>()
                .Where(s => s != this && s.interactable && (s.transform.position.y - p.y) * direction > 0)
                .OrderBy(s => Vector3.Distance(s.transform.position, p))
                .FirstOrDefault();
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && eventData.button == PointerEventData.InputButton.Left) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool isOn_;
        private Graphic graphic_;
        private ToggleGroup group_;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>켜졌을 때만 보이는 그래픽(체크 표시).</summary>
        public Graphic graphic
        {
            get => graphic_;
            set
            {
                graphic_ = value;
                PlayEffect();
            }
        }

        /// <summary>같은 그룹에서는 하나만 켜진다.</summary>
        public ToggleGroup group
        {
            get => group_;
            set
            {
                group_?.toggles.Remove(this);
                group_ = value;
                group_?.toggles.Add(this);
            }
        }

        public bool isOn
        {
            get => isOn_;
            // A toggle in a group can still be switched off here, leaving none on, whereas Unity's
            // ToggleGroup with allowSwitchOff off keeps one toggle on.
            set
            {
                if (isOn_ == value) return;
                isOn_ = value;
                PlayEffect();
                if (value && group_ != null)
                    foreach (var other in group_.toggles.ToArray())
                        if (other != this) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }

        private void PlayEffect()
        {
            if (graphic_ != null) graphic_.enabled = isOn_;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && eventData.button == PointerEventData.InputButton.Left) isOn = !isOn;
        }
    }

    public class ToggleGroup : Behaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float value_;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get => value_;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == value_) return;
                value_ = v;
                onValueChanged.Invoke(v);
            }
        }

    }

    /// <summary>드롭다운(UI 와 TextMeshPro)의 같은 몫: 항목 글의 목록과 고른 번호.</summary>
    public abstract class DropdownBase : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text) => this.text = text;
        }

        public class DropdownEvent : UnityEvent<int> { }

        private int value_;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => value_;
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (v == value_) return;
                value_ = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            value_ = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> texts)
        {
            options.AddRange(texts.Select(t => new OptionData(t)));
            RefreshShownValue();
        }

        public void RefreshShownValue() => ShowCaption(value_ < options.Count ? options[value_].text : string.Empty);

        /// <summary>고른 항목의 글을 보이는 글에 쓴다.</summary>
        protected abstract void ShowCaption(string text);
    }

    public class Dropdown : DropdownBase
    {
        public Text captionText { get; set; }

        protected override void ShowCaption(string text)
        {
            if (captionText != null) captionText.text = text;
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        public string text { get; set; } = string.Empty;
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public bool isFocused => EventSystem.current.currentSelectedGameObject == gameObject;
        public Color color { get; set; } = Color.white;
    }

    public abstract class LayoutGroup : Behaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public sealed class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public sealed class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// 켜진 자식(ignoreLayout 이 아닌)을 위에서 아래로 같은 높이로 나눠 놓는다: 자식의 높이를 정하고 늘리는 설정,
        /// Unity 처럼 프레임마다 다시 놓는다.
        /// </summary>
        internal override void Tick(float deltaTime)
        {
            var rect = (RectTransform)transform;
            var children = transform.children.Where(c => c.gameObject.activeSelf && !(c.GetComponent<LayoutElement>()?.ignoreLayout ?? false)).Cast<RectTransform>().ToArray();
            if (children.Length == 0) return;
            float height = (rect.sizeDelta.y - spacing * (children.Length - 1)) / children.Length;
            float top = (1 - rect.pivot.y) * rect.sizeDelta.y;
            for (int i = 0; i < children.Length; i++)
            {
                children[i].sizeDelta = new Vector2(children[i].sizeDelta.x, height);
                children[i].localPosition = new Vector3(children[i].localPosition.x, top - i * (height + spacing) - (1 - children[i].pivot.y) * height, 0);
            }
        }
    }

    public sealed class LayoutElement : Behaviour
    {
        public bool ignoreLayout { get; set; }
    }

    /// <summary>포인터 위치 아래의 켜진 그래픽을 찾는다.</summary>
    public sealed class GraphicRaycaster : Behaviour
    {
        /// <summary>
        /// Hits are found by rectangle test alone and then reversed in hierarchy order, ignoring
        /// CanvasGroup.blocksRaycasts and the canvas sort depth that Unity's raycaster takes into
        /// account.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            foreach (var g in transform.GetComponentsInChildren<Graphic>())
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled) continue;
                if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform)g.transform, eventData.position))
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
            resultAppendList.Reverse();
        }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public abstract class TMP_Text : Graphic
    {
        public virtual string text { get; set; } = string.Empty;
        public float fontSize { get; set; } = 36f;

        public float alpha
        {
            get => color.a;
            set => color = new Color(color.r, color.g, color.b, value);
        }

        public VertexGradient colorGradient { get; set; }

        /// <summary>글자 수와 글자 크기로 어림한 너비.</summary>
        public float preferredWidth => string.IsNullOrEmpty(text) ? 0 : text.Length * fontSize * 0.6f;

    }

    public class TextMeshProUGUI : TMP_Text { }

    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
        {
            this.topLeft = topLeft;
            this.topRight = topRight;
            this.bottomLeft = bottomLeft;
            this.bottomRight = bottomRight;
        }
    }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        public string text { get; set; } = string.Empty;
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public bool isFocused => EventSystem.current.currentSelectedGameObject == gameObject;

    }

    public class TMP_Dropdown : DropdownBase
    {
        public TMP_Text captionText { get; set; }

        protected override void ShowCaption(string text)
        {
            if (captionText != null) captionText.text = text;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>씬이 묶던 처리기 목록: 시작부가 AddListener 로 묶는다.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();

        protected void InvokeAll(params object[] args)
        {
            foreach (var l in listeners.ToArray())
            {
                try
                {
                    l.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);

        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(arg0, arg1);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => listeners.Add(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(arg0, arg1, arg2);
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public GameObject pointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    /// <summary>선택된 오브젝트를 기억하는 대역 이벤트 시스템.</summary>
    public sealed class EventSystem : Behaviour
    {
        private static EventSystem current_;

        /// <summary>
        /// If there is none, this getter creates an EventSystem kept across scene loads, whereas
        /// Unity's EventSystem.current is null until one exists in the scene.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                if (current_ == null)
                {
                    var go = new GameObject("EventSystem");
                    Object.DontDestroyOnLoad(go);
                    current_ = go.AddComponent<EventSystem>();
                }
                return current_;
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

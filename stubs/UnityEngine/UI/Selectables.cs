// Stand-in of Unity's uGUI controls (UnityEngine.UI): Selectable, Navigation, Button, Toggle, ToggleGroup,
// Slider, Scrollbar, ScrollRect, InputField, Dropdown. They hold their state and raise their events as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        /// <summary>
        /// The transition is only stored: no colour tint, sprite swap or animation is ever applied
        /// to targetGraphic, whereas Unity changes it on each state change.
        /// </summary>
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;
        [NonSerialized] private bool m_PointerDown, m_PointerInside, m_HasSelection;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        protected bool isPointerDown => m_PointerDown;
        protected bool isPointerInside => m_PointerInside;
        protected bool hasSelection => m_HasSelection;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                m_Interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        /// <summary>Interactable and no parent CanvasGroup forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Walks to the root and counts every CanvasGroup, whereas Unity skips disabled groups
            // and stops climbing at a group with ignoreParentGroups set.
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable) return false;
            }
            return true;
        }

        protected override void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            var es = EventSystem.current;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && es != null) es.SetSelectedGameObject(gameObject, eventData);
            m_PointerDown = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_PointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) => m_PointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => m_PointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => m_HasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => m_HasSelection = false;
        protected override void OnDisable() { m_PointerDown = m_PointerInside = m_HasSelection = false; }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group { get => m_Group; set => SetToggleGroup(value, true); }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            // The graphic field is never faded in this stub, whereas Unity fades its alpha to
            // match isOn.
            m_IsOn = value;
            // In a group that may not be all off, the last toggle stays on; turning one on turns the others off.
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.RegisterToggle(this);
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        [NonSerialized] private List<Toggle> m_Toggles;
        private List<Toggle> Toggles => m_Toggles ??= new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        protected override void Start() => EnsureValidState();
        protected override void OnEnable() => EnsureValidState();

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (toggle == null || !Toggles.Contains(toggle))
                throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
            foreach (var t in Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }

        public void UnregisterToggle(Toggle toggle) => Toggles.Remove(toggle);
        public void RegisterToggle(Toggle toggle) { if (!Toggles.Contains(toggle)) Toggles.Add(toggle); }

        public void EnsureValidState()
        {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && Toggles.Count != 0)
            {
                Toggles[0].isOn = true;
                NotifyToggleOn(Toggles[0]);
            }
            var active = ActiveToggles().ToList();
            for (int i = 1; i < active.Count; i++) active[i].isOn = false;
        }

        public bool AnyTogglesOn() => Toggles.Exists(t => t != null && t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => Toggles.Where(t => t != null && t.isOn);
        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var t in Toggles.ToArray())
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            m_AllowSwitchOff = old;
        }
    }

    /// <summary>
    /// No pointer or drag handler changes the value here, and fillRect and handleRect are never
    /// moved, whereas Unity's slider sets its value from pointer down and drags and moves the fill
    /// and handle to match.
    /// </summary>
    public class Slider : Selectable, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get => m_FillRect; set => m_FillRect = value; }
        public RectTransform handleRect { get => m_HandleRect; set => m_HandleRect = value; }
        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        /// <summary>
        /// Only stores the direction and ignores includeRectLayouts, whereas Unity flips the child
        /// rect layouts when it is true and the axis or reversal changes.
        /// </summary>
        public void SetDirection(Direction direction, bool includeRectLayouts) => m_Direction = direction;

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
    }

    /// <summary>
    /// Has only Selectable's pointer handlers, so clicks and drags never change value and the
    /// handle is never moved; Unity's scrollbar handles both.
    /// </summary>
    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private int m_NumberOfSteps;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public RectTransform handleRect { get => m_HandleRect; set => m_HandleRect = value; }
        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public int numberOfSteps { get => m_NumberOfSteps; set { m_NumberOfSteps = value; Set(m_Value); } }
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float value
        {
            get => m_NumberOfSteps > 1 ? Mathf.Round(m_Value * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1) : m_Value;
            set => Set(value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        /// <summary>
        /// includeRectLayouts is ignored here, as on Slider, whereas Unity flips the layouts when
        /// it is true.
        /// </summary>
        public void SetDirection(Direction direction, bool includeRectLayouts) => m_Direction = direction;

        private void Set(float input, bool sendCallback = true)
        {
            float old = value;
            m_Value = Mathf.Clamp01(input);
            if (old == value) return;
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }
    }

    /// <summary>
    /// Scroll view. Its content hangs from the viewport's top-left corner: content.anchoredPosition.y grows as the
    /// list scrolls down (0 = top) and x falls as it scrolls right. Drags move the content; LateUpdate runs inertia,
    /// puts elastic content back in bounds at once and raises onValueChanged when the position or size changed.
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] private Vector2 m_Velocity, m_PointerStart, m_ContentStart, m_PrevPosition, m_PrevSize;
        [NonSerialized] private bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        /// <summary>
        /// Stored but never acted on: scrollbars are not hidden and the viewport is not expanded,
        /// unlike in Unity.
        /// </summary>
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public Scrollbar horizontalScrollbar
        {
            get => m_HorizontalScrollbar;
            set { Link(m_HorizontalScrollbar, SetHorizontalNormalizedPosition, false); m_HorizontalScrollbar = value; if (IsActive()) Link(value, SetHorizontalNormalizedPosition, true); }
        }
        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set { Link(m_VerticalScrollbar, SetVerticalNormalizedPosition, false); m_VerticalScrollbar = value; if (IsActive()) Link(value, SetVerticalNormalizedPosition, true); }
        }
        private static void Link(Scrollbar bar, UnityAction<float> call, bool on)
        {
            if (bar == null) return;
            bar.onValueChanged.RemoveListener(call);
            if (on) bar.onValueChanged.AddListener(call);
        }
        private void SetHorizontalNormalizedPosition(float value) => SetNormalizedPosition(value, 0);
        private void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

        private Vector2 ContentSize => m_Content == null ? Vector2.zero : new Vector2(m_Content.rect.width, m_Content.rect.height);
        private Vector2 ViewSize { get { var v = viewRect; return v == null ? Vector2.zero : new Vector2(v.rect.width, v.rect.height); } }
        /// <summary>
        /// Bounds come from sizes alone, which fits only content hung from the viewport's top-left
        /// corner; Unity derives them from the content's actual corners in viewport space, so any
        /// pivot or anchor works there.
        /// </summary>
        private Vector2 Range => new Vector2(Mathf.Max(0, ContentSize.x - ViewSize.x), Mathf.Max(0, ContentSize.y - ViewSize.y));

        public float horizontalNormalizedPosition
        {
            get => m_Content == null || Range.x <= 0 ? 0 : -m_Content.anchoredPosition.x / Range.x;
            set => SetNormalizedPosition(value, 0);
        }
        public float verticalNormalizedPosition
        {
            get => m_Content == null || Range.y <= 0 ? 1 : 1 - m_Content.anchoredPosition.y / Range.y;
            set => SetNormalizedPosition(value, 1);
        }
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            var p = m_Content.anchoredPosition;
            float target = axis == 0 ? -value * Range.x : (1 - value) * Range.y;
            if (Mathf.Abs((axis == 0 ? p.x : p.y) - target) <= 0.01f) return;
            if (axis == 0) p.x = target; else p.y = target;
            m_Content.anchoredPosition = p;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            var old = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = old.x;
            if (!m_Vertical) position.y = old.y;
            if (position.x != old.x || position.y != old.y) m_Content.anchoredPosition = position;
        }

        /// <summary>How far the content, moved by delta, must go back to lie within its bounds (none if unrestricted).</summary>
        private Vector2 CalculateOffset(Vector2 delta)
        {
            if (m_MovementType == MovementType.Unrestricted || m_Content == null) return Vector2.zero;
            var p = m_Content.anchoredPosition + delta;
            var r = Range;
            var o = Vector2.zero;
            if (m_Horizontal) o.x = Mathf.Clamp(p.x, -r.x, 0) - p.x;
            if (m_Vertical) o.y = Mathf.Clamp(p.y, 0, r.y) - p.y;
            return o;
        }

        private static float RubberDelta(float overStretching, float viewSize) =>
            viewSize <= 0 ? 0 : (1 - 1 / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1)) * viewSize * Mathf.Sign(overStretching);

        public virtual void StopMovement() => m_Velocity = Vector2.zero;

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            m_PointerStart = eventData.position;
            m_ContentStart = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            var old = m_Content.anchoredPosition;
            // Uses the raw screen-pixel delta, whereas Unity first converts the pointer into the
            // viewport's local space, so canvas scaling changes how far content moves in Unity but
            // not here.
            var pos = m_ContentStart + (eventData.position - m_PointerStart);
            var offset = CalculateOffset(pos - old);
            pos += offset;
            if (m_MovementType == MovementType.Elastic)
            {
                if (offset.x != 0) pos.x -= RubberDelta(offset.x, ViewSize.x);
                if (offset.y != 0) pos.y -= RubberDelta(offset.y, ViewSize.y);
            }
            SetContentAnchoredPosition(pos);
            float dt = Time.deltaTime > 0 ? Time.deltaTime : 1f / 60f;
            // Velocity is the last drag step spread over one frame, whereas Unity blends each
            // frame's change into velocity in LateUpdate while dragging.
            m_Velocity = (m_Content.anchoredPosition - old) / dt;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            var delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            var pos = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) pos += CalculateOffset(pos - m_Content.anchoredPosition);
            SetContentAnchoredPosition(pos);
        }

        protected override void OnEnable()
        {
            Link(m_HorizontalScrollbar, SetHorizontalNormalizedPosition, true);
            Link(m_VerticalScrollbar, SetVerticalNormalizedPosition, true);
            UpdatePrevData();
        }

        protected override void OnDisable()
        {
            Link(m_HorizontalScrollbar, SetHorizontalNormalizedPosition, false);
            Link(m_VerticalScrollbar, SetVerticalNormalizedPosition, false);
            m_Dragging = false;
            m_Velocity = Vector2.zero;
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.deltaTime;
            var offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && dt > 0 && (offset != Vector2.zero || m_Velocity != Vector2.zero))
            {
                var pos = m_Content.anchoredPosition;
                if (m_MovementType == MovementType.Elastic && offset != Vector2.zero)
                {
                    pos += offset;
                    if (offset.x != 0) m_Velocity.x = 0;
                    if (offset.y != 0) m_Velocity.y = 0;
                }
                else if (m_Inertia)
                {
                    m_Velocity *= Mathf.Pow(m_DecelerationRate, dt);
                    if (Mathf.Abs(m_Velocity.x) < 1) m_Velocity.x = 0;
                    if (Mathf.Abs(m_Velocity.y) < 1) m_Velocity.y = 0;
                    pos += m_Velocity * dt;
                }
                else m_Velocity = Vector2.zero;
                if (m_MovementType == MovementType.Clamped) pos += CalculateOffset(pos - m_Content.anchoredPosition);
                SetContentAnchoredPosition(pos);
            }
            if (m_Content.anchoredPosition != m_PrevPosition || ContentSize != m_PrevSize)
            {
                UpdateScrollbars();
                UpdatePrevData();
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        private void UpdatePrevData()
        {
            if (m_Content == null) return;
            m_PrevPosition = m_Content.anchoredPosition;
            m_PrevSize = ContentSize;
        }

        private void UpdateScrollbars()
        {
            var c = ContentSize;
            var v = ViewSize;
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.size = c.x > 0 ? Mathf.Clamp01(v.x / c.x) : 1;
                m_HorizontalScrollbar.value = horizontalNormalizedPosition;
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.size = c.y > 0 ? Mathf.Clamp01(v.y / c.y) : 1;
                m_VerticalScrollbar.value = verticalNormalizedPosition;
            }
        }
    }

    /// <summary>Legacy input field: holds its text and raises onValueChanged when it changes.</summary>
    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public string text
        {
            get => m_Text;
            set
            {
                // No character limit or content-type validation is applied, and keyboard input is
                // never read; Unity's InputField does both.
                value ??= string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }

    /// <summary>Legacy dropdown: options, value and caption; the list itself is not shown.</summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get => m_Text; set => m_Text = value; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] private Text m_CaptionText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null) m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : string.Empty;
        }

        public void AddOptions(List<string> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
    }
}

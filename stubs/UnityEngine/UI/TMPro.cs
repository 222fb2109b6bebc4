// Stand-in of TextMeshPro (TMPro): TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown and their enums.
// Text is held, not drawn; preferred sizes are estimated from its length. The dropdown builds its list of items
// from its template as TextMeshPro does, so subclasses that override CreateItem/DestroyBlocker work.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Imitates the TextMeshPro text, input field and dropdown types. Text is stored but never
    /// drawn, and sizes are estimated rather than measured. The input field keeps its text, caret
    /// and focus flag, and mirrors that text into its text component. The dropdown builds and tears
    /// down its item list from a template, calling its virtual create and destroy hooks.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;

        public virtual string text
        {
            get => m_text;
            set { var v = value ?? string.Empty; if (m_text == v) return; m_text = v; havePropertiesChanged = true; SetVerticesDirty(); }
        }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        /// <summary>
        /// In this stub, setting fontSize only stores the value. TextMeshPro marks the text as
        /// changed and dirties vertices and layout, so havePropertiesChanged stays false here after
        /// a size change.
        /// </summary>
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18;
        public float fontSizeMax { get; set; } = 72;
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public bool havePropertiesChanged { get; set; }

        private float WrapWidth => enableWordWrapping && rectTransform != null ? rectTransform.rect.width : 0f;
        /// <summary>
        /// Both preferred sizes come from TextMetrics working on the string and font size alone,
        /// not from glyph metrics of a font asset as in TextMeshPro.
        /// </summary>
        public float preferredWidth => TextMetrics.Width(m_text, m_fontSize);
        public float preferredHeight => TextMetrics.Height(m_text, m_fontSize, WrapWidth);
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string text) => new Vector2(TextMetrics.Width(text, m_fontSize), TextMetrics.Height(text, m_fontSize, WrapWidth));
        /// <summary>
        /// The width argument only drives the wrapped height, and the height argument is ignored.
        /// TextMeshPro passes both as the margin for its width and height calculations.
        /// </summary>
        public Vector2 GetPreferredValues(float width, float height) => new Vector2(preferredWidth, TextMetrics.Height(m_text, m_fontSize, width));
        /// <summary>
        /// This only clears havePropertiesChanged. Unlike TextMeshPro, it builds no mesh and fills
        /// no text info, and both arguments are ignored.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => havePropertiesChanged = false;
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>
    /// Holds its text and raises onValueChanged when it changes; selecting focuses it (onSelect), deselecting
    /// or submitting ends the edit (onEndEdit, onSubmit, onDeselect). Its text component shows the (masked) text.
    /// </summary>
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [NonSerialized] private bool m_Focused;
        [NonSerialized] private int m_Caret;

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; UpdateLabel(); } }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool richText { get; set; } = true;
        public bool isFocused => m_Focused;
        public int caretPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }
        public int stringPosition { get => m_Caret; set => caretPosition = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        protected virtual void SetText(string value, bool sendCallback = true)
        {
            value = (value ?? string.Empty).Replace("\0", string.Empty);
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            m_Caret = Math.Min(m_Caret, value.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        public void ForceLabelUpdate() => UpdateLabel();

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType is ContentType.Password or ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        protected override void Start() { base.Start(); UpdateLabel(); }

        /// <summary>
        /// shift is ignored, so no selection is extended. In TextMeshPro, passing true selects the
        /// text between the old caret and the end, or the start for MoveTextStart.
        /// </summary>
        public void MoveTextEnd(bool shift) => m_Caret = m_Text.Length;
        public void MoveTextStart(bool shift) => m_Caret = 0;

        /// <summary>Focuses the field; through the EventSystem when there is one, which sends OnSelect.</summary>
        public void ActivateInputField()
        {
            if (m_Focused || !IsActive() || !IsInteractable()) return;
            m_Focused = true;
            m_Caret = m_Text.Length;
            var es = EventSystem.current;
            if (es == null) m_OnSelect.Invoke(m_Text);
            else if (es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
    }

    /// <summary>
    /// Dropdown: options, value (clamped, raises onValueChanged) and caption. Show builds "Dropdown List" from the
    /// template with one toggle item per option ("Item i: text") and a "Blocker" button that hides it; choosing an
    /// item's toggle sets the value and hides the list. A template without an item toggle gets a plain one.
    /// </summary>
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        public class DropdownItem : MonoBehaviour, IPointerEnterHandler, ICancelHandler
        {
            [SerializeField] private TMP_Text m_Text;
            [SerializeField] private Image m_Image;
            [SerializeField] private RectTransform m_RectTransform;
            [SerializeField] private Toggle m_Toggle;
            public TMP_Text text { get => m_Text; set => m_Text = value; }
            public Image image { get => m_Image; set => m_Image = value; }
            public RectTransform rectTransform { get => m_RectTransform; set => m_RectTransform = value; }
            public Toggle toggle { get => m_Toggle; set => m_Toggle = value; }
            public virtual void OnPointerEnter(PointerEventData eventData) { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
            public virtual void OnCancel(BaseEventData eventData) { var d = GetComponentInParent<TMP_Dropdown>(); if (d != null) d.Hide(); }
        }

        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private TMP_Text m_ItemText;
        [SerializeField] private Image m_ItemImage;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        /// <summary>
        /// Stored only. Show and Hide never fade, so the list appears and disappears at once,
        /// whereas TextMeshPro fades it in and out at this speed.
        /// </summary>
        [SerializeField] private float m_AlphaFadeSpeed = 0.15f;
        [NonSerialized] private GameObject m_Dropdown;
        [NonSerialized] private GameObject m_Blocker;
        [NonSerialized] private List<DropdownItem> m_Items;
        [NonSerialized] private bool validTemplate;
        private List<DropdownItem> Items => m_Items ??= new List<DropdownItem>();

        public RectTransform template { get => m_Template; set { m_Template = value; validTemplate = false; } }
        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; RefreshShownValue(); } }
        public TMP_Text itemText { get => m_ItemText; set { m_ItemText = value; validTemplate = false; } }
        public Image itemImage { get => m_ItemImage; set { m_ItemImage = value; validTemplate = false; } }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float alphaFadeSpeed { get => m_AlphaFadeSpeed; set => m_AlphaFadeSpeed = value; }
        public int value { get => m_Value; set => SetValue(value, true); }
        public bool IsExpanded => m_Dropdown != null;

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        private void SetValue(int value, bool sendCallback)
        {
            if (value == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(value, m_Placeholder != null ? -1 : 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            var data = m_Options.Count > 0 && m_Value >= 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (m_CaptionText != null) m_CaptionText.text = data?.text ?? string.Empty;
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data?.image; m_CaptionImage.enabled = m_CaptionImage.sprite != null; }
            if (m_Placeholder != null) m_Placeholder.enabled = m_Options.Count == 0 || m_Value == -1;
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = m_Placeholder != null ? -1 : 0; RefreshShownValue(); }

        protected override void Start() { base.Start(); RefreshShownValue(); }

        protected override void OnDisable()
        {
            ImmediateDestroyDropdownList();
            if (m_Blocker != null) DestroyBlocker(m_Blocker);
            m_Blocker = null;
            base.OnDisable();
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();

        private void SetupTemplate()
        {
            if (m_Template == null)
            {
                var go = new GameObject("Template", typeof(RectTransform));
                go.transform.SetParent(transform, false);
                m_Template = (RectTransform)go.transform;
            }
            var itemToggle = m_Template.GetComponentInChildren<Toggle>(true);
            // A template with no Toggle below it gets a generated Content/Item/Item Label
            // hierarchy here. TextMeshPro instead logs an error, marks the template invalid, and
            // refuses to show the list.
            if (itemToggle == null)
            {
                var content = new GameObject("Content", typeof(RectTransform));
                content.transform.SetParent(m_Template, false);
                var item = new GameObject("Item", typeof(RectTransform));
                item.transform.SetParent(content.transform, false);
                itemToggle = item.AddComponent<Toggle>();
                if (m_ItemText == null)
                {
                    var label = new GameObject("Item Label", typeof(RectTransform));
                    label.transform.SetParent(item.transform, false);
                    m_ItemText = label.AddComponent<TextMeshProUGUI>();
                }
            }
            var di = itemToggle.GetComponent<DropdownItem>();
            if (di == null) di = itemToggle.gameObject.AddComponent<DropdownItem>();
            di.text = m_ItemText;
            di.image = m_ItemImage;
            di.toggle = itemToggle;
            di.rectTransform = itemToggle.transform as RectTransform;
            m_Template.gameObject.SetActive(false);
            validTemplate = true;
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            Canvas rootCanvas = null;
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null) rootCanvas = c;
            }
            if (!validTemplate) SetupTemplate();

            m_Template.gameObject.SetActive(true);
            m_Dropdown = CreateDropdownList(m_Template.gameObject);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);
            m_Dropdown.transform.SetParent(m_Template.parent, false);
            var itemTemplate = m_Dropdown.GetComponentInChildren<DropdownItem>(true);
            Items.Clear();
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = AddItem(m_Options[i], itemTemplate);
                if (item == null || item.toggle == null) continue;
                var toggle = item.toggle;
                toggle.isOn = m_Value == i;
                toggle.onValueChanged.AddListener(_ => OnSelectItem(toggle));
            }
            m_Template.gameObject.SetActive(false);
            if (itemTemplate != null) itemTemplate.gameObject.SetActive(false);
            // The blocker made by the default CreateBlocker is only a transparent Image and a
            // Button under the root canvas. It gets no full-screen stretch and no Canvas with a
            // raised sorting order, unlike TextMeshPro, so it may not cover anything in this stub.
            m_Blocker = CreateBlocker(rootCanvas);
        }

        private DropdownItem AddItem(OptionData data, DropdownItem itemTemplate)
        {
            if (itemTemplate == null) return null;
            var item = CreateItem(itemTemplate);
            if (item == null) return null;
            item.transform.SetParent(itemTemplate.transform.parent, false);
            item.gameObject.SetActive(true);
            item.gameObject.name = "Item " + Items.Count + (data.text != null ? ": " + data.text : "");
            if (item.toggle != null) item.toggle.isOn = false;
            if (item.text != null) item.text.text = data.text;
            if (item.image != null) { item.image.sprite = data.image; item.image.enabled = data.image != null; }
            Items.Add(item);
            return item;
        }

        private void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn) toggle.SetIsOnWithoutNotify(true);
            int index = Items.FindIndex(it => it != null && it.toggle == toggle);
            if (index < 0) return;
            value = index;
            Hide();
        }

        public void Hide()
        {
            // The list, its items and the blocker are destroyed right away. TextMeshPro fades the
            // list out first and destroys it after that delay.
            ImmediateDestroyDropdownList();
            if (m_Blocker != null) DestroyBlocker(m_Blocker);
            m_Blocker = null;
            Select();
        }

        private void ImmediateDestroyDropdownList()
        {
            foreach (var item in Items) if (item != null) DestroyItem(item);
            Items.Clear();
            if (m_Dropdown != null) DestroyDropdownList(m_Dropdown);
            m_Dropdown = null;
        }

        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            var blocker = new GameObject("Blocker", typeof(RectTransform));
            blocker.transform.SetParent(rootCanvas != null ? rootCanvas.transform : transform.parent, false);
            blocker.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            blocker.AddComponent<Button>().onClick.AddListener(Hide);
            return blocker;
        }
        protected virtual void DestroyBlocker(GameObject blocker) => Destroy(blocker);
        protected virtual GameObject CreateDropdownList(GameObject template) => Instantiate(template);
        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);
        protected virtual DropdownItem CreateItem(DropdownItem itemTemplate) => Instantiate(itemTemplate);
        protected virtual void DestroyItem(DropdownItem item) { }
    }
}

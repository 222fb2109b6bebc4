// Stand-in of Advanced Input Field (namespace AdvancedInputFieldPlugin): the input component holds its text and
// raises OnValueChanged / OnEndEdit as the app subscribes; no native keyboard. NativeKeyboardManager,
// KeyboardScroller, SyncContentTransform, LiveProcessingFilter and the enums are plain state.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AdvancedInputFieldPlugin
{
    public enum EndEditReason { KEYBOARD_CANCEL, KEYBOARD_DONE, KEYBOARD_NEXT, USER_DESELECT, PROGRAMMATIC_DESELECT }
    public enum KeyboardType { DEFAULT, ASCII_CAPABLE, DECIMAL_PAD, URL, NUMBER_PAD, PHONE_PAD, EMAIL_ADDRESS, NUMBERS_AND_PUNCTUATION }
    public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, IPAddress, Sentence, Custom }
    public enum AutofillType { None, Username, Password, NewPassword, OneTimeCode, Name, GivenName, MiddleName, FamilyName, Location, PostalCode, EmailAddress, PhoneNumber }

    [Serializable] public class ValueChangedEvent : UnityEvent<string> { }
    [Serializable] public class EndEditEvent : UnityEvent<string, EndEditReason> { }

    /// <summary>Text, caret and selection of one edit step.</summary>
    public struct TextEditFrame
    {
        public string text;
        public int selectionStartPosition;
        public int selectionEndPosition;
        public TextEditFrame(string text, int selectionStartPosition, int selectionEndPosition)
        {
            this.text = text; this.selectionStartPosition = selectionStartPosition; this.selectionEndPosition = selectionEndPosition;
        }
    }

    /// <summary>Rewrites the text while the user types.</summary>
    public abstract class LiveProcessingFilter : ScriptableObject
    {
        public abstract TextEditFrame ProcessTextEditUpdate(TextEditFrame textEditFrame, TextEditFrame lastTextEditFrame);
    }

    /// <summary>The text renderer of the field (colour only).</summary>
    [Serializable]
    public class TextRenderer
    {
        public Color Color = Color.white;
    }

    public class AdvancedInputField : Selectable
    {
        [SerializeField] private string text = "";
        [SerializeField] private string placeholderText = "";
        [SerializeField] private ContentType contentType = ContentType.Standard;
        [SerializeField] private KeyboardType keyboardType = KeyboardType.DEFAULT;
        [SerializeField] private int characterLimit;
        [SerializeField] private bool visiblePassword;
        [SerializeField] private AdvancedInputField nextInputField;
        [SerializeField] private LiveProcessingFilter liveProcessingFilter;
        public AutofillType autofillType = AutofillType.None;

        public ValueChangedEvent OnValueChanged = new ValueChangedEvent();
        public EndEditEvent OnEndEdit = new EndEditEvent();

        private readonly TextRenderer textRenderer = new TextRenderer();
        private int caretPosition;

        public string Text { get => text; set => SetText(value, false); } // the app's callers set it without raising OnValueChanged
        public string PlaceHolderText { get => placeholderText; set => placeholderText = value ?? ""; }
        public ContentType ContentType { get => contentType; set => contentType = value; }
        public KeyboardType KeyboardType { get => keyboardType; set => keyboardType = value; }
        public bool VisiblePassword { get => visiblePassword; set => visiblePassword = value; }
        public bool IsPasswordField => contentType == ContentType.Password || contentType == ContentType.Pin;
        public AdvancedInputField NextInputField { get => nextInputField; set => nextInputField = value; }
        public LiveProcessingFilter LiveProcessingFilter { get => liveProcessingFilter; set => liveProcessingFilter = value; }
        public TextRenderer TextRenderer => textRenderer;
        public bool Selected { get; private set; }
        public int CaretPosition => caretPosition;

        public string GetText() => text;

        /// <summary>Sets the text (cut to CharacterLimit); raises OnValueChanged when it changed and invokeTextChangeEvent is set.</summary>
        public void SetText(string value, bool invokeTextChangeEvent = true)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (liveProcessingFilter != null && invokeTextChangeEvent)
            {
                var frame = liveProcessingFilter.ProcessTextEditUpdate(new TextEditFrame(value, value.Length, value.Length), new TextEditFrame(text, caretPosition, caretPosition));
                value = frame.text ?? "";
                caretPosition = frame.selectionEndPosition;
            }
            else caretPosition = value.Length;
            bool changed = value != text;
            text = value;
            if (changed && invokeTextChangeEvent) OnValueChanged?.Invoke(text);
        }

        public void Clear() => SetText("", true);

        /// <summary>
        /// The invokeTextSelectionChangeEvent argument is ignored, since this stub has no
        /// selection-change event; the only effect is clamping the caret, so 7 on a 5-character
        /// text gives 5 and -3 gives 0.
        /// </summary>
        public void SetTextCaretPosition(int position, bool invokeTextSelectionChangeEvent = false) => caretPosition = Math.Max(0, Math.Min(position, text.Length));

        /// <summary>Starts editing (what a tap on the field does).</summary>
        public void ManualSelect()
        {
            if (Selected || !interactable) return;
            if (NativeKeyboardManager.LastSelectedInputField != null && NativeKeyboardManager.LastSelectedInputField != this && NativeKeyboardManager.LastSelectedInputField.Selected)
                NativeKeyboardManager.LastSelectedInputField.ManualDeselect(EndEditReason.USER_DESELECT);
            Selected = true;
            NativeKeyboardManager.LastSelectedInputField = this;
            NativeKeyboardManager.ActiveInputFieldBeforePause = this;
        }

        /// <summary>Ends editing and raises OnEndEdit with the reason.</summary>
        public void ManualDeselect(EndEditReason reason = EndEditReason.PROGRAMMATIC_DESELECT)
        {
            if (!Selected) return;
            Selected = false;
            OnEndEdit?.Invoke(text, reason);
            if (reason == EndEditReason.KEYBOARD_NEXT && nextInputField != null && nextInputField.interactable)
                nextInputField.ManualSelect();
        }

        /// <summary>
        /// Because this hides Selectable.Select rather than overriding it, a call made through a
        /// Selectable reference still runs Unity's own Select and not ManualSelect.
        /// </summary>
        public new void Select() => ManualSelect();
    }

    public class NativeKeyboardManager : MonoBehaviour
    {
        public static NativeKeyboardManager Instance { get; private set; }
        public static AdvancedInputField ActiveInputFieldBeforePause { get; internal set; }
        public static AdvancedInputField LastSelectedInputField { get; internal set; }

        private void Awake() { if (Instance == null) Instance = this; }
        private void OnDestroy() { if (Instance == this) Instance = null; }
    }

    /// <summary>Scrolls content above the keyboard (nothing to do without a keyboard).</summary>
    public class KeyboardScroller : MonoBehaviour
    {
    }

    /// <summary>Keeps a content transform in step with a scroll view (sizes are plain values here).</summary>
    public class SyncContentTransform : MonoBehaviour
    {
        /// <summary>
        /// The body is empty in this stub, so calling it resizes nothing.
        /// </summary>
        public void UpdateContentSize() { }
    }
}

/*
 * Wraps an AdvancedInputField for search. It shows the reset button only while the text is
 * non-empty and forwards typing, finished typing and reset to serialized UnityEvents.
 */
using AdvancedInputFieldPlugin;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
	public class Searchbar : MonoBehaviour
	{
		[SerializeField]
		private AdvancedInputField inputField;

		[SerializeField]
		private GameObject resetButton;

		[SerializeField]
		private UnityEvent<string> OnTypingSearch;

		[SerializeField]
		private UnityEvent<string> OnTypeDone;

		[SerializeField]
		private UnityEvent OnResetSearch;

		public string GetText()
		{
			return inputField.Text;
		}

		public void OnTyping(string message)
		{
			if (message.Length > 0)
			{
				resetButton.SetActive(true);
			}
			else
			{
				resetButton.SetActive(false);
			}
			UnityEvent<string> onTypingSearch = OnTypingSearch;
			if (onTypingSearch != null)
			{
				onTypingSearch.Invoke(message);
			}
		}

		/// <summary>
		/// Passes KEYBOARD_CANCEL so the current text gets through the reason check below and
		/// raises OnTypeDone.
		/// </summary>
		public void OnTypingEnd()
		{
			OnTypingEnd(inputField.Text, EndEditReason.KEYBOARD_CANCEL);
		}

		public void OnTypingEnd(string message, EndEditReason reason)
		{
			// An edit that ends for any other reason leaves both the button and OnTypeDone
			// untouched.
			if (reason == EndEditReason.KEYBOARD_CANCEL || reason == EndEditReason.KEYBOARD_DONE)
			{
				if (message.Length > 0)
				{
					resetButton.SetActive(true);
				}
				else
				{
					resetButton.SetActive(false);
				}
				UnityEvent<string> onTypeDone = OnTypeDone;
				if (onTypeDone != null)
				{
					onTypeDone.Invoke(message);
				}
			}
		}

		public void ClearText()
		{
			inputField.Text = "";
			resetButton.SetActive(false);
		}

		/// <summary>
		/// Clears the text, raises the field's own OnEndEdit with an empty string and
		/// PROGRAMMATIC_DESELECT, then raises OnResetSearch.
		/// </summary>
		public void OnReset()
		{
			ClearText();
			inputField.OnEndEdit?.Invoke("", EndEditReason.PROGRAMMATIC_DESELECT);
			OnResetSearch?.Invoke();
		}

		/// <summary>
		/// Unlike typing, setting the text here raises no event.
		/// </summary>
		public void SetText(string text)
		{
			inputField.Text = text;
			if (text.Length > 0)
			{
				resetButton.SetActive(true);
			}
			else
			{
				resetButton.SetActive(false);
			}
		}
	}
}

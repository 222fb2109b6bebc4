/*
 * NoteRecord fills one row of a scrolling note list and handles editing and deleting that note.
 * NotesManager is reached through a static Instance: it opens the notes popup and relays note
 * added, updated and removed events through static events. A row's delete asks for confirmation,
 * then calls the notes API. On success it raises OnNoteRemoved through NotesManager, so
 * subscribers can drop the note.
 */
using System;
using System.Collections;
using API;
using TMPro;
using UI;
using UnityEngine;

namespace Sysalin.Notes
{
	public class NoteRecord : MonoBehaviour
	{
		[SerializeField]
		private TMP_Text _headingText;

		[SerializeField]
		private TMP_Text _descriptionText;

		[SerializeField]
		private TMP_Text _dateText;

		private SuperScrollView.LoopListView2 _loopListView2;

		private NoteData _data;

		private int _index;

		private bool _isDeleting;

		/// <summary>
		/// Shows one note of a list. The heading is the author's name when the user is known, else
		/// the raw user id; a note without a date shows no date.
		/// </summary>
		public void SetData(SuperScrollView.LoopListView2 listView, int index, NoteData data)
		{
			_loopListView2 = listView;
			_index = index;
			_data = data;
			_headingText.text = data.UserId != null && SysalinAPI.users.TryGetValue(data.UserId, out var user) ? user.label : data.UserId;
			_descriptionText.text = data.Body;
			_dateText.text = data.Date == DateTime.MinValue ? string.Empty : data.Date.ToString("MM/dd/yyyy hh:mm tt");
		}

		public void UpdateBodyText(string newText)
		{
			_descriptionText.text = newText;
			StartCoroutine(UpdateLayoutChange());
		}

		/// <summary>
		/// Waits until the end of the frame so the new text is laid out before the list view is
		/// told that the item at _index changed size.
		/// </summary>
		private IEnumerator UpdateLayoutChange()
		{
			yield return new WaitForEndOfFrame();
			_loopListView2.OnItemSizeChanged(_index);
		}

		public void EditNote()
		{
			NotesManager.Instance.EditNote(_data, "S");
		}

		public void DeleteNote()
		{
			// Once the user confirms, _isDeleting blocks further delete requests from this row.
			if (_isDeleting)
			{
				return;
			}
			Confirmation.Instance.CanConfirm("Do you want to delete note?", delegate
			{
				_isDeleting = true;
				StartCoroutine(DeleteNoteCoroutine());
			}, null);
		}

		private IEnumerator DeleteNoteCoroutine()
		{
			yield return SysalinNotesAPI.DeleteNote(_data.Uuid);
			// The API leaves its outcome in the static IsNoteDeleted. A success is broadcast as an
			// event, and this row does not remove itself.
			if (SysalinNotesAPI.IsNoteDeleted)
			{
				NotesManager.OnNoteDeletedEvent(_data.Uuid);
			}
			else
			{
				Notification.Instance.ShowError("Network error.");
			}
		}
	}
	public class NotesManager : MonoBehaviour
	{
		public static NotesManager Instance;

		public NotesPopup NotesPopup;

		public static event Action OnNoteAdded;

		public static event Action<string, string> OnNoteUpdated;

		public static event Action<string> OnNoteRemoved;

		/// <summary>
		/// Rows reach the manager through Instance, so a NotesManager must have run Awake before a
		/// row's EditNote is used.
		/// </summary>
		private void Awake()
		{
			Instance = this;
		}

		public void CreateNote(string parentUuid, string typeCode = "")
		{
			NotesPopup.Open(parentUuid, typeCode);
		}

		public void EditNote(string noteUuid, string description, string typeCode = "")
		{
			NotesPopup.Open(noteUuid, description, typeCode);
		}

		public void EditNote(NoteData data, string typeCode = "")
		{
			NotesPopup.Open(data, typeCode);
		}

		/// <summary>
		/// These static raisers let code with no manager reference notify every subscriber. With no
		/// subscribers they do nothing.
		/// </summary>
		public static void OnNoteAddedEvent()
		{
			NotesManager.OnNoteAdded?.Invoke();
		}

		public static void OnNoteUpdatedEvent(string uuid, string updatedText)
		{
			NotesManager.OnNoteUpdated?.Invoke(uuid, updatedText);
		}

		public static void OnNoteDeletedEvent(string uuid)
		{
			NotesManager.OnNoteRemoved?.Invoke(uuid);
		}
	}
}

/*
 * A modal editor for creating or editing a note, with @-mentions of users and teams. Each Open
 * overload sets the target uuid, type code and mode and clears the text and mention list; in edit
 * mode it also loads the body and rebuilds the mentions found in it. Typing @ at the end leads
 * TrackUserSelection to call ShowUserSelection, which prunes stale mentions and opens
 * UserMultiPicker, whose close event feeds Selected. Selected rewrites the text to add and remove
 * mention labels. Submit and update run coroutines that send only the mentions still present in
 * the text, then raise NotesManager events and close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInputFieldPlugin;
using API;
using Sysalin.UI.Animations;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Notes
{
    public class NotesPopup : MonoBehaviour
    {
        private NotePopupMode _mode;
        [SerializeField] private UIModalTweenerController _uIModalTweenerController;
        [SerializeField] private UserMultiPicker _userPicker;
        [SerializeField] private GameObject _loadingObject;
        [SerializeField, Space(10)] private ScrollRect _scrollRect;
        [SerializeField] private TMP_Text _headerText;
        [SerializeField] private GameObject _submitButton;
        [SerializeField] private GameObject _updateButton;
        [SerializeField] private AdvancedInputField _noteText;
        private bool isInit;
        private string _oldDescription;
        /// <summary>
        /// Parent uuid when creating a note, note uuid when editing one.
        /// </summary>
        private string _uuid;
        /// <summary>
        /// Last text seen by TrackUserSelection; a shorter new text means a deletion, which must
        /// not reopen the picker.
        /// </summary>
        private string _oldText;
        private string _typeCode;

        private void OnEnable()
        {
            _userPicker.OnSelectionClose += Selected;
        }

        private void OnDisable()
        {
            _userPicker.OnSelectionClose -= Selected;
        }

        private void ResetUI()
        {
            _scrollRect.verticalNormalizedPosition = 1;
            _oldText = "";
            _noteText.Text = "";
            // A fresh list on each open, so mentions never carry over between notes.
            userMentioned = new List<string>();
        }

        public void SetUI()
        {
            if (_mode == NotePopupMode.New)
            {
                SetUINewNoteMode();
                return;
            }

            SetUIUpdateMode();
        }

        private void SetUINewNoteMode()
        {
            _headerText.text = $"Create Note";
            _submitButton.SetActive(true);
            _updateButton.SetActive(false);
        }

        private void SetUIUpdateMode()
        {
            _headerText.text = $"Edit Note";
            _submitButton.SetActive(false);
            _updateButton.SetActive(true);
        }

        public void Open(string parentUuid, string typeCode = "")
        {
            _uuid = parentUuid;
            _typeCode = typeCode;
            _oldDescription = "";
            _mode = NotePopupMode.New;
            ResetUI();
            SetUI();
            _uIModalTweenerController.Open();
        }

        public void Open(string noteUuid, string description, string typeCode = "")
        {
            _uuid = noteUuid;
            _typeCode = typeCode;
            _oldDescription = description;
            _mode = NotePopupMode.Edit;
            ResetUI();
            SetUI();
            _noteText.Text = description;
            // Must run after the text is assigned, because it scans _noteText.Text rather than its
            // argument.
            PreprocessStringForMentions(description);
            _uIModalTweenerController.Open();
        }

        public void Open(NoteData data, string typeCode = "")
        {
            _uuid = data.Uuid;
            _typeCode = typeCode;
            _oldDescription = data.Body;
            _mode = NotePopupMode.Edit;
            ResetUI();
            SetUI();
            _noteText.Text = data.Body;
            PreprocessStringForMentions(data.Body);
            _uIModalTweenerController.Open();
        }

        private void PreprocessStringForMentions(string text)
        {
            _oldText = text;
            // Only users are scanned here, so a team mentioned in an existing note is not restored
            // to the mention list.
            foreach (var user in SysalinAPI.users.Values)
            {
                // This is a substring match, so a label that is a prefix of another, such as
                // "@Dev" inside "@Developers", also counts.
                if (_noteText.Text.Contains("@" + user.label.Trim(),
                        StringComparison
                            .OrdinalIgnoreCase))
                {
                    userMentioned.Add(user.uuid);
                }
            }
        }

        private bool TryGetSysalinItem(string itemId, out SysalinItem item)
        {
            // Users are looked up by key first; teams are searched only when no user has that id.
            if (SysalinAPI.users.TryGetValue(itemId, out var user))
            {
                item = user;
                return true;
            }

            var team = SysalinAPI.teams.FirstOrDefault(t => t.uuid == itemId);
            if (team != null)
            {
                item = team;
                return true;
            }

            item = null;
            return false;
        }

        private List<string> userMentioned = new List<string>();

        private void Selected(List<string> obj)
        {
            // Drops the last character, the @ that opened the picker, before labels are appended;
            // "Hi @" becomes "Hi ".
            var newText =
                $"{(_noteText.Text.Length > 0 ? _noteText.Text.Substring(0, _noteText.Text.Length - 1) : string.Empty)}";

            var oldUserMentioned = new List<string>();
            oldUserMentioned.AddRange(userMentioned);
            foreach (var userId in obj)
            {
                if (TryGetSysalinItem(userId, out var item))
                {
                    if (!userMentioned.Contains(userId))
                    {
                        // Each newly picked id appends its label followed by a space and is added
                        // to userMentioned; ids already mentioned are not added again.
                        newText += $"@{item.label.Trim()} ";
                        userMentioned.Add(userId);
                    }
                }
            }

            foreach (var userId in oldUserMentioned)
            {
                if (!obj.Contains(userId))
                {
                    if (TryGetSysalinItem(userId, out var item))
                    {
                        Debug.Log($"@{item.label.Trim()}");
                        // For an id deselected in the picker, every case-insensitive occurrence of
                        // its @label is removed from the text.
                        newText = newText.Replace($"@{item.label.Trim()}", "", StringComparison.OrdinalIgnoreCase);
                        if (userMentioned.Contains(userId))
                        {
                            userMentioned.Remove(userId);
                        }
                    }
                }
            }

            // Storing the rewritten text keeps TrackUserSelection's length comparison in step with
            // the field.
            _oldText = newText;
            _noteText.SetText(_oldText, false);
            _noteText.Select();
        }

        public void TrackUserSelection(string text)
        {
            if (text.Length == 0)
            {
                return;
            }

            // A shorter text is a deletion, so it is only remembered; erasing back to an @ does
            // not open the picker.
            if (_oldText.Length > text.Length)
            {
                _oldText = text;
                return;
            }

            _oldText = text;
            // Only an @ at the end of the text opens the picker; one typed mid-text does not.
            if (text[text.Length - 1] == '@')
            {
                ShowUserSelection();
            }
        }

        private void ShowUserSelection()
        {
            _noteText.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
            var removeIndex = new List<string>();
            // Collects ids that no longer resolve or whose @label was deleted, so the picker opens
            // with only the mentions still in the text.
            foreach (var userId in userMentioned)
            {
                if (!TryGetSysalinItem(userId, out var item))
                {
                    if (!removeIndex.Contains(userId))
                    {
                        removeIndex.Add(userId);
                    }

                    continue;
                }

                if (!_noteText.Text.Contains($"@{item.label.Trim()}", StringComparison.OrdinalIgnoreCase))
                {
                    if (!removeIndex.Contains(userId))
                    {
                        removeIndex.Add(userId);
                    }

                    continue;
                }
            }

            // Removal happens after the scan, because a list cannot be changed while it is being
            // enumerated.
            foreach (var userId in removeIndex)
            {
                if (userMentioned.Contains(userId))
                {
                    userMentioned.Remove(userId);
                }
            }

            _userPicker.Open(userMentioned, UserMultiPicker.DisplayType.UsersAndTeams);
        }

        public void OnSendButtonClicked(string text, EndEditReason keyCode)
        {
            // Only the keyboard Done key sends the note; other end-edit reasons, such as the
            // programmatic deselect before the picker opens, are ignored.
            if (keyCode != EndEditReason.KEYBOARD_DONE)
            {
                return;
            }

            if (_mode == NotePopupMode.New)
            {
                SubmitNote();
            }
            else
            {
                UpdateNote();
            }
        }

        public void SubmitNote()
        {
            StartCoroutine(SubmitCoroutine());
        }

        private IEnumerator SubmitCoroutine()
        {
            if (string.IsNullOrEmpty(_noteText.GetText()))
            {
                Notification.Instance.ShowError("Empty note, please type something.");
                _loadingObject.SetActive(false);
                yield break;
            }

            _loadingObject.SetActive(true);
            // Sends only the mentions whose @label still appears in the text, so mentions deleted
            // by hand are left out.
            var finalMentionedList = new List<string>();
            foreach (var user in userMentioned)
            {
                if (TryGetSysalinItem(user, out var item))
                {
                    if (_noteText.Text.Contains($"@{item.label.Trim()}", StringComparison.OrdinalIgnoreCase))
                    {
                        finalMentionedList.Add(user);
                    }
                }
            }
            // Success is read from the static IsNoteAdded flag once the API coroutine finishes.
            yield return SysalinNotesAPI.AddNote(_uuid, _noteText.GetText(), _typeCode, finalMentionedList);
            if (SysalinNotesAPI.IsNoteAdded)
            {
                Notification.Instance.ShowMessageGreen("Note submitted.");
                NotesManager.OnNoteAddedEvent();
                // The popup closes only on success; on failure the text stays so the user can try
                // again.
                Close();
            }
            else
            {
                Notification.Instance.ShowError("Network error");
            }

            _loadingObject.SetActive(false);
        }

        public void UpdateNote()
        {
            StartCoroutine(UpdateCoroutine());
        }

        private IEnumerator UpdateCoroutine()
        {
            if (string.IsNullOrEmpty(_noteText.GetText()))
            {
                Notification.Instance.ShowError("Empty note, please type something.");
                _loadingObject.SetActive(false);
                yield break;
            }

            _loadingObject.SetActive(true);
            var finalMentionedList = new List<string>();
            foreach (var user in userMentioned)
            {
                if (TryGetSysalinItem(user, out var item))
                {
                    if (_noteText.Text.Contains($"@{item.label.Trim()}", StringComparison.OrdinalIgnoreCase))
                    {
                        finalMentionedList.Add(user);
                    }
                }
            }
            yield return SysalinNotesAPI.UpdateNote(_uuid, _noteText.GetText(), _typeCode, finalMentionedList);
            if (SysalinNotesAPI.IsNoteUpdated)
            {
                Notification.Instance.ShowMessageGreen("Note updated.");
                // Passes the note uuid and the new text so listeners can update that note.
                NotesManager.OnNoteUpdatedEvent(_uuid, _noteText.GetText());
                Close();
            }
            else
            {
                Notification.Instance.ShowError("Network error");
            }

            _loadingObject.SetActive(false);
        }

        public void Close()
        {
            _uIModalTweenerController.Close();
        }

        /// <summary>
        /// Chooses between the Submit and Update buttons and decides which request the Done key
        /// sends.
        /// </summary>
        private enum NotePopupMode
        {
            New,
            Edit
        }
    }
}

/*
 * Fills one row of the document list from a DocumentData and reports taps back to the list view.
 * SetData first resets the icon to its default and hides the status badge, then applies the new
 * data. Rows are reused by the scrolling list, so without this reset a row would keep the previous
 * item's image or status when the new item has none.
 */
using System;
using Leaderboard;
using TMPro;
using UnityEngine;

namespace Sysalin.Documents
{
    public class DocumentListRecord : MonoBehaviour
    {
        [SerializeField] private ImageLoader _icon;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private TMP_Text _subTitle;
        [SerializeField] private TMP_Text _dateText;
        [SerializeField] private GameObject _statusObject;
        [SerializeField] private TMP_Text _statusText;
        private DocumentData _data;
        private Action<string, string> _onClickEvent;

        public void SetData(DocumentData data, Action<string, string> onClickEvent)
        {
            _data = data;
            _onClickEvent = onClickEvent;
            _icon.SetDefaultImage();
            _statusObject.SetActive(false);
            if(!string.IsNullOrWhiteSpace(data.Image))
            {
                _icon.SetImageURL(data.Image);
            }
            _label.text = data.Subtitle;
            // Subtitle is the main label and Title is shown in parentheses beneath it; a Title of
            // "Invoice" displays as "(Invoice)".
            _subTitle.text = $"({data.Title})";
            _dateText.text = data.Date;
            if (!string.IsNullOrWhiteSpace(data.Status))
            {
                _statusText.text = data.Status;
                _statusObject.SetActive(true);
            }
        }

        public void OnClick()
        {
            // Passes the document's Click path, and its Subtitle for the list view to use as the
            // web view title.
            _onClickEvent?.Invoke(_data.Click, _data.Subtitle);
        }
    }
}

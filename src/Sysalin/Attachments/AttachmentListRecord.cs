/*
 * Shows one attachment as a row in a list. SetData stores the AttachmentData and fills the name,
 * date, uploader, size and optional tag fields from it. While the row is enabled it listens to
 * AttachmentSection.OnImageCached and takes a thumbnail whose uuid matches its own, also keeping
 * that sprite on its data. The edit click hands this row to the shared AttachmentPopup, which
 * reads the data back through GetAttachmentData.
 */
using System;
using Leaderboard;
using API;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Sysalin.Attachments
{
    [RequireComponent (typeof (Button))]
    public class AttachmentListRecord : MonoBehaviour
    {

        [SerializeField]
        private ImageLoader previewIconPlacement;

        [Space (10f)]
        [SerializeField]
        private TMP_Text _fileNameText;

        [SerializeField]
        private TMP_Text dateField;

        [SerializeField]
        private TMP_Text uploaderNameField;

        [SerializeField]
        private TMP_Text fileSizeField;

        [Space (10f)]
        [SerializeField]
        private UIOptionButton tagPlacement;

        private AttachmentData _data;

        public string uuid => _data.uuid;

        public AttachmentData GetAttachmentData() => _data;

        public string GetTag() => _data.filecode;

        private void OnEnable ()
        {
            AttachmentSection.OnImageCached += OnImageCached;
        }

        private void OnDisable ()
        {
            AttachmentSection.OnImageCached -= OnImageCached;
        }

        /// <summary>
        /// SetData must have run first, since the comparison reads _data. Every enabled row hears
        /// every cached image, and only the row with the matching uuid updates.
        /// </summary>
        private void OnImageCached (string uuid, Sprite image)
        {
            if (uuid == _data.uuid)
            {
                SetThumbnail (image);
                _data.DownloadedThumbnail = image;
            }
        }

        public void SetData (AttachmentData data, int index)
        {
            _data = data;
            // The label is shown unless it is empty or whitespace, in which case the file name is
            // used.
            _fileNameText.text = string.IsNullOrWhiteSpace (_data.label) ? _data.name : _data.label;
            dateField.text = "Date: " + _data.create_date.ToString("MM/dd/yyyy h:mm tt");
            uploaderNameField.text = _data.creator;
            fileSizeField.text = _data.size + "kb";
            // display tag if present
            tagPlacement.gameObject.SetActive(value: false);
            // Forms never show a tag. Other files show it only when filecode has non-whitespace
            // text.
            if (false == _data.isForm)
            {
                if (string.IsNullOrWhiteSpace(_data.filecode))
                {
                    tagPlacement.gameObject.SetActive(value: false);
                    return;
                }

                tagPlacement.gameObject.SetActive(value: true);
                tagPlacement.Setup(_data.filecode, _data.label);
            }
        }

        public void SetThumbnail (Sprite sprite) => previewIconPlacement.SetDefaultImage(sprite);

        public void OnEditAttachmentClicked ()
        {
            AttachmentSection.Instance.AttachmentPopup.Open(this, _data.isForm);
        }
    }
}

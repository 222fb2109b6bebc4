/*
 * Shows one form field's attachments as a count label with image previews, and hands editing to a
 * shared attachment popup and section found on an AttachmentPopupLink two parents up. SetData
 * subscribes to the popup's added and removed events, and OnDestroy unsubscribes. LoadFile hides
 * the parent, publishes this field's key and parent id through the section's static fields, and
 * opens the section with the current list. Files added meanwhile are accepted only by the form
 * whose key matches, and closing the section restores the parent and redraws.
 */
using System;
using API;
using System.Collections.Generic;
using System.Linq;
using Sysalin.Attachments;
using Sysalin.SolarDesignRequest;
using TMPro;
using UI;
using UI.Scroll;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace Sysalin.Common.Forms 
{
    public class FileForm : FormBase
    { 
        [SerializeField] private TMP_Text fileName;
        [SerializeField] private SelectedPictureView imageLoaderPrefab;
        [SerializeField] private Transform imageTransform;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private GameObject previews;
        public DragEventForward dragEventForward;
        
        /// <summary>
        /// Set only by a non-blank SetValue; when present it replaces Id as the file code and
        /// section key.
        /// </summary>
        private string Value { get; set; }

        private List<AttachmentData> currentAttachments;

        private AttachmentData currentData;

        private AttachmentPopup attachmentPopup;

        private AttachmentSection attachmentSection;

        public override void SetData(SysalinSimpleForm data)
        {
            // Created before anything else, so SetData with an array and Clear work only after
            // this call.
            currentAttachments = new List<AttachmentData>();
            base.SetData(data);
            attachmentPopup = transform.parent.parent.GetComponent<AttachmentPopupLink>().attachmentPopup;
            attachmentSection = transform.parent.parent.GetComponent<AttachmentPopupLink>().attachmentSection;
            attachmentPopup.OnAttacmentAdded += SetData;
            attachmentPopup.OnAttacmentRemoved += ClearData;
        }

        private void OnDestroy()
        {
            if (!attachmentPopup) return;
            attachmentPopup.OnAttacmentAdded -= SetData;
            attachmentPopup.OnAttacmentRemoved -= ClearData;
        }

        public override void SetValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }
            
            Value = value;
            base.SetValue(value);
        }

        private void ClearData(List<string> uuids)
        {
            // No section key check here: any held attachment whose uuid is in the removed list is
            // dropped.
            currentAttachments = currentAttachments.Where(e => !uuids.Contains(e.uuid)).ToList();
            UpdateView();
        }
        
        private void SetData(List<AttachmentData> attachmentDatas)
        {
            // Every subscribed FileForm receives the event; only the one whose Id or Value matches
            // the section's Uuid continues.
            if (AttachmentSection.Uuid != Id && AttachmentSection.Uuid != Value)
                return;
            
            foreach (var attachmentData in attachmentDatas)
            {
                // A fresh Guid per file gives ClearData a uuid to match against later.
                attachmentData.uuid = Guid.NewGuid().ToString();
                attachmentData.filecode = string.IsNullOrWhiteSpace(Value) ? Id : Value;
                attachmentData.parentUuid = ParentId;
                currentAttachments.Add(attachmentData);
            }
            
            UpdateView();
        }

        public void SetData(AttachmentData[] attachmentData)
        {
            if (attachmentData == null)
            {
                attachmentData = Array.Empty<AttachmentData>();
            }

            currentAttachments.AddRange(attachmentData);
            UpdateView();
        }

        public void Clear()
        {
            currentAttachments.Clear();
            UpdateView();
        }

        private void UpdateView()
        {
            fileName.text = currentAttachments.Count > 0 ? "Files: " + currentAttachments.Count : "No file selected";
            
            // Previews are rebuilt from scratch each time; only image-type attachments get a 120
            // by 120 preview.
            foreach (Transform child in imageTransform)
            {
                Destroy(child.gameObject);
            }
            
            foreach (var attachment in currentAttachments)
            {
                if (attachment.IsImageType())
                {
                    var image = Instantiate(imageLoaderPrefab, imageTransform);
                    image.GetComponent<RectTransform>().sizeDelta = new Vector2(120, 120);

                    var uri = attachment.preview;
                    if (!string.IsNullOrWhiteSpace(attachment.download) && !string.IsNullOrWhiteSpace(attachment.label))
                    {
                        // With both a download link and a label, the label inside the link is
                        // replaced by its escaped form, e.g. "a b.png" becomes "a%20b.png";
                        // otherwise the preview link is used.
                        uri = attachment.download.Replace(attachment.label, Uri.EscapeDataString(attachment.label));
                    }
                    
                    image.SetData(uri, attachment.uuid);
                }
            }

            var size = rectTransform.sizeDelta;
            // The field is 190 high with attachments and 100 without; previews are shown only in
            // the first case.
            size.y = currentAttachments.Count > 0 ? 190 : 100;
            rectTransform.sizeDelta = size;
            previews.SetActive(currentAttachments.Count > 0);
        }

        public void LoadFile()
        {
            foreach (var data in currentAttachments)
            {
                data.isForm = true;
            }
            
            attachmentSection.OnSectionClose += EnableParent;
            transform.parent.gameObject.SetActive(false);
            AttachmentSection.Uuid = string.IsNullOrWhiteSpace(Value) ? Id : Value;
            AttachmentSection.ParentID = ParentId;
            attachmentSection.Open(currentAttachments.ToArray());
        }

        private void EnableParent()
        {
            attachmentSection.OnSectionClose -= EnableParent;
            transform.parent.gameObject.SetActive(true);
            UpdateView();
        }
    }
}

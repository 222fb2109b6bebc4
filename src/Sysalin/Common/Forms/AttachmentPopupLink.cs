/*
 * Component holding two public references, an AttachmentPopup and an AttachmentSection, for other
 * code to read.
 */
using Sysalin.Attachments;
using UnityEngine;

namespace Sysalin.Common.Forms
{
    public class AttachmentPopupLink : MonoBehaviour
    {
        public AttachmentPopup attachmentPopup;
        public AttachmentSection attachmentSection;
    }
}

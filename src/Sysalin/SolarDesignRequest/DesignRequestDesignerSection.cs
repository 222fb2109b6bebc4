/*
 * Shows and edits the designer part of a solar design request: the assigned designer, the design
 * status and revision notes. SetDropdown fills the status dropdown from
 * SysalinSolarDesignRequestAPI.DictOfStatusData. ResetUI then clears the form for a new request,
 * or SetUI fills it from a DesignRequestData. GetData writes the fields back into that data,
 * turning display texts back into keys. _projectName carries a loaded request's name from SetUI to
 * GetData.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AdvancedInputFieldPlugin;
using API;

namespace Sysalin.SolarDesignRequest
{
    public class DesignRequestDesignerSection : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect _scrollRect = null;
        [SerializeField]
        private GameObject _blockInteractionCover = null;
        [SerializeField]
        private CanvasGroup _blockCanvasGroup = null;

        [Space(10)]
        [SerializeField]
        private GameObject _designerNameObject = null;
        [SerializeField]
        private AdvancedInputField _designerNameText = null;
        [SerializeField]
        private TMP_Dropdown _designStatusDropdown = null;
        [SerializeField]
        private AdvancedInputField _additionalDesignNotesField = null;

        /// <summary>
        /// Empty after ResetUI, which GetData treats as a new request. The field starts as null,
        /// not empty, so GetData called before ResetUI or SetUI passes null through as the name.
        /// </summary>
        private string _projectName = null;

        /// <summary>
        /// Option texts are the dictionary's values in enumeration order, and GetData maps the
        /// chosen text back to its key. With an empty dictionary the dropdown keeps whatever
        /// options it already had.
        /// </summary>
        public void SetDropdown()
        {
            List<TMP_Dropdown.OptionData> listOfOptions = new List<TMP_Dropdown.OptionData>();
            
            if (SysalinSolarDesignRequestAPI.DictOfStatusData.Count != 0)
            {
                listOfOptions.Clear();
                foreach (KeyValuePair<string, string> pair in SysalinSolarDesignRequestAPI.DictOfStatusData)
                {
                    listOfOptions.Add(new TMP_Dropdown.OptionData(pair.Value));
                }

                _designStatusDropdown.ClearOptions();
                _designStatusDropdown.AddOptions(listOfOptions);
            }
        }

        /// <summary>
        /// True stops the canvas group from taking raycasts and input and shows the cover object;
        /// false undoes both.
        /// </summary>
        public void SetBlockingLayerStatus(bool status)
        {
            _blockCanvasGroup.blocksRaycasts = !status;
            _blockCanvasGroup.interactable = !status;
            _blockInteractionCover.SetActive(status);
        }

        public void ResetUI()
        {
            // 1 is the top of the scroll view, so each reset starts at the top.
            _scrollRect.verticalNormalizedPosition = 1f;
            SetBlockingLayerStatus(false);

            _projectName = "";

            // The designer row stays hidden until SetUI finds a request that names a designer.
            _designerNameObject.SetActive(false);
            _designerNameText.Text = "";
            _designStatusDropdown.value = 0;
            _additionalDesignNotesField.Text = "";
        }

        public void SetUI(DesignRequestData data)
        {
            _projectName = data.projectName;

            // The designer row is shown only when the request names a designer; the name is looked
            // up by key in SysalinAPI.users, so a key absent from that dictionary throws.
            var isToShowDesigner = !string.IsNullOrEmpty(data.designerName);
            _designerNameObject.SetActive(isToShowDesigner);
            _designerNameText.Text = isToShowDesigner ? SysalinAPI.users[data.designerName].label : "";
            _designStatusDropdown.value = SysalinSolarDesignRequestAPI.GetIndexByKey(_designStatusDropdown, SysalinSolarDesignRequestAPI.DictOfStatusData, data.designStatus);
            _additionalDesignNotesField.Text = data.revisionNotes;
        }

        public void GetData(ref DesignRequestData data)
        {
            // A new request is named from the count of known requests plus one, e.g. 4 requests
            // give "Design Request #5". ToQuery escapes it.
            data.projectName = _projectName == "" ? "Design Request #" + (SysalinSolarDesignRequestAPI.DictOfRequestData.Count + 1) : _projectName;

            if (!string.IsNullOrWhiteSpace(_designerNameText.Text))
            {
                // Reverse lookup by display label: the first user whose label equals the field
                // text supplies the stored uuid, so two users sharing a label resolve to whichever
                // is enumerated first.
                data.designerName = SysalinAPI.users.FirstOrDefault(x => x.Value.label == _designerNameText.Text).Value.uuid;
            }
            else
            {
                data.designerName = "";
            }
            
            if (SysalinSolarDesignRequestAPI.DictOfStatusData.Count != 0)
            {
                // The selected option's text is matched to the first status key with that value,
                // and the key is escaped here before it is stored.
                data.designStatus = System.Uri.EscapeDataString(SysalinSolarDesignRequestAPI.DictOfStatusData.FirstOrDefault(x => x.Value == _designStatusDropdown.options[_designStatusDropdown.value].text).Key);
            }
            else
            {
                data.designStatus = "";
            }

            // Whitespace-only notes are sent as empty; ToQuery escapes the text.
            data.revisionNotes = string.IsNullOrWhiteSpace(_additionalDesignNotesField.Text) ? "" : _additionalDesignNotesField.Text;
        }
    }
}

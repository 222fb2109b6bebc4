/*
 * A list row that shows one permit's fields as text and passes the permit on when clicked. SetData
 * stores the record and fills the labels. OnItemClick wires the button so that a click hands over
 * whatever record the row holds at that moment, so SetData should run before any click matters.
 */
using System;
using System.Linq;
using API;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Attachments
{
	[RequireComponent(typeof(Button))]
	public class PermitDataListPrefab : MonoBehaviour
	{
		[Space(10)]
		[SerializeField] private TMP_Text permitNumberText;
		[SerializeField] private TMP_Text permitDescriptionText;
		[SerializeField] private TMP_Text permitClassifiersText;
		[SerializeField] private TMP_Text permitStatusText;
		[SerializeField] private TMP_Text permitEffectiveDateText;
		[SerializeField] private Button button;
		
		private SysalinPermitData _data;
		public string  uuid => _data.PermitNumber;

		public void SetData(SysalinPermitData data)
		{
			_data = data;

			permitNumberText.text        = _data.PermitNumber;
			permitDescriptionText.text  = string.IsNullOrEmpty(_data.Description) ? _data.PermitNumber : _data.Description;
			permitEffectiveDateText.text  = string.IsNullOrEmpty(_data.StatusEffectiveDate.ToString("MM/dd/yyyy")) ? "--" : _data.StatusEffectiveDate.ToString("MM/dd/yyyy");
			permitStatusText.text         = _data.BuildingPermitStatus;
			// Joining an empty PermitTypes list gives an empty string, so the label shows "--". A
			// list of "A" and "B" shows "A, B".
			permitClassifiersText.text     = string.IsNullOrEmpty(String.Join(", ", _data.PermitTypes)) ? "--" : String.Join(", ", _data.PermitTypes);
		}

		public void OnItemClick(Action<SysalinPermitData> onClicked)
		{
			// Old listeners are dropped first, so calling this again replaces the handler rather
			// than adding a second one.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener((() =>
			                            {
				                            onClicked?.Invoke(_data);
			                            }));
		}
	}
}

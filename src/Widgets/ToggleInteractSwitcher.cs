/*
 * Keeps the listed selectables interactable only while the toggle is on, applying its state once
 * in Awake and again on every change.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Widgets
{
	public class ToggleInteractSwitcher : MonoBehaviour
	{
		[SerializeField] private Toggle toggle;
		[SerializeField] private Selectable[] inputFields;

		private void Awake()
		{
			toggle.onValueChanged.AddListener(SwitchInputs);
			SwitchInputs(toggle.isOn);
		}

		private void SwitchInputs(bool isOn)
		{
			foreach (var field in inputFields)
				field.interactable = isOn;
		}
	}
}

/*
 * Shows one applied filter as a label bound to a FilterBase. Initialize stores the filter and
 * popup, writes the name and value, and subscribes so later value changes rewrite the label. Its
 * close action resets the filter, removes it from the popup's lookup, then destroys this view.
 */
using TMPro;
using UnityEngine;

namespace UI.Filter
{
	public class FilterView : MonoBehaviour
	{
		public TMP_Text displayText;

		private FilterBase _selectedFilterContainer;
		private CommonFiltersPopup _popup;
		
		/// <summary>
		/// Does nothing until Initialize has assigned a container.
		/// </summary>
		private void OnEnable()
		{
			if (_selectedFilterContainer == null) return;
			_selectedFilterContainer.OnValueChange -= OnValueChange;
			// Removing first keeps a single subscription when Initialize has already subscribed
			// and the object is then enabled again.
			_selectedFilterContainer.OnValueChange += OnValueChange;// rebind Filter Container
		}

		private void OnDisable()
		{
			if (_selectedFilterContainer == null) return;
			_selectedFilterContainer.OnValueChange -= OnValueChange;// unBind Filter Container from Container
		}

		public void Initialize(FilterBase filterContainer, CommonFiltersPopup popup = null)
		{
			_selectedFilterContainer = filterContainer;//set Selected Filter Container
			_popup = popup;
			displayText.text = $"<size=18>{_selectedFilterContainer.FilterName}:</size><br>{_selectedFilterContainer.filerValue}";
			_selectedFilterContainer.OnValueChange += OnValueChange;
			gameObject.SetActive(true);//set gameObject to Active
		}

		private void OnValueChange(string filterName, string changedValue)
		{
			displayText.text = $"<size=14>{filterName}:</size><br>{changedValue}";
		}

		public void ViewContainer()
		{
			if (_popup != null)
			{
				_popup.SelectContainer(_selectedFilterContainer.FilterName);//view container
			}
		}

		public void OnClose()
		{
			_selectedFilterContainer.Reset();
			if (_popup != null)
			{
				_popup.RemoveAppliedFilter(_selectedFilterContainer.FilterName);
			}
			Destroy(gameObject);
		}

	}
}

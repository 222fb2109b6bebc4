/*
 * Shows one owner's building permits in a popup with a scrolling list, a detail panel, a
 * permit-number dropdown and two chip sets that filter by status and by permit type. SetOwnerInfo
 * sorts all permits newest first into _allPermitData, builds the chips from the values present and
 * shows the first permit. Chip taps change _selectedStatus or _selectedClassifier, and
 * ApplyCombinedFilter narrows _allPermitData into _currentPermitData. That list is read by the
 * scroll view, the dropdown indices and OnItemClick. OpenPopup starts on the list; tapping a row
 * switches to the detail panel, and GoBackToList returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using API;
using My_Day.Widget.Chips;
using Sysalin.Attachments;
using Sysalin.UI.Animations;
using SuperScrollView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PermitDataDisplayController : MonoBehaviour
{
	[Header("Header")]
	[SerializeField]
	private TextMeshProUGUI fullname;

	[SerializeField]
	private TextMeshProUGUI address;

	[SerializeField]
	private TextMeshProUGUI permitNumber;

	[SerializeField]
	private TextMeshProUGUI permitJobValue;

	[SerializeField]
	private TextMeshProUGUI permitFees;

	[SerializeField]
	private TextMeshProUGUI permitBusinessName;

	[SerializeField]
	private TextMeshProUGUI permitHomeOwner;

	[SerializeField]
	private TextMeshProUGUI permitDescription;

	[SerializeField]
	private TextMeshProUGUI permitStatus;

	[SerializeField]
	private TextMeshProUGUI permitEffectiveDate;

	[SerializeField]
	private TextMeshProUGUI permitAgeOfRoof;

	[SerializeField]
	private TMP_Dropdown permitDropdown;

	[SerializeField]
	private GameObject noDataWarning;

	[SerializeField]
	private GameObject classifierPrefab;

	[SerializeField]
	private GameObject classifierContainer;

	[SerializeField]
	private UIModalTweenerController uIModalTweenerController;

	[SerializeField]
	private LoopListView2 loopListViewPermitScreen;

	[SerializeField]
	private GameObject listContainer;

	[SerializeField]
	private GameObject permitDataContainer;

	[SerializeField]
	private ChipManager statusChipManager;

	[SerializeField]
	private ChipManager classifierChipManager;

	/// <summary>
	/// Permits currently shown after filtering. After SetOwnerInfo it is the same list object as
	/// _allPermitData until a filter builds a new one.
	/// </summary>
	private List<SysalinPermitData> _currentPermitData = new List<SysalinPermitData>();

	private List<SysalinPermitData> _allPermitData = new List<SysalinPermitData>();

	private string _selectedStatus = "All";

	private string _selectedClassifier = "All";

	private string _currentKey;

	/// <summary>
	/// Guards the one-time InitListView; later binds only change the item count and refresh.
	/// </summary>
	private bool isInitialized;

	public void SetOwnerInfo(SysalinHomeOwners homeOwner)
	{
		fullname.text = (homeOwner.isABuisness ? homeOwner.fullName : (homeOwner.first + " " + homeOwner.last));
		address.text = homeOwner.city + ", " + homeOwner.state;
		// Newest StatusEffectiveDate first, so index 0 of the list and the dropdown is the latest
		// permit.
		_allPermitData = homeOwner.permitData.OrderByDescending((SysalinPermitData p) => p.StatusEffectiveDate).ToList();
		_currentPermitData = _allPermitData;
		// Both filters reset to "All" for a new owner, matching the freshly built chips.
		_selectedStatus = "All";
		_selectedClassifier = "All";
		InitializeChips(_allPermitData);
		if (!isInitialized)
		{
			loopListViewPermitScreen.InitListView(_currentPermitData.Count, OnGetItemByIndex);
			isInitialized = true;
		}
		loopListViewPermitScreen.SetListItemCount(_currentPermitData.Count);
		loopListViewPermitScreen.RefreshAllShownItem();
		InitializeDropdown(_currentPermitData);
		if (_currentPermitData.Count > 0)
		{
			UpdatePermitDataPopup(_currentPermitData[0]);
		}
	}

	private void InitializeChips(List<SysalinPermitData> permitData)
	{
		statusChipManager.ClearChips();
		classifierChipManager.ClearChips();
		// Sets drop duplicates, so each status or type gets one chip however many permits share
		// it. Chip order follows set enumeration, not permit order.
		HashSet<string> statuses = new HashSet<string>();
		HashSet<string> classifiers = new HashSet<string>();
		foreach (SysalinPermitData permitDatum in permitData)
		{
			statuses.Add(permitDatum.BuildingPermitStatus);
			foreach (string permitType in permitDatum.PermitTypes)
			{
				classifiers.Add(permitType);
			}
		}
		List<ChipData> statusChips = new List<ChipData>
	{
		new ChipData("All", delegate
		{
			_selectedStatus = "All";
			ApplyCombinedFilter();
		})
	};
		foreach (string status in statuses)
		{
			// The lambda captures the loop variable, which foreach declares anew each pass, so
			// each chip keeps its own status. Tapping the selected chip again clears it back to
			// "All".
			statusChips.Add(new ChipData(status, delegate
			{
				if (_selectedStatus == status)
				{
					_selectedStatus = "All";
				}
				else
				{
					_selectedStatus = status;
				}
				ApplyCombinedFilter();
			}));
		}
		List<ChipData> classifierChips = new List<ChipData>
	{
		new ChipData("All", delegate
		{
			_selectedClassifier = "All";
			ApplyCombinedFilter();
		})
	};
		foreach (string classifier in classifiers)
		{
			classifierChips.Add(new ChipData(classifier, delegate
			{
				if (_selectedClassifier == classifier)
				{
					_selectedClassifier = "All";
				}
				else
				{
					_selectedClassifier = classifier;
				}
				ApplyCombinedFilter();
			}));
		}
		statusChipManager.CreateChips(statusChips);
		classifierChipManager.CreateChips(classifierChips);
	}

	private void ApplyCombinedFilter()
	{
		// Starts from the full sorted list, so the two filters combine as AND and keep the
		// newest-first order. Where followed by ToList builds new lists and leaves _allPermitData
		// untouched. A status or type literally equal to "All" cannot be told apart from no
		// filter.
		List<SysalinPermitData> filteredPermitData = _allPermitData;
		if (_selectedStatus != "All")
		{
			filteredPermitData = filteredPermitData.Where((SysalinPermitData p) => p.BuildingPermitStatus == _selectedStatus).ToList();
		}
		if (_selectedClassifier != "All")
		{
			filteredPermitData = filteredPermitData.Where((SysalinPermitData p) => p.PermitTypes.Contains(_selectedClassifier)).ToList();
		}
		_currentPermitData = filteredPermitData;
		loopListViewPermitScreen.SetListItemCount(_currentPermitData.Count);
		loopListViewPermitScreen.RefreshAllShownItem();
		// When nothing matches, the list empties but the dropdown and detail panel keep showing
		// the previous permit.
		if (_currentPermitData.Count > 0)
		{
			InitializeDropdown(_currentPermitData);
			UpdatePermitDataPopup(_currentPermitData[0]);
		}
	}

	private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
	{
		// Returns null for indices outside the filtered list; rows come from the item prefab named
		// PermitListRecord in the list view.
		if (index < 0 || index >= _currentPermitData.Count)
		{
			return null;
		}
		LoopListViewItem2 loopListViewItem = listView.NewListViewItem("PermitListRecord");
		global::Sysalin.Attachments.PermitDataListPrefab permitRow = loopListViewItem.GetComponent<global::Sysalin.Attachments.PermitDataListPrefab>();
		permitRow.SetData(_currentPermitData[index]);
		permitRow.OnItemClick(OnItemClick);
		return loopListViewItem;
	}

	private void OnItemClick(SysalinPermitData permitData)
	{
		permitDataContainer.SetActive(value: true);
		UpdatePermitDataPopup(permitData);
		// SetValueWithoutNotify moves the dropdown to the clicked permit's position in the
		// filtered list without firing OnDropdownValueChanged, which would render the same permit
		// again.
		permitDropdown.SetValueWithoutNotify(_currentPermitData.IndexOf(permitData));
		listContainer.SetActive(value: false);
	}

	private void InitializeDropdown(List<SysalinPermitData> permitData)
	{
		permitDropdown.ClearOptions();
		permitDropdown.AddOptions(permitData.Select((SysalinPermitData p) => p.PermitNumber).ToList());
		permitDropdown.onValueChanged.AddListener(OnDropdownValueChanged);
	}

	private void OnDropdownValueChanged(int index)
	{
		if (index < 0 || index >= _currentPermitData.Count)
		{
			return;
		}
		SysalinPermitData permitData = _currentPermitData[index];
		UpdatePermitDataPopup(permitData);
	}

	private void UpdatePermitDataPopup(SysalinPermitData permitData)
	{
		// Rows appear only when their value is set, but the effective date is always shown.
		// Amounts use the 0.# format after a literal dollar sign, so 1234.56 reads $1234.6 and
		// 1500 reads $1500.
		permitJobValue.gameObject.SetActive(permitData.JobValue > 0f);
		permitFees.gameObject.SetActive(permitData.Fees > 0f);
		permitBusinessName.gameObject.SetActive(!string.IsNullOrWhiteSpace(permitData.BusinessName));
		permitHomeOwner.gameObject.SetActive(!string.IsNullOrWhiteSpace(permitData.HomeOwner));
		permitDescription.gameObject.SetActive(!string.IsNullOrWhiteSpace(permitData.Description));
		permitStatus.gameObject.SetActive(!string.IsNullOrWhiteSpace(permitData.BuildingPermitStatus));
		permitEffectiveDate.gameObject.SetActive(value: true);
		permitAgeOfRoof.gameObject.SetActive(permitData.AgeOfRoof > 0);
		permitJobValue.text = $"<b>Job Value</b>: ${permitData.JobValue:0.#}";
		permitFees.text = $"<b>Fees</b>: ${permitData.Fees:0.#}";
		permitBusinessName.text = "<b>Business Name</b>: " + permitData.BusinessName;
		permitHomeOwner.text = "<b>Requested By</b>: " + permitData.HomeOwner;
		permitDescription.text = "<b>Description</b>: " + permitData.Description;
		permitStatus.text = "<b>Status</b>: " + permitData.BuildingPermitStatus;
		permitEffectiveDate.text = "<b>Effective Date</b>: " + permitData.StatusEffectiveDate.ToShortDateString();
		permitAgeOfRoof.text = $"<b>Age of Roof</b>: {permitData.AgeOfRoof} years";
		GridLayoutGroup classifierLayout = classifierContainer.GetComponent<GridLayoutGroup>();
		if (classifierLayout != null)
		{
			classifierLayout.enabled = false;
		}
		// Keeps the container's first child and destroys the rest before adding one label per
		// permit type. Object.Destroy takes effect at the end of the frame.
		int num = 0;
		foreach (Transform item in classifierContainer.transform)
		{
			if (num == 0)
			{
				num++;
				continue;
			}
			UnityEngine.Object.Destroy(item.gameObject);
		}
		if (classifierLayout != null)
		{
			classifierLayout.enabled = true;
		}
		foreach (string permitType in permitData.PermitTypes)
		{
			UnityEngine.Object.Instantiate(classifierPrefab, classifierContainer.transform).GetComponent<TextMeshProUGUI>().text = permitType;
		}
	}

	public void OpenPopup()
	{
		listContainer.SetActive(value: true);
		permitDataContainer.SetActive(value: false);
		noDataWarning.SetActive(value: false);
		uIModalTweenerController.Open();
	}

	public void GoBackToList()
	{
		permitDataContainer.SetActive(value: false);
		listContainer.SetActive(value: true);
	}

	public void ClosePopup()
	{
		uIModalTweenerController.Close();
	}
}

/*
 * Backs a filter entry whose only option is free text from a search bar. The bar holds the live
 * text, while searchText keeps the trimmed value from the last OnSave so OnCancel can put it back.
 * ClearOptions resets both. GetSelectedOptions reports the live trimmed text under the filter's
 * id. The grid cell width follows orientation changes from Start until OnDestroy.
 */
using System;
using System.Collections.Generic;
using Orientation;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class OwnerFilterSearchPrefab : IOwnerFilterPrefab
{
	[SerializeField]
	private TextMeshProUGUI filterName;

	[SerializeField]
	private TextMeshProUGUI filterDescription;

	[SerializeField]
	private Image filterIcon;

	[SerializeField]
	private GridLayoutGroup grid;

	[SerializeField]
	private Searchbar searchbar;

	private string filterType;

	private string filterId;

	private string searchText = "";

	public override string FilterId => filterId;

	public override string FilterType => filterType;

	private void Start()
	{
		// The orientation event is reached through the type, so OnDestroy removes the handler to
		// keep a destroyed object from being called. The direct call applies the current
		// orientation at once.
		OrientationManager.OnOrientationChange += OnOrientationChange;
		OnOrientationChange(OrientationManager.CurrentOrientation);
	}

	private void OnDestroy()
	{
		OrientationManager.OnOrientationChange -= OnOrientationChange;
	}

	public override void SetFilterId(string id)
	{
		filterId = id;
	}

	public override void SetFilterType(string type)
	{
		filterType = type;
	}

	public override void SetFilterName(string name)
	{
		filterName.text = name;
	}

	public override void SetFilterDescription(string description)
	{
		filterDescription.text = description;
	}

	public override void SetFilterColor(Color color)
	{
		filterIcon.color = color;
	}

	public override string GetFilterName()
	{
		return filterName.text;
	}

	public override Dictionary<string, List<string>> GetSelectedOptions()
	{
		// The entry is always present, even for empty text: a blank bar gives a one-item list
		// holding an empty string. Dictionary.Add throws on a null key, so SetFilterId must be
		// called first.
		string text = searchbar.GetText().Trim();
		Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
		dictionary.Add(filterId, new List<string> { text });
		return dictionary;
	}

	public string GetSearchText()
	{
		return searchbar.GetText();
	}

	public override void OnCancel()
	{
		searchbar.SetText(searchText);
	}

	public override void ClearOptions()
	{
		searchbar.ClearText();
		searchText = "";
	}

	private void OnOrientationChange(OrientationType orientation)
	{
		if (orientation == OrientationType.Portrait)
		{
			LandscapeLayout();
		}
		else
		{
			PortraitLayout();
		}
	}

	private void PortraitLayout()
	{
		grid.cellSize = new Vector2(250f, 60f);
	}

	private void LandscapeLayout()
	{
		grid.cellSize = new Vector2(510f, 60f);
	}

	public override void OnSave()
	{
		searchText = searchbar.GetText().Trim();
	}
}

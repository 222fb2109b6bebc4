/*
 * Connects the settings screen to a SettingsController. Start first fills each control from
 * current values without firing listeners, then attaches the listeners that write changes back.
 * The map provider list is built twice: from every map right away, then again after SysalinAPI is
 * ready, filtered by the MapConfig flags. Because the filtered dropdown positions need not match
 * settings indexes, providers are matched by name. The map type dropdown is rebuilt from the
 * current provider whenever the provider changes.
 */
using API;
using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using Orientation;
using Sysalin.AppNavigation;
using TMPro;
using UIThemes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
	public class SettingsUI : MonoBehaviour

	{
		[SerializeField]
		private SettingsController settings;

		[SerializeField]
		private Theme Theme;

		[Header("Maps")]
		[SerializeField]
		private TMP_Dropdown _mapProviderDropdown;

		[SerializeField]
		private GameObject _mapTypeObject;

		[SerializeField]
		private TMP_Dropdown _mapTypeDropdown;

		[SerializeField]
		private TMP_Dropdown mapResolution;

		[SerializeField]
		[Space(10f)]
		private VerticalSizeFiiter _applicationSectionFitter;

		[SerializeField]
		private TMP_Dropdown rotationLock;

		[SerializeField]
		private GameObject _themeOptionContainer;

		[SerializeField]
		private TMP_Dropdown _themeDropdown;

		[SerializeField]
		private Toggle _quickSearchToggle;

		[SerializeField]
		[Space(10f)]
		private Toggle enablePinLabels;

		[SerializeField]
		private Toggle enableHomeOwnerLabels;

		[SerializeField]
		private Toggle dropPinOnTap;

		[SerializeField]
		private TMP_Text dropPinText;

		[SerializeField]
		private Toggle editWindow;

		[SerializeField]
		private Toggle enableUsdaMapLayer;

		[SerializeField]
		private Toggle pinOutline;

		[SerializeField]
		private Slider pinSize;

		[SerializeField]
		private Slider homeOwnerSize;

		[SerializeField]
		private TextMeshProUGUI pinSizeText;

		[SerializeField]
		private TextMeshProUGUI homeOwnerText;

		[SerializeField]
		private RectTransform pinRect;

		[SerializeField]
		private RectTransform homeOwnerRect;

		[SerializeField]
		private GameObject pinName;

		[SerializeField]
		private GameObject homeOwnerName;

		[SerializeField]
		private Image pinOutlineImage;

		private bool _needToSave;

		private int _currentMapProviderId;

		/// <summary>
		/// Runs as a coroutine and waits a quarter second before reading settings.
		/// </summary>
		private IEnumerator Start()
		{
			yield return new WaitForSeconds(0.25f);
			_mapProviderDropdown.ClearOptions();
			List<string> mapNames = new List<string>();
			foreach (MapType map in settings.AllMaps)
			{
				mapNames.Add(map.mapName);
			}
			_mapProviderDropdown.AddOptions(mapNames);
			_mapProviderDropdown.onValueChanged.AddListener(UpdateMapProvider);
			_mapTypeDropdown.onValueChanged.AddListener(UpdateMapType);
			// Each control is set without notify before its listener is added, so the initial
			// values do not call the handlers.
			mapResolution.SetValueWithoutNotify(settings.MapResolutionOption);
			mapResolution.onValueChanged.AddListener(UpdateMapResolution);
			enablePinLabels.SetIsOnWithoutNotify(settings.DisplayPinLabels);
			enablePinLabels.GetComponent<ColorToggle>().ColorOther(settings.DisplayPinLabels);
			pinName.SetActive(settings.DisplayPinLabels);
			enablePinLabels.onValueChanged.AddListener(UpdateLables);
			// This toggle is inverted: on means press-and-hold, that is, DropPinOnTap is false.
			dropPinOnTap.SetIsOnWithoutNotify(!settings.DropPinOnTap);
			dropPinOnTap.GetComponent<ColorToggle>().ColorOther(!settings.DropPinOnTap);
			dropPinOnTap.onValueChanged.AddListener(UpdateDropPin);
			dropPinText.text = (settings.DropPinOnTap ? "Tap the map to drop a pin" : "Press and hold the map to drop a pin");
			enableUsdaMapLayer.SetIsOnWithoutNotify(settings.ShowUsdaLayer);
			enableUsdaMapLayer.GetComponent<ColorToggle>().ColorOther(settings.ShowUsdaLayer);
			enableUsdaMapLayer.onValueChanged.AddListener(UpdateUsdaMapLayer);
			_quickSearchToggle.SetIsOnWithoutNotify(settings.ShowQuickSearchInNavigation);
			_quickSearchToggle.GetComponent<ColorToggle>().ColorOther(settings.ShowQuickSearchInNavigation);
			_quickSearchToggle.onValueChanged.AddListener(UpdateQuickSearchStatus);
			editWindow.SetIsOnWithoutNotify(settings.UseEditWindow);
			editWindow.GetComponent<ColorToggle>().ColorOther(settings.UseEditWindow);
			editWindow.onValueChanged.AddListener(UseEditWindow);
			// Also inverted: on means an outline, that is, IsTransparentBg is false, which shows a
			// white image instead of a clear one.
			pinOutline.SetIsOnWithoutNotify(!settings.IsTransparentBg);
			pinOutline.GetComponent<ColorToggle>().ColorOther(!settings.IsTransparentBg);
			pinOutline.onValueChanged.AddListener(SwitchPinOutline);
			pinOutlineImage.color = (settings.IsTransparentBg ? Color.clear : Color.white);
			pinSize.SetValueWithoutNotify(settings.PinSize);
			// Example: a size of 1.25 shows "125%".
			pinSizeText.text = Mathf.RoundToInt(settings.PinSize * 100f).ToString() + "%";
			pinRect.localScale = Vector3.one * settings.PinSize;
			pinSize.onValueChanged.AddListener(UpdatePinSize);
			homeOwnerSize.SetValueWithoutNotify(settings.HomeOwnerSize);
			homeOwnerText.text = Mathf.RoundToInt(settings.HomeOwnerSize * 100f).ToString() + "%";
			homeOwnerRect.localScale = Vector3.one * settings.HomeOwnerSize;
			homeOwnerSize.onValueChanged.AddListener(UpdateHomeOwnerSize);
			enableHomeOwnerLabels.SetIsOnWithoutNotify(settings.DisplayHomeOwnerNames);
			enableHomeOwnerLabels.GetComponent<ColorToggle>().ColorOther(settings.DisplayHomeOwnerNames);
			homeOwnerName.SetActive(settings.DisplayHomeOwnerNames);
			enableHomeOwnerLabels.onValueChanged.AddListener(UpdateHomeownerLables);
			rotationLock.SetValueWithoutNotify((int)settings.RotationLock);
			rotationLock.onValueChanged.AddListener(UpdateRotationLock);
			// PlayerPrefs.GetInt returns 0 when "Theme_Index" was never saved.
			_themeDropdown.SetValueWithoutNotify(PlayerPrefs.GetInt("Theme_Index"));
			_themeDropdown.onValueChanged.AddListener(OnThemeChange);
			// Waits for the API and two more frames before the filtered second pass.
			yield return new WaitUntil(() => SysalinAPI.IsReady);
			yield return null;
			yield return null;
			_themeOptionContainer.SetActive(AppConfig.IsThemeSystemEnabled);
			_mapProviderDropdown.ClearOptions();
			mapNames.Clear();
			foreach (MapType m in settings.AllMaps)
			{
				// A provider whose id contains "apple" is dropped unless Apple maps are enabled,
				// and one containing "nearmaps" unless NearMaps are enabled; the comparison
				// ignores case.
				if ((MapConfig.IsAppleMapsEnabled || !m.providerId.Contains("apple", StringComparison.OrdinalIgnoreCase)) && (MapConfig.IsNearMapsEnabled || !m.providerId.Contains("nearmaps", StringComparison.OrdinalIgnoreCase)))
				{
					mapNames.Add(m.mapName);
				}
			}
			_mapProviderDropdown.AddOptions(mapNames);
			_mapProviderDropdown.SetValueWithoutNotify(settings.GetMapProvider());
			MapType currentProvider = settings.GetCurrentMapProvider();
			// Looked up by name because the filtered dropdown positions can differ from the
			// settings indexes.
			_currentMapProviderId = settings.GetMapProviderIndex(currentProvider.mapName);
			yield return null;
			CreateMapTypes();
			yield return null;
			yield return null;
			// Restores the saved map type by looking up its name in the current provider's list;
			// with nothing saved, the first type is selected.
			if (!string.IsNullOrEmpty(PlayerPrefs.GetString("Map_Type", "")))
			{
				int mapTypeIndex = currentProvider.MapTypes.FindIndex((string x) => x == PlayerPrefs.GetString("Map_Type", ""));
				_mapTypeDropdown.SetValueWithoutNotify(mapTypeIndex);
			}
			else
			{
				_mapTypeDropdown.SetValueWithoutNotify(0);
			}
			_themeOptionContainer.SetActive(AppConfig.IsThemeSystemEnabled);
			_applicationSectionFitter.ManualUpdate();
		}

		private void UpdateRotationLock(int arg0)
		{
			// The dropdown order must match the RotationLock enum order, since the index is cast
			// directly.
			settings.SetRotationLock((RotationLock)arg0);
			_needToSave = true;
		}

		private void SwitchPinOutline(bool isOn)
		{
			// Inverted like the initial value: an outline on means the background is not
			// transparent.
			settings.SwitchPinOutline(!isOn);
			pinOutlineImage.color = (settings.IsTransparentBg ? Color.clear : Color.white);
			_needToSave = true;
		}

		private void UpdatePinSize(float multiplier)
		{
			pinSizeText.text = Mathf.RoundToInt(multiplier * 100f).ToString() + "%";
			pinRect.localScale = Vector3.one * multiplier;
			settings.SetPinSize(multiplier);
			_needToSave = true;
		}

		private void UpdateHomeOwnerSize(float multiplier)
		{
			homeOwnerText.text = Mathf.RoundToInt(multiplier * 100f).ToString() + "%";
			homeOwnerRect.localScale = Vector3.one * multiplier;
			settings.SetHomeOwnerSize(multiplier);
			_needToSave = true;
		}

		private void UpdateLables(bool isOn)
		{
			pinName.SetActive(isOn);
			settings.SwitchLabels(isOn);
			_needToSave = true;
		}

		private void UpdateHomeownerLables(bool isOn)
		{
			homeOwnerName.SetActive(isOn);
			settings.SwitchHomeownerLabels(isOn);
			_needToSave = true;
		}

		private void UpdateDropPin(bool isOn)
		{
			// Inverted; the hint text is then read back from settings.
			settings.SetDropPin(!isOn);
			dropPinText.text = (settings.DropPinOnTap ? "Tap the map to drop a pin" : "Press and hold the map to drop a pin");
			_needToSave = true;
		}

		private void UpdateUsdaMapLayer(bool isOn)
		{
			settings.EnableUsdaLayer(isOn);
			_needToSave = true;
		}

		private void UpdateQuickSearchStatus(bool isOn)
		{
			// Writes the property directly and asks the navigation bar to lay itself out again.
			settings.ShowQuickSearchInNavigation = isOn;
			NavigationBar.OnLayoutUpdate?.Invoke();
		}

		private void UseEditWindow(bool isOn)
		{
			settings.SetUseEditWindow(isOn);
			_needToSave = true;
		}

		private void UpdateMapProvider(int mapId)
		{
			Debug.Log("Map Type: " + mapId);
			// The incoming dropdown index is replaced by the settings index found from the
			// selected option's text; -1 means no provider matched, and nothing changes. Index 4
			// also records lastSelectedNearmapType as 4, and any other provider records -1.
			mapId = settings.GetMapProviderIndex(_mapProviderDropdown.options[_mapProviderDropdown.value].text);
			if (mapId != -1)
			{
				if (mapId == 4)
				{
					SettingsController.Instance.lastSelectedNearmapType = 4;
				}
				else
				{
					SettingsController.Instance.lastSelectedNearmapType = -1;
				}
				_currentMapProviderId = mapId;
				settings.SetMapProvider(mapId, "");
				CreateMapTypes();
				_needToSave = true;
			}
		}

		private void UpdateMapType(int mapType)
		{
			MapType currentMapProvider = settings.GetCurrentMapProvider();
			// The index works directly because CreateMapTypes builds the options from this same
			// list in the same order.
			settings.SetMapProvider(_currentMapProviderId, currentMapProvider.MapTypes[mapType]);
			_needToSave = true;
		}

		private void CreateMapTypes()
		{
			MapType currentMapProvider = settings.GetCurrentMapProvider();
			// With one type or none, the dropdown is hidden and its old options are left as they
			// were.
			_mapTypeObject.SetActive(currentMapProvider.MapTypes.Count > 1);
			if (currentMapProvider.MapTypes.Count <= 1)
			{
				return;
			}
			_mapTypeDropdown.ClearOptions();
			foreach (string mapType in currentMapProvider.MapTypes)
			{
				string[] array = mapType.Split('.');
				string text = ((array.Length == 0) ? mapType : array[array.Length - 1]);
				// Each label is the last dot-separated part of the type with its first letter
				// upper-cased, so "base.hybrid" becomes "Hybrid".
				text = text[0].ToString().ToUpper() + text.Substring(1);
				_mapTypeDropdown.options.Add(new TMP_Dropdown.OptionData(text));
			}
			// Every rebuild, including one caused by a provider change, resets the selection to
			// the first type.
			_mapTypeDropdown.SetValueWithoutNotify(0);
			_mapTypeDropdown.captionText.text = _mapTypeDropdown.options[0].text;
		}

		private void UpdateMapResolution(int resolutionId)
		{
			settings.SetMapResolution(resolutionId);
			_needToSave = true;
		}

		/// <summary>
		/// Applies the variation named by the option text and saves the index that Start restores.
		/// </summary>
		public void OnThemeChange(int index)
		{
			Theme.SetActiveVariation(_themeDropdown.options[index].text);
			PlayerPrefs.SetInt("Theme_Index", index);
		}
	}
}

/*
 * Drives the usage part of a design-request form: twelve monthly usage fields, the monthly average
 * and annual totals, the municipal-utility, bill-photo and kWh-bill toggle pairs, the deal
 * dropdown, the target offset, and a list of attached bill pictures. SetUI fills the form from a
 * DesignRequestData and keeps it for LoadImages, which then shows that record's server images.
 * GetData writes the form back into the caller's data. Pictures picked from the gallery or camera
 * become views and also textures waiting for UploadSelectedImages. SetDropdown should run before
 * SetUI or GetData, because both map between dropdown entries and DictOfDealTypeData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInputFieldPlugin;
using API;
using Leaderboard;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Sysalin.SolarDesignRequest
{
	public class DesignRequestUsageSection : MonoBehaviour
	{
		[SerializeField] private ScrollRect _scrollRect;

		[SerializeField] private GameObject _blockInteractionCover;
		/// <summary>
		/// Every group here is disabled while the blocking cover is shown, and enabled again when
		/// it is hidden.
		/// </summary>
		[SerializeField] private CanvasGroup[] _arrayOfBlockedCanvasGroup;

		[Space(10)] [SerializeField] private UISectionController _monthlyBillCalculationSection;

		[Space(5)]       [SerializeField] private TMP_InputField _januUsageInfo;
		[SerializeField] private TMP_InputField _febUsageInfo;
		[SerializeField] private TMP_InputField _marchUsageInfo;
		[SerializeField] private TMP_InputField _aprilUsageInfo;
		[SerializeField] private TMP_InputField _mayUsageInfo;
		[SerializeField] private TMP_InputField _juneUsageInfo;
		[SerializeField] private TMP_InputField _julyUsageInfo;
		[SerializeField] private TMP_InputField _augUsageInfo;
		[SerializeField] private TMP_InputField _sepUsageInfo;
		[SerializeField] private TMP_InputField _octUsageInfo;
		[SerializeField] private TMP_InputField _novUsageInfo;
		[SerializeField] private TMP_InputField _decUsageInfo;

		[Space(5)]
		[SerializeField] private TMP_InputField _monthlyAverageInfo;
		[SerializeField] private TMP_InputField _annualBillInfo;

		[Space(10)] [SerializeField] private Toggle       _isUseMunicipalUtilityYes;
		[SerializeField]             private Toggle       _isUseMunicipalUtilityNo;
		[SerializeField]             private TMP_Dropdown _dealDropdown;
		[SerializeField]             private AdvancedInputField _targetOffsetField;
		
		[SerializeField] private Toggle    _canTakeBillPicYes;
		[SerializeField] private Toggle    _canTakeBillPicNo;
		[SerializeField] private GameObject _billPicContainer;

		[SerializeField] private Toggle _haveMonthlyKwhBillYes;
		[SerializeField] private Toggle _haveMonthlyKwhBillNo;

		[Space(10)]
		[SerializeField] private SelectedPictureView _selectedPictureViewPrefab;
		[SerializeField] private RectTransform _pictureContainer;

		private DesignRequestData _currentData;
		/// <summary>
		/// Holds views for both server-loaded and newly attached pictures, so ResetUI can destroy
		/// all of them.
		/// </summary>
		private List<GameObject> _attachBillsViews      = new List<GameObject>();
		/// <summary>
		/// Holds only textures picked on the device since the last reset. Server images never enter
		/// this list, so only these are uploaded.
		/// </summary>
		private List<Texture2D>  _newlyAttachedImages   = new List<Texture2D>();


		/// <summary>
		/// Options are built from the dictionary values in enumeration order. If the dictionary is
		/// empty, the dropdown keeps whatever options it already had.
		/// </summary>
		public void SetDropdown()
		{
			List<TMP_Dropdown.OptionData> dropdownOptions = new List<TMP_Dropdown.OptionData>();

			if (SysalinSolarDesignRequestAPI.DictOfDealTypeData.Count != 0)
			{
				dropdownOptions.Clear();

				foreach (var kv in SysalinSolarDesignRequestAPI.DictOfDealTypeData)
				{
					dropdownOptions.Add(new TMP_Dropdown.OptionData(kv.Value));
				}

				_dealDropdown.ClearOptions();
				_dealDropdown.AddOptions(dropdownOptions);
			}
		}

		public void SetBlockingLayerStatus(bool status)
		{
			foreach (var canvasGroup in _arrayOfBlockedCanvasGroup)
			{
				canvasGroup.blocksRaycasts = !status;
				canvasGroup.interactable = !status;
			}

			_blockInteractionCover.SetActive(status);
		}

		public void ResetUI()
		{
			// A value of 1 scrolls the form back to the top.
			_scrollRect.verticalNormalizedPosition = 1;
			SetBlockingLayerStatus(false);

			_januUsageInfo.text     = "";
			_febUsageInfo.text      = "";
			_marchUsageInfo.text    = "";
			_aprilUsageInfo.text    = "";
			_mayUsageInfo.text      = "";
			_juneUsageInfo.text     = "";
			_julyUsageInfo.text     = "";
			_augUsageInfo.text      = "";
			_sepUsageInfo.text      = "";
			_octUsageInfo.text      = "";
			_novUsageInfo.text      = "";
			_decUsageInfo.text      = "";

			// Both toggles are cleared before No is set, so the pair ends with only No on,
			// whatever state it was in before.
			_isUseMunicipalUtilityYes.isOn = _isUseMunicipalUtilityNo.isOn = false;
			_isUseMunicipalUtilityNo.isOn  = true;
			_dealDropdown.value        = 0;
			_targetOffsetField.Text    = "";
			
			_billPicContainer.SetActive(false);
			_canTakeBillPicYes.isOn = _canTakeBillPicNo.isOn = false;
			_canTakeBillPicNo.isOn  = true;
			_haveMonthlyKwhBillYes.isOn = _haveMonthlyKwhBillNo.isOn = false;
			_haveMonthlyKwhBillNo.isOn  = true;
			_monthlyBillCalculationSection.SelectSectionAt(0);

			_monthlyAverageInfo.text   = "";
			_annualBillInfo.text       = "";

			// This destroys server-loaded and new picture views alike. The lists are cleared
			// afterwards so no destroyed object is used again.
			foreach (var view in _attachBillsViews)
			{
				Destroy(view);
			}

			_attachBillsViews.Clear();
			_newlyAttachedImages.Clear();
		}

		/// <summary>
		/// The record is kept so that LoadImages can read its attached-image URLs later.
		/// </summary>
		public void SetUI(DesignRequestData data)
		{
			_currentData = data;

			// The annual figure is the sum of the twelve months. For example, 100 in every month
			// gives "1200".
			_annualBillInfo.text = @"" + (data.bulk_u1 + 
			                              data.bulk_u2 +
			                              data.bulk_u3 +
			                              data.bulk_u4 +
			                              data.bulk_u5 +
			                              data.bulk_u6 +
			                              data.bulk_u7 +
			                              data.bulk_u8 +
			                              data.bulk_u9 +
			                              data.bulk_u10 +
			                              data.bulk_u11 +
			                              data.bulk_u12);

			// The monthly average is the same sum divided by 12. For example, a total of 1300
			// gives about 108.33.
			_monthlyAverageInfo.text = @"" + ((data.bulk_u1 +
			                                   data.bulk_u2 +
			                                   data.bulk_u3 +
			                                   data.bulk_u4 +
			                                   data.bulk_u5 +
			                                   data.bulk_u6 +
			                                   data.bulk_u7 +
			                                   data.bulk_u8 +
			                                   data.bulk_u9 +
			                                   data.bulk_u10 +
			                                   data.bulk_u11 +
			                                   data.bulk_u12) / 12);

			_januUsageInfo.text     = @"" + data.bulk_u1;
			_febUsageInfo.text      = @"" + data.bulk_u2;
			_marchUsageInfo.text    = @"" + data.bulk_u3;
			_aprilUsageInfo.text    = @"" + data.bulk_u4;
			_mayUsageInfo.text      = @"" + data.bulk_u5;
			_juneUsageInfo.text     = @"" + data.bulk_u6;
			_julyUsageInfo.text     = @"" + data.bulk_u7;
			_augUsageInfo.text      = @"" + data.bulk_u8;
			_sepUsageInfo.text      = @"" + data.bulk_u9;
			_octUsageInfo.text      = @"" + data.bulk_u10;
			_novUsageInfo.text      = @"" + data.bulk_u11;
			_decUsageInfo.text      = @"" + data.bulk_u12;

			_isUseMunicipalUtilityYes.isOn =  data.utilC;
			_isUseMunicipalUtilityNo.isOn  = !data.utilC;
			// The stored deal key is turned back into a dropdown position using the same
			// dictionary that filled the options.
			_dealDropdown.value = SysalinSolarDesignRequestAPI.GetIndexByKey(_dealDropdown, SysalinSolarDesignRequestAPI.DictOfDealTypeData, data.deal);

			_targetOffsetField.Text = @"" + data.offsetAmt;

			_canTakeBillPicYes.isOn     = data.bill;
			_canTakeBillPicNo.isOn      = !data.bill;
			// The picture area is shown only when the record says a bill photo can be taken.
			_billPicContainer.SetActive(data.bill);

			_haveMonthlyKwhBillYes.isOn = data.usage;
			_haveMonthlyKwhBillNo.isOn  = !data.usage;
		}

		/// <summary>
		/// Each empty field is stored as 0. Text that float.Parse cannot read throws a
		/// FormatException and stops the write partway, leaving earlier fields already updated.
		/// </summary>
		public void GetData(ref DesignRequestData data)
		{
			data.bulk_u1  = float.Parse(_januUsageInfo.text == ""     ? "0" : _januUsageInfo.text);
			data.bulk_u2  = float.Parse(_febUsageInfo.text == ""      ? "0" : _febUsageInfo.text);
			data.bulk_u3  = float.Parse(_marchUsageInfo.text == ""    ? "0" : _marchUsageInfo.text);
			data.bulk_u4  = float.Parse(_aprilUsageInfo.text == ""    ? "0" : _aprilUsageInfo.text);
			data.bulk_u5  = float.Parse(_mayUsageInfo.text == ""      ? "0" : _mayUsageInfo.text);
			data.bulk_u6  = float.Parse(_juneUsageInfo.text == ""     ? "0" : _juneUsageInfo.text);
			data.bulk_u7  = float.Parse(_julyUsageInfo.text == ""     ? "0" : _julyUsageInfo.text);
			data.bulk_u8  = float.Parse(_augUsageInfo.text == ""      ? "0" : _augUsageInfo.text);
			data.bulk_u9  = float.Parse(_sepUsageInfo.text == ""      ? "0" : _sepUsageInfo.text);
			data.bulk_u10 = float.Parse(_octUsageInfo.text == ""      ? "0" : _octUsageInfo.text);
			data.bulk_u11 = float.Parse(_novUsageInfo.text == ""      ? "0" : _novUsageInfo.text);
			data.bulk_u12 = float.Parse(_decUsageInfo.text == ""      ? "0" : _decUsageInfo.text);

			data.utilC     = _isUseMunicipalUtilityYes.isOn;

			if (SysalinSolarDesignRequestAPI.DictOfDealTypeData.Count != 0)
			{
				// This finds the dictionary key whose value matches the selected option text,
				// ignoring case and outer spaces, and URL-escapes that key. If nothing matches,
				// FirstOrDefault yields a null Key, and Uri.EscapeDataString then throws
				// ArgumentNullException.
				data.deal = Uri.EscapeDataString(SysalinSolarDesignRequestAPI.DictOfDealTypeData.FirstOrDefault(x => x.Value.ToLower().Trim() == _dealDropdown.options[_dealDropdown.value].text.ToLower().Trim()).Key);
			}
			else
			{
				data.deal = "";
			}

			// The offset follows the same rule as the months: empty text becomes 0.
			data.offsetAmt = float.Parse(_targetOffsetField.Text == "" ? "0" : _targetOffsetField.Text);

			data.bill  = _canTakeBillPicYes.isOn;
			data.usage = _haveMonthlyKwhBillYes.isOn;
		}

		/// <summary>
		/// This needs SetUI to have run first, because it reads _currentData after the image fetch
		/// finishes.
		/// </summary>
		public IEnumerator LoadImages(string uuid)
		{
			// We need to get images because, sometime this api might not be updated with latest images, so we need to call this api before loading images.
			yield return SysalinSolarDesignRequestAPI.GetBillImages(uuid);

			// Each entry gives a URL as its value and a picture id as its key. A non-blank id
			// makes that view's remove button visible.
			if(_currentData.DictOfAttachedImagesURL.Count != 0)
			{
				_billPicContainer.SetActive(true);
				
				foreach (var kv in _currentData.DictOfAttachedImagesURL)
				{
					SelectedPictureView pictureView = Instantiate(_selectedPictureViewPrefab, _pictureContainer);
					pictureView.SetData(kv.Value, kv.Key);
					
					_attachBillsViews.Add(pictureView.gameObject);
				}
			}
		}

		/// <summary>
		/// The manager copies the list before uploading starts, so a later ResetUI clearing this
		/// list does not cut the upload short.
		/// </summary>
		public void UploadSelectedImages(string uuid)
		{
			if (_newlyAttachedImages.Count != 0)
			{
				SolarDesignRequestManager.Instance.UploadImages(uuid, _newlyAttachedImages);
			}
		}

		/// <summary>
		/// This handler unsubscribes itself after its first call, so each device pick is handled
		/// once.
		/// </summary>
		private void GetTextureFromPaths(string[] paths)
		{
			StartCoroutine(GetTextureFromPath(paths));
			NativeAccess.OnActionCompleted -= GetTextureFromPaths;
		}

		/// <summary>
		/// Each non-blank path is loaded asynchronously, capped at 2048 pixels. Paths are awaited
		/// one at a time, so pictures appear in path order. Canceled or faulted loads are skipped.
		/// </summary>
		private IEnumerator GetTextureFromPath(string[] paths)
		{
			if (paths == null || paths.Length == 0)
			{
				yield break;
			}

			foreach (var path in paths)
			{
				if (!string.IsNullOrWhiteSpace(path))
				{
					var task = NativeGallery.LoadImageAtPathAsync(path, 2048, false);
					
					yield return new WaitUntil(() => task.IsCanceled || task.IsCompleted || task.IsFaulted);

					if (task.IsCompleted)
					{
						var tex2D = task.Result;
						// A missing or zero-sized texture is destroyed and skipped, so it never
						// reaches the upload list.
						if (!tex2D || tex2D.width < 1 || tex2D.height < 1)
						{
							Destroy(tex2D);
							continue;
						}

						SelectedPictureView pictureView = Instantiate(_selectedPictureViewPrefab, _pictureContainer);
						pictureView.SetData(tex2D, OnPictureRemove);
						
						_attachBillsViews.Add(pictureView.gameObject);
						_newlyAttachedImages.Add(tex2D);
					}
				}
			}
		}

		/// <summary>
		/// A view calls this when its picture is removed, so that texture will not be uploaded.
		/// </summary>
		private void OnPictureRemove(Texture2D tex2D)
		{
			if (_newlyAttachedImages.Contains(tex2D))
			{
				_newlyAttachedImages.Remove(tex2D);
			}
		}

		/// <summary>
		/// The typed average is copied into all twelve months, and the annual total is set to 12
		/// times it. For example, "150" gives an annual total of "1800". Text that is not a number
		/// changes nothing.
		/// </summary>
		public void OnMonthlyAverageChange(string text)
		{
			if (float.TryParse(text, out float usageKvs))
			{
				_annualBillInfo.text = $"" + usageKvs * 12;

				_januUsageInfo.text     = $"" + text;
				_febUsageInfo.text      = $"" + text;
				_marchUsageInfo.text    = $"" + text;
				_aprilUsageInfo.text    = $"" + text;
				_mayUsageInfo.text      = $"" + text;
				_juneUsageInfo.text     = $"" + text;
				_julyUsageInfo.text     = $"" + text;
				_augUsageInfo.text      = $"" + text;
				_sepUsageInfo.text      = $"" + text;
				_octUsageInfo.text      = $"" + text;
				_novUsageInfo.text      = $"" + text;
				_decUsageInfo.text      = $"" + text;
			}
		}

		/// <summary>
		/// The yearly figure is spread evenly over the months. For example, "1200" puts "100" in
		/// the average field and in every month.
		/// </summary>
		public void OnYearlyAverageChange(string text)
		{
			if (float.TryParse(text, out float usageKvs))
			{
				float monthlyAverageUsageKvs = usageKvs / 12;

				_monthlyAverageInfo.text   = $"" + monthlyAverageUsageKvs;

				_januUsageInfo.text     = $"" + monthlyAverageUsageKvs;
				_febUsageInfo.text      = $"" + monthlyAverageUsageKvs;
				_marchUsageInfo.text    = $"" + monthlyAverageUsageKvs;
				_aprilUsageInfo.text    = $"" + monthlyAverageUsageKvs;
				_mayUsageInfo.text      = $"" + monthlyAverageUsageKvs;
				_juneUsageInfo.text     = $"" + monthlyAverageUsageKvs;
				_julyUsageInfo.text     = $"" + monthlyAverageUsageKvs;
				_augUsageInfo.text      = $"" + monthlyAverageUsageKvs;
				_sepUsageInfo.text      = $"" + monthlyAverageUsageKvs;
				_octUsageInfo.text      = $"" + monthlyAverageUsageKvs;
				_novUsageInfo.text      = $"" + monthlyAverageUsageKvs;
				_decUsageInfo.text      = $"" + monthlyAverageUsageKvs;
			}
		}

		public void ShowImageContainer(bool toggleStatus)
		{
			_billPicContainer.SetActive(toggleStatus);
		}

		public void PickBillImagesFromDevice()
		{
			// The handler is attached before the picker opens, so the completion event reaches
			// GetTextureFromPaths.
			NativeAccess.OnActionCompleted += GetTextureFromPaths;
			NativeAccess.GetImages();
		}

		public void CaptureImageFromCamera()
		{
			NativeAccess.OnActionCompleted += GetTextureFromPaths;
			// The captured texture arrives through this callback and is added as a removable new
			// picture, waiting for upload.
			NativeAccess.CaptureImageFromCamera(tex2D =>
			                                    {
				                                    SelectedPictureView pictureView = Instantiate(_selectedPictureViewPrefab, _pictureContainer);
				                                    pictureView.SetData(tex2D, OnPictureRemove);
				
				                                    _attachBillsViews.Add(pictureView.gameObject);
				                                    _newlyAttachedImages.Add(tex2D);
			                                    }, null);
		}
	}
}

/*
 * Drives a form that records one receipt: a book, a category, a label, a date, a credit, a debit,
 * notes and at most one photo from the camera or the gallery. On the first open only, Open waits
 * for SysalinReceiptCaptureAPI.Initialize to load the books and categories before it shows Save
 * and fills the dropdowns. An image arrives either as a texture in ShowSelectedImage or as file
 * paths through NativeAccess.OnActionCompleted. Each capture call subscribes to that event, and
 * whichever route delivers first unsubscribes it. Save checks the label and amounts, builds a
 * ReceiptCaptureData, uploads it and closes on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using AdvancedInputFieldPlugin;
using API;
using Sysalin.SolarDesignRequest;
using Sysalin.UI.Animations;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.ReceiptCapture
{
	public class CreateReceiptCapture : MonoBehaviour
	{
		[SerializeField]
		private ScrollRect _scrollRect;

		[SerializeField]
		private GameObject _loadingObject;

		[SerializeField]
		private UIModalTweenerController _uiAnimationPlayer;

		[Space(10f)]
		[SerializeField]
		private UIModalTweenerController _captureButtonsContainer;

		[SerializeField]
		private UIModalTweenerController _removeImageButton;

		[SerializeField]
		private GameObject _saveButton;

		[Header("Data")]
		[SerializeField]
		private TMP_Dropdown _bookDropdown;

		[SerializeField]
		private TMP_Dropdown _categoryDropdown;

		[SerializeField]
		private AdvancedInputField _labelText;

		[SerializeField]
		private DateInput _dateInput;

		[SerializeField]
		private AdvancedInputField _creditAmountInput;

		[SerializeField]
		private AdvancedInputField _debitAmountInput;

		[SerializeField]
		private AdvancedInputField _notesInput;

		[Space(10f)]
		[SerializeField]
		private SelectedPictureView _selectedPictureViewPrefab;

		[SerializeField]
		private RectTransform _imagesContainer;

		private SelectedPictureView _generatedImageFrame;

		/// <summary>
		/// Set by the Initialize callback. Later opens skip the fetch and reuse the books and
		/// categories already loaded.
		/// </summary>
		private bool _isInit;

		/// <summary>
		/// The attached image, where null means none is attached. RemoveAttachImage does nothing
		/// while it is null.
		/// </summary>
		private Texture2D _capturedTextured;

		/// <summary>
		/// Blanks every field, sets the date to now and destroys any image frame. It also hides
		/// Save, which Open or OnInitialize shows again.
		/// </summary>
		private void ResetUI()
		{
			_bookDropdown.value = 0;
			_categoryDropdown.value = 0;
			_labelText.Text = string.Empty;
			_dateInput.SetValue(DateTime.Now);
			_creditAmountInput.Text = string.Empty;
			_debitAmountInput.Text = string.Empty;
			_notesInput.Clear();
			_capturedTextured = null;
			_captureButtonsContainer.ForceOpen();
			_removeImageButton.ForceClose();
			_capturedTextured = null;
			if (_generatedImageFrame != null)
			{
				UnityEngine.Object.Destroy(_generatedImageFrame.gameObject);
			}
			_loadingObject.SetActive(value: false);
			_saveButton.SetActive(value: false);
		}

		public void Open()
		{
			_uiAnimationPlayer.Open();
			ResetUI();
			if (!_isInit)
			{
				_loadingObject.SetActive(value: true);
				// The loader stays up and Save stays hidden until OnInitialize runs, so nothing
				// can be saved before the book list exists.
				StartCoroutine(SysalinReceiptCaptureAPI.Initialize(OnInitialize));
			}
			else
			{
				_saveButton.SetActive(value: true);
			}
		}

		private void OnInitialize()
		{
			_isInit = true;
			_loadingObject.SetActive(value: false);
			_saveButton.SetActive(value: true);
			UpdateDropdowns();
		}

		/// <summary>
		/// Book options match ListOfBooks one to one, so dropdown index i is book i. Category
		/// options start with a blank entry: index 0 means no category and index k is
		/// ListOfCategories[k - 1], which is how Save reads them. An empty list leaves that
		/// dropdown's current options in place.
		/// </summary>
		private void UpdateDropdowns()
		{
			List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>();
			if (SysalinReceiptCaptureAPI.ReceiptCaptureBaseData.ListOfBooks.Count != 0)
			{
				list.Clear();
				foreach (BookData listOfBook in SysalinReceiptCaptureAPI.ReceiptCaptureBaseData.ListOfBooks)
				{
					list.Add(new TMP_Dropdown.OptionData(listOfBook.Label));
				}
				_bookDropdown.ClearOptions();
				_bookDropdown.AddOptions(list);
			}
			if (SysalinReceiptCaptureAPI.ReceiptCaptureBaseData.ListOfCategories.Count != 0)
			{
				list.Clear();
				list.Add(new TMP_Dropdown.OptionData(""));
				foreach (CategoryData listOfCategory in SysalinReceiptCaptureAPI.ReceiptCaptureBaseData.ListOfCategories)
				{
					list.Add(new TMP_Dropdown.OptionData(listOfCategory.Label));
				}
				_categoryDropdown.ClearOptions();
				_categoryDropdown.AddOptions(list);
			}
		}

		private void ShowSelectedImage(Texture2D tex2D)
		{
			// The image came in as a texture, so the path subscription made by the capture call is
			// removed.
			NativeAccess.OnActionCompleted -= GetTextureFromPaths;
			_capturedTextured = tex2D;
			_generatedImageFrame = UnityEngine.Object.Instantiate(_selectedPictureViewPrefab, _imagesContainer);
			_generatedImageFrame.SetData(tex2D, RemoveAttachImage);
			// The frame's own remove button is hidden. Removal goes through _removeImageButton,
			// which takes the capture buttons' place while an image is attached.
			_generatedImageFrame.SetRemoveButtonVisibility(visibility: false);
			_captureButtonsContainer.Close();
			_removeImageButton.Open();
		}

		private void GetTextureFromPaths(string[] paths)
		{
			StartCoroutine(GetTextureFromPath(paths));
			// Unsubscribing right after the load starts means this handler runs only once per
			// camera or gallery call.
			NativeAccess.OnActionCompleted -= GetTextureFromPaths;
		}

		private IEnumerator GetTextureFromPath(string[] paths)
		{
			if (paths == null || paths.Length == 0)
			{
				yield break;
			}
			string[] array = paths;
			foreach (string path in array)
			{
				if (string.IsNullOrWhiteSpace(path))
				{
					continue;
				}
				// Loads at most 2048 pixels on the longest side. Passing false keeps the texture
				// readable, which EncodeToJPG in GetUploadForm needs.
				Task<Texture2D> task = NativeGallery.LoadImageAtPathAsync(path, 2048, false);
				// Checks once per frame until the task has finished, so the UI keeps running while
				// the image loads.
				yield return new WaitUntil(() => task.IsCanceled || task.IsCompleted || task.IsFaulted);
				if (task.IsCompleted)
				{
					Texture2D result = task.Result;
					// A null or zero-sized texture is destroyed instead of being shown.
					if (result == null || result.width < 1 || result.height < 1)
					{
						UnityEngine.Object.Destroy(result);
					}
					else
					{
						ShowSelectedImage(result);
					}
				}
			}
		}

		/// <summary>
		/// This overload matches the callback SelectedPictureView.SetData takes, and it ignores the
		/// texture.
		/// </summary>
		private void RemoveAttachImage(Texture2D tex2D)
		{
			RemoveAttachImage();
		}

		/// <summary>
		/// Returns true, after showing the error, when the label is blank or only whitespace; Save
		/// stops when it gets true.
		/// </summary>
		private bool IsExceptionAvailable()
		{
			if (string.IsNullOrWhiteSpace(_labelText.Text))
			{
				Notification.Instance.ShowError("Label cannot be empty.");
				return true;
			}
			return false;
		}

		public void CaptureFromCamera()
		{
			// The subscription is made before the native call so a result delivered as paths is
			// not missed.
			NativeAccess.OnActionCompleted += GetTextureFromPaths;
			NativeAccess.CaptureImageFromCamera(ShowSelectedImage, null);
		}

		public void OpenGallery()
		{
			NativeAccess.OnActionCompleted += GetTextureFromPaths;
			NativeAccess.GetImage(ShowSelectedImage, (Action)null);
		}

		public void RemoveAttachImage()
		{
			// With no image attached there is no frame to destroy, so nothing changes.
			if (!(_capturedTextured == null))
			{
				_capturedTextured = null;
				UnityEngine.Object.Destroy(_generatedImageFrame.gameObject);
				_captureButtonsContainer.Open();
				_removeImageButton.Close();
			}
		}

		public void Save()
		{
			if (IsExceptionAvailable())
			{
				return;
			}
			_loadingObject.SetActive(value: true);
			ReceiptCaptureData receiptCaptureData = new ReceiptCaptureData();
			if (SysalinReceiptCaptureAPI.ReceiptCaptureBaseData.ListOfBooks.Count != 0)
			{
				// The book dropdown index equals the ListOfBooks index, as UpdateDropdowns built
				// it.
				receiptCaptureData.ParentUuid = SysalinReceiptCaptureAPI.ReceiptCaptureBaseData.ListOfBooks[_bookDropdown.value].Uuid;
			}
			if (SysalinReceiptCaptureAPI.ReceiptCaptureBaseData.ListOfCategories.Count != 0 && _categoryDropdown.value != 0)
			{
				receiptCaptureData.Category = SysalinReceiptCaptureAPI.ReceiptCaptureBaseData.ListOfCategories[_categoryDropdown.value - 1].Code;
			}
			receiptCaptureData.Label = _labelText.Text;
			receiptCaptureData.ItemDate = _dateInput.GetDate();
			// A blank amount becomes -1, the value that GetUploadForm leaves out. double.TryParse
			// depends on the current culture; text that is not a number stops the save.
			double credit = -1.0;
			double debit = -1.0;
			// For example, a credit of "12.5" and an empty debit give Credit 12.5 and Debit -1, so
			// only the credit is sent. A failed parse stops the save before either value is
			// stored.
			if ((!string.IsNullOrWhiteSpace(_creditAmountInput.Text) && !double.TryParse(_creditAmountInput.Text, out credit)) || (!string.IsNullOrWhiteSpace(_debitAmountInput.Text) && !double.TryParse(_debitAmountInput.Text, out debit)))
			{
				Notification.Instance.ShowError("Amount must be a number.");
				_loadingObject.SetActive(value: false);
				return;
			}
			receiptCaptureData.Credit = credit;
			receiptCaptureData.Debit = debit;
			receiptCaptureData.Note = _notesInput.GetText();
			if (_capturedTextured != null)
			{
				receiptCaptureData.ImageToUpload = _capturedTextured;
			}
			// The first delegate runs when the upload succeeds and closes the form. The second
			// keeps the form open with its values so the user can save again.
			StartCoroutine(SysalinReceiptCaptureAPI.UploadReceipt(receiptCaptureData, delegate
			{
				Notification.Instance.ShowMessageGreen("Receipt uploaded.");
				_loadingObject.SetActive(value: false);
				Close();
			}, delegate
			{
				Notification.Instance.ShowMessageGreen("Network error. Please try again.");
				_loadingObject.SetActive(value: false);
			}));
		}

		public void Close()
		{
			_uiAnimationPlayer.Close();
		}
	}
}

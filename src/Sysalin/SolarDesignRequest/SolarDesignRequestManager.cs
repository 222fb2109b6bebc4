/*
 * A scene-wide singleton, reached through Instance (set in Awake), that lists a customer's solar
 * design requests and brokers their edits and image transfers. Open records the customer id, shows
 * the popup and rebuilds the list: it fetches dropdown options once per instance, then fetches the
 * requests and creates one record row for each. Image uploads run as coroutines on this object and
 * are tracked by request uuid. A row rebuilt during an upload is marked as loading again, and that
 * mark is cleared when the upload finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using SuperScrollView;
using Sysalin.UI.Controllers;
using UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Sysalin.SolarDesignRequest
{
	public class SolarDesignRequestManager : MonoBehaviour
	{
		public static SolarDesignRequestManager Instance;

		[SerializeField] private UIModalAnimationController _allRecordWidetPopupController;
		
		[SerializeField] private SolarRequestRecord _requestPrefab;
		[SerializeField] private RectTransform      _requestContainer;
		
		[Space(10)]
		public              GameObject              LoadingLayer;
		
		[SerializeField] private TMPro.TMP_Text _emptyViewText;
		[SerializeField] private GameObject     _emptyView;
		
		[SerializeField] private CreateDesignRequestPopup _createDesignRequestPopup;

		public AttachmentPreviewPopup ImagePreviewPopup;

		
		private List<SolarRequestRecord>              _listOfRequestData     = new List<SolarRequestRecord>();
		/// <summary>
		/// Maps a request uuid to its row. The value stays null until a refresh builds a row for
		/// that request while its upload is still running.
		/// </summary>
		private Dictionary<string, SolarRequestRecord> _uploadingImagesForRequests  = new Dictionary<string, SolarRequestRecord>();

		private string _customerUUID;
		/// <summary>
		/// This is set after the first options fetch, whatever its outcome, so later refreshes skip
		/// that fetch.
		/// </summary>
		private bool   _isGotDropdownMenu = false;

		private void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Existing rows are destroyed first so that a refresh does not duplicate them.
		/// </summary>
		public void RefreshUI()
		{
			ResetUI();
			StartCoroutine(UpdateUI());
		}

		private void ResetUI()
		{
			foreach (var record in _listOfRequestData)
			{
				Destroy(record.gameObject);
			}
			
			_listOfRequestData.Clear();
		}

		private IEnumerator UpdateUI()
		{
			LoadingLayer.SetActive(true);

			_emptyViewText.text = "Loading...";
			_emptyView.SetActive(true);

			if (!_isGotDropdownMenu)
			{
				yield return SysalinSolarDesignRequestAPI.GetDropdownOptionsRequest();
				_isGotDropdownMenu = true;
			}

			// Only an exactly empty id takes the all-requests call. Any other id, including null,
			// goes to the per-client fetch.
			if (_customerUUID == "")
			{
				yield return SysalinSolarDesignRequestAPI.GetListOfRequestData();
			}
			else
			{
				yield return SysalinSolarDesignRequestAPI.GetListOfRequestDataForClient(_customerUUID, (node) =>
				                                      {
					                                      // An empty result shows "No Record Found." Otherwise
					                                      // one row is built per request, and any request with
					                                      // an upload still running has its row registered and
					                                      // shown as loading.
					                                      if (SysalinSolarDesignRequestAPI.DictOfRequestData.Count == 0)
					                                      {
						                                      _emptyViewText.text = "No Record Found.";
						                                      _emptyView.SetActive(true);
						                                      return;
					                                      }

					                                      _emptyView.SetActive(false);

					                                      foreach(var data in SysalinSolarDesignRequestAPI.DictOfRequestData.Values)
					                                      {
						                                      var view = Instantiate(_requestPrefab, _requestContainer);
						                                      view.Set(this, data);
						                                      _listOfRequestData.Add(view);
						                                      
						                                      if(_uploadingImagesForRequests.ContainsKey(data.uuid))
						                                      {
							                                      _uploadingImagesForRequests[data.uuid] = view;
							                                      _uploadingImagesForRequests[data.uuid].SetLoadingViewActive(true);
						                                      }
					                                      }
				                                      },
				                                      () =>
				                                      {
					                                      Notification.Instance.ShowError("Network Error. Please Try again.");
				                                      }
					                                      );
			}

			// The loading layer is hidden once the request coroutine finishes, whether the fetch
			// succeeded or failed.
			LoadingLayer.SetActive(false);
		}

		public void Open(string customerUUID = "")
		{
			_customerUUID = customerUUID;
			// Opening is refused when the id is non-blank and ApiBuffer.HasCreateKey reports it.
			if (!string.IsNullOrWhiteSpace(_customerUUID) && ApiBuffer.HasCreateKey(_customerUUID))
			{
				Notification.Instance.ShowError("Network error. Pin not created yet.");
				return;
			}
			
			gameObject.SetActive(true);
			_allRecordWidetPopupController.Open();
			RefreshUI();
		}

		public void EditData(DesignRequestData data)
		{
			_createDesignRequestPopup.Edit(data);
		}

		public void Close()
		{
			// This clears PreviousDesignRequest, which SolarRequestRecord.Edit checks before it
			// starts an edit.
			SysalinSolarDesignRequestAPI.PreviousDesignRequest = null;
			
			_allRecordWidetPopupController.Close();
		}

		public void UploadImages(string uuid, List<Texture2D> attachedBills)
		{
			StartCoroutine(UploadImagesCoroutine(uuid, attachedBills));
		}

		/// <summary>
		/// The copy is taken before the first yield, which is still inside the UploadImages call,
		/// so the caller may clear its own list right after. Images are uploaded one after another.
		/// </summary>
		private IEnumerator UploadImagesCoroutine(string uuid, List<Texture2D> attachedBills)
		{
			_uploadingImagesForRequests[uuid] = null;
			List<Texture2D> remainingBillImages = new List<Texture2D>();
			foreach (var tex2D in attachedBills)
			{
				remainingBillImages.Add(tex2D);
			}

			foreach (var texture2D in remainingBillImages)
			{
				yield return SysalinSolarDesignRequestAPI.UploadBillImage(texture2D, uuid);
			}


			// A registered row has its loading view turned off. The entry is removed either way.
			if(_uploadingImagesForRequests.ContainsKey(uuid) && _uploadingImagesForRequests[uuid] != null) _uploadingImagesForRequests[uuid].SetLoadingViewActive(false);
			_uploadingImagesForRequests.Remove(uuid);
		}

		public void DeleteBillImage(string uuid, Action<SimpleJSON.JSONNode> node)
		{
			StartCoroutine(DeleteImageCoroutine(uuid, node));
		}

		private IEnumerator DeleteImageCoroutine(string uuid, Action<SimpleJSON.JSONNode> node)
		{
			yield return SysalinSolarDesignRequestAPI.DeleteUploadedImage(uuid, node);
		}

		public void CreateNewRequest()
		{
			CreateNewRequest(_customerUUID);
		}

		public void CreateNewRequest(string customerUUID)
		{
			// The check uses the stored customer id, and the popup opens for the id passed in.
			if (ApiBuffer.HasCreateKey(_customerUUID))
			{
				Notification.Instance.ShowError("Network error. customer not created yet.");
				return;
			}
			
			_createDesignRequestPopup.Open(customerUUID);
		}

		public void UpdateDesignRequest(DesignRequestData data, Action<SimpleJSON.JSONNode> OnSuccess, Action OnFailure = null)
		{
			SysalinSolarDesignRequestAPI.UpdateDesignRequest(data, OnSuccess);
		}
	}
}

/*
 * One row in the design-request list, built by the manager through Set, showing the project name,
 * creation date and status. Edit fetches the latest copy of the request, takes it from
 * DictOfRequestData and hands it to the manager's edit popup. Delete asks for confirmation,
 * deletes on the server and then has the manager rebuild the whole list. While an image upload for
 * this request runs, the manager disables the row's button and shows the uploading indicator.
 */
using API;
using SuperScrollView;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.SolarDesignRequest
{
	public class SolarRequestRecord : MonoBehaviour
	{
		[SerializeField] private Button   _button;
		[SerializeField] private TMP_Text _recordNameText;
		
		[SerializeField] private GameObject _seeReviewButton;
		
		[SerializeField] private GameObject _imageUploadingUI;

		[Space(10)]
		[SerializeField] private TMP_Text _dateText;
		[SerializeField] private TMP_Text _requestStatusText;

		private SolarDesignRequestManager _solarDesignManager;
		private DesignRequestData  _data;

		public void Set(SolarDesignRequestManager manager, DesignRequestData data)
		{
			_solarDesignManager = manager;
			_data = data;
			
			RefreshUI();
		}

		private void RefreshUI()
		{
			// A missing name or status is shown as empty text.
			_recordNameText.text =  _data.projectName ?? "";

			// The date format gives the full weekday name, a two-digit day, the full month name
			// and a four-digit year.
			_dateText.text = _data.createTime.ToString("dddd, dd MMMM yyyy");
			_requestStatusText.text = _data.designStatus ?? "";
		}

		public void SetLoadingViewActive(bool activeStatus)
		{
			_imageUploadingUI.SetActive(activeStatus);
			_button.interactable = !activeStatus;
		}


		public void Edit()
		{
			// Editing is refused while PreviousDesignRequest is set. The manager's Close clears
			// it.
			if (SysalinSolarDesignRequestAPI.PreviousDesignRequest != null) return;
			
			_solarDesignManager.LoadingLayer.SetActive(true);
			
			string uuid = _data.uuid;
			StartCoroutine(SysalinSolarDesignRequestAPI.GetRequestDataOf(uuid,
			                                           (node) =>
			                                           {
				                                           // The fresh copy is read from the shared dictionary
				                                           // after the fetch. If the uuid is missing there, the
				                                           // indexer throws KeyNotFoundException.
				                                           _data = SysalinSolarDesignRequestAPI.DictOfRequestData[uuid];
				                    
				                                           _solarDesignManager.LoadingLayer.SetActive(false);
				                                           _solarDesignManager.EditData(_data);
			                                           }));
		}

		public void Delete()
		{
			if (_data == null) return;
			
			
			global::UI.Confirmation.Instance.CanConfirm("Do you want to delete this design record?", (() =>
			                                                                                  {
				                                                                                  StartCoroutine(SysalinSolarDesignRequestAPI.DeleteDesignRequest(
					                                                                                                    _data.uuid,
					                                                                                                    () =>
					                                                                                                    {
						                                                                                                    Notification.Instance.ShowMessage("Design Request Deleted, successfully.");
						                                                                                                    // The whole list is rebuilt, which destroys this row
						                                                                                                    // along with the others.
						                                                                                                    _solarDesignManager.RefreshUI();
					                                                                                                    }));
			                                                                                  }), null);
		}

		public void SeeReviewResponse()
		{
			
		}
	}
}

/*
 * One thumbnail in the bill-picture list, fed either by a server URL with a picture id or by a
 * local texture. Previewing opens the manager's shared popup, using the URL when there is one and
 * the sprite otherwise. Removal first asks for confirmation. A picture with an id is deleted on
 * the server: the view hides at once and is destroyed when the delete callback runs. A picture
 * without an id reports its texture through OnPictureRemove and is destroyed immediately.
 */
using System;
using System.Collections.Generic;
using API;
using Leaderboard;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.SolarDesignRequest
{
	public class SelectedPictureView : MonoBehaviour
	{
		[SerializeField] private Image  _imagePlacement;
		[SerializeField] private Button _removeButton;
		[SerializeField] private GameObject _loadingObject;

		public  Action<Texture2D> OnPictureRemove = null;
		
		private Texture2D _attachedTexture = null;

		private string _url = null;
		private string _pictureUuid = "";
		
		public void SetData(string url, string uuid)
		{
			_url          = url;
			_pictureUuid = uuid;
			GetComponent<ImageLoader>().SetImageURL(url);
			// The remove button appears only for pictures that carry a non-blank server id.
			SetRemoveButtonVisibility(!string.IsNullOrWhiteSpace(_pictureUuid));
		}

		/// <summary>
		/// This overload leaves the remove button as the prefab set it. It stores OnRemove, which
		/// Remove invokes later.
		/// </summary>
		public void SetData(Texture2D tex2D, Action<Texture2D> OnRemove = null)
		{
			_attachedTexture = tex2D;
			
			_imagePlacement.sprite = NativeAccess.GetSpriteFromTex2D(tex2D);

			OnPictureRemove = OnRemove;
		}

		public void SetRemoveButtonVisibility(bool visibility)
		{
			_removeButton.gameObject.SetActive(visibility);
		}
		
		
		public void PreviewImage()
		{
			if(string.IsNullOrWhiteSpace(_url)) SolarDesignRequestManager.Instance.ImagePreviewPopup.Open(_imagePlacement.sprite);
			else SolarDesignRequestManager.Instance.ImagePreviewPopup.Open(_url);
		}

		public void Remove()
		{
			global::UI.Confirmation.Instance.CanConfirm("Do you want to remove this image?", (() =>
			                                    {
				                                    // Listeners are cleared so a second click cannot
				                                    // start another removal while this one is in
				                                    // progress.
				                                    _removeButton.onClick.RemoveAllListeners();
				                                    _loadingObject.SetActive(true);
				
				                                    if(_pictureUuid != "")
				                                    {
					                                    SysalinSolarDesignRequestAPI.DictOfRequestData.Remove(_pictureUuid);
					                                    SolarDesignRequestManager.Instance.DeleteBillImage(_pictureUuid, (node) =>
					                                    {
						                                    Notification.Instance.ShowMessageGreen("Image deleted successfully.");

						                                    OnPictureRemove?.Invoke(_attachedTexture);
						                                    
						                                    Destroy(gameObject);
					                                    });
					
					                                    // The view is hidden until the server answers. It is
					                                    // destroyed only inside the success callback.
					                                    gameObject.SetActive(false);
				                                    }
				                                    else
				                                    {
					                                    OnPictureRemove?.Invoke(_attachedTexture);
						                                    
					                                    Destroy(gameObject);
				                                    }
			                                    }), null);
		}
	}
}

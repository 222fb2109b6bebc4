/*
 * Uploads queued file attachments one at a time, first when the queue has loaded and the API is
 * ready, then whenever a file is added; a flag keeps uploads from overlapping.
 */
using System.Collections;
using UnityEngine;

namespace API
{
	public class FileUploader : MonoBehaviour
	{
		[SerializeField] private float autoloadDelay = 30f;

		private bool  _currentlyLoading;

		private IEnumerator Start()
		{
			APIFileUploader.OnFileAdded += TryUploadFile;
			var loadTask = APIFileUploader.LoadData();
			yield return new WaitUntil(() => loadTask.IsCompleted);
			yield return new WaitUntil(() => SysalinAPI.IsReady);
			TryUploadFile();
		}

		public void TryUploadFile()
		{
			if(_currentlyLoading)
				return;
			StartCoroutine(UploadFiles());
		}

		private IEnumerator UploadFiles()
		{
			_currentlyLoading = true;
			while (APIFileUploader.HasElements())
			{
				var item = APIFileUploader.GetLastItem();
				// An item without a uuid stops the pass; one without a parent uuid is dropped from
				// the queue.
				if (string.IsNullOrWhiteSpace(item.uuid))
				{
					_currentlyLoading = false;
					yield break;
				}
				if (string.IsNullOrWhiteSpace(item.parentUuid))
				{
					APIFileUploader.RemoveFileFromQueue(item.uuid);
					continue;
				}
				
				var dataTask = APIFileUploader.GetFileData(item.uuid);

				yield return new WaitUntil(()=> dataTask.IsCompleted || dataTask.IsCanceled || dataTask.IsFaulted);

				// On a failed or cancelled read, waits a second and loops again, which takes the
				// last item anew.
				if (dataTask.IsCanceled || dataTask.IsFaulted)
				{
					yield return new WaitForSeconds(1f);
					continue;
				}
				
				if (dataTask.Result == null && !item.isUpdate)
				{
					APIFileUploader.RemoveFileFromQueue(item.uuid);
					continue;
				}
				yield return SysalinAttachmentAPI.UploadAttachmentForPin(item, dataTask.Result);
				// If the item is still queued after the upload, the pass stops until the next
				// trigger.
				if (APIFileUploader.HasElement(item.uuid))
				{
					_currentlyLoading = false;
					yield break;
				}
				yield return new WaitForSeconds(1f);
			}
			_currentlyLoading = false;
		}

		private void OnDestroy()
		{
			APIFileUploader.OnFileAdded -= TryUploadFile;
		}
	}
}

/*
 * Pushes offline-buffered changes to the server in a fixed order: marker creations, updates,
 * deletions, notes, form inserts, then saved form values, and finally hands pending files to the
 * file uploader. A pass runs once at startup, again when a pin is created or a marker deleted, and
 * on a timer. The single _isLoading flag keeps passes from overlapping, and the badge counter
 * shows how many buffered items remain.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Markers;
using TMPro;
using UI;
using UnityEngine;

namespace API
{
	public class BufferUploader : MonoBehaviour
	{
		[SerializeField] private LocationController location;

		[SerializeField] private FileUploader fileUploader;
		[SerializeField] private MarkerEdit    markerEdit;

		[SerializeField] private float autoloadDelay = 30f;

		[SerializeField] private TMP_Text loadNumber;

		private bool _isLoading;

		/// <summary>
		/// Total pending work shown on the badge; for example 2 creations, 1 deletion and 3 queued
		/// files read as 6.
		/// </summary>
		private int ItemsToLoad
		{
			get
			{
				return ApiBuffer.MarkersToCreate.Count +
				       ApiBuffer.MarkersToUpdate.Count +
				       ApiBuffer.MarkersToDelete.Count +
				       ApiBuffer.FormsToCreate.Count   +
				       ApiBuffer.NotesToCreate.Count + APIFileUploader.FilesCount;
			}
		}

		private IEnumerator Start()
		{
			loadNumber.transform.parent.gameObject.SetActive(false);
			// The buffer is loaded only once both offline stores report initialized, and the first
			// pass runs only once the buffer does.
			yield return new WaitUntil(() => 
				Offline.DbMarkerSaver.IsInitialized && Offline.DbAreaSaver.IsInitialized);
			yield return null;
			ApiBuffer.LoadData();
			yield return new WaitUntil(() => ApiBuffer.IsInitialized);

			yield return LoadPins();
			MarkerPlacer.OnPinCreated    += TryLoadMarkers;
			markerEdit.onMarkerDelete += TryLoadMarkers;

			StartCoroutine(AutoLoad());
		}

		private void OnDestroy()
		{
			MarkerPlacer.OnPinCreated    -= TryLoadMarkers;
			markerEdit.onMarkerDelete -= TryLoadMarkers;
		}

		/// <summary>
		/// Overload matching the pin-created event's string argument, which is ignored.
		/// </summary>
		private void TryLoadMarkers(string obj)
		{
			Upload();
		}

		private IEnumerator AutoLoad()
		{
			while (true)
			{
				UpdateLoadNumber();
				yield return new WaitForSeconds(autoloadDelay);
				UpdateLoadNumber();
				// The pass runs inline, so the timer restarts only after it finishes.
				if(!_isLoading) 
					if (ItemsToLoad > 0)
					    yield return LoadPins();
			}
		}

		private void TryLoadMarkers(SysalinMarker obj)
		{
			Upload();
		}

		public void Upload()
		{
			if (_isLoading)
				return;
			StartCoroutine(LoadPins());
		}

		private IEnumerator LoadPins()
		{
			_isLoading = true;
			try
			{
				loadNumber.transform.parent.gameObject.SetActive(ItemsToLoad > 0);
				// Iterates a copy, because the remove-and-add steps below change the buffer during
				// the loop.
				var toUpload = new List<SysalinMarker>();
				toUpload.AddRange(ApiBuffer.MarkersToCreate);
				UpdateLoadNumber();
				foreach (var marker in toUpload)
				{
					yield return new WaitForSeconds(1f);
					// Zero coordinates are filled from the last device position, x as longitude
					// and y as latitude: with both at 0 and LastPosition (24.7, 59.4),
					// userLatitude becomes 59.4 and userLongitude 24.7.
					if (marker.userLatitude == 0d)
						marker.userLatitude = location.LastPosition.y;
					if (marker.userLongitude == 0d)
						marker.userLongitude = location.LastPosition.x;
					yield return SysalinAPI.InsertPin(marker);
					// A uuid still in the create buffer after the request means it did not go
					// through; the marker is removed and added again and the whole pass stops,
					// leaving later items for the next pass.
					if (ApiBuffer.HasCreateKey(marker.uuid))
					{
						ApiBuffer.RemoveMarkerToCreate(marker);
						ApiBuffer.AddMarkerToCreate(marker);
						_isLoading = false;
						yield break;
					}

					UpdateLoadNumber();
				}

				yield return new WaitForSeconds(1f);
				toUpload.Clear();
				toUpload.AddRange(ApiBuffer.MarkersToUpdate);
				foreach (var marker in toUpload)
				{
					yield return new WaitForSeconds(1f);
					if (marker.userLatitude == 0d)
						marker.userLatitude = location.LastPosition.y;
					if (marker.userLongitude == 0d)
						marker.userLongitude = location.LastPosition.x;
					yield return SysalinAPI.UpdatePin(marker);
					if (ApiBuffer.HasUpdateKey(marker.uuid))
					{
						ApiBuffer.RemoveMarkerToUpdate(marker);
						ApiBuffer.AddMarkerToUpdate(marker);
						_isLoading = false;
						yield break;
					}

					UpdateLoadNumber();
				}

				// Deletions, notes and form inserts follow the same rule: if the key is still
				// buffered after the call, the pass ends.
				var toDelete = new List<string>();
				toDelete.AddRange(ApiBuffer.MarkersToDelete);
				foreach (var marker in toDelete)
				{
					yield return new WaitForSeconds(1f);
					yield return SysalinAPI.DeleteMaker(marker, true);
					if (ApiBuffer.HasDeleteKey(marker))
					{
						_isLoading = false;
						yield break;
					}

					UpdateLoadNumber();
				}

				var notes = new List<NoteData>();
				notes.AddRange(ApiBuffer.NotesToCreate);
				foreach (var noteData in notes)
				{
					yield return new WaitForSeconds(1f);
					yield return SysalinAPI.InsertNote(noteData);
					if (ApiBuffer.HasNoteKey(noteData.uuid))
					{
						_isLoading = false;
						yield break;
					}
				}

				var forms = new List<SysalinFormInsert>();
				forms.AddRange(ApiBuffer.FormsToCreate);
				foreach (var form in forms)
				{
					yield return new WaitForSeconds(1f);
					yield return SysalinFormsAPI.InsertForm(form);
					if (ApiBuffer.HasFormInsertKey(form.formUuid))
					{
						_isLoading = false;
						yield break;
					}
				}

				yield return new WaitForSeconds(1f);
				// Saved form values are sent only once no form inserts remain buffered, one at a
				// time from the last entry, stopping if a save leaves its key behind.
				while (ApiBuffer.FormsToCreate.Count == 0 && ApiBuffer.HasAnyFormsToUpload())
				{
					Debug.Log(1);
					yield return new WaitForSeconds(1f);
					var form = ApiBuffer.GetLastFormToUpload();
					Debug.Log(form.formUuid);
					yield return SysalinFormsAPI.SaveForms(form.parrentUuid, form.formUuid, form.formValues);
					if (ApiBuffer.HasFormKey(form.parrentUuid, form.formUuid))
					{
						Debug.Log(5);
						_isLoading = false;
						yield break;
					}
				}

				_isLoading = false;
				UpdateLoadNumber();
				// Files go last, through the file uploader, which ignores the call while it is
				// already busy.
				if(APIFileUploader.HasElements())
					fileUploader.TryUploadFile();
			}
			finally
			{
				// Clears the flag also when the iterator throws.
				_isLoading = false;
			}
		}

		private void UpdateLoadNumber()
		{
			loadNumber.text = ItemsToLoad.ToString();
			loadNumber.transform.parent.gameObject.SetActive(ItemsToLoad > 0);
		}
	}
}

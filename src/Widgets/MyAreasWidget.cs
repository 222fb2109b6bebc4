/*
 * Keeps a pull-to-update list of areas assigned to the default user's uuid or team, refilled by
 * LoadAreas from SysalinListAPI.onPinListRecieved, and moves the map when an entry's buttons are
 * pressed. Start subscribes, waits for SysalinAPI.IsReady plus a random delay, then requests the
 * first page. LoadList holds _isRunnung for the length of each request, and GoToArea and
 * GoAndSelectArea return without acting while it is set. Go and GoAndSelect clear edit mode or the
 * current selection, zoom to the spawned area or to its list coordinates, and wait for the area
 * spawner to hold it. UpdateAndGoToArea looks an area up by uuid and reloads a larger first page
 * when it is not cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using Core;
using Map;
using Markers;
using Orientation;
using SuperScrollView;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using Random = UnityEngine.Random;

namespace Widgets
{
	/// <summary>
	/// Lists the map areas assigned to the current user or their team, paged through
	/// SysalinListAPI, and moves the map to an area or selects it.
	/// </summary>
	public class MyAreasWidget : PullToUpdateList
	{
		[SerializeField] private AreaInteraction areaInteraction;
		[SerializeField] private AreaSpawner areaSpawner;
		[SerializeField] private MapMover mapMover;
		[SerializeField] private QuickFilter quickFilter;
		[SerializeField] private TMP_Text areasCount;
		[SerializeField] private float maxZoom = 18f;
		
		private bool _isRunnung;
		
		/// <summary>
		/// Returns the given zoom as is in either orientation; every target zoom in this class
		/// passes through it.
		/// </summary>
		public static float GetAreaZoom(float zoom)
		{
			return OrientationManager.IsLandscape ? zoom : zoom;
		}

		/// <summary>
		/// The handler is attached before any request so the first response reaches LoadAreas; the
		/// first page request comes between 0 and 2 seconds after the API is ready.
		/// </summary>
		private IEnumerator Start()
		{
			SysalinListAPI.onPinListRecieved += LoadAreas;
			
			base.Start();
			
			// Shows 0 until LoadAreas writes totalRows.
			areasCount.text = 0.ToString();
			
			yield return new WaitUntil(() => SysalinAPI.IsReady);
			
			yield return new WaitForSeconds(Random.value * 2f);
			
			TryLoadPage();
		}

		private void OnDestroy()
		{
			SysalinListAPI.onPinListRecieved -= LoadAreas;
		}

		private void OnDisable()
		{
			// Unity stops this object's coroutines when it is disabled, so a pending LoadList
			// never clears the flag itself.
			_isRunnung = false;
		}

		/// <summary>
		/// Runs on every pin-list event, including responses this widget did not request, and
		/// returns early while the quick filter is in list mode.
		/// </summary>
		private void LoadAreas()
		{
			if (quickFilter.IsList)
			{
				return;
			}
			
			// Keeps only area entries whose assignedUuid list contains the default user's uuid or
			// whose assignedTeam equals their team.
			var data = SysalinListAPI.dataList[ListMode.Area].Where(a => a is SysalinAreaList b &&
			                                                             (b.assignedUuid.Contains(SysalinAPI
				                                                             .DefaultUser?.uuid) ||
			                                                              b.assignedTeam == SysalinAPI.DefaultUser
				                                                              ?.team)).ToList();
			
			// Page 1 replaces the list; later pages add only entries whose Uuid is not already
			// present, so holding A,B and receiving B,C on page 2 gives A,B,C.
			if (_currentPage == 1)
			{
				_data.Clear();
				_data.AddRange(data);
			}
			else
			{
				foreach (var scrollData in data)
				{
					if (!_data.Any(d => d.Uuid == scrollData.Uuid))
					{
						_data.Add(scrollData);
					}
				}
			}

			UpdateDataList(SysalinListAPI.listMaxPages);
			
			areasCount.text = SysalinListAPI.totalRows.ToString();
		}
		
		protected override LoopListViewItem2 FillData(LoopListViewItem2 item, IScrollBase itemData, int index)
		{
			// Entries that are not SysalinAreaList return null instead of an item.
			if (itemData is not SysalinAreaList data)
			{
				return null;
			}
			
			item = mLoopListView.NewListViewItem("WidgetAreaList");
			
			var widget = item.GetComponent<MyAreaItem>();
			
			widget.SetData(data, index);
			
			// The item comes from the loop list's pool, so old listeners are removed first or one
			// press would also fire handlers bound to earlier entries.
			widget.go.onClick.RemoveAllListeners();
			widget.goAndSelect.onClick.RemoveAllListeners();
			
			widget.go.onClick.AddListener(() =>
			{
				GoToArea(data);
			});
			widget.goAndSelect.onClick.AddListener(() =>
			{
				GoAndSelectArea(data);
			});

			return item;
		}

		protected override void TryLoadPage()
		{
			if (_isRunnung)
				return;
			
			// Writes the page being requested into listMaxPages and zeroes totalRows before
			// starting the request.
			SysalinListAPI.listMaxPages = _currentPage;
			SysalinListAPI.totalRows = 0;
			StartCoroutine(LoadList());
		}

		private IEnumerator LoadList()
		{
			// Blocks new page loads and the go/select actions until this request ends; if the
			// object is disabled first, OnDisable clears the flag.
			_isRunnung = true;
			// Asks for 30 rows of _currentPage, with create_ts as the sort field and false as the
			// third argument, filtered to the default user's uuid and team.
			yield return SysalinListAPI.LoadAreasList(string.Empty,
				"create_ts",
				false,
				new List<string> { SysalinAPI.DefaultUser?.uuid },
				new List<string> { SysalinAPI.DefaultUser?.team },
				30,
				_currentPage,
				string.Empty);
			_isRunnung = false;
		}

		public void GoAndSelectArea(SysalinAreaList data)
		{
			if(_isRunnung)
				return;

			// StopAllCoroutines cancels any Go or GoAndSelect still running on this object, so the
			// last pressed entry decides where the map ends up.
			StopAllCoroutines();
			StartCoroutine(GoAndSelect(data));
		}

		public void GoToArea(SysalinAreaList data)
		{
			if(_isRunnung)
				return;
			
			StopAllCoroutines();
			StartCoroutine(Go(data));
		}

		/// <summary>
		/// Waits 0.1 s after cancelling edit mode and after deselecting. A spawned area is zoomed
		/// to once; otherwise the map zooms to the list coordinates at 17, waits for the area to
		/// spawn, redraws, then zooms again to the area's own center and zoom.
		/// </summary>
		public IEnumerator Go(SysalinAreaList data, CanvasToScreenPosition offest = null)
		{
			if (AreaInteraction.IsEditMode)
			{
				areaInteraction.Cancel();
				yield return new WaitForSeconds(0.1f);
			}
			if (areaInteraction.HasSelectedArea)
			{
				areaInteraction.Deselect();
				yield return new WaitForSeconds(0.1f);
			}
			
			if (areaSpawner.Areas.ContainsKey(data.uuid))
			{
				if (offest)
				{
					yield return mapMover.ZoomLerp(
						areaSpawner.Areas[data.uuid].center,
						GetAreaZoom(areaSpawner.Areas[data.uuid].zoom),
						offest);
				}
				else
				{
					yield return mapMover.ZoomLerp(
						areaSpawner.Areas[data.uuid].center,
						GetAreaZoom(areaSpawner.Areas[data.uuid].zoom),
						null);
				}
				yield break;
			}
			if (offest)
			{
				yield return mapMover.ZoomLerp(
					new Vector2((float)data.longitude, (float)data.latitude),
					GetAreaZoom(17f),
					offest);
			}
			else
			{
				yield return mapMover.ZoomLerp(
					new Vector2((float)data.longitude, (float)data.latitude),
					GetAreaZoom(17f),
					null);
			}
			
			// This wait has no timeout; if the area never appears in the spawner, the coroutine
			// stays here until it is stopped.
			yield return new WaitUntil(() => areaSpawner.Areas.ContainsKey(data.uuid));
			yield return null;
			Sysalin.Maps.MapGesturesController.Instance.Redraw();
			yield return null;
			
			if (offest)
			{
				yield return mapMover.ZoomLerp(
					areaSpawner.Areas[data.uuid].center,
					GetAreaZoom(areaSpawner.Areas[data.uuid].zoom),
					offest);
			}
			else
			{
				yield return mapMover.ZoomLerp(
					areaSpawner.Areas[data.uuid].center,
					GetAreaZoom(areaSpawner.Areas[data.uuid].zoom),
					null);
			}
		}

		/// <summary>
		/// Unlike Go, switches to area mode instead of cancelling edit mode, makes a single move,
		/// and finishes by selecting the area with the same offset and unlocking pan.
		/// </summary>
		public IEnumerator GoAndSelect(SysalinAreaList data, CanvasToScreenPosition offest = null)
		{
			areaInteraction.SetAreaMode();
			
			yield return null;
			
			if (areaInteraction.HasSelectedArea)
			{
				areaInteraction.Deselect();
				yield return new WaitForSeconds(0.1f);
			}
			
			yield return null;

			if (areaSpawner.Areas.ContainsKey(data.uuid))
			{
				if (offest)
				{
					yield return mapMover.ZoomLerp(
						areaSpawner.Areas[data.uuid].center,
						GetAreaZoom(areaSpawner.Areas[data.uuid].zoom),
						offest);
				}
				else
				{
					yield return mapMover.ZoomLerp(
						areaSpawner.Areas[data.uuid].center,
						GetAreaZoom(areaSpawner.Areas[data.uuid].zoom),
						null);
				}
			}
			else
			{
				if (offest)
				{
					yield return mapMover.ZoomLerp(
						new Vector2((float)data.longitude, (float)data.latitude),
						GetAreaZoom(17f),
						offest);
				}
				else
				{
					yield return mapMover.ZoomLerp(
						new Vector2((float)data.longitude, (float)data.latitude),
						GetAreaZoom(17f),
						null);
				}
			}
			
			yield return new WaitUntil(() => areaSpawner.Areas.ContainsKey(data.uuid));
			yield return null;
			Sysalin.Maps.MapGesturesController.Instance.Redraw();
			yield return null;
			yield return null;
			
			// Checked again after the wait frames, so selection and UnlockPan happen only while
			// the area is still in the spawner.
			if (areaSpawner.Areas.ContainsKey(data.uuid))
			{
				areaInteraction.SelectArea(areaSpawner.Areas[data.uuid], offest);
				Sysalin.Maps.MapGesturesController.Instance.UnlockPan();
			}
		}
		
		/// <summary>
		/// Picks the same target as Go, the spawned area's center and zoom or the list coordinates
		/// at 17, but hands it to ZoomToCluster in one call.
		/// </summary>
		private void GoToAreaInternal(SysalinAreaList data)
		{
			if (areaSpawner.Areas.ContainsKey(data.uuid))
			{
				mapMover.ZoomToCluster(areaSpawner.Areas[data.uuid].center,
					GetAreaZoom(areaSpawner.Areas[data.uuid].zoom));
			}
			else
			{
				mapMover.ZoomToCluster(new Vector2((float)data.longitude, (float)data.latitude), GetAreaZoom(17f));
			}
		}

		public void UpdateAndGoToArea(string uuid)
		{
			StartCoroutine(UpdateOrGoToArea(uuid));
		}

		private IEnumerator UpdateOrGoToArea(string uuid)
		{
			SysalinAreaList areaToGo = null;
			
			// If the uuid appears more than once, the last match is kept.
			foreach (var data in SysalinListAPI.dataList[ListMode.Area])
			{
				if (data is SysalinAreaList areaData)
				{
					if (areaData.uuid == uuid)
					{
						areaToGo = areaData;
					}
				}
			}
			
			yield return null;

			if (areaToGo != null)
			{
				GoToArea(areaToGo);
				yield break;
			}
			
			// When the area is not cached, shows the empty state and clears the view while page 1
			// is reloaded with 100 rows.
			empty.Show();
			mLoopListView.SetListItemCount(0, false);
			mLoopListView.RefreshAllShownItem();

			yield return SysalinListAPI.LoadAreasList(string.Empty,
				"create_ts",
				false,
				new List<string>() { SysalinAPI.DefaultUser?.uuid },
				new List<string>() { SysalinAPI.DefaultUser?.team },
				100,
				1,
				string.Empty);
			
			if (SysalinListAPI.dataList[ListMode.Area].Count > 0)
			{
				empty.Hide();
				foreach (var data in SysalinListAPI.dataList[ListMode.Area])
				{
					if (data is SysalinAreaList areaData)
					{
						if (areaData.uuid == uuid)
						{
							areaToGo = areaData;
						}
					}
				}
				
				// The count covers every cached entry, not only area entries, plus one.
				mLoopListView.SetListItemCount(SysalinListAPI.dataList[ListMode.Area].Count + 1, false);
				mLoopListView.RefreshAllShownItem();
			}

			// If the reload still holds no matching uuid, the map does not move.
			yield return null;
			if (areaToGo != null)
				GoToArea(areaToGo);
		}
	}
}

/*
 * Loads a kanban board of job, sales or service work from the server and shows it as columns of
 * draggable cards. Each open method resets the state and runs UpdateData on a route; the route
 * response supplies the model, command and swap URLs and any sub-boards. GetBoardDetails then
 * builds one column per server column, and GetBoardModel feeds the advanced filter popup. Picking
 * a sub-board, applying a filter or cancelling a status change all fetch the board again with the
 * current boardCode and FilterMap. A saved status goes through SwapCard, which also reloads.
 * JobCardDropArea is the drop target that puts a card in the slot nearest the pointer.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using SimpleJSON;
using Sysalin.UI.DragDrop;
using TMPro;
using UI.ActionsScreen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sysalin.JobBoard
{
	/// <summary>
	/// Drop target for job cards. While a card hovers, CanReceiveDrop moves _splinter to the slot
	/// nearest the pointer and shows the highlight. Pick, Drop and DropCanceled hide both again.
	/// </summary>
	public class JobCardDropArea : BaseDropContainer<JobCard>, IDropSupport<JobCard>
	{
		[SerializeField]
		private GameObject _splinter;

		[SerializeField]
		private GameObject _highlightObject;

		/// <summary>
		/// When false, CanReceiveDrop rejects every card and shows no indicator.
		/// </summary>
		[SerializeField]
		private bool _canReceiveItems = true;

		private RectTransform _rectTransform;

		protected override void Start()
		{
			base.Start();
			_rectTransform = GetComponent<RectTransform>();
		}

		public void AddJobCard(JobCard data)
		{
			AddToContainer(data);
		}

		private void ShowDropIndicator(int index)
		{
			_splinter.transform.SetSiblingIndex(index);
			_splinter.SetActive(value: true);
			_highlightObject.SetActive(value: true);
		}

		private void HideDropIndicator()
		{
			_splinter.SetActive(value: false);
			_highlightObject.SetActive(value: false);
		}

		/// <summary>
		/// Returning true has a side effect: the indicator is also placed at the index nearest the
		/// pointer and shown.
		/// </summary>
		public bool CanReceiveDrop(JobCard data, PointerEventData eventData)
		{
			if (!_canReceiveItems)
			{
				return false;
			}
			int nearestIndex = GetNearestIndex(eventData);
			ShowDropIndicator(nearestIndex);
			return true;
		}

		public void Pick(JobCard data, PointerEventData eventData)
		{
			// The second argument is true only when no pointer event is given. The card is
			// detached from this area before it leaves the container's list.
			data.SetCurrentDropContainer(null, eventData == null);
			RemoveFromContainer(data);
			HideDropIndicator();
		}

		public void Drop(JobCard data, PointerEventData eventData)
		{
			// With a pointer event the card goes to the slot nearest the pointer. Without one it
			// is appended as the last child.
			data.transform.SetParent(ContentArea);
			if (eventData != null)
			{
				int nearestIndex = GetNearestIndex(eventData);
				data.transform.SetSiblingIndex(nearestIndex);
			}
			else
			{
				data.transform.SetAsLastSibling();
			}
			data.SetCurrentDropContainer(this, eventData == null);
			AddToContainer(data);
			HideDropIndicator();
		}

		public void DropCanceled(JobCard data, PointerEventData eventData)
		{
			HideDropIndicator();
		}
	}
	public class JobsKanbanBoard : MonoBehaviour, IFilterActions, IStatusChanged
	{
		/// <summary>
		/// Decides what a card click opens and how columns are built. SalesBoard is the only type
		/// that builds columns with IsJobBoard(false).
		/// </summary>
		public enum BoardType
		{
			JobBoard,
			SalesBoard,
			ServiceBoard
		}

		[Header("Column")]
		[Space(10f)]
		[SerializeField]
		private JobBoardCardsContainer _boardColumnPrefab;

		[SerializeField]
		private RectTransform _boardColumnContainer;

		[SerializeField]
		private ScrollRect _horizontalScrollRect;

		[SerializeField]
		private RectTransform loader;

		[SerializeField]
		private TMP_Dropdown subboardDropdown;

		[SerializeField]
		private ChangeJobStatusPopup changeJobStatusPopup;

		[SerializeField]
		private AdvancedFilterPopup advancedFilterPopup;

		[SerializeField]
		private GameObject advancedFilterIcon;

		[SerializeField]
		private GameObject ChildScrollView;

		[Space(10f)]
		[SerializeField]
		private ActionScreen _actionScreen;

		private BoardType currentBoardType;

		private string RouteUrl;

		/// <summary>
		/// The three URLs come from the route response. An empty command URL means no board is
		/// fetched, and an empty model URL means no advanced filter.
		/// </summary>
		private string boardModelUrl;

		private string boardCmdUrl;

		private string boardSwapUrl;

		/// <summary>
		/// Code of the chosen sub-board. It is null after a reset and empty for the Default entry.
		/// </summary>
		private string boardCode;

		private string boardType;

		/// <summary>
		/// Filters from the advanced filter popup, where null means unfiltered. The map is sent
		/// with every board fetch and handed to each column.
		/// </summary>
		private Dictionary<string, string> FilterMap;

		public void openSalesBoard()
		{
			resetValues();
			RouteUrl = "modules/crm/salesboard_cmd.jsp?cmd=route&view=board";
			StartRouting(RouteUrl);
			// boardType is set after StartRouting and this still takes effect, because UpdateData
			// reads it only after its first yield on the route request.
			boardType = "";
			currentBoardType = BoardType.SalesBoard;
			base.gameObject.SetActive(value: true);
		}

		public void openJobBoard()
		{
			resetValues();
			RouteUrl = "modules/dispatch/board_cmd.jsp?cmd=route&view=board";
			StartRouting(RouteUrl);
			boardType = "";
			currentBoardType = BoardType.JobBoard;
			base.gameObject.SetActive(value: true);
		}

		public void openServiceBoard()
		{
			resetValues();
			// Service boards add boardType=service to the route and pass "service" with every
			// later board fetch.
			RouteUrl = "modules/dispatch/board_cmd.jsp?cmd=route&view=board&boardType=service";
			boardType = "service";
			StartRouting(RouteUrl);
			currentBoardType = BoardType.ServiceBoard;
			base.gameObject.SetActive(value: true);
		}

		private void resetValues()
		{
			boardModelUrl = null;
			boardCmdUrl = null;
			boardSwapUrl = null;
			boardCode = null;
			FilterMap = null;
			boardType = null;
			// boardCmdUrl is cleared before this line. If resetting the dropdown fires the
			// sub-board listener, the listener finds no command URL and starts no fetch.
			subboardDropdown.value = 0;
		}

		/// <summary>
		/// Hiding the board drops the URLs, the sub-board choice, the filters and the dropdown
		/// options, so the next open starts from a new route.
		/// </summary>
		private void OnDisable()
		{
			resetValues();
			advancedFilterPopup.OnClearFilter();
			subboardDropdown.options.Clear();
		}

		public void StartRouting(string route)
		{
			loader.gameObject.SetActive(value: true);
			ChildScrollView.SetActive(value: false);
			// A null or empty route starts no request.
			if (route != null && !route.Equals(""))
			{
				StartCoroutine(UpdateData(route));
			}
		}

		private IEnumerator UpdateData(string route)
		{
			// GetFrameworkBoard leaves its result in the static SysalinAPI.boardFrameworkData,
			// which is read once the request finishes.
			yield return SysalinAPI.GetFrameworkBoard(route);
			// Without a route result there is no board to load.
			if (SysalinAPI.boardFrameworkData == null)
			{
				yield break;
			}
			JSONNode routeData = SysalinAPI.boardFrameworkData;
			if (routeData != null)
			{
				Debug.Log("Success");
				BoardFramework boardFrameworkData = BoardFramework.Parse(routeData);
				// The dropdown is built before the URLs are stored. Its listener reads boardCmdUrl
				// only when the user picks an entry, and by then the URL is set.
				SetupSubboardDropdown(boardFrameworkData);
				boardModelUrl = boardFrameworkData.BoardUrl.ModelUrl;
				boardCmdUrl = boardFrameworkData.BoardUrl.CmdUrl;
				boardSwapUrl = boardFrameworkData.BoardUrl.SwapUrl;
				if (boardCmdUrl != null && !boardCmdUrl.Equals(""))
				{
					// Details and model load in separate coroutines at the same time. The details
					// load with an empty sub-board code, which is the Default entry.
					StartCoroutine(GetBoardDetails(boardCmdUrl, boardType, ""));
				}
				if (boardModelUrl != null && !boardModelUrl.Equals(""))
				{
					StartCoroutine(GetBoardModel(boardModelUrl));
				}
			}
			else
			{
				Debug.Log("Error");
			}
		}

		/// <summary>
		/// Entry 0 is "Default", so entry k maps to SubBoards[k - 1]. With sub-boards A and B,
		/// picking 2 sends B's code and picking 0 sends an empty code. Changing the sub-board
		/// clears the filters before fetching again. With no sub-boards the dropdown is hidden.
		/// </summary>
		private void SetupSubboardDropdown(BoardFramework boardFramework)
		{
			if (boardFramework.SubBoards != null && boardFramework.SubBoards.Count > 0)
			{
				List<string> list = new List<string>();
				subboardDropdown.gameObject.SetActive(value: true);
				subboardDropdown.options.Clear();
				list.Add("Default");
				foreach (SubBoardData subBoard in boardFramework.SubBoards)
				{
					list.Add(subBoard.Name);
				}
				subboardDropdown.AddOptions(list);
				// Old listeners are removed so a new route does not leave one bound to an earlier
				// board's sub-board list.
				subboardDropdown.onValueChanged.RemoveAllListeners();
				subboardDropdown.onValueChanged.AddListener(delegate(int pos)
				{
					Debug.Log("Selected Dropdown no. " + pos);
					boardCode = ((pos == 0) ? "" : boardFramework.SubBoards[pos - 1].Code);
					FilterMap = null;
					advancedFilterPopup.OnClearFilter();
					if (!string.IsNullOrEmpty(boardCmdUrl))
					{
						StartCoroutine(GetBoardDetails(boardCmdUrl, boardType, boardCode));
					}
				});
			}
			else
			{
				subboardDropdown.gameObject.SetActive(value: false);
			}
		}

		private IEnumerator GetBoardDetails(string boardUrl, string boardType, string subboardCode)
		{
			loader.gameObject.SetActive(value: true);
			ChildScrollView.SetActive(value: false);
			// FilterMap is read when this call runs, and the result arrives through the static
			// SysalinAPI.boardDetailsData.
			yield return SysalinAPI.GetBoardDetails(boardUrl, subboardCode, boardType, FilterMap);
			if (SysalinAPI.boardDetailsData == null)
			{
				yield break;
			}
			JSONNode response = SysalinAPI.boardDetailsData;
			if (response != null)
			{
				Debug.Log("Success");
				_boardColumnContainer.gameObject.SetActive(value: true);
				// Old columns are destroyed before new ones are added. Destroy takes effect at the
				// end of the frame, so both sets are children for the rest of this frame.
				ClearDataInTransform(_boardColumnContainer);
				SetupKanbanBoard(response);
			}
			else
			{
				Debug.Log("Error");
			}
		}

		private IEnumerator GetBoardModel(string boardModelUrl)
		{
			yield return SysalinAPI.GetBoardModel(boardModelUrl);
			if (SysalinAPI.boardModelData == null)
			{
				yield break;
			}
			JSONNode response = SysalinAPI.boardModelData;
			if (response != null)
			{
				Debug.Log("Success");
				// The filter icon appears only after a board model has loaded.
				advancedFilterIcon.SetActive(value: true);
				advancedFilterPopup.setData(this, response);
			}
			else
			{
				Debug.Log("Error");
			}
		}

		private IEnumerator SwapCard(string cardUuid, string status, Dictionary<string, string> detailsMap = null)
		{
			loader.gameObject.SetActive(value: true);
			ChildScrollView.SetActive(value: false);
			yield return SysalinAPI.SwapCardForBoard(boardSwapUrl, status, cardUuid, detailsMap);
			// The board is reloaded after the swap whatever the outcome, so the displayed status
			// matches the server's. It stays hidden until the new columns are set up: a column
			// loads its cards when it is first enabled, which must come after SetApiData.
			StartCoroutine(GetBoardDetails(boardCmdUrl, boardType, boardCode));
		}

		private void SetupKanbanBoard(JSONNode response)
		{
			// One column is created for each entry of the response's columns array, in array
			// order.
			foreach (JSONNode value in response["columns"].AsArray.Values)
			{
				JobBoardCardsContainer jobBoardCardsContainer = Object.Instantiate(_boardColumnPrefab, _boardColumnContainer);
				KanbanColumnData kanbanColumnData = KanbanColumnData.Parse(value);
				jobBoardCardsContainer.SetName(kanbanColumnData.Label);
				jobBoardCardsContainer.IsJobBoard(!(currentBoardType == BoardType.SalesBoard));
				jobBoardCardsContainer.SetJobCount(kanbanColumnData.Total);
				jobBoardCardsContainer.SetAdditionalInfo(kanbanColumnData.TotalGross.ToString(), kanbanColumnData.TotalKwh.ToString());
				jobBoardCardsContainer.setData(kanbanColumnData);
				jobBoardCardsContainer.SetParentScrollRect(_horizontalScrollRect);
				// Each column gets the current URLs, sub-board code and filters so it can fetch
				// its own cards.
				jobBoardCardsContainer.SetApiData(boardCmdUrl, boardType, boardCode, FilterMap);
				// Card clicks in any column come back here, and HandleCardClicked opens the action
				// screen for that card's uuid.
				jobBoardCardsContainer.OnCardClickedInColumn += HandleCardClicked;
				jobBoardCardsContainer.InitCardListView();
			}
			// The loader is hidden and the board shown only after every column is set up.
			loader.gameObject.SetActive(value: false);
			ChildScrollView.SetActive(value: true);
		}

		private void HandleCardClicked(string uuid)
		{
			// Sales cards open through ActionScreen.Show; job and service cards open through
			// ShowJob.
			switch (currentBoardType)
			{
			case BoardType.JobBoard:
				_actionScreen.ShowJob(uuid);
				break;
			case BoardType.SalesBoard:
				_actionScreen.Show(uuid);
				break;
			case BoardType.ServiceBoard:
				_actionScreen.ShowJob(uuid);
				break;
			}
		}

		private static void ClearDataInTransform(Transform transform)
		{
			// Destroy is deferred to the end of the frame, so destroying children while
			// enumerating them skips none.
			foreach (Transform item in transform)
			{
				Object.Destroy(item.gameObject);
			}
		}

		public void openAdvancedFilterPopup()
		{
			advancedFilterPopup.gameObject.SetActive(value: true);
		}

		public void OnFilterApply(Dictionary<string, string> filterMap)
		{
			Debug.Log("Filter Saved");
			// The map is kept for later fetches and passed to each new column. Choosing a
			// sub-board clears it.
			FilterMap = filterMap;
			StartCoroutine(GetBoardDetails(boardCmdUrl, boardType, boardCode));
		}

		/// <summary>
		/// A card dropped on another column: the user picks its new status among the column's
		/// statuses; a cancel reloads the board, which puts the card back where the server has it.
		/// </summary>
		public void OnCardDropped(string cardUuid, JobBoardCardsContainer column)
		{
			StartCoroutine(ChangeCardStatus(cardUuid, column.Data));
		}

		private IEnumerator ChangeCardStatus(string cardUuid, KanbanColumnData column)
		{
			List<string> statuses = new List<string>();
			// Status is a comma-separated list of codes. For example, "open, hold,,done " gives
			// open, hold and done: spaces are trimmed and blank entries dropped.
			foreach (string status in column.Status.Split(','))
			{
				if (!string.IsNullOrWhiteSpace(status))
				{
					statuses.Add(status.Trim());
				}
			}
			changeJobStatusPopup.gameObject.SetActive(value: true);
			changeJobStatusPopup.setData(cardUuid, statuses, this);
			changeJobStatusPopup.showHideViews(column.ShowDetails);
			changeJobStatusPopup.Open();
			// Waits until the popup reports a result. Only a cancel fetches the board again here;
			// after a save this coroutine does nothing more.
			yield return changeJobStatusPopup.WaitForPopupResult();
			if (!changeJobStatusPopup.IsSaveClicked())
			{
				StartCoroutine(GetBoardDetails(boardCmdUrl, boardType, boardCode));
			}
		}

		/// <summary>
		/// Sends the chosen status and any detail fields to the swap URL; SwapCard then reloads the
		/// board.
		/// </summary>
		public void OnCardStatusChanged(string cardUuid, string status, Dictionary<string, string> detailsMap)
		{
			StartCoroutine(SwapCard(cardUuid, status, detailsMap));
		}
	}
}

/*
 * Shows a three-level summary table of company, team and user rows for a chosen period, loaded
 * through SysalinAPI.GetCanvasSummary and built over several frames by a coroutine. The period
 * dropdown, the custom date picker, re-enabling the component and clicking a column header all go
 * through RunRebuild, which stops any running rebuild before starting the next. UpdateData
 * requests data, fills the column headers, then builds rows from three prefabs by ParamType 0, 1
 * and 2, attaches each team under its company and each user under its team, initialises the rows
 * and then shows them. SortRecordsBy repeats the row building from the cached response, ordering
 * each level by the clicked column. Theme changes recolour every row by its level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UIThemes;
using UI;
using API;

namespace Widgets
{
	public class Summary : MonoBehaviour
	{
		//dropdown
		[SerializeField] private Theme theme;
		[SerializeField] private CustomDate customDate;
		[SerializeField] private TMP_Dropdown periodDropdown;
		[SerializeField] private TMP_Text periodLabel;
		[SerializeField] private int periodDefaultId;
		[SerializeField] private List<DropDownOption> period;
		[SerializeField] private SummaryCanvasRow _canvasRowPrefab;
		[SerializeField] private SummaryCanvasRow _canvasRowPrefab1;
		[SerializeField] private SummaryCanvasRow _canvasRowPrefab2;
		[SerializeField] private RectTransform _canvasRowParent;
		[SerializeField] private TMP_Text[] _labels;
		[SerializeField] private GameObject _labelHolder;
		[SerializeField] private GameObject _dummyHolder;
		[SerializeField] private RectTransform _fixedColumnRect;
		[SerializeField] private GameObject[] _holders;
		[SerializeField] private GameObject loading;
		[SerializeField] private GameObject content;
		[SerializeField] private GameObject noData;
		[SerializeField] private Color companyColor;
		[SerializeField] private Color teamColor;
		[SerializeField] private Color userColor;
		/// <summary>
		/// Company rows keyed by ParamName, which team records name as their ParamParent;
		/// Dictionary.Add throws if two companies share a name.
		/// </summary>
		private Dictionary<string, SummaryCanvasRow> _rowsCompany;
		/// <summary>
		/// Team rows keyed by ParamTeamCode, which user records name as their ParamParent.
		/// </summary>
		private Dictionary<string, SummaryCanvasRow> _rowsTeams;
		private List<SummaryCanvasRow> _rowsUsers;
		/// <summary>
		/// Sort state: a click on a different column restarts at ascending, and repeated clicks on
		/// the same column alternate.
		/// </summary>
		private string _lastSortName = "";
		private bool _orderAsc = true;
		private bool _started = false;
		private bool _custom;
		/// <summary>
		/// Header whose hover behaviour the current sort has switched off; it is restored when
		/// another column is sorted or the data reloads.
		/// </summary>
		private ObjectHighlightOnHover _lastObjectHover = null;
		private Coroutine _rebuild;
		/// <summary>
		/// On the first enable Start has not run yet, so the flag skips the load here and Start
		/// performs it once the collections exist; later re-enables reload the data.
		/// </summary>
		private void OnEnable()
		{
			if(_started)
				RunRebuild(UpdateData());
			theme.OnChange += OnThemeChange;
		}

		private void OnDisable()
		{
			theme.OnChange -= OnThemeChange;
		}

		void Start()
		{
			periodDropdown.ClearOptions();
			var n = new List<string>();
			foreach (var option in period)
			{
				n.Add(option.label);
			}
			
			periodDropdown.AddOptions(n);
			periodDropdown.onValueChanged.AddListener(UpdateVals);
			periodDropdown.SetValueWithoutNotify(periodDefaultId);
			periodDropdown.placeholder.gameObject.SetActive(true);
			periodLabel.text = string.Empty;
			
			_rowsCompany = new Dictionary<string, SummaryCanvasRow>();
			_rowsTeams = new Dictionary<string, SummaryCanvasRow>();
			_rowsUsers = new List<SummaryCanvasRow>();
			_started = true;
			RunRebuild(UpdateData());
		}
		
		void Update()
		{
			// Each frame the real header row takes the dummy header's x position, keeping the
			// column labels over their columns when the dummy moves.
			_labelHolder.transform.position = new Vector3(_dummyHolder.transform.position.x, _labelHolder.transform.position.y, 0);
		}

		/// <summary>
		/// Resolves three colours of the given theme variation and repaints every existing row by
		/// its level; UpdateData calls this last, so newly built rows also get the active theme.
		/// </summary>
		private void OnThemeChange(VariationId id) 
		{
			var colors = theme.Colors;
			companyColor = colors.Get(id, colors.GetOption("UIElement.Base").Id);
			teamColor = colors.Get(id, colors.GetOption("UIElement.Light").Id);
			userColor = colors.Get(id, colors.GetOption("UIElement.Overlay").Id);
			
			
			foreach (var row in _rowsCompany.Values)
			{
				row.SetColor(companyColor);
			}
			
			foreach (var row in _rowsTeams.Values)
			{
				row.SetColor(teamColor);
			}
			
			foreach (var row in _rowsUsers)
			{
				row.SetColor(userColor);
			}
		}
		
		private void UpdateVals(int arg0)
		{
			periodLabel.text = string.Empty;
			// A custom period opens the date picker instead of loading. The dropdown is set to -1
			// without notification, which UpdateData reads as custom mode, and loading waits for
			// OnCustomDateSelected. Unsub runs on both confirm and cancel, so repeated custom
			// picks do not stack handlers.
			if (period[arg0].value.Contains("custom"))
			{
				customDate.ShowDate();
				customDate.OnDateSelected += OnCustomDateSelected;
				customDate.OnDateSelectCancel += Unsub;
				_custom = true;
				periodDropdown.SetValueWithoutNotify(-1);
			}
			else
			{
				_custom = false;
				RunRebuild(UpdateData());
			}
		}

		private void Unsub()
		{
			customDate.OnDateSelected -= OnCustomDateSelected;
			customDate.OnDateSelectCancel -= Unsub;
		}

		/// <summary>
		/// Every load and sort goes through here, so at most one rebuild coroutine runs; a stopped
		/// routine leaves its partly built rows, and the next routine destroys them.
		/// </summary>
		private void RunRebuild(IEnumerator routine)
		{
			if (_rebuild != null)
				StopCoroutine(_rebuild);
			_rebuild = StartCoroutine(routine);
		}

		private void OnCustomDateSelected()
		{
			var from = customDate.GetStartDate();
			var to = customDate.GetEndDate();
			// A single day shows one date; a range shows the start and end dates on two lines.
			if (from == to)
			{
				periodLabel.text = from;
			}
			else
			{
				periodLabel.text = from + "\n" + to;
			}
			Unsub();
			RunRebuild(UpdateData());
		}
		
		private IEnumerator UpdateData()
		{
			noData.SetActive(false);
			content.SetActive(false);
			_labelHolder.SetActive(false);
			loading.SetActive(true);
			
			// Waits until the API reports ready while the loading indicator stays visible.
			yield return new WaitUntil(() => SysalinAPI.IsReady);

			
			string periodValue;
			// In custom mode, the code uses the option whose value equals custom and falls back to
			// the first option if none matches.
			if (periodDropdown.value < 0)
			{
				var index = period.FindIndex(x => Utils.Helper.AreEqualStrings(x.value, "custom"));
				if (index < 0)
				{
					index = 0;
				}
				periodValue = period[index].value;
			}
			else
			{
				periodValue = period[periodDropdown.value].value;
			}
			
			// Dates are sent only for a custom range; preset periods send empty strings.
			if (_custom || periodDropdown.value < 0)
			{
				yield return API.SysalinAPI.GetCanvasSummary(periodValue, customDate.GetStartDate(), customDate.GetEndDate());
			}
			else
			{
				yield return API.SysalinAPI.GetCanvasSummary(periodValue, "", "");
			}
			// Cleared after each request; while the dropdown stays at -1 the chosen custom range
			// is still sent on later reloads.
			_custom = false;
			yield return null;

			// The response is read from SysalinAPI.canvas, and a null value ends the load with the
			// no-data panel.
			if (API.SysalinAPI.canvas == null)
			{
				loading.SetActive(false);
				noData.SetActive(true);
				yield break;
			}
			
			// A reload returns rows to name order, so the highlight on the sorted header is reset.
			if (_lastObjectHover != null)
			{
				_lastObjectHover.SetActive(true);
				_lastObjectHover.Normal();
				_lastObjectHover = null;
			}
			
			var canvasSummary = new CanvasSummaryData(API.SysalinAPI.canvas);
			
			var paramsNo = 0;
			// Header i shows column i, so the response must not have more columns than _labels and
			// _holders have entries. Each label's parent needs a Button. paramsNo ends as the
			// column count that is passed to every row.
			if (API.SysalinAPI.canvas.HasKey("columns"))
			{
				foreach (var column in API.SysalinAPI.canvas["columns"].AsArray)
				{
					_labels[paramsNo].text = column.Value;
					// A header hidden by an earlier, narrower response is shown again with its
					// dummy header.
					if (!_holders[paramsNo].activeSelf)
					{
						_holders[paramsNo].SetActive(true);
						_dummyHolder.transform.Find("Labels").GetChild(paramsNo).gameObject.SetActive(true);
					}
					var b = _labels[paramsNo].transform.parent.GetComponent<Button>();
					b.onClick.RemoveAllListeners();
					// Each header sorts by its own column name; old listeners are removed first,
					// so a reload does not add a second sort to the same button.
					b.onClick.AddListener(() => RunRebuild(SortRecordsBy(column.Value)));
					paramsNo++;
				}

				// Headers past the column count are hidden along with their dummy twins. For
				// example, 3 columns with 5 labels hides headers 3 and 4.
				if (paramsNo < _labels.Length)
				{
					for (var i = paramsNo; i < _labels.Length; i++)
					{
						_holders[i].SetActive(false);
						_dummyHolder.transform.Find("Labels").GetChild(i).gameObject.SetActive(false);
					}
				}
				_labelHolder.SetActive(true);
			}
			
			yield return null;

			if (API.SysalinAPI.canvas.HasKey("data"))
			{
				_rowsCompany.Clear();
				_rowsTeams.Clear();
				_rowsUsers.Clear();
			
				// Removes every previous row except the first child. Destroy is deferred to the
				// end of the frame, so iterating the children here stays valid.
				foreach (Transform child in _canvasRowParent)
				{
					if(child.GetSiblingIndex() > 0)
						Destroy(child.gameObject);
				}
				
				var index = 0;
				SummaryCanvasRow lastCompany = null;
				// Companies are ParamType 0 and are listed by name. Instantiation yields one frame
				// on rows 1, 51, 101 and so on to spread the work.
				var subset = canvasSummary.Data.Where(x => x.ParamType == 0);
				subset = subset.OrderBy(x => x.ParamName);
				
				foreach (var dataNode in subset)
				{
					var newRow = Instantiate(_canvasRowPrefab, _canvasRowParent);
					newRow.SetData(dataNode, paramsNo, index);
					newRow.SetColor(companyColor);
					newRow.FixLabel(_fixedColumnRect);
					lastCompany = newRow;
					if (index % 50 == 1)
						yield return null;
					_rowsCompany.Add(dataNode.ParamName, newRow);
					index++;
				}
				
				yield return null;
				
				
				var index1 = 0;
				// With exactly one company, every team goes under it regardless of its
				// ParamParent. Otherwise a team attaches to the company named by its ParamParent,
				// or to none if no such company exists, but it is still built and shown.
				var oneCompany = _rowsCompany.Count == 1;
				subset = canvasSummary.Data.Where(x => x.ParamType == 1);
				subset = subset.OrderBy(x => x.ParamName);
				
				foreach (var dataNode in subset)
				{
					var newRow = Instantiate(_canvasRowPrefab1, _canvasRowParent);
					newRow.SetData(dataNode, paramsNo, index1);
					newRow.SetColor(teamColor);
					newRow.FixLabel(_fixedColumnRect);
					_rowsTeams.Add(dataNode.ParamTeamCode, newRow);
					
					// Teams yield a frame on rows 1, 11, 21 and so on.
					if(index1 % 10 == 1)
						yield return null;
				
					if (oneCompany)
					{
						if (lastCompany)
						{
							lastCompany.SetChild(newRow);
						}
					}
					else if(_rowsCompany.ContainsKey(dataNode.ParamParent))
					{
						_rowsCompany[dataNode.ParamParent].SetChild(newRow);
					}

					index1++;
				}
				
				yield return null;
				
				var index2 = 0;
				subset = canvasSummary.Data.Where(x => x.ParamType == 2);
				subset = subset.OrderBy(x => x.ParamName);
				foreach (var dataNode in subset)
				{
					// A user whose ParamParent matches no team code is never built and is not
					// counted in index2.
					if (_rowsTeams.ContainsKey(dataNode.ParamParent))
					{
						var newRow = Instantiate(_canvasRowPrefab2, _canvasRowParent);
						newRow.SetData(dataNode, paramsNo, index2);
						newRow.SetColor(userColor);
						newRow.FixLabel(_fixedColumnRect);
						_rowsUsers.Add(newRow);
						if(index2 % 10 == 1)
							yield return null;
				
						_rowsTeams[dataNode.ParamParent].SetChild(newRow);
						index2++;
					}
				}
				
				// Only returns early when no rows at all were built, hiding loading in that case.
				if (index == 0 && index1 == 0 && index2 == 0)
				{
					loading.SetActive(false);
					noData.SetActive(true);
					yield break;
				}
				
				// Content is shown before the rows are initialised, with companies first, then
				// teams, then users, each a frame apart.
				content.SetActive(true);
				yield return null;

				foreach (var obj in _rowsCompany.Values)
				{
					obj.Init();
				}
				yield return null;

				foreach (var obj in _rowsTeams.Values)
				{
					obj.Init();
				}
				yield return null;

				foreach (var obj in _rowsUsers)
				{
					obj.Init();
				}
				yield return null;
				foreach (var t in _rowsCompany.Values)
				{
					t.TryHighlight(1);
				}
				yield return null;

				foreach (var t in _rowsTeams.Values)
				{
					t.TryHighlight(0);
				}
				yield return null;

				foreach (var t in _rowsUsers)
				{
					t.TryHighlight(0);
				}
				yield return null;

				// Activates every child of the row parent, including the kept first one, and
				// yields on the 1st, 11th, 21st child and so on.
				index = 0;
				foreach (var child in _canvasRowParent)
				{
					var row = (Transform) child;
					row.gameObject.SetActive(true);
					index++;
					if (index % 10 == 1)
						yield return null;
				}
			}
			else
			{
				noData.SetActive(true);
			}
			loading.SetActive(false);
			// Reapplies the active theme, which replaces the inspector colours for later sorts as
			// well.
			OnThemeChange(theme.ActiveVariationId);
		}

		/// <summary>
		/// Rebuilds the rows from the last response without a new request, ordering every level by
		/// column val. It repeats UpdateData's row building, so a change to one usually belongs in
		/// the other. It relies on a loaded canvas with columns; only UpdateData wires the header
		/// buttons.
		/// </summary>
		public IEnumerator SortRecordsBy(string val)
		{
			if (_lastSortName != val)
				_orderAsc = true;
				
			//button SetActive 
			ObjectHighlightOnHover newObject = null;
			// The header whose text equals val gets SetActive(false) and Highlight, and the
			// previously sorted header gets SetActive(true) and Normal.
			foreach (var obj in _labels)
			{
				if (obj.text == val)
				{
					newObject = obj.transform.parent.GetComponent<ObjectHighlightOnHover>();
					break;
				}
			}

			if (_lastObjectHover != null && newObject != _lastObjectHover)
			{
				_lastObjectHover.SetActive(true);
				_lastObjectHover.Normal();
			}

			if (newObject != null)
			{
				newObject.SetActive(false);
				newObject.Highlight();
			}

			_lastObjectHover = newObject;
			
			noData.SetActive(false);
			content.SetActive(false);
			loading.SetActive(true);
				
			var canvasSummary = new CanvasSummaryData(API.SysalinAPI.canvas);
			// The column count comes from the cached response, as in UpdateData.
			var paramsNo = API.SysalinAPI.canvas["columns"].AsArray.Count;
			if (API.SysalinAPI.canvas.HasKey("data"))
			{
				_rowsCompany.Clear();
				_rowsTeams.Clear();
				_rowsUsers.Clear();
			
				foreach (Transform child in _canvasRowParent)
				{
					if(child.GetSiblingIndex() > 0)
						Destroy(child.gameObject);
				}
				
				var index = 0;
				SummaryCanvasRow lastCompany = null;
				var subset = canvasSummary.Data.Where(x => x.ParamType == 0);
				// Each level is ordered by the column value instead of by name; teams and users
				// still attach to their parents after sorting.
				subset = GetSortedList(val, subset);

				foreach (var dataNode in subset)
				{
					var newRow = Instantiate(_canvasRowPrefab, _canvasRowParent);
					newRow.SetData(dataNode, paramsNo, index);
					newRow.SetColor(companyColor);
					newRow.FixLabel(_fixedColumnRect);
					lastCompany = newRow;
					if (index % 50 == 1)
						yield return null;
					_rowsCompany.Add(dataNode.ParamName, newRow);
					index++;
				}
				
				
				yield return null;
				
				
				var index1 = 0;
				var oneCompany = _rowsCompany.Count == 1;
				subset = canvasSummary.Data.Where(x => x.ParamType == 1);
				subset = GetSortedList(val, subset);
				
				foreach (var dataNode in subset)
				{
					var newRow = Instantiate(_canvasRowPrefab1, _canvasRowParent);
					newRow.SetData(dataNode, paramsNo, index1);
					newRow.SetColor(teamColor);
					newRow.FixLabel(_fixedColumnRect);
					_rowsTeams.Add(dataNode.ParamTeamCode, newRow);
					
					if(index1 % 10 == 1)
						yield return null;

					if (oneCompany)
					{
						if (lastCompany)
						{
							lastCompany.SetChild(newRow);
						}
					}
					else if(_rowsCompany.ContainsKey(dataNode.ParamParent))
					{
						_rowsCompany[dataNode.ParamParent].SetChild(newRow);
					}

					index1++;
				}
				
				yield return null;
				
				var index2 = 0;
				subset = canvasSummary.Data.Where(x => x.ParamType == 2);
				subset = GetSortedList(val, subset);
				
				foreach (var dataNode in subset)
				{
					if (_rowsTeams.ContainsKey(dataNode.ParamParent))
					{
						var newRow = Instantiate(_canvasRowPrefab2, _canvasRowParent);
						newRow.SetData(dataNode, paramsNo, index2);
						newRow.SetColor(userColor);
						newRow.FixLabel(_fixedColumnRect);
						_rowsUsers.Add(newRow);
						if(index2 % 10 == 1)
							yield return null;
						_rowsTeams[dataNode.ParamParent].SetChild(newRow);
						index2++;
					}
				}
				
				if (index == 0 && index1 == 0 && index2 == 0)
				{
					loading.SetActive(false);
					noData.SetActive(true);
					yield break;
				}
				
				content.SetActive(true);
				yield return null;

				foreach (var obj in _rowsCompany.Values)
				{
					obj.Init();
				}
				yield return null;

				foreach (var obj in _rowsTeams.Values)
				{
					obj.Init();
				}
				yield return null;

				foreach (var obj in _rowsUsers)
				{
					obj.Init();
				}
				yield return null;
				foreach (var t in _rowsCompany.Values)
				{
					t.TryHighlight(1);
				}
				yield return null;

				foreach (var t in _rowsTeams.Values)
				{
					t.TryHighlight(0);
				}
				yield return null;

				foreach (var t in _rowsUsers)
				{
					t.TryHighlight(0);
				}
				yield return null;

				index = 0;
				foreach (var child in _canvasRowParent)
				{
					var row = (Transform) child;
					row.gameObject.SetActive(true);
					index++;
					if (index % 10 == 1)
						yield return null;
				}
			}
			else
			{
				noData.SetActive(true);
			}
			loading.SetActive(false);
			
			// Sets the direction for the next click on the same column. For example, a first click
			// on A sorts ascending and leaves descending for the next click on A, while a click on
			// B resets to ascending. The no-rows exit and a stop by RunRebuild both skip this
			// flip.
			_orderAsc = !_orderAsc;
			_lastSortName = val;
		}

		/// <summary>
		/// Orders lazily by each record's Values entry for sortName, so every record must have that
		/// key; OrderBy keeps records with equal values in their input order.
		/// </summary>
		private IEnumerable<RecordData> GetSortedList(string sortName, IEnumerable<RecordData> subset)
		{
			if (_orderAsc)
			{
				subset = subset.OrderBy(x => x.Values[sortName].GetValue());
			}
			else
			{
				subset = subset.OrderByDescending(x => x.Values[sortName].GetValue());
			}

			return subset;
		}
		
		private static bool HasAnyPositiveValues(JSONNode dataNode)
		{
			var anyCalc = false;
			foreach (var param in dataNode["values"].AsArray)
			{
				if (float.TryParse(param.Value["value"].Value.Replace("%", ""), out var num) && num > 0)
				{
					anyCalc = true;
					break;
				}
			}
			
			if (!anyCalc)
			{
				return true;
			}

			return false;
		}
	}
}

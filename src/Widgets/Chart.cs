/*
 * Shows a table of per-user chart counts for a chosen period. Start fills the period dropdown and
 * listens for the user picker closing. It then waits for the API and builds the selection from the
 * default user plus saved uuids that are still in SysalinAPI.users. Period changes, custom dates,
 * new selections and re-enabling all go through LoadUsers. LoadUsers stops any running load first,
 * so only the newest request fills the table. LoadChart rebuilds a header row and one row per
 * user, always puts the default user first without a remove button, and saves selection changes to
 * PlayerPrefs under "usersChart".
 */
using System.Collections;
using System.Collections.Generic;
using API;
using SimpleJSON;
using TMPro;
using UI;
using UnityEngine;
using Utils;

namespace Widgets
{
    public class Chart : MonoBehaviour
    {
        [SerializeField] private CustomDate customDate;
        [SerializeField] private TMP_Text periodLabel;
        [SerializeField] private TMP_Dropdown periodDropdown;
        [SerializeField] private int periodDefaultId;
        [SerializeField] private List<DropDownOption> period;
        [SerializeField] private ChartElement labels;
        [SerializeField] private ChartElement userPrefab;
        [SerializeField] private Transform userContent;
        [SerializeField] private GameObject empty;
        [SerializeField] private GameObject loading;
        [SerializeField] private UserMultiPicker users;
        

        private List<string> _selectedUsers;

        private bool _started;
        private bool _custom;
        private Coroutine _loadRoutine;

        private IEnumerator Start()
        {
            //======dropdown
            periodDropdown.ClearOptions();

            var optionLabels = new List<string>();
            foreach (var option in period)
            {
                optionLabels.Add(option.label);
            }

            periodDropdown.AddOptions(optionLabels);
            periodDropdown.onValueChanged.AddListener(UpdateVals);
            // Sets the default period without firing UpdateVals, so no load starts before the API
            // is ready.
            periodDropdown.SetValueWithoutNotify(periodDefaultId);
            periodDropdown.placeholder.gameObject.SetActive(true);
            periodLabel.text = string.Empty;

            users.OnSelectionClose += UpdateSelection;

            yield return new WaitUntil(() => SysalinAPI.IsReady);
            // UpdateSelection may already have filled the list if the picker closed before the API
            // became ready.
            if (_selectedUsers == null)
            {
                _selectedUsers = new List<string>();
                _selectedUsers.Add(SysalinAPI.DefaultUser.uuid);
            }

            if (PlayerPrefs.HasKey("usersChart"))
            {
                foreach (var user in JSON.Parse(PlayerPrefs.GetString("usersChart")).AsArray.Values)
                {
                    // Skips duplicates and saved uuids that no longer match a known user.
                    if (!_selectedUsers.Contains(user.Value) && SysalinAPI.users.ContainsKey(user.Value))
                    {
                        _selectedUsers.Add(user.Value);
                    }
                }
            }

            LoadUsers(_selectedUsers);
            // OnEnable checks this flag so that the first enable, which comes before Start
            // finishes, does not start a load.
            _started = true;
        }

        private void OnEnable()
        {
            if (_started)
            {
                LoadUsers(_selectedUsers);
            }
        }

        /// <summary>
        /// The default user always comes first, followed by whatever the picker returned; the new
        /// list replaces the old one and is saved.
        /// </summary>
        private void UpdateSelection(List<string> newUsers)
        {
            if(_selectedUsers==null)
                _selectedUsers = new List<string>();
            
            _selectedUsers.Clear();
            _selectedUsers.Add(SysalinAPI.DefaultUser.uuid);
            _selectedUsers.AddRange(newUsers);
            LoadUsers(_selectedUsers);
            SaveUsers();
        }

        public void OpenUserSelection()
        {
            users.Open(_selectedUsers, UserMultiPicker.DisplayType.UsersOnly);
        }

        private void UpdateVals(int arg0)
        {
            periodLabel.text = string.Empty;
            
            // Choosing a custom option opens the date picker and waits for a choice. The dropdown
            // is set to -1 without notifying, which marks custom mode for LoadChart. Cancelling
            // only unsubscribes and leaves the dropdown at -1.
            if (period[arg0].value.Contains("custom"))
            {
                customDate.ShowDate();
                customDate.OnDateSelected += OnCustomDateSelected;
                customDate.OnDateSelectCancel += Unsub;
                _custom = true;
                periodDropdown.SetValueWithoutNotify(-1);
                return;
            }

            _custom = false;
            LoadUsers(_selectedUsers);
        }

        private void Unsub()
        {
            customDate.OnDateSelected -= OnCustomDateSelected;
            customDate.OnDateSelectCancel -= Unsub;
        }

        private void OnCustomDateSelected()
        {
            var start = customDate.GetStartDate();
            var end = customDate.GetEndDate();
            
            // Equal start and end dates show as a single line.
            if (start == end)
            {
                periodLabel.text = start;
            }
            else
            {
                periodLabel.text = start + "\n" + end;
            }
            
            Unsub();
            LoadUsers(_selectedUsers);
        }

        private void LoadUsers(List<string> list)
        {
            // A coroutine cannot start on an inactive object; OnEnable reloads once the object is
            // active again.
            if (gameObject.activeInHierarchy)
            {
                if (_loadRoutine != null) StopCoroutine(_loadRoutine);
                _loadRoutine = StartCoroutine(LoadChart(list));
            }
        }

        private IEnumerator LoadChart(List<string> list)
        {
            // Old rows are destroyed before the new request.
            foreach (Transform child in userContent)
            {
                Destroy(child.gameObject);
            }

            loading.SetActive(true);
            empty.SetActive(false);
            
            string val;

            // A value of -1 means a custom range. The option whose value equals "custom" is used,
            // or index 0 if there is none.
            if (periodDropdown.value < 0)
            {
                var id = period.FindIndex(x => x.value.AreEqualStrings("custom"));
                if (id < 0) id = 0;
                val = period[id].value;
            }
            else
            {
                val = period[periodDropdown.value].value;
            }

            if (_custom || periodDropdown.value < 0)
            {
                
                yield return SysalinAPI.LoadChart(val, customDate.GetStartDate(), customDate.GetEndDate(), list);
            }
            else
            {
                yield return SysalinAPI.LoadChart(val, null, null, list);
            }

            // Reset after every load; while the dropdown stays at -1 the chosen custom range is
            // still used on later loads.
            _custom = false;
            loading.SetActive(false);

            // A null response shows the empty state and leaves the table cleared.
            if (SysalinAPI.chartData.IsNull)
            {
                Debug.Log(SysalinAPI.chartData);
                empty.SetActive(true);
                yield break;
            }

            var displayData = new List<string>();
            // Column names are both the header labels and the keys used to read each user's
            // counts.
            if (SysalinAPI.chartData["columns"].AsArray.Count > 0)
            {
                foreach (var column in SysalinAPI.chartData["columns"].AsArray)
                {
                    displayData.Add(column.Value.Value);
                }

                labels.SetData(displayData);
                empty.SetActive(false);
            }
            else
            {
                empty.SetActive(true);
                yield break;
            }

            // Each entry maps a user uuid to that user's counts keyed by column.
            foreach (var user in SysalinAPI.chartData["userCounts"])
            {
                var tableUser = Instantiate(userPrefab, userContent);

                tableUser.SetData(user.Key, user.Value, displayData);

                // A local copy keeps each button's closure bound to its own row.
                var id = user.Key;
                if (id == SysalinAPI.DefaultUser.uuid)
                {
                    tableUser.removeButton.gameObject.SetActive(false);
                    tableUser.transform.SetAsFirstSibling();
                }
                else
                {
                    tableUser.removeButton.onClick.AddListener(() => { Remove(id, tableUser);});
                }
            }
        }

        /// <summary>
        /// Removes the user from the selection and from storage and destroys only that row, without
        /// reloading the chart.
        /// </summary>
        public void Remove(string uuid, ChartElement chartElement)
        {
            _selectedUsers.Remove(uuid);
            SaveUsers();
            Destroy(chartElement.gameObject);
        }

        /// <summary>
        /// Stores the selection as a JSON array string, which Start reads back on the next run.
        /// </summary>
        private void SaveUsers()
        {
            var array = new JSONArray();

            foreach (var uuid in _selectedUsers)
            {
                array.Add(uuid);
            }
            
            PlayerPrefs.SetString("usersChart", array.ToString());
        }
    }
}

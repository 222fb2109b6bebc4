/*
 * Shows the status history of one pin in a window. Open activates the object, shows the window and
 * starts LoadPinHistory, which keeps a loading indicator up around SysalinPinAPI.GetPinHistory.
 * The callback parses each element of the response's "data" array into PinHistoryData with
 * JsonUtility and renders the list. Rows come from a pool of PinHistoryItem instances that grows
 * as needed and is reused on later opens, while _activeItemCard records which rows Close must
 * hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PinHistoryController : MonoBehaviour
    {
        [SerializeField] private GameObject loadingUI;
        [SerializeField] private GameObject noDataUI;

        [Space] [SerializeField] private UiShowUpEffectBase pinHistoryUI;

        [SerializeField] private PinHistoryItem pinHistoryItemPrefab;

        [SerializeField] private RectTransform itemHolder;

        [SerializeField] private TMPro.TextMeshProUGUI subtitleTxt;

        private List<PinHistoryData> _pinHistoryData;

        /// <summary>
        /// Every row created so far, in order; slot i is reused for the i-th entry on later opens.
        /// </summary>
        private List<PinHistoryItem> _itemCardPool;
        /// <summary>
        /// Rows shown since the last Close; Close hides them and empties the list.
        /// </summary>
        private List<PinHistoryItem> _activeItemCard;

        void Awake()
        {
            _itemCardPool = new List<PinHistoryItem>();
            _activeItemCard = new List<PinHistoryItem>();
        }


        public void Open(string pinId)
        {
            gameObject.SetActive(true);
            StartCoroutine(LoadPinHistory(pinId));

            pinHistoryUI.Show();
        }

        public void Close()
        {
            foreach (PinHistoryItem item in _activeItemCard)
            {
                item.gameObject.SetActive(false);
            }

            _activeItemCard.Clear();

            pinHistoryUI.Hide();


            if (noDataUI.activeSelf) noDataUI.SetActive(false);

            gameObject.SetActive(false);
        }

        private IEnumerator LoadPinHistory(string uuid)
        {
            loadingUI.SetActive(true);
            yield return StartCoroutine(SysalinPinAPI.GetPinHistory(uuid, PinHistoryCallback));
            loadingUI.SetActive(false);
        }

        private void PinHistoryCallback(SimpleJSON.JSONNode data)
        {
            // A null response renders nothing, not even the no-data view.
            if (data == null) return;

            _pinHistoryData = new List<PinHistoryData>();
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> arrayNodes in data["data"].AsArray)
            {
                // Each element is written back to a JSON string so JsonUtility can map fields by
                // name; an element it maps to null is dropped.
                PinHistoryData res = JsonUtility.FromJson<PinHistoryData>(arrayNodes.Value.ToString());
                if (res != null) _pinHistoryData.Add(res);
            }

            ShowHistory(_pinHistoryData);
        }

        public void ShowHistory(List<PinHistoryData> historyList)
        {
            if (historyList == null || historyList.Count == 0)
            {
                noDataUI.SetActive(true);
                return;
            }

            // Walks the larger of data and pool: 3 entries with 5 pooled rows fill rows 0-2 and
            // hide 3-4, while 7 entries with 5 pooled reuse all 5 and instantiate 2 more.
            int length = Mathf.Max(historyList.Count, _itemCardPool.Count);
            for (int i = 0; i < length; ++i)
            {
                if (i < historyList.Count)
                {
                    PinHistoryData data = historyList[i];
                    if (i < _itemCardPool.Count)
                    {
                        SetItem(_itemCardPool[i], data);
                    }
                    else
                    {
                        PinHistoryItem newItem = SetItem(null, data);
                        _itemCardPool.Add(newItem);
                    }
                }
                else
                {
                    _itemCardPool[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Instantiates under itemHolder when item is null, then binds, shows and records the row
        /// as active; adding new rows to the pool is left to the caller.
        /// </summary>
        private PinHistoryItem SetItem(PinHistoryItem item, PinHistoryData data)
        {
            if (item == null)
            {
                item = Instantiate(pinHistoryItemPrefab, itemHolder);
            }

            item.SetData(data);
            item.gameObject.SetActive(true);
            _activeItemCard.Add(item);
            return item;
        }
    }

    /// <summary>
    /// Field names match the JSON keys, and JsonUtility fills only fields of a Serializable class.
    /// </summary>
    [Serializable]
    public class PinHistoryData
    {
        public string uuid;
        public string canvasser_name;
        public string status;
        public string status2;
        public string distance;
        public string create_ts;
    }
}

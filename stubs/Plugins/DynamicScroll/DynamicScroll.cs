// Stand-in of DynamicScroll (namespace dynamicscroll): a recycling scroll list. A fixed pool of row objects is
// instantiated from the reference object under the scroll's content and bound to a window of the data list through
// DynamicScrollObject<T>.UpdateScrollObject(item, index); the window follows the scroll's vertical position.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace dynamicscroll
{
    public class DynamicScrollRect : ScrollRect
    {
    }

    public class DynamicScrollObject<T> : MonoBehaviour
    {
        public int CurrentIndex { get; set; }
        public bool IsCentralized { get; set; }
        public float CurrentHeight => (transform as RectTransform) != null ? ((RectTransform)transform).sizeDelta.y : 0f;

        public virtual void UpdateScrollObject(T item, int index)
        {
            CurrentIndex = index;
        }
    }

    public class DynamicScroll<T, TObject> where TObject : DynamicScrollObject<T>
    {
        public const int DefaultPoolSize = 10;
        public float spacing = 15f;
        public DynamicScrollRect ScrollRect { get; private set; }
        public List<T> RawDataList { get; private set; } = new List<T>();
        public List<TObject> objectPool = new List<TObject>();
        int _first;

        public void Initiate(DynamicScrollRect scrollRect, IList<T> infoList, int startIndex, GameObject objReference, bool createMoreIfNeeded = true, int? forceAmount = null)
        {
            ScrollRect = scrollRect;
            var parent = scrollRect.content != null ? (Transform)scrollRect.content : scrollRect.transform;
            int amount = forceAmount ?? DefaultPoolSize;
            for (int i = 0; i < amount; i++)
            {
                var go = Object.Instantiate(objReference, parent);
                go.name = objReference.name + " " + i;
                objectPool.Add(go.GetComponent<TObject>());
            }
            scrollRect.onValueChanged.AddListener(OnScroll);
            ChangeList(infoList, startIndex, true);
        }

        public void ChangeList(IList<T> infoList, int startIndex = -1, bool resetContent = false)
        {
            RawDataList = new List<T>(infoList);
            if (startIndex >= 0) _first = startIndex;
            Bind();
        }

        public TObject GetCentralizedObject()
        {
            var shown = objectPool.FindAll(o => o != null && o.gameObject.activeSelf);
            if (shown.Count == 0) return objectPool.Count > 0 ? objectPool[0] : null;
            return shown[shown.Count / 2];
        }

        void OnScroll(Vector2 position)
        {
            int maxFirst = Mathf.Max(0, RawDataList.Count - objectPool.Count);
            int first = Mathf.Clamp(Mathf.RoundToInt((1f - position.y) * maxFirst), 0, maxFirst);
            if (first == _first) return;
            _first = first;
            Bind();
        }

        void Bind()
        {
            _first = Mathf.Clamp(_first, 0, Mathf.Max(0, RawDataList.Count - objectPool.Count));
            float y = 0;
            for (int i = 0; i < objectPool.Count; i++)
            {
                var obj = objectPool[i];
                if (obj == null) continue;
                int index = _first + i;
                bool show = index < RawDataList.Count;
                obj.gameObject.SetActive(show);
                if (!show) continue;
                obj.UpdateScrollObject(RawDataList[index], index);
                if (obj.transform is RectTransform rt)
                {
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -y);
                    y += rt.sizeDelta.y + spacing;
                }
            }
        }
    }
}

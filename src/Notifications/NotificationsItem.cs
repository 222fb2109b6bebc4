/*
 * Displays one notification row and keeps its height in step with its message text. SetData stores
 * the notification and shows the unread highlight, message and date. SetSizeChange records the
 * row's index and list view so later height changes can be reported there. Until SetSizeChange has
 * supplied a list, RefreshSize does nothing.
 */
using API;
using SuperScrollView;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Notifications
{
    public class NotificationsItem : MonoBehaviour
    {
        [SerializeField] private GameObject highlightObj;
        [SerializeField] private RectTransform _text;
        [SerializeField] private RectTransform _textThis;
        [SerializeField] private TMP_Text message;
        [SerializeField] private TMP_Text date;
        public Image image;
        public Button deleteBtn;
        public Button readBtn;
        public Button onRowClick;
        public SysalinNotification Data { get; private set; }
        private LoopListView2 _list;
        private int _index;

        public DragEventHelperScript draggableItem;

        public void SetData(SysalinNotification notification)
        {
            Data = notification;
            SetRead(Data.readFlag);
            message.text = Data.description;
            // Dates in or before 1990, such as an unset DateTime with year 1, show "No date".
            date.text = notification.createTime.Year > 1990 ?  Helper.FormatDateWithTime(Data.createTime) : "No date";
            RefreshSize();
        }

        public void SetRead(bool isRead)
        { 
            Data.readFlag = isRead;
            highlightObj.SetActive(!Data.readFlag);
        }

        public void SetSizeChange(int index, LoopListView2 mLoopListView)
        {
            _list = mLoopListView;
            _index = index;
            _list.OnItemSizeChanged(_index);

            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(SizeChanged());
            }
        }

        /// <summary>
        /// Посекольку данный итем использует, высчитывемый размер текста, для того чтобы правильно расчитать конечный рамер итема
        /// </summary>
        private void OnEnable()
        {
            if (_index < 0 || !_list)
            {
                return;
            }

            StartCoroutine(SizeChanged());
        }

        private IEnumerator SizeChanged()
        {
            // Waits two frames before comparing heights, after layout has had a chance to resize
            // the text for its new content.
            yield return null;
            yield return null;
            RefreshSize();
        }

        private void RefreshSize()
        {
            if (_index < 0 || !_list)
            {
                return;
            }

            // Heights within 0.001 count as equal, so the list is told to re-layout only on a real
            // change. Only the height is copied; the width stays as it is.
            if (Mathf.Abs(_textThis.sizeDelta.y - _text.sizeDelta.y) > 0.001f)
            {
                _textThis.sizeDelta = new Vector2(_textThis.sizeDelta.x, _text.sizeDelta.y);
                _list.OnItemSizeChanged(_index);
            }
        }

    }
}

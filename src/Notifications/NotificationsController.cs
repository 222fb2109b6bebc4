/*
 * Runs the paged notifications list on top of PullToUpdateList, using the static
 * SysalinNotificationsAPI as the store of notifications, counts and totals. Loads go through
 * TryLoadPage, which runs one UpdateNotificationsRoutine at a time. When the API raises
 * onListRecieved, LoadNotifications copies the whole dictionary into _data, newest first, and
 * FillData binds rows as they are shown. Clicks, swipes and buttons mark rows read, delete them,
 * or open the referenced area, task, competition or customer. Reads and deletes change the local
 * dictionary, unread count and rows first, then call the API.
 */
using API;
using Orientation;
using Sysalin.AppNavigation;
using Sysalin.UI.Animations;
using SuperScrollView;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UI;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Widgets;

namespace Notifications
{
    public class NotificationsController : PullToUpdateList
    {
        [SerializeField] private List<SpriteId> icons;
        [SerializeField] private TMP_Text numberOfNotificatons;
        [SerializeField] private UiShowUpEffectBase noNotificationsText;
        [SerializeField] private TMP_Text notificationLabelText;
        [SerializeField] private ActionScreenLoader actionScreenNotification;
        [SerializeField] private MyAreasWidget myAreasWidget;
        [SerializeField] private NotificationSwipeController swipeController;
        [SerializeField] private FirebaseInit firebaseInit;
        [SerializeField] private TasksDetailVC tasksDetailVC;
        [SerializeField] private UIModalTweenerController _uiModalTweenerController;
        /// <summary>
        /// Number of notifications requested per page; it is also the divisor for the page count.
        /// </summary>
        [SerializeField] private int pageSize = 40;
        private bool _isLeftSwipe;
        private bool _isRunnung;
        private Coroutine _loadRoutine;



        /// <summary>
        /// The list handler is attached first, so any list that arrives during the waits below is
        /// already shown.
        /// </summary>
        private IEnumerator Start()
        {
            SysalinNotificationsAPI.onListRecieved += LoadNotifications;
            base.Start();
            UpadteCount();
            // The list view is reset only once the API reports ready. A one-second wait then comes
            // before the push subscription for the default user's uuid and the first page load.
            yield return new WaitUntil(() => SysalinAPI.IsReady);
            mLoopListView.ResetListView();
            mLoopListView.RefreshAllShownItem();
            yield return new WaitForSeconds(1);

            firebaseInit.SubscribeTo(SysalinAPI.DefaultUser.uuid);
            UpdateNotifications();
        }

        /// <summary>
        /// These handlers are attached on each enable and removed in OnDisable, so each is attached
        /// once while the object is active.
        /// </summary>
        private void OnEnable()
        {
            swipeController.OnLeftSwipe += OnLeftSwipe;
            swipeController.OnRightSwipe += OnRightSwipe;
            swipeController.OnClick += OnClick;
            OrientationManager.OnOrientationChangeDealyed += OnOrientationChange;
        }

        private void OnClick(GameObject item)
        {
            NotificationsItem itemScript = item.GetComponent<DragEventHelperScript>().parentPrefab.GetComponent<NotificationsItem>();
            OnRowClick(itemScript.Data.Uuid);
        }

        private void OnDisable()
        {
            swipeController.OnLeftSwipe -= OnLeftSwipe;
            swipeController.OnRightSwipe -= OnRightSwipe;
            swipeController.OnClick -= OnClick;
            OrientationManager.OnOrientationChangeDealyed -= OnOrientationChange;
            _isRunnung = false;
        }

        private void OnOrientationChange(OrientationType type)
        {
            // Resets and refreshes the list so the rows are laid out again for the new
            // orientation.
            mLoopListView.ResetListView();
            mLoopListView.RefreshAllShownItem();
        }

        public void DealyedUpdate()
        {
            StartCoroutine(DealyedUpdateRoutine());
        }

        private IEnumerator DealyedUpdateRoutine()
        {
            yield return new WaitForSeconds(0.1f);
            mLoopListView.RefreshAllShownItem();
        }

        private void OnDestroy()
        {
            SysalinNotificationsAPI.onListRecieved -= LoadNotifications;
        }

        #region UI 

        public void Open()
        {
            _uiModalTweenerController.Open();
            UpdateNotifications();
        }

        public void Close()
        {
            _uiModalTweenerController.Close();
        }

        #endregion


        private void LoadNotifications()
        {
            // Takes every notification in the dictionary, not only the last page, sorted by
            // createTime with the newest first. _data is cleared first so it mirrors the
            // dictionary.
            List<SysalinNotification> orderedNotifications = SysalinNotificationsAPI.notifications.Values.OrderByDescending(d => d.createTime).ToList();
            _data.Clear();
            _data.AddRange(orderedNotifications);

            // The page count rounds up, so a total of 95 with a page size of 40 gives 3.
            UpdateDataList((SysalinNotificationsAPI.totalCount + pageSize - 1) / pageSize);
            UpadteCount();
        }

        protected override LoopListViewItem2 FillData(LoopListViewItem2 item, IScrollBase itemData, int index)
        {
            // Entries of any other type get no row.
            if (itemData is not SysalinNotification notification)
            {
                return null;
            }

            // The row comes from the list view by prefab name and can still hold handlers from an
            // earlier notification, so each button's listeners are cleared before binding.
            item = mLoopListView.NewListViewItem("NotificationsItemPrefab 1");
            var itemScript = item.GetComponent<NotificationsItem>();
            itemScript.SetData(notification);

            // The icon is looked up from typeCode, or from the description when typeCode is blank.
            if (string.IsNullOrWhiteSpace(notification.typeCode))
            {
                itemScript.image.sprite = LoadSprite(notification.description);
            }
            else
            {
                itemScript.image.sprite = LoadSprite(notification.typeCode);
            }

            // Gives the row its index and list so it can report height changes once its text lays
            // out.
            itemScript.SetSizeChange(index, mLoopListView);
            itemScript.readBtn.onClick.RemoveAllListeners();
            itemScript.readBtn.onClick.AddListener(() => { MarkAsRead(notification.Uuid); });

            itemScript.deleteBtn.onClick.RemoveAllListeners();
            itemScript.deleteBtn.onClick.AddListener(() => { DeleteNotification(notification.Uuid); });

            itemScript.onRowClick.onClick.RemoveAllListeners();
            itemScript.onRowClick.onClick.AddListener(() => OnRowClick(notification.Uuid));

            swipeController.DragEventHelperInit(itemScript.draggableItem);
            AdditionalOptionsButtonInit(itemScript);
            SwitchIconOnNotificationRead(itemScript, notification);

            return item;
        }

        public void UpdateNotifications()
        {
            TryLoadPage();
        }

        protected override void TryLoadPage()
        {
            // While a load runs, further requests are dropped rather than queued.
            if (_isRunnung)
            {
                return;
            }

            // Stops only a previous page load; pending delayed refreshes, deletes and
            // mark-as-read calls keep running.
            if (_loadRoutine != null)
            {
                StopCoroutine(_loadRoutine);
            }
            _loadRoutine = StartCoroutine(UpdateNotificationsRoutine());
        }

        public IEnumerator UpdateNotificationsRoutine()
        {
            // The flag is cleared at the end, or in OnDisable if this coroutine is stopped midway
            // by the object being disabled.
            _isRunnung = true;

            // The unread count is fetched before the page. This routine does not read the page
            // itself; _data is filled by LoadNotifications when onListRecieved fires.
            yield return SysalinNotificationsAPI.GetNotificationsCount();
            yield return SysalinNotificationsAPI.GetNotifications(_currentPage, pageSize);
            yield return null;

            // Only the first page resets the list view; later pages just refresh the rows already
            // shown.
            if (_currentPage == 1)
            {
                mLoopListView.ResetListView();
            }

            mLoopListView.RefreshAllShownItem();
            _isRunnung = false;
        }

        public Sprite LoadSprite(string text)
        {
            // Picks the first icon whose id appears in the text in any letter case, so an id of
            // "task" matches "NewTaskAssigned". With no match the first icon is used, so the list
            // must not be empty.
            SpriteId sprite = icons.FirstOrDefault(i => text.Contains(i.id, System.StringComparison.InvariantCultureIgnoreCase));

            if (sprite != null)
            {
                return sprite.icon;
            }

            return icons[0].icon;
        }

        private void UpadteCount()
        {
            // With a count of zero the empty text shows and the badge hides. The number is still
            // written to both labels and to the navigation bar.
            if (SysalinNotificationsAPI.notificationsCount == 0)
            {
                noNotificationsText.Show();
                numberOfNotificatons.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                noNotificationsText.Hide();
                numberOfNotificatons.transform.parent.gameObject.SetActive(true);
            }

            numberOfNotificatons.text = SysalinNotificationsAPI.notificationsCount.ToString();
            notificationLabelText.text = SysalinNotificationsAPI.notificationsCount.ToString();
            NavigationController.Instance.SetNotificationCount(SysalinNotificationsAPI.notificationsCount);
        }

        private void DeleteNotification(string uuid)
        {
            // Deleting with the row button asks for confirmation first; swipes call DeleteInternal
            // directly and skip it.
            Confirmation.Instance.CanConfirm("Delete notification?", () => DeleteInternal(uuid), null);
        }

        private void DeleteInternal(string uuid)
        {
            StartCoroutine(DeleteNotificationRemote(uuid));
        }

        private void OnRowClick(string notificationUuid)
        {
            // The uuid must be a key of the notifications dictionary, or the indexer throws.
            var selectedType = SysalinNotificationsAPI.notifications[notificationUuid];

            // The target key is the reference uuid or, when that is blank, the text after "key="
            // in the link. With neither, the click only marks the row read.
            var key = selectedType.referenceUuid;

            if (!selectedType.readFlag)
                MarkAsRead(notificationUuid);

            if (string.IsNullOrWhiteSpace(key))
            {
                key = ExtractKeyFromURL(selectedType.link);
            }

            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            // typeCode is checked before the description, so a notification typed as area or task
            // opens that screen even if its text is a competition invitation. Only the competition
            // branch closes this panel.
            if (selectedType.typeCode?.Contains("area", System.StringComparison.InvariantCultureIgnoreCase) == true)
            {
                myAreasWidget.UpdateAndGoToArea(key);
            }
            else if (selectedType.typeCode?.Contains("task", System.StringComparison.InvariantCultureIgnoreCase) == true)
            {
                tasksDetailVC.gameObject.SetActive(true);
                tasksDetailVC.open(key);
                tasksDetailVC._isFromNotification = true;
            }
            else if (selectedType.description.Contains("You have been invited to the competition", System.StringComparison.InvariantCultureIgnoreCase))
            {
                actionScreenNotification.ShowCompetition(key);
                Close();
            }
            else
            {
                Debug.Log("card uuid --- " + key);
                actionScreenNotification.LoadCustomer(key);
            }
        }

        private static string ExtractKeyFromURL(string urlString)
        {
            // Define the key parameter name
            string keyParamName = "key=";

            // Find the index of the key parameter in the URL string
            int keyIndex = urlString.IndexOf(keyParamName, System.StringComparison.Ordinal) + keyParamName.Length;

            // Check if the key parameter is found and extract its value
            if (keyIndex >= keyParamName.Length)
            {
                // When "key=" is missing, IndexOf gives -1, so keyIndex is 3 and the null branch
                // runs. The value is everything after the first "key=", so "?key=abc&x=1" returns
                // "abc&x=1".
                return urlString[keyIndex..];
            }
            else
            {
                Debug.Log("Key parameter not found in the URL.");
                return null;
            }
        }

        public void ClearAllNotifications()
        {
            Confirmation.Instance.CanConfirm("Delete all notification messages?", ClaerNotificationInternal, null);
        }

        private void ClaerNotificationInternal()
        {
            // The remote clear is started but not waited for; the local notifications, _data and
            // the count are emptied at once.
            StartCoroutine(SysalinNotificationsAPI.ClearNotifiactions());
            _data.Clear();
            SysalinNotificationsAPI.notifications.Clear();
            SysalinNotificationsAPI.notificationsCount = 0;
            UpdateDataList((SysalinNotificationsAPI.totalCount + pageSize - 1) / pageSize);
            UpadteCount();
        }

        private IEnumerator DeleteNotificationRemote(string uuid)
        {
            // The row is removed and the count updated before any server call. The shown rows are
            // refreshed one frame later, and the API delete comes last.
            CompleteDelete(uuid);
            UpadteCount();

            yield return null;

            mLoopListView.RefreshAllShownItem();

            yield return SysalinNotificationsAPI.DeleteNotifiaction(uuid);
        }

        private void CompleteDelete(string uuid)
        {
            // The shown row is looked up before the data is removed, while its uuid can still be
            // found.
            var indexShown = GetIndexShownByUuid(uuid);

            // Only an unread notification lowers the count.
            if (SysalinNotificationsAPI.notifications.ContainsKey(uuid) && !SysalinNotificationsAPI.notifications[uuid].readFlag)
            {
                SysalinNotificationsAPI.notificationsCount--;
            }

            SysalinNotificationsAPI.notifications.Remove(uuid);

            foreach (var item in _data)
            {
                if (item.Uuid == uuid)
                {
                    _data.Remove(item);
                    // The loop stops at the first match, because going on with the foreach after
                    // removing from _data would throw.
                    break;
                }
            }

            // When the last loaded row is gone but the count is still above zero, another page
            // load is requested.
            if (_data.Count == 0 && SysalinNotificationsAPI.notificationsCount > 0)
            {
                UpdateNotifications();
            }

            UpdateDataList((SysalinNotificationsAPI.totalCount + pageSize - 1) / pageSize);
            mLoopListView.OnItemSizeChanged(indexShown.ItemIndex);
        }

        private void MarkAsRead(string uuid)
        {
            StartCoroutine(MarkNotificationAsRead(uuid));
        }

        private void SwitchIconOnNotificationRead(NotificationsItem itemScript, SysalinNotification notification)
        {
            DragEventHelperScript draggableItem = itemScript.draggableItem;
            // A read notification uses the second auxiliary icon as its right icon and an unread
            // one uses the first. Both are then hidden.
            draggableItem.rightIcon = notification.readFlag ? draggableItem.auxilaryIcon2 : draggableItem.auxilaryIcon1;

            draggableItem.auxilaryIcon1.SetActive(false);
            draggableItem.auxilaryIcon2.SetActive(false);
        }

        private void AdditionalOptionsButtonInit(NotificationsItem itemScript)
        {
        }


        private void OnLeftSwipe(GameObject item)
        {
            NotificationsItem itemScript = item.GetComponent<DragEventHelperScript>().parentPrefab.GetComponent<NotificationsItem>();
            _isLeftSwipe = true;

            // A left swipe on an unread row only marks it read. A second left swipe, once the row
            // is read, deletes it without confirmation.
            if (!itemScript.Data.readFlag)
            {
                MarkAsRead(itemScript.Data.Uuid);
                return;
            }

            DeleteInternal(itemScript.Data.Uuid);
        }

        private void OnRightSwipe(GameObject item)
        {
            NotificationsItem itemScript = item.GetComponent<DragEventHelperScript>().parentPrefab.GetComponent<NotificationsItem>();
            _isLeftSwipe = false;
            // A right swipe deletes at once, read or not, without confirmation.
            DeleteInternal(itemScript.Data.Uuid);
        }

        private IEnumerator MarkNotificationAsRead(string uuid)
        {
            LoopListViewItem2 itemObj = GetIndexShownByUuid(uuid);
            if (itemObj && itemObj.TryGetComponent(out NotificationsItem itemScript))
            {
                itemScript.SetRead(true);
            }

            // Clamped at zero, so a count of 0 stays 0.
            SysalinNotificationsAPI.notificationsCount = Mathf.Max(0, SysalinNotificationsAPI.notificationsCount - 1);
            UpadteCount();
            yield return SysalinNotificationsAPI.MarkNotifiaction(uuid);
        }

        public void CreateNewNotification(string uuid, string description)
        {
            StartCoroutine(SendNewNotification(uuid, description));
        }

        public IEnumerator SendNewNotification(string uuid, string descr)
        {
            yield return SysalinNotificationsAPI.SendNotification(uuid, descr);
            yield return FirebaseInit.SendNotification(uuid, "New Notification!", descr);
            // The list update runs directly here rather than through TryLoadPage, so the
            // _isRunnung guard does not block it and _loadRoutine does not track it.
            yield return UpdateNotificationsRoutine();
        }

        [System.Serializable]
        private class SpriteId
        {
            /// <summary>
            /// LoadSprite matches id as a substring of a notification's typeCode or description.
            /// </summary>
            public string id;
            public Sprite icon;
        }
    }
}

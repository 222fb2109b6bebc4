/*
 * Fills a recycled scroll list with the chat conversations in SysalinChatAPI.UsersList and routes
 * incoming chat messages. LoadUsers empties the list, awaits GetChatUsersData and sizes the
 * LoopListView2, which then asks OnGetItemByIndex for rows as they scroll into view. A new message
 * goes straight into ChatChannelWindow when its channel is open. Otherwise the matching row gets
 * an unread indicator and an in-app notice is shown, and tapping it opens that channel.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Chat.Parsers;
using SuperScrollView;
using UnityEngine;

namespace Chat
{
    public class ChatUserListHandler : MonoBehaviour
    {
        [SerializeField] private ChatUserListItemController userChatPrefab;
        [SerializeField] private Transform chatContentWindow;
        [SerializeField] private ChatChannelWindow chatChannel;
        [SerializeField] private CreateChat addNewChatWindow;

        [SerializeField] private LoopListView2 mLoopListView;

        [SerializeField] private ChatInAppNotifier chatInAppNotifier;

        public void LoadUsers()
        {
            StartCoroutine(LoadUsersInternal());
        }

        private IEnumerator LoadUsersInternal()
        {
            ClearData();
            yield return SysalinChatAPI.GetChatUsersData();
            LoadChatUsersToUI();
        }

        private void LoadChatUsersToUI()
        {
            if(SysalinChatAPI.UsersList == null)
            {
                return;
            }
            // The list view keeps only the count and the callback; rows are built on demand from
            // UsersList.
            mLoopListView.InitListView(SysalinChatAPI.UsersList.Count, OnGetItemByIndex);
        }

        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // Indices outside the list return null, telling the list view there is no row there.
            if (index < 0 || index >= SysalinChatAPI.UsersList.Count) return null;

            LoopListViewItem2 item = listView.NewListViewItem("Chat User Prefab");
            item.GetComponent<ChatUserListItemController>().SetData(SysalinChatAPI.UsersList[index], () =>
            {
                // The click reads UsersList at click time with the captured index, so a reload
                // between building and clicking changes which entry opens.
                chatChannel.LoadChannel(SysalinChatAPI.UsersList[index]);
            });

            return item;
        }

        public void OnRecieveNewMessage(Message newChatMessage)
        {
            // Matches only while the window is enabled, because the window empties ChannelUuid on
            // disable.
            if (newChatMessage.channelUuid == chatChannel.ChannelUuid)
            {
                SetMessageTextController newRecieveMessage = chatChannel.CreateMessage(newChatMessage);
                newRecieveMessage.ChangeStatus(MessageStatus.SUCCESS);
                return;
            }
            else
            {
                // Looks for a direct child whose name equals the channel uuid; no match leaves the
                // list unchanged.
                Transform userToUpdate = chatContentWindow.transform.Find(newChatMessage.channelUuid);
                if(userToUpdate != null)
                    userToUpdate.GetComponent<ChatUserListItemController>().SetNewMessageIndicator(true);
            }
            
            // CHAT IN APP NAVIGATION
            chatInAppNotifier.ShowNotification(newChatMessage, () => {
                // The notice reopens the channel through LoadChannel, so the current UsersList
                // entry for that uuid is used.
                LoadChannel(newChatMessage.channelUuid);
            });
        }

        public void RefreshUsersList()
        {
            LoadUsers();
        }

        public void LoadChannel(string channelUuid)
        {
            // Takes the first entry with that channel uuid; if there is none, nothing is opened.
            ChatUserData userData = SysalinChatAPI.UsersList.Find((ChatUserData ele) => ele.channelUuid == channelUuid);
            if (userData != null)
            {
                chatChannel.LoadChannel(userData);
            }
            else
            {
                Debug.Log("Channel Not found.");
            }
        }

        private void ClearData()
        {
            SysalinChatAPI.UsersList?.Clear();
            // Redraws the shown rows after the list is emptied.
            mLoopListView.RefreshAllShownItem();
        }
    }
}

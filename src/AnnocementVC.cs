/*
 * Shows the fetched announcements in a swipeable scroll view and lets the user acknowledge the one
 * currently centred. After the API reports ready, the list is fetched. Each fetch callback
 * rebuilds one holder per announcement and shows the title, date, text and acknowledgement footer
 * for the selected index. Scrolling asks the swipe menu which item is centred and rewrites the
 * details when that index changes. Acknowledging needs the toggle ticked, posts the
 * acknowledgement for the current index, then refetches so the list and footer reflect the new
 * state.
 */
using System.Collections;
using API;
using Leaderboard;
using ListScreen;
using PageHistory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnnocementVC : MonoBehaviour
{
    [SerializeField] GameObject _annoucnementHolder;
    [SerializeField] RectTransform _playbackZoomHolder;
    [SerializeField] GameObject footer;
    [SerializeField] Transform contentWindow;
    [SerializeField] Transform tagContentWindow;
    [SerializeField] AnnoucementHolderTVC announcementHoldertvc;
    [SerializeField] TagTVC tagTVC;
    [SerializeField] ScrollRect scrollRect;
    [SerializeField] TMP_Text title;
    [SerializeField] TMP_Text createdDate;
    [SerializeField] TMP_Text content;
    [SerializeField] Toggle termsAndCondition;
    [SerializeField] SwipeMenuVC swipeMenuVC;

    [SerializeField] WebViewController webView;
    string        _userUuid     = "00000000000000000000000000000000";
    /// <summary>
    /// Mirrors the acknowledgement toggle through UpdateValue and gates AknowledgeClicked.
    /// </summary>
    private bool  _currentValue = false; 
    /// <summary>
    /// Index of the announcement whose details are shown; it is also the one that AknowledgeClicked
    /// acknowledges.
    /// </summary>
    private int   _currentIndex = 0;



    private void Start()
    {
        _annoucnementHolder.SetActive(false);
        StartCoroutine(InitializeCoroutine());
    }
    /// <summary>
    /// Waits until the API is ready, then one more second, before fetching; the callback runs once
    /// the list has been stored in ListOfAnnoucementData.
    /// </summary>
    IEnumerator InitializeCoroutine()
    {
        yield return new WaitUntil(() => SysalinAPI.IsReady);
        yield return new WaitForSeconds(1f);
        yield return SysalinAnnoucementAPI.GetAnnoucementList(SysalinAPI.defaultAssigneeUuid, () => {
            OnAnnouncementsReceived();
        });
    }

    /// <summary>
    /// Rebuilds every holder from scratch, so a refetch does not stack old rows; each thumbnail
    /// download runs as a coroutine on this component, not on the holder.
    /// </summary>
    private void AddElemetsInAnnoucement()
    {
        ClearAnnnoucement();
        int N = 0;
        foreach (var item in SysalinAnnoucementAPI.ListOfAnnoucementData)
        {
            var holder = Instantiate(announcementHoldertvc, contentWindow);
            holder.replyBtn.gameObject.SetActive(false);
            holder.announcement = item;

            // Only the first attachment is used: its thumbnail is downloaded, and the reply button
            // and full-screen parent are set up only when its type is video.
            if (item.attachments.Count > 0)
            {
                StartCoroutine(holder.DownloadThumb(item.attachments[0].thumbnail));

                holder.replyBtn.gameObject.SetActive(item.attachments[0].type == "video");

                if (item.attachments[0].type == "video")
                    holder.VideoPlayer.SetFullScreenParent(_playbackZoomHolder);
            }


            var rectTransform = holder.GetComponent<RectTransform>();
            var sizeOfSTvc = rectTransform.rect.height;


            N++;

        }
        termsAndCondition.onValueChanged.AddListener(UpdateValue);
        scrollRect.onValueChanged.AddListener(OnScroll);
        // After a rebuild the first announcement's details are shown.
        _currentIndex = 0;
        SetDataAccordingToIndex(0);
    }
    
    /// <summary>
    /// The whole holder is hidden when the list is empty, so no blank card appears.
    /// </summary>
    private void OnAnnouncementsReceived()
    {
        Debug.Log(SysalinAnnoucementAPI.ListOfAnnoucementData.Count);

        if(SysalinAnnoucementAPI.ListOfAnnoucementData.Count > 0)
        {
            _annoucnementHolder.SetActive(true);
            AddElemetsInAnnoucement();
        }
        else
        {
            _annoucnementHolder.SetActive(false);
        }
    }
    

    private void SetDataAccordingToIndex(int index)
    {
        // if not out of bounds then set the info
        if (index >= 0 && index < SysalinAnnoucementAPI.ListOfAnnoucementData.Count)
        {
            SetTitlesAndContent(index);
        }
    }
    
    private  void ClearAnnnoucement()
    {
        foreach (Transform child in contentWindow)
            Destroy(child.gameObject);

    }
    private void SetTitlesAndContent(int index)
    {
        var announcement = SysalinAnnoucementAPI.ListOfAnnoucementData[index];
        // Month/day/year, then hours and minutes on a 12-hour clock with an AM/PM marker.
        createdDate.text = announcement.created_time.ToString("MM/dd/yyyy hh:mm tt");
        title.text = announcement.title;
        content.text = StripHtmlTags(announcement.content);
        SetFooter(announcement);
    }
    /// <summary>
    /// Percent-decoding runs before tag removal so encoded tags are stripped too; e.g.
    /// %3Cb%3EHi%3C%2Fb%3E becomes &lt;b&gt;Hi&lt;/b&gt; and then Hi. The non-greedy pattern
    /// removes each tag on its own, and because '.' does not match a newline, a tag split across
    /// lines stays in the text.
    /// </summary>
    public static string StripHtmlTags(string htmlString)
    {
        string decodedString = System.Uri.UnescapeDataString(htmlString);
        string re = "<.*?>";
        return System.Text.RegularExpressions.Regex.Replace(decodedString, re, string.Empty);
    }
    /// <summary>
    /// The toggle and footer appear only for announcements that are not yet acknowledged.
    /// </summary>
    private void SetFooter(AnnoucementData announcement)
    {
        var isContent   = !announcement.is_acknowledged;
        termsAndCondition.gameObject.SetActive(isContent);
        footer.gameObject.SetActive(isContent);
    }

    private void OnScroll(Vector2 scrollPosition)
    {
        if (swipeMenuVC != null)
        {
            // A result of -1 (no item centred) and an unchanged index are both ignored, so the
            // details are rewritten only when the centred item changes.
            int newIndex = swipeMenuVC.GetSelectedItemIndex();
            if (newIndex >= 0 && newIndex < SysalinAnnoucementAPI.ListOfAnnoucementData.Count && newIndex != _currentIndex)
            {
                _currentIndex = newIndex;
                SetDataAccordingToIndex(_currentIndex);
            }
        }
    }

    void UpdateValue(bool isOn)
    {
        _currentValue = isOn;
    }

    public void closeClick()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// The request targets the announcement at _currentIndex with the default assignee; if the
    /// toggle is not ticked, only an error is shown.
    /// </summary>
    public void AknowledgeClicked()
    {
        if (_currentValue)
        {
            StartCoroutine(SysalinAnnoucementAPI.updateAnnoucement(SysalinAnnoucementAPI.ListOfAnnoucementData[_currentIndex].uuid,SysalinAPI.defaultAssigneeUuid,(isSuccess) =>
            {
                OnAknowledgement(isSuccess);
            }));
        }
        else
        {
            Notification.Instance.ShowError("Please acknowledge the message below to proceed.");
        }
            
    }

    public void RemindMeLaterClicked()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// On failure nothing changes, so the same announcement stays shown and can be acknowledged
    /// again.
    /// </summary>
    private void OnAknowledgement(bool isSuccess)
    {
        if (isSuccess)
        {
            Notification.Instance.ShowMessageGreen("Aknowledged successfully");
            StartCoroutine(SysalinAnnoucementAPI.GetAnnoucementList(SysalinAPI.defaultAssigneeUuid, () => {
                OnAnnouncementsReceived();
            }));

            // Resetting the toggle fires its onValueChanged listener, which clears _currentValue,
            // so the next announcement needs a fresh tick.
            termsAndCondition.isOn = false;
        }

    }

}

/*
 * Shows a course's reviews in a virtualised list that loads more pages as the user nears its end.
 * Opening, re-enabling or a newly posted review fetches page 1 and replaces the list. Later pages
 * are requested from the item callback and shown by copying the course's whole cached review list
 * while keeping the scroll position. A shared flag allows only one page request at a time.
 */
using System.Collections;
using System.Collections.Generic;
using SuperScrollView;
using UnityEngine;

namespace Sysalin.LMS
{
    public class ReviewContainer : MonoBehaviour
    {
        [SerializeField]
        private LoopListView2 _loopListView2;

        [SerializeField]
        private GameObject emptyView;
		
        [Space(10)]
        private List<SimpleJSON.JSONNode> _listOfData = new List<SimpleJSON.JSONNode>();

        private CourseData _data;
        
        /// <summary>
        /// Set when a further page is requested and cleared once its data is shown, so scrolling
        /// over the last items does not start duplicate requests.
        /// </summary>
        private bool _isNewDataLoading = false;

        private void Awake()
        {
            _loopListView2.InitListView(10000, OnGetItemByIndex);
        }

        private void OnEnable()
        {
            Open(LMS.Instance.CurrentCourse);
        }

        private void Start()
        {
            // The event is static, so OnDestroy unsubscribes; otherwise a destroyed container
            // would stay subscribed.
            ReviewPopup.OnReviewPosted += OnReviewUpdated;
        }

        private void OnDestroy()
        {
            ReviewPopup.OnReviewPosted -= OnReviewUpdated;
        }

        void OnReviewUpdated(CourseData data, int rating)
        {
            if (gameObject.activeSelf)
            {
                StartCoroutine(GetReviewsCoroutine());
            }
        }

        public void Open(CourseData data)
        {
            _data = data;
            
            emptyView.SetActive(true);
            LMS.Instance.LoadingLayer.SetActive(true);

            StartCoroutine(GetReviewsCoroutine());
        }
        
        private IEnumerator GetReviewsCoroutine(int page = 1)
        {
            yield return API.SysalinLMSAPI.GetReviews(_data, page);

            // Re-read from the cache by uuid so the list reflects what the request stored.
            _data = API.SysalinLMSAPI.CollectionOfCourseData[_data.uuid];
            if (page == 1)
            {
                ShowReviewData(_data.ListOfReviews);
            }
            else
            {
                AppendReviewData(_data.ListOfReviews);
            }
        }

        public void ShowReviewData(List<SimpleJSON.JSONNode> review)
        {
            _listOfData.Clear();
            _listOfData.AddRange(review);
            
            if (_listOfData.Count == 0)
            {
                emptyView.SetActive(true);
                LMS.Instance.LoadingLayer.SetActive(false);
                return;
            }

            emptyView.SetActive(false);

            _loopListView2.SetListItemCount(_listOfData.Count, true);
            _loopListView2.ResetListView(true);
            _loopListView2.RefreshAllShownItem();
		    LMS.Instance.LoadingLayer.SetActive(false);
		    _isNewDataLoading = false;
        }
        
        private void AppendReviewData(List<SimpleJSON.JSONNode> review)
        {
            _listOfData.Clear();
            _listOfData.AddRange(review);
            _loopListView2.SetListItemCount(_listOfData.Count, false);
            _loopListView2.ResetListView(false);
            _isNewDataLoading = false;
        }

        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
		{
			if(index < 0 || index >= _listOfData.Count)
			{
				return null;
			}

            // More reviews are requested once an item within the last four is built and fewer than
            // the total are loaded. The page number is count / 10 + 1, so 10 loaded asks for page
            // 2 and 25 for page 3.
            if (index >= _listOfData.Count - 4 && _listOfData.Count < _data.TotalReviewCount)
            {
                if (!_isNewDataLoading)
                {
                    _isNewDataLoading = true;
                    StartCoroutine(GetReviewsCoroutine(Mathf.FloorToInt(_listOfData.Count / 10) + 1));
                }
            }

            LoopListViewItem2 item = listItem.NewListViewItem("ReviewDisplayUnit");
            item.GetComponent<ReviewDisplayUnit>().SetData(_listOfData[index], index, _loopListView2);
            return item;
        }
    }
}

/*
 * Shows a course's lessons in a SuperScrollView LoopListView2, which creates rows on demand
 * through OnGetItemByIndex. Open points _data at the cached course from SysalinLMSAPI and turns on
 * the loading layer. It then either shows the lessons already loaded or fetches the next page.
 * GetLessonsCoroutine loads a page into the cached course and redraws, and rows near the end start
 * loading the following page. _isNewDataLoading allows only one of those scroll-started requests
 * at a time, and the static OnLessonsReceived event is raised after each non-empty display so
 * course headers refresh.
 */
using SimpleJSON;
using API;
using SuperScrollView;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sysalin.LMS
{
    public class LessonsContainer : UIBehaviour
    {
        /// <summary>
        /// Static, so every subscriber hears lessons arriving from any container.
        /// </summary>
        public static event System.Action OnLessonsReceived;

        [SerializeField] private LoopListView2 _loopListView2;
        [SerializeField] GameObject emptyView;
        CourseData _data;

        List<LessonData> _listOfData = new List<LessonData>();
        bool _isNewDataLoading;

        protected override void Awake()
        {
            // The row factory is registered once; the real row count is set later through
            // SetListItemCount.
            _loopListView2.InitListView(10000, OnGetItemByIndex);
        }

        public void RefreshList()
        {
            _loopListView2.ResetListView();
            _loopListView2.RefreshAllShownItem();
        }

        public void FetchAllLessons(CourseData data)
        {
            StartCoroutine(FetchLessonsCoroutine(data));
        }

        public IEnumerator FetchLessonsCoroutine(CourseData data)
        {
            if(!data.IsAllLessonsFetched())
            {
                int page = 1;
                bool canClear = true;
                // Page 1 clears the course's lessons and later pages append. With a total of 25
                // and 10 per call: after page 1 there are 10, so it continues; after page 2 there
                // are 20, so it continues; after page 3 there are 25, which is no longer below 25,
                // so it stops.
                do
                {
                    yield return SysalinLMSAPI.GetLessons(data, page, canClear);
                    canClear = false;
                    page++;
                    // A short or failed page ends the loop, so a request that adds nothing is not repeated.
                } while (data.ListOfLessons.Count < data.GetTotalLessonsCount() &&
                         data.ListOfLessons.Count >= (page - 1) * SysalinLMSAPI.EnteriesPerCall);

                Open(SysalinLMSAPI.GetCourse(data.uuid));
            }
            else
            {
                Open(SysalinLMSAPI.GetCourse(data.uuid));
            }
        }

        public void Open(CourseData data)
        {
            // _data is the cached entry, but the checks below use the passed-in object.
            _data = SysalinLMSAPI.GetCourse(data.uuid);

            if(emptyView != null)
            {
                // The empty view stays on while loading; ShowLessons or AppendLessons decides its
                // final state.
                emptyView.SetActive(true);
            }
            LMS.Instance.LoadingLayer.SetActive(true);

            if (!data.IsAllLessonsFetched())
            {
                // Requests the page after those already loaded, assuming 10 per page: 23 loaded
                // lessons gives page 23/10 + 1 = 3.
                StartCoroutine(GetLessonsCoroutine(Mathf.FloorToInt(data.ListOfLessons.Count/10) + 1));
            }
            else
            {
                ShowLessons(data.ListOfLessons);
            }
        }

        IEnumerator GetLessonsCoroutine(int page = 1)
        {
            yield return SysalinLMSAPI.GetLessons(_data, page, false);
            // Read back from the collection so _data is the current cached instance after the
            // request.
            _data = SysalinLMSAPI.CollectionOfCourseData[_data.uuid];

            // For a completed course, every loaded lesson is marked complete locally, whatever the
            // server sent for each one.
            if(_data.isCompleted)
            {
                foreach (var lesson in _data.ListOfLessons)
                {
                    lesson.isCompleted = true;
                }
            }

            // Page 1 redraws from scratch; later pages keep the scroll position.
            if (page == 1)
            {
                ShowLessons(_data.ListOfLessons);
            }
            else
            {
                AppendLessons(_data.ListOfLessons);
            }
        }

        void ShowLessons(List<LessonData> lessons)
        {
            _listOfData.Clear();
            _loopListView2.ResetListView();
            _listOfData.AddRange(lessons);

            // The empty case hides the loading layer and returns without raising
            // OnLessonsReceived.
            if (_listOfData.Count == 0)
            {
                if(emptyView != null)
                {
                    emptyView.SetActive(true);
                }
                LMS.Instance.LoadingLayer.SetActive(false);
                return;
            }
            else
            {
                if (emptyView != null)
                {
                    emptyView.SetActive(false);
                }
            }

            _loopListView2.SetListItemCount(_listOfData.Count);
            _loopListView2.ResetListView();

            _loopListView2.RefreshAllShownItem();
            OnLessonsReceived?.Invoke();
            _isNewDataLoading = false;

            LMS.Instance.LoadingLayer.SetActive(false);
        }

        void AppendLessons(List<LessonData> lessons)
        {
            // The course list already holds every earlier page, so the copy is replaced rather
            // than extended.
            _listOfData.Clear();
            _listOfData.AddRange(lessons);

            if (emptyView != null)
            {
                emptyView.SetActive(_listOfData.Count == 0);
            }

            // false is passed for the reset-position argument, so the list does not jump back to
            // the top while the user scrolls.
            _loopListView2.SetListItemCount(_listOfData.Count, false);
            _loopListView2.ResetListView(false);
            OnLessonsReceived?.Invoke();
            _isNewDataLoading = false;

            LMS.Instance.LoadingLayer.SetActive(false);
        }

        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _listOfData.Count)
            {
                return null;
            }
            // Within the last four rows, and with more lessons on the server, one page load
            // starts: with 20 loaded of 35 and index 16 shown, page 20/10 + 1 = 3 is requested.
            if (index >= _listOfData.Count - 4)
            {
                if (_listOfData.Count < _data.GetTotalLessonsCount())
                {
                    if (!_isNewDataLoading)
                    {
                        _isNewDataLoading = true;
                        StartCoroutine(GetLessonsCoroutine(Mathf.FloorToInt(_listOfData.Count / 10) + 1));
                    }
                }
            }

            // "LessonButton" must match the name of a row prefab registered in the list view.
            LoopListViewItem2 lessonItem = listItem.NewListViewItem("LessonButton");
            var lessonButton = lessonItem.GetComponent<LessonButton>();
            lessonButton.SetData(_listOfData[index], "CourseViewUI");
            return lessonItem;
        }
    }
}

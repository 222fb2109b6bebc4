/*
 * Lists the students enrolled in the current course in a recycling list view, loading them page by
 * page through the LMS API. Each enable opens LMS.Instance.CurrentCourse and shows the empty view
 * and loading layer until data arrives. Page 1 fills the list anew; later pages replace its
 * contents while keeping the scroll position. Rows near the end trigger the next page until the
 * loaded count reaches the course's enrolled total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SimpleJSON;
using SuperScrollView;
using UnityEngine;

namespace Sysalin.LMS
{
    public class StudentContainer : MonoBehaviour
    {
        [SerializeField] private LoopListView2 _loopListView2;
        [SerializeField] private GameObject emptyView;

        [Space(10)] 
        private List<JSONNode> _listOfData = new List<JSONNode>();

        private CourseData _data;
        /// <summary>
        /// Stops a second page request from starting before the current one has been shown.
        /// </summary>
        private bool _isNewDataLoading;

        private void Awake()
        {
            _loopListView2.InitListView(10000, OnGetItemByIndex);
        }

        private void OnEnable()
        {
            Open(LMS.Instance.CurrentCourse);
        }

        public void Open(CourseData data)
        {
            _data = data;
            emptyView.SetActive(true);
            LMS.Instance.LoadingLayer.SetActive(true);
            StartCoroutine(GetStudentCoroutine());
        }
        
        IEnumerator GetStudentCoroutine(int page = 1)
        {
            yield return API.SysalinLMSAPI.GetStudentsData(_data, page);
            // _data is replaced by the course stored under the same uuid, so the student list and
            // the total both come from it.
            _data = API.SysalinLMSAPI.CollectionOfCourseData[_data.uuid];
            if(page == 1)
                ShowStudentData(_data.ListOfEnrolledStudents);
            else
                AppendStudentData(_data.ListOfEnrolledStudents);
        }

        public void ShowStudentData(List<JSONNode> student)
        {
            _listOfData.Clear();
            _listOfData.AddRange(student);

            if (_listOfData.Count == 0)
            {
                emptyView.SetActive(true);
                LMS.Instance.LoadingLayer.SetActive(false);
                return;
            }

            emptyView.SetActive(false);
            _loopListView2.SetListItemCount(_listOfData.Count);
            _loopListView2.ResetListView();
            _loopListView2.RefreshAllShownItem();
            LMS.Instance.LoadingLayer.SetActive(false);
            _isNewDataLoading = false;
        }
        
        private void AppendStudentData(List<JSONNode> student)
        {
            _listOfData.Clear();
            _listOfData.AddRange(student);
            _loopListView2.SetListItemCount(_listOfData.Count, false);
            _loopListView2.ResetListView(false);
            _loopListView2.RefreshAllShownItem();
            _isNewDataLoading = false;
        }

        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _listOfData.Count)
                return null;

            // Pages hold ten students: with 10 of 25 loaded, showing index 6 requests page 10/10 +
            // 1 = 2.
            if (index >= _listOfData.Count - 4 && _listOfData.Count < _data.TotalEnrolledStudentsCount &&
                _isNewDataLoading == false)
            {
                _isNewDataLoading = true;
                StartCoroutine(GetStudentCoroutine(Mathf.FloorToInt(_listOfData.Count / 10) + 1));
            }
            
            var item = listItem.NewListViewItem("StudentEnrollmentUnit");
            // Row numbers are 1-based.
            item.GetComponent<StudentEnrollmentUnit>().SetData(index + 1, _listOfData[index]);
            return item;
        }
    }
}

/*
 * Builds the LMS home screen from the course cache: a capped catalogue of unenrolled courses, and
 * two virtualised lists that split enrolled courses into in-progress and completed. Open runs a
 * coroutine that downloads every course page on the first load only, rebuilds all three groups
 * from the cached collection, and then selects the requested section. Search works on the same
 * cache and shows up to three matches; some of them are temporary buttons, destroyed on the next
 * search or reset. Empty-state covers are switched on before each rebuild and off once a group
 * gets an item.
 */
using System.Collections;
using System.Collections.Generic;
using SuperScrollView;
using UI;
using UnityEngine;

namespace Sysalin.LMS
{
    public class LMSMainView : MonoBehaviour
    {
        [SerializeField]
        private UISectionController _sectionController;
        [SerializeField] private Searchbar _searchbar;
        [Header("Catalog Of Courses")] 
        [SerializeField] 
        private CatalogCourseButton courseDisplayButton;
        [SerializeField] 
        private RectTransform courseCatalogParent;
        
        [Header("Inprogress & Completed Section")] 
        [SerializeField]
        private GameObject _emptyCoverUnrolledCourses;

        [SerializeField] 
        private EnrolledCourseButton _courseEnrolledButton;
        [Space(5)] 
        [SerializeField] 
        private LoopListView2 _inprogressCourseLoopListView2;
    
        [SerializeField]
        private GameObject _emptyCoverInprogressCourse;

        [Space(5)] 
        [SerializeField] 
        private LoopListView2 _completedCourseLoopListView2;
    
        [SerializeField]
        private GameObject _emptyCoverCompletedCourse;

        /// <summary>
        /// Cap on catalogue buttons built during a rebuild; unenrolled courses past the first ten
        /// get no button but can still appear in search results.
        /// </summary>
        private const int k_MaxCatalogDisplays = 10;

        /// <summary>
        /// Catalogue buttons keyed by course title; search looks them up here by title so it can
        /// reuse them instead of building new ones.
        /// </summary>
        private Dictionary<string, CatalogCourseButton> _dictionaryOfCatalogCoursesDisplay = new();
        /// <summary>
        /// Buttons built only for search results; they are destroyed when the search text changes
        /// or is reset.
        /// </summary>
        private List<CatalogCourseButton> tempCatalogButtons = new List<CatalogCourseButton>();
        
        private List<CourseData> _listOfInprogressCoursesData = new();
        private List<CourseData> _listOfCompletedCoursesData = new();

    
        /// <summary>
        /// Makes only the first load wait two extra seconds before the loading layer is hidden.
        /// </summary>
        private bool _firstTimeLoading = true;

        private bool _isNewDataLoading = false;
    
        /// <summary>
        /// Set before the download starts, so any later refresh, even one started while the first
        /// is still running, reuses the cache instead of fetching again.
        /// </summary>
        private bool _doHaveCourseData = false;

        /// <summary>
        /// True while search has hidden the catalogue buttons; it stops later keystrokes from
        /// hiding them again and is cleared by the reset.
        /// </summary>
        private bool _isHide = false;

        private int _selectedSectionIndex;
        
		void Awake()
		{
            // The count given here is only an initial value; each load replaces it with the real
            // list size through SetListItemCount.
            _inprogressCourseLoopListView2.InitListView(10000, OnGetInprogressItemByIndex);
            _completedCourseLoopListView2.InitListView(10000, OnGetCompletedItemByIndex);
        }

        private void OnEnable()
        {
            _searchbar.OnReset();
        }

        public void Open()
        {
            gameObject.SetActive(true);
            RefreshUI();
        }

        public void ActiveSection(int index)
        {
            _selectedSectionIndex = index;
        }
        
        public void RefreshUI()
        {
            StartCoroutine(GetCoursesData());
        }

        private IEnumerator GetCoursesData()
        {
            LMS.Instance.LoadingLayer.SetActive(true);
            
            if (!_doHaveCourseData)
            {
                _doHaveCourseData = true;
                // Page 1 is always fetched. The loop then goes on while the page index stays
                // within TotalCoursePages, which is re-read after each request; a total of 3
                // fetches pages 1, 2 and 3.
                int pageIndex = 1;
                do
                {
                    yield return API.SysalinLMSAPI.GetCoursesData(pageIndex);
                    pageIndex++;
                } while (pageIndex <= API.SysalinLMSAPI.TotalCoursePages);
            }

            // ResetUI destroys the old catalogue buttons and CleanUp empties the enrolled lists,
            // so a refresh never shows a course twice.
            ResetUI();
            CleanUp();
            
            foreach (var course in API.SysalinLMSAPI.CollectionOfCourseData.Values)
            {
                CreateCourseButton(course);
            }

            // The list views ask for items by index through the callbacks set in Awake, so the
            // counts are set only after the lists are filled.
            _inprogressCourseLoopListView2.SetListItemCount(_listOfInprogressCoursesData.Count, true);
            _inprogressCourseLoopListView2.ResetListView(true);
            
            _completedCourseLoopListView2.SetListItemCount(_listOfCompletedCoursesData.Count, true);
            _completedCourseLoopListView2.ResetListView(true);
            
            yield return new WaitForSeconds(_firstTimeLoading ? 2f : 0f);
            _firstTimeLoading = false;
            LMS.Instance.LoadingLayer.SetActive(false);

            _sectionController.SelectSectionAt(_selectedSectionIndex);
            _selectedSectionIndex = 0;
        }

        private void ResetUI()
        {
            _emptyCoverUnrolledCourses.SetActive(true);
            _emptyCoverInprogressCourse.SetActive(true);
            _emptyCoverCompletedCourse.SetActive(true);

            foreach (var item in _dictionaryOfCatalogCoursesDisplay.Values)
            {
                Destroy(item.gameObject);
            }
            _dictionaryOfCatalogCoursesDisplay.Clear();
        }

        public void CleanUp()
        {
            _dictionaryOfCatalogCoursesDisplay.Clear();
            _listOfInprogressCoursesData.Clear();
            _listOfCompletedCoursesData.Clear();
        }

        private void CreateCourseButton(CourseData course)
        {
            // Enrolled courses never reach the catalogue. They go to the completed list when every
            // lesson is taken or the course is flagged done, and to in-progress otherwise; 4 of 4
            // lessons taken counts as completed even while the flag is still false.
            if (course.isEnrolled)
            {
                var takenCount = course.GetTakenLessonsCount();
                var lessonCount = course.GetTotalLessonsCount();
                
                if (takenCount >= lessonCount)
                {       //Done時の一覧登録 
                    CreateCompletedCourseButton(course);
                }
                else if (course.isCompleted)
                {
                    CreateCompletedCourseButton(course);
                }
                else
                {
                    CreateInprogressCourseButton(course);
                }

                return;
            }

            // At most k_MaxCatalogDisplays catalogue buttons are built.
            if (_dictionaryOfCatalogCoursesDisplay.Count < k_MaxCatalogDisplays)
            {
                // The buttons are keyed by title, so Dictionary.Add throws if two unenrolled
                // courses within the cap share a title.
                CreateCatalogCourses(course, delegate(CatalogCourseButton x)
                { _dictionaryOfCatalogCoursesDisplay.Add(x.GetData().title, x); });
            }
        }

        private void CreateCatalogCourses(CourseData courseData, System.Action<CatalogCourseButton> OnButtonCreation)
        {
            var item = Instantiate(courseDisplayButton, courseCatalogParent);
            item.SetData(courseData);
            OnButtonCreation?.Invoke(item);
            _emptyCoverUnrolledCourses.SetActive(false);
        }

        private void CreateInprogressCourseButton(CourseData courseData)
        {
            _listOfInprogressCoursesData.Add(courseData);
            _emptyCoverInprogressCourse.SetActive(false);
        }
        
        private void CreateCompletedCourseButton(CourseData courseData)
        {
            // Writes completion into the shared course object itself, so the list shows full
            // progress and the last sequence even when only the taken count put it here.
            courseData.isCompleted = true;
            courseData.Sequence = courseData.GetTotalLessonsCount();
            courseData.CourseProgess = 100;
            _listOfCompletedCoursesData.Add(courseData);
            _emptyCoverCompletedCourse.SetActive(false);
        }

        public void SearchText()
        {
            OnSearchTyping(_searchbar.GetText());
        }

        public void OnSearchTyping(string searchTerms)
        {
            if (string.IsNullOrWhiteSpace(searchTerms))
            {
                OnSearchReset();
                return;
            }

            // Both sides are lower-cased, so matching ignores case; " Fire " becomes "fire" and
            // finds "Fire Safety".
            searchTerms = searchTerms.ToLower().Trim();
            
            if (!_isHide)
            {
                _isHide = true;
                foreach (var a in _dictionaryOfCatalogCoursesDisplay.Values)
                {
                    a.gameObject.SetActive(false);
                }
            }

            foreach (var a in tempCatalogButtons)
            {
                Destroy(a.gameObject);
            }
            tempCatalogButtons.Clear();

            // The check runs before each course, so at most maxSearchResult matches are shown.
            const int maxSearchResult = 3;
            int iterationIndex = 0;
            // Searches the whole course cache, enrolled courses included, in its enumeration
            // order. A match that already has a catalogue button is shown again; any other match
            // gets a temporary button.
            foreach (var data in API.SysalinLMSAPI.CollectionOfCourseData.Values)
            {
                if (iterationIndex >= maxSearchResult)
                {
                    return;
                }

                if (data.title.ToLower().Contains(searchTerms))
                {
                    iterationIndex++;
                    if (_dictionaryOfCatalogCoursesDisplay.ContainsKey(data.title))
                    {
                        _dictionaryOfCatalogCoursesDisplay[data.title].gameObject.SetActive(true);
                    }
                    else
                    {
                        CreateCatalogCourses(data, delegate(CatalogCourseButton x)
                        {
                            tempCatalogButtons.Add(x);
                        });
                    }
                }
                
            }
        }
        
        public void OnSearchReset()
        {
            foreach (var a in tempCatalogButtons)
            {
                Destroy(a.gameObject);
            }
            tempCatalogButtons.Clear();
            
            foreach (var a in _dictionaryOfCatalogCoursesDisplay.Values)
            {
                a.gameObject.SetActive(true);
            }
            // The cover shows only when the rebuild produced no catalogue buttons.
            _emptyCoverUnrolledCourses.SetActive(_dictionaryOfCatalogCoursesDisplay.Count == 0);
            _isHide = false;
        }

        private LoopListViewItem2 OnGetInprogressItemByIndex(LoopListView2 listItem, int index)
		{
			if(index < 0 || index >= _listOfInprogressCoursesData.Count)
			{
				return null;
			}
			
			// The name must match an item prefab registered on the list view; both enrolled lists
			// use the same prefab.
			LoopListViewItem2 item = listItem.NewListViewItem("EnrolledCourseButton");
			item.GetComponent<EnrolledCourseButton>().SetData(_listOfInprogressCoursesData[index]);

            return item;
		}
        
        private LoopListViewItem2 OnGetCompletedItemByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _listOfCompletedCoursesData.Count)
            {
                return null;
            }

            LoopListViewItem2 item = listItem.NewListViewItem("EnrolledCourseButton");
            item.GetComponent<EnrolledCourseButton>().SetData(_listOfCompletedCoursesData[index]);

            return item;
        }
    }
}

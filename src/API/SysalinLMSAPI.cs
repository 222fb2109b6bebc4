/*
 * Static client for the learning-course web service that fetches courses, lessons, reviews and
 * enrolled students and caches them in one shared dictionary keyed by course uuid. Each request
 * method is a coroutine that sends a GET request to SysalinAPI.BaseUrl plus a command path, parses
 * the JSON reply and writes into that cache or into public static flags. GetCoursesData must run
 * first, because GetSpecificCoursesData, GetLessons, GetReviews, GetStudentsData and GetCourse
 * index the dictionary directly, and an uuid not yet loaded throws KeyNotFoundException. The three
 * mark and review methods report their outcome only through static bools that the caller reads
 * after the coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using SimpleJSON;
using Sysalin.LMS;

namespace API
{
    public static class SysalinLMSAPI
    {
        /// <summary>
        /// Page size sent as the rp parameter on every paged call, so page 3 asks the server for
        /// entries 21 to 30.
        /// </summary>
        public const int EnteriesPerCall = 10;

        // This will give a list of all the courses associated with the student 
        private const string k_GetCoursesAPI = "modules/plugins/learn/course_cmd.jsp?cmd=list";

        // This will give a specific data for the specific course 
        private const string k_GetSpecificCoursesAPI = "modules/plugins/learn/course_cmd.jsp?cmd=get";

        // This will get a specific lesson list for the specific course which is called via cmd List 
        private const string k_GetLessonsAPI = "modules/plugins/learn/lesson_cmd.jsp?cmd=list&_attach_file_code=&multifilter=&test=1&extended=1&mobile=1&sortname=orderNo&sortorder=asc";

        // This will give you Course Reviews for Specific Course
        private const string k_GetReviewsAPI = "modules/plugins/learn/reviews_cmd.jsp?cmd=list";

        // This will give you List of enrolled/Students 
        private const string k_GetEnrolledStudentsAPI = "modules/plugins/learn/students_cmd.jsp?cmd=list";

        // This will be used when Student push the rating and review for the course 
        private const string k_SendReviweCmd = "modules/plugins/learn/course_cmd.jsp?cmd=rate_course&isMobile=1";

        // IF course is availalbe and student is not yet assigned to this specific course this cmd will assign this specific course to student 
        private const string k_EnrolllCourseCmd = "modules/plugins/learn/course_cmd.jsp?cmd=enroll_course";

        // This cmd will mark the course as completed
        private const string k_MarkCourseAsCompletedAPI = "modules/plugins/learn/course_cmd.jsp?cmd=update_course";

        // This cmd will mark lesson as completed 
        private const string k_MarkLessonAsCompletedAPI = "modules/plugins/learn/students_cmd.jsp?cmd=mark_complete";

        /// <summary>
        /// Outcome flags shared by all callers: each is cleared when its call starts and set true
        /// only on a successful reply, so two overlapping calls of the same kind overwrite each
        /// other's result.
        /// </summary>
        public static bool isCourseMarked = false;
        public static bool isLessonMarked = false;
        public static bool isRaited = false;

        /// <summary>
        /// Cache of every loaded course keyed by uuid; later calls enrich these same CourseData
        /// objects in place rather than returning new data.
        /// </summary>
        public static Dictionary<string, CourseData> CollectionOfCourseData = new Dictionary<string, CourseData>();

        /// <summary>
        /// Copied from the server's maxPages field on each successful course page, so callers can
        /// stop paging when their index passes it.
        /// </summary>
        public static int TotalCoursePages = 0;

        // This method will fetch the data and update the course instance data 
        public static IEnumerator GetCoursesData(int pageIndex = 1)
        {
            // Page 1 (or any lower index) starts a fresh listing, while later pages merge into
            // what is already cached.
            if (pageIndex <= 1)
            {
                CollectionOfCourseData.Clear();
            }

            // For pageIndex 2 this asks for page=2&rp=10, the second block of ten courses.
            string _filter = $"{SysalinAPI.BaseUrl}/{k_GetCoursesAPI}&page={pageIndex}&rp={EnteriesPerCall}&mobile=1";

            using (var request = UnityWebRequest.Get(_filter))
            {
                yield return request.SendWebRequest();

                // On any transport or HTTP failure the cache is left as it was and only the error
                // is logged.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(request.error);
                }
                else
                {
                    if (request.downloadHandler != null)
                    {
                        JSONNode response = JSON.Parse(request.downloadHandler.text);

                        TotalCoursePages = response["maxPages"].AsInt;

                        foreach (JSONNode node in response["list"].AsArray.Values)
                        {
                            CourseData _data = new CourseData(node);

                            // Assigning by key rather than Add means a course that appears on two
                            // pages replaces the earlier entry instead of throwing.
                            CollectionOfCourseData[_data.uuid] = _data;
                        }
                    }
                }
            }


        }

        public static IEnumerator GetSpecificCoursesData(CourseData course)
        {

            // The bool is written as lowercase true or false by hand, because plain interpolation
            // would give True or False.
            string _filter = $"{SysalinAPI.BaseUrl}/{k_GetSpecificCoursesAPI}&uuid={course.uuid}&isMaster={(course.isMaster ? "true" : "false")}";

            using (var request = UnityWebRequest.Get(_filter))
            {
                yield return request.SendWebRequest();


                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(request.error);
                }
                else
                {
                    if (request.downloadHandler != null)
                    {
                        JSONNode response = JSON.Parse(request.downloadHandler.text);

                        // Merges the detail reply into the cached course object, so the uuid must
                        // already have been loaded by GetCoursesData.
                        SysalinLMSAPI.CollectionOfCourseData[course.uuid].AddData(response);
                    }
                }
            }

        }


        /// <summary>
        /// This Api call will return maximum 10 lesson at a time. 
        /// </summary>
        public static IEnumerator GetLessons(CourseData course, int pageIndex = 1, bool forceClear = false)
        {
            // Fetch the relative course data 
            CourseData _column = CollectionOfCourseData[course.uuid];

            // If all the lessons are already fetch no need to fetch the lessons again 
            if (!_column.IsAllLessonsFetched())
            {
                // The forceClear flag lets a caller drop the cached lessons before loading, for
                // example to reload from page 1; without it new pages are appended after existing
                // ones.
                if (forceClear)
                {
                    _column.ListOfLessons.Clear();
                }

                // These parameters are appended after the constant path, which already carries its
                // own sortname and sortorder values, so the request holds both pairs.
                string _params = $"&parentUuid={course.uuid}&isMaster={(course.isMaster ? "true" : "false")}" +
                                    $"&sortname=orderNo&sortorder=desc" +
                                    $"&isEditable={(course.isEditable ? "true" : "false")}&page={pageIndex}" +
                                    $"&rp={EnteriesPerCall}";

                string _filter = $"{SysalinAPI.BaseUrl}/{k_GetLessonsAPI}{_params}";

                using (var request = UnityWebRequest.Get(_filter))
                {
                    yield return request.SendWebRequest();

                    // Success here means exactly HTTP 200; a connection failure reports code 0 and
                    // lands in this branch as well.
                    if (request.responseCode != (long)System.Net.HttpStatusCode.OK)
                    {
                        Debug.Log(request.error);
                    }
                    else
                    {
                        if (request.downloadHandler != null)
                        {
                            JSONNode _response = JSON.Parse(request.downloadHandler.text);

                            List<LessonData> _lessonNodes = new List<LessonData>();

                            foreach (JSONNode node in _response["list"].AsArray.Values)
                            {
                                LessonData _data = new LessonData(node);

                                _lessonNodes.Add(_data);
                            }

                            // Update the Course Meta Data as well 
                            _column.TimeSpent = int.Parse(_response["timespent"].Value.Split(" ", System.StringSplitOptions.None)[0]);
                            // Only the first space-separated token is parsed, so a value such as
                            // "45 mins" yields 45, while an empty or non-numeric value makes
                            // int.Parse throw.
                            _column.CourseDuration = int.Parse(_response["courseDuration"].Value.Split(" ", System.StringSplitOptions.None)[0]);
                            _column.ClassTaken = _response["classTaken"].AsInt;

                            // Lessons are gathered into a local list first and handed over in one
                            // call, so the course's own append logic sees the whole page at once.
                            _column.AppendLessons(_lessonNodes);
                        }
                    }
                }
            }

            // Trailing yield so the coroutine still yields once when the lessons were already
            // complete and no request was made.
            yield return null;
        }


        /// <summary>
        /// Unlike the lesson and student loaders, this has no already-fetched check, so every call
        /// requests the page again.
        /// </summary>
        public static IEnumerator GetReviews(CourseData data, int pageIndex = 1)
        {
            // Only page 1 clears, so a caller reading pages 1, 2, 3 in order builds one list,
            // while re-reading page 2 adds its reviews a second time.
            if (pageIndex == 1)
            {
                CollectionOfCourseData[data.uuid].ListOfReviews.Clear();
            }

            // Here isMaster and isEditable are interpolated directly, so they are sent as True or
            // False with a capital letter.
            string _params = $"&parentId={data.uuid}&page={pageIndex}&rp={EnteriesPerCall}&isMaster={data.isMaster}" +
                                $"&isEditable={data.isEditable}&isMobile=1&sortname=createTime&sortorder=desc";

            string _filter = $"{SysalinAPI.BaseUrl}/{k_GetReviewsAPI}{_params}";

            using (var request = UnityWebRequest.Get(_filter))
            {
                yield return request.SendWebRequest();

                if (request.responseCode != (long)System.Net.HttpStatusCode.OK)
                {
                    Debug.Log(request.error);
                }
                else
                {
                    if (request.downloadHandler != null)
                    {
                        JSONNode _response = JSON.Parse(request.downloadHandler.text);

                        // The server total is stored beside the list so the UI can tell whether
                        // more pages remain.
                        CollectionOfCourseData[data.uuid].TotalReviewCount = _response["count"].AsInt;

                        foreach (JSONNode node in _response["data"].AsArray.Values)
                        {
                            CollectionOfCourseData[data.uuid].ListOfReviews.Add(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads one page of enrolled students into the cached course, following the same
        /// append-by-page pattern as GetReviews.
        /// </summary>
        public static IEnumerator GetStudentsData(CourseData data, int pageIndex = 1)
        {
            // Find the relative course data 
            CourseData _column = CollectionOfCourseData[data.uuid];

            // This peace of code make sure that if student data is not fetch yet and the total course count is 0 
            // if fetched and totalEnterolled count is 0 so we will avoid re fetching the student data again and again 
            if (!_column.IsAllStudentsDataFetched() || _column.TotalEnrolledStudentsCount == 0)
            {
                // Clear Data
                if (pageIndex == 1)
                {
                    // Clearing happens only inside the guard, so when the guard skips, page 1
                    // keeps the existing list.
                    _column.ListOfEnrolledStudents.Clear();
                }

                // string.Format renders the bool the same way interpolation does, as True or
                // False.
                string _params = $"&parentId={data.uuid}&page={pageIndex}&rp={EnteriesPerCall}&isMaster={data.isMaster}" +
                                    string.Format("&isEditable={0}&isMobile=1", data.isEditable);

                string _filter = $"{SysalinAPI.BaseUrl}/{k_GetEnrolledStudentsAPI}{_params}";

                using (var request = UnityWebRequest.Get(_filter))
                {
                    yield return request.SendWebRequest();

                    if (request.responseCode != (long)System.Net.HttpStatusCode.OK)
                    {
                        Debug.Log(request.error);
                    }
                    else
                    {
                        if (request.downloadHandler != null)
                        {
                            JSONNode _response = JSON.Parse(request.downloadHandler.text);

                            // Overwritten with the server total on every page; a reply of 0 keeps
                            // the guard above open for later calls.
                            _column.TotalEnrolledStudentsCount = _response["count"].AsInt;

                            foreach (JSONNode _node in _response["data"].AsArray.Values)
                            {
                                _column.ListOfEnrolledStudents.Add(_node);
                            }
                        }
                    }
                }
            }
            // Guarantees at least one yield when the guard skips the request.
            yield return null;
        }

        /// <summary>
        /// Reports through callbacks instead of the cache: success passes the parsed reply body,
        /// failure passes request.error run through the JSON parser.
        /// </summary>
        public static IEnumerator EnrollCourse(string courseUuid, System.Action<JSONNode> OnActionComplete,
                                                                                        System.Action<JSONNode> OnFailure)
        {
            string _filter = $"{SysalinAPI.BaseUrl}/{k_EnrolllCourseCmd}&key={courseUuid}";

            using (var request = UnityWebRequest.Get(_filter))
            {
                yield return request.SendWebRequest();

                // Any status other than 200 counts as failure, including a transport error with
                // code 0.
                if (request.responseCode != (long)System.Net.HttpStatusCode.OK)
                {
                    OnFailure?.Invoke(JSON.Parse(request.error));
                }
                else
                {
                    if (request.downloadHandler != null)
                    {
                        JSONNode _response = JSON.Parse(request.downloadHandler.text);

                        OnActionComplete?.Invoke(_response);
                    }
                }
            }

        }

        /// <summary>
        /// The caller should read isCourseMarked only after this coroutine has finished; it is
        /// false while the request is still in flight.
        /// </summary>
        public static IEnumerator MarkCourseAsCompleted(CourseData data)
        {
            isCourseMarked = false;

            string _filter = $"{SysalinAPI.BaseUrl}/{k_MarkCourseAsCompletedAPI}&key={data.uuid}&isMobile=1&isMaster={data.isMaster}";

            using (var request = UnityWebRequest.Get(_filter))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(request.error);
                    isCourseMarked = false;
                }
                else
                {
                    isCourseMarked = true;
                }
            }
        }

        /// <summary>
        /// Marks a lesson by its sequence number within the course rather than by a lesson uuid.
        /// </summary>
        public static IEnumerator MarkLessonAsCompleted(string course_uuid, int lessonNumber)
        {
            isLessonMarked = false;

            string _filter = $"{SysalinAPI.BaseUrl}/{k_MarkLessonAsCompletedAPI}&course_uuid={course_uuid}&seq={lessonNumber}&isMobile=1";

            using (var request = UnityWebRequest.Get(_filter))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(request.error);
                    isLessonMarked = false;
                }
                else
                {
                    isLessonMarked = true;
                }
            }
        }


        /// <summary>
        /// Sends the rating and note as query parameters of a GET request; the result is read from
        /// isRaited once the coroutine ends.
        /// </summary>
        public static IEnumerator PublishReview(CourseData data, int rating, string note)
        {
            isRaited = false;

            // A null note is sent as an empty string, and the note is percent-escaped so spaces
            // and ampersands cannot split the query; rating is sent as given.
            string _filter = $"{SysalinAPI.BaseUrl}/{k_SendReviweCmd}&key={data.uuid}" +
                                $"&stars={rating}&note={Uri.EscapeDataString(note ?? string.Empty)}&isMaster={data.isMaster}&isEditable={data.isEditable}";

            using (var request = UnityWebRequest.Get(_filter))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(request.error);
                    isRaited = false;
                }
                else
                {
                    isRaited = true;
                }
            }
        }

        /// <summary>
        /// Synchronous lookup in the cache; throws KeyNotFoundException for an uuid that has not
        /// been loaded.
        /// </summary>
        public static CourseData GetCourse(string course_uuid)
        {
            return CollectionOfCourseData[course_uuid];
        }
    }
}

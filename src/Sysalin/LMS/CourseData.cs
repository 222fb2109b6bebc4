/*
 * Client-side model of one course, filled from server JSON. AddData can be called again on the
 * same object and changes only the fields whose keys are present, so partial responses merge into
 * it. Lessons, reviews and enrolled students are appended by callers page by page, and the
 * IsAll...Fetched checks compare what is loaded with the server totals to decide whether another
 * page is needed. Progress comes from the loaded lessons when there are any, and from the server's
 * percentage otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using API;
using Utils;

namespace Sysalin.LMS
{
    public class CourseData
    {
        public string uuid;
        public bool isEnrolled = false;
        public bool isCompleted = false;
        public bool isLocked = false;
        public string title;
        public string description;
        public string coverLink;
        public string authorName;
        public DateTime creationDate;
        public string category;
        public float rating;
        /// <summary>
        /// Returned by GetTakenLessonsCount; LessonButton uses it to decide which lessons are
        /// locked.
        /// </summary>
        public int Sequence;
        /// <summary>
        /// ClassTaken, TotalReviewCount, TotalEnrolledStudentsCount, TimeSpent and CourseDuration
        /// are not filled by AddData, so they stay 0 unless something outside this class sets them.
        /// </summary>
        public int ClassTaken;
        public int CourseProgess;
        /// <summary>
        /// Private and set only from the "lessonCount" key; GetProgress and the paging checks
        /// divide by it or compare against it.
        /// </summary>
        int TotalLessonCount;
        public int TotalReviewCount;
        public int TotalEnrolledStudentsCount;
        public int TimeSpent;
        public int CourseDuration;

        public bool isMaster;
        public bool isEditable = false;
        public bool testTaken;
        public event System.Action OnCourseCompleted;

        /// <summary>
        /// True only when the list exists and holds at least one lesson.
        /// </summary>
        public bool HasLessons => ListOfLessons != null && ListOfLessons.Count > 0;

        public List<LessonData> ListOfLessons = new List<LessonData> { };
        public List<JSONNode> ListOfReviews = new List<JSONNode>();
        public List<JSONNode> ListOfEnrolledStudents = new List<JSONNode>();

        public CourseData(JSONNode node)
        {
            AddData(node);
        }

        public void AddData(JSONNode node)
        {
            // Each key is checked with HasKey, so a missing key keeps the earlier value: a node
            // holding only "rating" changes only the rating.
            if (node.HasKey("uuid"))
            {
                uuid = node["uuid"].Value;
            }
            if (node.HasKey("isEnrolled"))
            {
                isEnrolled = node["isEnrolled"].AsBool;
            }
            if (node.HasKey("isCompleted"))
            {
                isCompleted = node["isCompleted"].AsBool;
            }
            if (node.HasKey("isLocked"))
            {
                isLocked = node["isLocked"].AsBool;
            }
            if (node.HasKey("title"))
            {
                title = node["title"].Value;
            }
            if (node.HasKey("descript"))
            {
                description = node["descript"].Value;
            }
            if (node.HasKey("owner"))
            {
                authorName = node["owner"].Value;
            }
            if (node.HasKey("lessonCount"))
            {
                TotalLessonCount = node["lessonCount"].AsInt;
            }

            if (node.HasKey("sequence"))
            {
                Sequence = node["sequence"].AsInt;
            }
            
            if (node.HasKey("courseProgess"))
            {
                var strProgess = node["courseProgess"].Value;
                // A value such as "45%" has the percent sign removed and parses to 45, and a blank
                // value gives 0. Other text that is not a whole number makes int.Parse throw
                // FormatException.
                CourseProgess = string.IsNullOrWhiteSpace(strProgess) ? 0 : int.Parse(strProgess.Replace("%", "")); 
            }
            if (node.HasKey("createTime"))
            {
                // Parsed with the culture from Helper.UsCulture; text that cannot be read as a
                // date throws FormatException.
                creationDate = Convert.ToDateTime(node["createTime"].Value, Helper.UsCulture);
            }
            if (node.HasKey("coverUrl"))
            {
                coverLink = node["coverUrl"].Value;
            }
            if (node.HasKey("category"))
            {
                category = node["category"].Value;
            }
            if (node.HasKey("rating"))
            {
                rating = node["rating"].AsFloat;
            }
            if (node.HasKey("isMaster"))
            {
                isMaster = node["isMaster"].AsBool;
            }
            if (node.HasKey("isEditable"))
            {
                isEditable = node["isEditable"].AsBool;
            }
            if (node.HasKey("testTaken"))
            {
                testTaken = node["testTaken"].AsBool;
            }
        }

        /// <summary>
        /// An already completed course waits one frame and never calls onComplete. Otherwise the
        /// coroutine waits for the API call and calls onComplete only if the shared static
        /// SysalinLMSAPI.isCourseMarked flag is set afterwards.
        /// </summary>
        public IEnumerator MarkCourseAsCompleted(Action onComplete)
        {
            if (isCompleted)
            {
                yield return null;
            }
            else
            {
                yield return API.SysalinLMSAPI.MarkCourseAsCompleted(this);
                if (SysalinLMSAPI.isCourseMarked)
                {
                    onComplete?.Invoke();
                }
            }
        }
        public float GetRating()
        {
            return rating;
        }
        /// <summary>
        /// Linear search; returns the first lesson with a matching uuid, or null if none matches.
        /// </summary>
        public LessonData GetLesson(string lessonUuid)
        {
            foreach (var lesson in ListOfLessons)
            {
                if (lesson.uuid == lessonUuid)
                {
                    return lesson;
                }
            }
            return null;
        }

        public int GetTakenLessonsCount()
        {
            return Sequence;
        }

        public int GetLessonCompletedCount()
        {
            return ClassTaken;
        }

        public int GetTotalLessonsCount()
        {
            return TotalLessonCount;
        }

        /// <summary>
        /// Returns the first lesson in list order whose orderNumber is above the current one. This
        /// is the next lesson only if the list is sorted ascending: with orders 1, 2, 4 and a
        /// current order of 2, it returns lesson 4.
        /// </summary>
        public LessonData GetNextLesson(int currentLessonOrder)
        {
            if (ListOfLessons.Count == 0) return null;

            for (int i = 0; i < ListOfLessons.Count; i++)
            {
                if (ListOfLessons[i].orderNumber >= currentLessonOrder + 1)
                {
                    return ListOfLessons[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Scans from the end for the first lesson whose orderNumber is at most current minus one:
        /// with orders 1, 2, 4 and a current order of 4, it returns lesson 2.
        /// </summary>
        public LessonData GetPreviousLesson(int currentLessonOrder)
        {
            if (ListOfLessons.Count == 0) return null;

            for (int i = ListOfLessons.Count - 1; i >= 0; i--)
            {
                if (ListOfLessons[i].orderNumber <= currentLessonOrder - 1)
                {
                    return ListOfLessons[i];
                }
            }

            return null;
        }

        public bool HasLesson { get; set; }

        public int GetTimeSpent()
        {
            return TimeSpent;
        }

        public int GetCourseDuration()
        {
            return CourseDuration;
        }

        /// <summary>
        /// Counts completed loaded lessons against the server total, not against the loaded count.
        /// The result is truncated: 3 of 8 gives 37.
        /// </summary>
        public int GetProgress()
        {
            if (ListOfLessons.Count == 0)
            {
                return CourseProgess;
            }

            int currentIndex = 0;

            foreach (var lesson in ListOfLessons)
            {
                if (lesson.isCompleted)
                {
                    currentIndex++;
                }
            }

            return (int)(((float)currentIndex / (float)GetTotalLessonsCount()) * 100f);
        }

        public void ClearLessons()
        {
            ListOfLessons.Clear();
        }

        /// <summary>
        /// Adds without checking for duplicates, so loading the same page twice repeats its
        /// lessons.
        /// </summary>
        public void AppendLessons(List<LessonData> newLesson)
        {
            ListOfLessons.AddRange(newLesson);
        }

        /// <summary>
        /// Uses &gt;=, so a list longer than the total still counts as complete, and a total of 0
        /// always counts as complete.
        /// </summary>
        public bool IsAllLessonsFetched()
        {
            return ListOfLessons.Count >= TotalLessonCount;
        }
        public bool IsAllReviewsFetched()
        {
            return ListOfReviews.Count >= TotalReviewCount;
        }
        public bool IsAllStudentsDataFetched()
        {
            return ListOfEnrolledStudents.Count >= TotalEnrolledStudentsCount;
        }
    }
}

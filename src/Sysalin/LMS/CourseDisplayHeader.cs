/*
 * Fills a course details header. Set stores the course and writes the title, description, author,
 * creation date, duration and rating into whichever text fields are assigned. Each field is
 * null-checked, so the same component works in layouts that use only some of them. Refresh
 * rewrites the fields that can change as lessons load (duration, classes taken, time spent). While
 * the header is enabled, every LessonsContainer.OnLessonsReceived event triggers Refresh.
 */
using SimpleJSON;
using TMPro;
using UI;
using UnityEngine;

namespace Sysalin.LMS
{
    public class CourseDisplayHeader : MonoBehaviour
    {
        [SerializeField] TMP_Text courseName;
        [SerializeField] TMP_Text description;
        [SpaceAttribute(10)]
        [SerializeField] TMP_Text authorName;
        [SerializeField] TMP_Text creationDate;
        [SerializeField] TMP_Text duration;
        [SerializeField] TMP_Text timeSpent;
        [SerializeField] TMP_Text classesTaken;
        [SpaceAttribute(10)]
        [SerializeField] StarRatingDisplay starDisplay;

        /// <summary>
        /// Font size for the heading part of each field. Each field is built as
        /// "&lt;size=22&gt;Heading:&lt;/size&gt;&lt;br&gt;value", using TextMeshPro rich-text tags.
        /// </summary>
        const int k_courseDetailsHeadingSize = 22;

        CourseData courseData;

        void OnEnable()
        {
            // Subscribing in OnEnable and unsubscribing in OnDisable means only visible headers
            // refresh, and the static event does not keep a reference to a disabled or destroyed
            // header.
            LessonsContainer.OnLessonsReceived += OnLessonsReceived;
        }

        void OnDisable()
        {
            LessonsContainer.OnLessonsReceived -= OnLessonsReceived;
        }

        void OnLessonsReceived()
        {
            Refresh();
        }

        public void Set(CourseData cd)
        {
            courseData = cd;
            if (courseName != null)
            {
                courseName.text = cd.title;
            }

            if(description != null)
            {
                description.text = cd.description;
            }

            if(authorName != null)
            {
                authorName.text = "<size=" + k_courseDetailsHeadingSize + ">Author:</size>" + "<br>" + cd.authorName;
            }

            if(duration != null)
            {
                duration.text = "<size=" + k_courseDetailsHeadingSize + ">Duration:</size>" + "<br>" + cd.GetCourseDuration().ToString() + " Mins";
            }

            if(creationDate != null)
            {
                // In the custom format the "/" is the current culture's date separator, so the
                // output can differ between cultures.
                creationDate.text = "<size=" + k_courseDetailsHeadingSize + ">Creation Time:</size>" + "<br>" + cd.creationDate.ToString("MM/dd/yyyy");
            }

            if(starDisplay != null)
            {
                starDisplay.SetChangeReviewStars(cd.rating);
            }

            Refresh();
        }

        /// <summary>
        /// Changes only the stars; the stored course's rating field is left as it was.
        /// </summary>
        public void SetRating(float rating)
        {
            if(starDisplay != null)
            {
                starDisplay.SetChangeReviewStars(rating);
            }
        }

        /// <summary>
        /// Does nothing until Set has stored a course. "Classes Taken" shows Sequence through
        /// GetTakenLessonsCount.
        /// </summary>
        public void Refresh()
        {
            if(courseData != null)
            {
                if(duration != null)
                {
                    duration.text = "<size=" + k_courseDetailsHeadingSize + ">Duration:</size>" + "<br>" + courseData.GetCourseDuration().ToString() + " Mins";
                }

                if(classesTaken != null)
                {
                    classesTaken.text = "<size=" + k_courseDetailsHeadingSize + ">Classes Taken:</size>" + "<br>" + courseData.GetTakenLessonsCount().ToString();
                }

                if(timeSpent != null)
                {
                    timeSpent.text = "<size=" + k_courseDetailsHeadingSize + ">Time Spent:</size>" + "<br>" + courseData.GetTimeSpent().ToString() + " Mins";
                }
            }
        }
    }
}

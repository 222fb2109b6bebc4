/*
 * A single lesson read from JSON. The constructor reads every field directly, and its order number
 * falls back to 0 when the value is missing or the text "null". Two helpers format the same
 * duration number in different units. MarkAsCompleted asks the server to mark the lesson and, on
 * success, updates the flag and notifies listeners.
 */
using System;
using System.Collections;
using SimpleJSON;
using API;
using UnityEngine;

namespace Sysalin.LMS
{
    public class LessonData
    {
        public string uuid;
        public string course_uuid;
        public int orderNumber;
        public string lessonName;
        /// <summary>
        /// This default is always replaced by the constructor's lowercased value.
        /// </summary>
        public string lessonType = "Video";
        public int duration;
        public string dataURL;
        public bool isCompleted;

        public event System.Action OnLessonCompleted;

        public LessonData(JSONNode node)
        {
            uuid = node["uuid"].Value;
            course_uuid = node["course"].Value;
            isCompleted = node["isCompleted"].AsBool;
            // A "null" string or a blank value gives 0; anything else goes through AsInt.
            orderNumber = node["orderNo"].Value == "null" || string.IsNullOrWhiteSpace(node["orderNo"].Value) ? 0 : node["orderNo"].AsInt;
            lessonName = node["title"].Value;
            lessonType = node["lesson_type"].Value.ToLower();

            duration = node["duration"].AsInt;
            dataURL = node["url"].Value;
        }

        public void SetOrderNumber(int newOrder)
        {
            this.orderNumber = newOrder;
        }

        /// <summary>
        /// Treats duration as seconds and leaves out zero parts: 3725 gives "1 Hrs 2 Mins 5 Sec "
        /// with a trailing space, and 0 gives an empty string. TimeSpan.Hours excludes whole days,
        /// so 90000 gives "1 Hrs ".
        /// </summary>
        public string GetFormatedDuration()
        {
            string userMessage = "";

            TimeSpan t = TimeSpan.FromSeconds(duration);

            if (t.Hours != 0)
            {
                userMessage += t.Hours.ToString() + " Hrs ";
            }
            if (t.Minutes != 0)
            {

                userMessage += t.Minutes.ToString() + " Mins ";
            }
            if (t.Seconds != 0)
            {
                userMessage += t.Seconds + " Sec ";
            }
            return userMessage;
        }

        /// <summary>
        /// Treats the same number as minutes without converting it: 3725 gives "3725 Mins".
        /// </summary>
        public string GetMintDuration()
        {
            string userMessage = duration.ToString() + " Mins";

            return userMessage;
        }

        /// <summary>
        /// Success is read from the static SysalinLMSAPI.isLessonMarked after the call. On failure
        /// neither the event nor the callback runs; on success the event fires before the callback.
        /// </summary>
        public IEnumerator MarkAsCompleted(Action<bool> onActionComplete = null)
        {
            yield return SysalinLMSAPI.MarkLessonAsCompleted(course_uuid, orderNumber);
            if (!SysalinLMSAPI.isLessonMarked)
            {
                yield break;
            }

            isCompleted = true;
            OnLessonCompleted?.Invoke();
            onActionComplete?.Invoke(isCompleted);
        }
    }
}

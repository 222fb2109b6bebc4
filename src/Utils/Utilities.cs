/*
 * Static helpers for UTC timestamps, avatar image addresses and English ordinal dates.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Utils
{
    public class Utilities : MonoBehaviour
    {

        public static string GetCurrentTime()
        {
            var utcTime = DateTime.Now;
            utcTime = utcTime.ToUniversalTime();
            // Local time converted to UTC, with milliseconds and a literal Z.
            return utcTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }

        public static string GetUserAvatarURL (string receiverUuid)
        {
            // Appends the uuid and .png to a fixed avatar service base address.
            return "https://api.multiavatar.com/" + receiverUuid + ".png";
        }

        public static string GetCustomFormattedDate(DateTime date , bool formatSize = false , int size = 20)
        {
            CultureInfo culture = new CultureInfo("en-US");
            string formattedDate = date.ToString("MMMM d, yyyy", culture);

            int day = date.Day;
            string daySuffix;

            // Days 11–13 take "th". Otherwise the last digit picks st, nd or rd for 1, 2 or 3: 22
            // gives 22nd, 12 gives 12th, 23 gives 23rd.
            if (day >= 11 && day <= 13)
            {
                daySuffix = "th";
            }
            else
            {
                switch (day % 10)
                {
                    case 1:
                        daySuffix = "st";
                        break;
                    case 2:
                        daySuffix = "nd";
                        break;
                    case 3:
                        daySuffix = "rd";
                        break;
                    default:
                        daySuffix = "th";
                        break;
                }
            }

            // With formatSize, the suffix is wrapped in a rich-text size tag, e.g. size 20 gives
            // 22<size=20>nd</size>.
            string formattedDay = day.ToString() + (formatSize ? $"<size={size}>{daySuffix}</size>" : daySuffix);
            // Rebuilds the text so the suffix follows the day field only.
            formattedDate = date.ToString("MMMM", culture) + " " + formattedDay + ", " + date.ToString("yyyy", culture);

            return formattedDate;
        }


    }
}

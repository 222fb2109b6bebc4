using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    /// <summary>
    /// Shared formatting, parsing and UI helpers. Dates and numbers that travel to the server use
    /// the US culture, so a device locale with comma decimals never reaches a query string.
    /// </summary>
    public static class Helper
    {
        public static readonly CultureInfo UsCulture = new CultureInfo("en-US");

        /// <summary>
        /// Case-insensitive comparison of trimmed strings; two blank values are equal.
        /// </summary>
        public static bool AreEqualStrings(this string first, string second)
        {
            return string.Equals((first ?? string.Empty).Trim(), (second ?? string.Empty).Trim(),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes every file and sub folder of the folder, keeping the folder itself.
        /// </summary>
        public static void ClearAllInFolder(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            {
                return;
            }
            foreach (var file in Directory.GetFiles(path))
            {
                File.Delete(file);
            }
            foreach (var dir in Directory.GetDirectories(path))
            {
                Directory.Delete(dir, true);
            }
        }

        public static void DestroyChilds(Transform parent)
        {
            if (parent == null)
            {
                return;
            }
            for (var i = parent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Time of day as "hh:mm AM".
        /// </summary>
        public static string FomatedTime(DateTime date)
        {
            return date.ToString("hh:mm tt", UsCulture);
        }

        /// <summary>
        /// "03/07/2024", or with the month as text on two lines, "Mar 07\n2024".
        /// </summary>
        public static string FormatDateShort(DateTime date, bool monthAsText = false)
        {
            return monthAsText ? date.ToString("MMM dd\nyyyy", UsCulture) : date.ToString("MM/dd/yyyy", UsCulture);
        }

        public static string FormatDateWithTime(DateTime date)
        {
            return date.ToString("MM/dd/yyyy hh:mm tt", UsCulture);
        }

        /// <summary>
        /// Ten digits become "(555) 123-4567", eleven with a leading 1 "+1 (555) 123-4567"; other
        /// lengths are grouped as far as they go, so partial input formats while it is typed.
        /// </summary>
        public static string FormatPhone(this string phone)
        {
            var digits = OnlyNumbers(phone);
            var prefix = string.Empty;
            if (digits.Length == 11 && digits[0] == '1')
            {
                prefix = "+1 ";
                digits = digits.Substring(1);
            }
            if (digits.Length > 10)
            {
                return digits;
            }
            if (digits.Length > 6)
            {
                return $"{prefix}({digits.Substring(0, 3)}) {digits.Substring(3, 3)}-{digits.Substring(6)}";
            }
            if (digits.Length > 3)
            {
                return $"{prefix}({digits.Substring(0, 3)}) {digits.Substring(3)}";
            }
            return prefix + digits;
        }

        /// <summary>
        /// Milliseconds since the Unix epoch of the start of the given day; 0 for a blank or
        /// unreadable date, which callers treat as "no date".
        /// </summary>
        public static long GetMillisecondsDate(string date)
        {
            return TryParseDate(date, out var value) ? ToUnixMilliseconds(value.Date) : 0;
        }

        /// <summary>
        /// Milliseconds since the Unix epoch of the last millisecond of the given day; 0 when blank.
        /// </summary>
        public static long GetMillisecondsDateEndDay(string date)
        {
            return TryParseDate(date, out var value) ? ToUnixMilliseconds(value.Date.AddDays(1).AddMilliseconds(-1)) : 0;
        }

        /// <summary>
        /// Unix time in milliseconds of the given local time, as text for a form field.
        /// </summary>
        public static string GetTimestamp(DateTime value)
        {
            return ToUnixMilliseconds(value).ToString(CultureInfo.InvariantCulture);
        }

        public static string OnlyNumbers(string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : new string(text.Where(char.IsDigit).ToArray());
        }

        public static void RebuildLayout(this ContentSizeFitter fitter)
        {
            if (fitter == null)
            {
                return;
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(fitter.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Accented letters lose their accents ("é" → "e"); anything else outside printable ASCII
        /// is dropped.
        /// </summary>
        public static string ToASCII(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            var decomposed = text.Normalize(NormalizationForm.FormD);
            var builder = new StringBuilder(decomposed.Length);
            foreach (var c in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(c);
                }
            }
            return ToASCIIBase(builder.ToString());
        }

        /// <summary>
        /// Keeps printable ASCII only (32–126), e.g. for header values.
        /// </summary>
        public static string ToASCIIBase(string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : new string(text.Where(c => c >= 32 && c <= 126).ToArray());
        }

        /// <summary>
        /// Short text for an HTTP status code, shown to the user when a request fails.
        /// </summary>
        public static string ToMessage(this long responseCode)
        {
            switch (responseCode)
            {
                case 0: return "No connection to the server. Try again later";
                case 400: return "Bad request";
                case 401:
                case 403: return "Not allowed. Please sign in again";
                case 404: return "Not found";
                case 408: return "The server took too long to answer";
                default:
                    return responseCode >= 500 ? "Server problem. Try again later" : $"Request failed ({responseCode})";
            }
        }

        private static bool TryParseDate(string date, out DateTime value)
        {
            value = default;
            if (string.IsNullOrWhiteSpace(date))
            {
                return false;
            }
            return DateTime.TryParse(date, UsCulture, DateTimeStyles.AssumeLocal, out value)
                   || DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out value);
        }

        private static long ToUnixMilliseconds(DateTime value)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Local)).ToUnixTimeMilliseconds();
        }
    }
}

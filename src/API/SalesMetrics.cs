/*
 * Fetches paged sales metrics and the list of metric categories from the server as Unity web
 * request coroutines, and keeps the results in static lists that other code reads.
 * GetSalesMetricsData builds a query URL from a category command, time frame, grouping and sort
 * settings, then appends each returned record to SalesMetricsCombinedData as a row of at most five
 * cells. Row 0 of that list is a header of column names, taken from the first record of a new
 * request, and later pages reuse it to choose their values. Paging state is shared static state,
 * so a sequence of pages starts with a call that sets isNewRequest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace API
{
    /// <summary>
    /// Flattens one JSON record into a string map from each child's key to its value as text; a
    /// repeated key keeps the last value.
    /// </summary>
    public class SalesMetricsData
    {
        public Dictionary<string, string> Metrics { get; set; }
        public SalesMetricsData(JSONNode node)
        {
            Metrics = new Dictionary<string, string>();
            foreach (var item in node)
            {
                Metrics[item.Key] = item.Value.Value;
            }
        }
    }

    /// <summary>
    /// One category from the server: a display label and the command string that
    /// GetSalesMetricsData appends to the base URL.
    /// </summary>
    public class MetricsCategory
    {
        public string label;
        public string cmd;

        public static MetricsCategory Parse(JSONNode node)
        {
            return new MetricsCategory
            {
                label = (string)node["label"],
                cmd = (string)node["cmd"]
            };
        }
    }

    /// <summary>
    /// One row of up to five cells, used both as the header row of column names and as a data row.
    /// </summary>
    public class SalesMetricsEntry
    {
        public string label1 { get; set; }
        public string label2 { get; set; }
        public string label3 { get; set; }
        public string label4 { get; set; }
        public string label5 { get; set; }

        public SalesMetricsEntry(string l1, string l2, string l3, string l4, string l5)
        {
            label1 = l1;
            label2 = l2;
            label3 = l3;
            label4 = l4;
            label5 = l5;
        }
    }

    public static class SalesMetricsAPI
    {
        private static string baseEndpoint = "modules/plugins/metrics/metrics_group_cmd.jsp";
        /// <summary>
        /// Row 0 is the header once a new request has returned data; each later page's rows are
        /// appended in order after it.
        /// </summary>
        public static List<SalesMetricsEntry> SalesMetricsCombinedData = new List<SalesMetricsEntry>();

        public static List<MetricsCategory> MetricsCategories = new List<MetricsCategory>();

        /// <summary>
        /// A page of 1 or less always passes the page check; a higher page returns at once, without
        /// calling callback, unless it is past currentPage and at most totalPages. Example: with
        /// currentPage 2 and totalPages 5, page 2 stops, page 3 goes on, page 6 stops.
        /// </summary>
        public static IEnumerator GetSalesMetricsData(int page, string startDate, string endDate, string group,
            string cmd, string selectedDateType, string sortOrder, string sortBy, Action callback, bool isNewRequest = false)
        {
            if (isNewRequest)
            {
                currentPage = 1;
                SalesMetricsCombinedData.Clear();
                _metricSortTypeArray.Clear();
            }

            if (page > 1)
            {
                if (page <= currentPage || page > totalPages)
                {
                    yield break;
                }
            }
            // currentPage moves forward before the request and is restored if the request fails,
            // so the same page can be asked for again.
            int previousPage = currentPage;
            currentPage = page;
            // Create the URL with parameters
            string url = SysalinAPI.BaseUrl + "/" + cmd + "&tframe=" + selectedDateType.ToLower();
            if (selectedDateType.ToLower() == "custom")
            {
                url += "&start=" + startDate + "&end=" + endDate;
            }

            // pageSize is the value the previous response reported, or 20 before any response.
            url += $"&group={group}&sort_order={sortOrder}&page={page}&pageSize={pageSize}";
            if (!string.IsNullOrEmpty(sortBy))
            {
                url += "&sort_by=" + sortBy;
            }

            // Start the request
            using UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("API Request Failed: " + request.error);
                currentPage = previousPage;
                callback?.Invoke();
            }
            else
            {
                if (request.downloadHandler != null)
                {
                    // Totals are overwritten by every successful response, and a missing key reads
                    // as 0.
                    JSONNode json = JSON.Parse(request.downloadHandler.text);
                    totalRecords = json["totalRecords"].AsInt;
                    totalPages = json["totalPageNo"].AsInt;
                    pageSize = json["pageSize"].AsInt;

                    var array = json["data"].AsArray;

                    List<string> labels = new List<string>();
                    // The header is built only for a new request on an empty list with at least
                    // one record: the first five keys other than Uuid, in JSON order, with empty
                    // strings for missing slots. Example: keys Uuid, A, B give A, B, "", "", "".
                    if (SalesMetricsCombinedData.Count == 0 && array.Count > 0 && isNewRequest)
                    {
                        var data = new SalesMetricsData(array[0]);
                        foreach (var item in data.Metrics.Keys)
                        {
                            if (item != "Uuid")
                            {
                                if (!labels.Contains(item))
                                {
                                    if (labels.Count < 5)
                                    {
                                        labels.Add(item);
                                    }
                                }

                                // Every non-Uuid key gets a sort entry, not only the first five;
                                // "Total Sales" is stored as "Total%20Sales" beside its plain
                                // name.
                                string encodedMetricName = item.Replace(" ", "%20");
                                _metricSortTypeArray.Add(new MetricSortType(encodedMetricName, item, false));
                            }
                        }
                        SalesMetricsCombinedData.Add(new SalesMetricsEntry(labels.Count > 0 ? labels[0] : "", labels.Count > 1 ? labels[1] : "",
                            labels.Count > 2 ? labels[2] : "", labels.Count > 3 ? labels[3] : "", labels.Count > 4 ? labels[4] : ""));
                    }
                    else if (SalesMetricsCombinedData.Count > 0)
                    {
                        labels.Add(SalesMetricsCombinedData[0].label1);
                        labels.Add(SalesMetricsCombinedData[0].label2);
                        labels.Add(SalesMetricsCombinedData[0].label3);
                        labels.Add(SalesMetricsCombinedData[0].label4);
                        labels.Add(SalesMetricsCombinedData[0].label5);
                    }

                    // A header name that is empty or absent from the record yields an empty cell.
                    foreach (var node in array)
                    {
                        SalesMetricsData data = new SalesMetricsData(node);
                        SalesMetricsCombinedData.Add(new SalesMetricsEntry(labels.Count > 0 && data.Metrics.ContainsKey(labels[0]) ? data.Metrics[labels[0]] : "",
                            labels.Count > 1 && data.Metrics.ContainsKey(labels[1]) ? data.Metrics[labels[1]] : "",
                            labels.Count > 2 && data.Metrics.ContainsKey(labels[2]) ? data.Metrics[labels[2]] : "",
                            labels.Count > 3 && data.Metrics.ContainsKey(labels[3]) ? data.Metrics[labels[3]] : "",
                            labels.Count > 4 && data.Metrics.ContainsKey(labels[4]) ? data.Metrics[labels[4]] : ""));
                    }

                    // The callback is also invoked on failure, so callers waiting for it are always
                    // notified.
                    callback?.Invoke();
                }
            }
        }

        public static int currentPage = 0;
        private static int pageSize = 20;
        public static int totalRecords { get; private set; }
        public static int totalPages { get; private set; }

        /// <summary>
        /// With totalPages still 0 this is false.
        /// </summary>
        public static bool hasMoreData => currentPage < totalPages;

        public static List<MetricSortType> _metricSortTypeArray = new List<MetricSortType>();

        /// <summary>
        /// Replaces MetricsCategories with the entries under the response's categories array; a
        /// failed request only logs an error, leaving the list as it was and not invoking callback.
        /// </summary>
        public static IEnumerator GetMetricsCategories(Action callback = null)
        {
            string url = SysalinAPI.BaseUrl + "/" + baseEndpoint + $"?cmd=categories";
            using UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("API Request Failed (Categories): " + request.error);
            }
            else
            {
                if (request.downloadHandler != null)
                {
                    var jsonString = SimpleJSON.JSONArray.Parse(request.downloadHandler.text)["categories"].AsArray;
                    MetricsCategories.Clear();
                    foreach (var json in jsonString)
                    {
                        MetricsCategory entry = MetricsCategory.Parse(json);
                        MetricsCategories.Add(entry);
                    }

                    callback?.Invoke();
                }
            }
        }
    }
}

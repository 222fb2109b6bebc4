/*
 * Fetches leaderboard data from the Sysalin server in two steps and keeps the results in shared
 * static lists. GetLeaderboardMetrics loads the list of boards, or reuses the copy cached in
 * PlayerPrefs when login can be skipped and no refresh is forced. GetLeaderboardData then loads
 * one board's entries and its display name, defaulting to the first fetched board. Both are
 * coroutines and do nothing until started, e.g. with StartCoroutine.
 */
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using global::API;
using SimpleJSON;
using System.Collections;
using UnityEngine;

namespace Sysalin.Widget.Leaderboard.API
{
	public static class SysalinLeaderboardAPI
	{
		private static string loadLeaderboard = "mobile/modules/plugins/leader_board_api.jsp?" +
			"cmd=fetch";

		public static string LeaderboardName = "Points";

		public static List<LeaderboardType> leaderBoards = new List<LeaderboardType>();

		public static List<SysalinLeaderBoardItem> leaderBoardItems = new List<SysalinLeaderBoardItem>();

		private const string k_LeaderFilterBaseParam = "lead_allocation_1y";

		public static IEnumerator GetLeaderboardMetrics(bool forced = false,
			string tframe = "today",
			string groupBy = "user")
		{
			// Both lists are emptied up front, so a failed request leaves them empty.
			leaderBoards.Clear();
			leaderBoardItems.Clear();

			if (SysalinAPI.CanSkipLogin &&
			   PlayerPrefs.HasKey("LeaderboardMetrics") &&
			   !forced)
			{

				JSONNode response = JSON.Parse(PlayerPrefs.GetString("LeaderboardMetrics"));
				leaderBoards.Clear();
				if (leaderBoards.Count == 0)
					leaderBoards = SysalinLeaderBoardAPIParser.GetLeaderboards(response);

				yield break;
			}

			// groupBy and tframe are appended without escaping.
			string url = SysalinAPI.BaseUrl + "/" + loadLeaderboard + "&filter=" + groupBy + "&tframe=" + tframe;

			var www = UnityWebRequest.Get(url);

			yield return www.SendWebRequest();

			// Any status other than 200 is only logged.
			if (www.responseCode != 200)
			{
				Debug.Log(www.error);
			}
			else
			{
				if (www.downloadHandler != null)
				{
					var responseString = www.downloadHandler.text;

					// The raw text is cached even when blank, but only non-blank text is parsed.
					PlayerPrefs.SetString("LeaderboardMetrics", www.downloadHandler.text);

					if (!string.IsNullOrWhiteSpace(responseString))
					{
						JSONNode response = JSON.Parse(responseString);
						leaderBoards = SysalinLeaderBoardAPIParser.GetLeaderboards(response);
					}

					// Reads from the cache return earlier and don't update this time.
					SysalinAPI.LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
				}
			}
		}

		public static IEnumerator GetLeaderboardData(string name,
			string tframe = "today",
			string startDate = "",
			string endDate = "",
			string groupBy = "user")
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				// A blank name falls back to the first board from GetLeaderboardMetrics, or to the
				// fixed default if no boards are loaded.
				name = leaderBoards.Count > 0 ? leaderBoards[0].name : k_LeaderFilterBaseParam;
			}

			string url = SysalinAPI.BaseUrl + "/" + loadLeaderboard +
						"&name=" + Uri.EscapeDataString(name) +
						"&filter=" + groupBy + "&tframe=" + tframe;
			if (tframe.Equals("custom"))
			{
				// Start and end dates are sent only for the custom time frame.
				url += "&start=" + startDate + "&end=" + endDate;
			}

			var www = UnityWebRequest.Get(url);

			yield return www.SendWebRequest();

			// On failure the previous items and LeaderboardName are left unchanged.
			if (www.responseCode != 200)
			{
				Debug.Log(www.error);
			}
			else
			{
				if (www.downloadHandler != null)
				{
					var responseString = www.downloadHandler.text;
					// Cached under its own key, so the board list cached under "LeaderboardMetrics"
					// is kept.
					PlayerPrefs.SetString("LeaderboardData", www.downloadHandler.text);

					if (!string.IsNullOrWhiteSpace(responseString))
					{
						JSONNode response = JSON.Parse(responseString);
						leaderBoardItems = SysalinLeaderBoardAPIParser.GetListElements(response);
						LeaderboardName = response["name"];
					}

					SysalinAPI.LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");

				}
			}
		}
	}

}

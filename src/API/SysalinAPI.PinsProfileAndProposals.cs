/*
 * Coroutines fetch map pins, the user profile, progress figures, proposal types and proposals, and
 * scheduler time slots from the server, and leave the results in static collections and strings
 * shared across the partial class. Each one builds its URL from base_Url plus an endpoint field
 * and sends a UnityWebRequest. On success it parses the body with SimpleJSON or keeps the raw
 * text, then stamps LastLoginDetails.LastUsageTime. GetPins can log in before fetching, and logs
 * in again when a response looks like a redirect or a login page. GetProposalsForPin runs
 * GetProposalTypes first, so proposalType is filled before proposals are read.
 */
using System;
using UnityEngine;
using TMPro;
using SimpleJSON;
using System.Collections.Generic;
using Utils;
using System.Collections;
using UnityEngine.Networking;
using System.Globalization;
using System.Linq;
using UnityEngine.UI;
using System.Security.Cryptography.X509Certificates;
using Shapes;
using static UnityEngine.Analytics.Analytics;

namespace API
{
	public static partial class SysalinAPI
	{
		/// <summary>
		/// sw and ne are the view corners, with x as longitude and y as latitude. Non-empty filters
		/// switch the request to POST. Each filter key then appears both as repeated query
		/// parameters and as a JSON array in the body.
		/// </summary>
		public static IEnumerator GetPins(Vector2 sw, Vector2 ne, Dictionary<string, List<string>> filters = null,
	bool resetCookies = false)
		{
			// The pin cache is dropped once it holds more than 3000 entries. At 3001 entries it is
			// cleared, and this fetch refills it with the current view only.
			if (currentPins.Count > 3000)
			{
				currentPins.Clear();
			}

			if (OnlineMaps.instance == null)
				yield break;

			if (!IsLoggedIn)
			{
				// Tries a token login first; if that still leaves the session logged out, the
				// fetch is abandoned.
				yield return LoginWithToken();

				if (!IsLoggedIn)
					yield break;
			}

			// Clusters are cleared before the request, so after a failed request the list stays
			// empty instead of keeping stale clusters.
			clusters.Clear();
			// Coordinates are formatted with Helper.UsCulture rather than the device culture, so
			// the query string does not change with the device locale.
			var url =
			$"{base_Url}/{getPinsUrl}&sw_lat={sw.y.ToString(Helper.UsCulture)}&sw_lng={sw.x.ToString(Helper.UsCulture)}&ne_lat={ne.y.ToString(Helper.UsCulture)}&ne_lng={ne.x.ToString(Helper.UsCulture)}&zoom={OnlineMaps.instance.zoom}";
			bool hasFilters = filters != null && filters.Count > 0;
			var body = new JSONObject();
			if(hasFilters)
			{
				foreach(var group in filters)
				{
					var arr = new JSONArray();
					foreach(var value in group.Value)
					{
						// For example, filters {"status": ["a","b"]} append &status=a&status=b and
						// produce the body {"status":["a","b"]}.
						url += $"&{group.Key}={value}";
						arr.Add(value);
					}
					body[group.Key] = arr;
				}
			}

			using var www = hasFilters ? new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST) : UnityWebRequest.Get(url);

			if(hasFilters)
			{
				byte[] bodyArray = System.Text.Encoding.UTF8.GetBytes(body.ToString());
				www.uploadHandler = new UploadHandlerRaw(bodyArray);
				www.uploadHandler.contentType = "application/json";
				// A UnityWebRequest built with the constructor has no download handler by default,
				// so one is attached here for reading the response text; UnityWebRequest.Get
				// already supplies one.
				www.downloadHandler = new DownloadHandlerBuffer();
			}

			// With resetCookies, the cookie cache is cleared and a Cookie header is built from
			// _cookie and authToken. Without a token, nothing is sent at all.
			if(resetCookies)
			{
				if(!string.IsNullOrWhiteSpace(authToken))
				{
					UnityWebRequest.ClearCookieCache();
					var tempCookie = $"{_cookie};authtoken={authToken};";
					www.SetRequestHeader("Cookie", Helper.ToASCIIBase(tempCookie));
				}
				else
				{
					yield break;
				}
			}

			yield return www.SendWebRequest();


			// A 302 or a login-looking body triggers a password login. The current response is
			// still processed below, and pins are not requested again.
			if(www.responseCode == (int)System.Net.HttpStatusCode.Found) //302
			{
				yield return Login(LastLoginDetails.Email , LastLoginDetails.Password);
			}
			else if(HasLoginText(www.downloadHandler))
			{
				yield return Login(LastLoginDetails.Email, LastLoginDetails.Password);
			}

			if(www.responseCode != (long)System.Net.HttpStatusCode.OK)
			{
				Debug.Log(www.error);
			}
			else if(www.downloadHandler != null)
			{
				if(string.IsNullOrWhiteSpace(www.downloadHandler.text))
					yield break;


				var data = JSON.Parse(www.downloadHandler.text);
				// Yields one frame after parsing, before the loop starts.
				yield return null;
				// An empty result may mean the session expired, so a login-looking body triggers a
				// token login before stopping.
				if(data.AsArray == null || data.AsArray.Count == 0)
				{
					if(HasLoginText(www.downloadHandler))
					{
						yield return LoginWithToken();
					}

					yield break;
				}

				if(!data.IsArray)
					yield break;

				var currentTime = 0;
				var maxTime = 50;
				// Entries without a uuid are zip-code clusters, entries with status "user" become
				// map users, and all others become markers.
				foreach(var pin in data.AsArray.Values)
				{
					var pinUuid = "";
					if(string.IsNullOrWhiteSpace(pin.ToString()))
					{
						continue;
					}

					var isCluster = false;
					if(pin.HasKey("uuid"))
					{
						pinUuid = pin["uuid"];
					}

					if(string.IsNullOrWhiteSpace(pinUuid))
					{
						isCluster = true;
					}

					if(isCluster)
					{
						if(!pin.HasKey("zip"))
							continue;
						var zip = pin["zip"];
						if(string.IsNullOrWhiteSpace(zip))
							continue;

						var cluster = new SysalinClusterPin();
						cluster.zip = pin["zip"];
						// A failed parse leaves the coordinate at 0.
						double.TryParse(pin["latitude"], NumberStyles.Any, Helper.UsCulture, out cluster.latitude);
						double.TryParse(pin["longitude"], NumberStyles.Any, Helper.UsCulture, out cluster.longitude);
						clusters.Add(cluster);
					}
					else
					{
						// For user pins, address1 holds the image path, lastname the label and
						// firstname an HTML colour string.
						if(pin["status"] == "user")
						{
							var user = new SysalinMapUser
							{
								uuid = pinUuid,
								imglink = base_Url + "/" + pin["address1"],
								label = pin["lastname"]
							};
							double.TryParse(pin["latitude"], NumberStyles.Any, Helper.UsCulture, out user.latitude);
							double.TryParse(pin["longitude"], NumberStyles.Any, Helper.UsCulture, out user.longitude);

							if(pin.HasKey("firstname"))
							{
								ColorUtility.TryParseHtmlString(pin["firstname"] , out user.color);
							}

							// Reuses a known SysalinUser when one exists, otherwise builds a
							// placeholder with role "none". The placeholder is not added to users.
							if(!users.TryGetValue(pinUuid , out user.user))
							{
								var u = new SysalinUser
								{
									uuid = user.uuid,
									label = user.label,
									role = "none",
									imgLink = user.imglink,
									pinColor = user.color
								};
								user.user = u;
							}

							sysalinMapUsers[pinUuid] = user;
							continue;
						}

						// Pins that ApiBuffer marks for deletion are skipped, so this fetch does
						// not bring them back.
						if(ApiBuffer.HasDeleteOldKey(pinUuid))
							continue;
						var markerPinData = SysalinMarker.ParsePinData(pin, true);
						// Yields a frame on every 50th marker. With 120 markers, it yields after
						// the 50th and the 100th.
						if(++currentTime % maxTime == 0)
						{
							yield return null;
						}

						// Keyed by uuid, so a repeated fetch updates existing pins instead of
						// duplicating them.
						currentPins[pinUuid] = markerPinData;

						pinUuid = null;
						markerPinData = null;
					}
				}

				data = null;
				LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
			}
			else
			{
				yield break;
			}
		}

	/// <summary>
	/// Waits until IsReady. When CanSkipLogin is set and forced is false, a non-blank profile
	/// cached in PlayerPrefs is used without any request.
	/// </summary>
	public static IEnumerator GetProfile(bool forced = false)
	{
		yield return new WaitUntil(() => IsReady);
		if (CanSkipLogin)
		{
			if (PlayerPrefs.HasKey("Profile") && !forced)
			{
				var playerData = PlayerPrefs.GetString("Profile");
				if (!string.IsNullOrWhiteSpace(playerData))
				{
					profile = JSON.Parse(PlayerPrefs.GetString("Profile"));
					GamificationAlgorithmManager.Instance.ParseConfigurationData();
					yield break;
				}
			}
		}

		var url = $"{base_Url}/{profileUrl}?cmd=get&uuid={userUuid}";
		using var www = UnityWebRequest.Get(url);
		yield return www.SendWebRequest();

		if (www.responseCode != (int)System.Net.HttpStatusCode.OK)
		{
			Debug.Log(url);
			Debug.Log(www.error);
		}
		else
		{
			if (www.downloadHandler != null)
			{
				string data = www.downloadHandler.text;
				// Caches the raw body under "Profile" so a later unforced call can skip the
				// request.
				PlayerPrefs.SetString("Profile", www.downloadHandler.text);
				profile = JSON.Parse(data);
				GamificationAlgorithmManager.Instance.ParseConfigurationData();
				LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
			}
		}
	}

	/// <summary>
	/// Same request as GetProgressData plus per_day=true. The role and level are fixed, and the raw
	/// text is stored in progressBarData for the caller to parse.
	/// </summary>
	public static IEnumerator GetProgressBarData(string timeFrame, string userId)
	{
		var url = $"{base_Url}/{progress}?&tframe={timeFrame}&userId={userId}&role=canvasser&level=intermediate&per_day=true";
		Debug.Log(url);
		using var www = UnityWebRequest.Get(url);
		yield return www.SendWebRequest();

		if(www.result != UnityWebRequest.Result.Success)
		{
			Debug.Log(www.error);
		}
		else
		{
			progressBarData = www.downloadHandler.text;
			LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
		}

	}
	public static IEnumerator GetProgressData(string timeFrame, string userId)
	{
		var url = $"{base_Url}/{progress}?&tframe={timeFrame}&userId={userId}&role=canvasser&level=intermediate";
		Debug.Log(url);
		using var www = UnityWebRequest.Get(url);
		yield return www.SendWebRequest();

		if(www.result != UnityWebRequest.Result.Success)
		{
			Debug.Log(www.error);
		}
		else
		{
			progressData = www.downloadHandler.text;
			LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
		}
	}

	public static IEnumerator GetProposalTypes()
	{
		// The list is cleared before the request, so any failure leaves it empty.
		proposalType.Clear();
		yield return CheckServerConnection();
		var url = $"{base_Url}/{getProposalTypes}";
		using var www = UnityWebRequest.Get(url);
		yield return www.SendWebRequest();
		Debug.Log(url);
		if (www.responseCode != (int)System.Net.HttpStatusCode.OK)
		{
			Debug.Log(www.error);
		}
		else
		{
			if (www.downloadHandler != null)
			{
				string data = www.downloadHandler.text;
				Debug.Log(data);
				// A body containing "error" anywhere, in any letter case, is ignored. The usage
				// time is still updated.
				if (!www.downloadHandler.text.ToLower().Contains("error"))
				{
					if (string.IsNullOrWhiteSpace(data))
						yield break;

					var array = JSON.Parse(data);
					// Each key and value of the "proposalType" object becomes one ProposalType.
					foreach (string key in array["proposalType"].Keys)
					{
						proposalType.Add(new ProposalType
						{
							key = key,
							value = array["proposalType"][key].Value
						});
					}
				}

				LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
			}
		}

	}

	public static IEnumerator GetProposalsForPin(string uuid)
	{
		// Loads proposal types first, so they are available alongside the proposals.
		yield return GetProposalTypes();
		listOfProposals.Clear();
		yield return CheckServerConnection();
		var url = $"{base_Url}/{getProposal}&parent_uuid={uuid}";
		using var www = UnityWebRequest.Get(url);
		yield return www.SendWebRequest();
		UnityEngine.Debug.Log(url);
		if (www.responseCode != (int)System.Net.HttpStatusCode.OK)
		{
			Debug.Log(www.error);
		}
		else
		{
			if (www.downloadHandler != null)
			{
				string data = www.downloadHandler.text;
				Debug.Log(data);
				if (!www.downloadHandler.text.ToLower().Contains("error"))
				{
					if (string.IsNullOrWhiteSpace(data))
						yield break;

					var jsonData = JSON.Parse(data);
					var temp = jsonData["items"].AsArray;
					foreach (KeyValuePair<string, JSONNode> item in temp)
					{
						// Each item is mapped with JsonUtility. The <br/> tags in the title and
						// subtitle become newlines, and the date is parsed separately, keeping its
						// default value if parsing fails.
						var proposalData = JsonUtility.FromJson<UI.ProposalData>(item.Value.ToString());
						proposalData.title = proposalData.title.Replace("<br/>", "\n");
						proposalData.subtitle = proposalData.subtitle.Replace("<br/>", "\n");
                        DateTime.TryParse(item.Value["date"], Helper.UsCulture, DateTimeStyles.None, out proposalData.date);
                        listOfProposals.Add(proposalData);
					} 
				}

				LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
			}
		}

	}



	public static IEnumerator GetTimeSlots(string startDate, string additionalQuery = "", string assigned = "", string zipcode = "")
	{
		// additionalQuery is appended verbatim, so it must begin with '&'. assigned and zipcode
		// are added only when they are not blank.
		var url = $"{base_Url}/{scheduler}&startTime={startDate}&terr=&team=&format=json{additionalQuery}";
		if (!string.IsNullOrWhiteSpace(assigned))
		{
			url += $"&assigned={assigned}";
		}
		if (!string.IsNullOrWhiteSpace(zipcode))
		{
			url += $"&zip={zipcode}";
		}
		using var www = UnityWebRequest.Get(url);

		yield return www.SendWebRequest();

		if (www.responseCode != (int)System.Net.HttpStatusCode.OK)
		{
			Debug.Log(www.error);
			// A failed request logs the error and shows a retry notification, and it leaves the
			// previous slots untouched.
			Notification.Instance.ShowError(global::Data.ErrorMessages.TryAgain);
		}
		else
		{
			if (www.downloadHandler != null)
			{
				var items = JSON.Parse(www.downloadHandler.text);
				Debug.Log(url);
				Debug.Log(items.ToString());
				allSlots.Clear();
				possibleTimeSlots.Clear();
				// "slots" is an object whose values are arrays. Each array entry becomes a Day
				// holding its parsed hour, slot count and date.
				foreach (JSONNode hours in items["slots"].AsObject.Values)
				{
					foreach (JSONNode item in hours.AsArray.Values)
					{
						var day = new Day
						{
							hour = Hour.Parse(item),
							slots = item["slots"].AsInt
						};
						DateTime.TryParse(item["date"], Helper.UsCulture, DateTimeStyles.None, out day.date);
						allSlots.Add(day);
					}
				}

				// Every non-null hour is collected in allSlots order, duplicates included.
				foreach (var slot in allSlots)
				{
					if (slot.hour != null)
					{
						possibleTimeSlots.Add(slot.hour);
					}
				}


				LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
			}
		}
	}
	}
}

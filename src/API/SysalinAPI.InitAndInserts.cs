/*
 * Startup and write-side network calls for a static API class, all written as Unity coroutines
 * that must be driven by the caller. Init reloads cached responses and saved login details, then
 * takes one of two paths. It either logs in again and replays the init payload saved earlier, or
 * it fetches fresh init data, stores it, and initializes subsystems. Failures on either path load
 * scene 0. InsertNote and InsertPin write the item into ApiBuffer before sending and remove it
 * only after a successful reply, so a failed request leaves it buffered. InsertProposal sends a
 * single request, and GetAreas builds SysalinArea objects for a map rectangle and hands them to a
 * callback; several paths retry LoginWithToken until IsLoggedIn or _isOfflineNotified becomes
 * true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using API.Data;
using Data;
using Map;
using SimpleJSON;
using UI;
using UnityEngine.SceneManagement;
using Utils;
using JsonUtility = UnityEngine.JsonUtility;
using Offline;

using AdvancedInputFieldPlugin;

namespace API
{
    #region SYSALINAPI CLASS
    public static partial class SysalinAPI
    {
        #region INIT

        /// <summary>
        /// The end result depends on saved state. If HasInit and CanSkipLogin are set, it logs in
        /// and replays the cached payload. If HasInit is set without manual login, it retries token
        /// login and on failure forces a session timeout. In every other case it clears stored
        /// markers and areas and downloads fresh init data.
        /// </summary>
        public static IEnumerator Init()
        {
            CachedAPIResponses.RetriveFromMemory();

            // The server host comes from the saved login details; baseUrl gets an https scheme in
            // front of it, while the requests in this file are built from base_Url.
            url = LastLoginDetails.ServerLink;
            
            baseUrl = "https://" + url;

            ForceSessionOut = false;

            IsInitialized = false;

            // Credentials are copied from the saved login details and _lastLogin is reset to zero.
            _username = LastLoginDetails.Email;
            _pass = LastLoginDetails.Password;
            _lastLogin = 0.0F;
            

            // The init payload saved by an earlier successful fetch is read before any request;
            // the HasInit paths pass it to InitInternal instead of downloading it again.
            string retJson = LastLoginDetails.InitData;

            // Both filter lists are emptied so entries from an earlier run of Init are not kept.
            filterApptTypes.Clear();
            filterJobTypes.Clear();

            string initUrl = base_Url + "/" + SysalinAPI.initUrl;

            SysalinListAPI.Init();

            // An input field that still had native keyboard focus from before the app paused is
            // deselected programmatically before startup continues.
            if (NativeKeyboardManager.Instance && NativeKeyboardManager.ActiveInputFieldBeforePause &&
                NativeKeyboardManager.ActiveInputFieldBeforePause.Selected)
            {
                NativeKeyboardManager.ActiveInputFieldBeforePause.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
            }
            
            // Stored images finish loading before any login attempt, and the following yield waits
            // one more frame.
            yield return DbImageSaver.LoadData();

            yield return null;
            
            if (HasInit)
            {
                // IsLoggedIn is reset so the checks below only pass after a login made during this
                // run.
                IsLoggedIn = false;
                if (CanSkipLogin)
                {
                    // With a network connection a token login is tried; without one the last
                    // stored authentication is used.
                    if (NetworkManager.CheckNetworkAvailablity())
                    {
                        yield return LoginWithToken();
                    }
                    else
                    {
                        yield return LoginWithLastAuth();
                    }

                    // Each pass sets the loading text, tries a token login and waits one second.
                    // The loop ends once logged in or once _isOfflineNotified is set. InitInternal
                    // runs after the loop in both cases, so with the offline flag the cached
                    // payload is replayed without a login.
                    while (!IsLoggedIn  && !_isOfflineNotified)
                    {
                        UI.LoadingScreenManager.Instance.SetLoadingText("trying to login...");
                        yield return LoginWithToken();
                        if (!IsLoggedIn && !_isOfflineNotified)
                            yield return new WaitForSeconds(1);
                    }

                    yield return InitInternal(retJson);
                    yield return InitSystems();
                    yield break;
                }
                else if (!IsManualLogin)
                {
                    UI.LoadingScreenManager.Instance.SetLoadingText("trying to login...");
                    // Here the cached payload is replayed only after a successful token login. If
                    // the loop ends because _isOfflineNotified was set, the code below forces the
                    // session out.
                    while (!IsLoggedIn && !_isOfflineNotified)
                    {
                        yield return LoginWithToken();
                        if (IsLoggedIn)
                        {
                            yield return InitInternal(retJson);
                            yield return InitSystems();
                            yield break;
                        }

                        if (!IsLoggedIn && !_isOfflineNotified)
                            yield return new WaitForSeconds(1);
                    }
                    // ForceSessionOut is set before scene 0 is loaded, and the short wait lets the
                    // timeout text show first.
                    ForceSessionOut = true;
                    UI.LoadingScreenManager.Instance.SetLoadingText("Session time out...");
                    yield return new WaitForSeconds(.1f);
                    SceneManager.LoadScene(0);
                    yield break;
                }
            }

            // The fresh path drops all stored markers and areas before requesting init data.
            DbMarkerSaver.ClearAll();
            DbAreaSaver.ClearAll();
            
            {
                // The request is disposed when this inner block ends.
                using var www = UnityWebRequest.Get(initUrl);
                yield return www.SendWebRequest();
                if (www.responseCode == 200)
                {
                    if (www.downloadHandler)
                    {
                        // A login page in place of init data means the session is no longer valid.
                        // Focus is cleared and scene 0 loads without saving anything.
                        if (HasLoginText(www.downloadHandler))
                        {
                            if (NativeKeyboardManager.Instance && NativeKeyboardManager.ActiveInputFieldBeforePause &&
                                NativeKeyboardManager.ActiveInputFieldBeforePause.Selected)
                            {
                                NativeKeyboardManager.ActiveInputFieldBeforePause.ManualDeselect(EndEditReason
                                    .PROGRAMMATIC_DESELECT);
                            }
                            yield return new WaitForSeconds(.1f);
                            SceneManager.LoadScene(0);
                            yield break;
                        }
                        else
                        {
                            // The response is kept in LastLoginDetails, which becomes retJson on
                            // the next Init, and also in PlayerPrefs under "Init".
                            // PlayerPrefs.Save runs only after InitInternal and InitSystems have
                            // completed.
                            LastLoginDetails.InitData = www.downloadHandler.text;
                            LastLoginDetails.SaveInMemory();
                            PlayerPrefs.SetString("Init", www.downloadHandler.text);

                            yield return InitInternal(www.downloadHandler.text);
                            yield return InitSystems();
                            PlayerPrefs.Save();
                        }
                    }
                }
                else
                {
                    // Any status other than 200 shows a retry error and empties the saved init
                    // data. It then loads scene 0, so the next Init cannot replay a payload.
                    Debug.Log(www.error);
                    Notification.Instance.ShowError(ErrorMessages.TryAgain);
                    
                    if (NativeKeyboardManager.Instance && NativeKeyboardManager.ActiveInputFieldBeforePause &&
                        NativeKeyboardManager.ActiveInputFieldBeforePause.Selected)
                    {
                        NativeKeyboardManager.ActiveInputFieldBeforePause.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
                    }
                    LastLoginDetails.InitData = "";
                    LastLoginDetails.SaveInMemory();
                    yield return new WaitForSeconds(.1f);
                    SceneManager.LoadScene(0);
                }
            }

        }
        #endregion

        #region NOTES

        /// <summary>
        /// Buffer first, send second. ApiBuffer.Save runs only when AddNote returns true. The
        /// WaitUntil continues whether the save task completed, faulted or was cancelled, so a
        /// failed save does not stop the coroutine.
        /// </summary>
        public static IEnumerator InsertNote(NoteData noteData)
        {
            #region SAVING IN BUFFER
            if (ApiBuffer.AddNote(noteData))
            {
                var task = ApiBuffer.Save();

                yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
            }
            #endregion

            #region VALIDATING
            // When the buffer holds a form insert key for the note's parent, nothing is sent and
            // the note stays in the buffer.
            if (ApiBuffer.HasFormInsertKey(noteData.parentUuid))
            {
                yield break;
            }
            #endregion


            #region POST REQUEST
            // The note travels in the query string, with the subtitle escaped as body, typeCode C
            // and cmd=insert. The form built alongside repeats the same fields.
            string url = base_Url + "/" + SysalinAPI.notesUpload +
                     $"?noteType=&body={UnityWebRequest.EscapeURL(noteData.subtitle)}&typeCode=C&parentUuid="
                     + $"{noteData.parentUuid}&cmd=insert";

            WWWForm form = new WWWForm();

            form.AddField("noteType", "");
            form.AddField("body", noteData.subtitle ?? "");
            form.AddField("typeCode", "C");

            // Mentions are escaped one by one and joined with ";" with no trailing separator. For
            // example, users "ann" and "bob" append "&mentions=ann;bob".
            if (users.Count > 0)
            {
                url += "&mentions=";

                string escapedMentions = string.Empty;

                for (int i = 0; i < noteData.users.Count; i++)
                {
                    url += UnityWebRequest.EscapeURL(noteData.users[i]);
                    escapedMentions += UnityWebRequest.EscapeURL(noteData.users[i]);

                    if (i != noteData.users.Count - 1)
                    {
                        url += ";";
                        escapedMentions += ";";
                    }
                }

                form.AddField("mentions", escapedMentions);
            }

            form.AddField("parentUuid", noteData.parentUuid);
            form.AddField("cmd", "insert");

            Debug.Log(url);
            
            // The request is a GET with every value in the URL.
            using var www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();
            if (www.responseCode == 200)
            {
                if (www.downloadHandler)
                {
                    Debug.Log(www.downloadHandler.text);
                    // The note is removed from the buffer by its uuid only on status 200. On any
                    // other status it stays buffered.
                    if (ApiBuffer.RemoveNote(noteData.uuid))
                    {
                        var task = ApiBuffer.Save();

                        yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
                    }
                    // LastUsageTime is written as month/day/year with a 12-hour clock and an AM/PM
                    // marker.
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(www.error);
            }
            #endregion
            
        }
        #endregion


        #region MARKERS


        /// <summary>
        /// Returns at once for a null marker or a blank uuid.
        /// </summary>
        public static IEnumerator InsertPin(SysalinMarker markerData)
        {
            if (markerData == null || string.IsNullOrWhiteSpace(markerData.uuid))
            {
                yield break;
            }
            
            #region LOGGING IN
            // One token login is tried unless the offline notice was already shown. If it fails,
            // the method stops before the marker is buffered.
            if (!IsLoggedIn && !_isOfflineNotified)
            {
                yield return LoginWithToken();
            }

            if (!IsLoggedIn)
            {
                yield break;
            }
            #endregion

            #region SAVING IN BUFFER
            // The marker is buffered before address lookup so it is already stored while the
            // geocoder runs.
            if (ApiBuffer.AddMarkerToCreate(markerData))
            {
                var task = ApiBuffer.Save();

                yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
            }
            #endregion

            #region ADRESS PROCESSING

            // An address lookup is started only when the marker has none. The wait then passes 60f
            // as its limit, and the buffer is saved again afterwards.
            if (!markerData.GotAddress)
            {
                GeocodeAPI.UpdateAddressForMarker(markerData, null);
            }

            yield return GeocodeAPI.WaitForAddress(60f, markerData);

            var task1 = ApiBuffer.Save();

            yield return new WaitUntil(() => task1.IsCompleted || task1.IsFaulted || task1.IsCanceled);
            #endregion

            #region POST REQUEST
            {
                string url = base_Url + "/" + SysalinAPI.insertPin + "&unity=1";
                WWWForm form = GetDataForm(markerData);

                // req_time is sent only for years after 1980, so a default DateTime, which has
                // year 1, is never sent as a timestamp.
                if (markerData.createTime.Year > 1980)
                    form.AddField("req_time", Helper.GetTimestamp(markerData.createTime));

                Debug.Log(url);
                Debug.Log(JsonUtility.ToJson(markerData));

                using var www = UnityWebRequest.Post(url, form);
                www.timeout = Timeout;
                yield return www.SendWebRequest();

                // On status 500 the method stops and the marker stays in the buffer.
                if (www.responseCode == 500)
                {
                    yield break;
                }
                else if (HasLoginText(www.downloadHandler))
                {
                    // If the session was already marked as logged out, it stops. Otherwise it
                    // marks logout and retries token login every three seconds until logged in or
                    // offline-notified. The marker is not resent in this call and stays buffered.
                    if (!IsLoggedIn)
                    {
                        yield break;
                    }

                    IsLoggedIn = false;
                    
                    while (!IsLoggedIn && !_isOfflineNotified)
                    {
                        yield return LoginWithToken();
                        if (!IsLoggedIn && !_isOfflineNotified)
                            yield return new WaitForSeconds(3);
                    }
                }
                else if (www.result == UnityWebRequest.Result.Success)
                {
                    if (www.downloadHandler)
                    {
                        string text = www.downloadHandler.text;
                        // The buffered marker is removed only when the body contains "result" or
                        // "status". LastUsageTime is updated for any successful response that has
                        // a download handler.
                        if (text.Contains("result") || text.Contains("status"))
                        {
                            if (ApiBuffer.RemoveMarkerToCreate(markerData))
                            {
                                var task = ApiBuffer.Save();

                                yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
                            }
                        }

                        LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                    }
                }
                else
                {
                    Debug.Log(www.error);
                }
            }
            #endregion
            
        }
        #endregion

        #region PROPOSAL
        /// <summary>
        /// Uuid, coordinates, type and roof type are interpolated straight into the URL. The body
        /// is an empty form post, and a success message appears only on status 200.
        /// </summary>
        public static IEnumerator InsertProposal(ProposalData proposalData)
        {
            string url = $"{base_Url}/{saveProposal}&uuid={proposalData.uuid}&lat={proposalData.lat}&lng={proposalData.lng}" +
                         $"&type={proposalData.type}&roofType={proposalData.roofType}";

            using var www = UnityWebRequest.PostWwwForm(url, string.Empty);
            yield return www.SendWebRequest();
            if (www.responseCode == 200)
            {
                if (www.downloadHandler)
                {
                    string text = www.downloadHandler.text;
                    Notification.Instance.ShowMessage("Proposal Created Successfully");

                    Debug.Log(text);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(www.error);
            }
        }
        #endregion

        #region AREAS
        public static IEnumerator GetAreas(Vector2 sw, Vector2 ne, Action<List<SysalinArea>> retAct)
        {
            {
                // Vector x holds latitude and y holds longitude for both corners, and a default
                // radius of 500 is always sent.
                string url = $"{base_Url}/{getAreas}&sw_lat={sw.x}&sw_lng={sw.y}&ne_lat={ne.x}&ne_lng={ne.y}&defRadius=500";
                
                using var www = UnityWebRequest.Get(url);
                yield return www.SendWebRequest();

                if (www.responseCode == 200)
                {
                    if (HasLoginText(www.downloadHandler))
                    {
                        // A login page while marked logged in only marks logout and stops without
                        // calling retAct.
                        if (IsLoggedIn)
                        {
                            IsLoggedIn = false;

                            yield break;
                        }
                        
                        // Each pass tries a token login and then waits three seconds, even after a
                        // success. If the loop ends without a login, the method stops.
                        while (!IsLoggedIn && !_isOfflineNotified)
                        {
                            yield return LoginWithToken();
                            yield return new WaitForSeconds(3);
                        }
                        if (!IsLoggedIn)
                        {
                            yield break;
                        }
                    }


                    if (www.downloadHandler)
                    {
                        var areaJson = JSON.Parse(www.downloadHandler.text);
                        // When the text does not parse, retAct is never called.
                        if (areaJson == null)
                        {
                            Debug.Log("No Area Data");
                            yield break;
                        }

                        var areaNodes = areaJson["areas"];

                        List<SysalinArea> areas = new List<SysalinArea>();

                        // Areas are built strictly one after another. Each one waits for two
                        // backing-image downloads before the next node is read. The callback
                        // therefore fires only after every image request has finished.
                        foreach (JSONNode node in areaNodes)
                        {
                            SysalinArea area = new SysalinArea
                            {
                                offline = true
                            };

                            // The first request asks for the backing image at full size. The
                            // second repeats it with resize=500x500 on the same area. The area is
                            // then cropped and its texture normalized.
                            var backingImageName = $"{link}/FileUploader/satelliteImageFromBacking.php?" +
                                                   $"uuid={node["uuid"]}" +
                                                   $"&clientuuid={node["societyuuid"]}" +
                                                   $"&provideruuid={node["providerUuid"]}";

                            yield return Map.GMap.GetBackingImage(area, backingImageName);

                            // The raw node is also kept as a LitJson object on area.Json.
                            area.Json = LitJson.JsonMapper.ToObject(node.ToString());

                            var backingImageName2 = $"{link}/FileUploader/satelliteImageFromBacking.php?" +
                                                    $"uuid={node["uuid"]}" +
                                                    $"&clientuuid={node["societyuuid"]}" +
                                                    $"&provideruuid={node["providerUuid"]}" +
                                                    "&resize=500x500";

                            yield return Map.GMap.GetBackingImage(area, backingImageName2);

                            ImageHelper.CropRectSquare(area, null);

                            ImageProcessor.NormalizeTexture(area.BackingTilesTexture);

                            #region Accompanying Variables

                            area.Uuid = node.AsObject["uuid"];
                            area.OpportunityUuid = node.AsObject["opportunityUuid"];
                            area.ProviderUuid = node.AsObject["providerUuid"];
                            area.SocietyUuid = node.AsObject["societyuuid"];
                            area.PostalCode = node.AsObject["postalCode"];
                            // area.x takes the node's Y field and area.y its X field. Both use
                            // float.Parse, which throws on a missing or non-numeric value and ends
                            // the coroutine, unlike the TryParse calls that follow.
                            area.x = float.Parse(node.AsObject["Y"]);
                            area.y = float.Parse(node.AsObject["X"]);
                            area.Name = node.AsObject["projectId"];
                            area.Address = node.AsObject["address"];
                            // A TryParse that fails writes 0 into its field, so a bad latitude
                            // becomes 0 rather than an error.
                            float.TryParse(node.AsObject["lat"].ToString(), out area.Latitude);
                            float.TryParse(node.AsObject["lng"].ToString(), out area.Longitude);
                            int.TryParse(node.AsObject["activationWattage"].ToString(), out area.activationWattage);
                            int.TryParse(node.AsObject["isCompleted"], out area.Completed);
                            int.TryParse(node.AsObject["endProcessAreaCount"], out area.endProcessAreaCount);

                            int.TryParse(node.AsObject["panelCountInfo"], out area.panel);
                            int.TryParse(node.AsObject["realPanelCount"], out area.realpanel);
                            int.TryParse(node.AsObject["itcCount"], out area.itcArea);

                            area.SolarVersion = node.AsObject["solarName"];
                            area.BackingImage = node.AsObject["image"];

                            #endregion

                            #region Bill

                            // Bill values are read only when customerInfo contains bill; otherwise
                            // the bill fields keep their initial values. A bill without updated
                            // gets an empty string.
                            if (node.AsObject.HasKey("customerInfo") &&
                                node.AsObject["customerInfo"].AsObject.HasKey("bill"))
                            {
                                JSONNode bill = node.AsObject["customerInfo"].AsObject["bill"];

                                float.TryParse(bill.AsObject["offsetKwh"], out area.bill.offsetKwh);
                                float.TryParse(bill.AsObject["annualConsumption"], out area.bill.annualConsumption);
                                float.TryParse(bill.AsObject["offsetPercent"], out area.bill.offsetPercent);

                                if (bill.AsObject.HasKey("updated"))
                                {
                                    area.bill.updated = bill.AsObject["updated"];
                                }
                                else
                                {
                                    area.bill.updated = "";
                                }
                            }

                            // The bill's back-reference to its area is set whether or not bill
                            // data was present.
                            area.bill.area = area;

                            #endregion

                            #region Panels

                            // Each panel is flagged offline like its area. Numeric fields go
                            // through TryParse and fall back to 0.
                            foreach (JSONNode panelNode in node.AsObject["panels"].AsArray)
                            {
                                Panel sp = new Panel();

                                sp.offline = true;

                                float.TryParse(panelNode.AsObject["id"], out sp.id);
                                sp.uuid = panelNode.AsObject["uuid"];
                                sp.brandModel = panelNode.AsObject["brandModel"];
                                sp.solarUuid = panelNode.AsObject["solarUuid"];
                                float.TryParse(panelNode.AsObject["azimuth"], out sp.azimuth);
                                float.TryParse(panelNode.AsObject["panelWattage"], out sp.wattage);
                                float.TryParse(panelNode.AsObject["panelTilt"], out sp.tilt);
                                float.TryParse(panelNode.AsObject["x"], out sp.xPos);
                                float.TryParse(panelNode.AsObject["y"], out sp.yPos);
                                float.TryParse(panelNode.AsObject["orientationWidth"], out sp.orientationWidth);
                                float.TryParse(panelNode.AsObject["orientationHeight"], out sp.orientationHeight);

                                // The five ITC flags use int.Parse, so the server must send them
                                // as integer strings or parsing throws.
                                sp.isItcApproved = int.Parse(panelNode.AsObject["isItcApproved"]);
                                sp.isItcComplete = int.Parse(panelNode.AsObject["isItcComplete"]);
                                sp.isItcHideGrey = int.Parse(panelNode.AsObject["isItcHideGrey"]);
                                sp.isItcShaded = int.Parse(panelNode.AsObject["isItcShaded"]);
                                sp.isItcProgress = int.Parse(panelNode.AsObject["isItcProgress"]);

                                sp.backingImageUuid = panelNode.AsObject["backingImageUuid"];
                                sp.folder = panelNode.AsObject["folder"];
                                sp.shadingWarning = panelNode.AsObject["shadingWarning"];

                                #region Vertices

                                // Vertices are read only when "verticies" is an array. A vertex
                                // with unparsable lat or lng is still added, with 0 for that
                                // coordinate.
                                if (panelNode.AsObject["verticies"].IsArray)
                                {
                                    foreach (JSONNode vertex in panelNode.AsObject["verticies"].AsArray)
                                    {
                                        double.TryParse(vertex.AsObject["lat"], out double lat);
                                        double.TryParse(vertex.AsObject["lng"], out double lng);
                                        sp.verticies.Add(new Vector2d(lat, lng));
                                    }
                                }

                                #endregion

                                area.panels.Add(sp);
                            }

                            areas.Add(area);

                            #endregion
                        }

                        // retAct gets the complete list once. If "areas" has no entries, it gets
                        // an empty list.
                        retAct(areas);
                    }
                    else
                    {
                        // Reached on status 200 when there is no download handler; retAct is not
                        // called.
                        Debug.Log("Area Issue");
                    }
                }
                else
                {
                    Debug.Log(www.error);
                }
            }
        }
        #endregion
    }
    #endregion
}

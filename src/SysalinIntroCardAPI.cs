/*
 * Static coroutines that exchange profile data with a remote service over UnityWebRequest and hand
 * results back through callbacks rather than return values. IntroCardInit reads a profile JSON
 * into a user details object and three section lists that share one running Order. SaveIntroCard
 * reverses this: it merges those lists by Order and posts them as one JSON body. The upload
 * coroutines post PNG or MP4 data as multipart forms and report the URLs from the response, while
 * the remaining methods fetch or store a profile picture URL, build a QR texture and download an
 * image. No state is shared between calls beyond the constant endpoint paths and settings read
 * from API.SysalinAPI, and each method only runs when a caller drives it as a Unity coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using System.Linq;

/// <summary>
/// All members are static and read no instance fields, so the methods can run from any component's
/// StartCoroutine.
/// </summary>
public class SysalinIntroCardAPI : MonoBehaviour
{
    /// <summary>
    /// This path is appended to BaseUrl directly and relies on its leading slash, while the paths
    /// below have none and get "/" added by their callers; the upload path is joined to SysalinUrl
    /// rather than BaseUrl.
    /// </summary>
    static string introCardURL = "/modules/zadmin/biz_cmd.jsp?cmd=load_profile";
    static string UploadURL = "sysalin/portal/support/post_file_bunny.jsp";
    static string saveApiURL = "modules/zadmin/biz_cmd.jsp?cmd=save_profile";
    static string loadProfileURL = "modules/zadmin/biz_cmd.jsp?cmd=fetch_profile_url";
    static string saveProfilePictureURL = "modules/zadmin/biz_cmd.jsp?cmd=save_profile_url";
    /// <summary>
    /// On a transport failure this only logs and invokes neither callback. On success userDetails
    /// fires first, and sectionDetails fires only when the response contains a dynamicSection key,
    /// so callers must not wait for both.
    /// </summary>
    public static IEnumerator IntroCardInit(Action<SysalinUserIntroCardDetails> userDetails, Action<SectionDetails> sectionDetails)
    {
        using (var request = UnityWebRequest.Get(API.SysalinAPI.BaseUrl + introCardURL))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Intro Card Init Error: " + request.error);
            }
            else
            {
                // A body that does not parse yields null and is skipped silently, again with no
                // callback.
                var jsonResponse = JSON.Parse(request.downloadHandler.text);

                if (jsonResponse != null)
                {
                    SysalinUserIntroCardDetails userDetailables = new SysalinUserIntroCardDetails();
                    userDetailables.uuid = jsonResponse["userUuid"];

                    userDetailables.firstName = jsonResponse["firstName"];
                    userDetailables.lastName = jsonResponse["lastName"];
                    userDetailables.title = jsonResponse["title"];
                    userDetailables.subtitle = jsonResponse["subtitle"];
                    userDetailables.email = jsonResponse["email"];
                    userDetailables.phone = jsonResponse["phone"];
                    // The JSON keys are spelled "license..." while the fields use "licence...";
                    // SaveIntroCard writes the same JSON keys back, so a loaded card round-trips.
                    userDetailables.licenceDate = jsonResponse["licenseDate"];
                    userDetailables.licenceNo = jsonResponse["licenseNo"];
                    userDetailables.aboutTitle = jsonResponse["aboutTitle"];
                    userDetailables.aboutText = jsonResponse["aboutText"];
                    userDetailables.allowBooking = jsonResponse["bookMode"].AsBool;
                    userDetailables.darkMode = jsonResponse["darkMode"].AsBool;
                    // profileImageURL is read here but is not part of the body SaveIntroCard
                    // sends; it is stored through SaveProfileImage instead.
                    userDetailables.profileImageURL = jsonResponse["profileImageURL"];
                    // The banner image comes from the "banner" key and the QR image from
                    // "qrBanner"; these are the same keys SaveIntroCard writes.
                    userDetailables.bannerImageURL = jsonResponse["banner"];
                    Debug.Log("Banner: "+ jsonResponse["banner"]);
                    userDetailables.qrImageURL = jsonResponse["qrBanner"];

                    #region Social Links

                    userDetailables.facebook = jsonResponse["facebook"];
                    userDetailables.linkedIn = jsonResponse["linkedin"];
                    userDetailables.instagram = jsonResponse["instagram"];
                    userDetailables.twitter = jsonResponse["twitter"];
                    userDetailables.tiktok = jsonResponse["tiktok"];
                    userDetailables.website = jsonResponse["website"];
                    userDetailables.skype = jsonResponse["skype"];

                    #endregion


                    userDetails?.Invoke(userDetailables);

                    if (jsonResponse.HasKey("dynamicSection"))
                    {
                        SectionDetails sections = new SectionDetails();
                        JSONArray jsonArray = jsonResponse["dynamicSection"].AsArray;
                        // Order counts only recognised sections, in response order and across all
                        // three lists. For types [slider, other, video, bio] the slider gets 0,
                        // the video 1 and the bio 2, and the unknown entry takes no number.
                        int currentOrder = 0;
                        foreach (KeyValuePair<string, JSONNode> item in jsonArray)
                        {

                            // No id is read from the section here, although SaveIntroCard sends
                            // each section's id.
                            JSONNode section = item.Value;
                            string type = section["type"];

                            if (type == "slider")
                            {
                                SlideShow slideShow = new SlideShow();
                                slideShow.title = section["title"];
                                slideShow.imagesLink = new List<string>();

                                slideShow.Order = currentOrder;
                                // Image entries are cast to string in array order, which is the
                                // order the slideshow will be saved back in.
                                foreach (KeyValuePair<string, JSONNode> imageEntry in section["images"].AsArray)
                                {
                                    slideShow.imagesLink.Add((string)imageEntry.Value);
                                }

                                sections.slideShowList.Add(slideShow);
                                currentOrder++;
                            }
                            else if (type == "video")
                            {
                                Video video = new Video();
                                video.title = section["title"];
                                video.videoLink = section["embed"];
                                video.Order = currentOrder;
                                sections.videoList.Add(video);
                                currentOrder++;
                            }
                            else if (type == "bio")
                            {
                                Bio bio = new Bio();
                                bio.title = section["title"];
                                bio.description = section["text"];
                                bio.Order = currentOrder;
                                sections.bioList.Add(bio);
                                currentOrder++;
                            }
                        }

                        // The sections object is delivered even when no entry matched, in which
                        // case all three lists are as constructed.
                        sectionDetails?.Invoke(sections);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The texture is encoded to PNG in memory, which Unity allows only for readable textures. The
    /// file name is the default assignee uuid followed by a timestamp with second resolution, so
    /// two uploads in the same second get the same name.
    /// </summary>
    public static IEnumerator UploadImageCoroutine(Texture2D image, Action<string, string, string> _response, TextMeshProUGUI progressText = null)
    {
        // Construct the upload endpoint URL.
        string url = API.SysalinAPI.SysalinUrl + "/" + UploadURL;
        Debug.Log("Address: " + url);
        byte[] imageData = image.EncodeToPNG();

        var formSections = new List<IMultipartFormSection>
        {
            new MultipartFormFileSection("file", imageData, API.SysalinAPI.defaultAssigneeUuid + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png", "image/png"),
            new MultipartFormDataSection("format", "json")
        };

        using (UnityWebRequest request = UnityWebRequest.Post(url, formSections))
        {
            var operation = request.SendWebRequest();
            // Progress is polled once per frame; an uploadProgress of 0.456 becomes 45.6 and is
            // rounded to "46%".
            while (!operation.isDone)
            {
                if (progressText != null)
                {
                    progressText.text = string.Format("{0}%", Mathf.RoundToInt(request.uploadProgress * 100f));
                }

                yield return null;
            }

            // The label is set to 100% once the request finishes, whether it succeeded or not.
            if (progressText != null)
            {
                progressText.text = "100%";
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Image uploaded successfully: " + request.downloadHandler.text);

                var _imageJSON = JSON.Parse(request.downloadHandler.text);
                if (_imageJSON != null)
                {
                    // Arguments are attachment, url, then a message; every failure path passes
                    // empty strings for the first two, so callers can tell failure by those.
                    _response?.Invoke(_imageJSON["attachment"], _imageJSON["url"], "Image Uploaded Successfully.");
                }
                else
                {
                    _response?.Invoke("", "", "Image Uploaded Failed.");
                }
            }
            else
            {
                Debug.LogError("Image upload failed: " + request.error);
                _response?.Invoke("", "", "Image Uploaded Failed: " + request.error);
            }
        }
    }

    /// <summary>
    /// The uuid is escaped and a null uuid becomes an empty value. The body is built from
    /// userDetails plus the three section lists, and _status receives the server's verdict or the
    /// transport error.
    /// </summary>
    public static IEnumerator SaveIntroCard(SysalinUserIntroCardDetails userDetails, SectionDetails sectionDetails, Action<bool, string> _status)
    {
        // 1. Construct the URL (plain string concatenation).
        string url = API.SysalinAPI.BaseUrl + "/" + saveApiURL + "&uuid=" + Uri.EscapeDataString(userDetails.uuid ?? "") + "&schema=" + API.SysalinAPI.Schema;

        // 2. Build the JSON object.
        JSONObject userDetailsJson = new JSONObject();
        // Keys match the ones IntroCardInit reads; uuid travels in the query string instead of the
        // body.
        userDetailsJson["email"] = userDetails.email;
        userDetailsJson["phone"] = userDetails.phone;
        userDetailsJson["facebook"] = userDetails.facebook;
        userDetailsJson["twitter"] = userDetails.twitter;
        userDetailsJson["tiktok"] = userDetails.tiktok;
        userDetailsJson["linkedin"] = userDetails.linkedIn;
        userDetailsJson["instagram"] = userDetails.instagram;
        userDetailsJson["website"] = userDetails.website;
        userDetailsJson["skype"] = userDetails.skype;
        userDetailsJson["subtitle"] = userDetails.subtitle;
        userDetailsJson["licenseNo"] = userDetails.licenceNo;
        userDetailsJson["licenseDate"] = userDetails.licenceDate;
        userDetailsJson["title"] = userDetails.title;
        userDetailsJson["firstName"] = userDetails.firstName;
        userDetailsJson["lastName"] = userDetails.lastName;
        // The two booleans are stored as JSON booleans, matching the AsBool reads on load.
        userDetailsJson["darkMode"] = userDetails.darkMode;
        userDetailsJson["bookMode"] = userDetails.allowBooking;
        userDetailsJson["aboutTitle"] = userDetails.aboutTitle;
        userDetailsJson["aboutText"] = userDetails.aboutText;
        userDetailsJson["banner"] = userDetails.bannerImageURL;
        userDetailsJson["qrBanner"] = userDetails.qrImageURL;

        // Combine all sections into a single list and sort them by their Order.
        List<IOrderedSection> orderedSections = new List<IOrderedSection>();
        // Cast requires every element to implement IOrderedSection. Bios are added first, then
        // slideshows, then videos, which sets the tie order for the sort below.
        orderedSections.AddRange(sectionDetails.bioList.Cast<IOrderedSection>());
        orderedSections.AddRange(sectionDetails.slideShowList.Cast<IOrderedSection>());
        orderedSections.AddRange(sectionDetails.videoList.Cast<IOrderedSection>());

        // OrderBy is stable, so equal Order values keep the bio, slider, video sequence. For
        // bio=1, slider=0, video=1 the output is slider, bio, video.
        List<IOrderedSection> sortedSections = orderedSections.OrderBy(item => item.Order).ToList();

        // Create a JSON array to hold the sorted section objects.
        JSONArray dynamicSectionArray = new JSONArray();

        foreach (IOrderedSection section in sortedSections)
        {
            JSONObject sectionJson = new JSONObject();

            // Only these three concrete types produce JSON; the type strings match what
            // IntroCardInit recognises.
            if (section is Bio bio)
            {
                sectionJson["type"] = "bio";
                sectionJson["id"] = bio.id;
                sectionJson["title"] = bio.title;
                sectionJson["text"] = bio.description;
            }
            else if (section is SlideShow slideShow)
            {
                sectionJson["type"] = "slider";
                sectionJson["id"] = slideShow.id;
                sectionJson["title"] = slideShow.title;
                JSONArray imagesArray = new JSONArray();
                foreach (string link in slideShow.imagesLink)
                {
                    imagesArray.Add(link);
                }
                sectionJson["images"] = imagesArray;
            }
            else if (section is Video video)
            {
                sectionJson["type"] = "video";
                sectionJson["id"] = video.id;
                sectionJson["title"] = video.title;
                sectionJson["embed"] = video.videoLink;
            }
            else
            {
                // In case an unknown section type is encountered.
                Debug.LogWarning("Unknown section type.");
                // Unknown types are left out of the array rather than failing the whole save.
                continue;
            }

            // Add the completed section object to the JSON array.
            dynamicSectionArray.Add(sectionJson);
        }

        // Attach the sorted array under the key "dynamicSection".
        userDetailsJson["dynamicSection"] = dynamicSectionArray;

        // 4. Build the request body (JSON string).
        string postData = userDetailsJson.ToString();
        Debug.Log("JSON:" + postData);

        // 5. Set the method to POST
        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            // The body is sent as UTF-8 bytes. A UnityWebRequest built with this constructor has
            // no handlers, so both are set here; without the download handler the response text
            // below could not be read.
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(postData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            // Set header for JSON content.
            request.SetRequestHeader("Content-Type", "application/json");

            // 6. Send the request and wait for a response
            yield return request.SendWebRequest();

            // Transport success alone does not mean the card was saved; the outcome passed on
            // comes from the response's status and message fields.
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Save Successful: " + request.downloadHandler.text);

                var _statusJSON = JSON.Parse(request.downloadHandler.text);
                if (_statusJSON != null)
                {
                    _status?.Invoke(_statusJSON["status"].AsBool, _statusJSON["message"]);
                }
                else
                {
                    // A success response whose body does not parse is reported as a failure.
                    _status?.Invoke(false, "Could not save Intro card.");
                }
            }
            else
            {
                Debug.LogError("Save Failed: " + request.error);
                _status?.Invoke(false, request.error);
            }
        }
    }

    /// <summary>
    /// The callback gets the URL, a success flag and a message; failures pass an empty URL with
    /// false.
    /// </summary>
    public static IEnumerator LoadProfileImage(string userUUID, System.Action<string, bool, string> profilePictureURL)
    {
        string url = API.SysalinAPI.BaseUrl + "/" + loadProfileURL + "&useruuid=" + userUUID;

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Load Image Failed: " + request.error);
                profilePictureURL?.Invoke("", false, request.error);
            }
            else
            {
                var responseJSONNode = JSON.Parse(request.downloadHandler.text);
                if (responseJSONNode != null)
                {
                    // Success is true whenever the body parses, whatever profile_url holds.
                    profilePictureURL?.Invoke(responseJSONNode["profile_url"], true, "Profile Picture Loaded");
                }
                else
                {
                    profilePictureURL?.Invoke("", false, "Couldn't Load profile picture.");
                }
            }
        }
    }

    /// <summary>
    /// The result is only logged and there is no callback, so callers cannot learn whether the
    /// store succeeded. The picture URL is escaped into the query string, and the file type is
    /// always png.
    /// </summary>
    public static IEnumerator SaveProfileImage(string userUUID, string profilePictureURL)
    {
        string url = API.SysalinAPI.BaseUrl + "/" + saveProfilePictureURL + "&useruuid=" + userUUID + "&profile_url=" + Uri.EscapeDataString(profilePictureURL ?? "") + "&fileType=png";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Save Profile Image: " + request.error);
            }
            else
            {
                var responseJSONNode = JSON.Parse(request.downloadHandler.text);
                Debug.Log("Profile Image JSON Node: " + responseJSONNode);
            }
        }
    }

    /// <summary>
    /// An empty path, a missing file or an empty file ends the coroutine with only a log entry, so
    /// onSuccessfulUpload is not invoked in those cases.
    /// </summary>
    public static IEnumerator UploadVideoCoroutine(string videoPath, Action<string, string, string> onSuccessfulUpload, TextMeshProUGUI progressText = null)
    {
        string url = API.SysalinAPI.SysalinUrl + "/" + UploadURL;
        Debug.Log("Address: " + url);
        if (string.IsNullOrEmpty(videoPath) || !System.IO.File.Exists(videoPath))
        {
            Debug.LogError("Invalid video path or file does not exist.");
            yield break;
        }

        // The whole file is read into memory before the form is built.
        byte[] videoData = System.IO.File.ReadAllBytes(videoPath);
        if (videoData == null || videoData.Length == 0)
        {
            Debug.LogError("Failed to read video data or file is empty.");
            yield break;
        }

        // Unlike image uploads, the name carries no uuid, only a second-resolution timestamp.
        string videoName = "video_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".mp4";

        var formSections = new List<IMultipartFormSection>
        {
            new MultipartFormFileSection("file", videoData, videoName, "video/mp4"),
            new MultipartFormDataSection("format", "json")
        };

        using (UnityWebRequest request = UnityWebRequest.Post(url, formSections))
        {
            var operation = request.SendWebRequest();

            while (!operation.isDone)
            {
                if (progressText != null)
                    progressText.text = string.Format("{0}%", Mathf.RoundToInt(request.uploadProgress * 100f));
                yield return null;
            }

            if (progressText != null)
                progressText.text = "100%";

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Video uploaded successfully: " + request.downloadHandler.text);
                string jsonResponse = request.downloadHandler.text;

                var _videoJSON = JSON.Parse(jsonResponse);
                if (_videoJSON != null)
                {
                    // The callback receives the hsl_url and thumbnail_url values from the
                    // response, in that order, followed by a message.
                    string hslUrl = _videoJSON["hsl_url"];
                    string thumbnailUrl = _videoJSON["thumbnail_url"];
                    onSuccessfulUpload?.Invoke(hslUrl, thumbnailUrl, "Video upload successful");
                }
                else
                {
                    Debug.LogError("Failed to parse JSON response: " + jsonResponse);
                    onSuccessfulUpload?.Invoke("", "", "Failed to parse JSON response.");
                }
            }
            else
            {
                Debug.LogError("Video upload failed: " + request.error);
                // Transport failures pass the raw request error as the message with empty URLs.
                onSuccessfulUpload?.Invoke("", "", request.error);
            }
        }
    }

    #region QRCode 
    /// <summary>
    /// Encodes the card URL for uuid through the given encoder and returns the texture via
    /// onComplete, or null if the encoder is missing or Encode reports an error. The result arrives
    /// through the encoder's onQREncodeFinished event, so a temporary listener bridges that event
    /// to this coroutine.
    /// </summary>
    public static IEnumerator GenerateQRCodeForUUID(string uuid, QRCodeEncodeController encoder, Action<Texture2D> onComplete)
    {
        if (encoder == null)
        {
            Debug.LogError("QRCodeEncodeController reference is missing!");
            onComplete?.Invoke(null);
            yield break;
        }

        // Build the URL with the given uuid.
        string myUrl = API.SysalinAPI.BaseUrl + "/portal/bizcard/index.jsp?schema=" + API.SysalinAPI.Schema + "&uuid=" + uuid;
     
        // These locals are captured by the listener below; the coroutine polls finished to know
        // when resultTexture is set.
        bool finished = false;
        Texture2D resultTexture = null;

        // We'll listen for QR code completion
        UnityEngine.Events.UnityAction<Texture2D> callback = (Texture2D tex) =>
        {
            resultTexture = tex;
            finished = true;
        };
        // No logo is placed over the code.
        UnityEngine.Texture2D logo = null;
        // The listener is attached before Encode so that a completion event raised during the call
        // is not missed.
        encoder.onQREncodeFinished.AddListener(callback);

        // Start encoding
        int err = encoder.Encode(myUrl, logo);
        // Any non-zero return is treated as failure, and the listener is removed on this path too
        // so repeated calls do not stack listeners.
        if (err != 0)
        {
            Debug.LogError("Error encoding QR code. Error code: " + err);
            encoder.onQREncodeFinished.RemoveListener(callback);
            onComplete?.Invoke(null);
            yield break;
        }

        // Wait for that event to fire
        yield return new WaitUntil(() => finished);

        // Remove listener to avoid multiple callbacks
        encoder.onQREncodeFinished.RemoveListener(callback);

        // Return the resulting Texture2D
        onComplete?.Invoke(resultTexture);
    }
    #endregion QRCode

    /// <summary>
    /// On failure this only logs; textureSuccess is invoked only with a downloaded texture.
    /// </summary>
    public static IEnumerator DownloadImage(string url, System.Action<Texture2D> textureSuccess)
    {
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error downloading image: " + request.error);
            }
            else
            {
                // GetContent builds the Texture2D from the handler that GetTexture attached to the
                // request.
                Texture2D texture = DownloadHandlerTexture.GetContent(request);
                //Return by calling the textureSuccess action
                textureSuccess?.Invoke(texture);
            }
        }
    }


}

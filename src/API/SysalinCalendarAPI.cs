/*
 * Coroutines that read and change an employee's calendar availability slots through the
 * cal_slot_cmd.jsp endpoint, keeping the fetched data in the static calendarAvailability field.
 * Save and update send a JSON object as a raw POST body, delete uses a GET request, and each of
 * these shows a notification. Success is judged only by an HTTP 200 response code.
 */
using System.Collections;
using System.Text;
using Data;
using SimpleJSON;
using UnityEngine.Networking;

namespace API
{
    public static class SysalinCalendarAPI
    {
        private static string calendarAvailabilityUrl = "modules/calendar/cal_slot_cmd.jsp";
        /// <summary>
        /// Starts as an empty object so readers never get null before the first fetch; a failed
        /// fetch keeps the previous value.
        /// </summary>
        public static JSONNode calendarAvailability = new JSONObject();

        public static IEnumerator GetCalendarAvailability()
        {
            // Takes the employee from SysalinAPI.DefaultUser, so it must be set before this runs.
            string url = SysalinAPI.BaseUrl + "/" + calendarAvailabilityUrl + "?cmd=mobile_get_resource&employee_uuid=" +
                         SysalinAPI.DefaultUser.uuid;

            using (UnityWebRequest req = UnityWebRequest.Get(url))
            {
                yield return req.SendWebRequest();

                if (req.responseCode != 200)
                {
                    UnityEngine.Debug.Log(req.error);
                }
                else if (req.downloadHandler != null)
                {
                    calendarAvailability = JSON.Parse(req.downloadHandler.text);
                }

                // Waits one more frame before the request is disposed and the coroutine finishes.
                yield return null;
            }
        }

        public static IEnumerator SaveCalendarAvailability(JSONObject json)
        {
            string url = SysalinAPI.BaseUrl + "/" + calendarAvailabilityUrl +
                         "?cmd=mobile_insert";
            // The JSON text is encoded as UTF-8 bytes for the raw body.
            byte[] b = new UTF8Encoding().GetBytes(json.ToString());

            // Built with an empty form, then its upload handler is replaced so the body is the raw
            // JSON rather than form-encoded data; a buffer download handler is set so the reply
            // text can be read.
            using (UnityWebRequest req = UnityWebRequest.PostWwwForm(url, ""))
            {
                req.uploadHandler = new UploadHandlerRaw(b);
                req.downloadHandler = new DownloadHandlerBuffer();
                // Tells the server to parse the body as JSON instead of as form fields.
                req.SetRequestHeader("Content-Type", "application/json");

                yield return req.SendWebRequest();

                if (req.responseCode != 200)
                {
                    UnityEngine.Debug.Log(req.error);
                    Notification.Instance.ShowError(ErrorMessages.TryAgain);
                }
                else if (req.downloadHandler != null)
                {
                    UnityEngine.Debug.Log(req.downloadHandler.text);
                    Notification.Instance.ShowMessageGreen("Successfully saved");
                }

                yield return null;
            }
        }

        public static IEnumerator UpdateCalendarAvailability(JSONObject json, string uuid)
        {
            // The slot to change is named by uuid in the query string, while its new values travel
            // in the body.
            string url = SysalinAPI.BaseUrl + "/" + calendarAvailabilityUrl + 
                         "?cmd=mobile_update" +
                         "&uuid=" + uuid;
            byte[] b = new UTF8Encoding().GetBytes(json.ToString());
            
            UnityEngine.Debug.Log(url);
            UnityEngine.Debug.Log(json.ToString());

            using (UnityWebRequest req = UnityWebRequest.PostWwwForm(url, ""))
            {
                req.uploadHandler = new UploadHandlerRaw(b);
                req.downloadHandler = new DownloadHandlerBuffer();
                req.SetRequestHeader("Content-Type", "application/json");

                yield return req.SendWebRequest();

                // On failure the reply text is logged as well, since the buffer handler keeps
                // whatever the server sent.
                if (req.responseCode != 200)
                {
                    UnityEngine.Debug.Log(req.error);
                    UnityEngine.Debug.Log(req.downloadHandler.text);
                    Notification.Instance.ShowError(ErrorMessages.TryAgain);
                }
                else if (req.downloadHandler != null)
                {
                    UnityEngine.Debug.Log(req.downloadHandler.text);
                    Notification.Instance.ShowMessageGreen("Successfully updated");
                }

                yield return null;
            }
        }
        
        public static IEnumerator DeleteCalendarAvailability(string uuid)
        {
            string url = SysalinAPI.BaseUrl + "/" + calendarAvailabilityUrl + 
                         "?cmd=mobile_delete" +
                         "&uuid=" + uuid;
            
            // The uuid in the query is the only input; the reply body is never read, and any 200
            // shows the success message.
            using (UnityWebRequest req = UnityWebRequest.Get(url))
            {
                yield return req.SendWebRequest();

                if (req.responseCode != 200)
                {
                    UnityEngine.Debug.Log(req.error);
                    Notification.Instance.ShowError(ErrorMessages.TryAgain);
                }
                else
                {
                    Notification.Instance.ShowMessage("Successfully deleted");
                }

                yield return null;
            }
        }
    }
}

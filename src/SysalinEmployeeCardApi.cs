/*
 * Two coroutines for an employee card, both building URLs from SysalinAPI.BaseUrl and run by a
 * caller such as StartCoroutine. One fetches card details for a user UUID and hands a filled
 * SysalinEmployeeCardDetails to a callback with a success flag and message. The other has a
 * QRCodeEncodeController encode a business-card link for a UUID, waits for the encoder's finish
 * event, and passes the texture on.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using SimpleJSON;
using API;

public class SysalinEmployeeCardAPI : MonoBehaviour
{

    static string employeeCardURL = "modules/hr/employee_cmd.jsp?cmd=fetch";
    /// <summary>
    /// The callback runs only after a successful request whose body parses; on transport failure
    /// nothing is invoked and only an error is logged. A status of false passes null, false and the
    /// server's message.
    /// </summary>
    public static IEnumerator GetEmployeeCardDetails(string userUUID,System.Action<SysalinEmployeeCardDetails, bool, string> onEmployeeCardDetailsReceived)
    {
        string url = SysalinAPI.BaseUrl + "/" + employeeCardURL + "&key=" + userUUID;
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                var responseJSON = JSON.Parse(webRequest.downloadHandler.text);
                if(responseJSON != null)
                {
                    SysalinEmployeeCardDetails employeeCardDetails = new SysalinEmployeeCardDetails();
                    // A response without a status key counts as success; only an explicit false
                    // stops here.
                    if (responseJSON.HasKey("status") && !responseJSON["status"].AsBool)
                    {
                        onEmployeeCardDetailsReceived?.Invoke(null, false, responseJSON["message"]);
                        yield break;
                    }

                    // Each absent key becomes an empty string, so with city and state both
                    // missing, the address built by the details class is ", ".
                    employeeCardDetails.SetEmployeeCardDetails(
                    responseJSON.HasKey("bannerImageURL") ? responseJSON["bannerImageURL"] : "",
                    responseJSON.HasKey("profileImageURL") ? responseJSON["profileImageURL"] : "",
                    responseJSON.HasKey("qrURL") ? responseJSON["qrURL"] : "",
                    responseJSON.HasKey("first") ? responseJSON["first"] : "",
                    responseJSON.HasKey("last") ? responseJSON["last"] : "",
                    responseJSON.HasKey("position") ? responseJSON["position"] : "",
                    responseJSON.HasKey("aboutMe") ? responseJSON["aboutMe"] : "",
                    responseJSON.HasKey("email") ? responseJSON["email"] : "",
                    responseJSON.HasKey("phone") ? responseJSON["phone"] : "",
                    responseJSON.HasKey("city") ? responseJSON["city"] : "",
                    responseJSON.HasKey("state") ? responseJSON["state"] : "",
                    responseJSON.HasKey("team") ? responseJSON["team"] : "",
                    responseJSON.HasKey("manager") ? responseJSON["manager"] : ""
                    );
                    onEmployeeCardDetailsReceived?.Invoke(employeeCardDetails, true, "Loaded Employee Card");
                }
            }
            else
            {
                Debug.LogError("Intro Card Init Error: " + webRequest.error);
            }
        }
    }
    /// <summary>
    /// Attaches a listener to the encoder's finish event and then starts encoding. A non-zero
    /// return from Encode counts as failure and is reported with a null texture.
    /// </summary>
    public static IEnumerator GenerateQRCodeForUUID(string uuid, QRCodeEncodeController encoder, System.Action<Texture2D> onComplete)
    {
        if (encoder == null)
        {
            Debug.LogError("QRCodeEncodeController reference is missing!");
            onComplete?.Invoke(null);
            yield break;
        }

        string dataToEncode = SysalinAPI.BaseUrl + "/portal/bizcard/index.jsp?schema=" + SysalinAPI.Schema + "&uuid=" + uuid;
        bool finished = false;
        Texture2D resultTexture = null;

        // The lambda captures these locals, so the event sets them and the WaitUntil below checks
        // finished each frame.
        UnityEngine.Events.UnityAction<Texture2D> callback = (Texture2D tex) =>
        {
            resultTexture = tex;
            finished = true;
        };

        Texture2D logoTexture = null;

        // The listener goes on before Encode, so a finish event raised during that call is still
        // caught.
        encoder.onQREncodeFinished.AddListener(callback);

        int code = encoder.Encode(dataToEncode, logoTexture);
        if(code != 0)
        {
            Debug.LogError($"Error encoding QR code. Error code: {code}");
            encoder.onQREncodeFinished.RemoveListener(callback);
            onComplete?.Invoke(null);
            yield break;
        }

        // Waits with no timeout until the listener has run.
        yield return new WaitUntil(() => finished);

        // Removing the listener stops later encodes on the same controller from writing into this
        // call's captured locals.
        encoder.onQREncodeFinished.RemoveListener(callback);

        onComplete?.Invoke(resultTexture);
    }
}

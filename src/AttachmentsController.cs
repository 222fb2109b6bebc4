/*
 * Shows an attachments window for one parent record. OpenAttachments builds the list URL from the
 * stored query parameters, activates the window and clears old rows. It then fires two independent
 * async requests: one fills the type tags, the other fills the attachment items with thumbnail,
 * label, size, creator and date. ExitAttachments clears the parameters and destroys this whole
 * object, not just hiding it.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
public class AttachmentsController : MonoBehaviour
{

    /// <summary>
    /// Query parameters added to the list URL. They persist between opens until ExitAttachments
    /// clears them.
    /// </summary>
    private Dictionary<string, string> parameters = new Dictionary<string, string>();
    private const string ATTACHMENT_TYPES = "modules/common/attachment_cmd.jsp?cmd=types&format=json";
    private const string ATTACHMENTS_BASE_URL = "modules/common/attachment_cmd.jsp?cmd=listdata&rp=10";
    private string ATTACHMENTS_URL;

    [SerializeField]
    private GameObject AttachmentTypesContentWindowReference;
    [SerializeField]
    private GameObject AttachmentTypePrefab;
    [SerializeField]
    private GameObject AttachmentContentWindowReference;
    [SerializeField]
    private GameObject AttachmentItemPrefab;

    public void OpenAttachments(string uuid)
    {
        // The uuid is always set, so a second open before exit uses the new record.
        parameters["parent_uuid"] = uuid;
        // TryAdd keeps any existing page value, so the page stays as first set until the
        // parameters are cleared.
        parameters.TryAdd("page", "1");
        // The URL is rebuilt from the base on every open, so parameters are not appended twice.
        // With parent_uuid X and page 1, the base is followed by &parent_uuid=X and &page=1.
        ATTACHMENTS_URL = ATTACHMENTS_BASE_URL;
        foreach (var param in parameters)
        {
            ATTACHMENTS_URL += "&" + param.Key + "=" + param.Value;
        }
        this.gameObject.SetActive(true);
        ClearDataFromUI();
        GenerateAttachmentTypesTags();
        GetAttachments();
    }
    public void ExitAttachments()
    {
        parameters.Clear();
        Destroy(this.gameObject);
    }

    /// <summary>
    /// This is async void, so OpenAttachments does not wait for it. The tag and item requests run
    /// at the same time, and their exceptions never reach the caller.
    /// </summary>
    private async void GenerateAttachmentTypesTags()
    {
        string response = await APIcaller.GetJsonString(ATTACHMENT_TYPES);
        JSONNode json = JSON.Parse(response);
        Debug.Log(response);
        if (json.HasKey("types"))
        {
            foreach(JSONNode row in json["types"].AsArray.Values){
                GameObject tag = Instantiate(AttachmentTypePrefab);
                // Each tag uses the row's label as both its object name and the text of its first
                // child.
                tag.name = (string)row["label"];
                tag.transform.SetParent(AttachmentTypesContentWindowReference.transform);
                tag.transform.localScale = new Vector3(1f,1f,1f);
                tag.transform.GetChild(0).GetComponent<Text>().text = (string)row["label"];
            }
        }
        else
        {
            Debug.Log("JSON Error");
        }
    }

    private async void GetAttachments(){
        string response = await APIcaller.GetJsonString(ATTACHMENTS_URL);
        JSONNode json = JSON.Parse(response);
        
        if (json.HasKey("items"))
        {
            foreach(JSONNode row in json["items"].AsArray.Values)
            {
                GameObject item = Instantiate(AttachmentItemPrefab);
                // The item prefab needs a SetImage on its first child. Its second child must be a
                // properties panel with label, size, creator and date at child indices 0 to 3.
                // Size is shown with a KB suffix.
                item.name = (string)row["uuid"];
                item.transform.SetParent(AttachmentContentWindowReference.transform);
                item.transform.localScale = new Vector3(1f,1f,1f);
                item.transform.GetChild(0).GetComponent<SetImage>().SetImagewithURL("https://files.example/portal/"+(string)row["thumbnail"]);
                var propertiesPanel = item.transform.GetChild(1);
                propertiesPanel.GetChild(0).GetComponent<Text>().text = (string)row["label"];
                propertiesPanel.GetChild(1).GetChild(1).GetComponent<Text>().text = (string)row["size"]+"KB";
                propertiesPanel.GetChild(2).GetChild(1).GetComponent<Text>().text = (string)row["creator"];
                propertiesPanel.GetChild(3).GetComponent<Text>().text = (string)row["create_date"];
            }
        }
        else
        {
            Debug.Log("JSON Error");
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old rows remain children until then.
    /// </summary>
    private void ClearDataFromUI(){
        foreach(Transform item in AttachmentTypesContentWindowReference.transform){
            Destroy(item.gameObject);
        }
        foreach(Transform item in AttachmentContentWindowReference.transform){
            Destroy(item.gameObject);
        }

    }

    
}

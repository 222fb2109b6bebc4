/*
 * Fetches a form description from the server, builds its fields into ContentWindow through
 * FormComponents, applies the initial show and hide rules, and posts the entered values back.
 * LoadSimpleForms must run before SaveForm, because it sets the key, the parent id and the
 * formComponents reference that saving uses. Visibility pairs gathered while building are held in
 * a static list shared by all instances.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using System;
using AdvancedInputFieldPlugin;
using UnityEngine.UI;

public class SysalinForms : MonoBehaviour
{
    private static readonly string GET_FORM = "modules/common/simpleforms_cmd.jsp?cmd=fetch_json";
    private static readonly string SAVE_FORM = "modules/common/simpleforms_cmd.jsp?cmd=save_json";
    /// <summary>
    /// Filled by the switch and checkbox builders during a load and applied once all fields exist;
    /// cleared at the start of each load.
    /// </summary>
    private static List<(string ids, bool value)> defaultConditional = new List<(string ids, bool value)>();
    private FormComponents formComponents;
    [SerializeField]
    private Transform ContentWindow;
    private string _key = "";
    private string _parentUuid = "";
    /// <summary>
    /// Fields are added in "sortedFields" order. A response without "form" or "sortedFields" is
    /// only logged, and the window stays open and empty.
    /// </summary>
    public async void LoadSimpleForms(string parentUuid, string key)
    {
        _key = key;
        _parentUuid = parentUuid;
        OpenSimpleForms();
        ClearDataInTransform(ContentWindow.transform);
        defaultConditional.Clear();
        formComponents = GetComponent<FormComponents>();
        var result = JSON.Parse(await APIcaller.GetJsonString($@"{GET_FORM}&key={key}&parentId={parentUuid}"));
        if(result.HasKey("form") && result["form"].HasKey("sortedFields"))
        {
            foreach (var item in result["form"]["sortedFields"].AsArray.Values)
            {
                var componet = formComponents.CreateComponent(item, ref defaultConditional, handleConditional, parentUuid);
                if (componet)
                    SetTransformAndResetScale(componet.transform, ContentWindow);
            }
            // Runs after every field is parented, because Find looks the targets up among the
            // children of ContentWindow.
            RunDefaultConditionalTask();
        } else
        {
            Debug.Log("Simple Forms API Error");
        }

    }

    /// <summary>
    /// Destroy removes the children at the end of the frame, so they still count as children until
    /// then.
    /// </summary>
    public static void ClearDataInTransform(Transform transform)
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    public async void SaveForm()
    {
        Dictionary<string, string> FormValues = new Dictionary<string, string>();
        if (_key != "")
            FormValues.Add("key", _key);
        if(_parentUuid != "")
            FormValues.Add("parentUuid", _parentUuid);
        // Hidden fields are skipped, so only visible fields are sent. A field id equal to "key" or
        // "parentUuid", or a repeated id, makes Dictionary.Add throw.
        foreach (Transform item in ContentWindow.transform)
        {
            if(item.gameObject.activeSelf) //We only add active component and skip all the null values so that the simpleforms api can include default values.
                FormValues.Add(item.name, formComponents.GetValueOfComponent(item.gameObject));
        }
        string FormValuesString = "";
        foreach(KeyValuePair<string, string> item in FormValues)
        {
            // Keys and values are URL encoded so reserved characters stay inside their value.
            FormValuesString += "&" + Uri.EscapeDataString(item.Key) + "=" + Uri.EscapeDataString(item.Value ?? "");
        }
        // Values travel in the query string with an empty body; only a "status" of "True" closes
        // the form and resets the key and parent id.
        var result = JSON.Parse(await APIcaller.PostJsonString(SAVE_FORM + FormValuesString, ""));
        if (result.HasKey("status") && result["status"].Value == "True")
        {
            CloseSimpleForms();
        }
        else
        {
            Debug.Log("Some error occured:" + result.ToString());
        }
    }

    private void RunDefaultConditionalTask()
    {
        // Pairs are applied in list order, so when two toggles name the same field, the later pair
        // wins.
        foreach ((string ids, bool value) in defaultConditional)
        {
            ContentWindow.transform.Find(ids).gameObject.SetActive(value);
        }
    }

    private static void SetTransformAndResetScale(Transform child, Transform parent)
    {
        child.SetParent(parent);
        child.localScale = new Vector3(1f, 1f, 1f);
        child.position = new Vector3(child.position.x, child.position.y, 0);
    }

    /// <summary>
    /// Uses the same '!' rule as the builders: "a,!b" with currentValue true shows a and hides b.
    /// </summary>
    private void handleConditional(string ids, bool currentValue)
    {
        foreach (var item in ids.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            if(item[0] != '!')
                ContentWindow.transform.Find(item).gameObject.SetActive(currentValue);
            else
                ContentWindow.transform.Find(item.Substring(1, item.Length - 1)).gameObject.SetActive(!currentValue);
        }
    }

    public void OpenSimpleForms()
    {
        this.gameObject.SetActive(true);
    }

    public void CloseSimpleForms()
    {
        this.gameObject.SetActive(false);
        _key = "";
        _parentUuid = "";
        return;
    }
}

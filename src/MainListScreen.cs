/*
 * Loads one page of CRM list rows and shows each as a button. On Start it clears the previous rows
 * and awaits GetData. GetData builds the request URL from the page, the page size and the filter
 * window's export string, and parses the JSON items into ListScreenItem records.
 * LoadDataToUIComponents then instantiates one prefab per record and sets its click to open the
 * popup.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Threading.Tasks;
using UnityEngine.Networking;
using System;

public class MainListScreen : MonoBehaviour
{
    private const string LIST_ENDPOINT_URL = "modules/crm/lead_cmd.jsp?cmd=list&mobile=1&";
    private string url;
    Filter.FilterControllerr _filterControllerr;
    /// <summary>
    /// page and rp, the rows per page, are fixed. The query is the endpoint path followed by
    /// page=1&amp;rp=11 and then the exported filter string.
    /// </summary>
    private int page = 1;
    private int rp = 11;
    private List<ListScreenItem> items = new List<ListScreenItem>();
    [SerializeField]
    private GameObject ContentWindowReference;
    [SerializeField]
    private GameObject PopupReference;
    [SerializeField]
    private GameObject ListItemPrefab;
    [SerializeField]
    private GameObject FilterWindowReference;

    /// <summary>
    /// This is async void, so Unity does not wait for it; the list fills in once the request
    /// completes.
    /// </summary>
    public async void Start()
    {
        ClearDataFromUIAndVariables();
        await GetData();
        LoadDataToUIComponents();
    }
    private async Task GetData()
    {
        _filterControllerr = FilterWindowReference.GetComponent<Filter.FilterControllerr>();
        url = LIST_ENDPOINT_URL + $"page={page}&rp={rp}" + _filterControllerr.ExportString();
        string jsonString = await APIcaller.GetJsonString(url);
        JSONNode json = JSON.Parse(jsonString);
        // A response without an items key adds nothing, so no rows are created.
        if (json.HasKey("items"))
        {
            foreach (JSONNode row in json["items"].AsArray.Values)
            {
                ListScreenItem listScreenItem = new ListScreenItem
                {
                    uuid = (string)row["uuid"],
                    image = (string)row["image"],
                    date = (string)row["date"],
                    subtitle = (string)row["subtitle"],
                    subtitle2 = (string)row["subtitle2"],
                    title = (string)row["title"],
                    status = (string)row["status"],
                    subaction = (string)row["subaction"],
                    email = (string)row["email"],
                    phone = (string)row["phone"],
                    creator = (string)row["creator"],
                    uuid2 = (string)row["uuid2"],
                    custom1 = (string)row["custom1"],
                    custom2 = (string)row["custom2"],
                    custom3 = (string)row["custom3"],
                    custom4 = (string)row["custom4"],
                    click = (string)row["click"]
                };
                items.Add(listScreenItem);
            }
        }
        Debug.Log(items.Count);
    }

    private void LoadDataToUIComponents()
    {
        foreach (ListScreenItem item in items)
        {
            GameObject newListItem = Instantiate(ListItemPrefab);
            newListItem.transform.SetParent(ContentWindowReference.transform);
            newListItem.transform.localScale=new Vector3(1f,1f,1f);
            newListItem.name = item.uuid;
            newListItem.transform.Find("title").GetComponent<Text>().text = item.title;
            // A null creator hides the author row instead of showing empty text.
            if (item.creator == null)
            {
                newListItem.transform.Find("author").gameObject.SetActive(false);
            }
            else
            {
                newListItem.transform.Find("author").Find("text").GetComponent<Text>().text = item.creator;
            }

            // The lambda captures this iteration's item, so each button opens the popup with its
            // own record.
            newListItem.GetComponent<Button>().onClick.AddListener(() =>
            {
                PopupReference.SetActive(true);
                PopupReference.GetComponent<PopupController>().OpenPopup(item);
            });

            var AboutTransform = newListItem.transform.Find("About");
            // HTML line breaks in the subtitle become spaces in the single-line location field.
            AboutTransform.Find("location").Find("text").GetComponent<Text>().text = item.subtitle.Replace("<br/>", " ");
            AboutTransform.Find("date").Find("text").GetComponent<Text>().text = item.date;
            AboutTransform.Find("phone").Find("text").GetComponent<Text>().text = item.phone;
        }
    }
    private void ClearDataFromUIAndVariables()
    {
        // Both the record list and the row objects are cleared, so a repeated Start does not
        // duplicate rows.
        items.Clear();
        foreach (Transform item in ContentWindowReference.transform)
        {
            Destroy(item.gameObject);
        }
    }
}

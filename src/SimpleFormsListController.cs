/*
 * Shows an animated panel that lists the forms fetched for a parent id, with one prefab row per
 * returned item; clicking a row loads that form into the forms component. LoadList opens and
 * clears the panel before it awaits the request, so the old rows disappear while the response is
 * pending. Opening and closing animate the panel's vertical scale over 0.2 seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using DG.Tweening;
using SimpleJSON;

public class SimpleFormsListController : MonoBehaviour
{
    /// <summary>
    /// The query ends with an empty parentId parameter, and LoadList appends the id to it directly.
    /// </summary>
    private string LIST_FROMS_URL = $"modules/common/formlist_cmd.jsp?cmd=list&mobile=1&page=1&parentId=";

    [SerializeField] private Transform ContentWindow;
    [SerializeField] private GameObject SimpleForms;
    [SerializeField] private GameObject SimpleFormsListPrefab;


    public async void LoadList(string parentId)
    {
        // Opening simple forms page
        OpenSimpleFormsList();

        Debug.Log(">> Opening Simple Forms List with uuid: " + parentId);

        // First clear data from content window
        ClearDataInTransform(ContentWindow);

        JSONNode req = JSON.Parse(await APIcaller.GetJsonString(
            LIST_FROMS_URL + parentId
        ));

        // If the response has no items key, the panel stays open and empty.
        if (req.HasKey("items"))
        {
            foreach (JSONNode form in req["items"].AsArray.Values)
            {
                var item = Instantiate(SimpleFormsListPrefab);
                item.name = form["uuid"].Value;
                item.transform.SetParent(ContentWindow);
                item.transform.localScale = new Vector3(1, 1, 1);
                // Assumes the prefab's second and third children carry Text components for the
                // title and subtitle.
                item.transform.GetChild(1).GetComponent<Text>().text = form["title"].Value;
                item.transform.GetChild(2).GetComponent<Text>().text = form["subtitle"].Value;
                // The lambda captures this iteration's form node, so each button passes its own
                // uuid along with the shared parentId.
                item.GetComponent<Button>().onClick.AddListener(
                    () => SimpleForms.GetComponent<SysalinForms>().LoadSimpleForms(parentId, form["uuid"].Value));
            }
        } 
    }

    private void ClearDataInTransform(Transform transform)
    {
        foreach(Transform t in transform)
        {
            // Destroy takes effect at the end of the frame, so the loop can keep walking the child
            // list while it marks each child.
            Destroy(t.gameObject);
        }
    }

    public void OpenSimpleFormsList()
    {
        // Starts at zero height so that the tween grows the panel to full height.
        transform.localScale = new Vector2(1, 0);
        gameObject.SetActive(true);
        transform.DOScaleY(1, 0.2f).SetEase(Ease.InOutSine);
    }

    public void CloseSimpleFormsList()
    {
        // Deactivation waits in OnComplete for the shrink to finish, so the animation stays
        // visible.
        transform.DOScaleY(0, 0.2f).SetEase(Ease.InOutSine)
            .OnComplete(() => gameObject.SetActive(false));
    }
}

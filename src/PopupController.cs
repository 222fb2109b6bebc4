/*
 * Shows the detail popup for one list row. OpenPopup clears the previous property rows, collapses
 * the body to zero height, fills in the title and buttons, adds one row per non-empty property,
 * and tweens the body open over 0.2 seconds. ClosePopup tweens it shut and deactivates the popup
 * when the tween completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopupController : MonoBehaviour
{
    [SerializeField]
    private GameObject ContentWindowReference;
    [SerializeField]
    private GameObject BodyWindowReference;
    [SerializeField]
    private GameObject PropertyListItemPrefab;
    [SerializeField]
    private GameObject WebViewReference;

    public void OpenPopup(ListScreenItem item)
    {
        ClearPopupData();
        BodyWindowReference.transform.localScale = new Vector3(1, 0, 1);
        BodyWindowReference.transform.Find("Content").Find("Title").GetComponent<Text>().text = item.title;

        var Buttons = BodyWindowReference.transform.Find("Content").Find("Buttons");
        Buttons.Find("call").GetComponent<Button>().onClick.AddListener(() =>
    {
    });
        Buttons.Find("mail").GetComponent<Button>().onClick.AddListener(() =>
    {
    });
        Buttons.Find("text").GetComponent<Button>().onClick.AddListener(() =>
    {
    });
        // Only the edit button's listeners are cleared before adding, so edit opens the web view
        // for the latest item alone.
        Buttons.Find("edit").GetComponent<Button>().onClick.RemoveAllListeners();
        Buttons.Find("edit").GetComponent<Button>().onClick.AddListener(() =>
    {
        WebViewReference.SetActive(true);
        WebViewReference.GetComponent<ListScreen.WebViewController>().StartWebView("https://files.example/portal/" + item.click, "");
    });

        // Each row pairs a label with a value. Rows whose value is exactly the empty string are
        // skipped; a null value still gets a row.
        var propertyList = new string[4, 2] {
            {"Address",item.custom4.Replace("<br/>", " ")} ,
            {"Phone",item.phone} ,
            {"Email",item.email},
            {"Zip",item.custom4} };
        for (int i = 0; i < propertyList.GetLength(0); i++)
        {
            if (propertyList[i, 1] == "")
            {
                continue;
            }
            GameObject propertyListItem = Instantiate(PropertyListItemPrefab);
            propertyListItem.transform.SetParent(ContentWindowReference.transform);
            propertyListItem.transform.localScale = new Vector3(1, 1, 1);
            propertyListItem.name = propertyList[i, 0];
            propertyListItem.transform.Find("text").GetComponent<Text>().text = propertyList[i, 0];
            propertyListItem.transform.Find("value").GetComponent<Text>().text = propertyList[i, 1];
        }
        // The body was scaled to y=0 above, so this 0.2-second tween grows it to full height.
        BodyWindowReference.transform.DOScaleY(1, 0.2f).SetEase(Ease.InOutSine);

    }
    public void ClosePopup()
    {
        // Deactivation waits for the tween's OnComplete, so the collapse stays visible.
        BodyWindowReference.transform.DOScaleY(0, 0.2f).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                this.gameObject.SetActive(false);
            });

    }

    private void ClearPopupData()
    {
        foreach (Transform item in ContentWindowReference.transform)
        {
            Destroy(item.gameObject);
        }
    }
}

/*
 * Fills a LoopListView2 from a list of eight strings and doubles that list each time A is pressed.
 */
using System.Collections.Generic;
using SuperScrollView;
using UnityEngine;
using UnityEngine.UI;

public class TestControl : MonoBehaviour
{
    [SerializeField]
    private LoopListView2 _loopListView;

    private List<string> data = new()
    {
        "1231", "sadsas", "sads", "l;'k;l",
        "1231", "sadsas", "sads", "l;'k;l" 
    };

    private void Start()
    {
        _loopListView.InitListView(data.Count, OnListGenerate);
    }

    private LoopListViewItem2 OnListGenerate(LoopListView2 arg1, int index)
    {
        // Indexes outside the list return null, so no item is made there.
        if (index < 0 || index > data.Count - 1)
        {
            return null;
        }

        // Uses the name of the view's first configured prefab.
        var item = _loopListView.NewListViewItem(_loopListView.ItemPrefabDataList[0].mItemPrefab.name);
        item.GetComponent<TestListItem>().SetData(data[index]);

        return item;

    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.A))
        {
            // Appends a copy of the whole list: 8 items become 16, then 32.
            data.AddRange(new List<string>(data));
            // false keeps the current scroll position while the count grows.
            _loopListView.SetListItemCount(data.Count, false);
            _loopListView.RefreshAllShownItem();
        }
    }
}

public class TestListItem : MonoBehaviour
{
    [SerializeField]
    private Image image;
    [SerializeField]
    private TMPro.TMP_Text label;

    /// <summary>
    /// Only the label is set; the image field is not touched.
    /// </summary>
    public void SetData(string label)
    {
        this.label.text = label;
    }
}

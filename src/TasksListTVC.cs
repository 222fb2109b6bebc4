/*
 * Shows one task-list summary row: name, a completed/total count, a fill bar, an attention marker
 * and a date. Clicks are reported with the row number through the callback given to SetData.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using API;
using UIThemes;
using UI;

public class TasksListTVC : MonoBehaviour
{
    public TMP_Text taskNameLbl;
    public TMP_Text taskNumberLbl;
    public TMP_Text needAttentionLbl;
    public TMP_Text taskDateLbl;
    [SerializeField] public Image image;
    [SerializeField] public Button btn;
    [SerializeField] public GameObject wanrningPanel;

    private TaskData _data;
    public int row;
    
    private System.Action<int> _onButtonClickedCallback;


    public void SetData(TaskData itemData, System.Action<int> onButtonClickedCallback = null)
    {
        _data = itemData;
        taskNameLbl.text = itemData.TaskName;
        taskNumberLbl.text = $"{itemData.CompletedTask}/{itemData.TotalTask}" ;
        int totalTasks = itemData.TotalTask;

        // Integer percentage: 3 of 8 gives 300 / 8 = 37, so the fill is 0.37. A total of zero
        // gives an empty bar instead of dividing by zero.
        int percentageCompleted = totalTasks != 0 ? (itemData.CompletedTask * 100) / totalTasks : 0;


        this._onButtonClickedCallback = onButtonClickedCallback;
        image.fillAmount = percentageCompleted / 100f;
        needAttentionLbl.enabled = itemData.NeedAttention;
        wanrningPanel.SetActive(itemData.NeedAttention);

        taskDateLbl.text = TryFormatDate(itemData.Date);


        // Clearing first keeps a single listener when the row is filled again.
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(OnButtonClicked);
        
    }
    
    /// <summary>
    /// yyyy-MM-dd text is shown as MM-dd-yyyy; anything else, null included, comes back unchanged.
    /// </summary>
    string TryFormatDate(string date)
    {
        DateTime parsedDate;
        if (DateTime.TryParseExact(date, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out parsedDate))
        {
            return parsedDate.ToString("MM-dd-yyyy");
        }

        return date;
    }

    private void OnButtonClicked()
    {
        if (_data != null)
        {
            // Passes row, which the caller sets. A click before SetData does nothing.
            _onButtonClickedCallback?.Invoke(row);
        }
    }
}

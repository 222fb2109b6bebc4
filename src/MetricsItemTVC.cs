/*
 * Shows one selectable metric in a list. SetData sets the title and highlight from a MetricType
 * and reports clicks on unselected items through a callback that receives the public row field.
 * MetricType and MetricSortType carry the same id, name and selected flag.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetricsItemTVC : MonoBehaviour
{
    [SerializeField] private TMP_Text title;
    [SerializeField] public Button btn;
    [SerializeField] private GameObject bgPanel;

    private Action<int> _onButtonClickedCallback; // Callback for button click
    private bool _isSelected; // Tracks selection state

    public int row;

    public void SetData(MetricType itemData, Action<int> onButtonClickedCallback = null)
    {
        // Removing before adding keeps a single listener when SetData runs again on a reused item.
        btn.onClick.RemoveListener(OnButtonClicked);
        _isSelected = itemData.IsSelected;

        bgPanel.SetActive(_isSelected);
        title.text = itemData.Name;

        _onButtonClickedCallback = onButtonClickedCallback; // Set the callback

        // Add the button clicked event
        btn.onClick.AddListener(OnButtonClicked);
    }

    private void OnDestroy()
    {
        btn.onClick.RemoveListener(OnButtonClicked);
    }

    public void OnButtonClicked()
    {
        // Clicks on the selected item, or on one with an empty title, are ignored.
        if (_isSelected) return;

        if (!string.IsNullOrEmpty(title.text))
        {
            _onButtonClickedCallback?.Invoke(row); // Invoke callback with this row's index
        }
    }
}

public class MetricType
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsSelected { get; set; }

    public MetricType(string id, string name, bool isSelected)
    {
        Id = id;
        Name = name;
        IsSelected = isSelected;
    }
}

public class MetricSortType
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsSelected { get; set; }

    public MetricSortType(string id, string name, bool isSelected)
    {
        Id = id;
        Name = name;
        IsSelected = isSelected;
    }
}

/*
 * Drives one row of a five-column metrics table. SetData fills the labels and picks the row
 * background, and on the header row (row 0) it makes each label a button that changes the sort.
 * The selected column and sort order are static, so every row and every table built from this
 * class share one sort state. The parent can set that state with SetSortingState, read it with
 * GetSelectedIndex and GetSortDirection, and clear it with ResetSorting. A header click updates
 * the state, shows the matching arrow on the clicked row, and passes the column's header text and
 * "asc" or "desc" to the callback given to SetData.
 */
using System;
using API;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetricsItemListTVC : MonoBehaviour
{
    // Tracks the selected column index and sorting state globally
    private static int selectedIndex = -1;
    /// <summary>
    /// None only before the first sort or after ResetSorting; while it is None no arrow is shown.
    /// </summary>
    private static SortOrder currentSortOrder = SortOrder.None;

    [SerializeField] private TMP_Text label1;
    [SerializeField] private TMP_Text label2;
    [SerializeField] private TMP_Text label3;
    [SerializeField] private TMP_Text label4;
    [SerializeField] private TMP_Text label5;
    [SerializeField] private GameObject panel1;
    [SerializeField] private GameObject panel2;
    [SerializeField] private GameObject panel3;
    [SerializeField] private Image panel1ImgeDown;
    [SerializeField] private Image panel2ImgeDown;
    [SerializeField] private Image panel3ImgeDown;
    [SerializeField] private Image panel4ImgeDown;
    [SerializeField] private Image panel5ImgeDown;

    [SerializeField] private Image panel1ImgeUp;
    [SerializeField] private Image panel2ImgeUp;
    [SerializeField] private Image panel3ImgeUp;
    [SerializeField] private Image panel4ImgeUp;
    [SerializeField] private Image panel5ImgeUp;

    private bool isHeaderRow;
    private Action<string, string> onTextSelected; // Callback to notify the parent

    /// <summary>
    /// Any direction other than "asc", null included, is stored as Descending. The index is not
    /// range-checked, and values outside 0 to 4 show no arrow.
    /// </summary>
    public static void SetSortingState(int index, string sortDirection)
    {
         selectedIndex = index;
         currentSortOrder = sortDirection == "asc" ? SortOrder.Ascending : SortOrder.Descending;
    }

    public static int GetSelectedIndex()
    {
        return selectedIndex;
    }

    /// <summary>
    /// Also returns "desc" when the order is None; a selected index of -1 tells that case apart.
    /// </summary>
    public static string GetSortDirection()
    {
        return currentSortOrder == SortOrder.Ascending ? "asc" : "desc";
    }

    /// <summary>
    /// The callback is stored for every row, but only the header row gets click listeners, so only
    /// row 0 ever invokes it.
    /// </summary>
    public void SetData(SalesMetricsEntry itemData, int row, Action<string, string> onTextSelectedCallback = null)
    {
        onTextSelected = onTextSelectedCallback; // Set the callback
        // Determine if this row is the header
        isHeaderRow = row == 0;

        // Set row visuals
        if (panel1 != null && panel2 != null && panel3 != null)
        {
            // Row 0 shows the header panel, odd rows panel2, and even rows from 2 on panel3,
            // giving alternating stripes: rows 1, 3 and 5 use panel2, rows 2 and 4 use panel3.
            panel1.SetActive(row == 0);
            panel2.SetActive(row % 2 != 0 && row != 0);
            panel3.SetActive(row % 2 == 0 && row != 0);
        }

        // The text passed to the callback is this capitalized form, so "revenue" is reported as
        // "Revenue".
        label1.text = CapitalizeFirstLetter(itemData.label1);
        label2.text = CapitalizeFirstLetter(itemData.label2);
        label3.text = CapitalizeFirstLetter(itemData.label3);
        label4.text = CapitalizeFirstLetter(itemData.label4);
        label5.text = CapitalizeFirstLetter(itemData.label5);

        if (isHeaderRow)
        {
            label1.alignment = TextAlignmentOptions.Center;
            AddClickListener(label1, 0); // Column 0
            AddClickListener(label2, 1); // Column 1
            AddClickListener(label3, 2); // Column 2
            AddClickListener(label4, 3); // Column 3
            AddClickListener(label5, 4); // Column 4
        }
        else
        {
            label1.alignment = TextAlignmentOptions.Left;
            HideAllArrows();
        }

        UpdateArrowVisibility();
    }

    private void AddClickListener(TMP_Text label, int columnIndex)
    {
        // Reuses a Button already on the label or adds one. Clearing the listeners first means
        // SetData can run again on the same row without one click firing twice.
        var button = label.GetComponent<Button>();
        if (button == null) button = label.gameObject.AddComponent<Button>();
        button.onClick.RemoveAllListeners(); // Ensure no duplicate listeners
        button.onClick.AddListener(() => OnHeaderClicked(columnIndex));
    }

    private void OnHeaderClicked(int columnIndex)
    {
        // Handle toggling between Ascending and Descending
        if (selectedIndex == columnIndex)
        {
            // Clicking the already sorted column flips the order; from None it starts at
            // Ascending.
            currentSortOrder = currentSortOrder switch
            {
                SortOrder.Ascending => SortOrder.Descending,
                SortOrder.Descending => SortOrder.Ascending,
                _ => SortOrder.Ascending
            };
        }
        else
        {
            // A different column always starts Ascending.
            selectedIndex = columnIndex;
            currentSortOrder = SortOrder.Ascending;
        }

        // Only this row's arrows change here; other header instances keep their arrows until their
        // own SetData or click runs.
        UpdateArrowVisibility();

        // Notify the parent with column index and current sorting state
        string sortDirection = currentSortOrder == SortOrder.Ascending ? "asc" : "desc";

        // The parent receives the header's text rather than its index, so it matches columns by
        // name.
        string selectedColumnText = GetHeaderTextByIndex(selectedIndex); // Retrieve text at the selected index
        onTextSelected?.Invoke(selectedColumnText, sortDirection); // Invoke callback with text and sort direction
    }

    private void UpdateArrowVisibility()
    {
        if (!isHeaderRow)
        {
            // Hide all arrows for non-header rows
            HideAllArrows();
            return;
        }

        // Hide all arrows initially
        HideAllArrows();

        // Show the appropriate arrow for the selected column
        if (selectedIndex < 0 || currentSortOrder == SortOrder.None) return;

        // For example, column 2 sorted descending shows only panel3ImgeDown; every other arrow
        // stays hidden from the call above.
        bool isAscending = currentSortOrder == SortOrder.Ascending;

        switch (selectedIndex)
        {
            case 0:
                panel1ImgeUp.gameObject.SetActive(isAscending);
                panel1ImgeDown.gameObject.SetActive(!isAscending);
                break;
            case 1:
                panel2ImgeUp.gameObject.SetActive(isAscending);
                panel2ImgeDown.gameObject.SetActive(!isAscending);
                break;
            case 2:
                panel3ImgeUp.gameObject.SetActive(isAscending);
                panel3ImgeDown.gameObject.SetActive(!isAscending);
                break;
            case 3:
                panel4ImgeUp.gameObject.SetActive(isAscending);
                panel4ImgeDown.gameObject.SetActive(!isAscending);
                break;
            case 4:
                panel5ImgeUp.gameObject.SetActive(isAscending);
                panel5ImgeDown.gameObject.SetActive(!isAscending);
                break;
        }
    }

    private void HideAllArrows()
    {
        // Hide ascending and descending arrows for all columns
        panel1ImgeDown.gameObject.SetActive(false);
        panel2ImgeDown.gameObject.SetActive(false);
        panel3ImgeDown.gameObject.SetActive(false);
        panel4ImgeDown.gameObject.SetActive(false);
        panel5ImgeDown.gameObject.SetActive(false);

        panel1ImgeUp.gameObject.SetActive(false);
        panel2ImgeUp.gameObject.SetActive(false);
        panel3ImgeUp.gameObject.SetActive(false);
        panel4ImgeUp.gameObject.SetActive(false);
        panel5ImgeUp.gameObject.SetActive(false);
    }

    private string GetHeaderTextByIndex(int index)
    {
        // Indexes outside 0 to 4 give an empty string.
        return index switch
        {
            0 => label1.text,
            1 => label2.text,
            2 => label3.text,
            3 => label4.text,
            4 => label5.text,
            _ => ""
        };
    }

    private string CapitalizeFirstLetter(string input)
    {
        // Null, empty or whitespace-only input is returned unchanged, so no character is read from
        // an empty string.
        if (string.IsNullOrWhiteSpace(input)) return input;
        // Only the first character changes; the rest keeps its case.
        return char.ToUpper(input[0]) + input.Substring(1);
    }

    /// <summary>
    /// Clears the shared state for every row. Arrows already shown stay until their rows next run
    /// SetData or are clicked.
    /// </summary>
    public static void ResetSorting()
    {
        selectedIndex = -1;
        currentSortOrder = SortOrder.None;
    }

    private enum SortOrder
    {
        None,
        Ascending,
        Descending
    }
}

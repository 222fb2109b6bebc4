/*
 * Loads completion figures for the period picked in a dropdown and builds one speedometer per
 * returned item. Start fills the dropdown and runs the first load. After that, a dropdown change
 * or a re-enable of the object starts UpdateData again. UpdateData switches between the loading,
 * no-data and content views, waits for API.SysalinAPI to fill completionData, parses it as JSON
 * and rebuilds the content children. Each item gets its title reformatted and a colour based on
 * its position in the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Sysalin.Common.Dashboard_Widgets;

using TMPro;

using UnityEngine;
using UnityEngine.UI.Extensions.ColorPicker;

using Widgets;

using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace
public class CompletionController : MonoBehaviour
{
    #region Private Fields

    [SerializeField] private Transform completionContentWindow;
    [SerializeField] private SpeedometerItem speedometerItemPrefab;
    
    [SerializeField] private TMP_Dropdown periodDropdown;
    [SerializeField] private List<DropDownOption> period;
    
    [SerializeField] private GameObject loading;
    [SerializeField] private GameObject noData;

    /// <summary>
    /// Fixed colours for the first four speedometers, in order.
    /// </summary>
    private readonly List<string> _colorList = new List<string>
    {
        "#0096F6", "#FF7B46", "#9D45FB", "#C6FF27", 
    };

    /// <summary>
    /// Set only after the first load finishes, so OnEnable skips the fetch that Start already does.
    /// </summary>
    private bool _started = false;

    #endregion
    
    #region Methods

    private IEnumerator Start()
    {
        periodDropdown.ClearOptions();
        List<string> values = new List<string>();
        foreach (var option in period)
        {
            values.Add(option.label);
        }
        
        periodDropdown.AddOptions(values);
        periodDropdown.onValueChanged.AddListener(UpdateVals);
        // The option list is rebuilt without notifying listeners, so UpdateVals does not fire here
        // and Start's own load is the only one.
        periodDropdown.SetValueWithoutNotify(0);
        yield return UpdateData();
        _started = true;
    }
    
    private void UpdateVals(int arg0)
    {
        StartCoroutine(UpdateData());
    }
    
    private void OnEnable()
    {
        // OnEnable runs before Start on the first activation; the flag keeps that first call from
        // starting a second fetch.
        if (_started)
        {
            StartCoroutine(UpdateData());
        }
    }
    
    /// <summary>
    /// Hides the no-data and content views and shows the loading view before the request, then
    /// shows only the view that matches the outcome.
    /// </summary>
    private IEnumerator UpdateData()
    {
        noData.SetActive(false);
        completionContentWindow.gameObject.SetActive(false);
        loading.SetActive(true);
        // The dropdown index selects the matching entry in period, so the dropdown options and
        // period must stay in the same order.
        yield return API.SysalinAPI.GetCompletionData(period[periodDropdown.value].value, API.SysalinAPI.DefaultUser.uuid);
        if (API.SysalinAPI.completionData == null)
        {
            loading.SetActive(false);
            noData.SetActive(true);
            // This early exit turns loading off itself because it skips the shared line at the
            // end.
            yield break;
        }

        WidgetResponse response = JsonUtility.FromJson<WidgetResponse>(API.SysalinAPI.completionData);
        if (response != null)
        {
            Debug.Log("Success");
            completionContentWindow.gameObject.SetActive(true);
            // Destroy takes effect at the end of the frame, so the old children are still present
            // while the new ones are added.
            ClearDataInTransform(completionContentWindow.transform);
            SetupOverallCompletion(response);
        }
        else
        {
            noData.SetActive(true);
            Debug.Log("Error");
        }

        loading.SetActive(false);
    }

    private static void ClearDataInTransform(Transform transform)
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    private static void SetTransformAndResetScale(Transform child, Transform parent)
    {
        // SetParent keeps the world transform, so scale is then forced to 1 and the world z to 0
        // to keep the item flat in the layout.
        child.SetParent(parent);
        child.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        Vector3 position = child.position;
        position = new Vector3(position.x, position.y, 0);
        child.position = position;
    }
    
    /// <summary>
    /// The colour is converted to 0 to 255 bytes and written as #RRGGBB with no alpha; for example,
    /// (1, 0.2, 0) becomes #FF3300.
    /// </summary>
    private static string ColorToHex(Color color)
    {
        Color32 color32 = color;
        return string.Format("#{0:X2}{1:X2}{2:X2}", color32.r, color32.g, color32.b);
    }

    private void SetupOverallCompletion(WidgetResponse response)
    {
        for (int i = 0; i < response.data.Length; i++)
        {
            string title = ParseTitles(response.data[i].title);
            SpeedometerItem speedometerItem = Instantiate(speedometerItemPrefab);
            SetTransformAndResetScale(speedometerItem.transform, completionContentWindow);
            Color speedSpeedometerColor = SetColorFromIndex(i);
            speedometerItem.SetData(title, response.data[i].actual , response.data[i].expected, speedSpeedometerColor);
        }
    }

    /// <summary>
    /// Two known keys get fixed labels. Any other title only has a leading lowercase letter
    /// uppercased: "appointments_set" becomes "Appointments_set", and underscores stay.
    /// </summary>
    private static string ParseTitles(string title)
    {
        string result;
        switch (title)
        {
            case "doors_knocked":
                result = "Doors Knocked";
                break;
            case "doors_knocked_per_hour":
                result = "Doors per hour";
                break;
            default:
                result = Regex.Replace(title, "^[a-z]",
                    match => match.Value.ToUpper());
                break;
        }

        return result;
    }

    /// <summary>
    /// Index 0 to 3 takes the palette colour. From index 4 on, a random colour is made, so those
    /// items change colour on every refresh.
    /// </summary>
    private Color SetColorFromIndex(int index)
    {
        string colorHex;
        if (index < _colorList.Count)
        {
            colorHex = _colorList[index];
        }
        else
        {
            colorHex = ColorToHex(new Color(Random.value, Random.value, Random.value));
        }

        Color32 color;
        HexColorField.HexToColor(colorHex, out color);

        return color;
    }

    #endregion
}

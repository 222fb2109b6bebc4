/*
 * Wraps a TMP_Dropdown with a title label, fills its options from a string list and selects an
 * option by its text.
 */
using System.Collections.Generic;
using TMPro;
using UIThemes;
using UnityEngine;
using UnityEngine.UI;
using Navigation = UnityEngine.UI.Navigation;

public class DropDownTask : MonoBehaviour
{
    [SerializeField] public TMP_Dropdown dropdown;
    [SerializeField] private TMP_Text dropdownTitle;

    public string GetSelectedValue()
    {
        return dropdown.options[dropdown.value].text;
    }

    public void setTitle(string title)
    {
        dropdownTitle.text =  title;
    }


    public void setValue(List<string> options, string title)
    {
        var selectedIndex = options.IndexOf(title);

        // IndexOf gives -1 when the text is absent or null, so that case falls back to the first
        // option.
        if (selectedIndex <= 0)
        {
            selectedIndex = 0;
        }
        dropdown.value = selectedIndex;
    }

    public void setList(List<string> options)
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(options);
    }
}

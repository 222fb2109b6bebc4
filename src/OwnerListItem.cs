/*
 * Fills one row of an owner list with the name, an age and gender line, a click handler and a line
 * of coloured dots. There is one dot per applied filter, plus one when renters are highlighted and
 * the owner rents. GetOwner returns the owner bound by SetData until the object is disabled, which
 * also drops the click handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using API;
using TMPro;
using System.Text;

public class OwnerListItem : MonoBehaviour
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text description;
    [SerializeField] private TMP_Text filterDots;
    [SerializeField] private Button button;
    [SerializeField] private Color ownerColor;
    [SerializeField] private Color consumerColor;

    private SysalinHomeOwners owner;

    private void OnDisable()
    {
        // SetData only adds a listener, so clearing here keeps a reused row from also firing
        // handlers from earlier binds.
        button.onClick.RemoveAllListeners();
        owner = null;
    }

    public void SetLabelColor(Color color)
    {
        label.color = color;
    }

    public SysalinHomeOwners GetOwner()
    {
        return owner;
    }

    public void AddLabel(string text)
    {
        // Appends to the current label, so it must follow SetData, which overwrites the label.
        label.text += text;
    }

    public void SetImage(Sprite sprite)
    {
        icon.sprite = sprite;
    }

    public void SetData(SysalinHomeOwners owner, UnityAction onClick)
    {
        this.owner = owner;
        label.text = owner.first + " " + owner.last;
        if (owner.hasConsumerData)
        {
            description.text = "Age: " + (owner.age > 0 ? owner.age.ToString() : "--") + " | Gender: " + owner.gender;
        }
        else
        {
            description.text = "Age: -- | Gender: --";
        }
        button.onClick.AddListener(onClick);
        filterDots.text = string.Empty;
        var appliedFilters = owner.filter_prop.appliedFilters;

        var stringBuilder = new StringBuilder();

        if (appliedFilters.Count>0)
        {
            foreach (KeyValuePair<string, string> appliedFilter in appliedFilters)
            {
                // Indexes the colour table directly, so each applied filter key needs an entry
                // there or the lookup throws. Pure red becomes "<color=#FF0000>•</color> ".
                stringBuilder.AppendFormat("<color=#{0}>•</color> ",
                    ColorUtility.ToHtmlStringRGB(OwnerFilterController.FilterColorDictionary[appliedFilter.Key]));
            }
        }

        if (OwnerFilterController.highlightRenters && owner.IsRenter())
        {
            // The renter dot falls back to white when no "renter" colour is registered.
            var color = OwnerFilterController.FilterColorDictionary.TryGetValue("renter", out var renterColor)
                ? renterColor
                : Color.white;
            stringBuilder.AppendFormat("<color=#{0}>•</color> ",
                ColorUtility.ToHtmlStringRGB(color));
        }

        filterDots.text = stringBuilder.ToString();

        
        gameObject.SetActive(true);
    }
}

/*
 * Shows one homeowner record as a clickable 3D map marker with a name label and a house icon.
 * SetData builds the label and uses the loader's grid to find every owner stored under the same
 * coordinate key. Markers for several owners get group sprites, and single owners get plain ones.
 * Sprite and colour come from the filters currently selected in OwnerFilterController. Renter
 * highlighting, when turned on, takes precedence over filter colouring. A click only fires
 * onClicked, and SwitchLabel shows or hides the name text.
 */
using System.Collections.Generic;
using System.Linq;
using API;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Owners
{
    public class Owner3d : Markers.Marker3dBaseGeneric<SysalinHomeOwners>, IPointerClickHandler
    {
        [SerializeField]
        private TMP_Text label;
        [SerializeField]
        private TMP_Text houseNumberText;
        [SerializeField]
        private SpriteRenderer image;
        [SerializeField]
        private Sprite houseSprite;
        [SerializeField]
        private Sprite houseSpriteGradient;
        [SerializeField]
        private Sprite houseGroupSprite;
        [SerializeField]
        private Sprite houseGroupSpriteGradient;

        public UnityEvent onClicked;


        public void OnPointerClick(PointerEventData eventData)
        {
            onClicked?.Invoke();
        }

        /// <summary>
        /// The label is first and last name joined by a space; if both are blank, the trimmed text
        /// is empty and fullName is used instead.
        /// </summary>
        public override void SetData(SysalinHomeOwners ownerData)
        {
            base.SetData(ownerData);
            var labelText = ownerData.first + " " + ownerData.last;
            if (string.IsNullOrEmpty(labelText.Trim()))
            {
                labelText = ownerData.fullName;
            }

            // filter with selected options (get only selected filters for current owner)
            var appliedFilters = ownerData.filter_prop.SetAppliedFilters(OwnerFilterController.SelectedOptions);
            // The number of selected filters that match this owner decides, below, between plain,
            // coloured and gradient icons.
            var filterCount = appliedFilters.Count;

            // set image and color based on applied filters
            image.color = Color.white;
            // The icon is reset to a plain white house before any branch runs, so a reused marker
            // never keeps a previous owner's look.
            image.sprite = houseSprite;
            // set text to display more than one homeowner at the same lat long
            var ownersList = GridHomeOwnerLoader.Instance.GetOwners(new Vector2((float)ownerData.latitude,
                (float)ownerData.longitude));
            // Group display happens only outside owner mode, and only when this owner's coordinate
            // key lists more than one owner. With three owners the label reads "Name + 2 more".
            if (OwnerFilterController.isOwnerMode == false && ownersList.TryGetValue(ownerData.coordinatesKey, out var homeOwners))
            {
                if(homeOwners.Count > 1)
                {
                    SetImageForMultipleOwners(ownerData);
                    var count = homeOwners.Count - 1;
                    label.text = $"{labelText} + {count} more";
                    return;
                }
            }
            label.text = labelText;
            SetImageForSingleOwner(filterCount, ownerData, appliedFilters);
        }

        private void SetImageForMultipleOwners(SysalinHomeOwners ownerData)
        {
            // A missing key gives an empty list, which leads to the plain group icon.
            List<SysalinHomeOwners> owners = GridHomeOwnerLoader.Instance.GetOwners(new Vector2((float)ownerData
                    .latitude,
                (float)ownerData.longitude)).TryGetValue(ownerData.coordinatesKey, out var value) ? value : new List<SysalinHomeOwners>();


            // Any renter in the group gives the group sprite in renter colour and skips filter
            // colouring.
            if (HighlightOwnerStatus(owners))
            {
                image.sprite = houseGroupSprite;
                return;
            }
            
            List<Dictionary<string, string>> appliedFiltersList = owners
                .Select(owner => owner.filter_prop.SetAppliedFilters(OwnerFilterController.SelectedOptions)) // set filters
                .ToList();
                
            // True when at least one owner matches exactly one filter and all such owners match
            // the same filter, e.g. {pool}, {pool}, {} gives pool. Owners with no match do not
            // prevent this.
            var includeAllProperties = appliedFiltersList.Any(filters => filters.Count == 1) 
                                       && appliedFiltersList.Where(filters => filters.Count == 1) // select all with exactly one filter
                                           .Select(filters => filters.Keys.First()) // selects keys of the filters in each filters list
                                           .Distinct().Count() ==1;

            // True when owners that match exactly one filter disagree on it, e.g. {pool} and
            // {garage}.
            var includeMutliplePropertiesFromUnion = appliedFiltersList.Any(filters => filters.Count == 1) 
                                                     && appliedFiltersList.Where(filters => filters.Count == 1) // select all with exactly one filter
                                                         .Select(filters => filters.Keys.FirstOrDefault()) // selects keys of the filters in each filters list
                                                         .Distinct().Count() >1;


            // A gradient is shown if any owner matches two or more filters, or the single-filter
            // owners disagree.
            if (appliedFiltersList.Any(filters => filters.Count > 1) || includeMutliplePropertiesFromUnion)
            {
                // multiple filters applied show gradient
                image.sprite = houseGroupSpriteGradient;
                image.color = Color.white;
            }
            else if(includeAllProperties)
            {
                // single filter applied show color associated with filter
                image.sprite = houseGroupSprite;
                var firstAppliedFilter = appliedFiltersList.First(filters => filters.Count == 1);

                var key = firstAppliedFilter.Keys.FirstOrDefault();
                // A filter with no entry in the colour dictionary falls back to white.
                if (key != null && OwnerFilterController.FilterColorDictionary.TryGetValue(key, out var filterColor))
                {
                    image.color = filterColor;
                }
                else
                {
                    image.color = Color.white;
                }
            }
            else
            {
                // no filter applied, set to default
                image.sprite = houseGroupSprite;
                image.color = Color.white;
            }
            
        }

        private void SetImageForSingleOwner(int filterCount, SysalinHomeOwners ownerData,
            Dictionary<string, string> appliedFilters)
        {
           // A highlighted renter keeps the plain house sprite set in SetData, drawn in renter
           // colour.
           if( HighlightOwnerStatus(ownerData))
           {
               return;
           }
            // The count cannot be negative, so the default branch covers two or more matching
            // filters.
            switch (filterCount)
            {
                default:
                    // multiple filters applied, show gradient
                    image.sprite = houseSpriteGradient;
                    image.color = Color.white;
                    break;
                case 0:
                    // no filter applied
                    image.sprite = houseSprite;
                    image.color = Color.white;
                    break;
                case 1:
                    // single filter applied show color associated with filter
                    var key = appliedFilters.Keys.FirstOrDefault();
                    if (key != null && OwnerFilterController.FilterColorDictionary.TryGetValue(key, out var filterColor))
                    {
                        image.color = filterColor;
                    }
                    else
                    {
                        image.color = Color.white;
                    }

                    image.sprite = houseSprite;
                    break;
            }
        }

        /// <summary>
        /// Returns true only when renter highlighting is on and this owner is a renter; the colour
        /// is the "renter" entry, or white if none exists.
        /// </summary>
        private bool HighlightOwnerStatus(SysalinHomeOwners ownerData)
        {
            // check if owner is renter and change color to match our renter marker color
            if (OwnerFilterController.highlightRenters && ownerData.IsRenter())
            {
                if (OwnerFilterController.FilterColorDictionary.TryGetValue("renter", out var color))
                {
                    image.color = color;
                }
                else
                {
                   image.color = Color.white;
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// The group version of the renter check: it highlights when any one owner in the list is a
        /// renter.
        /// </summary>
        private bool HighlightOwnerStatus(List<SysalinHomeOwners> ownerData)
        {
            // check if owner is renter and change color to match our renter marker color
            if (OwnerFilterController.highlightRenters)
            {
                if (ownerData.Any(o => o.IsRenter()))
                {
                    if (OwnerFilterController.FilterColorDictionary.TryGetValue("renter", out var color))
                    {
                        image.color = color;
                    }
                    else
                    {
                        image.color = Color.white;
                    }

                    return true;
                }
            }

            return false;
        }

        public void SwitchLabel(bool isOn)
        {
            // SetActive is called only when the label's state actually changes.
            if (label.gameObject.activeSelf != isOn)
            {
                label.gameObject.SetActive(isOn);
            }
        }
    }
}

/*
 * Drives two map-anchored radial popups for home owners: a detail card for one owner and a list
 * for several owners at the same coordinates. Show waits for other map windows to close. It then
 * opens the list when owner mode is off and more than one owner shares the point, and the detail
 * card otherwise. Choosing a list row swaps the marker's data and opens the detail card at the
 * same spot. CurrentOwner tracks the marker whose popup is open; it is activated on show and
 * deactivated on hide, and list rows are pooled in a stack for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using Core;
using Map;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Owners
{
    public class OwnerPopup : MonoBehaviour
    {
        [Header("Details Menu")]
        [SerializeField] private RadialMenu ownerMenu;
        [SerializeField] private MapWindowManager mapWindowManager;
        [SerializeField] private MapMover mapMover;

        [SerializeField] private TextMeshProUGUI nameText;
        /// <summary>
        /// ownerColor marks the actual owner and businesses, consumerColor marks other residents,
        /// and oldestColor marks the first listed resident when no owner is flagged.
        /// </summary>
        [SerializeField] private Color ownerColor;
        [SerializeField] private Color consumerColor;
        [SerializeField] private Color oldestColor;
        [SerializeField] private Sprite ownerIcon;
        [SerializeField] private Sprite familyIcon;
        [SerializeField] private Sprite elderlyIcon;
        [SerializeField] private Sprite buisnessIcon;
        [SerializeField] private Image ownerImage;
        [SerializeField] private TextMeshProUGUI street;
        [SerializeField] private TextMeshProUGUI age;
        [SerializeField] private TextMeshProUGUI birthdate;
        [SerializeField] private TextMeshProUGUI credit;
        [SerializeField] private TextMeshProUGUI gender;
        [SerializeField] private TextMeshProUGUI mortgage;
        [SerializeField] private TextMeshProUGUI networth;
        [SerializeField] private TextMeshProUGUI income;
        [SerializeField] private TextMeshProUGUI married;
        [SerializeField] private TextMeshProUGUI owner;
        [SerializeField] private TextMeshProUGUI phone;
        [SerializeField] private TextMeshProUGUI saleDate;
        [SerializeField] private TextMeshProUGUI email;
        [SerializeField] private TextMeshProUGUI filter;
        [SerializeField] private TextMeshProUGUI specialFilter;
        [SerializeField] private TextMeshProUGUI buisnessName;
        [SerializeField] private GameObject buisnessGameObject;

        [SerializeField] private PermitDataDisplayController permitDataDisplayController;
        [SerializeField] private GameObject permitDataButton;

        /// <summary>
        /// Pool of list rows. The rows shown are pushed back after each list build, so later builds
        /// reuse them.
        /// </summary>
        private Stack<OwnerListItem> ownerListItems = new Stack<OwnerListItem>();

        /// <summary>
        /// Rows start at this sibling index, after the first two children of the list content.
        /// </summary>
        private int listItemsOffset = 2;
        /// <summary>
        /// Maximum number of rows shown. When there are more owners than this, the "+N more" button
        /// appears.
        /// </summary>
        private int maxOwnersInPopup = 5;


        [Header("List Menu")]
        [SerializeField] private RadialMenu ownerListMenu;
        [SerializeField] private GameObject ownerPrefab;
        [SerializeField] private Transform ownerListContent;
        [SerializeField] private OwnerInfoDisplayController ownerInfoDisplayController;
        [SerializeField] private Button openHomeOwnerInfoPopupButton;
        [SerializeField] private TextMeshProUGUI homeOwnerInfoPopupButtonText;

        /// <summary>
        /// True while either popup object is active. Hide polls this value.
        /// </summary>
        public bool HasActiveMenu => ownerMenu.gameObject.activeSelf || ownerListMenu.gameObject.activeSelf;
        public Owner3d CurrentOwner { get; private set; }

        private void Start()
        {
            ownerMenu.Init();
            ownerListMenu.Init();
        }
        /// <summary>
        /// If the detail card is open, it is hidden and CurrentOwner is cleared. If only the list
        /// is open, it is hidden and CurrentOwner is kept. With neither open, CurrentOwner is
        /// simply cleared.
        /// </summary>
        public void HideOwnerMenu()
        {

            if (CurrentOwner)
            {
                CurrentOwner.Deactivate();
            }

            if (ownerMenu.gameObject.activeSelf)
                ownerMenu.Hide();
            else
            if (ownerListMenu.gameObject.activeSelf)
            {
                ownerListMenu.Hide();
                return;
            }
            CurrentOwner = null;
        }

        /// <summary>
        /// Coroutine form of hiding. It does nothing when no popup is active; otherwise it waits
        /// until both popups are inactive before clearing CurrentOwner, so callers can yield on it.
        /// </summary>
        public IEnumerator Hide()
        {
            if (!HasActiveMenu)
                yield break;

            if (CurrentOwner)
            {
                CurrentOwner.Deactivate();
            }

            if (ownerMenu.gameObject.activeSelf)
                ownerMenu.Hide();
            else
            if (ownerListMenu.gameObject.activeSelf)
                ownerListMenu.Hide();

            yield return new WaitUntil(() => !HasActiveMenu);

            CurrentOwner = null;
        }

        public void ShowMenu(Owner3d owner) => StartCoroutine(Show(owner));
        private IEnumerator Show(Owner3d owner)
        {

            // Other map windows are closed first, before this popup opens.
            yield return mapWindowManager.HideRoutine();
            CurrentOwner = owner;

            // MapFollower is given (longitude, latitude), while the owner grid lookup takes
            // (latitude, longitude).
            Vector2 coords = new Vector2((float)owner.data.longitude, (float)owner.data.latitude);
            string coordinatesKey = owner.data.coordinatesKey;
            var owners = GridHomeOwnerLoader.Instance.GetOwners(new Vector2((float)owner.data.latitude, (float)owner.data.longitude));

            // Example: three owners under one coordinates key with owner mode off opens the list.
            // A single owner, or owner mode on, opens the detail card.
            if (!OwnerFilterController.isOwnerMode &&
                owners.ContainsKey(coordinatesKey) &&
                owners[coordinatesKey].Count > 1)
            {
                ownerListMenu.showFade = true;
                ownerListMenu.GetComponent<MapFollower>().SetCoordsPosition(coords);
                UpdateListPopup(owner, coords);
                ownerListMenu.Show();
            }
            else
            {
                ownerMenu.showFade = true;
                ownerMenu.GetComponent<MapFollower>().SetCoordsPosition(coords);
                UpdatePopup(owner.data);
                ownerMenu.Show();
            }
            CurrentOwner.Activate();
            mapMover.MoveFromEdge(coords);
        }

        private void UpdateListPopup(Owner3d owner3d, Vector2 coords)
        {
            string coordinatesKey = owner3d.data.coordinatesKey;
            // All pooled rows are hidden first. Rows that get reused are reactivated below.
            foreach (OwnerListItem item in ownerListItems)
            {
                item.gameObject.SetActive(false);
            }
            var owners = GridHomeOwnerLoader.Instance.GetOwners(new Vector2((float)owner3d.data.latitude, (float)owner3d.data.longitude));
            var numberOfOwners = owners[coordinatesKey].Count;
            List<OwnerListItem> list = new List<OwnerListItem>();

            buisnessGameObject.SetActive(owner3d.data.isABuisness);
            // The button text is always set, but the button only shows above the cap. With 8
            // owners, five rows appear and the text reads "+3 more".
            openHomeOwnerInfoPopupButton.gameObject.SetActive(numberOfOwners > maxOwnersInPopup);
            openHomeOwnerInfoPopupButton.onClick.RemoveAllListeners();
            openHomeOwnerInfoPopupButton.onClick.AddListener(() =>
            {
                ownerInfoDisplayController.OpenPopup(coords, owner3d.data.street);
            });
            homeOwnerInfoPopupButtonText.text = $"+{numberOfOwners - maxOwnersInPopup} more";
            buisnessName.text = owner3d.data.isABuisness ? owner3d.data.fullName : string.Empty;
            bool hasFoundOwnerMaster = false;
            int maxItems = numberOfOwners > maxOwnersInPopup ? maxOwnersInPopup : numberOfOwners;
            for (int i = 0; i < maxItems; i++)
            {
                OwnerListItem temp;
                if (ownerListItems.Count > 0)
                {
                    // Reuses a pooled row when one is left; otherwise a new row is instantiated
                    // under the list content.
                    temp = ownerListItems.Pop();
                }
                else
                {
                    temp = Instantiate(ownerPrefab, ownerListContent).GetComponent<OwnerListItem>();
                }
                temp.gameObject.SetActive(true);
                var owner = owners[coordinatesKey][i];
                // The click handler captures this row's owner, so each row opens its own details.
                temp.SetData(owner, () =>
                {
                    OnListItemClick(owner3d, coords, owner);
                });
                list.Add(temp);
                // Every row starts styled as a resident; the first flagged owner is restyled
                // below.
                temp.SetImage(familyIcon);
                temp.SetLabelColor(consumerColor);
                temp.transform.SetSiblingIndex(i + listItemsOffset);
                // Only the first owner with isTheOwner is moved to the top slot and styled as the
                // owner. Later flagged owners keep resident styling.
                if (!hasFoundOwnerMaster && owner.isTheOwner)
                {
                    hasFoundOwnerMaster = true;
                    temp.transform.SetSiblingIndex(listItemsOffset);
                    temp.SetImage(ownerIcon);
                    temp.SetLabelColor(ownerColor);
                }
            }
            // list[0] is the first owner in data order, which is not necessarily the top row. This
            // line needs at least one row; Show only builds the list when there are two or more
            // owners.
            if (!hasFoundOwnerMaster && !list[0].GetOwner().isABuisness)
            {
                list[0].SetLabelColor(oldestColor);
                list[0].SetImage(elderlyIcon);
            }
            // Rows still in the pool were not needed for this build and stay hidden.
            foreach (var item in ownerListItems)
            {
                item.gameObject.SetActive(false);
            }
            // Used rows go back into the pool so the next build can pop them.
            foreach (var item in list)
            {
                ownerListItems.Push(item);
            }

            // The marker holds the first owner's data until a row is chosen.
            owner3d.SetData(owners[coordinatesKey].FirstOrDefault());
        }

        /// <summary>
        /// Replaces the marker's data with the chosen owner, closes the list and opens the detail
        /// card at the same coordinates.
        /// </summary>
        private void OnListItemClick(Owner3d owner, Vector2 coords, SysalinHomeOwners homeOwner)
        {
            owner.SetData(homeOwner);
            CurrentOwner = owner;
            if (ownerListMenu.gameObject.activeSelf)
                ownerListMenu.Hide();
            ownerMenu.showFade = true;
            ownerMenu.GetComponent<MapFollower>().SetCoordsPosition(coords);
            UpdatePopup(owner.data);
            ownerMenu.Show();
        }

        public void OnPermitDataButtonClick() => permitDataDisplayController.OpenPopup();

        private void UpdatePopup(SysalinHomeOwners ownerData)
        {
            // The null-conditional comparison is false for a null list, so the button is hidden
            // for both null and empty permit data.
            permitDataButton.SetActive(ownerData.permitData?.Count > 0);
            if (ownerData.permitData?.Count > 0)
            {
                permitDataDisplayController.SetOwnerInfo(ownerData);
            }

            // The name row is hidden only when first, last and full name are all blank.
            var nameAvailible = !string.IsNullOrWhiteSpace(ownerData.first) || !string.IsNullOrWhiteSpace(ownerData.last) || !string.IsNullOrWhiteSpace(ownerData.fullName);
            Color genderColor = ownerData.isABuisness || ownerData.isTheOwner ? ownerColor : consumerColor;
            nameText.gameObject.SetActive(nameAvailible);
            // Businesses always use fullName. People use fullName when it is set, and otherwise
            // first and last joined by a space.
            nameText.text = ownerData.isABuisness ? ownerData.fullName : (!string.IsNullOrWhiteSpace(ownerData.fullName) ? ownerData.fullName : (ownerData.first + " " + ownerData.last));
            nameText.color = genderColor;
            ownerImage.sprite = ownerData.isABuisness ? buisnessIcon : ownerData.isTheOwner ? ownerIcon : familyIcon;
            ownerImage.color = ownerData.isABuisness ? ownerColor : Color.white;

            street.gameObject.SetActive(!string.IsNullOrWhiteSpace(ownerData.street));
            street.text = $"Street: {ownerData.street}";
            // DateTime.MinValue is treated as no recorded sale and hides the row.
            saleDate.gameObject.SetActive(ownerData.soldDateR != System.DateTime.MinValue);
            saleDate.text = $"Sold Date: {ownerData.soldDateR.ToString("d")}";

           

            // Without consumer data, every personal field is hidden. With it, each row shows only
            // when its source value is set.
            if (ownerData.hasConsumerData)
            {
                age.gameObject.SetActive(ownerData.age > 0);
                age.text = $"Age: {ownerData.age}";
                birthdate.gameObject.SetActive(ownerData.birthdate.HasValue);
                birthdate.text = $"Birthdate: {ownerData.birthdate?.ToString("d")}";
                credit.gameObject.SetActive(!string.IsNullOrWhiteSpace(ownerData.creditRating));
                credit.text = $"Credit: {ownerData.GetCreditRating()}";
                gender.gameObject.SetActive(!string.IsNullOrWhiteSpace(ownerData.gender));
                gender.text = $"Gender: {ownerData.gender}";
                networth.gameObject.SetActive(!string.IsNullOrWhiteSpace(ownerData.networth));
                networth.text = $"Networth: {ownerData.GetNetworth()}";
                income.gameObject.SetActive(!string.IsNullOrWhiteSpace(ownerData.income));
                income.text = $"Income: {ownerData.GetIncome()}";
                phone.gameObject.SetActive(!string.IsNullOrWhiteSpace(ownerData.phone));
                phone.text = $"Phone: {ownerData.phone}";
                email.gameObject.SetActive(!string.IsNullOrWhiteSpace(ownerData.email));
                email.text = $"Email: {ownerData.email}";
                
            }
            else
            {
                age.gameObject.SetActive(false);
                birthdate.gameObject.SetActive(false);
                credit.gameObject.SetActive(false);
                gender.gameObject.SetActive(false);
                networth.gameObject.SetActive(false);
                income.gameObject.SetActive(false);
                phone.gameObject.SetActive(false);
                email.gameObject.SetActive(false);
            }

            // Reset on each update so a renter tag does not linger from the previous owner.
            specialFilter.gameObject.SetActive(false);
            if (OwnerFilterController.highlightRenters && ownerData.IsRenter())
            {
                specialFilter.gameObject.SetActive(true);
                specialFilter.text = "(Renter)";
                // Uses the configured renter color when there is one, and red otherwise.
                specialFilter.color = OwnerFilterController.FilterColorDictionary.TryGetValue("renter", out var color) ? color : Color.red;
            }

            Dictionary<string, string> dictionary = ownerData.filter_prop.appliedFilters;

            // Visibility follows the number of applied filters, not the number of lines written,
            // so a filter with only empty values still shows the header.
            filter.gameObject.SetActive(dictionary.Count > 0);
            if (dictionary.Count > 0)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (var item in dictionary)
                {
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        // Each line is a TextMeshPro line break, a colored bullet and the filter's
                        // English name. The value is the filter's mapped display text when its
                        // data has one, and the raw value otherwise.
                        sb.AppendFormat(
                            "<br><color=#{0}>• </color>{1}: {2}",
                            ColorUtility.ToHtmlStringRGB(OwnerFilterController.FilterColorDictionary[item.Key]),
                            SysalinHomeOwnerFiltersAPI.homeOwnerFilters[item.Key]?.english_name, 
                            SysalinHomeOwnerFiltersAPI.homeOwnerFilters.ContainsKey(item.Key) && SysalinHomeOwnerFiltersAPI.homeOwnerFilters[item.Key].data.ContainsKey(item.Value) ?
                                SysalinHomeOwnerFiltersAPI.homeOwnerFilters[item.Key]?.data[item.Value] : 
                                item.Value
                            );
                    }



                }
                // TrimEnd strips trailing commas and spaces from the joined text.
                filter.text = "<br><color=#00C8FF>Filters:</color> " + sb.ToString().TrimEnd(',', ' ');
            }
        }
    }
}

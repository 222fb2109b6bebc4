/*
 * Displays one job as a card and reports where it is dropped. SetJobCard stores the CardData, then
 * fills the title, an address line, two tags, the side status label, the colors and four day
 * counters. SetSideStatus reads the stored data, so the data must be set first. Colors arrive as
 * names or hex strings and go through a shared name-to-hex table before Unity parses them. A drop
 * on another column makes SetCurrentDropContainer ask the enclosing JobsKanbanBoard to handle it,
 * and a click raises onCardClicked with the card's Uuid.
 */
using System;
using System.Collections.Generic;
using Leaderboard;
using Sysalin.UI.DragDrop;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sysalin.JobBoard
{
    public class JobCard : UIBehaviour
    {
        [SerializeField] private TMP_Text _stateText;
        [SerializeField] private Image _stateBg;
        [SerializeField] private Image _stateOverlay;
        [Space(10)]
        [SerializeField] private ImageLoader _userImage;
        [Space(10)]
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _subTitleText;

        [Space(10)]
        [SerializeField] private GameObject _tag1Object;
        [SerializeField] private Image _tag1Icon;
        [SerializeField] private TMP_Text _tag1Text;
        [SerializeField] private GameObject _tag2Object;
        [SerializeField] private Image _tag2Icon;
        [SerializeField] private TMP_Text _tag2Text;

        [Space(10)]
        [SerializeField] private Image _dayTag1;
        [SerializeField] private Image _dayTag2;
        [SerializeField] private Image _dayTag3;
        [SerializeField] private Image _dayTag4;
        
        [Space(10)]
        [SerializeField] private TMP_Text _dayTag1Text;
        [SerializeField] private TMP_Text _dayTag2Text;
        [SerializeField] private TMP_Text _dayTag3Text;
        [SerializeField] private TMP_Text _dayTag4Text;
        [SerializeField] private Sprite calendarSprite;
        
        public BaseDropContainer<JobCard> CurrentDropContainer { get; private set; }

        /// <summary>
        /// Last non-empty container before the current one. It is compared with the drop target to
        /// tell a move to another column from a return.
        /// </summary>
        public BaseDropContainer<JobCard> PrevDropContainer { get; private set; }
        
        /// <summary>
        /// Kept so clicks can report the Uuid and SetSideStatus can read BgColor.
        /// </summary>
        private CardData _data;
        
        public Action<string> onCardClicked;

        /// <summary>
        /// Keys are lowercase, and callers lower-case the incoming string before the lookup. A hit
        /// sets the background, and it is the only case in which the status text color is adjusted.
        /// </summary>
        private static readonly Dictionary<string, string> colorDictionary = new Dictionary<string, string>()
        {
            { "black", "#000000" },
            { "silver", "#C0C0C0" },
            { "gray", "#808080" },
            { "white", "#FFFFFF" },
            { "maroon", "#800000" },
            { "red", "#FF0000" },
            { "purple", "#800080" },
            { "green", "#008000" },
            { "lime", "#00FF00" },
            { "olive", "#808000" },
            { "yellow", "#FFFF00" },
            { "navy", "#000080" },
            { "blue", "#0000FF" },
            { "teal", "#008080" },
            { "aqua", "#00FFFF" },
            { "indianred", "#CD5C5C" },
            { "lightcoral", "#F08080" },
            { "salmon", "#FA8072" },
            { "darksalmon", "#E9967A" },
            { "lightsalmon", "#FFA07A" },
            { "crimson", "#DC143C" },
            { "firebrick", "#B22222" },
            { "darkred", "#8B0000" },
            { "palegreen", "#98FB98" },
            { "lightgreen", "#90EE90" },
            { "mediumspringgreen", "#00FA9A" },
            { "springgreen", "#00FF7F" },
            { "mediumseagreen", "#3CB371" },
            { "seagreen", "#2E8B57" },
            { "forestgreen", "#228B22" },
            { "darkgreen", "#006400" },
            { "greenyellow", "#ADFF2F" },
            { "chartreuse", "#7FFF00" },
            { "lawngreen", "#7CFC00" },
            { "limegreen", "#32CD32" },
            { "aquamarine", "#7FFFD4" },
            { "cyan", "#00FFFF" },
            { "fuchsia", "#FF00FF" },
            { "hotpink", "#FF69B4" },
            { "lightpink", "#FFB6C1" },
            { "pink", "#FFC0CB" },
            { "violet", "#EE82EE" },
            { "darkkhaki", "#BDB76B" },
            { "sandybrown", "#F4A460" },
            { "orange", "#FFA500" },
            { "brown", "#A52A2A" }
        };
        
        public void SetCurrentDropContainer(BaseDropContainer<JobCard> newContainer, bool isInitialLoad = false)
        {
            // A pick clears the current container, so the column the card left stays the previous one.
            if (CurrentDropContainer)
            {
                PrevDropContainer = CurrentDropContainer;
            }
            CurrentDropContainer = newContainer;
            // Only a card the user dropped on another column asks for a new status; loads and
            // returns to the source column do not.
            if (!isInitialLoad && newContainer && newContainer != PrevDropContainer)
            {
                // The board is found by walking up from the target container, so without a
                // JobsKanbanBoard ancestor the drop is not reported. The target's own
                // JobBoardCardsContainer is passed as the destination column.
                var board = newContainer.GetComponentInParent<JobsKanbanBoard>();
                if (board)
                {
                    board.OnCardDropped(_data.Uuid, newContainer.GetComponentInParent<JobBoardCardsContainer>());
                }
            }
        }

        public void SetJobCard(CardData data)
        {
            _data = data;
            SetTitle(_data.Title);
            // The parts are joined with single spaces even when some of them are empty.
            SetSubTitle(_data.Address1 + " " + _data.City + " " + _data.State);
            // Tag 1 shows the status when there is one. Otherwise it shows the appointment date
            // with the calendar icon, and it is hidden if that is empty too.
            if (!String.IsNullOrEmpty(_data.Status))
            {
                SetTag1(_data.Status);

            }else
            {
                SetTag1(_data.ApptDate, true);
            }

            
            SetTag2(_data.ApptStatus);
            SetSideStatus(_data.CardStatus);
            // The side strip is shown only when the card has a card status.
            SetCardBgColor(_data.BgColor, !String.IsNullOrEmpty(_data.CardStatus));
            SetDays(_data.DaysSinceLastUpdate, _data.DaysInStatus, _data.DaysInColumn, _data.DaysSinceSold);
        }

        /// <summary>
        /// Sets the visibility and text of the day tags based on the provided data.
        /// </summary>
        /// <param name="dataDaysSinceLastUpdate">The number of days since the last update.</param>
        /// <param name="dataDaysInStatus">The number of days in the current status.</param>
        /// <param name="daysInColumn">The number of days in the current column.</param>
        /// <param name="dataDaysSinceSold">The number of days since the item was sold.</param>
        private void SetDays(string dataDaysSinceLastUpdate, string dataDaysInStatus, string daysInColumn, string dataDaysSinceSold)
        {
            // Each of the four tags is shown only when its string is non-empty; a hidden tag keeps
            // its old text, which is not visible.
            _dayTag1.gameObject.SetActive(!String.IsNullOrEmpty(dataDaysSinceLastUpdate));
            _dayTag2.gameObject.SetActive(!String.IsNullOrEmpty(dataDaysInStatus));
            _dayTag3.gameObject.SetActive(!String.IsNullOrEmpty(daysInColumn));
            _dayTag4.gameObject.SetActive(!String.IsNullOrEmpty(dataDaysSinceSold));

            if (!String.IsNullOrEmpty(dataDaysSinceLastUpdate))
                _dayTag1Text.text = dataDaysSinceLastUpdate;
            if (!String.IsNullOrEmpty(dataDaysInStatus))
                _dayTag2Text.text = dataDaysInStatus;
            if (!String.IsNullOrEmpty(daysInColumn))
                _dayTag3Text.text = daysInColumn;
            if (!String.IsNullOrEmpty(dataDaysSinceSold))
                _dayTag4Text.text = dataDaysSinceSold;
        }


        private void SetCardColor(Color dataColor)
        {
            _stateOverlay.color = dataColor;
            _stateBg.color = dataColor;
        }

        private void SetCardBgColor(String stringColor, bool showSideBg)
        {
            // Resolution order: a known name becomes its hex; else text containing "green" becomes
            // a fixed green; else text containing "red" or the fixed red hex becomes that red.
            // Anything else, such as "#336699", passes on unchanged. "DarkRed" resolves through
            // the table, while "dark green" matches no key and gets the fixed green. The "green"
            // and "red" checks are case-sensitive.
            if (colorDictionary.TryGetValue(stringColor.ToLower(), out var cssHexColor))
            {
                stringColor = cssHexColor;
            }
            else if (stringColor.Contains("green"))
            {
                stringColor = "#168c30";
            }else if (stringColor.Contains("red") || stringColor.Contains("#c10c0c"))
            {
                stringColor = "#c10c0c";
            }

            // A string that still does not parse leaves both images at the colors they already
            // had.
            if (ColorUtility.TryParseHtmlString(stringColor, out Color color))
            {
                _stateOverlay.color = color;
                _stateBg.color = color;
            }

            // The strip is shown or hidden on every call, so a recycled card follows its new data.
            _stateBg.gameObject.SetActive(showSideBg);
        }

        public void SetIcon(string imageUrl)
        {
            _userImage.SetImageURL(imageUrl);
        }

        public void SetTitle(string title)
        {
            _titleText.text = title;
        }

        public void SetSubTitle(string subTitle)
        {
            _subTitleText.text = subTitle;
        }

        /// <summary>
        /// The icon is switched only to the calendar sprite; a false flag leaves whatever sprite is
        /// already set.
        /// </summary>
        public void SetTag1(string tag, bool showCalendarIcon = false)
        {
            _tag1Object.SetActive(!String.IsNullOrEmpty(tag));
            _tag1Text.text = tag;
            if(showCalendarIcon)
                _tag1Icon.sprite = calendarSprite;
        }

        public void SetTag2(string tag)
        {
            _tag2Object.SetActive(!String.IsNullOrEmpty(tag));
            _tag2Text.text = tag;
        }

        /// <summary>
        /// The contrast color depends on _data.BgColor rather than on the status text, and only
        /// table names change it. A hex background leaves the text color as it was.
        /// </summary>
        public void SetSideStatus(string status)
        {
            _stateText.text = status;
            
            if (colorDictionary.TryGetValue(_data.BgColor.ToLower(), out var cssHexColor))
            {
                _stateText.color = GetContrastingTextColor(cssHexColor);
            }
        }

        /// <summary>
        /// Raises onCardClicked with the card's Uuid; the column container subscribes and forwards
        /// it.
        /// </summary>
        public void OpenActionScreen()
        {
            onCardClicked?.Invoke(_data.Uuid);
        }

        /// <summary>
        /// For yellow, FFFF00, 0.299 + 0.587 = 0.886, which is above 0.5, so the text is black. For
        /// navy, 000080, 0.114 × 0.502 ≈ 0.057, so the text is white.
        /// </summary>
        private Color GetContrastingTextColor(string hexColor)
        {
            if (ColorUtility.TryParseHtmlString(hexColor, out Color bgColor))
            {
                // Calculate luminance (YIQ formula).
                float luminance = 0.299f * bgColor.r + 0.587f * bgColor.g + 0.114f * bgColor.b;

                // Return black for light backgrounds, white for dark backgrounds.
                return luminance > 0.5f ? Color.black : Color.white;
            }
            else
            {
                Debug.LogWarning("Invalid hex color string: " + hexColor);
                return Color.white; // Default to white if parsing fails.
            }
        }
    }
}

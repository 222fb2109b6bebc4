/*
 * Implements a selectable option button whose sprite follows its selected state, with a static
 * field holding the most recently selected button. In single-select mode selecting one button
 * deselects the previously active one; in multi-select mode each Select call toggles. Selection
 * reports the option code through OnSelected, and deselection fires OnUnselected before the
 * default sprite returns.
 */
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Button))]
    public class UIOptionButton : MonoBehaviour
    {
        /// <summary>
        /// Shared by every UIOptionButton instance, so single-select buttons anywhere also deselect
        /// one another.
        /// </summary>
        private static UIOptionButton currentActiveUIOption;

        [HideInInspector]
        public UnityEvent<string> OnSelected;
        [HideInInspector]
        public UnityEvent OnUnselected;

        /// <summary>
        /// Determines if option button selector allows for multiple option button to be selected on.
        /// </summary>
        [SerializeField]
        private bool isMultiSelect = false;

        [SerializeField]
        private string optionName;
        [SerializeField]
        private string optionCode;

        [Space(10)]
        [SerializeField]
        private TMP_Text visibleText;

        [SerializeField]
        private Sprite defaultSprite;
        [SerializeField]
        private Sprite highlightSprite;

        [SerializeField]
        private Image imageField;

        private bool isSelected;

        public string GetOptionCode() => optionCode;

        private void Awake() 
        {
            isSelected = false;
            // Inspector values are applied only when a name or a code is filled in, which also
            // sets the visible text.
            if (!string.IsNullOrWhiteSpace(optionName) || !string.IsNullOrWhiteSpace(optionCode))
            {
                Setup(optionName, optionCode);
            }
        }

        /// <summary>
        /// Setup the predefined button before using.
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="key"></param>
        public void Setup(string newName, string key)
        {
            visibleText.text = newName;
            optionName = newName;
            optionCode = key;
        }

        /// <summary>
        /// Setup the predefined button before using.
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="key"></param>
        /// <param name="action"></param>
        public void Setup(string newName, string key, System.Action<string> action)
        {
            visibleText.text = newName;

            //Check if its the active option button
            if (currentActiveUIOption != null)
            {
                // The highlight follows the active button's code, so a button given the same key
                // as the active one is drawn highlighted while its own isSelected is unchanged; if
                // this button was the active one and now gets a different key, it stops being
                // active.
                if (currentActiveUIOption.GetOptionCode() == key)
                {
                    imageField.sprite = highlightSprite;
                }
                else
                {
                    imageField.sprite = defaultSprite;
                    if (currentActiveUIOption == this)
                    {
                        isSelected = false;
                        currentActiveUIOption = null;
                    }
                }
            }
            
            optionName = newName;
            optionCode = key;

            // Each call replaces earlier listeners, so only the latest action receives the
            // selected code.
            OnSelected.RemoveAllListeners();
            OnSelected.AddListener(
                delegate (string str)
                {
                    action?.Invoke(str);
                }
            );
        }


        /// <summary>
        /// Enable toggle button
        /// </summary>
        public void Select()
        {
            if (!isMultiSelect)
            {
                if (currentActiveUIOption != null && currentActiveUIOption != this)
                {
                    currentActiveUIOption.Deselect();
                }
                
                // In single-select mode a second Select on the selected button does nothing, so
                // OnSelected is not raised again.
                if (isSelected)
                {

                    return;
                }
            }
            else
            {
                if (isSelected)
                {
                    // Deselect the button.
                    Deselect();

                    return;
                }
            }      

            isSelected = true;
            imageField.sprite = highlightSprite;

            // Set in multi-select mode as well, so the shared field holds the most recently
            // selected button.
            currentActiveUIOption = this;
            OnSelected?.Invoke(optionCode);
        }

        /// <summary>
        /// Deselect the option button.
        /// </summary>
        public void Deselect()
        {
            if (!isMultiSelect)
            {
                // Clears the shared field whether or not it points at this button.
                currentActiveUIOption = null;
            }

            isSelected = false;
            
            // Next, unselect function needs to be run.
            OnUnselected?.Invoke();

            imageField.sprite = defaultSprite;
        }
    }
}

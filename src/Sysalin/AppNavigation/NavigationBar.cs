/*
 * Drives a bottom navigation bar in which each serialized UISection pairs a button with an
 * optional page. Awake wires every section's button so that a click first runs the section's own
 * OnSelect and then reports its index to SelectSectionAt. SelectSectionAt tracks one current
 * section, deselecting it before selecting the new one. Start waits for the API to be ready, then
 * either gives section 0 the home screen or opens the configured default screen through the
 * navigation menu. It then selects section 0 and applies the quick-search visibility rule, which
 * other code can re-run through the static OnLayoutUpdate hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using Sysalin.NavigationMenu;
using Sysalin.UI.Animations;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sysalin.AppNavigation
{
    [Serializable]
    public sealed class UISection
    {
        public bool OpenAlways;
        public UIModalTweenerController associatedPage;
        public Button connectedButton;
        private ObjectHighlightOnHover objectHighlightOnHover;
        public UnityEvent OnSectionSelected;

        private bool isSelected;
        private int sectionIndex;
        private Action<int> SelectFromSection;

        /// <summary>
        /// Stores the index and callback, then adds two listeners in order, so a click runs
        /// OnSelect here first and then calls the callback with this section's index. Each call
        /// adds the listeners again, so it must run only once per section; NavigationBar guards
        /// this with _isSectionsInit.
        /// </summary>
        public void Initialize(int index, Action<int> OnButtonClick)
        {
            sectionIndex = index;
            SelectFromSection = OnButtonClick;
            objectHighlightOnHover = connectedButton.gameObject.GetComponent<ObjectHighlightOnHover>();
            isSelected = false;
            connectedButton.onClick.AddListener(OnSelect);
            connectedButton.onClick.AddListener(() =>
            {
                SelectFromSection?.Invoke(sectionIndex);
            });
        }

        public void OnSwitch()
        {
            isSelected = !isSelected;
            if (isSelected)
            {
                OnSelect();
            }
            else
            {
                OnDeselect();
            }
        }

        /// <summary>
        /// Returns early when already selected, so a repeated call neither reopens the page nor
        /// fires OnSectionSelected twice. The hover highlight is then forced on and disabled, so
        /// hovering cannot change the look of the active button.
        /// </summary>
        public void OnSelect()
        {
            if (isSelected)
            {
                return;
            }

            isSelected = true;
            associatedPage?.Open();
            OnSectionSelected?.Invoke();
            objectHighlightOnHover.Highlight();
            objectHighlightOnHover.SetActive(false);
        }

        /// <summary>
        /// Has no guard, unlike OnSelect, so it closes the page and re-enables hover even when the
        /// section was not selected.
        /// </summary>
        public void OnDeselect()
        {
            isSelected = false;
            associatedPage?.Close();
            objectHighlightOnHover.SetActive(true);
            objectHighlightOnHover.Normal();
        }
    }

    public class NavigationBar : MonoBehaviour
    {
        public static Action OnLayoutUpdate;
        [SerializeField] private UIModalTweenerController _defaultHomeScreen;
        public UISection[] sections;
        private bool _isSectionsInit;
        /// <summary>
        /// -1 means nothing is selected yet; while it holds this value, SelectSectionAt skips the
        /// deselect step.
        /// </summary>
        private int currentSelectedSectionIndex = -1;

        private void Awake()
        {
            Initialize();
        }

        private void OnEnable()
        {
            OnLayoutUpdate = OnLayoutUpdateCalled;
        }

        private void OnDisable()
        {
            OnLayoutUpdate = OnLayoutUpdateCalled;
        }

        private IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsReady);

            // A DefaultScreen of 0 means section 0 shows the serialized home screen. Any other
            // value is opened through the navigation menu, and section 0 keeps its own page.
            if (SysalinAPI.DefaultScreen == 0)
            {
                sections[0].associatedPage = _defaultHomeScreen;
            }
            else
            {
                NavigationMenu.NavigationMenu.Instance.OpenPage(SysalinAPI.DefaultScreen);
            }

            SelectSectionAt(0);
            OnLayoutUpdateCalled();
        }

        private void OnLayoutUpdateCalled()
        {
            // Section 2's button shows only when the QuickSearchActive preference is 1; a missing
            // key reads as 0 and hides it. This needs at least three sections.
            sections[2].connectedButton.gameObject.SetActive(PlayerPrefs.GetInt("QuickSearchActive", 0) == 1);
        }

        private void Initialize()
        {
            // Both Awake and SelectSectionAt call this, so the flag stops listeners being added
            // twice, whichever runs first.
            if (_isSectionsInit) return;
            _isSectionsInit = true;
            int counter = 0;
            foreach (var uiSection in sections)
            {
                var localCounter = counter++;
                uiSection.Initialize(localCounter, SelectSectionAt);
            }
        }

        public void OpenHome()
        {
            if (SysalinAPI.DefaultScreen != 0)
            {
                NavigationMenu.NavigationMenu.Instance.OpenPage(SysalinAPI.DefaultScreen);
            }
        }

        #region Bottom Bar

        public void SelectSectionAt(int index)
        {
            Initialize();
            if (index >= sections.Length)
            {
                return;
            }

            // Re-selecting the current section is ignored unless OpenAlways is set. Example:
            // section 1 is current and has OpenAlways, and its button is clicked. OnSelect returns
            // early, then this method deselects and reselects section 1, which closes and reopens
            // its page.
            if (index == currentSelectedSectionIndex && !sections[index].OpenAlways)
            {
                return;
            }

            if (currentSelectedSectionIndex != -1)
            {
                sections[currentSelectedSectionIndex].OnDeselect();
            }

            currentSelectedSectionIndex = index;
            sections[currentSelectedSectionIndex].OnSelect();
        }

        #endregion
    }
}

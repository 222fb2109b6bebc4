/*
 * Implements a tab-style page switcher: each UISection ties a button to a page, and
 * UISectionController keeps at most one section selected, starting with the first in Awake. A
 * button click first runs the section's own OnSelect and then calls back into SelectSectionAt,
 * which deselects the previous section and records the new index; the second OnSelect then returns
 * early because the section is already selected. Pages open through an optional modal animation
 * player on the page or, when there is none, a fade on a CanvasGroup.
 */
using System;
using UI.Effect;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    [Serializable]
    public sealed class UISection
    {
        public GameObject associatedPage;
        public Button connectedButton;
        private ObjectHighlightOnHover objectHighlightOnHover;
        private IUIEffect effect = new UIEffectFadeInOut();

        private Sysalin.UI.Animations.IModalAnimationPlayer uiModalAnimationController;
        private GameObject parentContainer;

        public UnityEvent OnSectionSelected;
        private bool isSelected;
        private int sectionIndex;
        System.Action<int> SelectFromSection;



        public void Initialize(int index, System.Action<int> OnButtonClick)
        {
            sectionIndex = index;
            SelectFromSection = OnButtonClick;

            objectHighlightOnHover = connectedButton.gameObject.GetComponent<ObjectHighlightOnHover>();
            // The animation player is optional; when absent, OnSelect and OnDeselect fall back to
            // activating the page and running the fade effect.
            associatedPage.TryGetComponent(out uiModalAnimationController);
            parentContainer = associatedPage.transform.parent.gameObject;

            isSelected = false;

            connectedButton.onClick.AddListener(OnSelect);
            connectedButton.onClick.AddListener(() => SelectFromSection?.Invoke(sectionIndex));

            // Guarantees a CanvasGroup for the fade effect, adding one to the page when it has
            // none.
            CanvasGroup canvaGroup = null;
            if (!associatedPage.TryGetComponent(out canvaGroup))
            {
                canvaGroup = associatedPage.AddComponent<CanvasGroup>();
            }

            effect.Initalize(canvaGroup);
        }

        /// <summary>
        /// Switch between ON and OFF states.
        /// </summary>
        public void OnSwitch()
        {
            // OnSelect and OnDeselect update the flag themselves.
            if (!isSelected)
            {
                OnSelect();
            }
            else
            {
                OnDeselect();
            }
        }

        public void OnSelect()
        {
            if (isSelected) return;

            isSelected = true;

            if (uiModalAnimationController != null)
            {
                // With the parent container inactive in the hierarchy the page is opened with
                // ForceOpen, otherwise with the animated Open.
                if (!parentContainer.activeInHierarchy)
                {
                    uiModalAnimationController.ForceOpen();
                }
                else
                    uiModalAnimationController.Open();
            }
            else
            {
                associatedPage.SetActive(true);
                effect.OnStart();
            }


            OnSectionSelected?.Invoke();

            // Calls Highlight and then SetActive(false) on the hover component; OnDeselect
            // reverses this with SetActive(true) and then Normal.
            objectHighlightOnHover.Highlight();
            objectHighlightOnHover.SetActive(false);
        }

        public void OnDeselect()
        {
            isSelected = false;

            if (uiModalAnimationController != null)
            {
                if (!parentContainer.activeInHierarchy)
                {
                    uiModalAnimationController.ForceClose();
                }
                else
                    uiModalAnimationController.Close();
            }
            else
            {
                // The page is deactivated only in the fade's end callback, after the fade-out
                // finishes.
                effect.OnEnd(() => associatedPage.SetActive(false));
            }

            objectHighlightOnHover.SetActive(true);
            objectHighlightOnHover.Normal();

        }
    }

    public class UISectionController : MonoBehaviour
    {
        [SerializeField] private string sectionID;

        public UISection[] sections;
        private int currentSelectedSectionIndex = -1;

        private void Awake()
        {
            // First, perform initialization method.
            Initialize();

            // By default, force the first selection to be called.
            SelectSectionAt(0);
        }

        private bool _isSectionsInit = false;
        private void Initialize()
        {
            // Guarded so SelectSectionAt, which may be called before Awake, wires the sections
            // only once; otherwise each button would gain duplicate click listeners.
            if (_isSectionsInit) return;
            _isSectionsInit = true;

            int count = 0;
            foreach (UISection section in sections)
            {
                int index = count++;
                section.Initialize(index, SelectSectionAt);
            }
        }

        public void SelectSectionAt(int index)
        {
            Initialize();

            if (index == currentSelectedSectionIndex) return; // Prevent duplicate select call.
            // Indices at or past the end are logged and ignored; with an empty sections array the
            // Awake call for index 0 ends here.
            if (index >= sections.Length)
            {
                Debug.LogError($"Index out of bounds.");
                return;
            }

            // Deselect previous one.
            if (currentSelectedSectionIndex != -1)
            {
                sections[currentSelectedSectionIndex].OnDeselect();
            }

            currentSelectedSectionIndex = index;
            sections[currentSelectedSectionIndex].OnSelect();
        }
    }
}

/*
 * A chip in the filter bar that shows one filter's name in small text above its current value.
 * SetContainer binds the chip to a container and subscribes to its change event, so the text
 * follows later edits. ViewContainer asks the popup to highlight that filter and scroll to it, and
 * OnClose resets the filter and destroys the chip.
 */
using TMPro;
using UnityEngine;

namespace UI
{
    public class FilterViewOld : MonoBehaviour
    {
        public TMP_Text displayText;
        private FilterContainerOld _selectedFilterContainerOld;
        private FilterPopupOld _popupOld;

        private void OnDisable()
        {
            // This needs SetContainer to have run, because the container field is set only there.
            _selectedFilterContainerOld.OnValueChange -= OnValueChange;
        }


        private void OnValueChange(string filterName, string changedValue)
        {
        }

        public void SetContainer(FilterContainerOld filterContainerOld, FilterPopupOld popupOld = null)
        {
            _selectedFilterContainerOld = filterContainerOld;
            _popupOld = popupOld;
            displayText.text =
                $"<size=14>{_selectedFilterContainerOld.DataOld.filterName}:</size><br>{_selectedFilterContainerOld.DataOld.filerValue}";
            // The method group binds to the overload that takes FilterContainerDataOld, which
            // matches the event's type.
            _selectedFilterContainerOld.OnValueChange += OnValueChange;
            gameObject.SetActive(true);
        }

        private void OnValueChange(FilterContainerDataOld dataOld)
        {
            displayText.text = $"<size=14>{dataOld.filterName}:</size><br>{dataOld.filerValue}";
        }



        public void ViewContainer()
        {
            // Chips built without a popup do nothing when viewed.
            if (_popupOld != null)
            {
                _popupOld.SelectContainer(_selectedFilterContainerOld.DataOld.filterId);
            }
        }

        public void OnClose()
        {
            // Resetting the container may also raise its reset event, through which the bar drops
            // this chip from its map.
            _selectedFilterContainerOld.Reset();
            Destroy(gameObject);
        }
    }
}

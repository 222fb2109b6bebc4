/*
 * Runs a map search box. Typing more than three characters starts an autocomplete request after a
 * one-second pause. The callback stores the results, and the next Update turns them into dropdown
 * buttons. Finishing the edit or picking a suggestion starts a geocode request. A non-zero result
 * moves the map there at zoom 19, saves latitude, longitude and zoom to PlayerPrefs, and hides the
 * panel. The _response and _needPopulate fields carry the callback data over to Update, so the
 * buttons are built there rather than inside the callback.
 */
using System.Collections;
using System.Collections.Generic;
using AdvancedInputFieldPlugin;
using UI.Effects;
using UnityEngine;
using Utils;

namespace InfinityCode.OnlineMapsDemos
{
    [AddComponentMenu("Infinity Code/Online Maps/Demos/Search Panel")]
    public class SearchPanel : MonoBehaviour
    {
        [SerializeField] private RectTransform     dropdown;
        [SerializeField] private UiShowUpEffectBase dropdownUi;
        [SerializeField] private UiShowUpEffectBase searchPanel;
        [SerializeField] private UiShowUpEffectBase searchUIButton;
        [SerializeField] private UI.SearchOption   dropdownOption;
        public AdvancedInputField  inputField;
        private OnlineMapsMarker    marker;
        private List<string>        _response;
        private bool                _needPopulate;

        private void Start()
        {
            inputField.OnEndEdit.AddListener((_, __) =>
            {
                // If the dropdown's first child has a SearchOption, its label is used instead of
                // the typed text. Otherwise the raw text is geocoded.
                if (dropdown.childCount > 0)
                {
                    var opt = dropdown.GetChild(0).GetComponent<UI.SearchOption>();
                    
                    if (opt)
                    {
                        GoToAddress(opt.label.text);
                        return;
                    }
                }

                Search();
            });
            inputField.OnValueChanged.AddListener(GetAdressHelp);
        }

        public void SwitchView()
        {
            searchPanel.SwitchView();
        }

        public void Hide()
        {
            searchPanel.Hide();
            searchUIButton.Show();
        }

        private void OnEnable()
        {
            inputField.SetText(string.Empty, false);
        }

        private void GoToAddress(string address)
        {
            inputField.SetText(address,false);
            Helper.DestroyChilds(dropdown.transform);
            dropdownUi.Hide();
            Search();
        }

        public void Search()
        {
            if (inputField == null) return;
            // Text under four characters is never sent. For example, "abc" (3) is dropped and
            // "Rome" (4) goes through, matching the autocomplete threshold.
            if (inputField.Text.Length < 4) return;
            Map.GeocodeAPI.Geocode(inputField.Text, OnGeocodingComplete);
        }

        private void GetAdressHelp(string data)
        {
            // This cancels every coroutine on this component, including a pending delayed request.
            // Only an edit followed by one quiet second reaches AutoComplete.
            StopAllCoroutines();
            if(data.Length>3) StartCoroutine(GetAutocomplete());
        }

        private IEnumerator GetAutocomplete()
        {
            yield return new WaitForSeconds(1f);
            // The text is read after the wait, so it is the latest value, not the one that started
            // the coroutine.
            Map.GeocodeAPI.AutoComplete(inputField.Text,GetAutoCompleteData,OnlineMaps.instance.position.x,OnlineMaps.instance.position.y,5);
        }
        
        private void GetAutoCompleteData(List<string> response)
        {
            _response = response;
            _needPopulate = true;
        }

        private void PopulateListData()
        {
            if (_response == null) return;
            
            // Every child except sibling index 0 is destroyed, so the first entry survives and the
            // new options are added after it.
            foreach (Transform o in dropdown)
            {
                if (o.GetSiblingIndex() != 0) Destroy(o.gameObject);
            }
            
            foreach (string item in _response)
            {
                // Each button's listener captures its own label string.
                var label = item;
                var obj = Instantiate(dropdownOption,dropdown);
                obj.button.onClick.AddListener(()=>GoToAddress(label));
                obj.label.text = label;
            }
            
            if(_response.Count > 0 && !dropdownUi.gameObject.activeSelf) 
                dropdownUi.Show();
        }

        private void OnGeocodingComplete(double longitude, double latitude)
        {
            // A (0, 0) result is treated as no result. Nothing happens if there is no map
            // instance.
            if (longitude == 0 && latitude == 0 || !OnlineMaps.instance) return;
            inputField.Text = string.Empty;
            OnlineMaps.instance.SetPosition(longitude, latitude, true);
            OnlineMaps.instance.zoom = 19;
            PlayerPrefs.SetFloat("Latitude", (float)latitude);
            PlayerPrefs.SetFloat("Longitude", (float)longitude);
            PlayerPrefs.SetInt("Zoom", 19);
            Hide();
        }

        private void Update()
        {
            if (!_needPopulate) return;
            // The flag is cleared before building the list, so each stored response is turned into
            // buttons once.
            _needPopulate = false;
            PopulateListData();
        }
    }
}

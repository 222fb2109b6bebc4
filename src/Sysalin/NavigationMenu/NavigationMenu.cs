/*
 * Drives the runtime side menu. It waits until the API is ready and a default user exists, selects
 * the default screen, then builds the feature entries from menu JSON. That JSON comes from the
 * saved login details when present, and otherwise is fetched from the server with a limited number
 * of retries. Each JSON entry becomes a MenuElementData, and an entry whose lowercase label
 * matches an inspector button is linked to it so that selecting the entry opens that page. The
 * entries are sorted by label for the other-features section, and pinning is passed to the pin
 * section. Open and Close tween the modal, the menu button and the close button.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInputFieldPlugin;
using DG.Tweening;
using Leaderboard;
using SimpleJSON;
using API;
using Core;
using Sysalin.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Sysalin.NavigationMenu
{
    /// <summary>
    /// UI and logic for runtime menu.
    /// </summary>
    public class NavigationMenu : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake with no duplicate check, so buttons that reach the menu through Instance
        /// use the last NavigationMenu to wake.
        /// </summary>
        public static NavigationMenu Instance;

        public static string DefaultActiveFeature;

        #region Main UI

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Start coroutine to Initialize Menu
        /// </summary>
        void Start()
        {
            _isInit = false;
            _retryCount = 0;
            StartCoroutine(InitializeCoroutine());
        }

        /// <summary>
        /// Closes without the modal tween, but Close returns at once when the menu button is
        /// already showing, so a rotation while the menu is closed only affects that button. Only
        /// portrait rescales and shows the button.
        /// </summary>
        public void OnOrientationchange(Orientation.OrientationType type)
        {
            _currentOrientationType = type;
            Close(true);
            if (type == Orientation.OrientationType.Portrait)
            {
                _menuButton.transform.localScale = Vector3.one;
                _menuButton.SetActive(true);
            }
        }

        #endregion

        #region UI

        [SerializeField] private GameObject _menuButton;
        public GameObject LoadingScreen;

        [Header("UI")]
        [SerializeField] private TMP_Text _headingText;
        [SerializeField] private CanvasGroup _closeButton;

        public CustomerListView CustomerListView;
        public SearchItemMenu SearchItemMenu;

        [SerializeField] private UIModalTweenerController _uiModalTweenerController;
        [SerializeField] private VerticalLayoutGroup _verticalLayoutGroup;

        #endregion

        #region Features

        [Header("Sections")]
        [SerializeField] private UserInfoSection _userInfoSeciton;
        [SerializeField] private PinFeaturesSection _pinFeaturesSeciton;
        [SerializeField] private OtherFeaturesSection _otherFeaturesSeciton;

        [Header("For Generated Buttons")]
        [SerializeField] private DevelopedMenuElement[] _arrayOfDevelopedFeatures = new DevelopedMenuElement[] { };
        [SerializeField] private string[] _arrayOfFeaturesToDisable = new string[] { };

        [Header("Type")]
        [SerializeField] private MenuListView _listView;

        /// <summary>
        /// Keyed by lowercase label and holding top-level entries only; submenu entries are stored
        /// in their parent's SubMenuElements. OnDataReceived clears and rebuilds it.
        /// </summary>
        private Dictionary<string, MenuElementData> DictOfFeatures = new Dictionary<string, MenuElementData>();

        /// <summary>
        /// Get reference of Listview from Menu Script
        /// </summary>
        /// <returns></returns>
        public MenuListView GetListView()
        {
            return _listView;
        }

        #endregion

        #region Data

        /// <summary>
        /// Both waits check their condition once per frame until it is true.
        /// </summary>
        private IEnumerator InitializeCoroutine()
        {
            yield return new WaitUntil(() => SysalinAPI.IsReady);
            yield return new WaitUntil(() => SysalinAPI.DefaultUser != null);
            // Element 1 is taken as the page open before the default screen is selected, so the
            // inspector array needs at least two elements.
            _lastOpenMenuElement = _arrayOfDevelopedFeatures[1];
            OpenPage(SysalinAPI.DefaultScreen);
            LoadMenuFromNetwork();
        }

        /// <summary>
        /// Load Menu based on License from server
        /// </summary>
        private void LoadMenuFromNetwork()
        {
            ResetUI();
            // Also stops InitializeCoroutine, which calls this method as its last step, so nothing
            // in that coroutine is skipped.
            StopAllCoroutines();
            // Menu JSON saved with the login details is used directly, with no request.
            if (SysalinAPI.LastLoginDetails.IsMenuDataAvailable())
            {
                OnDataReceived(JSON.Parse(SysalinAPI.LastLoginDetails.MenuData));
                return;
            }
            // On failure, _retryCount (set to 0 only in Start) allows a retry while it is at most
            // 2. That gives up to three retries after the first failed request, four requests in
            // all. Later Open calls still reload while _isInit is false, but their failures no
            // longer retry.
            NetworkManager.GetRequest(SysalinMenuAPI.GetMenuUrl(), OnDataReceived, () =>
            {
                _isInit = false;
                LoadingScreen.SetActive(false);
                _otherFeaturesSeciton.gameObject.SetActive(false);
                if (_retryCount <= 2)
                {
                    _retryCount++;
                    LoadMenuFromNetwork();
                }
            });
        }

        /// <summary>
        /// Before each load the pins leave edit mode, the pin section is shown and the
        /// other-features section is collapsed.
        /// </summary>
        private void ResetUI()
        {
            _pinFeaturesSeciton.ChangeEditModeTo(false);
            _pinFeaturesSeciton.ToggleTo(true);
            _otherFeaturesSeciton.Close();
        }
        #endregion

        #region UI

        /// <summary>
        /// Toggle to open/close menu
        /// </summary>
        public void Toggle()
        {
            _isActive = !_isActive;
            if (_isActive)
            {
                Open();
                return;
            }
            Close();
        }

        /// <summary>
        /// Open menu
        /// </summary>
        public void Open()
        {
            // Every open retries the load until a non-empty response has set _isInit in
            // OnDataReceived.
            if (!_isInit)
            {
                LoadMenuFromNetwork();
            }
            _isActive = true;
            _uiModalTweenerController.Open();
            OnMenuOpen?.Invoke();
            _menuButton.transform.DOScale(Vector3.zero, 0.3f);
            // Kills any close-button fade still running, so an OnComplete from an earlier tween
            // cannot fire late.
            _closeButton.DOKill();
            _closeButton.DOFade(1f, .3f).OnComplete(() =>
            {
                _closeButton.interactable = true;
                _closeButton.blocksRaycasts = true;
                _menuButton.SetActive(false);
            });
        }

        /// <summary>
        /// Close menu
        /// </summary>
        public void Close(bool forceClose = false)
        {
            // A visible menu button counts as the closed state, so Close changes nothing. Open
            // disables that button only when its 0.3 s fade ends, so a Close during that fade also
            // returns here.
            if (_menuButton.activeSelf)
            {
                return;
            }
            _isActive = false;
            if (forceClose)
            {
                _uiModalTweenerController.ForceClose();
            }
            else
            {
                _uiModalTweenerController.Close();
            }
            OnMenuClose?.Invoke();
            _listView.Close();
            CustomerListView.Close();
            SearchItemMenu.Close();
            _closeButton.interactable = false;
            _closeButton.blocksRaycasts = false;
            _closeButton.DOKill();
            _closeButton.DOFade(0f, .2f);
            // Only in portrait does the floating menu button come back; in landscape it stays
            // hidden after closing.
            if (_currentOrientationType == Orientation.OrientationType.Portrait)
            {
                _menuButton.SetActive(true);
                _menuButton.transform.DOScale(Vector3.one, 0.2f);
            }
        }

        public void OpenPage(int featureIndex)
        {
            // An index outside the developed-feature array is ignored.
            if (featureIndex < 0 || featureIndex >= _arrayOfDevelopedFeatures.Length)
            {
                return;
            }
            OpenPage(_arrayOfDevelopedFeatures[featureIndex]);
        }

        public void OpenPage(string featureName)
        {
            // Lowercased so the lookup in GetPage ignores case. An unknown name yields null, which
            // OpenPage(DevelopedMenuElement) ignores.
            featureName = featureName.ToLower();
            if (featureName == "")
            {
                return;
            }
            var feature = GetPage(featureName);
            OpenPage(feature);
        }

        public void OpenPage(DevelopedMenuElement feature)
        {

            if (feature == null)
            {
                return;
            }
            // The previous element is unselected only when the new one has a page and differs from
            // it in both label and page. In every case the new element is selected and its label
            // becomes the heading.
            if (_lastOpenMenuElement != null && feature.Page != null && feature.Label != _lastOpenMenuElement.Label && feature.Page != _lastOpenMenuElement.Page)
            {
                _lastOpenMenuElement.Unselect();
                _lastOpenMenuElement = null;
            }
            _lastOpenMenuElement = feature;
            _lastOpenMenuElement.Select();
            _headingText.text = _lastOpenMenuElement.Label;
        }

        /// <summary>
        /// Check if feature is disabled or enabled for buttons. Can be disabled from editor.
        /// </summary>
        public bool IsFeatureDisabled(string label)
        {
            // Exact, case-sensitive match: with "Reports" in the list, "reports" is not disabled,
            // unlike the case-insensitive page lookup.
            if (_arrayOfFeaturesToDisable.Contains(label))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get developed menu element by name.
        /// </summary>
        private DevelopedMenuElement GetPage(string featureName)
        {
            // The first element whose lowercased label matches wins.
            foreach (var item in _arrayOfDevelopedFeatures)
            {
                if (item.Label.ToLower() == featureName)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Open List View page to add new entry of selected type.
        /// </summary>
        public void OpenListView(MenuElementData menuElement)
        {
            _listView.Open(menuElement);
        }

        /// <summary>
        /// Open custom search menu.
        /// </summary>
        public void OpenCustomSearch()
        {
            SearchItemMenu.Open();
        }
        /// <summary>
        /// Open WebView based on URL extenstion.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="urlExtension"></param>
        public void OpenWebView(string title, string urlExtension)
        {
            // The first nine characters are removed, so "/sysalin/x" becomes "/x" before it is
            // appended to BaseUrl.
            if (urlExtension.StartsWith("/sysalin/"))
            {
                urlExtension = urlExtension.Remove(0, 9);
            }
            // For example, with base URL B and extension "/sysalin/list?id=5", the web view opens
            // B/list?id=5&embed=1%26embed=1. An extension without that prefix is appended
            // unchanged after the added slash.
            AppManager.Instance.WebViewController.StartWebView(SysalinAPI.BaseUrl + "/" + urlExtension + "&embed=1%26embed=1", title);
        }

        #endregion

        #region Events
        [Header("Events")]
        public UnityEvent OnMenuOpen;
        public UnityEvent OnMenuClose;

        #endregion

        #region Pin Features

        /// <summary>
        /// Each call makes the pin section create a new pinned button for the data.
        /// </summary>
        public void OnFeaturePin(MenuElementData data)
        {
            _pinFeaturesSeciton.CreatePinnedFeature(data);
        }
        #endregion
        #region Networking

        private DevelopedMenuElement _lastOpenMenuElement;

        private bool _isActive;
        /// <summary>
        /// True only once OnDataReceived has accepted a non-empty menu; Open reloads while it is
        /// false.
        /// </summary>
        private bool _isInit;
        private int _retryCount;
        private Orientation.OrientationType _currentOrientationType;

        private void OnDataReceived(JSONNode node)
        {
            // A null node, blank text or the literal "[0]" counts as no menu. The other-features
            // section is hidden and _isInit stays false, so the next Open tries again.
            if (node == null || string.IsNullOrWhiteSpace(node.ToString()) || node.ToString().Trim() == "[0]")
            {
                _otherFeaturesSeciton.gameObject.SetActive(false);
                return;
            }
            _isInit = true;
            // A server response is saved to the login details only when none is stored, so saved
            // menu data is never overwritten here.
            if (!SysalinAPI.LastLoginDetails.IsMenuDataAvailable())
            {
                SysalinAPI.LastLoginDetails.MenuData = node.ToString();
                SysalinAPI.LastLoginDetails.SaveInMemory();
            }
            LoadingScreen.SetActive(false);
            _otherFeaturesSeciton.gameObject.SetActive(true);
            _userInfoSeciton.SetData(SysalinAPI.DefaultUser);
            var dictOfButton = new Dictionary<string, DevelopedMenuElement>();

            // Keys are lowercase labels, so of two inspector buttons whose labels differ only in
            // case, the later one wins.
            void AddToDictOfButton(DevelopedMenuElement item)
            {
                dictOfButton[item.Label.ToLower()] = item;
            }

            foreach (var item in _arrayOfDevelopedFeatures)
            {
                AddToDictOfButton(item);
            }

            DictOfFeatures.Clear();
            foreach (var item in node.AsArray)
            {
                CreateDevelopUnit(ref dictOfButton, item.Value);
                // Children are read only when their parent was actually added, because
                // CreateDevelopUnit files each child under its parent in DictOfFeatures. Only one
                // level of nesting is read.
                if (item.Value.HasKey("menu") && DictOfFeatures.ContainsKey(item.Value["label"].Value.ToLower()))
                {
                    foreach (var item2 in item.Value["menu"].AsArray)
                    {
                        CreateDevelopUnit(ref dictOfButton, item2.Value, item.Value["label"].Value.ToLower());
                    }
                }
            }
            // Entries reach the section ordered by their lowercase label key.
            var sortedMenu = DictOfFeatures.OrderBy(x => x.Key).Select(x => x.Value).ToArray();
            _otherFeaturesSeciton.GenerateUI(sortedMenu);
            // AppConfig.ShowExtendedMenu has the final say on the edit button and the
            // other-features section, overriding the SetActive(true) above.
            _pinFeaturesSeciton.EditButton.SetActive(AppConfig.ShowExtendedMenu);
            _otherFeaturesSeciton.gameObject.SetActive(AppConfig.ShowExtendedMenu);
        }

        /// <summary>
        /// Builds one MenuElementData from a JSON entry. Labels in the disabled list are skipped,
        /// using the same case-sensitive match as IsFeatureDisabled. If the lowercase label matches
        /// an inspector button, the data is linked to it: placement index, developed flag, a
        /// selection handler that opens that page, and pinning when the button is pinned by
        /// default. The data is then stored as a top-level entry or under its parent.
        /// </summary>
        private void CreateDevelopUnit(ref Dictionary<string, DevelopedMenuElement> dict, JSONNode node, string parentLabel = "")
        {
            DevelopedMenuElement item;
            string label = node["label"].Value;
            if (_arrayOfFeaturesToDisable.Contains(label))
            {
                return;
            }

            string cleanLabel = label.ToLower();
            var data = new MenuElementData(node);
            if (SysalinAPI.IsUserChanged)
            {
                // When the user has changed, pins are cleared so that a previous user's pinned
                // entries are not carried over.
                data.SetPinStatus(false);
            }
            if (IsSimiliarLabelExits(ref dict, cleanLabel, out var tempResult))
            {
                item = tempResult;
                data.DevelopedMenuElement = item;
                data.SiblingIndex = item.DefaultPlacementIndex;
                data.IsFeatureDeveloped = true;
                // The lambda captures this call's item, so each entry opens its own page.
                data.OnSelected.AddListener(() => OpenPage(item));
                if (item.IsDefaultPinned)
                {
                    data.ChangePinStatus(true);
                }
            }
            if (!string.IsNullOrEmpty(parentLabel))
            {
                // Children are keyed by their original label, top-level entries by the lowercase
                // one. For example, child "Sales" of "Reports" goes to
                // DictOfFeatures["reports"].SubMenuElements["Sales"].
                DictOfFeatures[parentLabel.ToLower()].SubMenuElements[label] = data;
                return;
            }
            // A later entry with the same lowercase label replaces the earlier one.
            DictOfFeatures[cleanLabel] = data;
        }

        /// <summary>
        /// A plain lookup: on a miss, output is null and the result is false.
        /// </summary>
        private bool IsSimiliarLabelExits(ref Dictionary<string, DevelopedMenuElement> dict, string labelToFind, out DevelopedMenuElement output)
        {
            if (dict.ContainsKey(labelToFind))
            {
                output = dict[labelToFind];
                return true;
            }
            output = null;
            return false;
        }

        #endregion
    }
}

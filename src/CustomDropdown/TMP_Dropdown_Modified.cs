/*
 * Extends the TextMeshPro dropdown so each entry is keyed by a string code. Each code's label,
 * prefab, sprite, color, image URL and selection flag live in optionsDict, while _codeList sets
 * which codes are listed and in what order. InitializeDropdownOptions copies _codeList into the
 * base options with the code as the text; when the base list opens, CreateItem swaps each item's
 * content for itemPrefab with a ToggleModified, and FillElements reads the code back out of each
 * item's name to fill that toggle. A toggle change reaches OnToggle, which updates flags through
 * SetCheckmarkValue and redraws either the single selected label and prefab or, in multiple mode,
 * a row of selected icons where the All and None entries stand apart from the rest. An optional
 * search field filters _codeList after a typing delay and reopens the list, and SetValue calls
 * made before Start are held in _baseCode until Start applies them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInputFieldPlugin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Helper = Utils.Helper;

namespace CustomDropdown {
  public class TMP_Dropdown_Modified : TMP_Dropdown {
    [Header("Custom Dropdown Options")] [SerializeField]
    private TextMeshProUGUI selectedLabel;

    [SerializeField] private RectTransform selectedPrefabContainer;
    [SerializeField] private GameObject selectedPrefabContainerBackground;
    [SerializeField] private GameObject defaultPrefab;
    [SerializeField] private GameObject itemPrefab;

    [Header("Multiple Select Options")] [SerializeField]
    private bool isMultipleSelectable;

    public bool displayAllValue;
    public bool displayNoneValue;
    [SerializeField] private Transform multipleSelectedPrefabContainer;
    [SerializeField] private GameObject selectedIconPrefab;
    [SerializeField] private bool excludeEmpty = false;

    /// <summary>
    /// Holds every option by code, including All and None once added; selection lives in each
    /// option's isSelected flag rather than only in the base value index.
    /// </summary>
    [SerializeField] private Dictionary<string, DropdownOption> optionsDict = new();
    /// <summary>
    /// Codes shown in the multiple-select icon row; SetMultipleSelectedIcons rebuilds it on each
    /// call and RefreshCheckMark reapplies it as checkmarks.
    /// </summary>
    private List<string> _selectedOptionList = new();

    [Header("Multiple Search Options")] [SerializeField]
    public bool isSearchable;

    [SerializeField] private GameObject advancedInputFieldParent;
    [SerializeField] private AdvancedInputField advancedInputField;
    /// <summary>
    /// Seconds the search waits after the last keystroke before filtering.
    /// </summary>
    [SerializeField] private float typingDelay = 0.5f;
    private Coroutine searchCoroutine;
    /// <summary>
    /// Reserved codes for the All and None entries; they are placed first and second in _codeList
    /// and left out of search results when displayed.
    /// </summary>
    public const string AllElementsId = "all_elements";
    public const string NoneId = "None";
    public IReadOnlyList<string> AllItems => _codeList;
    
    /// <summary>
    /// Codes in display order; the base options are built from this list, so a code's index here is
    /// its base value index.
    /// </summary>
    private List<string> _codeList = new();
    private List<DropdownItem> _items = new();
    /// <summary>
    /// Position in _codeList for the next item CreateItem builds; wraps to 0 once it reaches the
    /// count.
    /// </summary>
    private int _index;
    private string _currentCode;
    /// <summary>
    /// Code requested by SetValue before Start ran or before it was in optionsDict; Start applies
    /// it.
    /// </summary>
    private string _baseCode;
    private bool _isInited;

    /// <summary>
    /// Raised with _selectedOptionList itself, not a copy, so the next redraw clears the list a
    /// subscriber received.
    /// </summary>
    public event Action<List<string>> OnMultipleValueChanged;

    protected override void Awake() {
      if (advancedInputField != null) {
        advancedInputField.OnValueChanged.AddListener(OnSearchTextChanged);
      }

      base.Awake();
      // Empties any options set on the base component so only code-driven options appear.
      ClearOptions();
    }


    protected override void Start() {
      // Read before the options are rebuilt; used as an index into _codeList when no code was
      // requested earlier.
      var currentValue = value;
      InitializeDropdownOptions();
      base.Start();
      // Set before SetValue so that call applies the selection instead of storing it again in
      // _baseCode.
      _isInited = true;
      if (string.IsNullOrWhiteSpace(_baseCode)) {
        SetValue(currentValue);
      }
      else {
        SetValue(_baseCode);
      }
    }
    /// <summary>
    /// Clears the code data but leaves the base options list as it is until
    /// InitializeDropdownOptions runs.
    /// </summary>
    public void ResetOptions() {
      if (_codeList != null && _codeList.Count > 0) {
        _codeList.Clear();
      }

      if (optionsDict != null && optionsDict.Count > 0) {
        optionsDict.Clear();
      }
    }

    public void CreateItemPrefab(string label, string code, Sprite sprite = null, Color color = default,
        GameObject prefab = null, bool isSelected = false, string imgUrl = null) {
      if (optionsDict == null) optionsDict = new Dictionary<string, DropdownOption>();

      // Re-adding an existing code updates it in place, and a code already listed keeps its place.
      if (optionsDict.ContainsKey(code)) {
        optionsDict[code].label = label;
        optionsDict[code].prefab = prefab;
        optionsDict[code].sprite = sprite;
        optionsDict[code].color = color;
        optionsDict[code].isSelected = isSelected;
        optionsDict[code].imgURL = imgUrl;
      }
      else {
        optionsDict.Add(code, new DropdownOption(label, code , prefab, sprite, color, isSelected,imgUrl));
      }
      // Placement: All goes to index 0; None goes to 0 when All isn't displayed, else to 1, which
      // needs All already at 0, as InitializeDropdownOptions ensures by adding All first. With
      // both flags on and [All, a, b], adding None gives [All, None, a, b].
      if (_codeList.Contains(code)) return;

      if (code == AllElementsId && displayAllValue || code == NoneId && displayNoneValue && !displayAllValue) {
        _codeList.Insert(0, code);
      }
      else if (code == NoneId && displayNoneValue && displayAllValue) {
        _codeList.Insert(1, code);
      }
      else {
        _codeList.Add(code);
      }
    }

    public void RemoveItem(string code){
      if (optionsDict.ContainsKey(code)) {
        optionsDict.Remove(code);
        _codeList.Remove(code);
      }
      // Rebuilds the base options even when the code was not present.
      InitializeDropdownOptions();
    }

    // A function which returns all selected options
    public List<string> SelectedOptions() {
      List<string> selectedOptions = new List<string>();
      foreach (KeyValuePair<string, DropdownOption> keyValuePair in optionsDict) {
        if (keyValuePair.Value.isSelected) selectedOptions.Add(keyValuePair.Key);
      }

      return selectedOptions;
    }

    /// <summary>
    /// Returns the first selected code in dictionary enumeration order, or an empty string when
    /// nothing is selected; with several flags set, which code comes back depends on that order.
    /// </summary>
    public string GetValue() {
      foreach (var keyValuePair in optionsDict) {
        if (keyValuePair.Value.isSelected) {
          return keyValuePair.Key;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Unlike ClearAllOptions, leaves the selected prefab and label untouched and does not re-add
    /// All or None.
    /// </summary>
    public void DeleteAllOptions() {
      optionsDict?.Clear();
      _codeList?.Clear();
      ClearOptions();
    }

    public void ClearAllOptions() {
      if (optionsDict != null) optionsDict.Clear();
      if (_codeList != null) _codeList.Clear();
      foreach (Transform child in selectedPrefabContainer) Destroy(child.gameObject);

      // Re-adds All and None if they are displayed, so the list may not end up empty.
      InitializeDropdownOptions();
      selectedLabel.text = "No items to display";
    }

    /// <summary>
    /// Ignores indexes outside _codeList, so -1 or an index beyond a search-filtered list does
    /// nothing.
    /// </summary>
    public void SetValue(int value) {
      if (value < 0 || value >= _codeList.Count)
        return;
      SetValue(_codeList[value]);
    }

    public void SetValue(string code) {
      // Defers when Start hasn't run or the code isn't known; the code is kept in _baseCode, and
      // after Start an unknown code is just stored.
      if (!_isInited || !optionsDict.TryGetValue(code, out var option)) {
        _baseCode = code;
        return;
      }

      SetCheckmarkValue(code);
      SetSelectedLabel(option.label);
      SetSelectedPrefab(true, option.prefab, option.sprite, option.imgURL);
      SetSelectedPrefabBgColor(option.color);
    }

    public void SetValue(List<string> codes) {
      if (codes == null || codes.Count == 0)
        return;
      // Clears All and None before checking the given codes, since those entries exclude specific
      // selections.
      if (codes.Count >= 1) {
        SetCheckmarkValue(AllElementsId, false);
        SetCheckmarkValue(NoneId, false);
      }

      // Each known code redraws the icon row from all selected flags, so after the loop the row
      // matches the full selection; unknown codes are skipped.
      foreach (var code in codes) {
        if (optionsDict.TryGetValue(code, out var option)) {
          SetCheckmarkValue(code);
          SetMultipleSelectedIcons(code, option.prefab);
        }
      }
    }

    public void ResetAllOptions() {
      _selectedOptionList.Clear();
      foreach (KeyValuePair<string, DropdownOption> keyValuePair in optionsDict) {
        keyValuePair.Value.isSelected = false;
      }

      // In multiple mode checking All leaves None alone, so with both displayed both end selected,
      // while _selectedOptionList ends as just None because each SetMultipleSelectedIcons call
      // resets it.
      if (displayAllValue) {
        SetCheckmarkValue(AllElementsId);
        SetMultipleSelectedIcons(AllElementsId, defaultPrefab);
      }
      if (displayNoneValue) {
        SetCheckmarkValue(NoneId);
        SetMultipleSelectedIcons(NoneId, defaultPrefab);
      }
    }

    /// <summary>
    /// Rebuilds the icon row: All or None shows the placeholder label alone, any other code draws
    /// one icon per selected option, and the label returns when nothing is selected.
    /// </summary>
    private void SetMultipleSelectedIcons(string code, GameObject prefabItem, string imgUrl = null) {
      Helper.DestroyChilds(multipleSelectedPrefabContainer);
      selectedLabel.gameObject.SetActive(false);
      selectedPrefabContainerBackground.gameObject.SetActive(false);
      _selectedOptionList.Clear();

      if (code == AllElementsId) {
        _selectedOptionList.Add(AllElementsId);
        selectedLabel.gameObject.SetActive(true);
        selectedPrefabContainerBackground.gameObject.SetActive(true);
      }
      else if (code == NoneId) {
        _selectedOptionList.Add(NoneId);
        selectedLabel.gameObject.SetActive(true);
        selectedPrefabContainerBackground.gameObject.SetActive(true);
      }
      else {
        // Picking a specific option drops None.
        SetCheckmarkValue(NoneId, false);
        foreach (KeyValuePair<string, DropdownOption> keyValuePair in optionsDict) {
          if (keyValuePair.Value.isSelected) {
            GameObject obj = Instantiate(selectedIconPrefab, multipleSelectedPrefabContainer);
            // Every icon uses defaultPrefab whatever prefab was passed in; its image, text and
            // color come from the option's URL, label and color.
            prefabItem = defaultPrefab;
            obj.GetComponent<SelectedUserIcon>().SetImageIconProperties(
              prefabItem, keyValuePair.Value.imgURL, keyValuePair.Value.label, keyValuePair.Value.color);
            _selectedOptionList.Add(keyValuePair.Key);
          }
        }

        if (_selectedOptionList.Count == 0) {
          selectedLabel.gameObject.SetActive(true);
          selectedPrefabContainerBackground.gameObject.SetActive(true);
        }
      }

      OnMultipleValueChanged?.Invoke(_selectedOptionList);
    }

    /// <summary>
    /// Redraws the open list from _selectedOptionList: clears each selected flag, sets those in the
    /// list, then closes and reopens the dropdown so each toggle picks up the new state.
    /// </summary>
    private void RefreshCheckMark() {
      foreach (KeyValuePair<string, DropdownOption> keyValuePair in optionsDict) {
        if (keyValuePair.Value.isSelected) SetCheckmarkValue(keyValuePair.Key, false);
      }

      foreach (var s in _selectedOptionList) {
        SetCheckmarkValue(s);
      }

      // Turning the component off and on runs the base disable handler, which removes the open
      // list so Show below builds a fresh one.
      GetComponent<TMP_Dropdown_Modified>().enabled = false;
      GetComponent<TMP_Dropdown_Modified>().enabled = true;

      if (isSearchable && advancedInputFieldParent) {
        advancedInputFieldParent.SetActive(true);
      }
      else if (advancedInputFieldParent) {
        advancedInputFieldParent.SetActive(false);
      }

      // Cleared before Show so CreateItem collects only the new list's items for FillElements.
      _items.Clear();
      Show();
      FillElements();
    }

    /// <summary>
    /// set the check mark on a drop down item,
    /// if multiple are allowed it will set the check mark for the code 
    /// without doing any other action
    /// </summary>
    /// <param name="code">the code of the dropdown option that want to change</param>
    /// <param name="value">true to add or false to remove</param>
    public void SetCheckmarkValue(string code, bool value = true) {
      //* return if does not exist
      if (!optionsDict.ContainsKey(code)) return;

      // Kept to detect the case below where the base value index doesn't change.
      bool previousValue = optionsDict[code].isSelected;

      //* change the check mark status
      if (!isMultipleSelectable & value) {
        optionsDict[code].isSelected = true;
        //* deselect the other values
        foreach (var option in optionsDict) {
          if (option.Key != code)
            option.Value.isSelected = false;
        }
      }
      else {
        optionsDict[code].isSelected = value;
      }

      //* get the index of the specific code from the items
      int newIndex = _codeList.IndexOf(code);
      //* if the previous selected option is in the 0 position and the code is different
      //* run the onValueChanged manually
      if (base.value == 0 && !previousValue && newIndex == 0) {
        // The base setter raises onValueChanged only when the index changes, so picking index 0
        // while the value is already 0 would go unnoticed; this raises it by hand when that option
        // wasn't selected before.
        onValueChanged?.Invoke(newIndex);
      }

      // IndexOf gives -1 for a code not in _codeList, such as one filtered out by a search.
      base.value = newIndex;
    }

    /// <summary>
    /// set the label that show when the dropdown is not active
    /// </summary>
    /// <param name="label">the value that we want to display on the label</param>
    /// <param name="isID">pass true to match corresponding id and override what was passed on label param</param>
    public void SetSelectedLabel(string label, bool isID = false) {
      // When isID is set and no option has that code, the code itself is shown as the label.
      if (isID) {
        foreach (var option in optionsDict) {
          if (option.Key == label) {
            label = option.Value.label;
            break;
          }
        }
      }

      selectedLabel.text = label;
    }
    /// <summary>
    /// Insert a element in the dropdown label,
    /// the missing part is implement set the selected element when the dropdownOptions is active
    /// </summary>
    /// <param name="isOn">control the visibility of the prefab</param>
    /// <param name="prefabItem">destroy the current prefab and replace it with this if provided</param>
    public void SetSelectedPrefab(bool isOn = true, GameObject prefabItem = null, Sprite sprite = null,
        string imgUrl = null) {
      // DestroyImmediate removes the old children before the new one is added in the same frame.
      foreach (Transform child in selectedPrefabContainer) DestroyImmediate(child.gameObject);

      // A prefab without a sprite is cloned as is; a URL with no prefab loads into a copy of
      // defaultPrefab at size 256; a sprite always uses defaultPrefab and ignores the prefab. A
      // URL and a sprite with no prefab add two children.
      if (isOn && prefabItem != null && sprite == null)
        Instantiate(prefabItem, selectedPrefabContainer);

      if (isOn && imgUrl != null && prefabItem == null) {
        prefabItem = defaultPrefab;
        Instantiate(prefabItem, selectedPrefabContainer).GetOrAddComponent<Leaderboard.ImageLoader>()
          .SetImageURL(imgUrl, 256);
      }

      if (isOn && sprite != null) {
        prefabItem = defaultPrefab;
        Instantiate(prefabItem, selectedPrefabContainer).GetOrAddComponent<Image>().sprite = sprite;
      }
    }
    public void SetSelectedPrefabBgColor(Color color, bool shouldChange = true) {
      // The default color is transparent black, so that color counts as no color and is never
      // applied here.
      if (color == default) return;
      if (shouldChange) selectedPrefabContainerBackground.GetComponent<Image>().color = color;
    }

    /// <summary>
    /// Each change cancels the pending search and restarts the wait: typing 'a' then 'ab' within
    /// 0.5 s runs only the search for 'ab', 0.5 s after the second key.
    /// </summary>
    private void OnSearchTextChanged(string text) {
      if (searchCoroutine != null) {
        StopCoroutine(searchCoroutine);
      }

      searchCoroutine = StartCoroutine(DelayedSearch(text));
    }

    private IEnumerator DelayedSearch(string text) {
      yield return new WaitForSeconds(typingDelay);
      SearchDropdownLabels(text);
    }

    private void SearchDropdownLabels(string text) {
      // Rebuilding from optionsDict means each search starts from all options, not from the
      // previous result.
      _codeList.Clear();
      if (string.IsNullOrEmpty(text)) {
        // With empty text every code returns in dictionary enumeration order, without the All/None
        // reordering OnPointerClick applies.
        _codeList.AddRange(optionsDict.Keys);
      }
      else {
        foreach (var option in optionsDict) {
          if (displayAllValue && option.Key == AllElementsId) continue;
          if (displayNoneValue && option.Key == NoneId) continue;
          // Case-insensitive substring match on the label, not the code: 'jo' matches 'John'.
          if (option.Value.label.Contains(text, StringComparison.OrdinalIgnoreCase)) {
            _codeList.Add(option.Key);
          }
        }
      }

      RefreshDropdownList();
    }

    //* This function is called when the dropdown options is activated
    protected override DropdownItem CreateItem(DropdownItem itemTemplate) {
      // The base builds one item per option in order, so _index walks _codeList alongside;
      // wrapping past the end restarts the count for the next opening.
      if (_index >= _codeList.Count)
        _index = 0;
      _currentCode = _codeList[_index];

      DropdownItem dropdownItem = Instantiate(itemTemplate);
      // ToArray copies the children first so destroying them doesn't disturb the enumeration; the
      // template's content is replaced by itemPrefab.
      foreach (Transform child in dropdownItem.transform.Cast<Transform>().ToArray()) DestroyImmediate(child.gameObject);
      InstantiateItemPrefab(itemPrefab, dropdownItem.transform);
      _index++;
      // Collected for FillElements, which configures each item once the base has named it.
      _items.Add(dropdownItem);
      return dropdownItem;
    }

    private void InstantiateItemPrefab(GameObject prefab, Transform parentTransform) {
      var itemPiece = Instantiate(prefab, parentTransform).GetOrAddComponent<ToggleModified>();
      // Every toggle change of the item is routed to OnToggle.
      itemPiece.OnValueChanged += OnToggle;
    }

    /// <summary>
    /// The base dropdown names each item 'Item i: text', and the text here is the code, so the part
    /// after ': ' gives the code; 'Item 2: abc' yields 'abc'. Names without a colon are skipped.
    /// </summary>
    private void FillElements() {
      foreach (var item in _items) {
        if (item.name.Contains(':')) {
          var code = item.name.Split(": ")[1];
          if (optionsDict.TryGetValue(code, out var option)) {
            var toggle = item.GetComponentInChildren<ToggleModified>();
            if (toggle)
              toggle.SetItemProperties(code, option, isMultipleSelectable, defaultPrefab);
          }
        }
      }
    }

    public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
      if (isSearchable) {
        // Searchable dropdowns restore the full list on each open, with All first and None right
        // after it, or first when All isn't displayed.
        _codeList.Clear();
        advancedInputField.Clear();
        _codeList.AddRange(optionsDict.Keys);

        if (displayAllValue) {
          _codeList.Remove(AllElementsId);
          _codeList.Insert(0, AllElementsId);
        }

        if (displayNoneValue) {
          _codeList.Remove(NoneId);
          _codeList.Insert(displayAllValue ? 1 : 0, NoneId);
        }

        InitializeDropdownOptions();

        if (isSearchable && advancedInputFieldParent) {
          advancedInputFieldParent.gameObject.SetActive(true);
        }
        else if (advancedInputFieldParent) {
          advancedInputFieldParent.gameObject.SetActive(false);
        }
      }

      // Resets _items, lets the base build the list through CreateItem, then fills the toggles;
      // OnSubmit follows the same order.
      _items.Clear();
      base.OnPointerClick(eventData);
      FillElements();
    }

    public override void OnSubmit(UnityEngine.EventSystems.BaseEventData eventData) {
      _items.Clear();
      base.OnSubmit(eventData);
      FillElements();
    }

    protected override void DestroyBlocker(GameObject blocker) {
      // Keeps the search field visible while it has focus when the list's blocker is removed.
      if (isSearchable && !advancedInputField.Selected) {
        advancedInputFieldParent.gameObject.SetActive(false);
      }

      base.DestroyBlocker(blocker);
    }

    private void OnToggle(ToggleModified toggle) {
      if (isMultipleSelectable) {
        // True when All or None is checked; reading optionsDict by these codes needs them present,
        // which InitializeDropdownOptions ensures when the display flags are on.
        bool somethingIsCheked = (displayAllValue &&
                                  optionsDict[AllElementsId].isSelected) ||
                                 (displayNoneValue && optionsDict[NoneId].isSelected);
        // A specific pick replaces All or None: clear both and redraw the list.
        if (somethingIsCheked) {
          SetCheckmarkValue(AllElementsId, false);
          SetCheckmarkValue(NoneId, false);
          RefreshCheckMark();
        }

        SetCheckmarkValue(toggle.Code, toggle.IsOn);
        SetMultipleSelectedIcons(toggle.Code, toggle.PrefabItem);

        // All and None clear the other picks: SetMultipleSelectedIcons left _selectedOptionList
        // holding only that code, so RefreshCheckMark unchecks everything else; SetValue then sets
        // the label and prefab and the list closes.
        if (toggle.Code == AllElementsId) {
          SetCheckmarkValue(AllElementsId);
          RefreshCheckMark();
          SetValue(AllElementsId);
          Hide();
        }
        else if (toggle.Code == NoneId) {
          //* Unselect all others options
          SetCheckmarkValue(NoneId);
          RefreshCheckMark();
          SetValue(NoneId);
          Hide();
        }
        else if (somethingIsCheked) {
          RefreshCheckMark();
        }
      }
      else {
        // SetCheckmarkValue clears the other flags; label, prefab and color come from the toggle,
        // whose PrefabItem may be the configured instance when the option had a sprite or URL.
        SetCheckmarkValue(toggle.Code, toggle.IsOn);
        SetSelectedLabel(toggle.Label);
        SetSelectedPrefab(toggle.IsOn, toggle.PrefabItem);
        SetSelectedPrefabBgColor(toggle.BgColor);
        Hide();
      }
    }

    /// <summary>
    /// Declared with new, not override, so calls through a TMP_Dropdown reference reach the base
    /// Hide and skip the search-field deselect.
    /// </summary>
    public new void Hide() {
      if (advancedInputField && advancedInputField.Selected) {
        advancedInputField.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
      }

      base.Hide();
    }

    /// <summary>
    /// Adds the "All" and "None" entries if missing from optionsDict (a search leaves them out of
    /// _codeList only), then copies _codeList into the base options;
    /// excludeEmpty skips blank codes.
    /// </summary>
    public void InitializeDropdownOptions(bool skipNone = false) {
      // Option text is the code, which FillElements later reads back from item names.
      ClearOptions();
      if (displayAllValue && !optionsDict.ContainsKey(AllElementsId)) {
        CreateItemPrefab("All", AllElementsId,
            null,
            default, null, true);
      }

      if (displayNoneValue && !optionsDict.ContainsKey(NoneId) && !skipNone) {
        CreateItemPrefab(NoneId, NoneId,
            null,
            default, null, false);
      }

      List<OptionData> options = new();
      foreach (var code in _codeList) {
        if (excludeEmpty && string.IsNullOrWhiteSpace(code)) continue;
        options.Add(new OptionData(code));
      }

      this.options = options;
    }

    private void RefreshDropdownList() {
      _items.Clear();
      InitializeDropdownOptions();
      // Cycling enabled closes the open list so Show builds it from the filtered options.
      enabled = false;
      enabled = true;
      Show();
      FillElements();
      if (isSearchable) {
        // Focus returns to the search field once the list is rebuilt.
        advancedInputField.Select();
      }
    }

    public bool ContainsValue(string markerCode) => optionsDict.ContainsKey(markerCode);
  }


  /// <summary>
  /// Item toggle that remembers its option's code and forwards each change of its Toggle as an
  /// event carrying itself.
  /// </summary>
  [RequireComponent(typeof(Toggle))]
  public class ToggleModified : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI itemLabel;
    [SerializeField] private RectTransform prefabContainer;
    [SerializeField] private Image prefabContainerColor;
    [SerializeField] private Toggle toggle;
    [SerializeField] private string code;
    [SerializeField] private GameObject prefabItem;
    public event Action<ToggleModified> OnValueChanged;
    public string Code => code;
    public string Label => itemLabel.text;
    public GameObject PrefabItem => prefabItem;
    public bool IsOn => toggle.isOn;
    public Color BgColor => prefabContainerColor.color;

    private void Awake() {
      toggle.onValueChanged.AddListener((isOn) => { OnToggleValueChanged(isOn); });
    }

    private void OnToggleValueChanged(bool isOn) {
      OnValueChanged?.Invoke(this);
    }

    public void SetItemProperties(string codeId, DropdownOption option, bool isMultipleSelectable,
        GameObject defaultPrefab = null) {
      // Listeners are removed while isOn is set, so filling the item doesn't raise OnValueChanged
      // and reach OnToggle; the listener is re-added at the end. RemoveAllListeners affects only
      // listeners added from code.
      toggle.onValueChanged.RemoveAllListeners();
      code = codeId;
      toggle.isOn = option.isSelected;
      itemLabel.text = option.label;
      // With no option prefab the serialized prefabItem is kept, and defaultPrefab is the fallback
      // when that is unset.
      if (option.prefab != null) prefabItem = option.prefab;
      prefabContainerColor.color = option.color;
      //* Used to store the instantiated prefab
      var prefab = Instantiate(prefabItem ? prefabItem : defaultPrefab, prefabContainer.transform);
      if (option.sprite != null) {
        prefab.GetOrAddComponent<Image>().sprite = option.sprite;
        // With a sprite or URL, prefabItem becomes the configured instance, so a later
        // SetSelectedPrefab clones it with its image.
        prefabItem = prefab;
      }

      if (!string.IsNullOrEmpty(option.imgURL)) {
        prefab.GetOrAddComponent<Leaderboard.ImageLoader>().SetImageURL(option.imgURL, 256);
        prefabItem = prefab;
      }

      toggle.onValueChanged.AddListener((isOn) => { OnToggleValueChanged(isOn); });
    }
  }
}

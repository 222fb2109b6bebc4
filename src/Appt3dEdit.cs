/*
 * Drives the radial popup menu for a selected appointment pin. ShowMenu starts a coroutine that
 * waits for the map window manager to close its window. It then records the pin as current, fills
 * the popup text from the pin's data, anchors the menu at the pin's coordinates, activates the
 * pin, pans the map and raises onApptSelect. HideOwnerMenu and the Hide coroutine undo this by
 * deactivating the pin and clearing the selection. ShowActions reads the same current pin.
 */
using System;
using System.Collections;
using Core;
using API;
using Map;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UI;
using ListScreen;

public class Appt3dEdit : MonoBehaviour
{
    /// <summary>
    /// Pin whose menu is open, or null when none is. ShowActions reads its data, so call it only
    /// while a pin is selected.
    /// </summary>
    private Appt3d _currentAppt;
    [SerializeField]
    private UI.ActionsScreen.ActionScreen actionScreen;
    [FormerlySerializedAs("ownerMenu")] [SerializeField]
    private RadialMenu apptRadialMenu;
    [SerializeField] 
    private MapMover mapMover;
    [SerializeField] 
    private MapWindowManager mapWindowManager;

    [SerializeField]
    private TextMeshProUGUI nameText; 
    [SerializeField]
    private TextMeshProUGUI address;
    [SerializeField]
    private TextMeshProUGUI status;
    [SerializeField]
    private TextMeshProUGUI apptStatus;
    [SerializeField]
    private TextMeshProUGUI apptDate;
    [SerializeField]
    private TextMeshProUGUI apptTime;
    [SerializeField]
    private TextMeshProUGUI service;
    [SerializeField]
    private TextMeshProUGUI phone;
    [SerializeField] 
    private TextMeshProUGUI email;
    [SerializeField] 
    private TextMeshProUGUI canvasser; 
    [SerializeField] 
    private TextMeshProUGUI sales;

    /// <summary>
    /// True while the radial menu object is active. Hide uses it both to skip work and to wait for
    /// the menu's hide to finish.
    /// </summary>
    public bool HasActiveMenu => apptRadialMenu.gameObject.activeSelf;
    public event Action<Appt3d> onApptSelect;

    private void Start()
    {
        apptRadialMenu.Init();
    }

    public void HideOwnerMenu()
    {
        if (_currentAppt)
            _currentAppt.Deactivate();
        apptRadialMenu.Hide();
        _currentAppt = null;
    }
    
    /// <summary>
    /// Unlike HideOwnerMenu, this clears the selection only once the menu object is really
    /// inactive. A caller that yields on it therefore knows the menu is gone.
    /// </summary>
    public IEnumerator Hide()
    {
        if (!HasActiveMenu)
            yield break;
        
        if (_currentAppt)
            _currentAppt.Deactivate();

        apptRadialMenu.Hide();
        yield return new WaitUntil(() => !HasActiveMenu);
        _currentAppt = null;
    }

    public void ShowMenu(Appt3d owner)
    {
        // Tapping the pin that is already open does nothing, so the show sequence is not
        // restarted.
        if (_currentAppt == owner)
            return;
        
        StartCoroutine(Show(owner));
    }

    private IEnumerator Show(Appt3d apptDate)
    {
        // Other windows are hidden first, and the selection is recorded only after that finishes.
        yield return mapWindowManager.HideRoutine();
        _currentAppt = apptDate;
        UpdatePopup(apptDate.data);
        apptRadialMenu.showFade = true;
        apptRadialMenu.Show();
        // x is longitude and y is latitude; both doubles are narrowed to float.
        Vector2 coords = new Vector2((float)apptDate.data.longitude, (float)apptDate.data.latitude);
        apptRadialMenu.GetComponent<MapFollower>().SetCoordsPosition(coords);

        _currentAppt.Activate();
        mapMover.MoveFromEdge(coords);
        onApptSelect?.Invoke(_currentAppt);
    }

    public void ShowActions() { actionScreen.Show(_currentAppt.data); }

    private void UpdatePopup(SysalinApptPin apptData)
    {
        nameText.gameObject.SetActive(!string.IsNullOrWhiteSpace(apptData.title) || !string.IsNullOrWhiteSpace(apptData.title));
        nameText.text = apptData.title ?? "";
        address.gameObject.SetActive(!string.IsNullOrWhiteSpace(apptData.address));
        address.text = $"Address: {apptData.address}";
        status.gameObject.SetActive(!string.IsNullOrWhiteSpace(apptData.status));
        status.text = $"Status: {apptData.status}";
        apptStatus.gameObject.SetActive(!string.IsNullOrWhiteSpace(apptData.appt_status));
        apptStatus.text = $"Appt Status: {apptData.appt_status}";
        // The date row shows only for years after 2000, and the time row only when the hour is
        // non-zero. A default DateTime hides both. A time of 00:30 hides the time row but keeps
        // the date.
        apptDate.gameObject.SetActive(apptData.appt_time.Year > 2000);
        apptDate.text = $"Appt Date: {apptData.appt_time.ToShortDateString()}";
        apptTime.gameObject.SetActive(apptData.appt_time.Hour > 0);
        apptTime.text = $"Appt Time: {apptData.appt_time.ToShortTimeString()}";
        service.gameObject.SetActive(!string.IsNullOrWhiteSpace(apptData.service_status));
        service.text = $"Service: {apptData.service_status}";
        phone.gameObject.SetActive(!string.IsNullOrWhiteSpace(apptData.phone));
        phone.text = $"Phone: {apptData.phone}";
        email.gameObject.SetActive(!string.IsNullOrWhiteSpace(apptData.email));
        email.text = $"Email: {apptData.email}";
        // The setter and sales rows write their text only when shown. The rows above always
        // rewrite their text and only toggle visibility.
        if (!string.IsNullOrWhiteSpace(apptData.appt_setter))
        {
            canvasser.text = $"Setter: {apptData.appt_setter}";
            canvasser.gameObject.SetActive(true);
        }
        else
        {
            canvasser.gameObject.SetActive(false);
        }

        if (!string.IsNullOrWhiteSpace(apptData.sales_rep))
        {
            sales.text = $"Sales Rep: {apptData.sales_rep}";
            sales.gameObject.SetActive(true);
        }
        else
        {
            sales.gameObject.SetActive(false);
        }

    }
    
}

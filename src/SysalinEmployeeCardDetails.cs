/*
 * Holds one employee's card data as public strings on a Unity component; SetEmployeeCardDetails
 * overwrites every field in one call.
 */
using UnityEngine;

public class SysalinEmployeeCardDetails : MonoBehaviour
{
    public string bannerImageURL;
    public string profileImageURL;
    public string qrCodeURL;
    public string employeeFirstName;
    public string employeeLastName;
    public string employeePosition;
    public string aboutMe;
    public string email;
    public string phone;
    public string address;
    public string team;
    public string manager;

    /// <summary>
    /// City and state are not kept apart but joined as "city, state". Empty inputs give ", ", and a
    /// null part counts as empty in the concatenation.
    /// </summary>
    public void SetEmployeeCardDetails(string _bannerImageURL, string _profileImageURL, string _qrCodeURL, string _employeeFirstName, string _employeeLastName, string _employeePosition, string _aboutMe, string _email, string _phone, string _city, string _state, string _team, string _manager)
    {
        bannerImageURL = _bannerImageURL;
        profileImageURL = _profileImageURL;
        qrCodeURL = _qrCodeURL;
        employeeFirstName = _employeeFirstName;
        employeeLastName = _employeeLastName;
        employeePosition = _employeePosition;
        aboutMe = _aboutMe;
        email = _email;
        phone = _phone;
        address = _city +", "+ _state;
        team = _team;
        manager = _manager;
    }
}

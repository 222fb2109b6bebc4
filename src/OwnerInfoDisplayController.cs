/*
 * Shows a popup with details of the people recorded at a tapped map location. OpenPopup gets owner
 * groups near the position from the grid, keyed by string. It picks one group by matching the
 * address text against the keys or, failing that, by the nearest owner coordinates, and shows that
 * group's first member. The chosen groups and key stay in _currentOwners and _currentKey so the
 * member dropdown can switch members through SetOwnerInfo. SetOwnerInfo fills the header, a
 * one-line summary and the detail rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using API;
using Sysalin.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OwnerInfoDisplayController : MonoBehaviour
{
	[Header("Header")]
	[SerializeField]
	private TextMeshProUGUI fullname;

	[SerializeField]
	private TextMeshProUGUI address;

	[SerializeField]
	private TextMeshProUGUI summary;

	[SerializeField]
	private TMP_Dropdown memberDropdown;

	[SerializeField]
	private Image ownerImage;

	[SerializeField]
	private Color ownerColor;

	[SerializeField]
	private Color memberColor;

	[Header("Primary Info")]
	[SerializeField]
	private TextMeshProUGUI age;

	[SerializeField]
	private TextMeshProUGUI gender;

	[SerializeField]
	private TextMeshProUGUI networth;

	[SerializeField]
	private TextMeshProUGUI creditRating;

	[SerializeField]
	private TextMeshProUGUI income;

	[SerializeField]
	private TextMeshProUGUI phone;

	[SerializeField]
	private TextMeshProUGUI email;

	[Header("Secondary Info")]
	[SerializeField]
	private TextMeshProUGUI ethnicGroup;

	[SerializeField]
	private TextMeshProUGUI pool;

	[SerializeField]
	private TextMeshProUGUI homeMarketValue;

	[SerializeField]
	private TextMeshProUGUI ecoFriendlyVehicle;

	[SerializeField]
	private TextMeshProUGUI renter;

	[SerializeField]
	private TextMeshProUGUI newMover;

	[SerializeField]
	private TextMeshProUGUI ownerText;

	[SerializeField]
	private GameObject noDataWarning;

	[SerializeField]
	private UIModalTweenerController uIModalTweenerController;

	[SerializeField]
	private Owners.GridHomeOwnerLoader grid;

	/// <summary>
	/// Owner groups from the last OpenPopup, keyed by the grid's strings; _currentKey picks the
	/// group that the dropdown indexes into.
	/// </summary>
	private Dictionary<string, List<SysalinHomeOwners>> _currentOwners = new Dictionary<string, List<SysalinHomeOwners>>();

	private string _currentKey;

	public void SetOwnerInfo(SysalinHomeOwners homeOwner)
	{
		// A null owner only updates the header and shows the warning; the summary and detail rows
		// keep what they showed before.
		if (homeOwner == null)
		{
			Debug.LogWarning("No data found for owner");
			fullname.text = "No Data Found";
			address.text = "-- --";
			noDataWarning.SetActive(value: true);
			return;
		}
		// Businesses show fullName; people show first and last name joined by a space.
		fullname.text = (homeOwner.isABuisness ? homeOwner.fullName : (homeOwner.first + " " + homeOwner.last));
		address.text = homeOwner.street + ", " + homeOwner.city + ", " + homeOwner.state + " " + homeOwner.zip;
		// Each present fact is appended with a trailing ", " so any part can be skipped, and the
		// last separator is cut below. For first Ann, last Lee, age 40, city Austin, state TX and
		// no other data, the result is "<b>Ann Lee</b>, aged <b>40</b>, lives in <b>Austin,
		// TX</b>, <b>Homeowner</b>."
		StringBuilder stringBuilder = new StringBuilder();
		if (!string.IsNullOrWhiteSpace(homeOwner.first) && !string.IsNullOrWhiteSpace(homeOwner.last))
		{
			stringBuilder.Append("<b>" + homeOwner.first + " " + homeOwner.last + "</b>, ");
		}
		if (homeOwner.age > 0)
		{
			stringBuilder.Append($"aged <b>{homeOwner.age}</b>, ");
		}
		if (!string.IsNullOrWhiteSpace(homeOwner.city) && !string.IsNullOrWhiteSpace(homeOwner.state))
		{
			stringBuilder.Append("lives in <b>" + homeOwner.city + ", " + homeOwner.state + "</b>, ");
		}
		stringBuilder.Append("<b>" + (homeOwner.IsRenter() ? "Currently a renter" : "Homeowner") + "</b>, ");
		string marketValue = homeOwner.GetHomeMarketValue();
		if (!string.IsNullOrWhiteSpace(marketValue))
		{
			stringBuilder.Append("with an estimated property value of <b>" + marketValue + "</b>, ");
		}
		string networthValue = homeOwner.GetNetworth();
		if (!string.IsNullOrWhiteSpace(networthValue))
		{
			stringBuilder.Append("Net worth: <b>" + networthValue + "</b>, ");
		}
		string creditRatingValue = homeOwner.GetCreditRating();
		if (!string.IsNullOrWhiteSpace(creditRatingValue))
		{
			stringBuilder.Append("Credit Rating: <b>" + creditRatingValue + "</b>, ");
		}
		if (homeOwner.HasAPool())
		{
			stringBuilder.Append("<b>Has a pool</b>, ");
		}
		if (homeOwner.IsVehicleEcoFriendly())
		{
			stringBuilder.Append("<b>Drives an eco-friendly vehicle</b>, ");
		}
		// Cuts the final ", " so the period added next ends the sentence.
		if (stringBuilder.Length > 2)
		{
			stringBuilder.Length -= 2;
		}
		summary.text = stringBuilder?.ToString() + ".";
		ownerImage.color = (homeOwner.isTheOwner ? ownerColor : memberColor);
		// Each row is shown only when its value exists, using the same tests as the summary. The
		// texts below are set regardless, so hidden rows still hold the current owner's values.
		age.gameObject.SetActive(homeOwner.age > 0);
		gender.gameObject.SetActive(!string.IsNullOrEmpty(homeOwner.gender));
		networth.gameObject.SetActive(!string.IsNullOrEmpty(homeOwner.GetNetworth()));
		creditRating.gameObject.SetActive(!string.IsNullOrEmpty(homeOwner.GetCreditRating()));
		income.gameObject.SetActive(!string.IsNullOrEmpty(homeOwner.GetIncome()));
		phone.gameObject.SetActive(!string.IsNullOrEmpty(homeOwner.phone));
		email.gameObject.SetActive(!string.IsNullOrEmpty(homeOwner.email));
		ethnicGroup.gameObject.SetActive(!string.IsNullOrEmpty(homeOwner.GetEthnicGroup()));
		pool.gameObject.SetActive(homeOwner.HasAPool());
		homeMarketValue.gameObject.SetActive(!string.IsNullOrEmpty(homeOwner.GetHomeMarketValue()));
		ecoFriendlyVehicle.gameObject.SetActive(homeOwner.IsVehicleEcoFriendly());
		renter.gameObject.SetActive(homeOwner.IsRenter());
		newMover.gameObject.SetActive(homeOwner.IsNewMover());
		ownerText.gameObject.SetActive(homeOwner.isTheOwner);
		age.text = "<b>Age: </b>" + homeOwner.age;
		gender.text = "<b>Gender: </b>" + homeOwner.gender;
		networth.text = "<b>Net Worth: </b>" + homeOwner.GetNetworth();
		creditRating.text = "<b>Credit Rating: </b>" + homeOwner.GetCreditRating();
		income.text = "<b>Income: </b>" + homeOwner.GetIncome();
		phone.text = "<b>Phone: </b>" + homeOwner.phone;
		email.text = "<b>E-mail: </b>" + homeOwner.email;
		ethnicGroup.text = "<b>Ethnic Group: </b>" + homeOwner.GetEthnicGroup();
		pool.text = "<b>Pool: </b>" + (homeOwner.HasAPool() ? "Yes" : "No");
		homeMarketValue.text = "<b>Home Market Value: </b>" + homeOwner.GetHomeMarketValue();
		ecoFriendlyVehicle.text = "<b>Eco-Friendly Vehicle: </b>" + homeOwner.IsVehicleEcoFriendly();
		renter.text = "<b>Renter: </b>" + (homeOwner.IsRenter() ? "Yes" : "No");
		newMover.text = "<b>New Mover: </b>" + (homeOwner.IsNewMover() ? "Yes" : "No");
		ownerText.text = "<b>Home Owner: </b>" + (homeOwner.isTheOwner ? "Yes" : "No");
	}

	public void OpenPopup(Vector2 pos, string address)
	{
		noDataWarning.SetActive(value: false);
		uIModalTweenerController.Open();
		// The position is passed with its components swapped, as (y, x). The distance check below
		// compares that same order against owners' (latitude, longitude), so pos.y carries
		// latitude and pos.x longitude.
		_currentOwners = grid.GetOwners(new Vector2(pos.y, pos.x));
		if (_currentOwners.Count == 0 || string.IsNullOrEmpty(address))
		{
			noDataWarning.SetActive(value: true);
			return;
		}
		// Lowercases and strips spaces, then takes the first key containing the first five
		// characters. For "12 Oak Street" that gives "12oakstreet" and the probe "12oak". Contains
		// is case-sensitive, and Substring throws when fewer than five characters remain.
		address = address.ToLower().Replace(" ", "");
		_currentKey = _currentOwners.Keys.FirstOrDefault((string k) => k.Contains(address.Substring(0, 5)));
		Debug.Log("Address: " + address + " Matched Key: " + _currentKey);
		if (_currentKey == null)
		{
			// Fallback when no key matches: the group of the single closest owner within 0.0001,
			// in latitude and longitude units, wins. Only a strictly closer owner replaces an
			// earlier one, so ties keep the first found.
			float maxDistance = 0.0001f;
			float closestDistance = float.MaxValue;
			string currentKey = null;
			Vector2 v = new Vector2(pos.y, pos.x);
			foreach (KeyValuePair<string, List<SysalinHomeOwners>> currentOwner in _currentOwners)
			{
				foreach (SysalinHomeOwners item in currentOwner.Value)
				{
					float distance = Vector2.Distance(new Vector2((float)item.latitude, (float)item.longitude), v);
					if (distance <= maxDistance && distance < closestDistance)
					{
						closestDistance = distance;
						currentKey = currentOwner.Key;
					}
				}
			}
			if (currentKey != null)
			{
				_currentKey = currentKey;
			}
			else
			{
				fullname.text = "No Data Found";
				this.address.text = "-- --";
				noDataWarning.SetActive(value: true);
				return;
			}
		}
		// The group's first member is shown by default, which is also dropdown index 0.
		SysalinHomeOwners sysalinHomeOwners = _currentOwners[_currentKey].FirstOrDefault();
		if (sysalinHomeOwners == null)
		{
			noDataWarning.SetActive(value: true);
			return;
		}
		// The dropdown is rebuilt before the owner is shown so its options match the newly chosen
		// group.
		InitializeDropdown();
		SetOwnerInfo(sysalinHomeOwners);
	}

	private void InitializeDropdown()
	{
		memberDropdown.ClearOptions();
		// Listeners are removed before adding so repeated popups do not stack handlers. Option
		// order follows the group list, so a dropdown index is a list index.
		memberDropdown.onValueChanged.RemoveAllListeners();
		memberDropdown.AddOptions(_currentOwners[_currentKey].Select((SysalinHomeOwners o) => o.first + " " + o.last).ToList());
		memberDropdown.onValueChanged.AddListener(OnDropdownValueChanged);
	}

	private void OnDropdownValueChanged(int index)
	{
		if (index >= 0 && index < _currentOwners[_currentKey].Count)
		{
			SetOwnerInfo(_currentOwners[_currentKey][index]);
		}
	}

	public void ClosePopup()
	{
		uIModalTweenerController.Close();
	}
}

/*
 * Plain data for a user's intro card: identity, contact, licence, about text, display flags, image
 * URLs and social links, all as public fields.
 */
using UnityEngine;

public class SysalinUserIntroCardDetails
{
	public string uuid;
	public string firstName, lastName, title, subtitle, email, phone, licenceDate, licenceNo;
	public string aboutTitle, aboutText;
	public bool darkMode, allowBooking;
	public string profileImageURL, bannerImageURL, qrImageURL;
	public string facebook, linkedIn, instagram, skype, twitter, tiktok, website;
	public string profileURL;
}

using SimpleJSON;
using System;

public class SysalinNotes
{
    public string uuid;
    public string body;
    public string userID;
    public string date;

    /// <summary>
    /// Private, so instances are made only through Parse.
    /// </summary>
    SysalinNotes(string _uuid, string _body, string _userID, string _date)
    {
        uuid = _uuid;
        // Line breaks are turned into the short "<br>" form; a missing body stays null.
        body = _body != null ? _body.Replace("<br/>", "<br>") : null;
        userID = _userID;
        date = _date;
    }

    public static SysalinNotes Parse(JSONNode node)
    {
        return new SysalinNotes( node["uuid"], node["body"], node["userId"], node["date"]);
    }
}

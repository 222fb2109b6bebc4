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
        // Line breaks are turned into the short "<br>" form; a null body would throw here.
        body = _body.Replace("<br/>", "<br>");
        userID = _userID;
        date = _date;
    }

    public static SysalinNotes Parse(JSONNode node)
    {
        return new SysalinNotes( node["uuid"], node["body"], node["userId"], node["date"]);
    }
}

/*
 * Converts a leaderboard JSON response into serializable objects: a list of ranked entries, the
 * available metric types and the board name. Parse is the entry point; the two static readers can
 * also be called directly on a node that is already parsed.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SysalinLeaderBoardItem
{
    public string uuid;
    public int rank;
    public string user_img;
    public string award_img;
    public string username;
    public string value;
    public string department;
}

[System.Serializable]
public class LeaderboardType
{
    public string label;
    public string name;
}

[System.Serializable]
public class SysalinLeaderBoardAPIParser
{
    public List<SysalinLeaderBoardItem> list;
    public List<LeaderboardType>leaderboardTypes;
    public string name;

    public static SysalinLeaderBoardAPIParser Parse(string text)
    {
        var json = JSON.Parse(text);

        var parseObj = new SysalinLeaderBoardAPIParser();

        // Without a "list" key nothing is read, so name, list and leaderboardTypes all stay null
        // rather than empty.
        if (!json.HasKey("list"))
            return parseObj;

        parseObj.name = json["name"].Value;
        parseObj.list = GetListElements(json);
        parseObj.leaderboardTypes = GetLeaderboards(json);

        return parseObj;
    }

    public static List<LeaderboardType> GetLeaderboards(SimpleJSON.JSONNode json)
    {
        // A missing "metrics" key gives an empty list; each element adds its label and name.
        if (!json.HasKey("metrics"))
            return new List<LeaderboardType>();

        var leaderboards = json["metrics"];
        List<LeaderboardType> boards = new List<LeaderboardType>();

        foreach (var item in leaderboards.AsArray.Values)
        {
            var ob = new LeaderboardType
            {
                label = item["label"].Value,
                name = item["name"].Value,
            };

            boards.Add(ob);
        }

        return boards;
    }

    public static List<SysalinLeaderBoardItem> GetListElements(SimpleJSON.JSONNode json)
    {
        if (!json.HasKey("list"))
            return new List<SysalinLeaderBoardItem>();

        var listStr = json["list"];
        List<SysalinLeaderBoardItem> parseList = new List<SysalinLeaderBoardItem>();

        foreach (var item in listStr.AsArray.Values)
        {
            SysalinLeaderBoardItem parseItem = new SysalinLeaderBoardItem
            {
                uuid = item.HasKey("uuid") ? item["uuid"].Value : "",
                rank = item["rank"].AsInt,
                user_img = item["user_img"].Value,
                award_img = item["award_img"].Value,
                value = item["value"].Value,
                username = item["username"].Value,
                department = item["department"].Value,
            };

            parseList.Add(parseItem);
        }

        return parseList;
    }
}

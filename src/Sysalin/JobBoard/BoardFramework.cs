/*
 * Reads one board's configuration from JSON into plain structs. BoardFramework.Parse copies the
 * label, the type and the list, calendar, search and default view strings. It delegates the nested
 * "board" object to BoardUrlData.Parse for its model, cmd and swap strings, and collects each
 * "subboard" entry through SubBoardData.Parse. The parsers hold no state, and each call returns a
 * new value. JSON keys differ from field names: for example "list" fills ListUrl and "calendar"
 * fills CalenderType.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace Sysalin.JobBoard
{
    public struct BoardFramework
    {
        public string Label;
        public string Type;
        public string ListUrl;
        public string CalenderType;
        public string SearchUrl;
        public string DefaultView;
        public BoardUrlData BoardUrl;
        public List<SubBoardData> SubBoards;
        
        public static BoardFramework Parse(JSONNode node)
        {
            var lBoard = new BoardFramework();
            lBoard.Label = node["label"].Value;
            lBoard.Type = node["type"].Value;
            lBoard.ListUrl = node["list"].Value;
            lBoard.CalenderType = node["calendar"].Value;
            lBoard.SearchUrl = node["search"].Value;
            lBoard.DefaultView = node["default_view"].Value;
            lBoard.BoardUrl = BoardUrlData.Parse(node["board"]);
            lBoard.SubBoards = new List<SubBoardData>();
            // One SubBoardData is appended per array element, in array order, so the list mirrors
            // the JSON array.
            var subBoards = node["subboard"].AsArray;
            foreach (var subBoard in subBoards.Values)
            {
                lBoard.SubBoards.Add(SubBoardData.Parse(subBoard));
            }

            return lBoard;
        }
    }

    public struct BoardUrlData
    {
        public string ModelUrl;
        public string CmdUrl;
        public string SwapUrl;

        public static BoardUrlData Parse(JSONNode node)
        {
            BoardUrlData boardData = new BoardUrlData();
            boardData.ModelUrl = node["model"].Value;
            boardData.CmdUrl = node["cmd"].Value;
            boardData.SwapUrl = node["swap"].Value;
            return boardData;
        }
    }
    
    public struct SubBoardData
    {
        public string Name;
        public string Code;

        public static SubBoardData Parse(JSONNode node)
        {
            SubBoardData subBoardData = new SubBoardData();
            subBoardData.Name = node["name"].Value;
            subBoardData.Code = node["code"].Value;
            return subBoardData;
        }
    }
}

/*
 * Models attachments and their types. AttachmentData is a plain record whose public fields are
 * filled from JSON, as AttachmentSection does with JsonUtility. It decides whether an attachment
 * is an image and finds its local copy under persistentDataPath by the file name of its download
 * link. AttachmentTypesData parses a JSON node into a sorted list of AttachmentType entries plus
 * picker settings, and offers lookups by code.
 */
using System;
using System.IO;
using System.Linq;
using API;
using SimpleJSON;
using TMPro;
using UnityEngine;

namespace Sysalin.Attachments
{
    public class AttachmentData
    {
        public string uuid;
        public string parentUuid;
        public string filecode;
        public string name;
        public string extension;
        public string creator;
        public string size;
        public System.DateTime create_date;
        public string label;

        public string preview;

        //Small image URL
        public string thumbnail;

        public string download;
        public bool isUpdate;
        public bool isForm, _isImage;

        public Sprite DownloadedThumbnail { get; set; }

        /// <summary>
        /// Returns filename from download link
        /// </summary>
        public string FilenameFromDownloadLink => Path.GetFileName(download);

        /// <summary>
        /// Builds a new instance from the fields named in this initializer; fields not named keep
        /// their defaults on the copy.
        /// </summary>
        public AttachmentData Clone()
        {
            return new AttachmentData
            {
                uuid = uuid, parentUuid = parentUuid, filecode = filecode, name = name, creator = creator,
                size = size,
                create_date = create_date, label = label, preview = preview, download = download, isUpdate = isUpdate,
                _isImage = _isImage, extension = extension, isForm = isForm
            };
        }

        public void SetIsImage(bool isImage)
        {
            _isImage = isImage;
        }

        /// <summary>
        /// The explicit flag wins. Otherwise name is checked for a .png, .jpg or .jpeg suffix, then
        /// extension for any of those substrings, compared case-sensitively. name is lowercased and
        /// written back, so this check changes the instance. Example: name "Scan.JPG" becomes
        /// "scan.jpg" and returns true; name "doc" with extension ".PNG" returns false.
        /// </summary>
        public bool IsImageType()
        {
            if (_isImage)
            {
                return true;
            }

            // A blank name returns false before extension is looked at.
            if (string.IsNullOrWhiteSpace(name)) return false;
            name = name.ToLower();
            return name.EndsWith(".png") || name.EndsWith(".jpg") || name.EndsWith(".jpeg") || (
                !string.IsNullOrWhiteSpace(extension) &&
                (extension.Contains(".png") || extension.Contains(".jpg") || extension.Contains(".jpeg")));
        }

        /// <summary>
        /// Both methods build the path from the download link's file name, so two attachments whose
        /// links end in the same file name map to the same local file.
        /// </summary>
        public bool IsFileLocallySaved()
        {
            return File.Exists(Path.Combine(UnityEngine.Application.persistentDataPath, FilenameFromDownloadLink));
        }

        public string LocalFilePath()
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath, FilenameFromDownloadLink);
        }
    }

    public class AttachmentType
    {
        /// <summary>
        /// The empty-string defaults mean that a JSON node missing a key leaves the field empty
        /// rather than null.
        /// </summary>
        public readonly string Code = "";
        public readonly string Label = "";
        public readonly string Category = "";

        public AttachmentType(string label, string code)
        {
            Label = label;
            Code = code;
        }

        public AttachmentType(JSONNode node)
        {
            if (node.HasKey("code"))
            {
                Code = node["code"].Value;
            }

            if (node.HasKey("label"))
            {
                Label = node["label"].Value;
            }

            if (node.HasKey("cat"))
            {
                Category = node["cat"].Value;
            }
        }
    }

    public class AttachmentTypesData
    {
        /// <summary>
        /// Keys absent from the JSON leave defaults: null strings, zero numbers, and an empty Types
        /// list when there is no types key.
        /// </summary>
        public readonly string Cmd, Callback;
        public readonly int MaxSelection, Width, Height;
        public readonly float Ratio;
        public readonly System.Collections.Generic.List<AttachmentType> Types = new();

        public AttachmentTypesData(JSONNode node)
        {
            if (node.HasKey("types"))
            {
                foreach (var nodType in node["types"].AsArray)
                {
                    // A type is kept when its label is blank or its trimmed label does not start
                    // with a digit. IsNullOrWhiteSpace runs first, so Trim()[0] never sees an
                    // empty string. Example: "7 Photos" is dropped and "Invoice" is kept.
                    var type = new AttachmentType(nodType);
                    //Remove the numeric attachment types.
                    if (string.IsNullOrWhiteSpace(type.Label) || !int.TryParse(type.Label.Trim()[0].ToString(), out _)) Types.Add(type);
                }

                // The "All" entry, with code "None", is added before sorting. After ordering by
                // label it lands wherever "All" sorts, so Types[0] is the alphabetically first
                // label, not necessarily "All".
                Types.Insert(0, new AttachmentType("All", "None"));
                Types = Types.OrderBy(order => order.Label).ToList();
            }

            if (node.HasKey("maxSelection"))
            {
                MaxSelection = node["maxSelection"].AsInt;
            }

            if (node.HasKey("ratio"))
            {
                Ratio = node["ratio"].AsFloat;
            }

            if (node.HasKey("width"))
            {
                Width = node["width"].AsInt;
            }

            if (node.HasKey("height"))
            {
                Height = node["height"].AsInt;
            }

            if (node.HasKey("cmd"))
            {
                Cmd = node["cmd"].Value;
            }

            if (node.HasKey("callback"))
            {
                Callback = node["callback"].Value;
            }
        }

        /// <summary>
        /// Lookups use exact, case-sensitive comparison against each code and reject blank input
        /// first. They return the first match.
        /// </summary>
        public bool ContainsCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return false;
            foreach (var type in Types)
            {
                if (type.Code == code)
                {
                    return true;
                }
            }

            return false;
        }

        public AttachmentType GetAttachmentTypeByCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return null;
            foreach (var type in Types)
            {
                if (type.Code == code)
                {
                    return type;
                }
            }

            return null;
        }

        /// <summary>
        /// The returned index equals the dropdown option index, because AttachmentSection builds
        /// its options in Types order.
        /// </summary>
        public int GetIndexOfAttachmentTypeByCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return -1;
            for (int i = 0; i < Types.Count; i++)
            {
                if (Types[i].Code == code)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}

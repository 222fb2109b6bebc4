/*
 * Keeps a queue of attachments waiting to be uploaded. Their metadata is held in memory by uuid
 * and saved to a JSON file, and their bytes are written one file per uuid in the same folder.
 * AddFileToQueue stores the bytes, then calls SaveData to write the whole queue. LoadData merges a
 * saved queue back into memory. The remove methods take entries off the queue, delete their files
 * and save again. SaveData is the only writer of the JSON file, and a semaphore runs its writes
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SimpleJSON;
using Sysalin.Attachments;
using UnityEngine;
using Utils;

namespace API
{
    public static class APIFileUploader
    {
        /// <summary>
        /// Keyed by attachment uuid, so queueing the same uuid again replaces the earlier metadata
        /// instead of adding a second entry.
        /// </summary>
        private static Dictionary<string, AttachmentData> _uploadQueue = new();
        private static bool IsInitialized;
        /// <summary>
        /// A one-slot semaphore, so only one SaveData at a time opens and writes the JSON file,
        /// even when several adds or removes save at once.
        /// </summary>
        private static readonly SemaphoreSlim _saveLock = new(1, 1);
        private static string dataPath => Path.Combine(directoryPath, "ApiFilesBuffer.json");
        private static string directoryPath => Path.Combine(Application.persistentDataPath, "files");
        public static int FilesCount => _uploadQueue.Count;
        public static event Action OnFileAdded;

        /// <summary>
        /// Queues an attachment and stores its bytes under its uuid. Metadata with an empty uuid or
        /// parentUuid is dropped without error. A new attachment (isUpdate false) also needs
        /// non-empty bytes, while an update may come with no bytes and then changes only the
        /// metadata.
        /// </summary>
        public static async Task AddFileToQueue(AttachmentData metaData, byte[] newData)
        {
            if (metaData is null || string.IsNullOrWhiteSpace(metaData.uuid) || string.IsNullOrWhiteSpace(metaData.parentUuid))
            {
                return;
            }

            if (!metaData.isUpdate)
            {
                if (newData is null || newData.Length == 0)
                {
                    return;
                }
            }

            // A clone is stored, so later changes to the caller's object do not reach the queue or
            // the saved JSON.
            _uploadQueue[metaData.uuid] = metaData.Clone();

            // With no bytes only the metadata is saved.
            if (newData is null || newData.Length == 0)
            {
                await SaveData();
                OnFileAdded?.Invoke(); 
                return;
            }
            
            // The bytes are copied before the asynchronous write, so if the caller reuses or
            // changes its array while the write is pending, the file still gets the bytes as they
            // were passed.
            var dataCopy = new byte[newData.Length];
            Array.Copy(newData, dataCopy, newData.Length);
            
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            
            string path = Path.Combine(directoryPath, metaData.uuid);

            // Create mode replaces any file already held for this uuid.
            await using var sourceStream = new FileStream(
                path, 
                FileMode.Create, 
                FileAccess.Write, 
                FileShare.None, 
                bufferSize: 4096, 
                useAsync: true
            );

            await sourceStream.WriteAsync(dataCopy, 0, dataCopy.Length);

            await SaveData();
            OnFileAdded?.Invoke(); 
        }

        /// <summary>
        /// Rebuilds the JSON for the whole queue on every call and overwrites the buffer file. Cost
        /// therefore grows with the queue size, not with the size of the change.
        /// </summary>
        public static async Task SaveData()
        {
            await _saveLock.WaitAsync();
            try
            {
            var json = new JSONObject();

            // With SimpleJSON, indexing a uuid that is not present yet and adding to it creates
            // that uuid's object. Each attachment becomes one object keyed by its uuid.
            foreach (var (uuid, attachmentData) in _uploadQueue)
            {
                json[uuid].Add("uuid", attachmentData.uuid);
                json[uuid].Add("label", attachmentData.label);
                json[uuid].Add("filecode", attachmentData.filecode);
                json[uuid].Add("download", attachmentData.download);
                json[uuid].Add("preview", attachmentData.preview);
                json[uuid].Add("parentUuid", attachmentData.parentUuid);
                json[uuid].Add("name", attachmentData.name);
                json[uuid].Add("size", attachmentData.size);
                json[uuid].Add("creator", attachmentData.creator);
                json[uuid].Add("_isImage", attachmentData._isImage);
                json[uuid].Add("isUpdate", attachmentData.isUpdate);
                // Written with Helper.UsCulture because LoadData parses create_date with the same
                // culture. Changing one side alone would break the round trip.
                json[uuid].Add("create_date", attachmentData.create_date.ToString(Helper.UsCulture));
                json[uuid].Add("extension", attachmentData.extension);
                json[uuid].Add("isForm", attachmentData.isForm);
            }
            
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            
            // StreamWriter on a path replaces the earlier file contents, so the file always holds
            // just the current queue.
            using var writer = new StreamWriter( dataPath);
            await writer.WriteAsync(json.ToString());
            }
            finally
            {
                _saveLock.Release();
            }
        }

        /// <summary>
        /// Merges the saved queue into memory. When no file exists, nothing is loaded but
        /// IsInitialized is still set.
        /// </summary>
        public static async Task LoadData()
        {
            if (File.Exists(dataPath))
            {
                using var reader = new StreamReader(dataPath);
                var jsonStr = await reader.ReadToEndAsync();
                var json = JSON.Parse(jsonStr);

                foreach (var jsonData in json)
                {
                    var data = jsonData.Value;

                    // Entries already in memory win over saved ones, so anything queued before
                    // loading is not overwritten by older saved data.
                    if (_uploadQueue.ContainsKey(data["uuid"]))
                    {
                        continue;
                    }
                    
                    var attachmentData = new AttachmentData()
                    {
                        uuid = data["uuid"],
                        label = data["label"],
                        extension = data["extension"],
                        filecode = data["filecode"],
                        download = data["download"],
                        preview = data["preview"],
                        parentUuid = data["parentUuid"],
                        name = data["name"],
                        size = data["size"],
                        creator = data["creator"],
                        _isImage = data["_isImage"].AsBool,
                        isUpdate = data["isUpdate"].AsBool,
                        isForm = data["isForm"].AsBool,
                    };
                    
                    // If the date does not parse, TryParse leaves create_date as
                    // DateTime.MinValue, and the entry is still queued.
                    DateTime.TryParse(data["create_date"], Helper.UsCulture, DateTimeStyles.AssumeLocal, out attachmentData.create_date);

                    _uploadQueue.Add(attachmentData.uuid, attachmentData);
                }
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Returns the first entry in the dictionary's enumeration order, or null when the queue is
        /// empty.
        /// </summary>
        public static AttachmentData GetLastItem()
        {
            if (_uploadQueue.Count > 0)
            {
                return _uploadQueue.First().Value;
            }

            return null;
        }

        /// <summary>
        /// Does nothing for an unknown uuid. Otherwise it drops the metadata, deletes the stored
        /// bytes if a file exists, and starts a save of the remaining queue.
        /// </summary>
        public static void RemoveFileFromQueue(string uuid)
        {
            if (!HasElement(uuid))
            {
                return;
            }

            _uploadQueue.Remove(uuid);
            
            string path = Path.Combine(directoryPath, uuid);
            
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            
            SaveData();
        }

        public static bool HasElements() => _uploadQueue.Count > 0;

        public static bool HasElement(string uuid) => _uploadQueue.ContainsKey(uuid);

        /// <summary>
        /// Always gives a new dictionary, which is empty when nothing matches. Only form
        /// attachments are included, grouped by filecode; for example, two entries with filecode
        /// "a" end up in one list under "a".
        /// </summary>
        public static void TryGetFormAttacments(out Dictionary<string, List<AttachmentData>> attachments)
        {
            attachments = new Dictionary<string, List<AttachmentData>>();
            foreach (var uploadData in _uploadQueue)
            {
                if (uploadData.Value.isForm)
                {
                    if (!attachments.ContainsKey(uploadData.Value.filecode))
                    {
                        attachments[uploadData.Value.filecode] = new List<AttachmentData>();
                    }
                    attachments[uploadData.Value.filecode].Add(uploadData.Value);
                }
            }
        }

        /// <summary>
        /// The uuids are collected first because RemoveFileFromQueue changes _uploadQueue, and
        /// changing a dictionary while enumerating it throws. Each removal also starts its own
        /// save.
        /// </summary>
        public static void RemoveAttachmentsWithParent(string parentUuid)
        {
            var forRemove = new List<string>();
            foreach (var (uuid, attachmentData) in _uploadQueue)
            {
                if (attachmentData.parentUuid != parentUuid)
                {
                    continue;
                }
                forRemove.Add(uuid);
            }

            foreach (var uuid in forRemove)
            {
                RemoveFileFromQueue(uuid);
            }
        }
        
        public static bool IsFileInQueue(string uuid)
        {
            return _uploadQueue.ContainsKey(uuid);
        }

        /// <summary>
        /// Returns null when no bytes file exists, which is the case for metadata-only updates
        /// queued without data.
        /// </summary>
        public static async Task<byte[]> GetFileData(string itemUuid)
        {
            string path =  Path.Combine(directoryPath, itemUuid);
            
            if (File.Exists(path))
            {
                return await File.ReadAllBytesAsync(path);
            }

            return null;
        }
        
        /// <summary>
        /// Empties the in-memory queue and clears the files folder through Helper. The buffer JSON
        /// lives in that same folder.
        /// </summary>
        public static void ClearAll()
        {
            _uploadQueue.Clear();
            Helper.ClearAllInFolder(directoryPath);
        }
    }
}

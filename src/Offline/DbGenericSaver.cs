/*
 * Keeps a keyed collection in memory and mirrors it to one JSON file per instance under the
 * persistent data folder. The constructor starts LoadData, which can finish later because it
 * awaits reading and parsing, so callers should wait for IsInitialized before reading. UpdateData
 * trims the collection once it is over the count limit, merges new entries and marks it dirty.
 * SaveData is a Unity coroutine that writes only when the collection is dirty and raises IsLocked
 * while the write runs. ClearAll empties memory and deletes the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Offline
{
    public class DbGenericSaver<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _savedData = new();
        private readonly int _maxCount = 1000;
        private readonly float _maxFileSizeInMb = 1f;
        private readonly string fileName = string.Empty;
        private bool _needSave;
    
        private string dataPath => Path.Combine(directoryPath, fileName);
    
        private static string directoryPath => Path.Combine(Application.persistentDataPath, "data");

        public DbGenericSaver(string fileName, int maxCount = 1000, float maxFileSizeInMb = 1f)
        {
            _maxCount = maxCount;
            _maxFileSizeInMb = maxFileSizeInMb;
            this.fileName = fileName;
            // LoadData is async void, so construction returns as soon as loading reaches its first
            // await.
            LoadData();
        }
        
        public bool IsInitialized { get; private set; }
        public bool IsLocked { get; private set; }

        public async void LoadData()
        {
            _savedData.Clear();
        
            var fileDeletedDueToAge = false;
            
            if (File.Exists(dataPath))
            {
                var fileInfo = new FileInfo(dataPath);
                // Age is taken from the file's creation time as FileInfo reports it; past seven
                // days the file is deleted and nothing is loaded.
                var age = DateTime.UtcNow - fileInfo.CreationTimeUtc;

                if (age.TotalDays > 7)
                {
                    ClearAll();
                    fileDeletedDueToAge = true;
                }
                else
                {
                    try
                    {
                        using var reader = new StreamReader(dataPath);
                        var data = await reader.ReadToEndAsync();
                        // Deserialization runs on a thread-pool thread so a large file does not
                        // block the main thread; a file holding JSON null parses to null and loads
                        // nothing.
                        var parsedData = await Task.Run(() => JsonConvert.DeserializeObject<Dictionary<TKey, TValue>>(data));
                        if (parsedData != null)
                        {
                            var count = 0;
                            foreach (var kvp in parsedData)
                            {
                                _savedData[kvp.Key] = kvp.Value;
                                count++;
                                // Control is handed back every 100 entries, so 250 entries give
                                // two yields and copying a large file is spread over several
                                // continuations.
                                if (count % 100 == 0)
                                {
                                    await Task.Yield();
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Failed to load data: {e}");
                    }
                }
            }
            
            // A missing, unreadable or empty file leaves the collection empty, and ClearAll then
            // deletes any leftover file so the next load starts clean.
            if (!fileDeletedDueToAge && _savedData.Count == 0)
            {
                ClearAll();
            }
            
            IsInitialized = true;
        }
    
    
        public IEnumerator SaveData()
        {
            // Writes only after UpdateData has stored data since the last save.
            if (!_needSave)
            {
        
                yield break;
            }
            // IsLocked stays true from here until the write task ends, so callers can tell a write
            // is in progress.
            IsLocked = true;
            _needSave = false;
        
            // The whole collection is serialized before the first yield, so entries added during
            // the following frames go into the next save, not this one.
            var json = JsonConvert.SerializeObject(_savedData);

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            yield return null;
        
            using var writer = new StreamWriter(dataPath);
            var task = writer.WriteAsync(json);

            // The writer is disposed when the coroutine ends after this wait. A faulted write also
            // ends the wait, and because _needSave is already false the data is not written again
            // until UpdateData runs.
            yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
            IsLocked = false;
        }

        public void UpdateData(Dictionary<TKey, TValue> newData)
        {
            // Trimming runs before the merge and only when the count is already above _maxCount.
            // It removes max(newData.Count, _maxCount / 5) keys from the start of the dictionary's
            // enumeration: with the defaults, 1001 stored and 50 new entries remove 200, leaving
            // 801 before the merge adds up to 50.
            if (_savedData.Count > _maxCount)
            {
                var countToRemove = Mathf.Max(newData.Count, _maxCount / 5);
                for (var i = 0; i < countToRemove; i++)
                {
                    if (_savedData.Count == 0) break;
                    _savedData.Remove(_savedData.Keys.First()); // Удаляем самые старые записи.
                }
            }
        
            var def = _savedData.Count;
            _needSave = _savedData.Count != def;
            foreach (var markerPair in newData)
            {
                _savedData[markerPair.Key] = markerPair.Value;
            }

            // New and replaced values alike are written by the next save.
            _needSave = true;
        }

        public List<TValue> GetAllData()
        {
            if (typeof(TValue) == typeof(List<>))
            {
                return _savedData.Values.Cast<List<TValue>>().SelectMany(list => list).ToList();
            }
        
            return _savedData.Values.ToList();
        }
        
        public Dictionary<TKey, TValue> GetAllDataWithKeys()
        {
            // Returns the internal dictionary itself, so edits made by callers change the stored
            // data without marking it for saving.
            return _savedData ?? new Dictionary<TKey, TValue>();
        }
        
        public void RemoveData(TKey key)
        {
            // Removal changes memory only; it reaches the file with the next SaveData after some
            // UpdateData call.
            if (!_savedData.ContainsKey(key)) return;
        
            _savedData.Remove(key);
        }

        public void ClearAll()
        {
            // _needSave is not reset here, so a pending save can still write the now empty
            // collection.
            _savedData?.Clear();
            if (File.Exists(dataPath))
            {
                File.Delete(dataPath);
            }
        }
    }
}

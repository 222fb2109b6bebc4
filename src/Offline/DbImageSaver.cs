/*
 * Caches images as sprites in memory and as files in a cachedImages folder. An index file maps
 * each address to the file name it is stored under, which is a new GUID for each save. LoadData is
 * a Unity coroutine that rebuilds both maps from the index, decodes the files in batches, drops
 * entries whose file is missing, too large or unreadable, and deletes files the index no longer
 * names. AddImage keeps a sprite in memory and writes its texture and the index in the background,
 * while AddImageToFile writes only the texture file and records its name. DeleteImage removes one
 * entry from memory, index and disk together.
 */
using Map;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sysalin;
using UnityEngine;
using Utils;

namespace Offline
{
    public static class DbImageSaver
    {
        private static Dictionary<string, Sprite> _loadedImages = new();
        /// <summary>
        /// Maps each address to a file name inside directoryPath; SaveData writes this map as the
        /// index.
        /// </summary>
        private static Dictionary<string, string> _imageData = new();
        private static int _maxCount = 300;
        private static int _maxFileSize = 3000000; // Limit per file - 3 MB. Cache override protection against large images.
        /// <summary>
        /// LoadData discards decoded textures that are wider or taller than this many pixels
        /// instead of keeping them in memory.
        /// </summary>
        private static int _maxResolution = 512;

        private const string DataFileName = "imageData.json";
    
        private static string dataPath => Path.Combine(directoryPath, DataFileName);
    
        private static string directoryPath => Path.Combine(Application.persistentDataPath, "cachedImages");

        public static bool TryGetSprite(string address, out Sprite sprite)
        {
            // On a memory miss the file is decoded synchronously. The result is not stored in
            // _loadedImages, so every call builds a new texture.
            if (!_loadedImages.ContainsKey(address))
            {
                if (_imageData.ContainsKey(address))
                {
                    var filePath = Path.Combine(directoryPath, _imageData[address]);

                    if (File.Exists(filePath))
                    {
                        var bytes = File.ReadAllBytes(filePath);

                        if (bytes.Length > 0)
                        {
                            var tex = new Texture2D(1, 1);
                            tex.LoadImage(bytes);
                            sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
                            return true;
                        }
                    }
                }
            
                // Callers get a 1x1 placeholder sprite instead of null when nothing is found, and
                // false tells them it is not the real image.
                sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
                return false;
            }

            sprite = _loadedImages[address];
            return true;
        }

        public static IEnumerator LoadData()
        {
            _loadedImages.Clear();
            _imageData.Clear();
        
            if (File.Exists(dataPath))
            {
                try
                {
                    var json = JSON.Parse(File.ReadAllText(dataPath));

                    foreach (var pair in json)
                    {
                        _imageData.Add(pair.Key, pair.Value);
                    }
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            
                // If the index file exists but yields no entries, for example because parsing
                // threw, the whole cache folder is cleared and loading ends.
                if (_imageData.Count == 0)
                {
                    ClearAll();
                    yield break;
                }
            }

            yield return null;
        
            // Failed entries are collected and removed after the loop, because DeleteImage changes
            // _imageData and rewrites the index on each call.
            var toRemove = new List<string>();
        
            var index = 0;
            // index counts decoded files. Once it passes maxIndex, that is on the 31st decode, the
            // coroutine yields a frame and restarts the count, spreading decoding over frames.
            var maxIndex = 30;
            
            foreach (var imageItem in _imageData.ToList())
            {
                var filePath = Path.Combine(directoryPath, imageItem.Value);

                if (File.Exists(filePath))
                {
                    // Files over _maxFileSize bytes are dropped without being read; with the
                    // 3,000,000 limit, a 3.2 MB file is deleted together with its entry.
                    if (new FileInfo(filePath).Length > _maxFileSize)
                    {
                        toRemove.Add(imageItem.Key);
                        continue;
                    }

                    var readTask = File.ReadAllBytesAsync(filePath);

                    yield return new WaitUntil(() => readTask.IsCompleted || readTask.IsFaulted || readTask.IsCanceled);

                    if (readTask.IsFaulted || readTask.IsCanceled || readTask.Result == null)
                    {
                        toRemove.Add(imageItem.Key);
                        continue;
                    }

                    index++;
                    
                    var tex = new Texture2D(1, 1);
                    tex.LoadImage(readTask.Result);

                    // Oversized images are destroyed here, but their entry and file stay, so
                    // TryGetSprite can still decode them on demand.
                    if (tex.width > _maxResolution || tex.height > _maxResolution)
                    {
                        UnityEngine.Object.Destroy(tex);
                    }
                    else
                    {
                        _loadedImages.Add(imageItem.Key, Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0)));
                    }
                    
                    if (index > maxIndex)
                    {
                        index = 0;
                        yield return null;
                    }
                }
                else
                {
                    toRemove.Add(imageItem.Key);
                }
            }
        
            // Every file in the folder whose name is not in the index is deleted, except the index
            // file. When there was no index file, _imageData is empty and all other files are
            // deleted.
            if (Directory.Exists(directoryPath))
            {
                foreach (var file in Directory.GetFiles(directoryPath))
                {
                    if (file.Contains(DataFileName, StringComparison.CurrentCultureIgnoreCase)) continue;
                    
                    var fileName = Path.GetFileName(file);
                    
                    if (!_imageData.ContainsValue(fileName))
                    {
                        File.Delete(file);
                    }
                }
            }
        
            foreach (var removeItem in toRemove)
            {
                DeleteImage(removeItem);
            }
        }

        public static async Task AddImageToFile(string address, Texture2D texture, bool isPng = true)
        {
            // DeleteImage runs only for a sprite already in memory. An address that is only in the
            // index gets a new GUID, and its old file is left for the orphan sweep in LoadData.
            if (_loadedImages.ContainsKey(address))
            {
                DeleteImage(address);
            }
        
            var guid = Guid.NewGuid().ToString();
            _imageData[address] = guid;
            // Naming the texture "file" lets TryUnloadImage destroy it later without the forced
            // flag.
            texture.name = "file";
            await SaveTexture(guid, texture, isPng);
        }

        public static void AddImage(string address, Texture2D texture)
        {
            AddImage(address, NativeAccess.GetSpriteFromTex2D(texture));
        }

        public static void AddImage(string address, Sprite sprite)
        {
            // At most one sprite is evicted per call, the first key in enumeration order, so the
            // cache can exceed _maxCount by one.
            if (_loadedImages.Count > _maxCount)
            {
                DeleteImage(_loadedImages.Keys.First());
            }

            if (_imageData.ContainsKey(address))
            {
                DeleteImage(address);
            }
        
            _loadedImages[address] = sprite;
            // A fresh GUID is used even when an address is replaced, since DeleteImage above has
            // already removed the old file.
            _imageData[address] = Guid.NewGuid().ToString();
        
            // SaveImage is async void, so this returns before the file and index are written, and
            // the caller never sees their errors.
            SaveImage(address, sprite.texture, true);
        }

        private static void SaveData()
        {
            var json = new JSONObject();

            foreach (var imageItem in _imageData)
            {
                json.Add(imageItem.Key, imageItem.Value);
            }
        
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // The index is rewritten in full each time as a JSON object that maps address to file
            // name.
            File.WriteAllText(dataPath, json.ToString());
        }
    
        private static void DeleteImage(string key)
        {
            // The lookup runs before any check, so key must already be in _imageData. The sprite,
            // the index entry and the file are then removed and the index is saved.
            var filePath = Path.Combine(directoryPath, _imageData[key]);
            TryUnloadImage(key, true);
            if (_imageData.ContainsKey(key))
            {
                _imageData.Remove(key);
            }
        
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        
            SaveData();
        }

        private static async void SaveImage(string address, Texture2D spriteTexture, bool isPng = true)
        {
            // The index is saved only after the texture file write has finished.
            await SaveTexture(_imageData[address], spriteTexture, isPng);
            SaveData();
        }
    
        private static async Task SaveTexture(string key, Texture2D spriteTexture, bool isPng = true)
        {
            // Encoding happens on the calling thread before the first await; only the disk write
            // is asynchronous.
            var data = isPng ? spriteTexture.EncodeToPNG() : spriteTexture.EncodeToJPG();

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        
            await File.WriteAllBytesAsync(Path.Combine(directoryPath, key), data);
        }
    
        public static void ClearAll()
        {
            _loadedImages.Clear();
            _imageData.Clear();
        
            // Textures held in _loadedImages are not destroyed here, only dropped from the map.
            Helper.ClearAllInFolder(directoryPath);
        }

        public static void TryUnloadImage(string key, bool forced = false)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            
            if (_loadedImages.ContainsKey(key))
            {
                // Without forced, only textures named "file", as AddImageToFile names them, are
                // destroyed; other sprites stay in memory and in the map.
                if (forced || _loadedImages[key].texture.name.Contains("file"))
                {
                    UnityEngine.Object.Destroy(_loadedImages[key].texture);
                    UnityEngine.Object.Destroy(_loadedImages[key]);
                    _loadedImages.Remove(key);
                }
            }
        }
    
        public static string GetId(string imgLink)
        {
            if (_imageData.ContainsKey(imgLink))
                return _imageData[imgLink];

            // An empty string means the address has no stored file.
            return string.Empty;
        }
    }
}

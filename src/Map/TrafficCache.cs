/*
 * Disk cache for traffic overlay tiles. When the map starts downloading a traffic tile that
 * already exists as TrafficCache/provider/type/zoom/x/y.png under persistentDataPath, the file is
 * queued and decoded by a coroutine, one tile per frame. Otherwise the download proceeds and
 * OnTileDownloaded writes the bytes to that path. The folder is wiped when the tracked size
 * exceeds SizeOfCache, checked at startup by summing every file on a worker thread and after each
 * download by adding the new tile's length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Map
{
    public class TrafficCache : MonoBehaviour
    {
        /// <summary>
        /// Paths already confirmed on disk, kept so repeat requests skip File.Exists. It is shared
        /// across instances and emptied by ClearAll.
        /// </summary>
        private static HashSet<string> _fileExistes = new();

        private static string _extension = ".png";
        private long _dirSize;

        /// <summary>
        /// 16 MiB, i.e. 16,777,216 bytes.
        /// </summary>
        private const int SizeOfCache = 1024 * 1024 * 16;

        /// <summary>
        /// Pending cache loads, processed front-first by ProcessTileLoad.
        /// </summary>
        private List<(string path, OnlineMapsRasterTile tile)> _tiles = new();

        private static string _trafficCacheFolder;

        /// <summary>
        /// True while ProcessTileLoad is draining the queue, so new requests only enqueue instead
        /// of starting a second coroutine.
        /// </summary>
        private bool _isRunnung;

        public static void ClearAll()
        {
            Utils.Helper.ClearAllInFolder(_trafficCacheFolder);
            _fileExistes.Clear();
        }

        /// <summary>
        /// For example, zoom 12, x 1205, y 1539 gives ".../12/1205/1539.png" under the provider and
        /// map-type folders.
        /// </summary>
        private static string TilePath(OnlineMapsRasterTile rTile)
        {
            var builder = GetDirectory(rTile);

            builder.Append('/');
            builder.Append((rTile.y));
            builder.Append(_extension.AsSpan());

            return builder.ToString();
        }

        private static System.Text.StringBuilder GetDirectory(OnlineMapsRasterTile rTile)
        {
            System.Text.StringBuilder builder = new();

            builder.Append(_trafficCacheFolder);
            builder.Append('/');

            builder.Append(rTile.mapType.provider.id);
            builder.Append('/');
            builder.Append(rTile.mapType.id);
            builder.Append('/');
            builder.Append(rTile.zoom);
            builder.Append('/');
            builder.Append(rTile.x);

            return builder;
        }

        private async void Start()
        {
            _trafficCacheFolder = System.IO.Path.Combine(Application.persistentDataPath, "TrafficCache");

            if (!System.IO.Directory.Exists(_trafficCacheFolder))
                System.IO.Directory.CreateDirectory(_trafficCacheFolder);

            OnlineMapsTile.OnTrafficDownloaded += OnTileDownloaded;
            OnlineMapsTileManager.OnStartDownloadTrafficTile += OnStartDownloadTile;

            System.IO.DirectoryInfo dirInfo = new (_trafficCacheFolder);

            // File enumeration runs on a worker thread so a large cache doesn't stall the main
            // thread. Event handlers are already subscribed while it runs.
            long size = await Task.Run(() =>
            {
                return dirInfo.EnumerateFiles("*", System.IO.SearchOption.AllDirectories).Sum(file => file.Length);
            });

            _dirSize = size;

            Debug.Log("Size of traffic cache: " + _dirSize);

            if (_dirSize > SizeOfCache)
                ClearAll();
        }

        private void OnDestroy()
        {
            OnlineMapsTileManager.OnStartDownloadTrafficTile -= OnStartDownloadTile;
            OnlineMapsTile.OnTrafficDownloaded -= OnTileDownloaded;
        }

        private void OnStartDownloadTile(OnlineMapsTile tile)
        {
            // Tiles with no map are neither loaded from cache nor downloaded.
            if (tile.map == null) return;

            OnlineMapsRasterTile rTile = tile as OnlineMapsRasterTile;

            string path = TilePath(rTile);

            // A cached tile is queued, and the loader coroutine starts only if it isn't already
            // running.
            if (_fileExistes.Contains(path))
            {
                _tiles.Add((path, rTile));

                if (_isRunnung)
                    return;

                StartCoroutine(ProcessTileLoad());
                OnlineMaps.instance.Redraw();
                return;
            }

            if (System.IO.File.Exists(path))
            {
                _fileExistes.Add(path);
                
                _tiles.Add((path, rTile));

                if (_isRunnung)
                    return;

                StartCoroutine(ProcessTileLoad());
                OnlineMaps.instance.Redraw();
                return;
            }

            // Not on disk, so the normal download runs and OnTileDownloaded saves the result.
            OnlineMapsTileManager.StartLoadingTrafficTile(tile);
        }

        private IEnumerator ProcessTileLoad()
        {
            _isRunnung = true;
            while (_tiles.Count > 0)
            {
                byte[] bytes;
                try
                {
                    // FileNotFoundException and DirectoryNotFoundException derive from
                    // IOException, so a missing file lands in the catch.
                    bytes = System.IO.File.ReadAllBytes(_tiles[0].path);
                }
                catch (System.IO.IOException)
                {
                    // The cached file is gone (the cache may have been cleared), so the tile is downloaded instead.
                    _fileExistes.Remove(_tiles[0].path);
                    OnlineMapsTileManager.StartLoadingTrafficTile(_tiles[0].tile);
                    _tiles.RemoveAt(0);
                    continue;
                }

                // LoadImage replaces the texture's size with the decoded image, so the 256x256
                // here is only initial.
                Texture2D texture = new Texture2D(256, 256, TextureFormat.RGB24, false);
                texture.LoadImage(bytes);
                texture.wrapMode = TextureWrapMode.Clamp;
                _tiles[0].tile.trafficTexture = texture;

                _tiles.RemoveAt(0);

                // Decodes one tile per frame to spread the cost.
                yield return null;
            }

            _isRunnung = false;
        }


        private void OnTileDownloaded(OnlineMapsTile tile)
        {
            var rTile = tile as OnlineMapsRasterTile;

            // For example, 16,770,000 tracked bytes plus a 10,000-byte tile exceeds 16,777,216, so
            // the folder is cleared and the count restarts at 10,000 for the tile about to be
            // written.
            _dirSize += rTile.trafficWWW.bytes.Length;

            if (_dirSize > SizeOfCache)
            {
                ClearAll();
                _dirSize = rTile.trafficWWW.bytes.Length;
            }

            var directory = GetDirectory(rTile).ToString();

            string path = TilePath(rTile);

            // Recreated per tile because ClearAll may have removed the whole tree.
            if (!System.IO.Directory.Exists(directory))
                System.IO.Directory.CreateDirectory(directory);

            // The path is not added to _fileExistes here, so the next request for this tile finds
            // it through File.Exists.
            System.IO.File.WriteAllBytes(path, rTile.trafficWWW.bytes);
        }
    }
}

/*
 * Fetches sprites on demand: a cache hit from DbImageSaver returns at once, and a miss queues the
 * address for download and returns false. A coroutine drains the queue one image at a time,
 * optionally shrinks each one and stores it back through DbImageSaver. It then raises
 * onImageLoaded with the address so callers can ask again. Awake publishes the instance through a
 * static field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Offline;
using Sysalin;
using UnityEngine;
using UnityEngine.Networking;

namespace Core
{
    public class ImageLoadManager : MonoBehaviour
    {
        public static ImageLoadManager Instance;
        
        private readonly Queue<(string, int)> loadQueue = new Queue<(string, int)>();
        /// <summary>
        /// Holds addresses that are queued or still downloading, so a repeat request does not queue
        /// the same address again until its load ends.
        /// </summary>
        private readonly HashSet<string> queue = new HashSet<string>();
        public Action<string> onImageLoaded;

        public void Awake()
        {
            Instance = this;
        }

        public bool TryGetSprite(string address, out Sprite sprite, int maxImageSize = 0)
        {
            if (DbImageSaver.TryGetSprite(address, out sprite))
            {
                return true;
            }

            AddImageToQueue(address, maxImageSize);

            return false;
        }

        private void AddImageToQueue(string url, int maxImageSize = 0)
        {
            if (queue.Contains(url))
            {
                return;
            }

            loadQueue.Enqueue((url, maxImageSize));
            queue.Add(url);

            // A download loop starts when this call leaves exactly one entry pending; with more
            // pending, a loop started earlier is left to drain them.
            if (loadQueue.Count > 1)
            {
                return;
            }
            
            StartCoroutine(DownloadImages());
        }

        private IEnumerator DownloadImages()
        {
            while (loadQueue.Count > 0)
            {
                yield return LoadNextImage(loadQueue.Dequeue());
            }
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        private IEnumerator LoadNextImage((string, int) addressSize)
        {
            using var www = UnityWebRequestTexture.GetTexture(addressSize.Item1);
            
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                var texture = ((DownloadHandlerTexture)www.downloadHandler).texture;
                if (texture && texture.width > 0)
                {
                    // A maxImageSize of 0 keeps the downloaded size; otherwise an oversized
                    // texture is rescaled to a limit-by-limit square, with a frame yielded before
                    // and after.
                    if (addressSize.Item2 > 0)
                    {
                        if (texture.width > addressSize.Item2 || texture.height > addressSize.Item2)
                        {
                            yield return null;
                            texture = NativeAccess.RescaleTexture(texture, addressSize.Item2, addressSize.Item2);    
                            yield return null;
                        }   
                    }
                    
                    var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
                    // Textures over 256 pixels on either side are written to file, and the loop
                    // waits for that task to end in any state; smaller ones are stored as sprites.
                    if (texture.width > 256 || texture.height > 256)
                    {
                        var task = DbImageSaver.AddImageToFile(addressSize.Item1, texture, false);
                        yield return new WaitUntil(() => { return task.IsCompleted || task.IsFaulted || task.IsCanceled; } );
                    }
                    else
                    {
                        DbImageSaver.AddImage(addressSize.Item1, sprite);
                    }
                    
                    onImageLoaded?.Invoke(addressSize.Item1);
                }
                else
                {
                    Destroy(texture);
                    Destroy(((DownloadHandlerTexture)www.downloadHandler).texture);
                }
            }

            // This runs on success and failure alike, so a failed address can be requested again
            // later.
            queue.Remove(addressSize.Item1);
        }
    }
}

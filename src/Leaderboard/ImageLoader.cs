/*
 * Shows a remotely addressed image on an Image component, using a shared loader's cache and event.
 * SetImageURL normalises the address and takes the sprite at once when the manager already has it.
 * Otherwise it subscribes to the manager's onImageLoaded event and marks the load as pending.
 * OnImageLoaded ignores other addresses, unsubscribes, and fetches the sprite from the offline
 * image store. OnEnable repeats SetImageURL while a load is pending.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Leaderboard
{
    [RequireComponent(typeof(Image))]
    public class ImageLoader : MonoBehaviour
    {
        [FormerlySerializedAs("profilepic")] [SerializeField] Image baseImage;
        [SerializeField] Sprite defaultImage;
        [SerializeField] UnityEvent onStartLoad;
        [SerializeField] UnityEvent onImageLoadded;
        /// <summary>
        /// Passed to the manager as a size limit; the two-argument SetImageURL overwrites it before
        /// loading.
        /// </summary>
        [SerializeField] int maxImageSize;

        private bool needToLoad;

        private string url;

        public Image Image => baseImage;

        public void SetImageURL(string url, int maxSize)
        {
            maxImageSize = maxSize;
            SetImageURL(url);
        }

        public void SetImageURL(string url)
        {
            // Blank input leaves the previous url, sprite and pending state unchanged.
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            // Addresses containing "https:" are kept whole; anything else is treated as relative,
            // e.g. "/img/a.png" becomes BaseUrl + "/img/a.png" once its leading slash is dropped.
            if (url.Contains("https:"))
            {
                this.url = url;
            }
            else
            {
                if (url[0] == '/')
                {
                    url = url.Substring(1, url.Length - 1);
                }

                this.url = API.SysalinAPI.BaseUrl + "/" + url;
            }

            if (Core.ImageLoadManager.Instance.TryGetSprite(this.url, out var sprite, maxImageSize))
            {
                baseImage.color = Color.white;
                baseImage.sprite = sprite;
                needToLoad = false;
                onImageLoadded?.Invoke();
            }
            else
            {
                // The handler is removed in OnImageLoaded once the matching address arrives, or in
                // OnDisable.
                Core.ImageLoadManager.Instance.onImageLoaded += OnImageLoaded;

                needToLoad = true;
            }
        }

        void OnImageLoaded(string address)
        {
            // The event fires for every loaded address, so only the one this loader asked for is
            // handled; a destroyed Image also ends handling.
            if (url != address || !baseImage)
            {
                return;
            }

            needToLoad = false;
            Core.ImageLoadManager.Instance.onImageLoaded -= OnImageLoaded;

            // If the store has no sprite, the loader is left unsubscribed with no pending load,
            // and whatever sprite was shown stays.
            if (!Offline.DbImageSaver.TryGetSprite(address, out var sprite))
            {
                return;
            }

            baseImage.color = Color.white;
            baseImage.sprite = sprite;
            onImageLoadded?.Invoke();
        }

        void OnEnable()
        {
            if (needToLoad)
            {
                SetImageURL(url);
            }
        }

        /// <summary>
        /// Unsubscribes and releases the cached image when hidden; OnEnable reloads it because it
        /// is marked as pending.
        /// </summary>
        void OnDisable()
        {
            Core.ImageLoadManager.Instance.onImageLoaded -= OnImageLoaded;
            Offline.DbImageSaver.TryUnloadImage(url);
            needToLoad = true;
        }

        public void SetDefaultImage()
        {
            baseImage.sprite = defaultImage;
        }

        public void SetDefaultImage(Sprite sprite)
        {
            defaultImage = sprite;
            baseImage.sprite = defaultImage;
        }
    }
}

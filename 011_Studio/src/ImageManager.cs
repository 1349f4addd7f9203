using System;
using BestHTTP;
using UnityEngine;

namespace Studio
{
    /// <summary>
    /// Fetches images by URL (album art of the studio's contents) as the bytes the server sends.
    /// </summary>
    public class ImageManager
    {
        private static ImageManager instance;

        /// <summary>
        /// The one manager, made on first use.
        /// </summary>
        public static ImageManager Instance => instance ?? (instance = new ImageManager());

        /// <summary>
        /// Downloads the image at the URL; the callback gets its bytes only when the download
        /// succeeded, so it never sees a failed or missing image.
        /// </summary>
        public void GetImageFromUrlAsByte(string url, Action<byte[]> onImageLoaded)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            Component_Commerce.WebRequest.GetRawData(HTTPMethods.Get, url, null, (bool success, byte[] data) =>
            {
                if (success && data != null && data.Length > 0)
                {
                    onImageLoaded?.Invoke(data);
                }
                else
                {
                    Debug.LogWarning("Image can not be downloaded: " + url);
                }
            });
        }
    }
}

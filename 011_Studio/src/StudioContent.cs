/*
 * Holds song metadata for a piece of content as TableField-marked fields, with album art kept as
 * raw bytes. Setting albumArtUrl starts an image fetch, and albumArt changes only when that
 * fetch's callback runs.
 */
using System;
using Component_Commerce;

namespace Studio
{
    /// <inheritdoc />
    [Serializable]
    public class StudioContent : Content
    {
        ///<inheritdoc />
        [TableField]
        public string musicDirector;

        ///<inheritdoc />
        [TableField]
        public string language;

        ///<inheritdoc />
        [TableField]
        public string lyricist;

        ///<inheritdoc />
        [TableField]
        public string movieName;

        ///<inheritdoc />
        [TableField]
        public string songName;
        
        ///<inheritdoc />
        [TableField]
        public byte[] albumArt;

        /// <inheritdoc />
        public string albumArtUrl
        {
            // Write-only property: it triggers the fetch and keeps no URL.
            set
            {
                ImageManager.Instance.GetImageFromUrlAsByte(value, (loadedImage) =>
                {
                    // The loaded image data is resized to 256 by 256 before being stored.
                    albumArt = Component_MnkEditor.TextureResizer.ResizeData(loadedImage, 256, 256, 95);
                });
            }
        }
    }
}

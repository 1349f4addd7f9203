/*
 * Descriptive fields of a song, stored as JSON. Every setter compares the new value with the old
 * one and raises Changed with a "metaData." name only when it differs. Clear resets all fields to
 * defaults without events. The version field is restamped with CurrentVersion on Clear and before
 * each save, so every written file carries it. The premium flag is stored as an int and exposed as
 * a bool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calrero.Data {
    [Serializable]
    public class SongMetaData : JsonData {
        public const string DefaultLanguage = "Hindi";
        /// <summary>
        /// Written into version by UpdateVersion; since FromJson clears first, a file without a
        /// version field loads with this value.
        /// </summary>
        private const string CurrentVersion = "3.2";
        private const string DefaultGenre = "Bollywood";

        [SerializeField]
        private string artist = string.Empty;

        /// <summary>
        /// Same value as DefaultGenre, as language is for DefaultLanguage, so a new object and a
        /// cleared one start alike.
        /// </summary>
        [SerializeField]
        private string genre = "Bollywood";

        /// <summary>
        /// Serialized int behind IsPremium; only 1 reads as true, so any other stored value such as
        /// 2 reads as false.
        /// </summary>
        [SerializeField]
        private int flg_premium;

        [SerializeField]
        private string language = "Hindi";

        [SerializeField]
        private string lyricist = string.Empty;

        [SerializeField]
        private string movieName = string.Empty;

        [SerializeField]
        private string musicDirector = string.Empty;

        [SerializeField]
        private string producerName = string.Empty;

        [SerializeField]
        private string songName = string.Empty;

        [SerializeField]
        private List<string> tags = new List<string>();

        [SerializeField]
        private string version = CurrentVersion;

        [SerializeField]
        private string year = string.Empty;

        public event Action<string> Changed;

        public string Artist {
            get { return artist; }
            set {
                if (artist == value)
                    return;

                artist = value;
                OnChanged("metaData.artist.set");
            }
        }

        public string Genre {
            get { return genre; }
            set {
                if (genre == value)
                    return;

                genre = value;
                OnChanged("metaData.genre.set");
            }
        }

        public bool IsPremium {
            get { return flg_premium == 1; }
            set {
                // The bool is mapped to 1 or 0 before the comparison, so setting true on a stored
                // 1 raises nothing.
                var tmp = value ? 1 : 0;
                if (flg_premium == tmp)
                    return;

                flg_premium = tmp;
                OnChanged("metaData.flg_premium.set");
            }
        }

        public string Language {
            get { return language; }
            set {
                if (language == value)
                    return;

                language = value;
                OnChanged("metaData.language.set");
            }
        }

        public string Lyricist {
            get { return lyricist; }
            set {
                if (lyricist == value)
                    return;

                lyricist = value;
                OnChanged("metaData.lyricist.set");
            }
        }

        public string MovieName {
            get { return movieName; }
            set {
                if (movieName == value)
                    return;

                movieName = value;
                OnChanged("metaData.movieName.set");
            }
        }

        public string MusicDirector {
            get { return musicDirector; }
            set {
                if (musicDirector == value)
                    return;

                musicDirector = value;
                OnChanged("metaData.musicDirector.set");
            }
        }

        public string ProducerName {
            get { return producerName; }
            set {
                if (producerName == value)
                    return;

                producerName = value;
                OnChanged("metaData.producerName.set");
            }
        }

        public string SongName {
            get { return songName; }
            set {
                if (songName == value)
                    return;

                songName = value;
                OnChanged("metaData.songName.set");
            }
        }

        /// <summary>
        /// A read-only view for callers; tags change only through SetTags.
        /// </summary>
        public IEnumerable<string> Tags {
            get { return tags; }
        }

        public string Version {
            get { return version; }
            // BeforeSave overwrites version with CurrentVersion, so a different value set here
            // does not reach ToJson output.
            set {
                if (version == value)
                    return;

                version = value;
                OnChanged("metaData.version.set");
            }
        }

        public string Year {
            get { return year; }
            set {
                if (year == value)
                    return;

                year = value;
                OnChanged("metaData.year.set");
            }
        }

        /// <summary>
        /// Assigns fields directly, so no per-field events are raised; the version is restamped
        /// too.
        /// </summary>
        public override void Clear() {
            UpdateVersion();
            songName = string.Empty;
            lyricist = string.Empty;
            artist = string.Empty;
            musicDirector = string.Empty;
            movieName = string.Empty;
            year = string.Empty;
            language = DefaultLanguage;
            producerName = string.Empty;
            genre = DefaultGenre;
            flg_premium = 0;
            tags.Clear();
        }

        /// <summary>
        /// Replaces all tags and raises the event even when the new tags equal the old ones.
        /// </summary>
        public void SetTags(IEnumerable<string> values) {
            tags.Clear();
            tags.AddRange(values);
            OnChanged("metaData.tags.set");
        }

        protected override void BeforeSave() {
            UpdateVersion();
        }

        /// <summary>
        /// Unlike SongData there is no suppression flag; events always reach the handler.
        /// </summary>
        private void OnChanged(string name) {
            var handler = Changed;
            if (handler != null)
                handler(name);
        }

        /// <summary>
        /// Assigns the field directly, not through Version, so Clear and saving stay silent.
        /// </summary>
        private void UpdateVersion() {
            version = CurrentVersion;
        }
    }
}

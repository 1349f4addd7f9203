using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mnk.SongPackage {
    /// <summary>
    /// Validator settings, kept as a serialized field of the editor so they can be set in the
    /// Inspector; hosts change IsArtworkMandatory at run time.
    /// </summary>
    [Serializable]
    public class SongPackageValidatorConfig {
        /// <summary>
        /// The studio's server needs a song name and a music director to register a song, and the
        /// language and genre pick the lists the song is shown in.
        /// </summary>
        private static readonly string[] DefaultRequiredMetaData = { "songName", "musicDirector", "language", "genre" };

        [SerializeField]
        private bool isArtworkMandatory;

        /// <summary>
        /// info.json keys of the song details that must not be blank.
        /// </summary>
        [SerializeField]
        private List<string> requiredMetaData = new List<string>();

        public bool IsArtworkMandatory {
            get { return isArtworkMandatory; }
            set { isArtworkMandatory = value; }
        }

        public IEnumerable<string> RequiredMetaData {
            get { return requiredMetaData; }
        }

        /// <summary>
        /// A list left empty in the Inspector gets the default required song details.
        /// </summary>
        public void Initialize() {
            if (requiredMetaData.Count == 0)
                requiredMetaData.AddRange(DefaultRequiredMetaData);
        }
    }
}

/*
 * Checks a song package and returns its findings as levelled messages, each tagged with the area
 * it concerns. The metadata, artwork, MIDI and MusicXML part checks run in that order and only add
 * to the shared list. Errors make the package invalid and warnings don't. The config decides which
 * text details are required and whether missing artwork is an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Calrero.Data;
using Component_SongPlayer;

namespace Mnk.SongPackage {
    /// <summary>
    /// Checks that a song package holds what the player and the studio need: the required song
    /// details, the artwork when it is mandatory, the MIDI, notation channels and MusicXML
    /// assignments that point at parts of song.xml.
    /// </summary>
    public static class SongPackageValidator {
        /// <summary>
        /// For callers that need only the verdict, so the findings are discarded.
        /// </summary>
        public static bool Validate(Calrero.Data.SongPackage songPackage, SongPackageValidatorConfig config) {
            bool isValid;
            Validate(songPackage, config, out isValid);
            return isValid;
        }

        /// <summary>
        /// Lists the findings in the order of the editor's tabs; the package is valid when none of
        /// them is an Error.
        /// </summary>
        public static List<SongPackageValidationResult> Validate(Calrero.Data.SongPackage songPackage, SongPackageValidatorConfig config, out bool isValid) {
            var results = new List<SongPackageValidationResult>();

            ValidateMetaData(songPackage.MetaData, config, results);

            // A null or empty cover counts as missing, and its level follows IsArtworkMandatory.
            if (songPackage.CoverBytes == null || songPackage.CoverBytes.Length == 0) {
                results.Add(new SongPackageValidationResult(
                    config.IsArtworkMandatory ? ValidationLevel.Error : ValidationLevel.Warning,
                    "Artwork",
                    "The song has no artwork. Import a JPG or PNG image in the song details."));
            }

            // At most one MIDI-related finding comes out. The file is parsed only when present,
            // and the channel count is checked only when the parse succeeded.
            if (songPackage.MidiBytes == null || songPackage.MidiBytes.Length == 0) {
                results.Add(new SongPackageValidationResult(ValidationLevel.Error, "MIDI",
                    "The song has no MIDI file. Import one in the MIDI tab."));
            } else if (!IsReadableMidi(songPackage.MidiBytes)) {
                results.Add(new SongPackageValidationResult(ValidationLevel.Error, "MIDI",
                    "The MIDI file could not be read. Import a standard MIDI file in the MIDI tab."));
            } else if (songPackage.SongData.ChannelsCount == 0) {
                results.Add(new SongPackageValidationResult(ValidationLevel.Error, "Notation",
                    "No channel has a notation. Choose the notation of at least one channel in the MIDI tab."));
            }

            // Runs whatever the MIDI result, so part mismatches are listed next to MIDI errors.
            ValidateMusicXml(songPackage, results);

            // An empty list, or one with warnings only, is valid.
            isValid = results.All(r => r.Level != ValidationLevel.Error);
            return results;
        }

        /// <summary>
        /// A key not listed here is shown as it is, so it still appears in its message.
        /// </summary>
        private static string GetMetaDataLabel(string key) {
            switch (key) {
                case "songName":
                    return "Song name";
                case "artist":
                    return "Singer";
                case "lyricist":
                    return "Lyricist";
                case "musicDirector":
                    return "Music director";
                case "movieName":
                    return "Movie";
                case "year":
                    return "Year";
                case "producerName":
                    return "Producer";
                case "genre":
                    return "Genre";
                case "language":
                    return "Language";
                default:
                    return key;
            }
        }

        /// <summary>
        /// The value stored under an info.json key; null for a key that is not a text detail.
        /// </summary>
        private static string GetMetaDataValue(SongMetaData metaData, string key) {
            // ValidateMetaData treats null as missing, so a required key not listed here always
            // produces an error.
            switch (key) {
                case "songName":
                    return metaData.SongName;
                case "artist":
                    return metaData.Artist;
                case "lyricist":
                    return metaData.Lyricist;
                case "musicDirector":
                    return metaData.MusicDirector;
                case "movieName":
                    return metaData.MovieName;
                case "year":
                    return metaData.Year;
                case "producerName":
                    return metaData.ProducerName;
                case "genre":
                    return metaData.Genre;
                case "language":
                    return metaData.Language;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Parses the bytes and discards the song, and any exception means unreadable.
        /// </summary>
        private static bool IsReadableMidi(byte[] bytes) {
            try {
                Song.FromData(bytes, null);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        private static void ValidateMetaData(SongMetaData metaData, SongPackageValidatorConfig config, List<SongPackageValidationResult> results) {
            foreach (var key in config.RequiredMetaData) {
                if (!string.IsNullOrWhiteSpace(GetMetaDataValue(metaData, key)))
                    continue;

                // The message uses the label in lower case: "Song name" gives "The song name is
                // missing. Fill it in the song details."
                var label = GetMetaDataLabel(key);
                results.Add(new SongPackageValidationResult(ValidationLevel.Error, label,
                    "The " + label.ToLowerInvariant() + " is missing. Fill it in the song details."));
            }
        }

        /// <summary>
        /// Part numbers are 1-based positions in song.xml's part-list, as the player reads them.
        /// </summary>
        private static void ValidateMusicXml(Calrero.Data.SongPackage songPackage, List<SongPackageValidationResult> results) {
            // Stays 0 when there is no MusicXML text, which makes any part assignment an error.
            var partCount = 0;

            if (!string.IsNullOrEmpty(songPackage.MusicXmlText)) {
                try {
                    // Counts the score-part entries in the root's part-list, and no part-list
                    // means 0 parts.
                    var partList = XDocument.Parse(songPackage.MusicXmlText).Root.Element("part-list");
                    partCount = partList == null ? 0 : partList.Elements("score-part").Count();
                } catch (Exception e) {
                    results.Add(new SongPackageValidationResult(ValidationLevel.Error, "MusicXML",
                        "The MusicXML file could not be read: " + e.Message));
                    // An unreadable file gives this single error, and the assignments are not
                    // checked against it.
                    return;
                }
            }

            foreach (var assignment in songPackage.SongData.MusicXml) {
                // Score parts are checked before tab parts. With 3 parts, part 4 gives "Channel 2
                // is assigned to part 4, but the MusicXML file has 3 parts."
                foreach (var part in assignment.Score.Concat(assignment.Tab)) {
                    if (part >= 1 && part <= partCount)
                        continue;

                    results.Add(new SongPackageValidationResult(ValidationLevel.Error, "MusicXML",
                        partCount == 0
                            ? "Channel " + assignment.ChannelNumber + " is assigned to a MusicXML part, but the song has no MusicXML parts."
                            : "Channel " + assignment.ChannelNumber + " is assigned to part " + part + ", but the MusicXML file has " + partCount + " parts."));
                    // One finding per channel assignment, so its later bad parts are not reported.
                    break;
                }
            }
        }
    }
}

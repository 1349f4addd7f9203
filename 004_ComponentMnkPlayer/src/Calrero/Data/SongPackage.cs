/*
 * Bundles one song as a zip archive: metadata and song settings as JSON, chords and lyrics as CSV,
 * plus raw MIDI bytes, MusicXML text, a readme and a cover image. Instances come only from Create,
 * which starts with default contents, or from Open, which loads each entry from an IZipReader. The
 * constructor forwards the four child objects' Changed events into this class's own Changed, and
 * the file properties raise "files." events themselves. Save writes every piece that is present
 * under fixed entry names.
 */
using System;
using System.Collections.Generic;

namespace Calrero.Data {
    public class SongPackage {
        /// <summary>
        /// Entry names inside the archive.
        /// </summary>
        private const string ChordsPath = "chords.csv";
        private const string CoverPath = "cover.jpg";
        private const string LyricsPath = "lyrics.csv";
        private const string MetaDataPath = "info.json";
        private const string MusicXmlPath = "song.xml";
        private const string ReadmePath = "readme.txt";
        private const string SongDataPath = "song.json";
        private const string SongPath = "song.mid";

        public readonly ChordsData Chords = new ChordsData();
        public readonly LyricsData Lyrics = new LyricsData();
        public readonly SongMetaData MetaData = new SongMetaData();
        public readonly SongData SongData = new SongData();

        /// <summary>
        /// Null means the package has no cover; the same holds for the MIDI, MusicXML and readme
        /// fields.
        /// </summary>
        private byte[] coverBytes;

        private byte[] midiBytes;
        private string musicXmlText;
        private string readmeText;

        /// <summary>
        /// Subscribes to every child so any child edit comes out through this object's Changed.
        /// </summary>
        private SongPackage() {
            MetaData.Changed += OnChanged;
            SongData.Changed += OnChanged;
            Chords.Changed += OnChanged;
            Lyrics.Changed += OnChanged;
        }

        public event Action<string> Changed;

        public byte[] CoverBytes {
            get { return coverBytes; }
            set {
                // Arrays are compared by reference, so a new array with the same bytes still
                // raises the event.
                if (coverBytes == value)
                    return;

                coverBytes = value;
                OnChanged("files.coverBytes.set");
            }
        }

        public byte[] MidiBytes {
            get { return midiBytes; }
            set {
                if (midiBytes == value)
                    return;

                midiBytes = value;
                OnChanged("files.midiBytes.set");
            }
        }

        public string MusicXmlText {
            get { return musicXmlText; }
            set {
                if (musicXmlText == value)
                    return;

                musicXmlText = value;
                OnChanged("files.musicXmlText.set");
            }
        }

        public string ReadmeText {
            get { return readmeText; }
            set {
                if (readmeText == value)
                    return;

                readmeText = value;
                OnChanged("files.readmeText.set");
            }
        }

        public static SongPackage Create() {
            // Clear sets the metadata defaults and current version and empties the song lists,
            // without raising events.
            var package = new SongPackage();
            package.SongData.Clear();
            package.MetaData.Clear();
            return package;
        }

        public static SongPackage Open(IZipReader zip) {
            // The CSV loads inside Load raise events, but no outside handler can be attached yet,
            // so nobody sees them.
            var package = new SongPackage();
            package.Load(zip);

            return package;
        }

        /// <summary>
        /// Accepts any object and ignores it unless it is a string-keyed dictionary. Each known key
        /// is cast and assigned through the setter, so a changed value raises its event and a value
        /// of the wrong type throws an invalid cast. "albumArt" fills the cover bytes.
        /// </summary>
        public void InitializeSongPackageMetaData(object parameters) {
            var dictionary = parameters as Dictionary<string, object>;
            if (dictionary == null)
                return;

            if (dictionary.ContainsKey("musicDirector")) {
                MetaData.MusicDirector = (string)dictionary["musicDirector"];
            }
            if (dictionary.ContainsKey("songName")) {
                MetaData.SongName = (string)dictionary["songName"];
            }
            if (dictionary.ContainsKey("lyricist")) {
                MetaData.Lyricist = (string)dictionary["lyricist"];
            }
            if (dictionary.ContainsKey("movieName")) {
                MetaData.MovieName = (string)dictionary["movieName"];
            }
            if (dictionary.ContainsKey("language")) {
                MetaData.Language = (string)dictionary["language"];
            }
            if (dictionary.ContainsKey("albumArt")) {
                CoverBytes = (byte[])dictionary["albumArt"];
            }
            if (dictionary.ContainsKey("artist")) {
                MetaData.Artist = (string)dictionary["artist"];
            }
            if (dictionary.ContainsKey("year")) {
                MetaData.Year = (string)dictionary["year"];
            }
            if (dictionary.ContainsKey("producerName")) {
                MetaData.ProducerName = (string)dictionary["producerName"];
            }
            if (dictionary.ContainsKey("genre")) {
                MetaData.Genre = (string)dictionary["genre"];
            }
        }

        public void Save(IZipWriter zip) {
            // The two JSON entries are always written; ToJson first runs each BeforeSave, which
            // stamps the version and sorts the channels.
            zip.AddText(MetaDataPath, MetaData.ToJson());
            zip.AddText(SongDataPath, SongData.ToJson());

            if (MidiBytes != null) {
                zip.AddBytes(SongPath, MidiBytes);
            }

            if (!string.IsNullOrEmpty(MusicXmlText)) {
                zip.AddText(MusicXmlPath, MusicXmlText);
            }

            if (!string.IsNullOrEmpty(ReadmeText)) {
                zip.AddText(ReadmePath, ReadmeText);
            }

            if (CoverBytes != null) {
                zip.AddBytes(CoverPath, CoverBytes);
            }

            // Skipped when the text is only whitespace; for example two empty rows give "\n\n",
            // which trims to nothing.
            if (Chords.LineCount > 0) {
                var text = Chords.ToCsv();
                if (!string.IsNullOrEmpty(text.Trim())) {
                    zip.AddText(ChordsPath, text);
                }
            }

            if (Lyrics.LineCount > 0) {
                var text = Lyrics.ToCsv();
                if (!string.IsNullOrEmpty(text.Trim())) {
                    zip.AddText(LyricsPath, text);
                }
            }
        }

        /// <summary>
        /// A missing entry gives null: the JSON and CSV objects then clear to their empty defaults,
        /// and the file fields become null. Fields are set directly, so no "files." events are
        /// raised.
        /// </summary>
        private void Load(IZipReader zip) {
            MetaData.FromJson(zip.Contains(MetaDataPath) ? zip.GetText(MetaDataPath) : null);
            SongData.FromJson(zip.Contains(SongDataPath) ? zip.GetText(SongDataPath) : null);
            coverBytes = zip.Contains(CoverPath) ? zip.GetBytes(CoverPath) : null;
            midiBytes = zip.Contains(SongPath) ? zip.GetBytes(SongPath) : null;
            musicXmlText = zip.Contains(MusicXmlPath) ? zip.GetText(MusicXmlPath) : null;
            readmeText = zip.Contains(ReadmePath) ? zip.GetText(ReadmePath) : null;
            Chords.FromCsv(zip.Contains(ChordsPath) ? zip.GetText(ChordsPath) : null);
            Lyrics.FromCsv(zip.Contains(LyricsPath) ? zip.GetText(LyricsPath) : null);
        }

        private void OnChanged(string name) {
            var handler = Changed;
            if (handler != null)
                handler(name);
        }
    }
}

/*
 * Holds the dialog titles, messages and button labels for the editor. Fixed strings are public
 * constants. Four helpers build text from private templates: one fills positional format slots,
 * and three replace a [content] placeholder.
 */
namespace Component_MnkEditor
{
    public static class StringTable
    {
        public const string ChangeOctaveTitle = "Change Octave";
        public const string CreateNewButton = "CREATE NEW";
        public const string DeleteAllMessage = "Are you sure you want to delete this content?";
        public const string DeleteAllTitle = "Delete All";
        public const string DeleteArtworkMessage = "Are you sure you want to delete the current artwork?";
        public const string DeleteArtworkTitle = "Delete Artwork";
        public const string DeleteMidiMessage = "Are you sure you want to delete the current midi?";
        public const string DeleteMidiTitle = "Delete Midi";
        public const string DeleteMusicXmlMessage = "Are you sure you want to delete this MusicXML file?";
        public const string DeleteMusicXmlTitle = "Delete MusicXML";
        public const string DownloadButtonFile = "Download";
        public const string ExportButtonFile = "Export";
        public const string ExportMidiEventsMessage = "Where would you like to save the midi events log file?";
        public const string ExportMidiEventsTitle = "Export Midi Events Log";
        public const string ExportMidiMessage = "Where would you like to save the song's midi file?";
        public const string ExportMidiTitle = "Export Midi";
        public const string ExportMusicXmlMessage = "Where would you like to save this song's MusicXML file?";
        public const string ExportMusicXmlTitle = "Export MusicXML";
        public const string GetTemplateMessage = "Where would you like to save the midi template file?";
        public const string GetTemplateTitle = "Get Template";
        public const string ImportArtworkTitle = "Import Artwork";
        public const string ImportButton = "IMPORT";
        public const string ImportButtonFile = "Import";
        public const string ImportLyricsMessage = "Do you want to import the lyrics from the MIDI file or create new lyrics?";
        public const string ImportLyricsTitle = "Import Lyrics";
        public const string ImportMidiTitle = "Import Midi";
        public const string ImportMusicXmlTitle = "Import MusicXML";
        public const string NoButton = "NO";
        public const string SaveRecordingTitle = "Save Recording";
        public const string YesButton = "YES";
        /// <summary>
        /// Slot 0 receives the channel number and slot 1 the word up or down.
        /// </summary>
        private const string ChangeOctaveMessageTemplate = "Do you want to move all notes on channel {0} {1} one octave? This will change the actual notes on the MIDI file so be careful not to move notes beyond the valid range or you'll lose information.";
        /// <summary>
        /// The [content] marker is a literal substring swapped by Replace, not a string.Format
        /// slot, so content containing braces needs no escaping.
        /// </summary>
        private const string ExportContentMessageTemplate = "Where would you like to save the exported [content]?";
        private const string ExportContentTitleTemplate = "Export [content]";
        private const string ImportContentTitleTemplate = "Import [content]";

        /// <summary>
        /// For example, channel 3 with up false yields a message asking to move all notes on
        /// channel 3 down one octave.
        /// </summary>
        public static string ChangeOctaveMessage(int channel, bool up)
        {
            return string.Format(ChangeOctaveMessageTemplate, channel, up ? "up" : "down");
        }

        /// <summary>
        /// Replace substitutes every occurrence of the marker. For example, content "lyrics" gives
        /// "Where would you like to save the exported lyrics?".
        /// </summary>
        public static string ExportContentMessage(string content)
        {
            return ExportContentMessageTemplate.Replace("[content]", content);
        }

        /// <summary>
        /// For example, "Lyrics" becomes "Export Lyrics".
        /// </summary>
        public static string ExportContentTitle(string content)
        {
            return ExportContentTitleTemplate.Replace("[content]", content);
        }

        /// <summary>
        /// Uses the same substitution as the export title, giving for example "Import Lyrics".
        /// </summary>
        public static string ImportContentTitle(string content)
        {
            return ImportContentTitleTemplate.Replace("[content]", content);
        }
    }
}

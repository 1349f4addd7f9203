using System;

namespace Component_DorderiaPlayer {
    /// <summary>
    /// Events related to the Component_DorderiaPlayer.PlaybackView and its popups.
    /// </summary>
    public static class PlaybackEvents {
        /// <summary>
        /// Value pair used as the payload of events that carry two values.
        /// </summary>
        public struct Pair<TA, TB> {
            public TA A;
            public TB B;

            public override string ToString()
            {
                // Formats the pair as "A, B".
                return A + ", " + B;
            }
        }

        /// <summary>
        /// Payload type is given per entry. Listeners cast the object argument to that type, so
        /// changing a payload means updating every listener.
        /// </summary>
        public enum Events {
            // Calrero Player events:
            SongLoaded,         // int: the number of measures in the song.
            PlaybackState,      // Pair<bool, int>: True = Started Playing, False = Stopped/Paused.
            Seek,               // int: the new position.
            PlaybackLooped,     // No args.
            LoopMode,           // PlaybackView.LoopMode: Off, Selection or All.
            LoopRange,          // Pair<int, int>: start measure, end measure.
            Transpose,          // int: number of semitones transpose
            Speed,              // Pair<float, float>: the speed multiplier from 25% to 150%, and the resulting tempo.
            Metronome,          // bool: whether the metronome is on.
            Zoom,
            Channel,            // int: the selected channel number.
            Mode,               // PlaybackView.Mode: Score, Tab or Lyrics.
            VolumePopup,
            Volume,
            Mute,
            Solo,
            SettingsPopup,      // bool: When the settings popup is opened or closed.
            NotationStyle,      // SettingsPopup.NotationStyle: Indian, Western or None.
            AutoHide,           // bool: True = Auto hide the interface, False = the interface stays visible.
            HelpPopup,
            SongInfoPopup,      // bool: When the song info popup is opened or closed.
            InfoPopup,          // bool: When the info popup is opened or closed.

            // Calrero Karaoke events:
            KaraokeMode,
            KaraokePlaybackState,
            KaraokeSeek,
            KaraokeRecord,
            KaraokeVolume,
            KaraokePan,
            KaraokeNudge,
            KaraokeReverb,
            KaraokeShare,
            KaraokeHelpPopup,
        }

        /// <summary>
        /// Static and process-wide. Subscribers must unsubscribe, or they stay referenced.
        /// </summary>
        public static event Action<Events, object> Event;

        /// <summary>
        /// Does nothing when there are no subscribers. value defaults to null for events with no
        /// payload.
        /// </summary>
        public static void Trigger(Events type, object value = null) {
            if (Event != null) {
                Event(type, value);
            }
        }
    }
}

/*
 * Song settings saved as JSON: a list of channels, each with a channel number, notation kind,
 * label and tab transpose; per-channel lists of MusicXML part numbers for score and tab; and two
 * display flags. Every change goes through a method that raises Changed with a dotted name. The
 * nested types have no link back to their owner, so each of their setters takes the owning
 * SongData and calls its private OnChanged. The extension class finds, creates and removes
 * assignments by channel number. Before saving, channels are sorted by notation rank and then by
 * channel number, with no event raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Calrero.Data {
    [Serializable]
    public class SongData : JsonData {


        /// <summary>
        /// Setters raise the owner's event only when the value actually changes.
        /// </summary>
        [Serializable]
        public class Channel {
            [SerializeField]
            private int channel;

            [SerializeField]
            private string label;

            [SerializeField]
            private string notation;

            [SerializeField]
            private int tabTranspose;

            public Channel(int channel = 0, string notation = "", int transpose = 0, string label = null) {
                this.channel = channel;
                this.notation = notation;
                this.tabTranspose = transpose;
                this.label = label;
            }

            public int ChannelNumber {
                get { return channel; }
            }

            public string Label {
                get { return label; }
            }

            public string Notation {
                get { return notation; }
            }

            public int TabTranspose {
                get { return tabTranspose; }
            }

            /// <summary>
            /// Returns a new instance with the same four values, so later setter calls on the copy
            /// leave the source alone.
            /// </summary>
            public Channel Clone() {
                return new Channel(channel, notation, tabTranspose, label);
            }

            public void SetLabel(SongData songData, string value) {
                if (label == value)
                    return;

                label = value;
                songData.OnChanged("notation.channel.label.set");
            }

            public void SetNotation(SongData songData, string value) {
                if (notation == value)
                    return;

                notation = value;
                songData.OnChanged("notation.channel.notation.set");
            }

            public void SetTabTranspose(SongData songData, int value) {
                if (tabTranspose == value)
                    return;

                tabTranspose = value;
                songData.OnChanged("notation.channel.tabTranspose.set");
            }
        }

        [Serializable]
        public class MusicXmlAssignment {
            [SerializeField]
            private int channel;

            [SerializeField]
            private List<int> score = new List<int>();

            [SerializeField]
            private List<int> tab = new List<int>();

            public MusicXmlAssignment(int channel = 0) {
                this.channel = channel;
            }

            public int ChannelNumber {
                get { return channel; }
            }

            public IEnumerable<int> Score {
                get { return score; }
            }

            public int ScoreCount {
                get { return score.Count; }
            }

            public IEnumerable<int> Tab {
                get { return tab; }
            }

            public int TabCount {
                get { return tab.Count; }
            }

            public void ScoreAdd(SongData songData, int part) {
                score.Add(part);
                songData.OnChanged("notation.musicXml.score.add");
            }

            public void ScoreClear(SongData songData) {
                score.Clear();
                songData.OnChanged("notation.musicXml.score.clear");
            }

            public void TabAdd(SongData songData, int part) {
                tab.Add(part);
                songData.OnChanged("notation.musicXml.tab.add");
            }

            public void TabClear(SongData songData) {
                tab.Clear();
                songData.OnChanged("notation.musicXml.tab.add");
            }
        }

        [SerializeField]
        private List<Channel> channels = new List<Channel>();

        [SerializeField]
        private List<MusicXmlAssignment> musicXml = new List<MusicXmlAssignment>();

        [SerializeField]
        private bool hideKeyName;

        /// <summary>
        /// Not serialized; it is set only while BeforeSave sorts, so saving does not report a
        /// change.
        /// </summary>
        private bool ignoreChanges;

        [SerializeField]
        private bool preferScore;

        public event Action<string> Changed;

        /// <summary>
        /// These are shared static instances, and Channel setters change an instance in place;
        /// Clone returns a separate copy.
        /// </summary>
        public static readonly Channel[] DefaultChannels = {
            new Channel(4, "Voice"), // Voice
            new Channel(1, "Guitar"),
            new Channel(2, "Bass")
        };

        public static readonly Channel DrumsChannel = new Channel(10, "Drums"); // Drums	

        public IEnumerable<Channel> Channels {
            get { return channels; }
        }

        public int ChannelsCount {
            get { return channels.Count; }
        }

        public bool HideKeyName {
            get { return hideKeyName; }
            set {
                if (hideKeyName == value)
                    return;

                hideKeyName = value;
                OnChanged("notation.hideKeyName.set");
            }
        }

        public IEnumerable<MusicXmlAssignment> MusicXml {
            get { return musicXml; }
        }

        public bool PreferScore {
            get { return preferScore; }
            set {
                if (preferScore == value)
                    return;

                preferScore = value;
                OnChanged("notation.preferScore.set");
            }
        }

        /// <summary>
        /// Sort rank by notation kind. Any unlisted notation gets 7, the same rank as "Keys", so it
        /// sorts next to Keys by channel number.
        /// </summary>
        public static int GetNotationOrder(string notation) {
            switch (notation) {
                case "Voice":
                    return 0;
                case "VoiceS":
                    return 1;
                case "VoiceA":
                    return 2;
                case "VoiceT":
                    return 3;
                case "VoiceB":
                    return 4;
                case "Guitar":
                    return 5;
                case "Bass":
                    return 6;
                case "Keys":
                    return 7;
                case "Drums":
                    return 8;
                default:
                    return 7;
            }
        }

        public void ChannelsAdd(Channel item) {
            channels.Add(item);
            OnChanged("notation.channels.add");
        }

        /// <summary>
        /// Returns null when no channel matches.
        /// </summary>
        public Channel ChannelsFind(Predicate<Channel> match) {
            return channels.Find(match);
        }

        public void ChannelsRemoveAll(Predicate<Channel> match) {
            // The event fires only when at least one channel was removed.
            if (channels.RemoveAll(match) > 0)
                OnChanged("notation.channels.removeAll");
        }

        /// <summary>
        /// Empties both lists and raises no event; the flags keep their values until FromJson
        /// overwrites them.
        /// </summary>
        public override void Clear() {
            channels.Clear();
            musicXml.Clear();
        }

        /// <summary>
        /// Keeps only channels and assignments whose number is in the given set; each list raises
        /// its own event, and only if something was removed.
        /// </summary>
        public void ClearExcept(IEnumerable<int> exceptions) {
            var hash = new HashSet<int>(exceptions);
            if (channels.RemoveAll(c => !hash.Contains(c.ChannelNumber)) > 0)
                OnChanged("notation.channels.clearExcept");

            if (musicXml.RemoveAll(c => !hash.Contains(c.ChannelNumber)) > 0)
                OnChanged("notation.musicXml.clearExcept");
        }

        /// <summary>
        /// Channel 10 is the number used by DrumsChannel. True only when an assignment for it has
        /// at least one score part; tab parts do not count.
        /// </summary>
        public bool HasMusicXmlDrums() {
            return musicXml.Any(e => e.ChannelNumber == 10 && e.ScoreCount > 0);
        }

        public void MusicXmlAdd(MusicXmlAssignment item) {
            musicXml.Add(item);
            OnChanged("notation.musicXml.add");
        }

        public void MusicXmlRemove(MusicXmlAssignment entry) {
            // Removal matches by reference, and the event fires only if the entry was in the list.
            if (musicXml.Remove(entry))
                OnChanged("notation.musicXml.remove");
        }

        /// <summary>
        /// Raises the event even when the order did not change.
        /// </summary>
        public void Sort() {
            channels.Sort(Sorter);
            OnChanged("notation.channels.sort");
        }

        protected override void BeforeSave() {
            ignoreChanges = true;
            Sort();
            ignoreChanges = false;
        }

        /// <summary>
        /// Compares notation rank first and channel number second. For example, Guitar on channel 1
        /// against Voice on channel 4 gives ranks 5 and 0, so Voice sorts first; two Guitar
        /// channels 2 and 1 tie on rank, so channel 1 sorts first.
        /// </summary>
        private static int Sorter(Channel x, Channel y) {
            var xGroup = GetNotationOrder(x.Notation);
            var yGroup = GetNotationOrder(y.Notation);
            return xGroup == yGroup ? x.ChannelNumber.CompareTo(y.ChannelNumber) : xGroup.CompareTo(yGroup);
        }

        private void OnChanged(string name) {
            if (ignoreChanges)
                return;
            var handler = Changed;
            if (handler != null)
                handler(name);
        }
    }

    public static class SongDataMusicXmlExtensions {
        /// <summary>
        /// Uses the first assignment for the channel, creating and adding one if none exists, then
        /// adds the part to the score or tab list unless it is already there. For example, adding
        /// part 2 to channel 1 twice changes nothing on the second call.
        /// </summary>
        public static void AddMusicXmlAssignment(this SongData songData, int channel, int part, bool score) {
            var assignment = songData.MusicXml.FirstOrDefault(a => a.ChannelNumber == channel);
            if (assignment == null) {
                assignment = new SongData.MusicXmlAssignment(channel);
                songData.MusicXmlAdd(assignment);
            }

            if (score) {
                if (!assignment.Score.Contains(part))
                    assignment.ScoreAdd(songData, part);
            } else if (!assignment.Tab.Contains(part))
                assignment.TabAdd(songData, part);
        }

        /// <summary>
        /// Empties one list, then removes the whole assignment once both lists are empty; a channel
        /// with no assignment is ignored.
        /// </summary>
        public static void ClearMusicXmlAssignments(this SongData songData, int channel, bool score) {
            var assignment = songData.MusicXml.FirstOrDefault(a => a.ChannelNumber == channel);
            if (assignment == null)
                return;

            if (score)
                assignment.ScoreClear(songData);
            else
                assignment.TabClear(songData);

            if (assignment.ScoreCount == 0 && assignment.TabCount == 0)
                songData.MusicXmlRemove(assignment);
        }

        /// <summary>
        /// Returns a copy of the chosen list, or null both when the channel has no assignment and
        /// when that list is empty, never an empty array.
        /// </summary>
        public static int[] GetMusicXmlAssignments(this SongData songData, int channel, bool score) {
            var assignment = songData.MusicXml.FirstOrDefault(a => a.ChannelNumber == channel);
            if (assignment != null) {
                if (score) {
                    if (assignment.ScoreCount > 0)
                        return assignment.Score.ToArray();
                } else if (assignment.TabCount > 0)
                    return assignment.Tab.ToArray();
            }
            return null;
        }
    }
}

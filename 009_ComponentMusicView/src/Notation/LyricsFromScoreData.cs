/*
 * Turns a score's per-measure lyric data into per-channel arrays of lyric entries, each placed by
 * a fraction of its measure, and serves them by channel and measure index. Add builds one list per
 * measure and stores it under the channel. It also records the first channel that actually had
 * lyrics, which GetDefault reads from. Get answers unknown channels and out-of-range measures with
 * a shared empty array, so callers always receive a list.
 */
using System.Collections.Generic;
using Component_Gakufu;

namespace Component_MusicView.Notation
{
    public class LyricsFromScoreData
    {
        /// <summary>
        /// One zero-length array shared by every miss in Get.
        /// </summary>
        private static readonly MusicNotationLyrics[] EmptyLyrics = new MusicNotationLyrics[0];
        private readonly Dictionary<int, List<MusicNotationLyrics>[]> lyrics = new Dictionary<int, List<MusicNotationLyrics>[]>();
        /// <summary>
        /// Stays -1 until a channel with lyrics is added; GetDefault then finds nothing and returns
        /// the empty array.
        /// </summary>
        private int firstChannel = -1;
        public int ChannelsCount { get { return lyrics.Count; } }
        public bool HasLyrics { get { return lyrics.Count > 0; } }

        public void Add(int channel, ScoreData scoreData)
        {
            // A score without lyrics is not registered at all, so it counts toward neither
            // ChannelsCount nor Contains, and cannot become the default channel.
            if (scoreData.Lyrics.IsEmpty)
            {
                return;
            }

            int totalMeasures = scoreData.Measures.Count;
            List<MusicNotationLyrics>[] lyricsInChannel = new List<MusicNotationLyrics>[totalMeasures];
            for (int j = 0; j < totalMeasures; j++)
            {
                MeasureData measureData = scoreData.Measures[j];
                List<MusicNotationLyrics> measureLyrics = new List<MusicNotationLyrics>();
                foreach (LyricsData.MeasureLyricData lyricData in scoreData.Lyrics.GetLyrics(j))
                {
                    // Displacement is the lyric's tick divided by the measure's HighestTick,
                    // giving its position within that measure.
                    measureLyrics.Add(new MusicNotationLyrics
                                      {
                                          Text = lyricData.Text, Displacement = lyricData.Tick / measureData.HighestTick
                                      });
                }

                lyricsInChannel[j] = measureLyrics;
            }

            // Adding the same channel again replaces its arrays; firstChannel is left unchanged.
            lyrics[channel] = lyricsInChannel;

            if (firstChannel == -1)
            {
                firstChannel = channel;
            }
        }

        public bool Contains(int track)
        {
            return lyrics.ContainsKey(track);
        }

        public IList<MusicNotationLyrics> Get(int channel, int measure)
        {
            if (!Contains(channel))
            {
                return EmptyLyrics;
            }

            if (measure < 0)
            {
                return EmptyLyrics;
            }

            List<MusicNotationLyrics>[] lyricsInTrack = lyrics[channel];
            if (measure >= lyricsInTrack.Length)
            {
                return EmptyLyrics;
            }

            return lyricsInTrack[measure];
        }

        public IList<MusicNotationLyrics> GetDefault(int measure)
        {
            return Get(firstChannel, measure);
        }
    }
}

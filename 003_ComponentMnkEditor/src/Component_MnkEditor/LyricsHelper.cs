/*
 * Builds a CSV of MIDI lyrics with one row per measure and beats columns. Each lyric's
 * displacement within its measure picks a column, words that land in the same column are joined by
 * spaces, and empty columns show a dash. The finished text arrives through the callback. The
 * callback gets null when the package has no MIDI bytes or when extraction yields no song or
 * notation.
 */
using System.Collections.Generic;
using Component_MnkPlayer;
using Component_MusicView.Notation;
using Calrero.Data;
using UnityEngine;
using Component_DorderiaPlayer;

namespace Component_MnkEditor
{
    public static class LyricsHelper
    {
        public static void GetLyricsCsv(SongPackage songPackage, int beats, System.Action<string> callback)
        {
            if (songPackage.MidiBytes == null)
            {
                callback(null);
                return;
            }

            PlaybackLoader.Extract(songPackage, (song, data, notation) =>
            {
                if (song == null || notation == null)
                {
                    callback(null);
                    return;
                }

                var csv = new CsvData();

                // One bucket per column, reused for every measure and cleared once that measure's
                // row is built.
                var values = new List<string>[beats];

                for (var i = 0; i < beats; i++)
                    values[i] = new List<string>();

                foreach (var measure in notation.Song.Measures)
                {
                    var lyrics = notation.GetMidiLyrics(-1, measure.MeasureNumber - 1);

                    foreach (var lyric in lyrics)
                    {
                        // Scales the displacement onto the column range, then clamps it to 0
                        // through beats-1. For example, with beats 4, a displacement of 0.5 gives
                        // RoundToInt(1.5), which is 2.
                        var index = Mathf.RoundToInt(lyric.Displacement * (beats - 1));

                        if (index < 0)
                            index = 0;

                        if (index >= (beats - 1))
                            index = beats - 1;

                        values[index].Add(lyric.Text);
                    }

                    var line = new List<string>();

                    for (var i = 0; i < beats; i++)
                    {
                        if (values[i].Count == 0)
                            line.Add("-");
                        else
                            line.Add(string.Join(" ", values[i].ToArray()));

                        values[i].Clear();
                    }

                    csv.AddLine(line);
                }

                callback(csv.ToCsv());
            });
        }
    }
}

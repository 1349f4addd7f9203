/*
 * Turns the cell grid loaded by the base CSV class into per-line lists of chord symbols styled for
 * display. After every load or clear, AfterLoad rebuilds Chords from Lines, passing each cell
 * through StyleChord until the line's first empty cell.
 */
using System.Collections.Generic;

namespace Calrero.Data {
    public class ChordsData : CsvData {
        public readonly List<List<string>> Chords = new List<List<string>>();

        protected override void AfterLoad() {
            Chords.Clear();

            foreach (var line in Lines) {
                var result = new List<string>();
                Chords.Add(result);

                foreach (var value in line) {
                    // A blank cell ends the line: any cells after it are dropped, so a row "C,,G"
                    // yields only C.
                    if (string.IsNullOrEmpty(value))
                        break;

                    var chord = StyleChord(value);
                    result.Add(chord);
                }
            }
        }

        /// <summary>
        /// Capitalises the first letter, then swaps text for music symbols in a fixed order; for
        /// example "f#m7" becomes "F#m7" and then "F♯m7", and "NC" becomes "N.C.".
        /// </summary>
        private static string StyleChord(string chord) {
            var c = chord.Length;
            if (c == 0)
                return chord;

            if (char.IsLower(chord[0]))
                chord = char.ToUpper(chord[0]) + chord.Substring(1, c - 1);
            chord = chord.Replace("Sus", "sus");
            chord = chord.Replace("maj", "M");
            chord = chord.Replace("aug", "+");
            chord = chord.Replace("dim", "°");
            chord = chord.Replace("#", "♯");
            chord = chord.Replace("b", "♭");

            if (chord == "NC")
                chord = "N.C.";

            return chord;
        }
    }
}

/*
 * After every load or clear, rebuilds Lyrics from the loaded CSV rows, copying each row's cells
 * unchanged up to its first empty cell.
 */
using System.Collections.Generic;

namespace Calrero.Data {
    public class LyricsData : CsvData {
        public readonly List<List<string>> Lyrics = new List<List<string>>();

        protected override void AfterLoad() {
            Lyrics.Clear();

            foreach (var line in Lines) {
                var result = new List<string>();
                Lyrics.Add(result);

                foreach (var value in line) {
                    if (string.IsNullOrEmpty(value))
                        break;

                    result.Add(value);
                }
            }
        }
    }
}

/*
 * Splits CSV text into lines and lines into cells. CRLF, CR and LF all end a line, and tab,
 * semicolon and pipe are treated like commas.
 */
using System;

namespace Calrero.Data {
    public static class CsvHelper {
        public static string[] GetColumns(string line) {
            line = line.Replace('\t', ',');
            line = line.Replace(';', ',');
            line = line.Replace('|', ',');
            return line.Split(',');
        }

        public static string[] GetLines(string csv) {
            // CRLF is replaced before a lone CR, so a CRLF pair gives one break, not two.
            csv = csv.Replace("\r\n", "\n");
            csv = csv.Replace("\r", "\n");
            return csv.Split('\n');
        }
    }
}

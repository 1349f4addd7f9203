/*
 * Holds a grid of text cells, as rows of string lists, that is loaded from and saved to
 * comma-separated text. FromCsv clears the grid, splits the text with CsvHelper into rows and
 * cells, raises Changed and then calls the AfterLoad hook. ToCsv calls the BeforeSave hook and
 * writes the rows back. Each edit method changes the grid in place and raises Changed with a
 * dotted name for the edit. Refresh round-trips the grid through text with those events
 * suppressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calrero.Data {
    public class CsvData {
        private readonly List<List<string>> lines = new List<List<string>>();

        /// <summary>
        /// True only while Refresh runs, so the round trip raises no Changed events.
        /// </summary>
        private bool ignoreChanges;

        public event Action<string> Changed;

        public int LineCount {
            get { return lines.Count; }
        }

        protected IEnumerable<List<string>> Lines {
            get { return lines; }
        }

        /// <summary>
        /// Row and column indexes are not checked here; an index out of range throws from the list
        /// itself.
        /// </summary>
        public void AddCell(int line, string value) {
            lines[line].Add(value);
            OnChanged("cell.add");
        }

        public void AddLine(List<string> values) {
            lines.Add(values);
            OnChanged("line.add");
        }

        public void Clear() {
            lines.Clear();
            OnChanged("lines.clear");
            // Subclasses rebuild their derived lists here, so after a clear they are empty too.
            AfterLoad();  
        }

        public int ColumnCount(int line) {
            return lines[line].Count;
        }

        public void FromCsv(string csv) {
            // The grid is cleared before the null check, so a null or blank text still drops the
            // old rows; those early returns skip "load.csv", but Clear has already run AfterLoad.
            Clear();

            if (csv == null)
                return;

            // Only the end is trimmed: leading blank lines are empty first measures.
            csv = csv.TrimEnd();
            if (string.IsNullOrEmpty(csv))
                return;

            try {
                foreach (var line in CsvHelper.GetLines(csv)) {
                    var items = new List<string>();
                    // The row is added before it is parsed, so a blank line becomes an empty row
                    // and later rows keep their line index.
                    lines.Add(items);

                    // Only the ends of the whole line are trimmed; spaces around a separator stay
                    // inside the cells.
                    var content = line.Trim();
                    if (!string.IsNullOrEmpty(content)) {
                        foreach (var token in CsvHelper.GetColumns(content))
                            items.Add(token ?? string.Empty);
                    }
                }
            } catch (Exception ex) {
                // Rows parsed before the failure are discarded, and "load.csv" and AfterLoad still
                // run on the empty grid.
                Clear();
                UnityEngine.Debug.LogError("Error loading csv file: " + ex.Message);
            }

            OnChanged("load.csv");
            AfterLoad();
        }

        public string GetCell(int line, int column) {
            return lines[line][column];
        }

        public IEnumerable<string> GetLine(int index) {
            return lines[index];
        }

        public void InsertCell(int line, int column, string value) {
            lines[line].Insert(column, value);
            OnChanged("cell.insert");
        }

        /// <summary>
        /// Serialises and reparses, so separators inside cells take effect; for example a row whose
        /// cells are "a" and "b;c" is written as "a,b;c" and reloads as three cells a, b and c.
        /// AfterLoad still rebuilds subclass data even though events are silenced.
        /// </summary>
        public void Refresh() {
            ignoreChanges = true;
            FromCsv(ToCsv());
            ignoreChanges = false;
        }

        public void RemoveCell(int line, int column) {
            lines[line].RemoveAt(column);
            OnChanged("cell.remove");
        }

        public void RemoveLine(int line) {
            lines.RemoveAt(line);
            OnChanged("line.remove");
        }

        public void SetCell(int line, int column, string value) {
            lines[line][column] = value;
            OnChanged("cell.set");
        }

        /// <summary>
        /// Cells are joined with commas and no quoting, and each row ends with "\n"; an empty row
        /// becomes a bare "\n".
        /// </summary>
        public string ToCsv() {
            BeforeSave();
            var sb = new StringBuilder();
            foreach (var line in lines)
                sb.Append(string.Join(",", line.ToArray()) + "\n");
            return sb.ToString();
        }

        protected virtual void AfterLoad() {
        }

        protected virtual void BeforeSave() {
        }

        private void OnChanged(string name) {
            if (ignoreChanges)
                return;
            // The handler is copied to a local before the null check, so it cannot become null
            // between the check and the call.
            var handler = Changed;
            if (handler != null)
                handler(name);
        }
    }
}

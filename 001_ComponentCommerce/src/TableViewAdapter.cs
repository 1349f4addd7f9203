/*
 * Base for adapters that describe a table's columns: it holds the sorted column, the
 * start-ordering flag and per-column visibility. Its virtual methods supply defaults for
 * subclasses to override: one column headed "header", a fixed 150-unit width, text not centred,
 * interactive rows and labels taken from ToString.
 */
using System.Collections.Generic;

namespace Component_Commerce
{
    public abstract class TableViewAdapter
    {
        protected int currentSortedColumn = 0;
        protected bool invertedSort = false;
        protected bool[] columnVisibility;

        protected TableViewAdapter(int columnCount)
        {
            // Every column starts visible; an index outside 0 to columnCount-1 makes the
            // visibility methods throw IndexOutOfRangeException.
            columnVisibility = new bool[columnCount];
            for (var i = 0; i < columnVisibility.Length; i++)
            {
                columnVisibility[i] = true;
            }
        }
        
        public void ToggleColumnVisibility (int column, bool isVisible) {
            columnVisibility[column] = isVisible;    
        }
        
        public bool IsColumnVisible (int column) {
            return columnVisibility[column];
        }

        public int GetCurrentSortedColumn () {
            return currentSortedColumn;
        }

        public void SetStartOrdering (bool inverted) {
            invertedSort = inverted;
        }
        
        public void SetCurrentSortedColumn(int column)
        {
            currentSortedColumn = column;
        }
        
        public virtual int GetColumnCount()
        {
            return 1;
        }

        public virtual string GetHeaderLabelForColumn(int column)
        {
            return "header";
        }

        public virtual bool GetIsSizeRelativeForColumn(int column)
        {
            return false;
        }

        public virtual float GetMinSizeForColumn(int column)
        {
            return 0f;
        }

        public virtual bool GetIsTextCenteredForColumn(int column)
        {
            return false;
        }

        public virtual string GetItemLabelForColumn(object value, int column)
        {
            // Throws NullReferenceException when value is null.
            return value.ToString();
        }

        public virtual bool GetShouldItemBeInteractive(object value)
        {
            return true;
        }

        public virtual float GetSizeForColumn(int column)
        {
            return 150f;
        }

        public virtual IEnumerable<object> GetSortedSourceForColumn(IEnumerable<object> input, int column, bool changedSorting)
        {
            // The default records the column as sorted and returns the input in its given order;
            // changedSorting is not used here.
            currentSortedColumn = column;
            
            return input;
        }
    }
}

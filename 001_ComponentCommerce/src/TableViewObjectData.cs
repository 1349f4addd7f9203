/*
 * Scroller entry data that carries the TableViewAdapter the table cells query for columns, labels,
 * sizes and interactivity.
 */
namespace Component_Commerce
{
    public class TableViewObjectData : ScrollObjectData
    {
        #region Script API

        public TableViewAdapter Adapter;

        #endregion
    }
}

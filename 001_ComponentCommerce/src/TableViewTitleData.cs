/*
 * This data carries the text shown by a TableViewTitle cell.
 */
namespace Component_Commerce
{
    public class TableViewTitleData : TableViewObjectData
    {
        public string title;
    }
}

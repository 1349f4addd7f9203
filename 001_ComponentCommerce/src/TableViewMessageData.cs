/*
 * This data carries the text shown by a TableViewMessage cell.
 */
namespace Component_Commerce
{
    public class TableViewMessageData : TableViewObjectData
    {
        public string message;
    }
}

/*
 * Header row data, whose onClicked becomes the header's only Clicked handler.
 */
using System;

namespace Component_Commerce
{
    public class TableViewHeaderData : TableViewObjectData
    {
        public Action<int> onClicked;
    }
}

/*
 * A title cell. It writes the entry's title into the first Text found on the cell, searching the
 * cell's own object and then its children.
 */
using UnityEngine.UI;

namespace Component_Commerce
{
    public class TableViewTitle : ScrollObject
    {
        #region Script API

        public override void SetData(ScrollObjectData tableViewData)
        {
            TableViewTitleData tableTitle = tableViewData as TableViewTitleData;

            GetComponentInChildren<Text>().text = tableTitle.title;
        }
        #endregion
    }
}

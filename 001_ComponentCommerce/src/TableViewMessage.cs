/*
 * A message cell. It writes the entry's message into the Text component on its own object, and the
 * direct cast throws if the entry is not TableViewMessageData.
 */
using UnityEngine.UI;

namespace Component_Commerce
{
    public class TableViewMessage : ScrollObject
    {
        #region Script API
        
        public override void SetData(ScrollObjectData tableViewData)
        {
            TableViewMessageData tableTitle = (TableViewMessageData)tableViewData;

            GetComponent<Text>().text = tableTitle.message;
        }

        #endregion
    }
}

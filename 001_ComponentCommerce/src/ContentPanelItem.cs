/*
 * Table row for a content item. It shows the delete button only when the content can be deleted:
 * always for lessons, and for other content only when songStage_id is not positive.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Component_Commerce {
    public class ContentPanelItem : TableViewItem {

        [SerializeField] private Button deleteButton;

        public override void SetData(ScrollObjectData tableViewData)
        {
            base.SetData(tableViewData);
            
            var content              = tableViewData.Data as Content;
            deleteButton.gameObject.SetActive(CanContentBeDeleted(content));
        }

        private bool CanContentBeDeleted(Content c)
        {
            // With no data, or data that is not a Content, the as-cast gives null and the delete
            // button is hidden.
            if (c == null)
                return false;
            
            bool isSongOnStage =  (c.songStage_id > 0);
            return c.IsLesson || !isSongOnStage;
        }
        
    }

}

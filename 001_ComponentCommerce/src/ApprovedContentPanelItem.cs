/*
 * Extends the content row so an approved item shows either its publish button or its published
 * label, chosen by the content's visible flag.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace Component_Commerce {
    public class ApprovedContentPanelItem : ContentPanelItem {

        [SerializeField] private GameObject publishButton;
        [SerializeField] private GameObject publishedText;

        public override void SetData(ScrollObjectData tableViewData) {
            base.SetData(tableViewData);
            
            var content              = tableViewData.Data as Content;
            publishButton.SetActive(!content.visible);
            publishedText.SetActive(content.visible);
        }
        
    }
}

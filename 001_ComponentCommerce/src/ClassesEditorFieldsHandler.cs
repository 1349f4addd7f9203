/*
 * Applies each field edit from the classes editor to the node being edited and leaves sending it
 * to the request manager. Every handler drops the edit when no node is set, and most also drop it
 * when the value is unchanged, so repeated UI events queue no duplicate saves. Fields that only
 * some node types have are written only when the node is of that type. Order changes go to the
 * tree controller instead of being saved here.
 */
using System;
using System.Globalization;

namespace Component_Commerce
{
    /// <summary>
    /// Writes each field the teacher changes in the classes editor into the node being edited and
    /// queues the node's update for the server. A new order also moves the node's siblings, and a
    /// new name or active flag redraws the tree.
    /// </summary>
    public class ClassesEditorFieldsHandler : IClassesEditorFieldsHandler
    {
        /// <summary>
        /// Every save and delete goes through this manager's queue, so they reach the server in the
        /// order they were made.
        /// </summary>
        private readonly IClassesRequestManager requestManager;
        private readonly ITreeClassController classController;

        /// <summary>
        /// The node the field changes go to; changes that come while it is null are dropped.
        /// </summary>
        public TreeObject CurrentEditingTreeObject { get; set; }

        public ClassesEditorFieldsHandler(IClassesRequestManager requestManager, ITreeClassController classController)
        {
            this.requestManager = requestManager;
            this.classController = classController;
        }

        /// <summary>
        /// The callback receives the request's success once the queue reaches it.
        /// </summary>
        public void DeleteNode(TreeObject data, Action<bool> callback)
        {
            requestManager.EnqueueRequest(new DeleteClassNodeRequest(data, requestManager), callback);
        }

        public void OnActiveChanged(bool value)
        {
            if (CurrentEditingTreeObject == null)
            {
                return;
            }

            if (CurrentEditingTreeObject.flg_active == value)
            {
                return;
            }

            CurrentEditingTreeObject.flg_active = value;
            SaveCurrentNode();
            // Rows under an inactive node are drawn greyed out.
            classController.CreateTree();
        }

        public void OnArtworkChanged(string value)
        {
            if (CurrentEditingTreeObject == null)
            {
                return;
            }

            // Only class nodes carry artwork, so the value is ignored on other node types.
            var classData = CurrentEditingTreeObject as ClassData;
            if (classData == null)
            {
                return;
            }

            classData.cover_img = value;
            SaveCurrentNode();
        }

        public void OnDescriptionChanged(string value)
        {
            if (CurrentEditingTreeObject == null)
            {
                return;
            }

            if (CurrentEditingTreeObject.description == value)
            {
                return;
            }

            CurrentEditingTreeObject.description = value;
            SaveCurrentNode();
        }

        public void OnDifficultyChanged(int value)
        {
            if (CurrentEditingTreeObject == null)
            {
                return;
            }

            if (CurrentEditingTreeObject.difficulty == value)
            {
                return;
            }

            CurrentEditingTreeObject.difficulty = value;
            SaveCurrentNode();
        }

        public void OnGroupNameChanged(string value)
        {
            if (CurrentEditingTreeObject == null)
            {
                return;
            }

            // An empty name is ignored, so clearing the field never blanks the title on the
            // server.
            if (string.IsNullOrEmpty(value) || CurrentEditingTreeObject.title == value)
            {
                return;
            }

            CurrentEditingTreeObject.title = value;
            SaveCurrentNode();
            classController.CreateTree();
        }

        /// <summary>
        /// The order is kept between 1 and the number of siblings; the siblings between the old and
        /// the new place move by one and all of them are sent.
        /// </summary>
        public void OnOrderChanged(string value)
        {
            if (CurrentEditingTreeObject == null)
            {
                return;
            }

            int order;
            // Text that isn't an integer is ignored. A leading sign or surrounding whitespace is
            // accepted.
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out order))
            {
                return;
            }

            // Top-level classes have no parent, so their sibling count comes from the controller's
            // class total.
            var siblings = CurrentEditingTreeObject.parent != null
                ? CurrentEditingTreeObject.parent.childList.Count
                : classController.totalClasses;
            // With 5 siblings, "9" becomes 5 and "0" or "-2" becomes 1. A value equal to the
            // current order after clamping changes nothing.
            order = Math.Max(1, Math.Min(order, siblings));
            if (order == CurrentEditingTreeObject.num_order)
            {
                return;
            }

            // The old position is stored on the node before the new one, so both are on it when
            // UpdateNodeOrder is called.
            CurrentEditingTreeObject.prev_num_order = CurrentEditingTreeObject.num_order;
            CurrentEditingTreeObject.num_order = order;
            // This handler queues no save for an order change and leaves that to UpdateNodeOrder.
            classController.UpdateNodeOrder(CurrentEditingTreeObject);
        }

        public void OnPickSongValueChanged(int value)
        {
            if (CurrentEditingTreeObject == null)
            {
                return;
            }

            var lessonData = CurrentEditingTreeObject as LessonData;
            // Non-lesson nodes and an unchanged song are ignored.
            if (lessonData == null || lessonData.song_id == value)
            {
                return;
            }

            lessonData.song_id = value;
            // A lesson without a song can't be active.
            if (value == 0)
            {
                // The deactivation goes out in the same save as the cleared song.
                lessonData.flg_active = false;
            }

            SaveCurrentNode();
        }

        public void OnPreRequiredIdChanged(string value)
        {
            if (CurrentEditingTreeObject == null)
            {
                return;
            }

            // This field is saved on every call, even when the value is the same.
            CurrentEditingTreeObject.preRequiredId = value;
            SaveCurrentNode();
        }

        public void OnPublicChanged(bool value)
        {
            if (CurrentEditingTreeObject == null)
            {
                return;
            }

            var classData = CurrentEditingTreeObject as ClassData;
            // Only class nodes have a public flag.
            if (classData == null || classData.flg_public == value)
            {
                return;
            }

            classData.flg_public = value;
            SaveCurrentNode();
        }

        public void OnVideoURLChanged(string value)
        {
            if (CurrentEditingTreeObject == null)
            {
                return;
            }

            if (CurrentEditingTreeObject.videoURL == value)
            {
                return;
            }

            CurrentEditingTreeObject.videoURL = value;
            SaveCurrentNode();
        }

        private void SaveCurrentNode()
        {
            // The request is built with the node as it is now, so a later change of
            // CurrentEditingTreeObject doesn't redirect it. With no callback, its outcome reaches
            // only the status display.
            requestManager.EnqueueRequest(new UpdateClassRequest(CurrentEditingTreeObject, requestManager));
        }
    }
}

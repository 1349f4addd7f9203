using System;
using System.Collections.Generic;

namespace Component_Commerce
{
    /// <summary>
    /// One node of a teacher's class tree: a class holds modules, a module topics and a topic
    /// lessons. The node types of each level are fixed by the subclass.
    /// </summary>
    public abstract class TreeObject : ICloneable
    {
        public string id;
        public string title;
        public string description;
        public string videoURL;
        /// <summary>
        /// Id of the sibling that must be done first; "0" or empty for none.
        /// </summary>
        public string preRequiredId;
        public int num_order;
        /// <summary>
        /// The order the node had before it was moved, kept so the siblings can be shifted.
        /// </summary>
        public int prev_num_order;
        public int difficulty;
        public bool flg_active;
        public bool isCollapsed;

        /// <summary>
        /// Set when the node is drawn in the tree; null for a class.
        /// </summary>
        public TreeObject parent;
        public List<TreeObject> childList = new List<TreeObject>();
        public TreeScrollButtonData buttonData;

        public abstract ClassNodeType nodeType { get; }
        public abstract ClassNodeType childNodeType { get; }
        public abstract ClassNodeType parentNodeType { get; }

        /// <summary>
        /// True when the node or any node above it is not active.
        /// </summary>
        public bool IsInactiveInHierarchy()
        {
            for (var node = this; node != null; node = node.parent)
            {
                if (!node.flg_active)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The class the node belongs to (the node itself for a class).
        /// </summary>
        public TreeObject GetRoot()
        {
            var node = this;
            while (node.parent != null)
            {
                node = node.parent;
            }

            return node;
        }

        /// <summary>
        /// A copy of the node's own values, with the same parent and no children.
        /// </summary>
        public object Clone()
        {
            var copy = (TreeObject)MemberwiseClone();
            copy.childList = new List<TreeObject>();
            copy.buttonData = null;
            return copy;
        }
    }

    public class ClassData : TreeObject
    {
        public bool flg_public;
        /// <summary>
        /// The cover: an http address, or the image as base64 text.
        /// </summary>
        public string cover_img;

        public override ClassNodeType nodeType => ClassNodeType.Class;
        public override ClassNodeType childNodeType => ClassNodeType.Module;
        public override ClassNodeType parentNodeType => ClassNodeType.None;
    }

    public class ModuleData : TreeObject
    {
        public override ClassNodeType nodeType => ClassNodeType.Module;
        public override ClassNodeType childNodeType => ClassNodeType.Topic;
        public override ClassNodeType parentNodeType => ClassNodeType.Class;
    }

    public class TopicData : TreeObject
    {
        public override ClassNodeType nodeType => ClassNodeType.Topic;
        public override ClassNodeType childNodeType => ClassNodeType.Lesson;
        public override ClassNodeType parentNodeType => ClassNodeType.Module;
    }

    public class LessonData : TreeObject
    {
        /// <summary>
        /// The song the lesson plays; 0 for none.
        /// </summary>
        public int song_id;

        public override ClassNodeType nodeType => ClassNodeType.Lesson;
        public override ClassNodeType childNodeType => ClassNodeType.None;
        public override ClassNodeType parentNodeType => ClassNodeType.Topic;
    }
}

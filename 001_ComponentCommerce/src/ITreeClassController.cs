/*
 * Controls the class tree: building, clearing and redownloading it, collapsing nodes, removing or
 * reordering them, creating an empty child under a parent, and sending new nodes to the server,
 * with completion callbacks where needed.
 */
using System;

namespace Component_Commerce
{	
	public interface ITreeClassController
	{
		int totalClasses { get; }
		string currentSelectedNodeId { get; set; }
		void ClearTree();
		void ChangeCollapsedState(TreeObject node, bool collapsed);
		void CreateTree();
		void RemoveNodeInTree(TreeObject node);
		void RedownloadTree(Action<bool> finishCallback = null);
		void UpdateNodeOrder(TreeObject updatedNode, Action finishCallback = null);
		TreeObject CreateEmptyNodeBasedOnParent(TreeObject parentObject);
		void SendNewDataToServer(TreeObject newTreeObject, Action<bool> finishCallback = null, bool reloadTree = true);
    }
}

using System;

namespace Component_Commerce
{
    /// <summary>
    /// Removes a node of the class tree, and what is under it, from the server.
    /// </summary>
    public class DeleteClassNodeRequest : IRequest
    {
        private readonly TreeObject node;
        private readonly ClassesRequestManager requestManager;

        public DeleteClassNodeRequest(TreeObject node, IClassesRequestManager requestManager)
        {
            this.node = node;
            this.requestManager = (ClassesRequestManager)requestManager;
        }

        public void SendRequest(Action<bool> onEndRequest)
        {
            requestManager.TryToDeleteNode(node, onEndRequest);
        }
    }
}

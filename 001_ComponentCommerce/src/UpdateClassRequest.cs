using System;

namespace Component_Commerce
{
    /// <summary>
    /// Sends the current values of a node of the class tree to the server.
    /// </summary>
    public class UpdateClassRequest : IRequest
    {
        private readonly TreeObject node;
        private readonly IClassesRequestManager requestManager;

        public UpdateClassRequest(TreeObject node, IClassesRequestManager requestManager)
        {
            this.node = node;
            this.requestManager = requestManager;
        }

        public void SendRequest(Action<bool> onEndRequest)
        {
            requestManager.TryToUpdateNode(node, onEndRequest);
        }
    }
}

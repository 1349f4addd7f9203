using System;

namespace Component_Commerce
{
    /// <summary>
    /// Creates a node of the class tree on the server; the node gets the id the server gave it.
    /// The optional callback hears the result before the request manager does.
    /// </summary>
    public class NewClassNodeRequest : IRequest
    {
        private readonly TreeObject node;
        private readonly IClassesRequestManager requestManager;
        private readonly Action<bool> callback;

        public NewClassNodeRequest(TreeObject node, IClassesRequestManager requestManager) : this(node, requestManager, null)
        {
        }

        public NewClassNodeRequest(TreeObject node, IClassesRequestManager requestManager, Action<bool> callback)
        {
            this.node = node;
            this.requestManager = requestManager;
            this.callback = callback;
        }

        public void SendRequest(Action<bool> onEndRequest)
        {
            requestManager.TryToCreateNode(node, success =>
            {
                callback?.Invoke(success);
                onEndRequest(success);
            });
        }
    }
}

/*
 * Queues requests and fetches, updates or creates class tree nodes, each reporting success through
 * a callback; listeners learn of lost connections through the event.
 */
using System;
using System.Collections.Generic;

namespace Component_Commerce
{	
	public interface IClassesRequestManager
	{
		event Action onLostConnectionError;
		bool HasRequests { get; }
		void EnqueueRequest(IRequest request, Action<bool> callback = null);
		void TryGetFullTree(Action<bool, List<TreeObject>> callback);
		void TryToUpdateNode(TreeObject treeObject, Action<bool> callback);
		void TryToCreateNode(TreeObject treeObject, Action<bool> callback);
    }
}

/*
 * A request that sends itself and reports success or failure through the callback.
 */
using System;


namespace Component_Commerce
{
	public interface IRequest
	{
		void SendRequest(Action<bool> onEndRequest);
    }
}

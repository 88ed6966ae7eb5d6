/*
 * Adapts an Action to the rationale callback and passes the request along, so the handler can
 * later call AcceptPermissionRationale to prompt.
 */
using System;

namespace EvveRex.Droid.Helpers
{
	public class OnShowRationaleAction : IOnPermissionShowRationaleCallback
	{
		private readonly Action<PermissionRequest> _action;

		public OnShowRationaleAction(Action<PermissionRequest> action)
		{
			_action = action;
		}

		public void OnPermissionShowRationale(PermissionRequest permissionRequest)
		{
			_action(permissionRequest);
		}
	}
}

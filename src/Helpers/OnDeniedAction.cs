/*
 * Adapts a plain Action to the denied-callback interface so a lambda can be passed to
 * PermissionRequestBuilder.
 */
using System;

namespace EvveRex.Droid.Helpers
{
	public class OnDeniedAction : IOnPermissionDeniedCallback
	{
		private readonly Action _action;

		public OnDeniedAction(Action action)
		{
			_action = action;
		}

		public void OnPermissionDenied()
		{
			_action();
		}
	}
}

/*
 * Adapts a plain Action to the granted-callback interface so a lambda can be passed to
 * PermissionRequestBuilder.
 */
using System;

namespace EvveRex.Droid.Helpers
{
	public class OnGrantedAction : IOnPermissionGrantedCallback
	{
		private readonly Action _action;

		public OnGrantedAction(Action action)
		{
			_action = action;
		}

		public void OnPermissionGranted()
		{
			_action();
		}
	}
}

/*
 * Collects the settings for a permission request from PermissionManager.With and builds a new
 * PermissionRequest on each Request or Check call. The setters return the builder so calls can be
 * chained. Request may prompt the user, while Check only reports the current state.
 */
namespace EvveRex.Droid.Helpers
{
	public class PermissionRequestBuilder
	{
		private readonly PermissionManager _permissionManager;
		private readonly string[] _permissions;
		/// <summary>
		/// -1 tells PermissionManager to pick the lowest free request code.
		/// </summary>
		private int _requestCode = -1;

		protected IOnPermissionGrantedCallback GrantedCallback;
		protected IOnPermissionDeniedCallback DeniedCallback;
		protected IOnPermissionShowRationaleCallback ShowRationaleCallback;

		public PermissionRequestBuilder(PermissionManager manager, string[] permissions)
		{
			_permissionManager = manager;
			_permissions = permissions;
		}

		public PermissionRequestBuilder UsingRequestCode(int requestCode)
		{
			_requestCode = requestCode;
			return this;
		}

		public PermissionRequestBuilder OnCallback(IOnPermissionCallback callback)
		{
			// One object serves all three outcomes. A later single-callback setter replaces only
			// its own slot, so the order of calls decides which handler wins.
			GrantedCallback = callback;
			DeniedCallback = callback;
			ShowRationaleCallback = callback;
			return this;
		}

		public PermissionRequestBuilder OnPermissionGranted(IOnPermissionGrantedCallback callback)
		{
			GrantedCallback = callback;
			return this;
		}

		public PermissionRequestBuilder OnPermissionDenied(IOnPermissionDeniedCallback callback)
		{
			DeniedCallback = callback;
			return this;
		}

		public PermissionRequestBuilder OnPermissionShowRationale(IOnPermissionShowRationaleCallback callback)
		{
			ShowRationaleCallback = callback;
			return this;
		}

		public void Request()
		{
			var permissionRequest = new PermissionRequest(_permissionManager, _permissions, _requestCode, GrantedCallback, DeniedCallback, ShowRationaleCallback);
			_permissionManager.Request(permissionRequest);
		}
		
		public void Check()
		{
			var permissionRequest = new PermissionRequest(_permissionManager, _permissions, _requestCode, GrantedCallback, DeniedCallback, ShowRationaleCallback);
			_permissionManager.Check(permissionRequest);
		}

	}
}

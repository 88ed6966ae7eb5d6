/*
 * Runs runtime permission requests for an activity or a fragment, using the subclass chosen by the
 * Create overloads. Callers call With, configure the returned builder and call Request. If the
 * permissions are already granted, the granted callback fires at once; if a rationale is needed,
 * the rationale callback fires. Otherwise the request is stored in _requests under a request code
 * and the platform prompt is shown. HandlePermissionResult must then be called with the platform's
 * result; it removes that request and fires granted or denied.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using Java.Lang;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;

namespace EvveRex.Droid.Helpers
{
	public abstract class PermissionManager
	{

		protected PermissionManager()
		{
		}

		public static PermissionManager Create(Activity activity)
		{
			return new ActivityPermissionManager(activity);
		}

		public static PermissionManager Create(Fragment fragment)
		{
			return new FragmentPermissionManager(fragment);
		}

		public PermissionRequestBuilder With(params string[] permissions)
		{
			if (permissions.Length < 1)
			{
				throw new ArgumentException("PermissionManager.with(String... permissions) must be called with at least one permission");
			}
			return new PermissionRequestBuilder(this, permissions);

		}

		public bool HandlePermissionResult(int requestCode, Android.Content.PM.Permission[] grantResults)
		{
			var grantResultValues = Array.ConvertAll(grantResults, value => (int)value);
			return HandlePermissionResult(requestCode, grantResultValues);
		}

		public bool HandlePermissionResult(int requestCode, int[] grantResults)
		{
			var request = _requests.Get(requestCode);
			// The code is freed before the null check, so each registered code serves one result
			// at most, and a code that was never registered here returns false. An empty
			// grantResults array counts as denied.
			UnregisterCallbacks(requestCode);
			if (request == null)
			{
				return false;
			}
			if (PermissionsUtilities.VerifyPermissions(grantResults))
			{
				request.FireOnPermissionGrantedCallback();
			}
			else
			{
				request.FireOnPermissionDeniedCallback();
			}
			return true;
		}

		public void Check(PermissionRequest permissionRequest)
		{
			// Check never prompts and never fires the rationale callback; it only reports the
			// current state.
			if (CheckPermissions(permissionRequest.GetPermissions()))
			{
				permissionRequest.FireOnPermissionGrantedCallback();
			}
			else
			{
				permissionRequest.FireOnPermissionDeniedCallback();
			}
		}

		public void Request(PermissionRequest permissionRequest)
		{
			if (CheckPermissions(permissionRequest.GetPermissions()))
			{
				permissionRequest.FireOnPermissionGrantedCallback();
				return;
			}
			// The request is not registered on this path. The rationale handler reaches
			// RequestPermission and the prompt through
			// PermissionRequest.AcceptPermissionRationale.
			if (ShouldShowPermissionRationale(permissionRequest.GetPermissions()))
			{
				permissionRequest.FireOnPermissionShowRationaleCallback();
				return;
			}
			RequestPermission(permissionRequest);
		}

		public void RequestPermission(PermissionRequest permissionRequest)
		{
			var requestCode = RegisterCallbacks(permissionRequest);
			RequestPermission(requestCode, permissionRequest.GetPermissions());
		}

		public abstract void RequestPermission(int requestCode, string[] permissions);

		protected abstract bool CheckPermissions(string[] permissions);

		protected abstract bool ShouldShowPermissionRationale(string[] permissions);

		private void UnregisterCallbacks(int requestCode)
		{
			_requests.Delete(requestCode);
		}

		private int RegisterCallbacks(PermissionRequest permissionRequest)
		{
			int requestCode;
			lock (_lock)
			{
				int permissionRequestCode = permissionRequest.GetRequestCode();
				// -1 is the builder's default and means no code was chosen, so the lowest free
				// code is taken. A caller-chosen code that still awaits its result throws rather
				// than being overwritten.
				if (permissionRequestCode == -1)
				{
					requestCode = CalculateRequestCode();
					_requests.Put(requestCode, permissionRequest);
				}
				else
				{
					if (_requests.Get(permissionRequestCode) == null)
					{
						requestCode = permissionRequestCode;
						_requests.Put(requestCode, permissionRequest);
					}
					else
					{
						throw new InvalidOperationException("The requestCode " + permissionRequestCode + " is already in use");
					}
				}
			}
			return requestCode;
		}

		private int CalculateRequestCode()
		{
			// Codes run from 0 to 254; when all 255 are taken, the method throws.
			for (int requestCode = 0; requestCode < MaxRequestCode; requestCode++)
			{
				if (_requests.Get(requestCode) == null)
				{
					return requestCode;
				}
			}
			throw new InvalidOperationException("Unable to calculate request code. Try setting a request code manually by calling PermissionRequestBuilder#usingRequestCode(int)");
		}

		private const int MaxRequestCode = 255;

		private readonly object _lock = new object();

		private readonly SparseArray<PermissionRequest> _requests = new SparseArray<PermissionRequest>();

	}
}

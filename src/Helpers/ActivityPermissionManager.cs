/*
 * Connects PermissionManager to an activity. Prompts go through ActivityCompat, so results come
 * back to that activity's permission-result callback, and the grant and rationale checks use the
 * activity.
 */
using Android.App;
using Android.Support.V4.App;

namespace EvveRex.Droid.Helpers
{
	using Activity = Android.App.Activity;
    
	public class ActivityPermissionManager : PermissionManager
	{

		private readonly Activity _activity;

		public ActivityPermissionManager(Activity activity)
		{
			_activity = activity;
		}

		public override void RequestPermission(int requestCode, string[] permissions)
		{
			ActivityCompat.RequestPermissions(_activity, permissions, requestCode);
		}

		protected override bool CheckPermissions(string[] permissions)
		{
			return PermissionsUtilities.CheckPermissions(_activity, permissions);
		}

		protected override bool ShouldShowPermissionRationale(string[] permissions)
		{
			return PermissionsUtilities.ShouldShowPermissionRationale(_activity, permissions);
		}
	}
}

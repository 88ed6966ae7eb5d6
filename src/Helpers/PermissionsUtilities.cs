/*
 * Static permission checks used by the permission managers: whether every permission is granted,
 * whether any needs a rationale, and whether a platform result array grants everything.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace EvveRex.Droid.Helpers
{
    using Activity = Android.App.Activity;
    using Fragment = Android.Support.V4.App.Fragment;

    public abstract class PermissionsUtilities
    {
        protected PermissionsUtilities()
        {
        }

        public static bool CheckPermissions(Context context, string[] permissions)
        {
            // All permissions must be granted: the first missing one returns false, and an empty
            // array returns true.
            foreach (string permission in permissions)
            {
                if (ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool ShouldShowPermissionRationale(Activity activity, string[] permissions)
        {
            // A single permission that needs an explanation is enough to return true.
            foreach (var permission in permissions)
            {
                if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, permission))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool ShouldShowPermissionRationale(Fragment fragment, string[] permissions)
        {
            foreach (var permission in permissions)
            {
                if (fragment.ShouldShowRequestPermissionRationale(permission))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool VerifyPermissions(Permission[] grantResults)
        {
            // An empty result array counts as not granted, unlike an empty array in
            // CheckPermissions.
            if (grantResults.Length < 1)
            {
                return false;
            }
            foreach (Android.Content.PM.Permission result in grantResults)
            {
                if (result != Android.Content.PM.Permission.Granted)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule for raw int results, compared with the int value of Permission.Granted;
        /// PermissionManager converts enum results to this form.
        /// </summary>
        public static bool VerifyPermissions(int[] grantResults)
        {
            if (grantResults.Length < 1)
            {
                return false;
            }
            foreach (int result in grantResults)
            {
                if (result != (int)Permission.Granted)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

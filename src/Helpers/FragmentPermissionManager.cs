/*
 * Connects PermissionManager to a support fragment. Prompts go through
 * Fragment.RequestPermissions, so results reach that fragment's permission-result callback, and
 * the rationale is asked of the fragment.
 */
using Fragment = Android.Support.V4.App.Fragment;

namespace EvveRex.Droid.Helpers
{
    public class FragmentPermissionManager : PermissionManager
    {

        private readonly Fragment _fragment;

        public FragmentPermissionManager(Fragment fragment)
        {
            _fragment = fragment;
        }

        public override void RequestPermission(int requestCode, string[] permissions)
        {
            _fragment.RequestPermissions(permissions, requestCode);
        }

        protected override bool CheckPermissions(string[] permissions)
        {
            // A fragment is not a Context, so the grant check uses its host Activity; the fragment
            // must be attached for that to exist.
            return PermissionsUtilities.CheckPermissions(_fragment.Activity, permissions);
        }

        protected override bool ShouldShowPermissionRationale(string[] permissions)
        {
            return PermissionsUtilities.ShouldShowPermissionRationale(_fragment, permissions);
        }
    }
}

/*
 * Holds one permission request: the permissions, the request code (-1 when the manager should pick
 * one) and three optional callbacks. A callback left null is skipped when it would fire. The
 * manager fires the callbacks, and a rationale handler calls AcceptPermissionRationale to
 * continue.
 */
namespace EvveRex.Droid.Helpers
{
    public class PermissionRequest
    {
        private readonly PermissionManager _permissionManager;
        private readonly string[] _permissions;
        private readonly int _requestCode;

        protected IOnPermissionGrantedCallback GrantedCallback;
        protected IOnPermissionDeniedCallback DeniedCallback;
        protected IOnPermissionShowRationaleCallback ShowRationaleCallback;

        public PermissionRequest(PermissionManager permissionManager, string[] permissions, int requestCode, IOnPermissionGrantedCallback grantedCallback, IOnPermissionDeniedCallback deniedCallback, IOnPermissionShowRationaleCallback showRationaleCallback)
        {
            _permissionManager = permissionManager;
            _permissions = permissions;
            _requestCode = requestCode;
            GrantedCallback = grantedCallback;
            DeniedCallback = deniedCallback;
            ShowRationaleCallback = showRationaleCallback;
        }

        public void AcceptPermissionRationale()
        {
            // Goes straight to the prompt without checking the grant or the rationale again, and
            // registers this request under its code so HandlePermissionResult can find it.
            _permissionManager.RequestPermission(this);
        }

        public string[] GetPermissions()
        {
            return _permissions;
        }

        public int GetRequestCode()
        {
            return _requestCode;
        }

        public void FireOnPermissionGrantedCallback()
        {
            if (GrantedCallback != null)
            {
                GrantedCallback.OnPermissionGranted();
            }
        }

        public void FireOnPermissionDeniedCallback()
        {
            if (DeniedCallback != null)
            {
                DeniedCallback.OnPermissionDenied();
            }
        }

        public void FireOnPermissionShowRationaleCallback()
        {
            if (ShowRationaleCallback != null)
            {
                ShowRationaleCallback.OnPermissionShowRationale(this);
            }
        }
    }
}

/*
 * Callback contract that receives the PermissionRequest when a rationale should show.
 */
namespace EvveRex.Droid.Helpers
{
    public interface IOnPermissionShowRationaleCallback
    {
        void OnPermissionShowRationale(PermissionRequest permissionRequest);
    }
}

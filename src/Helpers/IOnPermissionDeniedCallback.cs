/*
 * Callback contract for when a requested permission has been denied.
 */
namespace EvveRex.Droid.Helpers
{
    public interface IOnPermissionDeniedCallback
    {
        void OnPermissionDenied();
    }
}

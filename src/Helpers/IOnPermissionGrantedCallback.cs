/*
 * Callback contract for when a requested permission has been granted.
 */
namespace EvveRex.Droid.Helpers
{
    public interface IOnPermissionGrantedCallback
    {
        void OnPermissionGranted();
    }
}

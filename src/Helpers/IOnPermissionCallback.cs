namespace EvveRex.Droid.Helpers
{
    /// <summary>
    /// One object that is all three callbacks, for PermissionRequestBuilder.OnCallback.
    /// </summary>
    public interface IOnPermissionCallback : IOnPermissionGrantedCallback, IOnPermissionDeniedCallback, IOnPermissionShowRationaleCallback
    {
    }
}

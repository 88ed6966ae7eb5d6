/*
 * A base fragment that keeps its instance across configuration changes. It also offers an
 * indeterminate progress dialog that cannot be cancelled, which subclasses show before background
 * work and hide once that work is done.
 */
using Android.OS;
using Android.Support.V4.App;
using AFollestad.MaterialDialogs;
using Android.Runtime;

namespace EvveRex.Droid.Fragments
{
    [Register("com.evverex.droid.fragments.TdFragmentBase")]
    public class TdFragmentBase : Fragment
    {
        public TdFragmentBase()
        {
            RetainInstance = true;

            _progressDialog = null;
        }

        public void ShowProgressRing(string title)
        {
            var builder = new MaterialDialog.Builder(Activity)
                .Title(title)
                .ProgressIndeterminateStyle(true)
                .Progress(true, 0)
                .WidgetColorRes(Resource.Color.colorAccent)
                .Cancelable(false);

            // Only the most recent dialog is held, so each Show call should be paired with one
            // Hide.
            _progressDialog = builder.Show();
        }

        public void HideProgressRing()
        {
            if (_progressDialog != null)
            {
                _progressDialog.Dismiss();
                // Clearing the reference makes a second HideProgressRing call do nothing.
                _progressDialog = null;
            }
        }

        private MaterialDialog _progressDialog;
    }
}

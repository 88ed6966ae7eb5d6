/*
 * A placeholder fragment that inflates the main layout. Before inflating, it clears the hosting
 * activity's action bar subtitle, so any connection status text set earlier no longer shows.
 */
using Android.OS;
using Android.Views;
using Android.Support.V7.App;
using Android.Runtime;

namespace EvveRex.Droid.Fragments
{
    [Register("com.evverex.droid.fragments.EmptyFragment")]
    public class EmptyFragment : TdFragmentBase
    {
        public EmptyFragment()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            SetEmptyActivityStatusSubTitle();

            View view = inflater.Inflate(Resource.Layout.fragment_main, container, false);

            return view;
        }

        private void SetEmptyActivityStatusSubTitle()
        {
            if (Activity is AppCompatActivity activity)
            {
                // If the host is not an AppCompatActivity, the subtitle is left as it is.
                activity.SupportActionBar.Subtitle = string.Empty;
            }
        }
    }
}

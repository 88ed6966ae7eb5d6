using Android.OS;
using Android.Support.V7.App;

using Android.App;
using Android.Content.PM;

namespace EvveRex.Droid.Activities
{
    /// <summary>
    /// Screen showing the about layout with an up arrow; listed configuration changes don't
    /// recreate it.
    /// </summary>
    [Activity(Label = "EvveRex", Icon = "@drawable/ic_icon", Theme = "@style/Theme.AppCompat.Light.DarkActionBar"
                   , ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize | ConfigChanges.Orientation
                   , Name = "com.evverex.droid.AboutActivity")]
    public class AboutActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.about);

            SetUpActionBar();
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Applied after base.OnBackPressed so the slide-out animation replaces the default
            // exit transition.
            OverridePendingTransition(Resource.Animation.slide_right_side_in, Resource.Animation.fade_back_out);
        }

        private void SetUpActionBar()
        {
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.SetDisplayShowTitleEnabled(true);

            SupportActionBar.Title = GetString(Resource.String.about_title);
            SupportActionBar.Subtitle = GetString(Resource.String.about_sub_title);
        }
    }
}

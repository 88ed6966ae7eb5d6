/*
 * Acts as the launcher entry: it starts MainActivity and finishes itself at once, and NoHistory
 * keeps it off the back stack so Back never returns to it.
 */
using Android.OS;
using Android.Support.V7.App;

using Android.App;
using Android.Content;
using Android.Content.PM;

namespace EvveRex.Droid.Activities
{
    [Activity(Label = "EvveRex", Theme = "@style/Td.SplashTheme",
              Icon = "@drawable/ic_icon", MainLauncher = true, NoHistory = true
              , ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize
              , ScreenOrientation = ScreenOrientation.Portrait, Name = "com.evverex.droid.SplashActivity")]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);

            // The transition override follows Finish so the switch uses the slide and fade
            // animations.
            Finish();
            OverridePendingTransition(Resource.Animation.slide_left_side_in, Resource.Animation.fade_back_out);
        }
    }
}

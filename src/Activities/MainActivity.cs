/*
 * Hosts the screen for a selected EvveRex device and starts DeviceActivity to choose one, both at
 * creation and from the search menu item. The choice returns through OnActivityResult as address
 * and name extras. OnNewBluetoothDevice first swaps in the shared EmptyFragment, then maps the
 * name to a device type and replaces it with a SuperAthinaFragment or AlexanderFragment for that
 * address. The more menu opens a popup whose only handled item starts AboutActivity.
 */
using System;
using Android.OS;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V7.App;
using Android.Graphics.Drawables;

using Android.Content;
using Android.Views;
using EvveRex.Droid.Devices;
using EvveRex.Droid.Fragments;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Android.App;
using Android.Content.PM;

namespace EvveRex.Droid.Activities
{
    /// <summary>
    /// SingleTask keeps one instance of this activity in its task, so returning to it brings back
    /// the existing instance instead of stacking a new one.
    /// </summary>
    [Activity(Label = "EvveRex", Icon = "@drawable/ic_icon", Theme = "@style/Theme.AppCompat.Light.DarkActionBar"
              , ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize
              , LaunchMode = LaunchMode.SingleTask, Name = "com.evverex.droid.MainActivity")]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// Created once in SetUpEmptyFragment and reused as a blank placeholder in main_content
        /// each time a new device is chosen.
        /// </summary>
        private EmptyFragment _emptyFragment;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.main);

            SetUpEmptyFragment();
            // Device selection opens on every creation, so the user picks a device before any
            // device screen is shown.
            LaunchDeviceSelectionActivity();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var inflater = MenuInflater;
            inflater.Inflate(Resource.Menu.main, menu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Finds the toolbar view of the tapped item so the popup can anchor to it; if none is
            // found, the more item does nothing.
            var view = FindViewById(item.ItemId);
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();

                    return true;
                case Resource.Id.main_search_bluetooth:
                    LaunchDeviceSelectionActivity();
                    return true;
                case Resource.Id.main_more:
                    if (view != null)
                    {
                        HandleMoreMenu(view);
                    }

                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {

            // Other request codes and cancelled selections leave the current fragment in place.
            if (requestCode == Constants.RequestSelectDevice && resultCode == Result.Ok)
            {
                OnNewBluetoothDevice(data);
            }
        }

        private void OnNewBluetoothDevice(Intent data)
        {
            // Clearing to the empty fragment first means an unrecognised device leaves a blank
            // screen instead of the previous device's fragment. CommitAllowingStateLoss lets the
            // transaction run even if the activity's state has already been saved, where Commit
            // would throw.
            SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.main_content, _emptyFragment)
                    .CommitAllowingStateLoss();

            var deviceAddress = data.GetStringExtra(Constants.BluetoothDeviceAddressExtra);
            var deviceName = data.GetStringExtra(Constants.BluetoothDeviceAddressNameExtra);

            if (!string.IsNullOrWhiteSpace(deviceAddress) && !string.IsNullOrWhiteSpace(deviceName))
            {
                var device = Devices.EvveRex.GetDeviceFromBluetoothName(deviceName);

                if (device == Devices.EvveRex.EvveRexEnum.Unknown)
                    return;

                // Athina and SuperAthina share one fragment; the flag passed is true only for
                // SuperAthina.
                if (device == Devices.EvveRex.EvveRexEnum.SuperAthina
                    || device == Devices.EvveRex.EvveRexEnum.Athina)
                {
                    // Super Athina Fragment
                    var fragment = new SuperAthinaFragment(deviceAddress, device == Devices.EvveRex.EvveRexEnum.SuperAthina);
                    SupportFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.main_content, fragment)
                        .CommitAllowingStateLoss();
                }
                else if (device == Devices.EvveRex.EvveRexEnum.Alexander)
                {
                    // Alexander Fragment
                    var fragment = new AlexanderFragment(deviceAddress);
                    SupportFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.main_content, fragment)
                        .CommitAllowingStateLoss();
                }
            }
        }

        private void SetUpEmptyFragment()
        {
            _emptyFragment = new EmptyFragment();
            SupportFragmentManager.BeginTransaction()
                                  .Add(Resource.Id.main_content, _emptyFragment)  // Hides other fragments
                                  .Commit();
        }
        private void LaunchDeviceSelectionActivity()
        {
            var intent = new Intent(this, typeof(DeviceActivity));
            StartActivityForResult(intent, Constants.RequestSelectDevice);
            OverridePendingTransition(Resource.Animation.slide_left_side_in, Resource.Animation.fade_back_out);
        }

        private void HandleMoreMenu(View parent)
        {
            var popup = new PopupMenu(this, parent);
            // PopupMenu does not show item icons by default; this reads its private mPopup helper
            // by reflection and calls setForceShowIcon(true) on it, so the icons defined in
            // more_popup appear.
            Java.Lang.Reflect.Field mPopup = popup.Class.GetDeclaredField("mPopup");
            mPopup.Accessible = true;

            var popupObj = mPopup.Get(popup);

            var setForceShowIcon = popupObj.Class.GetDeclaredMethod("setForceShowIcon", Java.Lang.Boolean.Type);
            setForceShowIcon.Invoke(popupObj, true);

            popup.Inflate(Resource.Menu.more_popup);
            popup.MenuItemClick += (sender, e) =>
            {
                // Only the about item is handled; other items in more_popup are ignored.
                if (e.Item.ItemId == Resource.Id.more_popup_about)
                {
                    StartActivity(typeof(AboutActivity));
                    OverridePendingTransition(Resource.Animation.slide_left_side_in, Resource.Animation.fade_back_out);
                }
            };
            popup.Show();
        }
    }
}

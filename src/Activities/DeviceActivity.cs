/*
 * Lists the bonded Bluetooth devices that WeldavioBluetoothDevice recognises and returns the
 * chosen one's address and name to the activity that started it. OnCreate builds the action bar
 * and the RecyclerView, then QueryBluetoothDevices checks for an adapter, asks the user to turn
 * Bluetooth on if needed, and fills the list. The enable request comes back through
 * OnActivityResult, which queries again. A tap on a row travels from the adapter's ItemClick event
 * to OnItemClick, which finishes the activity with a result through EndActivityWithResult.
 */
using System.Collections.Generic;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using EvveRex.Droid.Adapters;
using EvveRex.Droid.Devices;
using EvveRex.Droid.Helpers;
using Android.Support.V7.Widget;
using Android.Content.PM;

namespace EvveRex.Droid.Activities
{
    /// <summary>
    /// Listing these configuration changes keeps the activity alive on rotation or resize instead
    /// of recreating it, so OnCreate and the device query do not run again.
    /// </summary>
    [Activity(Label = "EvveRex", Icon = "@drawable/ic_icon", Theme = "@style/Theme.AppCompat.Light.DarkActionBar"
              , ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize, Name = "com.evverex.droid.DeviceActivity")]
    public class DeviceActivity : AppCompatActivity
    {
        private RecyclerView _deviceRecyclerView;
        private RecyclerView.LayoutManager _layoutManager;
        private DeviceRecyclerViewAdapter _deviceRecyclerViewAdapter;

        private BluetoothAdapter _bluetoothAdapter;
        /// <summary>
        /// Holds only the recognised devices from the last query; the adapter is given this same
        /// list, so adapter positions index into it.
        /// </summary>
        private List<WeldavioBluetoothDevice> _pairedEvveRex;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.device_select);

            SetUpActionBar();
            SetUpControls();

            // Runs after SetUpControls because the query sets an adapter on the RecyclerView,
            // which must already be found.
            QueryBluetoothDevices();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var inflater = MenuInflater;
            inflater.Inflate(Resource.Menu.device_select, menu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();

                    return true;
                case Resource.Id.device_select_bluetooth_settings:
                    OpenBluetoothSettings();
                    return true;
                case Resource.Id.device_select_refresh:
                    QueryBluetoothDevices();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Runs after base.OnBackPressed finishes the activity, so the close uses the slide and
            // fade animations instead of the default ones.
            OverridePendingTransition(Resource.Animation.slide_right_side_in, Resource.Animation.fade_zero_out);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Only an accepted enable request triggers a new query; if the user declines, nothing
            // is queried.
            if (requestCode == Constants.RequestEnableBluetooth && resultCode == Result.Ok)
            {
                QueryBluetoothDevices();
            }
        }

        private void SetUpActionBar()
        {
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.SetDisplayShowTitleEnabled(true);
            SupportActionBar.Subtitle = "SELECT DEVICE";
        }
        private void SetUpControls()
        {
            _deviceRecyclerView = FindViewById<RecyclerView>(Resource.Id.device_select_recylerview);
            _deviceRecyclerView.HasFixedSize = true;
            _deviceRecyclerView.SetItemAnimator(new DefaultItemAnimator());

            _layoutManager = new LinearLayoutManager(this);
            _deviceRecyclerView.SetLayoutManager(_layoutManager);

            _deviceRecyclerView.AddItemDecoration(new RecyclerViewItemDecoration(this));
        }

        private void QueryBluetoothDevices()
        {
            _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

            // Without Bluetooth hardware the dialog cannot be dismissed except by OK, and OK calls
            // FinishAffinity, which finishes this activity and those below it in the same task.
            if (_bluetoothAdapter == null)
            {
                var dialog = new Android.Support.V7.App.AlertDialog.Builder(this, Resource.Style.TdTheme);
                dialog.SetCancelable(false);
                dialog.SetTitle("EvveRex");
                dialog.SetMessage("This application requires a device that supports bluetooth.");
                dialog.SetPositiveButton("OK", (sender, args) => FinishAffinity());
                dialog.Show();

                return;
            }

            // When Bluetooth is off, the query stops here and resumes from OnActivityResult once
            // the system enable prompt returns Ok.
            if (!_bluetoothAdapter.IsEnabled)
            {
                var enableIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableIntent, Constants.RequestEnableBluetooth);

                return;
            }

            var pairedDevices = _bluetoothAdapter.BondedDevices;
            // If no bonded set is returned, the previous list and adapter stay in place.
            if (pairedDevices != null)
            {
                // A new list, adapter and ItemClick subscription are made on every query, so a
                // refresh replaces the old adapter rather than updating it; zero recognised
                // devices give an empty list.
                _pairedEvveRex = new List<WeldavioBluetoothDevice>();

                foreach (var device in pairedDevices)
                {
                    var weldavioDevice = new WeldavioBluetoothDevice(device);
                    if (weldavioDevice.IsWeldavioDevice)
                    {
                        _pairedEvveRex.Add(weldavioDevice);
                    }
                }

                _deviceRecyclerViewAdapter = new DeviceRecyclerViewAdapter(this, Resource.Layout.device_viewholder, _pairedEvveRex);
                _deviceRecyclerViewAdapter.ItemClick += OnItemClick;
                _deviceRecyclerView.SetAdapter(_deviceRecyclerViewAdapter);
            }
        }

        private void OnItemClick(object sender, int position)
        {
            if (_pairedEvveRex != null && _deviceRecyclerViewAdapter != null)
            {
                var devices = _deviceRecyclerViewAdapter.Items;
                if (devices != null)
                {
                    var device = devices[position];

                    // Both values must be non-blank because MainActivity ignores a result missing
                    // either; otherwise the tap does nothing and the activity stays open.
                    if (device != null
                        && !string.IsNullOrWhiteSpace(device.Address)
                        && !string.IsNullOrWhiteSpace(device.Name))
                    {
                        EndActivityWithResult(device.Address, device.Name);
                    }
                }
            }
        }

        private void OpenBluetoothSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionBluetoothSettings);
            StartActivity(intent);
        }

        private void EndActivityWithResult(string deviceAddress, string deviceName)
        {
            // These extra keys are the ones MainActivity.OnNewBluetoothDevice reads; SetResult
            // comes before Finish so the result reaches it through OnActivityResult under
            // RequestSelectDevice.
            var result = new Intent();

            result.PutExtra(Constants.BluetoothDeviceAddressExtra, deviceAddress);
            result.PutExtra(Constants.BluetoothDeviceAddressNameExtra, deviceName);

            SetResult(Result.Ok, result);
            Finish();
            OverridePendingTransition(Resource.Animation.slide_right_side_in, Resource.Animation.fade_zero_out);
        }
    }
}

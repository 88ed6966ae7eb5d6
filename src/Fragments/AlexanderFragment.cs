/*
 * Presents a remote-control page with four buttons (volume up, volume down, source and mute) that
 * send fixed AlexanderCommands values over a Bluetooth link to the device whose address was passed
 * in. OnCreateView inflates the layout, wires the buttons and disables them before it starts
 * connecting, so no command can go out before a link exists. Events from AlexanderBluetoothService
 * are moved to the UI thread and turned into DeviceConnection status updates. The status-changed
 * handler writes the status into the host's action bar subtitle and enables the buttons once the
 * status is Connected. OnDestroyView stops the service.
 */
using System;
using Android.Bluetooth;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using EvveRex.Droid.CustomControls;
using EvveRex.Droid.Devices;
using EvveRex.Droid.Devices.Alexander;

namespace EvveRex.Droid.Fragments
{
    [Register("com.evverex.droid.fragments.SettingsFragment")]
    public class AlexanderFragment : TdFragmentBase
    {
        /// <summary>
        /// Target device address. When it is null or blank, SetUpBluetooth connects to nothing and
        /// the buttons stay disabled.
        /// </summary>
        private readonly string _bluetoothAddress;
        private BluetoothAdapter _bluetoothAdapter;
        /// <summary>
        /// Stays null unless SetUpBluetooth finds both an adapter and a device; every click handler
        /// and OnDestroyView check for null before using it.
        /// </summary>
        private AlexanderBluetoothService _service;

        /// <summary>
        /// Created once per fragment instance; it holds the status shown in the subtitle and raises
        /// the event that enables the buttons.
        /// </summary>
        private readonly DeviceConnection _connection;

        private AutoRepeatButton _buttonVolumeUp;
        private AutoRepeatButton _buttonVolumeDown;
        private AppCompatButton _buttonSourceSelect;
        private AppCompatButton _buttonMute;

        /// <summary>
        /// The address is kept only in a field. The system recreates this fragment through the
        /// parameterless constructor, so it comes back with no address and opens no link.
        /// </summary>
        public AlexanderFragment() : this(null)
        {
        }

        public AlexanderFragment(string bluetoothAddress)
        {
            // Lets the fragment take part in the host activity's options menu.
            HasOptionsMenu = true;
            _bluetoothAddress = bluetoothAddress;
            _connection = new DeviceConnection();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AlexanderPage, container, false);
            SetUpControls(view);
            EnableControls(false);
            SetUpBluetooth();
            return view;
        }

        public override void OnDestroyView()
        {
            // Stopping the service when the view goes away ends the link; _service is null when no
            // connection was attempted.
            if (_service != null)
            {
                _service.Stop();
            }
            base.OnDestroyView();
        }

        #region Private methods

        private void SetUpControls(View view)
        {
            //buttonVolumeUp
            _buttonVolumeUp = view.FindViewById<AutoRepeatButton>(Resource.Id.buttonVolumeUp);
            _buttonVolumeUp.Click += ButtonVolumeUpOnClick;

            //buttonVolumeDown
            _buttonVolumeDown = view.FindViewById<AutoRepeatButton>(Resource.Id.buttonVolumeDown);
            _buttonVolumeDown.Click += ButtonVolumeDownOnClick;

            //buttonSourceSelect
            _buttonSourceSelect = view.FindViewById<AppCompatButton>(Resource.Id.buttonSourceSelect);
            _buttonSourceSelect.Click += ButtonSourceSelectOnClick;

            //buttonMute
            _buttonMute = view.FindViewById<AppCompatButton>(Resource.Id.buttonMute);
            _buttonMute.Click += ButtonMuteOnClick;
        }

        private void ButtonVolumeUpOnClick(object sender, EventArgs e)
        {
            // A click is dropped silently unless a service exists and reports StateConnected, so
            // presses while connecting or after a lost link send nothing. The other three handlers
            // use the same guard.
            if (_service != null && _service.GetState() == BluetoothServiceState.StateConnected)
            {
                var request = AlexanderCommands.VolumeUp;
                _service.Transmit(request);
            }
        }

        private void ButtonVolumeDownOnClick(object sender, EventArgs e)
        {
            if (_service != null && _service.GetState() == BluetoothServiceState.StateConnected)
            {
                var request = AlexanderCommands.VolumeDown;
                _service.Transmit(request);
            }
        }
        
        private void ButtonSourceSelectOnClick(object sender, EventArgs e)
        {
            if (_service != null && _service.GetState() == BluetoothServiceState.StateConnected)
            {
                var request = AlexanderCommands.Source;
                _service.Transmit(request);
            }
        }

        private void ButtonMuteOnClick(object sender, EventArgs e)
        {
            if (_service != null && _service.GetState() == BluetoothServiceState.StateConnected)
            {
                var request = AlexanderCommands.Mute;
                _service.Transmit(request);
            }
        }

        private void SetActivityStatusSubTitle(string status)
        {
            // The subtitle is only set when the host is an AppCompatActivity; with any other host
            // the status is not shown.
            if (Activity is AppCompatActivity activity)
            {
                activity.SupportActionBar.Subtitle = status;
            }
        }

        private void EnableControls(bool enable)
        {
            _buttonVolumeUp.Enabled = enable;
            _buttonVolumeDown.Enabled = enable;
            _buttonSourceSelect.Enabled = enable;
            _buttonMute.Enabled = enable;
        }

        private void SetUpBluetooth()
        {
            // DefaultAdapter is null on hardware without Bluetooth, and the next check turns that
            // into an early return.
            _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

            //If bluetooth address or adapter is null return
            if (string.IsNullOrWhiteSpace(_bluetoothAddress) || _bluetoothAdapter == null)
            {
                return;
            }

            //Get bluetooth device
            var device = _bluetoothAdapter.GetRemoteDevice(_bluetoothAddress);

            //If device is null return
            if (device == null)
                return;

            _service = new AlexanderBluetoothService();
            _service.OnServiceStateChanged += (s, e) =>
            {
                // Each service event switches to the UI thread before it touches _connection,
                // views or dialogs, because Android views may only be changed on that thread.
                Activity.RunOnUiThread(() =>
                {
                    // Other states are ignored here; failures and lost links arrive through their
                    // own events below.
                    if (e.State == BluetoothServiceState.StateConnecting)
                    {
                        _connection.UpdateConnectionStatus(DeviceConnectionStatus.Connecting);
                    }
                    if (e.State == BluetoothServiceState.StateConnected)
                    {
                        _connection.UpdateConnectionStatus(DeviceConnectionStatus.Connected);
                    }
                });
            };
            _service.OnServiceConnectionFailed += (s, e) =>
            {
                Activity.RunOnUiThread(() =>
                {
                    // A failed attempt records ConnectionError and shows a dialog whose OK button
                    // only dismisses it; nothing here starts a retry.
                    _connection.UpdateConnectionStatus(DeviceConnectionStatus.ConnectionError);
                    var builder = new AlertDialog.Builder(Activity, Resource.Style.AppCompatAlertDialogStyle);
                    builder.SetTitle("EvveRex");
                    builder.SetMessage("The bluetooth connection to device failed. Please try again.");
                    builder.SetPositiveButton("OK", (sender, args) => { });
                    builder.Show();
                });
            };
            _service.OnServiceConnectionLost += (s, e) =>
            {
                Activity.RunOnUiThread(() =>
                {
                    // A lost link disables the buttons again; they come back only when a later
                    // Connected status reaches the handler below.
                    Toast.MakeText(Activity, "Connection to device was lost... Please wait or connect again.", ToastLength.Long).Show();
                    _connection.UpdateConnectionStatus(DeviceConnectionStatus.ConnectionLost);
                    EnableControls(false);
                });
            };
            _service.OnServiceHeartBeat += (s, e) =>
            {
                Activity.RunOnUiThread(() =>
                {
                    // Each heartbeat reasserts the Connected status, which is the status that
                    // enables the buttons in the handler below.
                    _connection.UpdateConnectionStatus(DeviceConnectionStatus.Connected);
                });
            };
            _connection.OnConnectionStatusChanged += (s, e) =>
            {
                // The subtitle text comes from DeviceConnection.ToConnectionStatusString. Only
                // Connected changes the buttons, and it only enables them.
                var connectionStatus = DeviceConnection.ToConnectionStatusString(e);
                SetActivityStatusSubTitle(connectionStatus);
                if (e == DeviceConnectionStatus.Connected)
                {
                    EnableControls(true);
                }
            };

            // Connect is the last step, after every handler is attached, so no state change from
            // the attempt is missed.
            _service.Connect(device);
        }

        #endregion
    }
}

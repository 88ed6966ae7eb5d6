/*
 * Shows live voltage, current, real power and power factor readings from a device over Bluetooth,
 * each with a running min/max range, and exports or deletes the stored readings. OnCreateView
 * binds the text views, then opens a SuperAthinaBluetoothService to the address that was passed
 * in. Service events are posted to the UI thread, where they update the DeviceConnection status
 * (mirrored into the action bar subtitle) and the readings. OnDestroyView stops the service. The
 * options menu opens a popup whose export path checks storage permission, reads and writes a CSV
 * off the UI thread, then offers the file through a share chooser.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Bluetooth;
using System;
using Android.Content;
using System.Threading;
using EvveRex.Droid.Devices;
using EvveRex.Droid.CustomControls;
using EvveRex.Droid.Devices.SuperAthina;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using System.Globalization;
using System.IO;
using CsvHelper;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Java.Lang.Reflect;
using Android.Support.Design.Widget;
using Android.Net;
using EvveRex.Droid.Helpers;

namespace EvveRex.Droid.Fragments
{
    [Register("com.evverex.droid.fragments.SuperAthinaFragment")]
    public class SuperAthinaFragment : TdFragmentBase
    {
        /// <summary>
        /// The address and the super flag are held in fields, not arguments, so they only survive
        /// recreation because the base class retains the instance. When the system recreates the
        /// fragment through the parameterless constructor, it comes back with no address and opens
        /// no link.
        /// </summary>
        public SuperAthinaFragment() : this(null, false)
        {
        }

        public SuperAthinaFragment(string bluetoothAddress, bool super)
        {
            // Without this flag the system does not call OnCreateOptionsMenu, and the export
            // action would not appear.
            HasOptionsMenu = true;

            _bluetoothAddress = bluetoothAddress;
            _super = super;
            // These are created in the constructor and not in OnCreateView. Because the base class
            // retains the instance, the min/max ranges and the last connection status outlive a
            // recreated view.
            _minMax = new SuperAthinaMeasurementsEntityMinMax();
            _connection = new DeviceConnection();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_super_athina, container, false);

            _tablet = Activity.Resources.GetBoolean(Resource.Boolean.istablet);
            // A new manager is created for each view; OnRequestPermissionsResult forwards system
            // results to it.
            _permissionManager = PermissionManager.Create(this);

            SetUpControls(view);
            // This runs after SetUpControls because service callbacks write to the text views
            // bound there.
            SetUpBluetooth();

            return view;
        }

        public override void OnDestroyView()
        {
            // _service stays null when no address or adapter was available, so there may be
            // nothing to stop.
            if (_service != null)
            {
                _service.Stop();
            }

            base.OnDestroyView();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.super_athina_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Finds the toolbar view for the tapped item so the popup can anchor to it. If the
            // item has no view of its own, v is null and the tap is consumed without showing a
            // popup.
            View v = Activity.FindViewById(item.ItemId);

            int id = item.ItemId;
            if (id == Resource.Id.action_export)
            {
                if (v != null)
                {
                    HandleExportMenu(v);
                }
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void SetUpControls(View view)
        {
            _textViewVrms = view.FindViewById<AppCompatTextView>(Resource.Id.TextViewVrms);
            _textViewVrmsMinMax = view.FindViewById<AppCompatTextView>(Resource.Id.TextViewVrmsMinMax);
            _textViewIrms = view.FindViewById<AppCompatTextView>(Resource.Id.TextViewIrms);
            _textViewIrmsMinMax = view.FindViewById<AppCompatTextView>(Resource.Id.TextViewIrmsMinMax);
            _textViewRealPower = view.FindViewById<AppCompatTextView>(Resource.Id.TextViewRealPower);
            _textViewRealPowerMinMax = view.FindViewById<AppCompatTextView>(Resource.Id.TextViewRealPowerMinMax);
            _textViewPowerFactor = view.FindViewById<AppCompatTextView>(Resource.Id.TextViewPowerFactor);
            _textViewPowerFactorMinMax = view.FindViewById<AppCompatTextView>(Resource.Id.TextViewPowerFactorMinMax);

            _svgImage = view.FindViewById<SvgImageControl>(Resource.Id.SvgImage);
            // Both models share one layout; only the logo changes with the super flag.
            _svgImage.SetImageAsset(_super ? "super_athina_logo.svg" : "athina_logo.svg");
        }

        private void SetActivityStatusSubTitle(string status)
        {
            if (Activity is AppCompatActivity activity)
            {
                activity.SupportActionBar.Subtitle = status;
            }
        }

        private void ClearCurrentMeasurements()
        {
            // Only the current values are blanked; the min/max lines keep their last range.
            _textViewVrms.Text = "-";
            _textViewIrms.Text = "-";
            _textViewRealPower.Text = "-";
            _textViewPowerFactor.Text = "-";
        }

        // Bluetooth
        private void SetUpBluetooth()
        {
            _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

            // With no address, or no Bluetooth adapter on the phone, the fragment stays idle and
            // never creates a service.
            if (string.IsNullOrWhiteSpace(_bluetoothAddress) || _bluetoothAdapter == null)
            {
                return;
            }

            // Get the BluetoothDevice object
            BluetoothDevice device = _bluetoothAdapter.GetRemoteDevice(_bluetoothAddress);
            if (device == null)
            {
                return;
            }

            // Bluetooth Service
            _service = new SuperAthinaBluetoothService();
            _service.OnServiceStateChanged += (s, e) => 
            {
                // Callbacks are posted to the UI thread because they change views and the
                // DeviceConnection, whose handler sets the action bar subtitle.
                Activity.RunOnUiThread(() =>
                {
                    // All other service states are ignored here; failure and loss arrive through
                    // their own events.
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
                    // The status is set before the dialog opens, so the subtitle reads CONNECTION
                    // FAILED while the dialog is showing.
                    _connection.UpdateConnectionStatus(DeviceConnectionStatus.ConnectionError);

                    AlertDialog.Builder builder = new AlertDialog.Builder(Activity, Resource.Style.DialogStyle);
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
                    Toast.MakeText(Activity, "Connection to device was lost... Please wait or connect again.", ToastLength.Long).Show();
                    _connection.UpdateConnectionStatus(DeviceConnectionStatus.ConnectionLost);

                    // Blanks the readings so the screen does not keep showing values from the link
                    // that was lost.
                    ClearCurrentMeasurements();
                });
            };
            // Min/max is updated on the UI thread, the only one that reads it, just before the
            // values are shown, so they already include this measurement.
            _service.OnServiceTimeDomainMeasurementsChanged += (s, e) => 
            {
                var measurement = e.Measurement;

                Activity.RunOnUiThread(() =>
                {
                    _minMax.CalculateMinMax(measurement);

                    // Any measurement that arrives shows the link is up. For example, after a
                    // ConnectionLost the status goes back to Connected without a separate state
                    // event.
                    _connection.UpdateConnectionStatus(DeviceConnectionStatus.Connected);

                    OnNewTimeMeasurements(measurement);
                });
            };
            // Text reaches the subtitle only on a real change, because DeviceConnection filters
            // out repeats. Every status update in this class is made on the UI thread, so this
            // handler runs there too.
            _connection.OnConnectionStatusChanged += (s, e) => 
            {
                var connectionStatusString = DeviceConnection.ToConnectionStatusString(e);
                SetActivityStatusSubTitle(connectionStatusString);
            };

        
            // All handlers are attached before Connect, so no early state change or failure is
            // missed.
            _service.Connect(device);
        }

        private void OnNewTimeMeasurements(SuperAthinaMeasurementsEntity measurements)
        {
            // Voltage and real power are cast to int, which truncates, so 229.8 shows as 229.
            // Current and power factor keep two decimals in the current culture.
            _textViewVrms.Text = measurements.Vrms.HasValue ? ((int)measurements.Vrms.Value).ToString() : "-";
            // A range line is written only once both of its ends exist; until then it keeps the
            // text it already had.
            if (_minMax.VrmsHasMin() && _minMax.VrmsHasMax())
            {
                _textViewVrmsMinMax.Text = string.Format("({0} - {1})", ((int)_minMax.VrmsMin).ToString(), ((int)_minMax.VrmsMax).ToString());
            }
            _textViewIrms.Text = measurements.Irms.HasValue ? measurements.Irms.Value.ToString("0.00") : "-";
            if(_minMax.IrmsHasMin() && _minMax.IrmsHasMax())
            {
                _textViewIrmsMinMax.Text = string.Format("({0} - {1})", _minMax.IrmsMin.ToString("0.00"), _minMax.IrmsMax.ToString("0.00"));
            }
            _textViewRealPower.Text = measurements.RealPower.HasValue ? ((int)measurements.RealPower.Value).ToString() : "-";
            if (_minMax.RealPowerHasMin() && _minMax.RealPowerHasMax())
            {
                _textViewRealPowerMinMax.Text = string.Format("({0} - {1})", ((int)_minMax.RealPowerMin).ToString(), ((int)_minMax.RealPowerMax).ToString());
            }
            _textViewPowerFactor.Text = measurements.PowerFactor.HasValue ? measurements.PowerFactor.Value.ToString("0.00") : "-";
            if (_minMax.PowerFactorHasMin() && _minMax.PowerFactorHasMax())
            {
                _textViewPowerFactorMinMax.Text = string.Format("({0} - {1})", _minMax.PowerFactorMin.ToString("0.00"), _minMax.PowerFactorMax.ToString("0.00"));
            }
        }
        
        // Export
        private void HandleExportMenu(View parent)
        {
            Android.Widget.PopupMenu popupMenu = new Android.Widget.PopupMenu(Activity, parent);
            // Reflection reaches the popup's private mPopup helper and calls
            // setForceShowIcon(true), so item icons are shown in the popup menu.
            Java.Lang.Reflect.Field field = popupMenu.Class.GetDeclaredField("mPopup");
            field.Accessible = true;
            Java.Lang.Object obj = field.Get(popupMenu);
            Java.Lang.Reflect.Method m = obj.Class.GetDeclaredMethod("setForceShowIcon", new Java.Lang.Class[] { Java.Lang.Boolean.Type });
            m.Invoke(obj, new Java.Lang.Object[] { true });

            // Layout
            popupMenu.Inflate(Resource.Menu.children_export);

            // Click
            popupMenu.MenuItemClick += (sender, e) =>
            {
                if (e.Item.ItemId == Resource.Id.action_export_measurements)
                {
                    ExportMeasurements();
                }
                if (e.Item.ItemId == Resource.Id.action_delete_measurements)
                {
                    DeleteAllMeasurements();
                }
            };

            popupMenu.Show();
        }

        private void ExportMeasurements()
        {
            // Storage permission is requested at runtime only from Android 6.0 (API 23) onward.
            // Older versions grant it at install time, so export runs directly.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                _permissionManager
                    .With(Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage)
                    .OnPermissionGranted(new OnGrantedAction(() =>
                    {
                        ExportMeasurementsImpl();
                    }))
                    .OnPermissionDenied(new OnDeniedAction(() =>
                    {
                        // The denial message is attached to the activity's content view; if that
                        // view is not found, nothing is shown.
                        View rootView = Activity.Window.DecorView.RootView.FindViewById(Android.Resource.Id.Content);
                        if (rootView != null)
                        {
                            Snackbar
                                .Make(rootView, "Storage permission was denied.", Snackbar.LengthLong)
                                .SetAction("Settings", (View view) =>
                                {
                                    // Opens this app's page in system settings, where the user can
                                    // grant storage permission by hand.
                                    var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                                    intent.SetData(Android.Net.Uri.FromParts("package", Activity.PackageName, null));
                                    StartActivity(intent);
                                })
                                .Show();
                        }
                    }))
                    .OnPermissionShowRationale(new OnShowRationaleAction((PermissionRequest r) =>
                    {
                        View rootView = Activity.Window.DecorView.RootView.FindViewById(Android.Resource.Id.Content);
                        if (rootView != null)
                        {
                            Snackbar
                                .Make(rootView, "The app requests storage permission to enable measurements sharing.", Snackbar.LengthIndefinite)
                                .SetAction("OK", (View view) =>
                                {
                                    r.AcceptPermissionRationale();
                                })
                                .Show();
                        }
                    }))
                    .Request();
            }
            else
            {
                ExportMeasurementsImpl();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // The system delivers permission results to the fragment. Forwarding them lets the
            // manager match each result to the request started in ExportMeasurements.
            _permissionManager.HandlePermissionResult(requestCode, grantResults);
        }

        private void ExportMeasurementsImpl()
        {
            // The dialog cannot be cancelled, so the user waits until the worker posts back and
            // hides it.
            ShowProgressRing("Preparing data...");

            // The database read and the file write run on a thread-pool thread so the UI stays
            // responsive. Any exception is caught and turned into the error toast.
            ThreadPool.QueueUserWorkItem(new WaitCallback(w =>
            {
                string filePath = string.Empty;
                bool error = false;
                try
                {
                    List<SuperAthinaMeasurementsEntity> measurementsList = EvveRexApplication.Database.GetSuperAthinaMeasurementsItemsAll();
                    filePath = WriteCsvFile(measurementsList);
                }
                catch
                {
                    error = true;
                }

                Activity.RunOnUiThread(() =>
                {
                    HideProgressRing();

                    // An empty path counts as a failure, just as an exception does.
                    if (!error && !string.IsNullOrWhiteSpace(filePath))
                    {
                        ShareCsvFile(filePath);
                    }
                    else
                    {
                        Toast.MakeText(Activity, "An error occurred exporting data... Please try again.", ToastLength.Long).Show();
                    }
                });
            }));
        }

        private void DeleteAllMeasurements()
        {
            ShowProgressRing("Deleting data...");

            // Runs off the UI thread like export, showing the same progress dialog before and
            // hiding it after.
            ThreadPool.QueueUserWorkItem(new WaitCallback(w =>
            {
                bool error = false;
                try
                {
                    EvveRexApplication.Database.DeleteSuperAthinaMeasurementsItemsAll();
                }
                catch
                {
                    error = true;
                }

                Activity.RunOnUiThread(() =>
                {
                    HideProgressRing();

                    // Deleting does not reset the min/max ranges on screen, because those come
                    // from _minMax and not from the database.
                    if (!error)
                    {
                        Toast.MakeText(Activity, "Data deleted.", ToastLength.Long).Show();
                    }
                    else
                    {
                        Toast.MakeText(Activity, "An error occurred deleting data... Please try again.", ToastLength.Long).Show();
                    }
                });
            }));
        }

        /// <summary>
        /// Writes all readings to Downloads/EvveRex/SHARE as a semicolon-separated file with a
        /// header row and returns its full path.
        /// </summary>
        private string WriteCsvFile(List<SuperAthinaMeasurementsEntity> measurementsList)
        {
            string filePath = string.Empty;

            DateTime time = DateTime.Now;

            // The file goes to the public Downloads folder, which is why export first checks
            // storage permission.
            string root = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }

            string baseFolder = System.IO.Path.Combine(root, BaseFolderName);
            if (!Directory.Exists(baseFolder))
            {
                Directory.CreateDirectory(baseFolder);
            }

            string shareFolder = System.IO.Path.Combine(baseFolder, ShareFolderName);
            if (!Directory.Exists(shareFolder))
            {
                Directory.CreateDirectory(shareFolder);
            }

            // Each date part after the year is padded to two digits, so 2 Mar 10:05:07 gives
            // "Athina20190302100507.csv" and names from different times do not collide.
            string filename = string.Format("Athina{0}{1:00}{2:00}{3:00}{4:00}{5:00}.csv", time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
            filePath = System.IO.Path.Combine(shareFolder, filename);

            // Forces "." as the decimal point, so an Irms of 1.234 is written as 1.23 even under a
            // culture whose decimal point is a comma.
            var nfi = new NumberFormatInfo() { NumberDecimalSeparator = "." };

            // The using block disposes the writer, which flushes the file before its path is
            // returned for sharing.
            using (var writer = new StreamWriter(filePath))
            {
                var csv = new CsvWriter(writer);
                csv.Configuration.Delimiter = ";";

                csv.WriteField("Timestamp");
                csv.WriteField("Vrms");
                csv.WriteField("Irms");
                csv.WriteField("RealPower");
                csv.WriteField("PowerFactor");
                csv.NextRecord();

                foreach (SuperAthinaMeasurementsEntity item in measurementsList)
                {
                    // The "u" format writes the yyyy-MM-dd HH:mm:ssZ pattern. It does not convert
                    // a local time to UTC.
                    csv.WriteField(item.Timestamp.ToString("u"));
                    // A missing reading becomes an empty field so the columns stay aligned.
                    // Integer columns are truncated the same way as on screen.
                    csv.WriteField(item.Vrms.HasValue ? ((int)item.Vrms.Value).ToString() : string.Empty);
                    csv.WriteField(item.Irms.HasValue ? item.Irms.Value.ToString("0.00", nfi) : string.Empty);
                    csv.WriteField(item.RealPower.HasValue ? ((int)item.RealPower.Value).ToString() : string.Empty);
                    csv.WriteField(item.PowerFactor.HasValue ? item.PowerFactor.Value.ToString("0.00", nfi) : string.Empty);
                    csv.NextRecord();
                }
            }

            return filePath;
        }

        private void ShareCsvFile(string filePath)
        {
            // The worker posts back later, so the fragment may already be detached; in that case
            // sharing is skipped.
            FragmentActivity activity = Activity;
            if (activity == null)
            {
                return;
            }

            ShareCompat.IntentBuilder
                .From(Activity)
                .SetType("text/comma-separated-values")
                .SetStream(FileProvider.GetUriForFile(activity, activity.GetString(Resource.String.td_file), new Java.IO.File(filePath)))
                .SetChooserTitle("Share data")
                .StartChooser();
        }

        // Data
        private readonly string _bluetoothAddress;
        /// <summary>
        /// Chooses only which logo is shown.
        /// </summary>
        private readonly bool _super;
        private BluetoothAdapter _bluetoothAdapter;
        private SuperAthinaBluetoothService _service;
        /// <summary>
        /// Collects ranges over the fragment's whole lifetime and is updated only on the UI thread.
        /// </summary>
        private readonly SuperAthinaMeasurementsEntityMinMax _minMax;
        /// <summary>
        /// Filters repeated statuses so the subtitle changes only on a real transition.
        /// </summary>
        private readonly DeviceConnection _connection;
        private AppCompatTextView _textViewVrms;
        private AppCompatTextView _textViewVrmsMinMax;
        private AppCompatTextView _textViewIrms;
        private AppCompatTextView _textViewIrmsMinMax;
        private AppCompatTextView _textViewRealPower;
        private AppCompatTextView _textViewRealPowerMinMax;
        private AppCompatTextView _textViewPowerFactor;
        private AppCompatTextView _textViewPowerFactorMinMax;
        private SvgImageControl _svgImage;
        private bool _tablet;
        /// <summary>
        /// Replaced every time OnCreateView runs.
        /// </summary>
        private PermissionManager _permissionManager;
        private static readonly string BaseFolderName = "EvveRex";
        private static readonly string ShareFolderName = "SHARE";
    }
}

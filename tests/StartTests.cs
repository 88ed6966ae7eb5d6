/*
 * Starts the app with a given Bluetooth setup and checks the first screens it shows. ThreeDevices
 * puts a "Phone" between two of the maker's devices, so the list tests also check the filtering. A
 * null setup means no Bluetooth support, and bluetoothOff means an adapter that is switched off.
 * The device-screen tests use FarEnd.DeadPort to get failed links, or live FarEnds to switch
 * between two devices.
 */
using System.IO;
using Xunit;

namespace EvveRex.Droid.Tests
{
    /// <summary>Start, the device list and the device screens, from the launcher as the device starts the app.</summary>
    public class StartTests
    {
        /// <summary>
        /// Entries take addresses ending in 01, 02 and 03 in list order, which the rows below bear
        /// out.
        /// </summary>
        private static readonly string ThreeDevices = AppSession.Bluetooth(("EvveRex SAthina", 1), ("Phone", 2), ("EvveRex Alexander", 3));

        [Fact]
        public void StartOpensDatabaseAndMainScreenWithDeviceListOnTop()
        {
            using var app = new AppSession(ThreeDevices);

            // Start creates the database file in the app's home directory.
            Assert.True(File.Exists(Path.Combine(app.Home, "TdDB.db3")));
            Assert.Contains("== DeviceActivity: EvveRex | SELECT DEVICE\n", app.Do("screen"));
            // The device list is on top at start; going back shows the main screen with its Search
            // and More menu.
            Assert.Contains("== MainActivity: EvveRex\nmenu: main_search_bluetooth \"Search\" main_more \"More\"\nmain_content\n", app.Do("back"));
        }

        [Fact]
        public void DeviceListShowsTheMakersBondedDevices()
        {
            using var app = new AppSession(ThreeDevices);
            // The Phone is left out, but the addresses keep their places, so the list jumps from
            // 01 to 03. Each tile shows the first letter of the model.
            const string rows = "device_select_recylerview\n"
                                + "  item 0: tile S | EvveRex SAthina | Super Athina - Line Conditioner | 00:11:22:33:44:01\n"
                                + "  item 1: tile A | EvveRex Alexander | Alexander - Remote Control Preamplifier | 00:11:22:33:44:03\n";

            Assert.EndsWith(rows, app.Do("screen"));
            // Refresh rebuilds the same rows.
            Assert.EndsWith(rows, app.Do("menu device_select_refresh"));
            Assert.EndsWith("intent: android.settings.BLUETOOTH_SETTINGS\n", app.Do("menu device_select_bluetooth_settings"));
            app.Do("back");
            // Search from the main menu reopens the same list.
            Assert.Contains(rows, app.Do("menu main_search_bluetooth"));
        }

        [Fact]
        public void NoBluetoothEndsTheAppAfterItsDialog()
        {
            using var app = new AppSession(null);

            Assert.Contains("dialog: EvveRex: This application requires a device that supports bluetooth. [OK]", app.Do("screen"));
            Assert.Contains("the app has ended", app.Do("dialog OK"));
        }

        [Fact]
        public void BluetoothOffAsksToTurnItOn()
        {
            using var app = new AppSession(ThreeDevices, bluetoothOff: true);

            Assert.Contains("prompt: an app wants to turn on Bluetooth", app.Do("screen"));
            // Denying leaves the list empty, and refresh asks to turn Bluetooth on again.
            Assert.DoesNotContain("item 0", app.Do("deny"));
            Assert.Contains("prompt: an app wants to turn on Bluetooth", app.Do("menu device_select_refresh"));
            Assert.Contains("item 1: tile A | EvveRex Alexander", app.Do("allow"));
        }

        [Theory]
        [InlineData("EvveRex SAthina", "image: svg super_athina_logo.svg\nTextViewVrms: -\n")]
        [InlineData("EvveRex Athina", "image: svg athina_logo.svg\nTextViewVrms: -\n")]
        [InlineData("EvveRex Alexander", "buttonVolumeUp: VOL + (disabled)\nbuttonVolumeDown: VOL - (disabled)\nbuttonSourceSelect: SOURCE (disabled)\nbuttonMute: MUTE (disabled)\n")]
        public void PickedDeviceOpensItsScreenAndTellsOfAFailedConnection(string name, string shown)
        {
            using var app = new AppSession(AppSession.Bluetooth((name, FarEnd.DeadPort())));

            var screen = app.Do("item 0");
            // Before the failure, the title shows a status beginning with CONN, and the screen
            // shows "-" values or disabled buttons.
            Assert.Contains("== MainActivity: EvveRex | CONN", screen);
            Assert.Contains(shown, screen);
            screen = app.WaitFor("CONNECTION FAILED", screen);
            Assert.Contains("dialog: EvveRex: The bluetooth connection to device failed. Please try again. [OK]", screen);
        }

        [Fact]
        public void PickingAnotherDeviceReplacesTheScreenAndStopsTheServiceBefore()
        {
            using var athina = new FarEnd();
            using var alexander = new FarEnd();
            using var app = new AppSession(AppSession.Bluetooth(("EvveRex SAthina", athina.Port), ("EvveRex Alexander", alexander.Port)));
            app.Do("item 0");
            app.WaitFor("CONNECTED TO DEVICE");

            // Picking the second device replaces the Super Athina readings with the Alexander
            // buttons.
            var screen = app.Do("menu main_search_bluetooth", "item 1");

            Assert.DoesNotContain("TextViewVrms", screen);
            Assert.Contains("buttonMute", screen);
            // The first service is stopped, so its far end sees the link close.
            FarEnd.WaitUntil(() => athina.Closed);
        }
    }
}

/*
 * Drives the app through the Super Athina menu to export and delete stored readings, and through
 * the main menu to the About screen. Each export test starts from SuperAthinaScreenWithAReading,
 * which seeds one reading and gets past a failed connection, so the stored rows come only from
 * that seed. ExportedFile then takes the CSV name from the share chooser line and reads that file
 * back from the session's storage. Together they check both the intent and the file it points at.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EvveRex.Droid.Devices.SuperAthina;
using Xunit;

namespace EvveRex.Droid.Tests
{
    /// <summary>Export and delete of the stored readings, the storage permission, and the About screen.</summary>
    public class ExportTests
    {
        /// <summary>
        /// This is the share chooser line only up to the file name, whose timestamp digits change
        /// with each export, so WaitFor matches any export.
        /// </summary>
        private const string Share = "intent: android.intent.action.CHOOSER intent=[android.intent.action.SEND type=text/comma-separated-values "
                                     + "stream=content://com.evverex.droid.fileprovider/external_files/Download/EvveRex/SHARE/Athina";

        /// <summary>The Super Athina screen, its connection failed, with one reading stored.</summary>
        private static AppSession SuperAthinaScreenWithAReading()
        {
            // The device points at FarEnd.DeadPort and the helper waits for CONNECTION FAILED, so
            // no live frames join the seeded reading.
            var app = new AppSession(AppSession.Bluetooth(("EvveRex SAthina", FarEnd.DeadPort())));
            // The seeded frame parses to 230.5 W real power, 230.4 V, 4.7 A and a power factor of
            // 0.97, as RulesTests checks.
            EvveRexApplication.Database.InsertSuperAthinaMeasurementsItem(new SuperAthinaMeasurementsEntity("2305 x 230.4 47 0.97"));
            app.Do("item 0");
            app.WaitFor("CONNECTION FAILED");
            // Dismissing the failure dialog frees the screen for the menu steps that each test
            // begins with.
            app.Do("dialog OK");
            return app;
        }

        private static string[] ExportedFile(AppSession app, string screen)
        {
            // The file name is taken from the chooser's stream path: Athina, then 14 digits, then
            // .csv.
            var name = Regex.Match(screen, @"SHARE/(Athina\d{14}\.csv)\] title=""Share data""").Groups[1].Value;
            return File.ReadAllLines(Path.Combine(app.Storage, "Download", "EvveRex", "SHARE", name));
        }

        [Fact]
        public void ExportWritesTheReadingsToCsvAndSharesIt()
        {
            using var app = SuperAthinaScreenWithAReading();

            Assert.Contains("popup: action_export_measurements \"Export measurements\" action_delete_measurements \"Delete measurements\"", app.Do("menu action_export"));
            // On the first export both storage permissions are requested; allowing them is what
            // lets the chooser appear.
            Assert.Contains("permission: android.permission.READ_EXTERNAL_STORAGE, android.permission.WRITE_EXTERNAL_STORAGE", app.Do("popup action_export_measurements"));
            var lines = ExportedFile(app, app.WaitFor(Share, app.Do("allow")));

            Assert.Equal("Timestamp;Vrms;Irms;RealPower;PowerFactor", lines[0]);
            // Vrms 230.4 is written as 230, Irms 4.7 as 4.70 and real power 230.5 as 230. Only the
            // timestamp's shape is checked, UTC with a trailing Z.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\dZ;230;4\.70;230;0\.97$", lines[1]);
            Assert.Equal(2, lines.Length);
            // Once the permission is granted, a second export reaches the chooser with no
            // permission line.
            Assert.DoesNotContain("permission:", app.WaitFor(Share, app.Do("menu action_export", "popup action_export_measurements")));
        }

        [Fact]
        public void DeniedStoragePermissionPointsToSettingsThenAsksWithARationale()
        {
            using var app = SuperAthinaScreenWithAReading();

            // Denying the permission shows a snackbar whose action opens this app's settings page.
            Assert.Contains("snackbar: Storage permission was denied. [Settings]", app.Do("menu action_export", "popup action_export_measurements", "deny"));
            Assert.Contains("intent: android.settings.APPLICATION_DETAILS_SETTINGS package:com.evverex.droid", app.Do("snackbar"));
            // After one denial, the next export first shows a rationale snackbar; its OK leads to
            // the request, and allowing it then shares.
            Assert.Contains("snackbar: The app requests storage permission to enable measurements sharing. [OK]", app.Do("menu action_export", "popup action_export_measurements"));
            Assert.Contains("permission: android.permission.READ_EXTERNAL_STORAGE", app.Do("snackbar"));
            app.WaitFor(Share, app.Do("allow"));
        }

        [Fact]
        public void DeleteRemovesEveryStoredReading()
        {
            using var app = SuperAthinaScreenWithAReading();

            // Delete needs no permission and confirms with a toast.
            app.WaitFor("toast: Data deleted.", app.Do("menu action_export", "popup action_delete_measurements"));

            Assert.Empty(EvveRexApplication.Database.GetSuperAthinaMeasurementsItemsAll());
            var screen = app.WaitFor(Share, app.Do("menu action_export", "popup action_export_measurements", "allow"));
            // After a delete, export still writes a file, but it holds the header alone.
            Assert.Equal(new[] { "Timestamp;Vrms;Irms;RealPower;PowerFactor" }, ExportedFile(app, screen));
        }

        [Fact]
        public void AboutShowsTheVersionAndSendsEachLink()
        {
            // No device is picked, so the port goes unused; back closes the device list that is on
            // top at start, making the main menu reachable.
            using var app = new AppSession(AppSession.Bluetooth(("EvveRex SAthina", 1)));
            app.Do("back");

            Assert.Contains("popup: more_popup_about \"About\"", app.Do("menu main_more"));
            Assert.Contains("== AboutActivity: EvveRex | ABOUT (1.0)\n", app.Do("popup more_popup_about"));
            // Each contact field sends one intent when tapped; the asserts pin each action and
            // target exactly.
            Assert.Contains("intent: android.intent.action.VIEW geo:37.9937241,23.7236734?q=37.9937241,23.7236734 (EvveRex)", app.Do("tap textViewPostalAddress"));
            Assert.Contains("intent: android.intent.action.DIAL tel:+15550100200", app.Do("tap textViewTelephone"));
            Assert.Contains("intent: android.intent.action.VIEW http://www.amp-maker.example", app.Do("tap textViewWeb"));
            Assert.Contains("intent: android.intent.action.SENDTO mailto:info@amp-maker.example", app.Do("tap textViewEmail"));
            Assert.Contains("intent: android.intent.action.VIEW https://www.facebook.com/", app.Do("tap textViewFacebook"));
            // Both up and back return to MainActivity.
            Assert.Contains("== MainActivity: EvveRex\n", app.Do("up"));
            Assert.Contains("== MainActivity: EvveRex\n", app.Do("menu main_more", "popup more_popup_about", "back"));
        }
    }
}

/*
 * Points the Bluetooth list at a FarEnd port, so what the app writes shows up in far.Received, and
 * what far.Send writes reaches the app as device data. The Alexander tests check the outgoing
 * command characters: one per tap, repeats while a button is held, and '_' keep-alives. They also
 * check the link state after the far end closes. The Super Athina tests feed '#...&' frames and
 * read the screen and the database. Timing rests on WaitFor, FarEnd.WaitUntil and fixed sleeps.
 */
using System.Linq;
using System.Threading;
using Android.Bluetooth;
using Android.Views;
using EvveRex.Droid.CustomControls;
using EvveRex.Droid.Devices.Alexander;
using Xunit;

namespace EvveRex.Droid.Tests
{
    /// <summary>The Alexander remote and the Super Athina monitor over a live link, the far end a TCP listener.</summary>
    public class LinkTests
    {
        [Fact]
        public void AlexanderRemoteSendsOneCommandPerTapRepeatsWhileHeldAndKeepsTheLinkAlive()
        {
            using var far = new FarEnd();
            using var app = new AppSession(AppSession.Bluetooth(("EvveRex Alexander", far.Port)));
            app.Do("item 0");

            // Once connected, none of the four buttons is marked disabled.
            Assert.Contains("buttonVolumeUp: VOL +\nbuttonVolumeDown: VOL -\nbuttonSourceSelect: SOURCE\nbuttonMute: MUTE\n", app.WaitFor("CONNECTED TO DEVICE"));
            app.Do("tap buttonVolumeUp", "tap buttonVolumeDown", "tap buttonSourceSelect", "tap buttonMute");
            // Each tap sends one character: + for volume up, - for volume down, S for source and M
            // for mute.
            FarEnd.WaitUntil(() => far.Received.Count(c => "+-SM".Contains(c)) >= 4);
            // The sleep lets any stray repeats arrive before the exact check. '_' is filtered out
            // because keep-alives can fall between the commands.
            Thread.Sleep(1200);
            Assert.Equal("+-SM", new string(far.Received.Where(c => c != '_').ToArray()));

            // Holding the button for 1000 ms repeats volume up, so at least four '+' arrive. The
            // '_' wait then shows that keep-alives flow while the link is up.
            app.Do("hold buttonVolumeUp 1000");
            FarEnd.WaitUntil(() => far.Received.Count(c => c == '+') >= 4);
            FarEnd.WaitUntil(() => far.Received.Contains('_'));
        }

        [Fact]
        public void AlexanderFarEndClosingLosesTheLink()
        {
            using var far = new FarEnd();
            using var app = new AppSession(AppSession.Bluetooth(("EvveRex Alexander", far.Port)));
            app.Do("item 0");
            app.WaitFor("CONNECTED TO DEVICE");

            // The app must notice the closed socket itself; it then reports the loss and disables
            // the buttons.
            far.Close();

            var screen = app.WaitFor("CONNECTION LOST");
            Assert.Contains("toast: Connection to device was lost... Please wait or connect again.", screen);
            Assert.Contains("buttonVolumeUp: VOL + (disabled)", screen);
        }

        [Fact]
        public void AlexanderCommandQueuedBeforeTheLinkGoesOutOnceConnected()
        {
            using var far = new FarEnd();
            using var app = new AppSession(AppSession.Bluetooth(("EvveRex Alexander", far.Port)));
            // The service is used with no screen. Transmit before Connect queues the commands, and
            // the far end must receive them first, in call order, as "SM".
            var service = new AlexanderBluetoothService();

            service.Transmit(AlexanderCommands.Source);
            service.Transmit(AlexanderCommands.Mute);
            service.Connect(BluetoothAdapter.DefaultAdapter.GetRemoteDevice("00:11:22:33:44:01"));

            FarEnd.WaitUntil(() => far.Received.StartsWith("SM"));
            // No screen owns this service, so the test stops it itself.
            service.Stop();
        }

        [Fact]
        public void AutoRepeatButtonClicksOncePerTapAndCancelEndsTheRepeat()
        {
            using var app = new AppSession(null);
            var clicks = 0;
            // The button is built on the UI thread through Device.Ui, and the touch events are fed
            // the same way.
            var button = app.Device.Ui(() => new AutoRepeatButton(new Android.Content.Context()));
            button.Click += (s, e) => clicks++;

            // A Down followed by an Up is one tap and gives one click.
            app.Device.Ui(() => button.OnTouchEvent(new MotionEvent(MotionEventActions.Down)) && button.OnTouchEvent(new MotionEvent(MotionEventActions.Up)));
            Assert.Equal(1, clicks);
            // A Down followed by a Cancel adds exactly one click. The 800 ms sleep gives any
            // repeat time to fire, so a count still at 2 shows that Cancel ended it.
            app.Device.Ui(() => button.OnTouchEvent(new MotionEvent(MotionEventActions.Down)) && button.OnTouchEvent(new MotionEvent(MotionEventActions.Cancel)));
            Thread.Sleep(800);
            Assert.Equal(2, clicks);
        }

        [Fact]
        public void SuperAthinaShowsLiveReadingsWithMinMaxAndStoresThem()
        {
            using var far = new FarEnd();
            using var app = new AppSession(AppSession.Bluetooth(("EvveRex SAthina", far.Port)));
            app.Do("item 0");
            app.WaitFor("CONNECTED TO DEVICE");

            // A frame runs from '#' to '&'. This one puts 230 on the Vrms field.
            far.Send("#2305 x 230.4 47 0.97&");
            app.WaitFor("TextViewVrms: 230\n");
            // The second frame is split across two sends 1200 ms apart, so the app must keep
            // "#2299 x 229" and join it with ".1 52 0.95&" to read 229.1. The trailing "#garbage&"
            // frame must change nothing.
            far.Send("#2299 x 229");
            Thread.Sleep(1200);
            far.Send(".1 52 0.95&#garbage&");

            var screen = app.WaitFor("TextViewVrms: 229\n");
            // The min/max values span both frames: Vrms 229.1 to 230.4, shown as (229 - 230); Irms
            // 4.70 to 5.20; power factor 0.95 to 0.97.
            Assert.Contains("TextViewVrms: 229\nTextViewVrmsMinMax: (229 - 230)\nTextViewIrms: 5.20\nTextViewIrmsMinMax: (4.70 - 5.20)\n"
                            + "TextViewRealPower: 229\nTextViewRealPowerMinMax: (229 - 230)\nTextViewPowerFactor: 0.95\nTextViewPowerFactorMinMax: (0.95 - 0.97)\n", screen);
            Thread.Sleep(1200);
            // Only the two good frames are stored. The sleep gives the write time to land.
            Assert.Equal(new[] { 229.1f, 230.4f }, EvveRexApplication.Database.GetSuperAthinaMeasurementsItemsAll().Select(m => m.Vrms.Value).OrderBy(v => v));
        }

        [Fact]
        public void SuperAthinaSilenceLosesTheLinkUntilTheNextFrame()
        {
            using var far = new FarEnd();
            using var app = new AppSession(AppSession.Bluetooth(("EvveRex Athina", far.Port)));
            app.Do("item 0");
            far.Send("#2305 x 230.4 47 0.97&");
            app.WaitFor("TextViewVrms: 230\n");

            // With no further frames, the status turns to CONNECTION LOST even though the far end
            // stays open. The live Vrms resets to "-" while its min/max keep 230.
            var screen = app.WaitFor("CONNECTION LOST");
            Assert.Contains("toast: Connection to device was lost... Please wait or connect again.", screen);
            Assert.Contains("TextViewVrms: -\nTextViewVrmsMinMax: (230 - 230)\n", screen);

            // The next frame alone brings back CONNECTED TO DEVICE and shows its reading.
            far.Send("#2299 x 229.1 52 0.95&");
            Assert.Contains("TextViewVrms: 229\n", app.WaitFor("CONNECTED TO DEVICE"));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using Xunit;

// The stand-in device and the app keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvveRex.Droid.Tests
{
    /// <summary>The app launched on the stand-in device, with its home, shared storage and bonded devices of its own.</summary>
    public sealed class AppSession : IDisposable
    {
        public readonly string Home = Directory.CreateTempSubdirectory().FullName;
        public readonly string Storage = Directory.CreateTempSubdirectory().FullName;
        public readonly Device Device;

        public AppSession(string bluetooth, bool bluetoothOff = false)
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE", Storage);
            Environment.SetEnvironmentVariable("ANDROID_BLUETOOTH", bluetooth);
            Environment.SetEnvironmentVariable("ANDROID_BLUETOOTH_OFF", bluetoothOff ? "1" : null);
            Device = Device.Launch(typeof(EvveRexApplication).Assembly);
        }

        /// <summary>"NAME|ADDRESS|PORT" joined by ';', the addresses numbered from 01.</summary>
        public static string Bluetooth(params (string Name, int Port)[] devices) =>
            string.Join(";", devices.Select((d, i) => $"{d.Name}|00:11:22:33:44:{i + 1:00}|{d.Port}"));

        /// <summary>Runs the commands, each of which must be right, and returns the last screen.</summary>
        public string Do(params string[] commands)
        {
            var screen = string.Empty;
            foreach (var command in commands)
            {
                screen = Device.Execute(command);
                Assert.DoesNotContain("\n! ", screen);
            }
            return screen;
        }

        /// <summary>Lets time pass on the device until the screen (first the one given) shows the text.</summary>
        public string WaitFor(string text, string screen = null, int milliseconds = 10000)
        {
            screen ??= Device.Execute("screen");
            for (var waited = 0; !screen.Contains(text) && waited < milliseconds; waited += 100)
                screen = Device.Execute("wait 100");
            Assert.Contains(text, screen);
            return screen;
        }

        public void Dispose() => Device.Quit();
    }

    /// <summary>A device's far end: a TCP listener on loopback that keeps what it receives.</summary>
    public sealed class FarEnd : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly StringBuilder _received = new StringBuilder();
        private readonly Task<TcpClient> _accepted;

        public FarEnd()
        {
            _listener.Start();
            _accepted = _listener.AcceptTcpClientAsync();
            _accepted.ContinueWith(async accepted =>
            {
                var buffer = new byte[256];
                int read;
                try
                {
                    while ((read = await accepted.Result.GetStream().ReadAsync(buffer)) > 0)
                        lock (_received)
                            _received.Append(Encoding.ASCII.GetString(buffer, 0, read));
                }
                catch (Exception) { }
                Closed = true;
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public bool Closed { get; private set; }

        public string Received
        {
            get { lock (_received) return _received.ToString(); }
        }

        public void Send(string text)
        {
            _accepted.Wait(5000);
            _accepted.Result.GetStream().Write(Encoding.ASCII.GetBytes(text));
        }

        public void Close()
        {
            if (_accepted.IsCompletedSuccessfully)
                _accepted.Result.Close();
            _listener.Stop();
        }

        public void Dispose() => Close();

        /// <summary>A loopback port with nothing listening.</summary>
        public static int DeadPort()
        {
            using var far = new FarEnd();
            return far.Port;
        }

        public static void WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            for (var waited = 0; !condition() && waited < milliseconds; waited += 50)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}

// Stand-in for Android.Bluetooth of Mono.Android: not the real binding, and no radio. The adapter's bonded devices
// come from ANDROID_BLUETOOTH ("NAME|ADDRESS|PORT" joined by ';'; unset: no Bluetooth, so DefaultAdapter is null);
// ANDROID_BLUETOOTH_OFF=1 starts the adapter disabled. A device's RFCOMM socket is a TCP connection to 127.0.0.1:PORT,
// where any listener on this machine plays the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.Runtime;
using Java.IO;
using Java.Util;

namespace Android.Bluetooth
{
    /// <summary>
    /// DefaultAdapter reads the settings once under a lock and keeps that adapter until Reset,
    /// which Device.Launch calls; each socket wraps one TcpClient in a Java-style input stream,
    /// which gives -1 at the end of data, and in an output stream, and both turn socket failures
    /// into Java.IO.IOException.
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        private static readonly object Lock = new object();
        private static BluetoothAdapter _defaultAdapter;
        private static bool _read;
        private readonly List<BluetoothDevice> _bondedDevices;

        private BluetoothAdapter(List<BluetoothDevice> bondedDevices, bool enabled)
        {
            _bondedDevices = bondedDevices;
            IsEnabled = enabled;
        }

        public static BluetoothAdapter DefaultAdapter
        {
            get
            {
                lock (Lock)
                {
                    if (!_read)
                    {
                        var setting = Environment.GetEnvironmentVariable("ANDROID_BLUETOOTH");
                        _defaultAdapter = setting == null ? null : new BluetoothAdapter(
                            setting.Split(';', StringSplitOptions.RemoveEmptyEntries)
                                .Select(d => d.Split('|'))
                                .Select(p => new BluetoothDevice(p[0], p[1], int.Parse(p[2])))
                                .ToList(),
                            Environment.GetEnvironmentVariable("ANDROID_BLUETOOTH_OFF") != "1");
                        _read = true;
                    }
                    return _defaultAdapter;
                }
            }
        }

        /// <summary>A new launch of the device reads the settings again.</summary>
        internal static void Reset()
        {
            lock (Lock)
                _read = false;
        }

        public bool IsEnabled { get; internal set; }

        public ICollection<BluetoothDevice> BondedDevices => IsEnabled ? _bondedDevices : new List<BluetoothDevice>();

        /// <summary>
        /// Only a bonded device is found and any other address gives null; Android returns a device
        /// object for any well-formed address and throws IllegalArgumentException for a malformed
        /// one.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address) => _bondedDevices.FirstOrDefault(d => d.Address == address);

        public bool CancelDiscovery() => IsEnabled;
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        private readonly int _port;

        internal BluetoothDevice(string name, string address, int port)
        {
            Name = name;
            Address = address;
            _port = port;
        }

        public string Name { get; }
        public string Address { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(_port);

        /// <summary>
        /// The UUID is ignored and the insecure socket connects to the same port as the secure one;
        /// on Android the UUID selects the service on the remote device.
        /// </summary>
        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(_port);
    }

    /// <summary>Connected from Connect until Close; a refused connection or a failed read or write throws Java.IO.IOException.</summary>
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly int _port;
        private readonly TcpClient _client = new TcpClient();
        private volatile bool _connected;

        internal BluetoothSocket(int port)
        {
            _port = port;
            InputStream = new InputStreamInvoker(new SocketInputStream(this));
            OutputStream = new SocketOutputStream(this);
        }

        public System.IO.Stream InputStream { get; }
        public System.IO.Stream OutputStream { get; }
        public bool IsConnected => _connected;

        public void Connect()
        {
            try
            {
                _client.Connect(IPAddress.Loopback, _port);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                throw new IOException("read failed, socket might closed or timeout", e);
            }
            _connected = true;
        }

        public void Close()
        {
            _connected = false;
            _client.Close();
        }

        private T Io<T>(Func<NetworkStream, T> action)
        {
            try
            {
                return action(_client.GetStream());
            }
            catch (Exception e) when (e is System.IO.IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                throw new IOException("socket closed", e);
            }
        }

        private sealed class SocketInputStream : InputStream
        {
            private readonly BluetoothSocket _socket;
            public SocketInputStream(BluetoothSocket socket) { _socket = socket; }

            public override int Available() => _socket._connected ? _socket.Io(s => _socket._client.Available) : 0;

            public override int Read(byte[] buffer, int offset, int length)
            {
                var read = _socket.Io(s => s.Read(buffer, offset, length));
                return read == 0 ? -1 : read;
            }
        }

        private sealed class SocketOutputStream : System.IO.Stream
        {
            private readonly BluetoothSocket _socket;
            public SocketOutputStream(BluetoothSocket socket) { _socket = socket; }

            public override void Write(byte[] buffer, int offset, int count) => _socket.Io(s =>
            {
                s.Write(buffer, offset, count);
                return count;
            });

            public override void Flush() => _socket.Io(s =>
            {
                s.Flush();
                return 0;
            });

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => _socket._connected;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}

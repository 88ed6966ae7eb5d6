/*
 * Keeps one outgoing Bluetooth RFCOMM link to a device and turns the text it sends into
 * measurement records. Connect starts a connect thread that opens the socket. On success Connected
 * starts a connected thread that polls the input stream and cuts the text into frames that start
 * with '#' and end with '&'. Each frame is parsed into a SuperAthinaMeasurementsEntity, announced
 * through OnServiceTimeDomainMeasurementsChanged and stored. Five seconds without a complete frame
 * report the link lost. Synchronized methods and the threads' lock blocks share the service
 * object's monitor, and events are raised on whichever thread caused them.
 */
using System.Runtime.CompilerServices;
using Android.Bluetooth;
using Android.OS;
using Android.Util;
using Java.IO;
using Java.Lang;
using Java.Util;
using EvveRex.Droid.Devices;

namespace EvveRex.Droid.Devices.SuperAthina
{
    public class SuperAthinaBluetoothService
    {
        #region constructor

        public SuperAthinaBluetoothService()
        {
            _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            _state = BluetoothServiceState.StateNone;
        }

        #endregion

        #region fields

        private const string TAG = "SuperAthinaBluetoothService";
        /// <summary>
        /// Service record UUID passed to both socket factory calls, so every device is reached
        /// through the same one.
        /// </summary>
        private static readonly UUID _UUID = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
        private readonly BluetoothAdapter _bluetoothAdapter;
        private BluetoothServiceConnectThread _connectThread;
        private BluetoothServiceConnectedThread _connectedThread;

        private BluetoothServiceState _state;

        #endregion

        #region Methods

        /// <summary>
        /// Synchronized locks this instance, the same monitor as lock(_service) in the threads;
        /// OnServiceStateChanged handlers run while it is held, on the thread that changed the
        /// state.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SetState(BluetoothServiceState state)
        {
            _state = state;
            OnServiceStateChanged?.Invoke(this, new BluetoothServiceStateChangedEventArgs(state));
        }

        /// <summary>
        /// Locked read, so a caller sees the state last set by any thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public BluetoothServiceState GetState()
        {
            return _state;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Connect(BluetoothDevice device)
        {
            // Cancels only an attempt still in the Connecting state. Its closed socket makes its
            // Connect throw, and since it is then no longer _connectThread, it stays silent.
            if (_state == BluetoothServiceState.StateConnecting)
            {
                _connectThread?.Cancel();
                _connectThread = null;
            }

            // Cancel any thread currently running a connection
            _connectedThread?.Cancel();
            _connectedThread = null;

            // Start the thread to connect with the given device
            _connectThread = new BluetoothServiceConnectThread(device, this);
            // Starting before SetState is harmless: the thread reports only through this monitor,
            // which Connect holds until it returns, so Connecting is always seen first.
            _connectThread.Start();
            SetState(BluetoothServiceState.StateConnecting);
        }

        /// <summary>
        /// Entered from the connect thread inside lock(_service), re-entering the same monitor.
        /// That thread has already cleared _connectThread, so the cancel below leaves the
        /// handed-over socket open.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void Connected(BluetoothSocket socket, BluetoothDevice device)
        {
            // Cancel the thread that completed the connection
            _connectThread?.Cancel();
            _connectThread = null;

            // Cancel any thread currently running a connection
            _connectedThread?.Cancel();
            _connectedThread = null;

            // Start the thread to manage the connection and perform transmissions
            _connectedThread = new BluetoothServiceConnectedThread(socket, this);
            _connectedThread.Start();
            SetState(BluetoothServiceState.StateConnected);
        }

        /// <summary>
        /// Closing the sockets ends a waiting connect attempt or the reading loop; a cancelled
        /// attempt reports no failure because it is no longer _connectThread.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Stop()
        {
            _connectThread?.Cancel();
            _connectThread = null;

            _connectedThread?.Cancel();
            _connectedThread = null;

            SetState(BluetoothServiceState.StateNone);
        }

        /// <summary>
        /// SetState takes the lock; the failure event follows on the connect thread.
        /// </summary>
        private void ConnectionFailed()
        {
            SetState(BluetoothServiceState.StateNone);
            OnServiceConnectionFailed?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Called from the connected thread on a timeout and on read errors; each call sets
        /// StateNone and raises the event.
        /// </summary>
        private void ConnectionLost()
        {
            SetState(BluetoothServiceState.StateNone);
            OnServiceConnectionLost?.Invoke(this, new System.EventArgs());
        }

        #endregion

        #region Classes

        /// <summary>
        /// Register gives this Java.Lang.Thread subclass a fixed Java class name for the Android
        /// runtime.
        /// </summary>
        [Android.Runtime.Register("com.evverex.droid.threads.SuperAthinaBluetoothServiceConnectThread")]
        protected class BluetoothServiceConnectThread : Thread
        {
            #region Constructor

            /// <summary>
            /// Only builds the socket, insecure RFCOMM above Honeycomb and secure otherwise; a
            /// creation error leaves it null for Run to report.
            /// </summary>
            public BluetoothServiceConnectThread(BluetoothDevice device, SuperAthinaBluetoothService service)
            {
                _device = device;
                _service = service;

                try
                {
                    _socket = Build.VERSION.SdkInt > BuildVersionCodes.Honeycomb
                        ? device.CreateInsecureRfcommSocketToServiceRecord(_UUID)
                        : device.CreateRfcommSocketToServiceRecord(_UUID);
                }
                catch (IOException e)
                {
                    Log.Error(TAG, "create() failed", e);
                }
            }

            #endregion

            #region Methods

            public override void Run()
            {
                // A socket that could not be created fails the attempt, as a refused connect does.
                if (_socket == null)
                {
                    _service.ConnectionFailed();
                    return;
                }

                // Always cancel discovery because it will slow down a connection
                _service._bluetoothAdapter.CancelDiscovery();

                // Make a connection to the BluetoothSocket
                try
                {
                    // This is a blocking call and will only return on a
                    // successful connection or an exception
                    _socket.Connect();
                }
                catch (IOException e)
                {
                    // An attempt that a Connect or Stop has cancelled, closing its socket, is no
                    // failure.
                    lock (_service)
                    {
                        if (_service._connectThread == this)
                            _service.ConnectionFailed();
                    }
                    Log.Error(TAG, "unable to connect() socket", e);
                    try
                    {
                        // Close errors are only logged, so Run always ends after a failed connect.
                        _socket.Close();
                    }
                    catch (IOException e2)
                    {
                        Log.Error(TAG, "unable to close() socket during connection failure", e2);
                    }

                    return;
                }

                // Cleared before Connected so that Connected's cancel of _connectThread cannot
                // close the socket just handed over. Both run under the service's lock, so an
                // attempt that a Connect or Stop has cancelled meanwhile hands nothing over.
                lock (_service)
                {
                    if (_service._connectThread != this)
                        return;
                    _service._connectThread = null;

                    // Start the connected thread to manage data transmissions
                    _service.Connected(_socket, _device);
                }
            }

            /// <summary>
            /// Closing is how an attempt is aborted, since it unblocks Run's Connect; errors are
            /// only logged.
            /// </summary>
            public void Cancel()
            {
                try
                {
                    _socket?.Close();
                }
                catch (IOException e)
                {
                    Log.Error(TAG, "close() of connect socket failed", e);
                }
            }

            #endregion

            #region fields

            private readonly BluetoothSocket _socket;
            private readonly SuperAthinaBluetoothService _service;
            private readonly BluetoothDevice _device;

            #endregion
        }

        /// <summary>
        /// Owns the live socket and only reads from it: each complete '#...&amp;' frame becomes one
        /// measurement, and five seconds without a complete frame are reported as a lost link.
        /// </summary>
        [Android.Runtime.Register("com.evverex.droid.threads.SuperAthinaBluetoothServiceConnectedThread")]
        private class BluetoothServiceConnectedThread : Thread
        {
            #region Constructor

            /// <summary>
            /// If InputStream throws, _inStream stays null and Run returns at once without
            /// reporting anything. The frame buffer is made once here and reused for every frame.
            /// </summary>
            public BluetoothServiceConnectedThread(BluetoothSocket socket, SuperAthinaBluetoothService service)
            {
                _socket = socket;
                _service = service;
                _hasTimedOut = false;
                _timeSinceLastEvent = System.DateTime.Now.Ticks;
                _measurementsBufferSize = 0;
                _measurementsBuffer = new char[MaxMeasurementsBufferSize];
                _newMeasurements = false;

                try
                {
                    _inStream = socket.InputStream;
                }
                catch (IOException e)
                {
                    Log.Error(TAG, "temp sockets not created", e);
                }
            }

            #endregion

            #region methods

            public override void Run()
            {
                if ((_service == null) || (_socket == null) || (_inStream == null))
                {
                    return;
                }

                // The loop ends when Cancel or Stop closes the socket, or on an I/O error caught
                // below; a timeout alone does not end it.
                while (_socket.IsConnected)
                {
                    try
                    {
                        // Example: 5 × 10,000,000 = 50,000,000 ticks, so five seconds after the
                        // last complete frame ConnectionLost is raised once; _hasTimedOut blocks
                        // repeats until another frame completes.
                        if ((System.DateTime.Now.Ticks - _timeSinceLastEvent > TimeOut * System.TimeSpan.TicksPerSecond) && (!_hasTimedOut))
                        {
                            _hasTimedOut = true;
                            _service.ConnectionLost();
                        }

                        // With nothing to read, the loop goes straight back round without the
                        // sleep, so it keeps polling while idle.
                        if (!_inStream.CanRead || !System.IO.AndroidExtensions.IsDataAvailable(_inStream))
                        {
                            continue;
                        }

                        // 1024 is used only when the stream is not an InputStreamInvoker;
                        // otherwise the buffer is sized to the bytes the Java stream reports
                        // available.
                        var maxBufferSize = 1024;

                        if (_inStream is Android.Runtime.InputStreamInvoker)
                        {
                            var ais = _inStream as Android.Runtime.InputStreamInvoker;
                            maxBufferSize = ais.BaseInputStream.Available();
                        }

                        var buffer = new byte[maxBufferSize];
                        // Read may return fewer bytes than asked; only the returned count is
                        // decoded as ASCII.
                        var bytes = _inStream.Read(buffer, 0, maxBufferSize);
                        var receivedMessage = System.Text.Encoding.ASCII.GetString(buffer, 0, bytes);

                        // A read that is only whitespace is skipped, also without the sleep.
                        if (string.IsNullOrWhiteSpace(receivedMessage))
                        {
                            continue;
                        }

                        // Frame state lives in fields, so a frame split across reads is joined.
                        // Example: for "#1234 0 230.5 57 0.98&", '#' empties the buffer, the 20
                        // characters between are stored, and '&' emits "1234 0 230.5 57 0.98".
                        foreach (var character in receivedMessage)
                        {
                            switch (character)
                            {
                                case StartOfMeasurements:
                                    _measurementsBufferSize = 0;
                                    _newMeasurements = false;
                                    break;
                                case EndOfMeasurements:
                                    _newMeasurements = true;
                                    break;
                                default:
                                    // Characters past 256 in one frame are dropped, so a longer
                                    // frame is emitted cut short.
                                    if (_measurementsBufferSize < MaxMeasurementsBufferSize)
                                    {
                                        _measurementsBuffer[_measurementsBufferSize++] = character;
                                    }

                                    // Moves on to the next character; only '#' and '&' reach the
                                    // check below.
                                    continue;
                            }

                            // True only after '&'. The count is reset only by '#', so text after
                            // '&' without a new '#' is added to the previous frame.
                            if (!_newMeasurements)
                            {
                                continue;
                            }

                            // Copied so the string holds exactly this frame's characters while the
                            // shared buffer can be refilled.
                            var measurementsBuffer = new char[_measurementsBufferSize];
                            System.Array.Copy(_measurementsBuffer, 0, measurementsBuffer, 0,
                                _measurementsBufferSize);
                            // A complete frame resets the timeout even if none of its values
                            // parse.
                            _hasTimedOut = false;
                            _timeSinceLastEvent = System.DateTime.Now.Ticks;
                            // An empty frame, "#&", gives an empty string, which parses to no
                            // values and is dropped.
                            OnNewMeasurements(new string(measurementsBuffer));
                        }

                        // Pause after each read that had data; framing state carries over to the
                        // next read.
                        Sleep(milliSecondsWait);
                    }
                    // The .NET stream wrapper may throw the .NET IOException in place of Java's.
                    catch (System.Exception e) when (e is IOException || e is System.IO.IOException)
                    {
                        Log.Error(TAG, "disconnected", e);
                        // The loop stops here; nothing else tries to read from this socket.
                        _service.ConnectionLost();
                        break;
                    }
                }
            }

            /// <summary>
            /// Runs on the connected thread. A frame where no field parses is dropped without an
            /// event or storage; otherwise the event is raised before the record goes to the
            /// database.
            /// </summary>
            private void OnNewMeasurements(string measurementsBuffer)
            {
                var measurement = new SuperAthinaMeasurementsEntity(measurementsBuffer);
                if (!measurement.HasMeasurements())
                {
                    return;
                }

                _service.OnServiceTimeDomainMeasurementsChanged?.Invoke(this,
                    new TimeDomainMeasurementsChangedEventArgs(measurement));

                EvveRexApplication.Database.InsertSuperAthinaMeasurementsItem(measurement);
            }

            /// <summary>
            /// No timer here; closing the socket ends Run's loop through IsConnected.
            /// </summary>
            public void Cancel()
            {
                try
                {
                    _socket.Close();
                }
                catch (IOException e)
                {
                    Log.Error(TAG, "close() of connect socket failed", e);
                }
            }

            #endregion

            #region fields

            private readonly BluetoothSocket _socket;
            private readonly System.IO.Stream _inStream;
            private readonly SuperAthinaBluetoothService _service;

            /// <summary>
            /// Marks the start of a frame and clears the frame buffer.
            /// </summary>
            private const char StartOfMeasurements = '#';
            /// <summary>
            /// Marks the end of a frame and triggers its emission.
            /// </summary>
            private const char EndOfMeasurements = '&';
            /// <summary>
            /// Number of characters stored for the current frame.
            /// </summary>
            private int _measurementsBufferSize;
            private readonly char[] _measurementsBuffer;
            /// <summary>
            /// True from '&amp;' until the next '#'.
            /// </summary>
            private bool _newMeasurements;
            /// <summary>
            /// Capacity of the frame buffer, fixed once the buffer is made.
            /// </summary>
            private readonly int MaxMeasurementsBufferSize = 256;

            /// <summary>
            /// Pause after each read that had data, in milliseconds; static, so shared by all
            /// instances.
            /// </summary>
            private static int milliSecondsWait = 1000;

            /// <summary>
            /// Seconds without a complete frame before the link is reported lost.
            /// </summary>
            private const int TimeOut = 5;
            private long _timeSinceLastEvent;
            private bool _hasTimedOut;

            #endregion
        }

        #endregion

        #region events

        public event System.EventHandler<BluetoothServiceStateChangedEventArgs> OnServiceStateChanged;
        public event System.EventHandler OnServiceConnectionFailed;
        public event System.EventHandler OnServiceConnectionLost;
        /// <summary>
        /// Raised on the connected thread for each frame with at least one parsed value.
        /// </summary>
        public event System.EventHandler<TimeDomainMeasurementsChangedEventArgs>
            OnServiceTimeDomainMeasurementsChanged;

        #endregion
    }
}

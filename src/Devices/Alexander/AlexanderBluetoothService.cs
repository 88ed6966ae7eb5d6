/*
 * Keeps one outgoing Bluetooth RFCOMM link to a device and sends it text commands. Connect starts
 * a connect thread that opens the socket. On success the socket goes to Connected, which starts a
 * connected thread. That thread drains a shared command queue as ASCII while a timer queues a
 * no-op every two seconds as a heartbeat. Transmit only adds to that queue, so commands sent with
 * no link up wait for the next connected thread. Synchronized methods and the threads' lock blocks
 * share the service object's monitor, and state changes and events are raised on whichever thread
 * caused them.
 */
using System.Runtime.CompilerServices;
using Android.Bluetooth;
using Android.OS;
using Android.Util;
using Java.IO;
using Java.Lang;
using Java.Util;

namespace EvveRex.Droid.Devices.Alexander
{
    public class AlexanderBluetoothService
    {
        #region constructor

        public AlexanderBluetoothService()
        {
            _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            _state = BluetoothServiceState.StateNone;
        }

        #endregion

        #region fields

        private const string TAG = "AlexanderBluetoothService";
        /// <summary>
        /// Service record UUID passed to both socket factory calls, so every device is reached
        /// through the same one.
        /// </summary>
        private static UUID _UUID = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
        private readonly BluetoothAdapter _bluetoothAdapter;
        private BluetoothServiceConnectThread _connectThread;
        private BluetoothServiceConnectedThread _connectedThread;

        private BluetoothServiceState _state;
        /// <summary>
        /// Owned by the service rather than by a connected thread, so queued commands outlive a
        /// link; the connected thread polls it with TryTake instead of blocking on it.
        /// </summary>
        private readonly System.Collections.Concurrent.BlockingCollection<string> _transmissionQueue = new System.Collections.Concurrent.BlockingCollection<string>();

        #endregion

        #region Methods

        /// <summary>
        /// MethodImplOptions.Synchronized on an instance method locks the instance itself, which is
        /// the same monitor the threads take with lock(_service); OnServiceStateChanged handlers
        /// run while that lock is held.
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
            // Only an attempt still in the Connecting state is cancelled here. Closing its socket
            // makes its blocking Connect throw, and because _connectThread no longer points at it,
            // it reports no failure.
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
            // Starting the thread before SetState is harmless: everything the thread reports
            // passes through this monitor, which Connect holds until it returns, so listeners
            // always see Connecting before Connected or a failure.
            _connectThread.Start();
            SetState(BluetoothServiceState.StateConnecting);
        }

        /// <summary>
        /// Called by the connect thread inside lock(_service), so this Synchronized method
        /// re-enters the same monitor. By then the caller has cleared _connectThread, so the cancel
        /// below finds nothing and the handed-over socket stays open.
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
        /// Closing whichever socket is in use ends the connect attempt or the connected thread's
        /// loop. A cancelled attempt then finds it is no longer _connectThread and stays silent.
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
        /// Returns at once; the connected thread writes the command on a later pass, at most one
        /// per half second, and drops null or empty commands there.
        /// </summary>
        public void Transmit(string command)
        {
            AddToTransmissionQueue(command);
        }

        private void AddToTransmissionQueue(string command)
        {
            _transmissionQueue.Add(command);
        }

        /// <summary>
        /// Not locked itself; SetState takes the lock, then the failure event follows on the
        /// connect thread.
        /// </summary>
        private void ConnectionFailed()
        {
            SetState(BluetoothServiceState.StateNone);
            OnServiceConnectionFailed?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Called from the connected thread on a heartbeat timeout and on I/O errors; each call
        /// sets StateNone and raises the event.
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
        [Android.Runtime.Register("com.evverex.droid.threads.AlexanderBluetoothServiceConnectThread")]
        protected class BluetoothServiceConnectThread : Thread
        {
            #region Constructor

            /// <summary>
            /// Only builds the socket; nothing connects until Run. Above Honeycomb the insecure
            /// RFCOMM factory is used, otherwise the secure one.
            /// </summary>
            public BluetoothServiceConnectThread(BluetoothDevice device, AlexanderBluetoothService service)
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

                // If creation failed the socket stays null and Run fails the attempt at once.
            }

            #endregion

            #region Methods

            public override void Run()
            {
                if (_socket == null)
                {
                    _service.ConnectionFailed();
                    return;
                }

                // Always cancel discovery because it will slow down a connection
                _service._bluetoothAdapter.CancelDiscovery();

                try
                {
                    // Blocks until the link is up or the socket throws; a Cancel from another
                    // thread closes the socket and ends the wait with an IOException.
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
                        // Any error from this close is only logged, so Run always ends after a
                        // failed connect.
                        _socket.Close();
                    }
                    catch (IOException e2)
                    {
                        Log.Error(TAG, "unable to close() socket during connection failure", e2);
                    }

                    return;
                }

                // This must be cleared before Connected runs. Connected cancels any
                // _connectThread, and cancelling this one would close the socket being handed
                // over. Both run under the service's lock, so an attempt that a Connect or Stop
                // has cancelled meanwhile hands nothing over.
                lock (_service)
                {
                    if (_service._connectThread != this)
                        return;
                    _service._connectThread = null;

                    // Connected runs on this thread, so the connected thread is started and
                    // StateConnected is reported before this thread ends.
                    _service.Connected(_socket, _device);
                }
            }

            /// <summary>
            /// Closing is how an attempt is aborted, because it unblocks Run's Connect; close
            /// errors are only logged.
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
            private readonly AlexanderBluetoothService _service;
            private readonly BluetoothDevice _device;

            #endregion
        }

        /// <summary>
        /// Owns the live socket: writes queued commands, keeps a heartbeat going and reports the
        /// link lost after five seconds with no successful write.
        /// </summary>
        [Android.Runtime.Register("com.evverex.droid.threads.AlexanderBluetoothServiceConnectedThread")]
        private class BluetoothServiceConnectedThread : Thread
        {
            #region Constructor

            /// <summary>
            /// The timer is created stopped and starts only in Run. If OutputStream throws,
            /// _outStream stays null and Run returns at once without reporting anything.
            /// </summary>
            public BluetoothServiceConnectedThread(BluetoothSocket socket, AlexanderBluetoothService service)
            {
                _socket = socket;
                _service = service;

                _heartbeatTimer = new System.Timers.Timer {Interval = HeartBeatTimeInterval};
                _heartbeatTimer.Elapsed += HeartbeatTimerOnElapsed;
                _hasTimedOut = false;
                _timeSinceLastEvent = System.DateTime.Now.Ticks;

                try
                {
                    _outStream = socket.OutputStream;
                }
                catch (IOException e)
                {
                    Log.Error(TAG, "temp sockets not created", e);
                }
            }

            #endregion

            #region methods

            /// <summary>
            /// Runs on a thread-pool thread every two seconds, since the timer repeats by default.
            /// While connected it queues a no-op, whose write resets the timeout; once the state is
            /// anything else the timer stops itself.
            /// </summary>
            private void HeartbeatTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                if ((_service != null) && (_service._state == BluetoothServiceState.StateConnected))
                    _service.Transmit(AlexanderCommands.NoOp);
                else
                    _heartbeatTimer.Stop();
            }

            public override void Run()
            {
                if ((_service == null) || (_socket == null) || (_outStream == null))
                {
                    return;
                }

                _heartbeatTimer?.Start();

                // The loop ends when Cancel or Stop closes the socket, or on an I/O error caught
                // below; a timeout alone does not end it.
                while (_socket.IsConnected)
                {
                    try
                    {
                        // Example: TimeOut 5 × TicksPerSecond 10,000,000 = 50,000,000 ticks, so
                        // five seconds after the last successful write ConnectionLost is raised
                        // once; _hasTimedOut blocks repeats until Write succeeds again.
                        if ((System.DateTime.Now.Ticks - _timeSinceLastEvent > TimeOut * System.TimeSpan.TicksPerSecond) && (!_hasTimedOut))
                        {
                            _hasTimedOut = true;
                            _service.ConnectionLost();
                        }

                        // A stream that cannot write goes straight to the next pass, without
                        // taking a command or sleeping.
                        if (!_outStream.CanWrite)
                        {
                            continue;
                        }

                        var command = string.Empty;

                        // Takes at most one command per pass without waiting; with the sleep
                        // below, writes go out at most about twice a second.
                        if (_service._transmissionQueue.TryTake(out command))
                        {
                            if (!string.IsNullOrEmpty(command))
                                Write(command);
                        }

                        Sleep(milliSecondsWait);
                    }
                    catch (IOException e)
                    {
                        Log.Error(TAG, "disconnected", e);
                        _service.ConnectionLost();
                        break;
                    }
                }
            }

            /// <summary>
            /// Sends the text as ASCII bytes, so a character outside ASCII goes out as '?'; NoOp
            /// "_" is one byte. Only a completed write and flush reset the timeout and raise
            /// OnServiceHeartBeat, for every command and not only no-ops.
            /// </summary>
            private void Write(string buffer)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(buffer))
                    {
                        var bytes = System.Text.Encoding.ASCII.GetBytes(buffer);
                        if (_outStream != null)
                        {
                            _outStream.Write(bytes, 0, bytes.Length);
                            _outStream.Flush();
                            _hasTimedOut = false;
                            _timeSinceLastEvent = System.DateTime.Now.Ticks;
                            _service.OnServiceHeartBeat?.Invoke(this, new System.EventArgs());
                        }
                    }
                }
                // The .NET stream wrapper may throw the .NET IOException in place of Java's.
                catch (System.Exception e) when (e is IOException || e is System.IO.IOException)
                {
                    Log.Error(TAG, "disconnected -- write", e);
                    // The error is reported but not rethrown, so Run's loop goes on while the
                    // socket still reports connected.
                    _service.ConnectionLost();
                }
            }

            public void Cancel()
            {
                // The heartbeat ends with this link, so a later link's own timer is the only one.
                _heartbeatTimer.Stop();
                try
                {
                    // Closing makes IsConnected false, which ends Run's loop.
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
            private readonly System.IO.Stream _outStream;
            private readonly AlexanderBluetoothService _service;
            private readonly System.Timers.Timer _heartbeatTimer;

            private const int HeartBeatTimeInterval = 2000; // 2s

            /// <summary>
            /// Pause after each pass of Run, in milliseconds; static, so shared by every connected
            /// thread.
            /// </summary>
            private static int milliSecondsWait = 500;

            /// <summary>
            /// Seconds without a successful write before the link is reported lost.
            /// </summary>
            private const int TimeOut = 5;
            /// <summary>
            /// DateTime.Now ticks of the last successful write, or of construction before any
            /// write.
            /// </summary>
            private long _timeSinceLastEvent;
            /// <summary>
            /// Set once a timeout has been reported, so each silence is reported once.
            /// </summary>
            private bool _hasTimedOut;

            #endregion
        }

        #endregion

        #region events

        /// <summary>
        /// Raised from SetState while the service lock is held, on the thread that changed the
        /// state.
        /// </summary>
        public event System.EventHandler<BluetoothServiceStateChangedEventArgs> OnServiceStateChanged;
        public event System.EventHandler OnServiceConnectionFailed;
        public event System.EventHandler OnServiceConnectionLost;
        /// <summary>
        /// Raised on the connected thread after each successful write.
        /// </summary>
        public event System.EventHandler OnServiceHeartBeat;

        #endregion
    }
}

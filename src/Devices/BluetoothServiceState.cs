namespace EvveRex.Droid.Devices
{
    /// <summary>
    /// StateNone is the zero value and the state both services start in.
    /// </summary>
    public enum BluetoothServiceState
    {
        // we're doing nothing
        StateNone,

        // now initiating an outgoing connection
        StateConnecting,

        // now connected to a remote device
        StateConnected
    }
}

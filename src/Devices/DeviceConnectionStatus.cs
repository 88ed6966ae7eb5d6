/*
 * Connection status values: unknown, connecting, connected, failed with error, or lost.
 */
namespace EvveRex.Droid.Devices
{
    public enum DeviceConnectionStatus
    {
        Unknown,
        Connecting,
        Connected,
        ConnectionError,
        ConnectionLost
    }
}

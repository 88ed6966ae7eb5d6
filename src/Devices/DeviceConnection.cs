/*
 * Holds a single connection status and raises OnConnectionStatusChanged only when an update
 * differs from it. A static helper turns a status into the text shown to the user.
 */
using System;

namespace EvveRex.Droid.Devices
{
    public class DeviceConnection
    {
        public event EventHandler<DeviceConnectionStatus> OnConnectionStatusChanged;

        public void UpdateConnectionStatus(DeviceConnectionStatus status)
        {
            // An update equal to the stored status raises nothing, so handlers see each change
            // once. This includes the enum's default value before any update.
            if (_status != status)
            {
                _status = status; 
                OnConnectionStatusChanged?.Invoke(this, _status);
            }
        }
        
        public static string ToConnectionStatusString(DeviceConnectionStatus status)
        {
            // A status that matches no case below returns this empty string.
            string statusStr = string.Empty;

            switch (status)
            {
                case DeviceConnectionStatus.Connecting: statusStr = "CONNECTING..."; break;
                case DeviceConnectionStatus.Connected: statusStr = "CONNECTED TO DEVICE"; break;
                case DeviceConnectionStatus.ConnectionError: statusStr = "CONNECTION FAILED"; break;
                case DeviceConnectionStatus.ConnectionLost: statusStr = "CONNECTION LOST"; break;
            }

            return statusStr;
        }

        // Data
        private DeviceConnectionStatus _status;
       
    }
}

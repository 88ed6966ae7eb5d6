/*
 * Holds the request codes and intent extra keys shared by DeviceActivity and MainActivity, plus
 * map coordinates for the About screen.
 */
using System;

namespace EvveRex.Droid
{
    public static class Constants
    {
        /// <summary>
        /// The two request codes must differ so OnActivityResult can tell the enable prompt from
        /// device selection.
        /// </summary>
        public static readonly int RequestEnableBluetooth = 1001;
        public static readonly int RequestSelectDevice = 1002;

        public static readonly String BluetoothDeviceAddressExtra = "com.evverex.droid.BluetoothDeviceAddressExtra";
        public static readonly String BluetoothDeviceAddressNameExtra = "com.evverex.droid.BluetoothDeviceAddressNameExtra";

        /// <summary>
        /// The maker's location, for the About screen's map link.
        /// </summary>
        public static readonly double HqLat = 37.9937241;
        public static readonly double HqLon = 23.7236734;
    }
}

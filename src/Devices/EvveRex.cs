/*
 * Maps advertised Bluetooth device names to known device models, and maps models to readable
 * descriptions, through two static lookup tables. Name lookup is exact and case-sensitive because
 * the dictionary uses the default string comparer. A null or unmatched name gives Unknown. A
 * description is looked up from the model, so Unknown leads to an empty string.
 */
using System.Collections.Generic;

namespace EvveRex.Droid.Devices
{
    public class EvveRex
    {
        public enum EvveRexEnum
        {
            /// <summary>
            /// Unknown has no entry in either table; it is the fallback for names that are not
            /// recognised.
            /// </summary>
            Unknown,
            Alexander,
            SuperAthina,
            Athina
        }

        private static readonly string AlexanderBluetoothName = "EvveRex Alexander";
        private static readonly string SuperAthinaBluetoothName = "EvveRex SAthina";
        private static readonly string AthinaBluetoothName = "EvveRex Athina";

        private static readonly string AlexanderDescription = "Alexander - Remote Control Preamplifier";
        private static readonly string SuperAthinaDescription = "Super Athina - Line Conditioner";
        private static readonly string AthinaDescription = "Athina - Line Conditioner";

        /// <summary>
        /// Keys must match the device Bluetooth names exactly, including case.
        /// </summary>
        private static readonly Dictionary<string, EvveRexEnum> BluetoothDeviceDictionary = new Dictionary<string, EvveRexEnum>
        {
            { AlexanderBluetoothName, EvveRexEnum.Alexander },
            { SuperAthinaBluetoothName, EvveRexEnum.SuperAthina },
            { AthinaBluetoothName, EvveRexEnum.Athina },
        };

        private static readonly Dictionary<EvveRexEnum, string> DeviceDescriptionDictionary = new Dictionary<EvveRexEnum, string>
        {
            { EvveRexEnum.Alexander, AlexanderDescription },
            { EvveRexEnum.SuperAthina, SuperAthinaDescription },
            { EvveRexEnum.Athina, AthinaDescription },
        };

        public static EvveRexEnum GetDeviceFromBluetoothName(string name)
        {
            var device = EvveRexEnum.Unknown;
            // The null check is needed because Dictionary throws on a null key. For example,
            // "evverex athina" differs only in case, misses the table and returns Unknown.
            if(name != null && BluetoothDeviceDictionary.ContainsKey(name))
            {
                device = BluetoothDeviceDictionary[name];
            }

            return device;
        }

        public static string GetDeviceDescriptionFromDevice(EvveRexEnum device)
        {
            var description = string.Empty;
            // Unknown, or any value not in the table, returns an empty string instead of throwing.
            if(DeviceDescriptionDictionary.ContainsKey(device))
            {
                description = DeviceDescriptionDictionary[device];
            }

            return description;
        }
    }
}

/*
 * Wraps an Android BluetoothDevice and uses the EvveRex tables to derive, from its advertised
 * name, the model, the description and whether it is a recognised device. Every property checks
 * for a null wrapped device and then returns empty text, Unknown or false instead of throwing.
 */
using Android.Bluetooth;

namespace EvveRex.Droid.Devices
{
    public class WeldavioBluetoothDevice
    {
        public string Name
        {
            get
            {
                if(_device == null)
                {
                    return string.Empty;
                }
                return _device.Name;
            }
        }
        public string Address
        {
            get
            {
                if (_device == null)
                {
                    return string.Empty;
                }
                return _device.Address;
            }
        }
        public EvveRex.EvveRexEnum Device
        {
            get
            {
                if (_device == null)
                {
                    return EvveRex.EvveRexEnum.Unknown;
                }

                // This is recomputed on every read from the current name. Android can report a
                // null name, and a null name maps to Unknown.
                return EvveRex.GetDeviceFromBluetoothName(Name);
            }
        }
        public string Description
        {
            get
            {
                if (_device == null)
                {
                    return string.Empty;
                }

                // The description is taken through Device, so a name that is not recognised gives
                // an empty description.
                return EvveRex.GetDeviceDescriptionFromDevice(Device);
            }
        }
        public bool IsWeldavioDevice
        {
            get
            {
                if (_device == null)
                {
                    return false;
                }

                // True only for names listed in EvveRex's name table.
                return Device != EvveRex.EvveRexEnum.Unknown;
            }
        }

        public WeldavioBluetoothDevice(BluetoothDevice device)
        {
            _device = device;
        }

        // Data
        private BluetoothDevice _device;
    }
}

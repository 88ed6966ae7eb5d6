/*
 * Carries the new state of a Bluetooth service to the handlers of its state-change event.
 */
using System;

namespace EvveRex.Droid.Devices
{
    public class BluetoothServiceStateChangedEventArgs : EventArgs
    {
		public BluetoothServiceState State { get; private set; }

		public BluetoothServiceStateChangedEventArgs(BluetoothServiceState state)
		{
			State = state;
		}
	}
}

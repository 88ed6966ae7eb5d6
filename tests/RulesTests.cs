/*
 * Checks the rules that the screens build on, using plain objects with no session, Bluetooth or
 * UI. SuperAthinaMeasurementsEntity parses one space-separated frame.
 * SuperAthinaMeasurementsEntityMinMax folds a run of readings into bounds. EvveRex maps a
 * Bluetooth name to a model and a description. DeviceConnection maps a status to screen text and
 * raises its event only on a change.
 */
using System.Collections.Generic;
using EvveRex.Droid.Devices;
using EvveRex.Droid.Devices.SuperAthina;
using Xunit;

namespace EvveRex.Droid.Tests
{
    /// <summary>The rules that the jobs rest on and that need no device.</summary>
    public class RulesTests
    {
        [Fact]
        public void MeterFrameGivesScaledReadings()
        {
            // Fields are read by position. 2305 is real power in tenths, giving 230.5; "x" is
            // skipped; 230.4 is Vrms as is; 47 is current in tenths, giving 4.7; 0.97 is the power
            // factor.
            var measurement = new SuperAthinaMeasurementsEntity("2305 x 230.4 47 0.97");

            Assert.Equal(230.5f, measurement.RealPower);
            Assert.Equal(230.4f, measurement.Vrms);
            Assert.Equal(4.7f, measurement.Irms);
            Assert.Equal(0.97f, measurement.PowerFactor);
            Assert.True(measurement.HasMeasurements());
        }

        [Fact]
        public void MeterFrameFieldThatFailsStaysEmptyAlone()
        {
            // Only the field that fails to parse becomes null; the other three still parse.
            var measurement = new SuperAthinaMeasurementsEntity("2305 x volts 47 0.97");

            Assert.Null(measurement.Vrms);
            Assert.Equal(230.5f, measurement.RealPower);
            Assert.Equal(4.7f, measurement.Irms);
            Assert.Equal(0.97f, measurement.PowerFactor);
        }

        [Fact]
        public void MeterFrameWithAnotherFieldCountGivesNothing()
        {
            // The double space changes the field count, so the whole frame is rejected rather than
            // a single field.
            var measurement = new SuperAthinaMeasurementsEntity("2305 x  230.4 47 0.97");

            Assert.False(measurement.HasMeasurements());
        }

        [Fact]
        public void MinMaxRunsOverReadingsAndSkipsMissingOnes()
        {
            var minMax = new SuperAthinaMeasurementsEntityMinMax();
            // A fresh MinMax has neither a min nor a max for Vrms.
            Assert.False(minMax.VrmsHasMin() || minMax.VrmsHasMax());

            minMax.CalculateMinMax(new SuperAthinaMeasurementsEntity("2305 x 230.4 47 0.97"));
            // In the second frame "amps" leaves Irms null, so Irms min and max both stay at 4.7
            // from the first frame. Vrms spans 229.1 to 230.4. The real-power max is 230.5,
            // beating 229.9.
            minMax.CalculateMinMax(new SuperAthinaMeasurementsEntity("2299 x 229.1 amps 0.95"));

            Assert.Equal(229.1f, minMax.VrmsMin);
            Assert.Equal(230.4f, minMax.VrmsMax);
            Assert.Equal(4.7f, minMax.IrmsMin);
            Assert.Equal(4.7f, minMax.IrmsMax);
            Assert.Equal(0.95f, minMax.PowerFactorMin);
            Assert.Equal(230.5f, minMax.RealPowerMax);
        }

        /// <summary>
        /// The match is exact and case-sensitive. A lower-case name and a null name both give
        /// Unknown with an empty description.
        /// </summary>
        [Theory]
        [InlineData("EvveRex Alexander", Devices.EvveRex.EvveRexEnum.Alexander, "Alexander - Remote Control Preamplifier")]
        [InlineData("EvveRex SAthina", Devices.EvveRex.EvveRexEnum.SuperAthina, "Super Athina - Line Conditioner")]
        [InlineData("EvveRex Athina", Devices.EvveRex.EvveRexEnum.Athina, "Athina - Line Conditioner")]
        [InlineData("evverex athina", Devices.EvveRex.EvveRexEnum.Unknown, "")]
        [InlineData(null, Devices.EvveRex.EvveRexEnum.Unknown, "")]
        public void BluetoothNameGivesModelAndDescription(string name, Devices.EvveRex.EvveRexEnum model, string description)
        {
            Assert.Equal(model, Devices.EvveRex.GetDeviceFromBluetoothName(name));
            Assert.Equal(description, Devices.EvveRex.GetDeviceDescriptionFromDevice(model));
        }

        [Fact]
        public void ConnectionStatusHasTextAndIsToldOnlyWhenItChanges()
        {
            Assert.Equal("CONNECTING...", DeviceConnection.ToConnectionStatusString(DeviceConnectionStatus.Connecting));
            Assert.Equal("CONNECTED TO DEVICE", DeviceConnection.ToConnectionStatusString(DeviceConnectionStatus.Connected));
            Assert.Equal("CONNECTION FAILED", DeviceConnection.ToConnectionStatusString(DeviceConnectionStatus.ConnectionError));
            Assert.Equal("CONNECTION LOST", DeviceConnection.ToConnectionStatusString(DeviceConnectionStatus.ConnectionLost));
            // Unknown maps to empty text, so no status is shown for it.
            Assert.Equal(string.Empty, DeviceConnection.ToConnectionStatusString(DeviceConnectionStatus.Unknown));

            var told = new List<DeviceConnectionStatus>();
            var connection = new DeviceConnection();
            connection.OnConnectionStatusChanged += (s, status) => told.Add(status);
            connection.UpdateConnectionStatus(DeviceConnectionStatus.Connected);
            // The repeated Connected raises nothing, so told holds only the two changes.
            connection.UpdateConnectionStatus(DeviceConnectionStatus.Connected);
            connection.UpdateConnectionStatus(DeviceConnectionStatus.ConnectionLost);

            Assert.Equal(new[] { DeviceConnectionStatus.Connected, DeviceConnectionStatus.ConnectionLost }, told);
        }
    }
}

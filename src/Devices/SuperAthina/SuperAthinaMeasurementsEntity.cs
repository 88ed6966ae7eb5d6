/*
 * Holds one set of electrical readings parsed from a space-separated text frame, and is stored as
 * a row through sqlite-net's attributes. ExtractFromString fills only the fields whose text parses
 * and leaves the rest null, and HasMeasurements tells whether anything was parsed.
 */
using System;
using System.Linq;
using SQLite;

namespace EvveRex.Droid.Devices.SuperAthina
{
    public class SuperAthinaMeasurementsEntity
    {
        #region Constructors

        public SuperAthinaMeasurementsEntity()
        {
            Vrms = null;
            Irms = null;
            RealPower = null;
            PowerFactor = null;
        }

        public SuperAthinaMeasurementsEntity(string data)
        {
            Vrms = null;
            Irms = null;
            RealPower = null;
            PowerFactor = null;

            ExtractFromString(data);
        }

        #endregion

        #region Properties

        /// <summary>
        /// SQLite assigns each inserted row its own Id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// UTC time of parsing, set only when the frame has five fields.
        /// </summary>
        public DateTime Timestamp { get; set; }
        public float? Vrms { get; set; }
        public float? Irms { get; set; }
        public float? RealPower { get; set; }
        public float? PowerFactor { get; set; }

        #endregion

        #region Methods

        public bool HasMeasurements()
        {
            return Vrms != null || Irms != null || RealPower != null || PowerFactor != null;
        }

        /// <summary>
        /// Needs exactly five space-separated fields after trimming, otherwise nothing changes; two
        /// spaces in a row make an empty field and change the count. Field 1 is not read. Example:
        /// "1234 0 230.5 57 0.98" gives RealPower 123.4, Vrms 230.5, Irms 5.7 and PowerFactor 0.98.
        /// </summary>
        public void ExtractFromString(string data)
        {
            data = data.Trim();

            var substrings = data.Split(' ');

            if ((substrings == null) || (substrings.Length != 5))
            {
                return;
            }

            Timestamp = DateTime.UtcNow;

            {
                var value = substrings[0];
                var number = 0.0f;
                // Invariant culture with NumberStyles.Any makes '.' the decimal point whatever the
                // phone's locale; a field that fails to parse stays null.
                if (float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out number))
                {
                    RealPower = number / 10.0f;
                }
            }

            {
                var value = substrings[2];
                var number = 0.0f;
                if (float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out number))
                {
                    Vrms = number;
                }
            }

            {
                var value = substrings[3];
                var number = 0.0f;
                if (float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out number))
                {
                    Irms = number / 10.0f;
                }
            }

            {
                var value = substrings[4];
                var number = 0.0f;
                if (float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out number))
                {
                    PowerFactor = number;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries one parsed measurement to OnServiceTimeDomainMeasurementsChanged handlers and is set
    /// only in the constructor.
    /// </summary>
    public class TimeDomainMeasurementsChangedEventArgs : System.EventArgs
    {
        public SuperAthinaMeasurementsEntity Measurement { get; private set; }

        public TimeDomainMeasurementsChangedEventArgs(SuperAthinaMeasurementsEntity measurement)
        {
            Measurement = measurement;
        }
    }
}

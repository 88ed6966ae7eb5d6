/*
 * Tracks the running lowest and highest value of each of the four readings over every measurement
 * passed to CalculateMinMax. Each minimum starts at float.MaxValue and each maximum at
 * float.MinValue, so the first value seen replaces both. The Has methods report whether any value
 * has arrived, so check them before reading the matching Min or Max property.
 */
using System;
using System.Linq;

namespace EvveRex.Droid.Devices.SuperAthina
{
    public class SuperAthinaMeasurementsEntityMinMax
    {
        public SuperAthinaMeasurementsEntityMinMax() : base() 
        {
        }

        #region Vrms

        public float VrmsMin => _vrmsMin;

        public bool VrmsHasMin()
        {
            // Still float.MaxValue means no Vrms has been seen yet.
            return (_vrmsMin != float.MaxValue);
        }

        public float VrmsMax => _vrmsMax;

        public bool VrmsHasMax()
        {
            // float.MinValue is the most negative float, not the smallest positive one, so a
            // negative reading still replaces it.
            return (_vrmsMax != float.MinValue);
        }

        #endregion

        #region Irms

        public float IrmsMin => _irmsMin;

        public bool IrmsHasMin()
        {
            return (_irmsMin != float.MaxValue);
        }

        public float IrmsMax => _irmsMax;

        public bool IrmsHasMax()
        {
            return (_irmsMax != float.MinValue);
        }

        #endregion

        #region RealPower

        public float RealPowerMin => _realPowerMin;

        public bool RealPowerHasMin()
        {
            return (_realPowerMin != float.MaxValue);
        }

        public float RealPowerMax => _realPowerMax;

        public bool RealPowerHasMax()
        {
            return (_realPowerMax != float.MinValue);
        }

        #endregion

        #region PowerFactor

        public float PowerFactorMin => _powerFactorMin;

        public bool PowerFactorHasMin()
        {
            return (_powerFactorMin != float.MaxValue);
        }

        public float PowerFactorMax => _powerFactorMax;

        public bool PowerFactorHasMax()
        {
            return (_powerFactorMax != float.MinValue);
        }

        #endregion

        /// <summary>
        /// Null fields are skipped, so a measurement with only Vrms changes only the Vrms pair.
        /// Example: Vrms 230 then 228 gives VrmsMin 228 and VrmsMax 230. There is no reset;
        /// tracking starts over only with a new instance.
        /// </summary>
        public void CalculateMinMax(SuperAthinaMeasurementsEntity measurement) 
        {
            if (measurement.Vrms != null)
            {
                _vrmsMin = Math.Min(_vrmsMin, (float)measurement.Vrms);
                _vrmsMax = Math.Max(_vrmsMax, (float)measurement.Vrms);
            }

            if (measurement.Irms != null)
            {
                _irmsMin = Math.Min(_irmsMin, (float)measurement.Irms);
                _irmsMax = Math.Max(_irmsMax, (float)measurement.Irms);
            }

            if (measurement.RealPower != null)
            {
                _realPowerMin = Math.Min(_realPowerMin, (float)measurement.RealPower);
                _realPowerMax = Math.Max(_realPowerMax, (float)measurement.RealPower);
            }

            if (measurement.PowerFactor != null)
            { 
                _powerFactorMin = Math.Min(_powerFactorMin, (float)measurement.PowerFactor);
                _powerFactorMax = Math.Max(_powerFactorMax, (float)measurement.PowerFactor);
            }
        }

        #region fields

        /// <summary>
        /// Sentinel starting values that the Has methods test against.
        /// </summary>
        private float _vrmsMin = float.MaxValue;
        private float _vrmsMax = float.MinValue;
        private float _irmsMin = float.MaxValue;
        private float _irmsMax = float.MinValue;
        private float _realPowerMin = float.MaxValue;
        private float _realPowerMax = float.MinValue;
        private float _powerFactorMin = float.MaxValue;
        private float _powerFactorMax = float.MinValue;

        #endregion
    }
}

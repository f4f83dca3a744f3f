using System;
using Agilent.SA.SigAcq;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// This class implements the Toronado-specific supporting functions for performing
    /// the conversion of I/Q time domain data from ADC output units to RF voltage units
    /// </summary>
    public class ToronadoIQCompensator : ToronadoCompensator
    {
        #region Member Variables
        /// <summary>
        /// 2^32, the full-scale span of a 32-bit ADC word; raw counts are divided by it to give a
        /// fraction of full scale.
        /// </summary>
        const double i32FULLSCALE = 4294967296.0;
        /// <summary>
        /// Raw-unit magnitude used in place of an all-zero I/Q pair, so the pair is never exactly
        /// zero.
        /// </summary>
        const int sm_MinimumIQDatum = 16;
        System.Random m_Randomizer;

        #endregion
        #region Constructors

        public ToronadoIQCompensator( ) : base( )
        {
            m_Randomizer = new System.Random();
		}
        #endregion
        #region Virtual Methods

        /// <summary>
        /// This method performs the actual conversion from raw to scaled data.
        /// </summary>
        /// <param name="source">The source buffer for the raw time domain data.</param>
        /// <param name="startOffset">The starting offset from the beginning of the raw
        /// data buffer.</param>
        /// <param name="sourceCount">The number of ADC pairs in the source data to be
        /// "unweighted."</param>
        /// <param name="destination">The destination for converted data.</param>
        /// <param name="destinationOffset">The offset from the beginning of the
        /// destination buffer to which the converted data should be written</param>
        /// <param name="externalScaling">External scaling to be applied.</param>
        /// <returns>True if successful.</returns>
        public bool ScaleAndCopy( int[] source, int startOffset, int sourceCount,
                                  IQSignal destination, int destinationOffset,
                                  double externalScaling )
        {
            double scaling = DeriveScaling( externalScaling );
            int datum = 0;
            double [] dest = (double [])destination.Data.Buffer; 
            int destOffs = destination.Data.Offset + destinationOffset;
            for( int index = 0; index < sourceCount; index++ )
            {
                // The lowest bit carries the channel flag, so it is cleared before the sample is
                // scaled; this makes every stored value even.
                int rawdatum = source[index + startOffset] & ~1; // Channel bit
                if ((index & 1) == 0)
                    datum = rawdatum;
                if (rawdatum == 0 && (index & 1) == 1 && datum == 0)
                {
                    // Stays inside the destination because this branch runs only for odd indices,
                    // so index - 1 is never negative.
                    dest[destOffs + index - 1] = FindRandomMinimumAmplitude() * scaling;
                    dest[destOffs + index] = 0.0;
                }
                else
                {
                    dest[destOffs + index] = rawdatum * scaling;
                }
            }
            // There is no failure path, so this method always returns true.
            return true;
        }

        /// <summary>
        /// This method computes a scaling factor which when multiplied against raw
        /// ADC output data will convert the data to volts seen by the ADC at the
        /// back-end input of the receiver's A/D.
        /// </summary>
        /// <param name="externalScaling">External scaling to be applied to the main
        /// path scale factor, i.e. D47 conversion factor</param>
        /// <returns>The combined scale factor.</returns>
        public double DeriveScaling(double externalScaling)
        {
            // Base volts-per-full-scale factor; decimation rate 1 applies an extra gain term on
            // top of it.
            double scaling = 0.201313063;
            int decRate = 0;
            ml_DecimatorSelect.Get(ref decRate);
            if (decRate == 1)
                scaling *= 1.33137378;
            double gain = m_ToronadoDigitalIf.IQNetGainLinear;
            // For example, with gain 1 and rate 3, one raw count is 0.201313063 / 4294967296,
            // about 4.69e-11.
            double combinedScale = scaling / gain / i32FULLSCALE;
            // external scaling and single point fe gain scaling is in dB, so get power shift
            double powerShift = Math.Pow(10, externalScaling / 20);
            double dataScale = combinedScale / powerShift;
            return dataScale;
        }

        /// <summary>
        /// This method computes a scaling factor which when multiplied against raw
        /// ADC output data will convert the data to volts seen by the ADC at the
        /// back-end input of the receiver's A/D.
        /// </summary>
        /// <param name="sigPathGain">Signal path gain in dB to be applied to the
        /// ADC full scale voltage</param>
        /// <returns>The combined scale factor.</returns>
        public double DeriveADCScaling(double sigPathGain)
        {
            double powerShift = Math.Pow(10, sigPathGain / 20);
            // 0.1 V divided by the linear path gain; for example, a 6 dB gain gives about 0.1 /
            // 1.995, or 0.0501.
            double scale = 0.1 / powerShift;
            return scale;
        }

        /// <summary>
        /// This method creates a minimum value with random amplitude and polarity
        /// </summary>
        /// <returns>The minimum value scaled in raw units.</returns>
        private double FindRandomMinimumAmplitude()
        {
            // Each sign has probability one half, and Next(0, 2) returns only 0 or 1.
            double polarity = m_Randomizer.Next(0, 2) == 0 ? -1.0 : 1.0;
            // The offset lies in [-8, 8), so the returned magnitude lies in [8, 24) raw units.
            double randomamp = (m_Randomizer.NextDouble() - 0.5) * sm_MinimumIQDatum;
            return polarity * (sm_MinimumIQDatum + randomamp);
        }
		#endregion
    }
}

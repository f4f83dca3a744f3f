using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// LO frequency info with a DDS frequency derived from its segment; FracN frequency does not
    /// apply and throws if read or set.
    /// </summary>
    public class DDSSynthLOFreqInfo : LOFreqInfo, ICloneable
    {
        ///<summary>
        /// Constructor for the DDSSynthLOFreqInfo class.
        ///</summary>
        public DDSSynthLOFreqInfo(LODataAcqSegment loDataAcqSegment)
            : base(loDataAcqSegment)
        {
        }  // end of DDSSynthLOFreqInfo constructor

        ///<summary>
        /// Overrides the FracNFreq property setter and getter to throw an exception
        ///</summary>
        public override double FracNFreq
        {
            get
            {
                throw (new Exception("DDSSynthLOFreqInfo::get_FracNFreq() not applicable"));
            }
            set
            {
                throw (new Exception("DDSSynthLOFreqInfo::set_FracNFreq() not applicable"));
            }
        }  // end of FracNFreq override property

        ///<summary>
        ///Obtains the DDS frequency calculated based upon the DAQ segment's properties
        ///</summary>
        public decimal DDSFreq
        {
            get
            {
                decimal ddsFreq;
                DDSSynthLODataAcqSegment ddsLoSeg = m_loSegment as DDSSynthLODataAcqSegment;

                switch (LOMode)
                {
                    case LOMode.FastScalarBandwidth:
                        if (LOBand == 0)
                        {
                            // In FastScalarBandwidth mode the DDS frequency is LO / 2 in band 0
                            // and LO / 4 otherwise; R and N are not used.
                            ddsFreq = (decimal)LOFreq / 2.0m;
                        }
                        else
                        {
                            ddsFreq = (decimal)LOFreq / 4.0m;
                        }
                        break;
                    case LOMode.WideBand:
                    case LOMode.FastScalarBandwidthLowPhaseNoise:
                    case LOMode.Harmonic:
                    case LOMode.MB:
                    case LOMode.FastScalarSweepEfficiency:
                    default:
                        // DDS = LO × R / N, worked in decimal; for example, R = 16 and N = 68 with
                        // a 6.8 GHz LO give 1.6 GHz. This throws if the segment is not a
                        // DDSSynthLODataAcqSegment.
                        ddsFreq = (decimal)LOFreq * (decimal)ddsLoSeg.Divider / (decimal)ddsLoSeg.ESOT;
                        break;
                }
                return ddsFreq;
            }
        }   // end of DDSFreq property

        #region Class-Level Properties
        protected int LOBand
        {
            get
            {
                return m_loSegment.LOBand;
            }
        }
        #endregion
    }
}

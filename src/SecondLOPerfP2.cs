using System;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.SAPhysics;
using Agilent.CommonBaseband.HWControl;


namespace HADS
{
    /// <summary>
    /// Extension of SecondLOPerf that adds the low noise supply and 2400 MHz phase detector diagnostics
    /// </summary>
    public class SecondLOPerfP2 : SecondLOPerf
    {
        //Diagnostic Multialexer Defines
        /// <summary>
        /// Scales the volts of the diagnostic ADC for the 8.2 volt low noise supply. Scales = 20v FS
        /// </summary>
        public const double Diag8pt2VoltLowNoiseSupplyScaling = 2.0;

        /// <summary>
        /// 26 volt scaling for low noise supply diagnostic detector
        /// </summary>
        public const double Diag26VoltLowNoiseSupplyScaling = 6.0;

        /// <summary>
        /// Low noise 4.7 volt supply diagnostic latch
        /// </summary>
        public ManagedLatch DiagADCChan4Latch;
        /// <summary>
        /// Low noise 8.2 volt supply diagnostic latch
        /// </summary>
        public ManagedLatch DiagADCChan5Latch;
        /// <summary>
        /// 2400 MHz phase detector peak voltage diagnostic latch
        /// </summary>
        public ManagedLatch DiagADCChan6Latch;

        /// <summary>
        /// SecondLOPerfP2 constructor
        /// </summary>
        public SecondLOPerfP2()
        {
        }

        /// <summary>
        /// Low noise  4.7 Voltage
        /// </summary>
        [AnalogDebugTestpoint("LowNoise4.7VoltageReading")]
        public double LowNoise4Pt7Voltage
        {
            get
            {
                double volts = 0;
                UInt32 value = 0;
                // Channel 4 is read without a divider factor, so the ADC volts are returned as
                // they are.
                DiagADCChan4Latch.Get(ref value);
                //This calculation is based off of the CountToVolt calculation in 
                // spec MSD-S-411-00002 (4.0)  6.3.4
                volts = value * DiagADCCountToVoltScaling;
                return volts;
            }
        }

        /// <summary>
        /// Low noise 8.2 Voltage
        /// </summary>
        [AnalogDebugTestpoint("LowNoise8.2VoltageReading")]
        public double LowNoise8Pt2Voltage
        {
            get
            {
                double volts = 0;
                UInt32 value = 0;
                DiagADCChan5Latch.Get(ref value);
                //This calculation is based off of the CountToVolt calculation in 
                // spec MSD-S-411-00002 (4.0)  6.3.4
                volts = value * DiagADCCountToVoltScaling;
                // Apply scaling due to internal divider circuit to protect pin from over voltage.
                volts = volts * Diag8pt2VoltLowNoiseSupplyScaling;
                return volts;
            }
        }

        /// <summary>
        /// Low noise 26 Voltage
        /// </summary>
        [AnalogDebugTestpoint("LowNoise26VoltageReading")]
        public double LowNoise26Voltage
        {
            get
            {
                double volts = 0;
                UInt32 value = 0;
                // Channel 7 is not bound in this class, so it relies on the base Bind.
                DiagADCChan7Latch.Get(ref value);
                //This calculation is based off of the CountToVolt calculation in 
                // spec MSD-S-411-00002 (4.0)  6.3.4
                volts = value * DiagADCCountToVoltScaling;
                // Apply scaling due to internal divider circuit to protect pin from over voltage.
                volts = volts * Diag26VoltLowNoiseSupplyScaling;
                return volts;
            }
        }

            /// <summary>
            /// Phase detector peak voltage. This value indicates the phaselock condition.
            /// </summary>
            [AnalogDebugTestpoint("2400MHzPhaseDetectorPeakVoltageReading")]
            public double PhaseDetector2400MHzPeakVoltage
            {
                get
                {
                    double volts = 0;
                    UInt32 value = 0;
                    // The ADC volts are returned unscaled.
                    DiagADCChan6Latch.Get(ref value);
                    //This calculation is based off of the CountToVolt calculation in 
                    // spec MSD-S-411-00002 (4.0)  6.3.4
                    volts = value * DiagADCCountToVoltScaling;
                    return volts;

                }


            }


        /// <summary>
        /// Bind method
        /// </summary>
        /// <param name="hwMgr">hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base latches are bound, and its cal file listeners attached, before the three
            // added channels.
            base.Bind(hwMgr);
            DiagADCChan4Latch.Bind(hwMgr);
            DiagADCChan5Latch.Bind(hwMgr);
            DiagADCChan6Latch.Bind(hwMgr);
        }
    }
}

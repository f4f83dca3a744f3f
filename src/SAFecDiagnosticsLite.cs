/*
 * Reads eight diagnostic ADC channels, each through its own ManagedLatch, and reports each reading
 * as a voltage. Each property passes its DiagAdcPortIndex value to ReadDiagADC. ReadDiagADC picks
 * the matching latch, fetches the raw count and scales it by ADCRefVoltage over ADCCountRange.
 * Bind must run before any property is read, because every read goes through one of the latches it
 * binds. Init and the calibration-file overrides do nothing, so this class stores no statistics.
 */
using System;
using System.Linq;
using Agilent.Physics.Logging;
using Agilent.Physics.Peripherals;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.Performance;
using Agilent.SAPhysics.LogicalHardware;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Each diagnostic channel has a dedicated latch, so no selection step or wait comes before a
    /// read.
    /// </summary>
    public class SAFecDiagnosticsLite : SAFecDiagnostics
    {
        #region Constructor
            /// <summary>
            /// Only writes a trace message; the latch fields are not assigned anywhere in this
            /// class.
            /// </summary>
            public SAFecDiagnosticsLite()
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing SAFecDiagnosticsLite object");
            }
        #endregion

        #region Properties

        [AnalogDebugTestpoint("3225MHzIFAmpDet")]
        public virtual double Read3225MHzIFAmpDet
           {
                get
                {
                    // Gives the detector voltage; for example, a raw count of 2048 reads as 2048 *
                    // 2.5 / 4096 = 1.25.
                    return(ReadDiagADC((UInt32)DiagAdcPortIndex.Port1ReadIF3225Amplitude,1.0));
                }
        }

        [AnalogDebugTestpoint("225MHzIFAmpDet")]
        public virtual double Read225MHzIFAmpDet
        {
            get
            {
                return(ReadDiagADC((UInt32)DiagAdcPortIndex.Port2ReadIF225Amplitude, 1.0));
            }
        }

        [AnalogDebugTestpoint("300MHzLOPowerDet")]
        public virtual double Read300MHzLOPowerDet
        {
            get
            {
                return(ReadDiagADC((UInt32)DiagAdcPortIndex.Port3ReadLOPower, 1.0));
            }
        }

        [AnalogDebugTestpoint("VRETVoltageDet")]
        public virtual double VRETVoltageDet
        {
            get
            {
                return(ReadDiagADC((UInt32)DiagAdcPortIndex.Port4ReadVRET, 1.0));
            }
        }

        [AnalogDebugTestpoint("10VREFVoltageDet")]
        public virtual double Read10VREFVoltageDet
        {
            get
            {
                return(ReadDiagADC((UInt32)DiagAdcPortIndex.Port5Read10VREF, 1.0));
            }
        }

        [AnalogDebugTestpoint("10VRETVoltageDet")]
        public virtual double Read10VRETVoltageDet
        {
            get
            {
                return(ReadDiagADC((UInt32)DiagAdcPortIndex.Port6Read10VRET, 1.0));
            }
        }

        [AnalogDebugTestpoint("2LOPowerDetDet")]
        public virtual double Read2OPowerDetDet
        {
            get
            {
                return(ReadDiagADC((UInt32)DiagAdcPortIndex.Port7Read2LOPower, 1.0));
            }
        }
        [AnalogDebugTestpoint("RFTemperature")]
        public virtual double RFTemperature
        {
            get
            {
                // This port alone carries an extra factor of 100, so a count of 410 gives 410 *
                // 2.5 * 100 / 4096, about 25.02.
                return(ReadDiagADC((UInt32)DiagAdcPortIndex.Port8ReadTemperature, 1.0));
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Each latch must be bound before ReadDiagADC calls its Get; all eight are bound together
        /// so that any property can be read afterwards.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            DiagAdcPort1ReadIF3225AmplitudeLatch.Bind(hwMgr);
            DiagAdcPort2ReadIF225AmplitudeLatch.Bind(hwMgr);
            DiagAdcPort3ReadLOPowerLatch.Bind(hwMgr);
            DiagAdcPort4ReadVRETLatch.Bind(hwMgr);
            DiagAdcPort5Read10VREFLatch.Bind(hwMgr);
            DiagAdcPort6Read10VRETLatch.Bind(hwMgr);
            DiagAdcPort7Read2LOPowerLatch.Bind(hwMgr);
            DiagAdcPort8ReadTemperatureLatch.Bind(hwMgr);
        }

        /// <summary>
        /// Nothing to prepare; reads depend only on Bind having run.
        /// </summary>
        public override void Init()
        {
        }

        public override void WriteCalFile(Int32 fileN, BasicCalFile file)
        {
            // No statistics implementation in lite
        }

        public override void ReadCalFile(Int32 fileN, BasicCalFile file)
        {
            // No statistics implementation in lite
        }


        /// <summary>
        /// Maps a DiagAdcPortIndex value to its latch, reads the raw count into adcCountValue and
        /// converts it as count * ADCRefVoltage / ADCCountRange. A selection outside the eight
        /// cases matches no branch and returns 0, which looks the same as a genuine zero reading.
        /// </summary>
        protected double ReadDiagADC(UInt32 diagMuxSelection, double scalingValue)
        {
            double retValue = 0;
            // Handle Reads from the Lite ADC Block
            UInt32 adcCountValue = 0;
            switch(diagMuxSelection)
            {
                case (UInt32)DiagAdcPortIndex.Port1ReadIF3225Amplitude:
                    DiagAdcPort1ReadIF3225AmplitudeLatch.Get(ref adcCountValue);
                    // The count is widened to double before the multiply, so 4095 * 2.5 keeps its
                    // fraction instead of being done in integer arithmetic.
                    retValue = (Double)(adcCountValue)*1.0;
                    retValue = retValue * ADCRefVoltage / (UInt32)ADCValues.ADCCountRange;
                    break;
                case (UInt32)DiagAdcPortIndex.Port2ReadIF225Amplitude:
                    DiagAdcPort2ReadIF225AmplitudeLatch.Get(ref adcCountValue);
                    retValue = (Double)(adcCountValue) * 1.0;
                    retValue = retValue * ADCRefVoltage / (UInt32)ADCValues.ADCCountRange;
                    break;
                case (UInt32)DiagAdcPortIndex.Port3ReadLOPower:
                    DiagAdcPort3ReadLOPowerLatch.Get(ref adcCountValue);
                    retValue = (Double)(adcCountValue) * 1.0;
                    retValue = retValue * ADCRefVoltage / (UInt32)ADCValues.ADCCountRange;
                    break;
                case (UInt32)DiagAdcPortIndex.Port4ReadVRET:
                    DiagAdcPort4ReadVRETLatch.Get(ref adcCountValue);
                    retValue = (Double)(adcCountValue) * 1.0;
                    retValue = retValue * ADCRefVoltage / (UInt32)ADCValues.ADCCountRange;
                    break;
                case (UInt32)DiagAdcPortIndex.Port5Read10VREF:
                    DiagAdcPort5Read10VREFLatch.Get(ref adcCountValue);
                    retValue = (Double)(adcCountValue) * 1.0;
                    retValue = retValue * ADCRefVoltage / (UInt32)ADCValues.ADCCountRange;
                    break;
                case (UInt32)DiagAdcPortIndex.Port6Read10VRET:
                    DiagAdcPort6Read10VRETLatch.Get(ref adcCountValue);
                    retValue = (Double)(adcCountValue) * 1.0;
                    retValue = retValue * ADCRefVoltage / (UInt32)ADCValues.ADCCountRange;
                    break;
                case (UInt32)DiagAdcPortIndex.Port7Read2LOPower:
                    DiagAdcPort7Read2LOPowerLatch.Get(ref adcCountValue);
                    retValue = (Double)(adcCountValue) * 1.0;
                    retValue = retValue * ADCRefVoltage / (UInt32)ADCValues.ADCCountRange;
                    break;
                case (UInt32)DiagAdcPortIndex.Port8ReadTemperature:
                    DiagAdcPort8ReadTemperatureLatch.Get(ref adcCountValue);
                    retValue = (Double)(adcCountValue) * 1.0;
                    // The factor of 100 is applied before the division; the other seven cases have
                    // no such factor.
                    retValue = retValue * ADCRefVoltage * 100.0 / (UInt32)ADCValues.ADCCountRange;
                    break;
            }
            return(retValue);
        }

        #endregion
        #region MemberVariables
        /// <summary>
        /// Full-scale reference that every conversion multiplies by.
        /// </summary>
        protected const double ADCRefVoltage = 2.5;
        /// <summary>
        /// One latch per diagnostic port; each is bound in Bind and read only by its own case in
        /// ReadDiagADC.
        /// </summary>
        public ManagedLatch DiagAdcPort1ReadIF3225AmplitudeLatch;
        public ManagedLatch DiagAdcPort2ReadIF225AmplitudeLatch;
        public ManagedLatch DiagAdcPort3ReadLOPowerLatch;
        public ManagedLatch DiagAdcPort4ReadVRETLatch;
        public ManagedLatch DiagAdcPort5Read10VREFLatch;
        public ManagedLatch DiagAdcPort6Read10VRETLatch;
        public ManagedLatch DiagAdcPort7Read2LOPowerLatch;
        public ManagedLatch DiagAdcPort8ReadTemperatureLatch;
        /// <summary>
        /// The division uses 4096 rather than 4095, so the top count of 4095 maps to about 2.4994
        /// rather than 2.5.
        /// </summary>
        protected enum ADCValues : int
        {
            ADCCountRange = 4096,
        };
        #endregion
    }
}

/*
 * Wraps named hardware latches into logical objects for an eight-port RF I/O block: over-power
 * limit DACs, per-port power and temperature detectors, transmit attenuators, and the RF I/O
 * switch matrix with its hop RAM. Each class binds its latches to a HardwareManager in Bind, and
 * only after that may its init, get or set methods touch them. RFIOControl finds the RFIORF object
 * during its own Bind and then sends switch reads, switch writes and all hop RAM programming
 * through it, falling back to its own latches only for the switch and serial-line accessors.
 * Source and receiver paths share one 4-bit switch code: the low two bits select the source output
 * and the upper bits select the receiver input. The setup methods rebuild that code from the
 * current register value, remap some codes through a fixed table, and write the result either
 * directly or as one hop RAM entry per sequence point.
 */
using System;
using System.Diagnostics;
using Agilent.Physics;
using System.Security;
using Agilent.Physics.Logging;
using Agilent.Physics.BasebandATObjects;

namespace HADS
{
    /// <summary>
    /// Over-power limit control: one reference latch, eight per-channel adjust DAC latches, a
    /// broadcast DAC latch, and latches for latching, scan loading and reading the overload
    /// register.
    /// </summary>
    public class RFIO8OverPowerCtrl : LogicalMeasHW
    {
        /// <summary>
        /// Raw 14-bit-range code that DoOrderedInit writes through the broadcast DAC latch.
        /// </summary>
        public const uint DEFAULT_OVER_POWER_ADJ = 0x3FAA;       // 1.0842 Vp/p
        /// <summary>
        /// Each field wraps a single hardware register, identified by the "block.register" name
        /// passed to the ManagedLatch constructor; Bind must attach it to a HardwareManager before
        /// it is used.
        /// </summary>
        public ManagedLatch m_Rfio8LtchOvrPow = new ManagedLatch("RFIO8OVERPOWER.RFIO8LATCHOVERPOWER");
        public ManagedLatch m_Rfio8LoadOvrPowScan = new ManagedLatch("RFIO8OVERPOWER.LOADOVERPOWERSCAN");
        public ManagedLatch m_Rfio8ReadOvrldReg = new ManagedLatch("RFIO8OVERPOWER.RFIO8READOVERLOADREGISTER");
        public ManagedLatch m_Rfio8OverPowerAdjInitRef = new ManagedLatch("RFIO8OVERPOWER.RFIO8OVERPOWERADJINITREF");
        public ManagedLatch m_Rfio8OverPowerAdjDac0 = new ManagedLatch("RFIO8OVERPOWER.RFIO8OVERPOWERADJDAC0");
        public ManagedLatch m_Rfio8OverPowerAdjDac1 = new ManagedLatch("RFIO8OVERPOWER.RFIO8OVERPOWERADJDAC1");
        public ManagedLatch m_Rfio8OverPowerAdjDac2 = new ManagedLatch("RFIO8OVERPOWER.RFIO8OVERPOWERADJDAC2");
        public ManagedLatch m_Rfio8OverPowerAdjDac3 = new ManagedLatch("RFIO8OVERPOWER.RFIO8OVERPOWERADJDAC3");
        public ManagedLatch m_Rfio8OverPowerAdjDac4 = new ManagedLatch("RFIO8OVERPOWER.RFIO8OVERPOWERADJDAC4");
        public ManagedLatch m_Rfio8OverPowerAdjDac5 = new ManagedLatch("RFIO8OVERPOWER.RFIO8OVERPOWERADJDAC5");
        public ManagedLatch m_Rfio8OverPowerAdjDac6 = new ManagedLatch("RFIO8OVERPOWER.RFIO8OVERPOWERADJDAC6");
        public ManagedLatch m_Rfio8OverPowerAdjDac7 = new ManagedLatch("RFIO8OVERPOWER.RFIO8OVERPOWERADJDAC7");
        public ManagedLatch m_Rfio8OverPowerAdjDacAll = new ManagedLatch("RFIO8OVERPOWER.RFIO8OVERPOWERADJDACALL");

        /// <summary>
        /// Every latch field declared above has its own Bind call here, so a new latch needs a
        /// matching line added.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Always bind what has been declared.
            m_Rfio8LtchOvrPow.Bind(hwMgr);
            m_Rfio8LoadOvrPowScan.Bind(hwMgr);
            m_Rfio8ReadOvrldReg.Bind(hwMgr);
            m_Rfio8OverPowerAdjInitRef.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac0.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac1.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac2.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac3.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac4.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac5.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac6.Bind(hwMgr);
            m_Rfio8OverPowerAdjDac7.Bind(hwMgr);
            m_Rfio8OverPowerAdjDacAll.Bind(hwMgr);
        }

        /// <summary>
        /// Runs three writes in a fixed order: enable the adjust reference, load every channel
        /// through the broadcast latch, then set the over-power latch. The per-channel Dac0–Dac7
        /// latches are bound but are not written here, so all channels start from
        /// DEFAULT_OVER_POWER_ADJ.
        /// </summary>
        public void DoOrderedInit()
        {
            m_Rfio8OverPowerAdjInitRef.Set(0x1);
            m_Rfio8OverPowerAdjDacAll.Set(DEFAULT_OVER_POWER_ADJ);
            m_Rfio8LtchOvrPow.Set(0x1);
        }
    }

    //=========================
    // HAL class RFIO8PwrDetector
    //=========================

    public class RFIO8PwrDetector : LogicalMeasHW
    {
        //=====================
        public const uint DEFAULT_TEMP_COMP = 5000;
        /// <summary>
        /// Has the same code as DEFAULT_OVER_POWER_ADJ in the over-power class.
        /// </summary>
        public const uint DEFAULT_DAC_REF = 0x3FAA;		//1.0842Vp/p
        //===

        public ManagedLatch m_Rfio8DetPwrPort0 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERPORT0");
        /// <summary>
        /// Sixteen read latches, one power and one temperature reading per port 0–7, followed by
        /// two DAC-reference latches and two adjust latches, each serving one group of four ports
        /// (0123 and 4567).
        /// </summary>
        public ManagedLatch m_Rfio8DetPwrPort1 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERPORT1");
        public ManagedLatch m_Rfio8DetPwrPort2 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERPORT2");
        public ManagedLatch m_Rfio8DetPwrPort3 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERPORT3");
        public ManagedLatch m_Rfio8DetPwrPort4 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERPORT4");
        public ManagedLatch m_Rfio8DetPwrPort5 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERPORT5");
        public ManagedLatch m_Rfio8DetPwrPort6 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERPORT6");
        public ManagedLatch m_Rfio8DetPwrPort7 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERPORT7");
        public ManagedLatch m_Rfio8DetTempPort0 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDTEMPPORT0");
        public ManagedLatch m_Rfio8DetTempPort1 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDTEMPPORT1");
        public ManagedLatch m_Rfio8DetTempPort2 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDTEMPPORT2");
        public ManagedLatch m_Rfio8DetTempPort3 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDTEMPPORT3");
        public ManagedLatch m_Rfio8DetTempPort4 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDTEMPPORT4");
        public ManagedLatch m_Rfio8DetTempPort5 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDTEMPPORT5");
        public ManagedLatch m_Rfio8DetTempPort6 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDTEMPPORT6");
        public ManagedLatch m_Rfio8DetTempPort7 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDTEMPPORT7");
        public ManagedLatch m_Rfio8Det0123DacReference = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DET0123DACREFERENCE");
        public ManagedLatch m_Rfio8Det4567DacReference = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DET4567DACREFERENCE");
        public ManagedLatch m_Rfio8DetAdjPorts0123 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERADJPORTS0123");
        public ManagedLatch m_Rfio8DetAdjPorts4567 = new ManagedLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERADJPORTS4567");

        /// <summary>
        /// Only the port 0 temperature sensor is read. The ADC tick is scaled by 3.3/4096 to volts,
        /// then put through the offset-and-slope formula. For example, a tick of 1600 gives
        /// 1.2890625 V, then (1.2890625 - 1.275) / 0.005 = 2.8125. A tick of 0 gives -255.
        /// </summary>
        public virtual double TemperatureReading
        {
            get
            {
                // temperature formula:
                // return = (in Volts - 1.275)/(0.005)
                // Convert count value (ADC Measured Temp / Voltage Input) to Volts
                double w_Volts = (GetPort0TempSensorAdcTick() * 3.3) / 4096.0;

                // (Voltage Input - 1.275) / (0.005)
                double tmp = (w_Volts - 1.275) / 0.005;

                return tmp;
            }
        }

        /// <summary>
        /// Binds all sixteen per-port latches and then the four group latches; the Get and Set
        /// calls below depend on these bindings.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Always bind what has been declared.
            m_Rfio8DetPwrPort0.Bind(hwMgr);
            m_Rfio8DetPwrPort1.Bind(hwMgr);
            m_Rfio8DetPwrPort2.Bind(hwMgr);
            m_Rfio8DetPwrPort3.Bind(hwMgr);
            m_Rfio8DetPwrPort4.Bind(hwMgr);
            m_Rfio8DetPwrPort5.Bind(hwMgr);
            m_Rfio8DetPwrPort6.Bind(hwMgr);
            m_Rfio8DetPwrPort7.Bind(hwMgr);

            m_Rfio8DetTempPort0.Bind(hwMgr);
            m_Rfio8DetTempPort1.Bind(hwMgr);
            m_Rfio8DetTempPort2.Bind(hwMgr);
            m_Rfio8DetTempPort3.Bind(hwMgr);
            m_Rfio8DetTempPort4.Bind(hwMgr);
            m_Rfio8DetTempPort5.Bind(hwMgr);
            m_Rfio8DetTempPort6.Bind(hwMgr);
            m_Rfio8DetTempPort7.Bind(hwMgr);

            m_Rfio8Det0123DacReference.Bind(hwMgr);
            m_Rfio8Det4567DacReference.Bind(hwMgr);
            m_Rfio8DetAdjPorts0123.Bind(hwMgr);
            m_Rfio8DetAdjPorts4567.Bind(hwMgr);
        }

        /// <summary>
        /// Enables both DAC references and then loads DEFAULT_TEMP_COMP into both four-port adjust
        /// latches, so all eight ports get the same compensation value.
        /// </summary>
        public void DoOrderedInit()
        {
            m_Rfio8Det0123DacReference.Set(0x1);
            m_Rfio8Det4567DacReference.Set(0x1);
            m_Rfio8DetAdjPorts0123.Set(DEFAULT_TEMP_COMP);
            m_Rfio8DetAdjPorts4567.Set(DEFAULT_TEMP_COMP);
        }

        //=========================
        public ushort GetPort0TempSensorAdcTick()
        {
            //=====================
            ushort tempValue = 0;
            // Reads the raw unsigned ADC count into a local initialized to 0 and returns it
            // unscaled; TemperatureReading does the conversion.
            m_Rfio8DetTempPort0.Get(ref tempValue);
            return tempValue;
            //===============
        }

        //=========================
        public void GetPortPowerLevelAdcTick(int[] powerReading)
        {
            //=====================
            ushort tempValue = 0;

            // Fills indexes 0–7 in port order and widens each ushort count to int. The caller must
            // pass an array of at least eight elements, or an IndexOutOfRangeException is thrown
            // partway through, after the earlier entries have been written. One local is reused
            // for all eight reads.
            m_Rfio8DetPwrPort0.Get(ref tempValue);
            powerReading[0] = tempValue;

            m_Rfio8DetPwrPort1.Get(ref tempValue);
            powerReading[1] = tempValue;

            m_Rfio8DetPwrPort2.Get(ref tempValue);
            powerReading[2] = tempValue;

            m_Rfio8DetPwrPort3.Get(ref tempValue);
            powerReading[3] = tempValue;

            m_Rfio8DetPwrPort4.Get(ref tempValue);
            powerReading[4] = tempValue;

            m_Rfio8DetPwrPort5.Get(ref tempValue);
            powerReading[5] = tempValue;

            m_Rfio8DetPwrPort6.Get(ref tempValue);
            powerReading[6] = tempValue;

            m_Rfio8DetPwrPort7.Get(ref tempValue);
            powerReading[7] = tempValue;
            //===============
        }
    }

    //=========================
    // HAL class RFIO8TxAtten
    //=========================

    public class RFIO8TxAtten : LogicalMeasHW
    {
        //=========================
        private const uint MAXTXATTEN_ALL = 0x7F7F7F7F;
        //=====================

        public ManagedLatch m_Rfio8TxAtt0123Latch = new ManagedLatch("RFIO8TXATTEN.RFIO8TXATTEN0123");
        /// <summary>
        /// One 32-bit latch per group of four ports, with one byte lane per port: lane 0 is port 0
        /// (or 4) in bits 0–7, up to lane 3 in bits 24–31.
        /// </summary>
        public ManagedLatch m_Rfio8TxAtt4567Latch = new ManagedLatch("RFIO8TXATTEN.RFIO8TXATTEN4567");

        /// <summary>
        /// Binds both group latches; SetPathTxAtten and DoOrderedInit write to them.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Always bind what has been declared.
            m_Rfio8TxAtt0123Latch.Bind(hwMgr);
            m_Rfio8TxAtt4567Latch.Bind(hwMgr);
        }

        /// <summary>
        /// Writes MAXTXATTEN_ALL, which puts 0x7F in each of the four byte lanes of both latches,
        /// so all eight ports start at the same per-port code.
        /// </summary>
        public void DoOrderedInit()
        {
            m_Rfio8TxAtt0123Latch.Set(MAXTXATTEN_ALL);
            m_Rfio8TxAtt4567Latch.Set(MAXTXATTEN_ALL);
        }

        //=========================
        public void SetPathTxAtten(uint[] attenValue)
        {
            //=====================
            uint tx0123 = (uint)0;
            // Both words start at zero, so any lane not ORed in stays 0.
            uint tx4567 = (uint)0;

            // attenValue must hold at least eight elements: indexes 0–3 feed the first word and
            // 4–7 feed the second.
            for (int i = 0; i < 4; i++)
            {
                // Keeps only the low byte of each value and shifts it into lane i. For example,
                // {1,2,3,4,...} packs tx0123 as 0x04030201. A value of 0x1FF is truncated to 0xFF.
                tx0123 |= ((attenValue[i] & 0xFF) << (i * 8));
                tx4567 |= ((attenValue[i+4] & 0xFF) << (i * 8));
            }
            // Both packed words are computed first and then written back to back, one latch after
            // the other.
            m_Rfio8TxAtt0123Latch.Set(tx0123);
            m_Rfio8TxAtt4567Latch.Set(tx4567);
            //===============
        }
        //================================

        //========================================
        public void LazySet(ManagedLatch latch, uint value)
        {
            //=====================
            latch.Set((value));
            //=====================
        }
        //===============
    }

    //========================================
    //========	==========================================
    //========	====
    //========	
    //========	RFIOControl
    //========	
    //========	  	  	======================================
    //========	SA_RFIOControl.cpp	==========================================
    //========	====


    // ******************** LogicalRFIOControl *************************
    public class RFIOControl : LogicalMeasHW
    {
        #region Private Constants

        /// <summary>
        /// Hop RAM enable bits: 0x03 is the source-side bits, 0x0C is the receiver-side bits, and
        /// 0x0F is both together. SetupRfioSequence ORs the two halves according to which sides are
        /// sequenced.
        /// </summary>
        private const uint mc_HopRamAllEnable = 0x0F;
        private const uint mc_HopRamSourceEnable = 0x03;
        private const uint mc_HopRamReceiverEnable = 0x0C;

        // Gain for 10 MHz reference when routed to RFIN through RFIO with a single switch
        private const double mc_NominalRfInGain = -6d;

        #endregion

        // Constructor
        public RFIOControl()
        {
            // The constructor only writes a trace message. The latches are unusable until Bind
            // runs.
            PhysicsTrace.Trace(TraceEventType.Information,
                "Constructing RFIOControl object");
        }

        #region Public: Neutral Methods

        /// <summary>
        /// Decodes the source output from the low two bits of the current switch code. For example,
        /// a code of 0x06 has low bits 2, which gives RFIO1. Low bits 1 and 3 both report
        /// RFOUT_ONLY.
        /// </summary>
        public CRFSourceRFIO CurrentSourcePathOut
        {
            get
            {
                // default to RFOUT_ONLY
                CRFSourceRFIO src = CRFSourceRFIO.RFOUT_ONLY;

                // for all legal settings, any input path will always be paired
                // with a particular output path; illegal 3/4 are ignored
                uint RfioSW = RfioSwitchCtrl & 0x03;  // mask off rcvr path
                // The switch covers all four possible values of a two-bit field, so the initial
                // default value is always overwritten.
                switch (RfioSW)
                {
                    case 0:
                        src = CRFSourceRFIO.RFIO2;
                        break;
                    case 1:
                    case 3:
                        src = CRFSourceRFIO.RFOUT_ONLY;
                        break;
                    case 2:
                        src = CRFSourceRFIO.RFIO1;
                        break;
                }
                return src;
            }
        }

        /// <summary>
        /// Decodes the receiver input from the switch code shifted right by two. For example, 0x0E
        /// gives 3, which is RFIO1, and 0x06 gives 1, which is RF_INPUT_NoNec.
        /// </summary>
        public SignalInput CurrentReceiverPathIn
        {
            get
            {
                // default to RF_INPUT
                SignalInput rcvr = SignalInput.RF_INPUT_NoNec;

                // for all legal settings, any output path will always be paired
                // with a particular receiver path; illegal 2/3 are ignored
                uint RfioSW = RfioSwitchCtrl >> 2;  // shift off source bits
                // The shift removes only the source bits. If any bit above bit 3 is set, the
                // result is 4 or more, no case matches, and the RF_INPUT_NoNec default is
                // returned.
                switch (RfioSW)
                {
                    case 0:
                    case 1:
                        rcvr = SignalInput.RF_INPUT_NoNec;
                        break;
                    case 2:
                        rcvr = SignalInput.RFIO2;
                        break;
                    case 3:
                        rcvr = SignalInput.RFIO1;
                        break;
                }
                return rcvr;
            }
        }

        // add interface to read path enumeration; friendly ptr to sub ckts
        public static class RfioPathEnum
        {
            /// <summary>
            /// Sixteen switch codes, 0–15. The setup methods use the small values (0–3) as two-bit
            /// fields, for example shifting a receiver field left by 2. The remap in
            /// ComputeRfioSetting(uint) matches them as complete 4-bit codes.
            /// </summary>
            public const uint RfioPathInRfInOutRfio1 = 0;
            public const uint RfioPathInRfInOutRfOutN = 1;
            public const uint RfioPathInRfInOutRfio2N = 2;
            public const uint RfioPathInRfInOutRfOutN1 = 3;
            public const uint RfioPathInRfInOutRfio1N = 4;
            public const uint RfioPathInRfInOutRfOutN2 = 5;
            public const uint RfioPathInRfInOutRfio2 = 6;
            public const uint RfioPathInRfInOutRfOut = 7;
            public const uint RfioPathInRfio2OutRfio1 = 8;
            public const uint RfioPathInRfio2OutRfOut = 9;
            public const uint RfioPathInRfio2OutRfio2 = 10;
            public const uint RfioPathInRfio2OutRfOutN = 11;
            public const uint RfioPathInRfio1OutRfio1 = 12;
            public const uint RfioPathInRfio1OutRfOutN = 13;
            public const uint RfioPathInRfio1OutRfio2 = 14;
            public const uint RfioPathInRfio1OutRfOut = 15;
        }

        /// <summary>
        /// Returns the public DefaultRfioGain field unchanged. This value is 0.0 unless someone
        /// assigns it.
        /// </summary>
        public double NominalRfioGainIndB
        {
            get { return DefaultRfioGain; }
        }

        // Latches for the RFIO
        public ManagedLatch m_RfioCSwitchCtrlLatch =
            new ManagedLatch("RFIOC.RFIOSWITCHCONTROL");
        /// <summary>
        /// RFIOC-side latches. The accessors below use them only when Bind found no RFIORF object.
        /// </summary>
        public ManagedLatch m_RfioCSdaOutLatch =
            new ManagedLatch("RFIOC.RFIOSDAOUT");
        public ManagedLatch m_RfioCSclOutLatch =
            new ManagedLatch("RFIOC.RFIOSCLOUT");
        public ManagedLatch m_RfioCSdaInLatch =
            new ManagedLatch("RFIOC.RFIOSDAIN");
        public ManagedLatch m_RfioCSclInLatch =
            new ManagedLatch("RFIOC.RFIOSCLIN");
        public ManagedLatch m_RfioCCdcRdyLatch =
            new ManagedLatch("RFIOC.RFIOCDCRDY");

        //Add this addition for split RF
        public double DefaultRfioGain;

        protected HardwareStatistics m_hardwareStatistics = null;

        /// <summary>
        /// This property is the single read and write point for the 4-bit switch code. While
        /// m_RFIORF is set, both directions go to the RFIORF switch latch; otherwise they go to the
        /// RFIOC latch. Before Bind runs, m_RFIORF is null, so the RFIOC latch is used.
        /// </summary>
        public uint RfioSwitchCtrl
        {
            get
            {
                if (m_RFIORF != null)
                {
                    return m_RFIORF.RfioRfSwitchCtrl;
                }
                else
                {
                    return (uint)m_RfioCSwitchCtrlLatch.Value;
                }
            }

            set
            {
                if (m_RFIORF != null)
                {
                    m_RFIORF.RfioRfSwitchCtrl = (uint)value;
                }
                else
                {
                    //===================
                    m_RfioCSwitchCtrlLatch.Set(value);
                    //===============
                }
            }
        }
        /// <summary>
        /// The serial data and clock output accessors follow the same RFIORF-first rule as
        /// RfioSwitchCtrl, with a setter and a getter each.
        /// </summary>
        public uint RfioSdaOut
        {
            get
            {
                if (m_RFIORF != null)
                {
                    return m_RFIORF.RfioRfSdaOut;
                }
                else
                {
                    return (uint)m_RfioCSdaOutLatch.Value;
                }
            }

            set
            {
                if (m_RFIORF != null)
                {
                    m_RFIORF.RfioRfSdaOut = (uint)value;
                }
                else
                {
                    //===================
                    m_RfioCSdaOutLatch.Set(value);
                    //===============
                }
            }
        }
        public uint RfioSclOut
        {
            get
            {
                if (m_RFIORF != null)
                {
                    return m_RFIORF.RfioRfSclOut;
                }
                else
                {
                    return (uint)m_RfioCSclOutLatch.Value;
                }

            }

            set
            {
                if (m_RFIORF != null)
                {
                    m_RFIORF.RfioRfSclOut = (uint)value;
                }
                else
                {
                    //==================
                    m_RfioCSclOutLatch.Set(value);
                    //===============
                }
            }
        }
        /// <summary>
        /// The input and ready-flag accessors are read-only and also prefer RFIORF when it is
        /// present.
        /// </summary>
        public uint RfioSdaIn
        {
            get
            {
                if (m_RFIORF != null)
                {
                    return m_RFIORF.RfioRfSdaIn;
                }
                else
                {
                    return (uint)m_RfioCSdaInLatch.Value;
                }

            }
        }
        public uint RfioSclIn
        {
            get
            {
                if (m_RFIORF != null)
                {
                    return m_RFIORF.RfioRfSclIn;
                }
                else
                {
                    return (uint)m_RfioCSclInLatch.Value;
                }

            }
        }
        public uint RfioCdcRdy
        {
            get
            {
                if (m_RFIORF != null)
                {
                    return m_RFIORF.RfioRfCdcRdy;
                }
                else
                {
                    return (uint)m_RfioCCdcRdyLatch.Value;
                }

            }
        }

        #endregion

        /// <summary>
        /// The six RFIOC latches are bound first. After that, the manager is asked for the
        /// separately registered RFIORF object, which every hop RAM method in this class then uses.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Always bind what has been declared.
            m_RfioCSwitchCtrlLatch.Bind(hwMgr);
            m_RfioCSdaOutLatch.Bind(hwMgr);
            m_RfioCSclOutLatch.Bind(hwMgr);
            m_RfioCSdaInLatch.Bind(hwMgr);
            m_RfioCSclInLatch.Bind(hwMgr);
            m_RfioCCdcRdyLatch.Bind(hwMgr);

            LogicalMeasHW hardware;
            // GetHardware is looked up by the name "RFIORF". The result is only stored once the
            // type check below has been applied.
            hardware = hwMgr.GetHardware("RFIORF");
            // The "as" cast leaves m_RFIORF null if the manager has no RFIORF or returns another
            // type. Reset and the sequencing methods dereference it, so they then throw
            // NullReferenceException.
            m_RFIORF = hardware as RFIORF;
        }

        // Must override these methods
        public override void Init()
        {
        }

        /// <summary>
        /// Strobes the hop RAM reset only while some enable bit is set. An unbound enable-mask
        /// latch reads as 0 in RFIORF, so no strobe is sent in that case.
        /// </summary>
        public void Reset()
        {
            if (m_RFIORF.RfioHopRamEnableMask != 0)
            {
                m_RFIORF.RfioHopRamResetStrobe = 0x1;
            }
        }

        #region Public: Analyzer (receiver) Methods

        // ******************** LogicalRFIOControl::SetupAnaRfPathIn *************************
        public void SetupAnaRfPathIn(SignalInput AnaRfPathIn)
        {
            // Builds a new switch code that keeps the current source bits and replaces the
            // receiver field.
            uint RfioPath = 0;
            uint RfioAna = 0;
            uint RfioSw = 0;

            RfioSw = RfioSwitchCtrl;
            // Maps each input to a two-bit receiver field: RF_INPUT_NoNec and any unlisted value
            // give 0, RFIO1 gives 3, and RFIO2 gives 2. CurrentReceiverPathIn decodes 3 as RFIO1
            // and 2 as RFIO2.
            switch (AnaRfPathIn)
            {
                case SignalInput.RF_INPUT_NoNec:
                default:
                    RfioAna = RfioPathEnum.RfioPathInRfInOutRfio1;
                    break;
                case SignalInput.RFIO1:
                    RfioAna = RfioPathEnum.RfioPathInRfInOutRfOutN1;
                    break;
                case SignalInput.RFIO2:
                    RfioAna = RfioPathEnum.RfioPathInRfInOutRfio2N;
                    break;
            }
            // For example, with current code 0x06 and input RFIO1: (6 & 3) + (3 << 2) = 14. The
            // remap leaves 14 unchanged, so 0x0E is written. With input RF_INPUT_NoNec: 2 + 0 = 2,
            // which the remap turns into 0x06.
            RfioPath = ((RfioSw & 3) + (RfioAna << 2));

            SetRfioPath(RfioPath);
        }

        #endregion

        #region Public: Source Methods

        // ******************** LogicalRFIOControl::SetupSrcRfPathOut *************************
        public void SetupSrcRfPathOut(CRFSourceRFIO SrcRfPathOut)
        {
            // This mirrors SetupAnaRfPathIn: it keeps the receiver field and replaces the two
            // source bits.
            uint RfioPath = 0;
            uint RfioSrc = 0;
            uint RfioSw = 0;

            RfioSw = RfioSwitchCtrl;
            // Maps each output to a source field: RFOUT_ONLY and any unlisted value give 1, RFIO1
            // gives 2, and RFIO2 gives 0. These match the decoding in CurrentSourcePathOut.
            switch (SrcRfPathOut)
            {
                case CRFSourceRFIO.RFOUT_ONLY:
                default:
                    RfioSrc = RfioPathEnum.RfioPathInRfInOutRfOutN;
                    break;
                case CRFSourceRFIO.RFIO1:
                    RfioSrc = RfioPathEnum.RfioPathInRfInOutRfio2N;
                    break;
                case CRFSourceRFIO.RFIO2:
                    RfioSrc = RfioPathEnum.RfioPathInRfInOutRfio1;
                    break;
            }
            // Shifting right and then left clears only bits 0–1, so any higher bits are kept as
            // well. For example, current 0x0E with output RFIO2 gives 12 + 0 = 12. That code is
            // not remapped, and it decodes as RFIO2 out and RFIO1 in.
            RfioPath = (((RfioSw >> 2) << 2) + RfioSrc);

            SetRfioPath(RfioPath);
        }

        #endregion

        #region Public: Sequenced Methods

        // ******************** LogicalRFIOControl::SetRfioSequence *************************
        public void SetupRfioSequence(bool sequencedInput,
            SignalInput[] inputs,
            bool sequencedOutput,
            CRFSourceRFIO[] outputs)
        {
            // maxPoints starts at int.MaxValue so that the first array length taken always
            // replaces it. If only one side is sequenced, that array's length sets the count.
            int maxPoints = int.MaxValue;
            uint enables = 0;
            uint RfioSetting = 0;
            uint address = 0;

            // A request to sequence the input with a null array is quietly turned into a
            // non-sequenced input, and its enable bits are not set.
            if (sequencedInput)
            {
                if (inputs != null)
                {
                    maxPoints = inputs.Length;
                    enables = mc_HopRamReceiverEnable;
                }
                else
                {
                    sequencedInput = false;
                }
            }

            // When both sides are sequenced, the point count is the shorter of the two array
            // lengths. For example, 3 inputs and 5 outputs give 3 points with enables 0x0F. The
            // extra outputs are ignored.
            if (sequencedOutput)
            {
                if (outputs != null)
                {
                    maxPoints = Math.Min(outputs.Length, maxPoints);
                    enables |= mc_HopRamSourceEnable;
                }
                else
                {
                    sequencedOutput = false;
                }
            }

            // The start address is read from the RFIORF latch; it reads 0 when that latch is
            // unbound. If neither side is sequenced, nothing else is written and the enable mask
            // is left as it was.
            address = m_RFIORF.RfioHopRamStartAddress;
            // An empty array gives maxPoints 0. The mask is still written, no entries are written,
            // and the stop address ends up equal to the start address.
            if (sequencedInput || sequencedOutput)
            {
                m_RFIORF.RfioHopRamEnableMask = (uint)enables;
                for (int i = 0; i < maxPoints; i++)
                {
                    // The side that is not sequenced is filled on every point with the path
                    // currently set in the static switch register, so it stays fixed across the
                    // sequence.
                    SignalInput rcvr = CurrentReceiverPathIn;
                    CRFSourceRFIO src = CurrentSourcePathOut;

                    if (sequencedInput)
                        rcvr = inputs[i];
                    if (sequencedOutput)
                        src = outputs[i];

                    RfioSetting = ComputeRfioSetting(rcvr, src);
                    // Entry i goes to start address + i. The sum is done in long before being
                    // truncated to uint. The stop address written next is one past the last entry,
                    // so with start 0 and 3 points, entries 0–2 are written and the stop address
                    // is 3.
                    WriteToHopRam((uint)RfioSetting, (uint)(i + (long)address));
                }
                // stop address is 1 past last programmed address
                m_RFIORF.RfioHopRamStopAddress = (uint)(address + maxPoints);
            }
        }

        // ******************** LogicalRFIOControl::DisableSequencing *************************
        public void DisableSequencing()
        {
            // Clears the enable mask, start address and stop address. Hop RAM contents are not
            // erased, and the static switch register is left as it is.
            m_RFIORF.RfioHopRamEnableMask = 0x00;
            m_RFIORF.RfioHopRamStartAddress = 0x00;
            m_RFIORF.RfioHopRamStopAddress = 0x00;
        }

        // ******************** LogicalRFIOControl::GetNominalInputPortGainInDB *************
        public double GetNominalInputPortGainInDB(SignalInput signalInput)
        {
            // Only the RF_INPUT_NoNec input has a nonzero gain; every other input returns 0.0.
            double nomInGain = 0.0;

            // The fixed -6 dB is reduced by the RF I/O gain. For example, with DefaultRfioGain 2.0
            // the result is -8.0; with the default 0.0 it is -6.0.
            if (signalInput == SignalInput.RF_INPUT_NoNec)
                nomInGain = mc_NominalRfInGain - NominalRfioGainIndB;

            return nomInGain;
        }
        #endregion

        #region Private: Combined Settings Methods

        // ******************** LogicalRFIOControl::SetRfioPath *************************
        private void SetRfioPath(uint RfioSetting)
        {
            // Any active sequencing is switched off by clearing the enable mask before the
            // remapped code is written as the static switch setting. As a result, a later Reset
            // sends no strobe.
            if (m_RFIORF != null)
                m_RFIORF.RfioHopRamEnableMask = 0x00;
            RfioSwitchCtrl = ComputeRfioSetting(RfioSetting);
        }


        // ******************** LogicalRFIOControl::ComputeRfioSetting *************************
        private uint ComputeRfioSetting(SignalInput receiverInput,
            CRFSourceRFIO sourceOutput)
        {
            // Builds the same 4-bit code that the two single-side setup methods build, but from
            // both paths at once. This is used for hop RAM entries.
            uint rcvrId = 0;
            uint srcId = 0;

            // Uses the same receiver fields as SetupAnaRfPathIn: 0 for RF_INPUT_NoNec and unlisted
            // inputs, 3 for RFIO1, and 2 for RFIO2.
            switch (receiverInput)
            {
                case SignalInput.RF_INPUT_NoNec:
                default:
                    rcvrId = RfioPathEnum.RfioPathInRfInOutRfio1;
                    break;
                case SignalInput.RFIO1:
                    rcvrId = RfioPathEnum.RfioPathInRfInOutRfOutN1;
                    break;
                case SignalInput.RFIO2:
                    rcvrId = RfioPathEnum.RfioPathInRfInOutRfio2N;
                    break;
            }

            // Here an unlisted source value falls to field 0, which is RFIO2. SetupSrcRfPathOut
            // sends unlisted values to field 1, which is RFOUT_ONLY.
            switch (sourceOutput)
            {
                case CRFSourceRFIO.RFOUT_ONLY:
                    srcId = RfioPathEnum.RfioPathInRfInOutRfOutN;
                    break;
                case CRFSourceRFIO.RFIO1:
                    srcId = RfioPathEnum.RfioPathInRfInOutRfio2N;
                    break;
                case CRFSourceRFIO.RFIO2:
                default:
                    srcId = RfioPathEnum.RfioPathInRfInOutRfio1;
                    break;
            }

            // The receiver field takes bits 2–3 and the source field bits 0–1. The combined code
            // then goes through the same remap table as a static write. For example, RFIO2 in with
            // RFIO1 out gives (2 << 2) + 2 = 10, which passes through unchanged.
            return ComputeRfioSetting((rcvrId << 2) + srcId);
        }

        // ******************** LogicalRFIOControl::ComputeRfioSetting *************************
        private uint ComputeRfioSetting(uint RfioSetting)
        {
            // Codes not listed in the switch are returned unchanged, so the result equals the
            // input for 0, 6–10, 12, 14 and 15.
            uint CngSwSetting = RfioSetting;

            // The remap table: 1, 3 and 5 become 0x07; 2 becomes 0x06; 4 becomes 0x00; 11 becomes
            // 0x09; and 13 becomes 0x0F. For example, code 2 (RF input with source field 2) is
            // written as 0x06, which still decodes as RFIO1 out and RF_INPUT_NoNec in.
            switch (RfioSetting)
            {
                case RfioPathEnum.RfioPathInRfInOutRfOutN1:
                case RfioPathEnum.RfioPathInRfInOutRfOutN2:
                    CngSwSetting = 0x07;
                    break;
                case RfioPathEnum.RfioPathInRfInOutRfio2N:
                    CngSwSetting = 0x06;
                    break;
                case RfioPathEnum.RfioPathInRfInOutRfOutN:
                    CngSwSetting = 0x07;
                    break;
                case RfioPathEnum.RfioPathInRfInOutRfio1N:
                    CngSwSetting = 0x00;
                    break;
                case RfioPathEnum.RfioPathInRfio2OutRfOutN:
                    CngSwSetting = 0x09;
                    break;
                case RfioPathEnum.RfioPathInRfio1OutRfOutN:
                    CngSwSetting = mc_HopRamAllEnable;
                    break;
            }

            return CngSwSetting;
        }
        #endregion

        #region Private: Ram Write Support

        // ******************** LogicalRFIOControl::WriteToHopRam *************************
        private void WriteToHopRam(uint bitPattern, uint address)
        {
            // Writes the address latch first and the switch pattern second. SetupRfioSequence
            // calls this once per point with consecutive addresses.
            m_RFIORF.RfioHopRamAddress = address;
            m_RFIORF.RfioHopRamWriteSwitchControlAll = bitPattern;
        }
        #endregion
        #region Private: Data
        //=== CRFIORFHAL =========
        private RFIORF m_RFIORF = null;
        #endregion
    }

    //========	====================================================
    //========	
    //========	  	  	SARfioCommon.cpp	
    //========	====



    // ********************CRFIORFHAL *************************
    public class RFIORF : LogicalMeasHW
    {
        // Constructor
        public RFIORF()
        {
            // Only writes a trace message. The latches below become usable only after Bind.
            PhysicsTrace.Trace(TraceEventType.Information,
                "Constructing RFIORF object");
        }

        //------------------------------------------------------------
        public uint RfioRfSwitchCtrl
        {
            // The switch and serial-line accessors have no Bound check; they pass values straight
            // to and from their latches. RFIOControl reads and writes the switch code through this
            // property.
            set
            {
                m_RfioRfSwitchCtrlLatch.Set(value);
            }

            get
            {
                return (uint)m_RfioRfSwitchCtrlLatch.Value;
            }
        }

        //------------------------------------------------------------
        public uint RfioRfSdaOut
        {
            set
            {
                m_RfioRfSdaOutLatch.Set(value);
            }
            get
            {
                return (uint)m_RfioRfSdaOutLatch.Value;
            }
        }

        //------------------------------------------------------------
        public uint RfioRfSclOut
        {
            set
            {
                m_RfioRfSclOutLatch.Set(value);
            }
            get
            {
                return (uint)m_RfioRfSclOutLatch.Value;
            }
        }

        //------------------------------------------------------------
        public uint RfioRfSdaIn
        {
            get
            {
                return (uint)m_RfioRfSdaInLatch.Value;
            }
        }

        //------------------------------------------------------------
        public uint RfioRfSclIn
        {
            get
            {
                return (uint)m_RfioRfSclInLatch.Value;
            }
        }

        //------------------------------------------------------------
        public uint RfioRfCdcRdy
        {

            get
            {
                return (uint)m_RfioRfCdcRdyLatch.Value;
            }
        }

        //------------------------------------------------------------
        public uint RfioHopRamEnableMask
        {

            // A write is silently dropped while this latch is unbound.
            set
            {
                if (m_RfioHopRamEnableMaskLatch.Bound)
                {
                    //===================
                    m_RfioHopRamEnableMaskLatch.Set(value);
                    //=========
                }
            }

            // Reads 0 when the latch is unbound. RFIOControl.Reset relies on that 0 to skip the
            // strobe.
            get
            {
                if (m_RfioHopRamEnableMaskLatch.Bound)
                {
                    //===========
                    return (uint)m_RfioHopRamEnableMaskLatch.Value;
                    //=============
                }

                return 0;
            }

        }

        //------------------------------------------------------------
        public uint RfioHopRamSlope
        {
            set
            {
                if (m_RfioHopRamSlopeLatch.Bound)
                {
                    //===============
                    m_RfioHopRamSlopeLatch.Set(value);
                    //=========
                }
            }

            get
            {
                if (m_RfioHopRamSlopeLatch.Bound)
                {
                    //=================
                    return (uint)m_RfioHopRamSlopeLatch.Value;
                    //=========
                }
                return 0;
            }
        }

        //------------------------------------------------------------
        public uint RfioHopRamTriggerSignal
        {
            set
            {
                if (m_RfioHopRamTriggerSignalLatch.Bound)
                {
                    //=================
                    m_RfioHopRamTriggerSignalLatch.Set(value);
                    //=========
                }
            }

            get
            {
                if (m_RfioHopRamTriggerSignalLatch.Bound)
                {
                    //=================
                    return (uint)m_RfioHopRamTriggerSignalLatch.Value;
                    //=========
                }

                return 0;
            }
        }

        //------------------------------------------------------------
        public uint RfioHopRamStartAddress
        {
            // From here on, the hop RAM accessors also check for null before checking Bound. When
            // the latch is unavailable, a set does nothing and a get returns 0.
            set
            {
                if (m_RfioHopRamStartAddressLatch != null && m_RfioHopRamStartAddressLatch.Bound)
                {
                    //===================
                    m_RfioHopRamStartAddressLatch.Set(value);
                    //=========
                }
            }
            get
            {
                if (m_RfioHopRamStartAddressLatch != null && m_RfioHopRamStartAddressLatch.Bound)
                {
                    //===========
                    return (uint)m_RfioHopRamStartAddressLatch.Value;
                    //=============
                }
                return 0;
            }
        }

        //------------------------------------------------------------
        public uint RfioHopRamStopAddress
        {
            set
            {
                if (m_RfioHopRamStopAddressLatch != null && m_RfioHopRamStopAddressLatch.Bound)
                {
                    //==========
                    m_RfioHopRamStopAddressLatch.Set(value);
                    //===========
                }
            }
            get
            {
                if (m_RfioHopRamStopAddressLatch != null && m_RfioHopRamStopAddressLatch.Bound)
                {
                    //================
                    return (uint)m_RfioHopRamStopAddressLatch.Value;
                    //===========
                }
                return 0;
            }
        }

        //------------------------------------------------------------
        public uint RfioHopRamResetStrobe
        {
            // RFIOControl.Reset writes 0x1 to this property as a strobe, and only while the enable
            // mask is nonzero.
            set
            {
                if (m_RfioHopRamResetStrobeLatch != null && m_RfioHopRamResetStrobeLatch.Bound)
                {
                    //===========
                    m_RfioHopRamResetStrobeLatch.Set(value);
                    //==========
                }
            }
            get
            {
                if (m_RfioHopRamResetStrobeLatch != null && m_RfioHopRamResetStrobeLatch.Bound)
                {
                    //==============
                    return (uint)m_RfioHopRamResetStrobeLatch.Value;
                    //========
                }
                return 0;
            }
        }

        //------------------------------------------------------------
        public uint RfioHopRamAddress
        {
            set
            {
                if (m_RfioHopRamAddressLatch != null && m_RfioHopRamAddressLatch.Bound)
                {
                    //===========
                    m_RfioHopRamAddressLatch.Set(value);
                    //=============
                }
            }
            get
            {
                if (m_RfioHopRamAddressLatch != null && m_RfioHopRamAddressLatch.Bound)
                {
                    //============
                    return (uint)m_RfioHopRamAddressLatch.Value;
                    //===================
                }
                return 0;
            }
        }

        //------------------------------------------------------------
        public uint RfioHopRamWriteSwitchControlAll
        {
            set
            {
                if (m_RfioHopRamWriteSwitchControlAllLatch != null && m_RfioHopRamWriteSwitchControlAllLatch.Bound)
                {
                    //============
                    m_RfioHopRamWriteSwitchControlAllLatch.Set(value);
                    //============
                }
            }
            get
            {
                if (m_RfioHopRamWriteSwitchControlAllLatch != null && m_RfioHopRamWriteSwitchControlAllLatch.Bound)
                {
                    //==========
                    return (uint)m_RfioHopRamWriteSwitchControlAllLatch.Value;
                    //=============
                }
                return 0;
            }
        }

        //------------------------------------------------------------
        public override void Bind(HardwareManager hwMgr)
        {
            // Always bind what has been declared.
            m_RfioRfSwitchCtrlLatch.Bind(hwMgr);
            // Binds all fourteen latches. The Bound checks in the hop RAM accessors depend on
            // these calls having run.
            m_RfioRfSdaOutLatch.Bind(hwMgr);
            m_RfioRfSclOutLatch.Bind(hwMgr);
            m_RfioRfSdaInLatch.Bind(hwMgr);
            m_RfioRfSclInLatch.Bind(hwMgr);
            m_RfioRfCdcRdyLatch.Bind(hwMgr);
            m_RfioHopRamEnableMaskLatch.Bind(hwMgr);
            m_RfioHopRamSlopeLatch.Bind(hwMgr);
            m_RfioHopRamTriggerSignalLatch.Bind(hwMgr);
            m_RfioHopRamStartAddressLatch.Bind(hwMgr);
            m_RfioHopRamStopAddressLatch.Bind(hwMgr);
            m_RfioHopRamResetStrobeLatch.Bind(hwMgr);
            m_RfioHopRamAddressLatch.Bind(hwMgr);
            m_RfioHopRamWriteSwitchControlAllLatch.Bind(hwMgr);

        }

        //------------------------------------------------------------
        public override void Init()
        {
            // Default init
            RfioHopRamTriggerSignal = 0x00;
            // Init zeroes the trigger signal, slope and start address. It does not touch the
            // enable mask, stop address or switch code.
            RfioHopRamSlope = 0x00;
            RfioHopRamStartAddress = 0x00;
        }

        #region Data

        //=== CRFIORFHAL =========
        public ManagedLatch m_RfioRfSwitchCtrlLatch =
            new ManagedLatch("RFIORF.RFIOSWITCHCONTROL");
        /// <summary>
        /// Each of the fourteen latches has an RFIORF-prefixed register name. RFIOControl reaches
        /// them only through the properties above.
        /// </summary>
        public ManagedLatch m_RfioRfSdaOutLatch =
            new ManagedLatch("RFIORF.RFIOSDAOUT");
        public ManagedLatch m_RfioRfSclOutLatch =
            new ManagedLatch("RFIORF.RFIOSCLOUT");
        public ManagedLatch m_RfioRfSdaInLatch =
            new ManagedLatch("RFIORF.RFIOSDAIN");
        public ManagedLatch m_RfioRfSclInLatch =
            new ManagedLatch("RFIORF.RFIOSCLIN");
        public ManagedLatch m_RfioRfCdcRdyLatch =
            new ManagedLatch("RFIORF.RFIOCDCRDY");
        public ManagedLatch m_RfioHopRamEnableMaskLatch =
            new ManagedLatch("RFIORF.RFIOHOPRAMENABLEMASK");
        public ManagedLatch m_RfioHopRamSlopeLatch =
            new ManagedLatch("RFIORF.RFIOHOPRAMSLOPE");
        public ManagedLatch m_RfioHopRamTriggerSignalLatch =
            new ManagedLatch("RFIORF.RFIOHOPRAMTRIGGERSIGNAL");
        public ManagedLatch m_RfioHopRamStartAddressLatch =
            new ManagedLatch("RFIORF.RFIOHOPRAMSTARTADDRESS");
        public ManagedLatch m_RfioHopRamStopAddressLatch =
            new ManagedLatch("RFIORF.RFIOHOPRAMSTOPADDRESS");
        public ManagedLatch m_RfioHopRamResetStrobeLatch =
            new ManagedLatch("RFIORF.RFIOHOPRAMRESETSTROBE");
        public ManagedLatch m_RfioHopRamAddressLatch =
            new ManagedLatch("RFIORF.RFIOHOPRAMADDRESS");
        public ManagedLatch m_RfioHopRamWriteSwitchControlAllLatch =
            new ManagedLatch("RFIORF.RFIOHOPRAMWRITESWITCHCONTROLALL");
        #endregion
    }


    //========	====================================================
    //========	
    //========	  	  	SaFec22_5mhzRead.cpp	
    //========	====

    public class SAFec22Pt5MHZReading : LogicalMeasHW
    {
        /// <summary>
        /// Declares no latches; the Bind and Init overrides below do nothing.
        /// </summary>
        public SAFec22Pt5MHZReading() { }

        /// <summary>
        /// Has an empty body, so there is nothing to bind.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
        }

        //------------------------------------------------------------
        public override void Init()
        {
        }
    }
    /// <summary>
    /// A subclass that adds no members, so it inherits the empty Bind and Init unchanged.
    /// </summary>
    public class SAFec22Pt5MHZReading1 : SAFec22Pt5MHZReading
    {
        public SAFec22Pt5MHZReading1() { }
    }
}

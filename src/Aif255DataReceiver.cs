/*
 * Drives a data receiver and its DSP output path through managed latches, and aligns the
 * receiver's serial ports. The caller assigns every ml_ latch field, then calls Bind to attach
 * them and find the ManzanitaAdc, then Init to confirm all are present, then Initialize to select
 * the bus source, set the DSP output mode and run alignment. Each register property wraps one
 * latch in up to ten tries, 0.25 s apart, logging each failure. Alignment resets the main module
 * and both ports, starts the align, polls status bits, checks error codes and port debug values,
 * and retries when a port reports a zero tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    // Aif255DataReceiver class
    public class Aif255DataReceiver : LogicalMeasHW
    {
        // State Machine data *******************************************************/
        // Latch bit definitions
        private const UInt32 DATA_RX_CLR = 0x0;
        /// <summary>
        /// Written between two DATA_RX_CLR writes at the end of ResetDataReceiver to pulse the main
        /// module's reset for 100 ms.
        /// </summary>
        private const UInt32 DATA_RX_RESET = 0x300;
        /// <summary>
        /// Written to DataRxControl before any port control write, both in ResetDataReceiver and in
        /// ExecuteDataReceiverAlignment.
        /// </summary>
        private const UInt32 DATA_RX_MAN_PORT_CTRL = 0x00800000;
        /// <summary>
        /// ExecuteDataReceiverAlignment writes this value alone, right after ResetDataReceiver has
        /// left the control word at DATA_RX_CLR, and then polls main status for completion.
        /// </summary>
        private const UInt32 DATA_RX_START_ALIGN = 0x1;        // Write during idle triggers alignment
        /// <summary>
        /// Changed only through DataEyeMonitoring, which sets or clears this single bit and keeps
        /// the rest of DataRxControl.
        /// </summary>
        private const UInt32 DATA_RX_ENABLE_MONITOR = 0x10;    // 1=monitor after align, 0=monitor until next align
        /// <summary>
        /// Changed only through XorDescrambling, which also switches the ADC's scramble enable in
        /// the same call so both are on or off together.
        /// </summary>
        private const UInt32 DATA_RX_ENABLE_DESCRAMBLE = 0x20; // 0=normal, 1=descramble
        /// <summary>
        /// Once the module reports done after this command, GetDebugData reads the six main debug
        /// registers.
        /// </summary>
        private const UInt32 DATA_RX_READ_FIFO_DATA = 0x80;    // Write after alignment to read data from FIFO

        /// <summary>
        /// Number of 1 ms polls WaitForTaskCompletion makes on main status after its first read, so
        /// roughly half a second plus the time of the reads.
        /// </summary>
        private const UInt32 DATA_RX_WAIT_LIMIT = 500;

        private const UInt32 DATA_RX_PORT0_CLR = 0x0;
        /// <summary>
        /// Written and then cleared after 100 ms in ResetDataReceiver; port 1 uses the same value
        /// on its own latch.
        /// </summary>
        private const UInt32 DATA_RX_PORT0_RESET = 0x800;
        /// <summary>
        /// Starts a port 0 FIFO dump; its four debug words are then checked for zero by
        /// ExecuteDataReceiverAlignment.
        /// </summary>
        private const UInt32 DATA_RX_PORT0_READ_FIFO_DATA = 0x80;
        /// <summary>
        /// Poll count for port 0, used the same way as DATA_RX_WAIT_LIMIT.
        /// </summary>
        private const UInt32 DATA_RX_PORT0_WAIT_LIMIT = 500;

        private const UInt32 DATA_RX_PORT1_CLR = 0x0;
        private const UInt32 DATA_RX_PORT1_RESET = 0x800;
        private const UInt32 DATA_RX_PORT1_READ_FIFO_DATA = 0x80;
        /// <summary>
        /// Poll count for port 1, used the same way as DATA_RX_WAIT_LIMIT.
        /// </summary>
        private const UInt32 DATA_RX_PORT1_WAIT_LIMIT = 500;

        /// <summary>
        /// Bit 1 of main status; it is tested only through DATA_RX_BUSY_AND_DONE.
        /// </summary>
        private const UInt16 DATA_RX_BUSY = 0x0002;
        /// <summary>
        /// Bit 0 of main status; higher bits carry the error code and timeout flag read by
        /// GetReceiverAlignStatus.
        /// </summary>
        private const UInt16 DATA_RX_DONE = 0x0001;
        /// <summary>
        /// Mask for both low status bits; main completion needs DONE set and BUSY clear, so (status
        /// &amp; 3) must equal 1.
        /// </summary>
        private const UInt16 DATA_RX_BUSY_AND_DONE = 0x0003;

        private const UInt16 DATA_RX_PORT0_BUSY = 0x0002;
        /// <summary>
        /// Port completion tests only this bit; the port busy bits are not consulted by
        /// WaitForTaskCompletion.
        /// </summary>
        private const UInt16 DATA_RX_PORT0_DONE = 0x0001;

        private const UInt16 DATA_RX_PORT1_BUSY = 0x0002;
        private const UInt16 DATA_RX_PORT1_DONE = 0x0001;

        // Declare and initialize hardware control variables
        private const UInt16 DSP_OUT_DOWNSAMPLE_FILTER = 0; // Normal operation
        /// <summary>
        /// ConfigureDspOutput writes one of these codes to DspControl for each DspOutputSettings
        /// member; Initialize picks DSP_OUT_DOWNSAMPLE_FILTER.
        /// </summary>
        private const UInt16 DSP_OUT_DOWNSAMPLE = 1;
        private const UInt16 DSP_OUT_RAMP = 2;
        private const UInt16 DSP_OUT_BURST_FULLRATE = 3;
        private const UInt16 DSP_OUT_TWO_CHANNELS = 4;
        private const UInt16 DSP_OUT_REPLICATE_CHANNEL = 5;
        private const UInt16 DSP_OUT_SWAP_CHANNELS = 6;

        /// <summary>
        /// SetDataBusSource maps each DataBusSources member to one of these codes; Initialize
        /// selects DATA_BUS_SRC_DATA_RCVR.
        /// </summary>
        private const byte DATA_BUS_SRC_DATA_RCVR = 1; // LO valid when SimpleArb/ARB captureMode; else 0 + I2OQ0<25>=0
        private const byte DATA_BUS_SRC_SIMPLE_ARB = 0; // LO valid when SimpleArb/ARB captureMode; otherwise HI + <25>=1
        private const byte DATA_BUS_SRC_SIMPLE_ARB_VIA_MEMORY = 2; // HI/LO independent of <25>
        private const byte DATA_BUS_SRC_DATA_RCVR_VIA_MEMORY = 3; // HI/LO independent of <25>

        /// <summary>
        /// Public latch handles, null until assigned by the code that builds this object. Bind
        /// calls a method on each one, so all must be set before Bind runs, and Init treats any
        /// null or unbound one as missing hardware.
        /// </summary>
        public ManagedLatch ml_DataBusControl = null;
        public ManagedLatch ml_DspControl = null;
        public ManagedLatch ml_DspMarkerEn = null;
        public ManagedLatch ml_DataRxControl = null;
        public ManagedLatch ml_DataRxStatus = null;
        public ManagedLatch ml_DataRxDebug0 = null;
        public ManagedLatch ml_DataRxDebug1 = null;
        public ManagedLatch ml_DataRxDebug2 = null;
        public ManagedLatch ml_DataRxDebug3 = null;
        public ManagedLatch ml_DataRxDebug4 = null;
        public ManagedLatch ml_DataRxDebug5 = null;
        public ManagedLatch ml_DataRxPort0Control = null;
        public ManagedLatch ml_DataRxPort0Status = null;
        public ManagedLatch ml_DataRxPort0Debug0 = null;
        public ManagedLatch ml_DataRxPort0Debug1 = null;
        public ManagedLatch ml_DataRxPort0Debug2 = null;
        public ManagedLatch ml_DataRxPort0Debug3 = null;
        public ManagedLatch ml_DataRxPort1Control = null;
        public ManagedLatch ml_DataRxPort1Status = null;
        public ManagedLatch ml_DataRxPort1Debug0 = null;
        public ManagedLatch ml_DataRxPort1Debug1 = null;
        public ManagedLatch ml_DataRxPort1Debug2 = null;
        public ManagedLatch ml_DataRxPort1Debug3 = null;
        public ManagedLatch ml_DspMemorySize = null;
        public ManagedLatch ml_DspMemoryCapture = null;
        public ManagedLatch ml_DspMemoryPlayBack = null;
        public ManagedLatch ml_DspFullRatePathReset = null;
        public ManagedLatch ml_MarkDelay = null;
        public ManagedLatch ml_MarkSelect = null;
        public ManagedLatch ml_MarkDelayDelta = null;
        public ManagedLatch ml_MarkDataNowAction = null;
        public ManagedLatch ml_MarkAlignAction = null;

        /// <summary>
        /// Found by name in Bind; the XorDescrambling setter writes its scramble enable, so that
        /// setter depends on Bind having found it.
        /// </summary>
        private ManzanitaAdc m_ManzanitaAdc;
        /// <summary>
        /// Set true only by Init once every latch is bound and the ADC exists; nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool m_ValidHardware;
        /// <summary>
        /// Result of the latest Initialize call; cleared at the start of each call and set only
        /// after a successful alignment.
        /// </summary>
        private bool m_Initialized;       

        public Aif255DataReceiver()
        {
            m_ValidHardware = false;
            m_Initialized = false;
        }

        /// <summary>
        /// False until an Initialize call completes alignment, and false again if a later
        /// Initialize fails.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return m_Initialized;
            }
        }

        // Register commands
        public byte DataBusControl
        {
            // Write-only. Like every latch accessor in this class it tries up to ten times, logs
            // each failed attempt, waits 0.25 s between tries and gives up silently after the
            // tenth, so a latch that never answers costs about 2.5 s per access.
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataBusControl.Set(value))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DataBusControl() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Raw DSP output mode code; ConfigureDspOutput translates DspOutputSettings values into
        /// the codes written here.
        /// </summary>
        public UInt16 DspControl
        {
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DspControl.Set(value))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DspControl() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Inverted mapping: true is stored as 0 and false as 1, and the getter reports true when
        /// the latch reads 0.
        /// </summary>
        public bool DspMarkerEn
        {
            get
            {
                byte data = 0;
                // The getter makes a single read with no retries, unlike the other accessors in
                // this class.
                if (!ml_DspMarkerEn.Get(ref data))
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DspMarkerEn() - Latch query failed");
                return (data == 0);
            }
            set
            {
                // true becomes 0 and false becomes 1, matching the getter's data == 0 test.
                byte data = (value) ? (byte)0 : (byte)1;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DspMarkerEn.Set(data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DspMarkerEn() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Read-modify-write of DataRxControl: the current word is read with retries, only
        /// DATA_RX_ENABLE_DESCRAMBLE is set or cleared, and the word is written back so other
        /// control bits keep their values.
        /// </summary>
        public bool XorDescrambling
        {
            set
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxControl.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DataRxControl() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }

                // E.g. a control word of 0x10 becomes 0x30 for true and stays 0x10 for false; the
                // ADC's scramble enable is switched in the same branch so it always matches the
                // receiver bit.
                if (value)
                {
                    data |= DATA_RX_ENABLE_DESCRAMBLE;
                    m_ManzanitaAdc.DataScrambleRegister.ScrambleEn.Assert = Manzanita.Enable.On;
                }
                else
                {
                    data &= ~DATA_RX_ENABLE_DESCRAMBLE;
                    m_ManzanitaAdc.DataScrambleRegister.ScrambleEn.Assert = Manzanita.Enable.Off;
                }
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxControl.Set(data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DataRxControl() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Same read-modify-write as XorDescrambling, but only on DATA_RX_ENABLE_MONITOR, and the
        /// ADC is not touched.
        /// </summary>
        public bool DataEyeMonitoring
        {
            set
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxControl.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DataRxControl() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }

                // E.g. a control word of 0x20 becomes 0x30 for true and stays 0x20 for false.
                if (value)
                {
                    data |= DATA_RX_ENABLE_MONITOR;
                }
                else
                {
                    data &= ~DATA_RX_ENABLE_MONITOR;
                }
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxControl.Set(data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DataRxControl() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Replaces the whole main control word, including the descramble and monitor bits, which
        /// is why alignment sets those two again after its final clear.
        /// </summary>
        public UInt32 DataRxControl
        {
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxControl.Set(value))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DataRxControl() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Main status word as decoded here: bit 0 done and bit 1 busy in WaitForTaskCompletion,
        /// bits 2 to 14 as an error code and bit 15 as a timeout flag in GetReceiverAlignStatus.
        /// </summary>
        public UInt16 DataRxStatus
        {
            get
            {
                UInt16 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxStatus.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxStatus() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        /// <summary>
        /// First of six main debug words, read in index order by GetDebugData after a main FIFO
        /// dump.
        /// </summary>
        public UInt32 DataRxDebug0
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxDebug0.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxDebug0() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxDebug1
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxDebug1.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxDebug1() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxDebug2
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxDebug2.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxDebug2() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxDebug3
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxDebug3.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxDebug3() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxDebug4
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxDebug4.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxDebug4() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxDebug5
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxDebug5.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxDebug5() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        /// <summary>
        /// Port 0 control; ResetDataReceiver and ExecuteDataReceiverAlignment write it only after
        /// DataRxControl holds DATA_RX_MAN_PORT_CTRL.
        /// </summary>
        public UInt32 DataRxPort0Control
        {
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DataRxPort0Control.Set(value))    
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DataRxPort0Control() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Port 0 status: bit 0 is the done flag polled by WaitForTaskCompletion, and bits 2 to 11
        /// are decoded by CheckPortStatus.
        /// </summary>
        public UInt16 DataRxPort0Status
        {
            get
            {
                UInt16 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort0Status.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxPort0Status() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        /// <summary>
        /// Port 0 debug words 0 to 3; after a port FIFO dump, alignment treats any zero among them
        /// as an invalid tap value and retries.
        /// </summary>
        public UInt32 DataRxPort0Debug0
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort0Debug0.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxPort0Debug0() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxPort0Debug1
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort0Debug1.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxPort0Debug1() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxPort0Debug2
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort0Debug2.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxPort0Debug2() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxPort0Debug3
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort0Debug3.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxPort0Debug3() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        /// <summary>
        /// Port 1 control, written under the same manual port control ordering as port 0.
        /// </summary>
        public UInt32 DataRxPort1Control
        {
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort1Control.Set(value))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DataRxPort1Control() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Port 1 status, decoded the same way as port 0 by WaitForTaskCompletion and
        /// CheckPortStatus.
        /// </summary>
        public UInt16 DataRxPort1Status
        {
            get
            {
                UInt16 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort1Status.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxPort1Status() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        /// <summary>
        /// Port 1 debug words 0 to 3, checked for zero in the same way as port 0.
        /// </summary>
        public UInt32 DataRxPort1Debug0
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort1Debug0.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxPort1Debug0() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxPort1Debug1
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort1Debug1.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxPort1Debug1() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxPort1Debug2
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort1Debug2.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxPort1Debug2() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        public UInt32 DataRxPort1Debug3
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if(ml_DataRxPort1Debug3.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::get_DataRxPort1Debug3() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
        }

        /// <summary>
        /// Size in slices; SetDspSampleSize writes five slices for every group of 48 samples.
        /// </summary>
        public UInt32 DspMemorySize
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DspMemorySize.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:get_DspMemorySize - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DspMemorySize.Set(value))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::set_DspMemorySize - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// The getter is true only for a raw value of exactly 1; the setter writes 1 or 0.
        /// </summary>
        public bool DspMemoryCapture
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DspMemoryCapture.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:get_DspMemoryCapture - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return (data == 1);
            }
            set
            {
                UInt32 data = (uint)(value ? 1 : 0);
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DspMemoryCapture.Set(data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:set_DspMemoryCapture - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Uses the ml_DspMemoryPlayBack latch, with the same 1 or 0 mapping as DspMemoryCapture.
        /// </summary>
        public bool DspMemoryPlayback
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DspMemoryPlayBack.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:get_DspMemoryPlayBack - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return (data == 1);
            }
            set
            {
                UInt32 data = (uint)(value ? 1 : 0);
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DspMemoryPlayBack.Set(data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:set_DspMemoryPlayBack - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Plain stored values, not latches. MaxDspSampleSize caps SetDspSampleSize and starts at
        /// 0, and the two flags are applied to the receiver and ADC at the end of every alignment
        /// attempt.
        /// </summary>
        public UInt32 MaxDspSampleSize { get; set; }
        public bool ManzanitaXorScramblingMode { get; set; }
        public bool ReceiverTrackManzanitaPort { get; set; }

        /// <summary>
        /// Same 1 or 0 mapping as DspMemoryCapture.
        /// </summary>
        public bool DspFullRatePathReset
        {
            get
            {
                UInt32 data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DspFullRatePathReset.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:get_DspFullRatePathReset - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return (data == 1);
            }
            set
            {
                UInt32 data = (uint)(value ? 1 : 0);
                for (int i = 0; i < 10; i++)
                {
                    if (ml_DspFullRatePathReset.Set(data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:set_DspFullRatePathReset - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Passed to and from the latch unchanged, with the usual ten-try retry on each access.
        /// </summary>
        public byte MarkerDelay
        {
            get
            {
                byte data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_MarkDelay.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:get_MarkerDelay - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if (ml_MarkDelay.Set(value))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:set_MarkerDelay - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }
        public byte MarkerSelect
        {
            get
            {
                byte data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_MarkSelect.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:get_MarkerSelect - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if (ml_MarkSelect.Set(value))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:set_MarkerSelect - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        public byte MarkerDelayDelta
        {
            get
            {
                byte data = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_MarkDelayDelta.Get(ref data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:get_MarkerDelayDelta - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return data;
            }
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if (ml_MarkDelayDelta.Set(value))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:set_MarkerDelayDelta - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Write-only action flag: true writes 1 and false writes 0; nothing in this class writes
        /// it back to 0 afterward.
        /// </summary>
        public bool MarkerDataNowAction
        {
            set
            {
                byte data = (value) ? (byte)1 : (byte)0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_MarkDataNowAction.Set(data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:set_MarkerDataNowAction - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Write-only action flag with the same 1 or 0 mapping as MarkerDataNowAction.
        /// </summary>
        public bool MarkerAlignAction
        {
            set
            {
                byte data = (value) ? (byte)1 : (byte)0;
                for (int i = 0; i < 10; i++)
                {
                    if (ml_MarkAlignAction.Set(data))
                        break;
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver:set_MarkerAlignAction - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Attaches every latch to the hardware manager, then looks up the ADC by name. Any latch
        /// field left null makes its Bind call throw a NullReferenceException. The as-cast leaves
        /// m_ManzanitaAdc null when the lookup gives nothing or another type, which Init then
        /// treats as missing hardware.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            ml_DataBusControl.Bind(hwMgr);
            ml_DspControl.Bind(hwMgr);
            ml_DspMarkerEn.Bind(hwMgr);
            ml_DataRxControl.Bind(hwMgr);
            ml_DataRxStatus.Bind(hwMgr);
            ml_DataRxDebug0.Bind(hwMgr);
            ml_DataRxDebug1.Bind(hwMgr);
            ml_DataRxDebug2.Bind(hwMgr);
            ml_DataRxDebug3.Bind(hwMgr);
            ml_DataRxDebug4.Bind(hwMgr);
            ml_DataRxDebug5.Bind(hwMgr);
            ml_DataRxPort0Control.Bind(hwMgr);
            ml_DataRxPort0Status.Bind(hwMgr);
            ml_DataRxPort0Debug0.Bind(hwMgr);
            ml_DataRxPort0Debug1.Bind(hwMgr);
            ml_DataRxPort0Debug2.Bind(hwMgr);
            ml_DataRxPort0Debug3.Bind(hwMgr);
            ml_DataRxPort1Control.Bind(hwMgr);
            ml_DataRxPort1Status.Bind(hwMgr);
            ml_DataRxPort1Debug0.Bind(hwMgr);
            ml_DataRxPort1Debug1.Bind(hwMgr);
            ml_DataRxPort1Debug2.Bind(hwMgr);
            ml_DataRxPort1Debug3.Bind(hwMgr);
            ml_DspMemorySize.Bind(hwMgr);
            ml_DspMemoryCapture.Bind(hwMgr);
            ml_DspMemoryPlayBack.Bind(hwMgr);
            ml_DspFullRatePathReset.Bind(hwMgr);
            ml_MarkDelay.Bind(hwMgr);
            ml_MarkSelect.Bind(hwMgr);
            ml_MarkDelayDelta.Bind(hwMgr);
            ml_MarkDataNowAction.Bind(hwMgr);
            ml_MarkAlignAction.Bind(hwMgr);
            // Done last, after all latches are bound; XorDescrambling needs this reference.
            m_ManzanitaAdc = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
        }

        /// <summary>
        /// Checks that every latch is assigned and bound and that the ADC was found, and only then
        /// marks the hardware valid. It does no register access and logs nothing when a check
        /// fails; Initialize reports that case later.
        /// </summary>
        public override void Init()
        {
            if(ml_DataBusControl != null && ml_DataBusControl.Bound &&
                ml_DspControl != null && ml_DspControl.Bound &&
                ml_DspMarkerEn != null && ml_DspMarkerEn.Bound &&
                ml_DataRxControl != null && ml_DataRxControl.Bound &&
                ml_DataRxStatus != null && ml_DataRxStatus.Bound && 
                ml_DataRxDebug0 != null && ml_DataRxDebug0.Bound && 
                ml_DataRxDebug1 != null && ml_DataRxDebug1.Bound && 
                ml_DataRxDebug2 != null && ml_DataRxDebug2.Bound && 
                ml_DataRxDebug3 != null && ml_DataRxDebug3.Bound && 
                ml_DataRxDebug4 != null && ml_DataRxDebug4.Bound && 
                ml_DataRxDebug5 != null && ml_DataRxDebug5.Bound && 
                ml_DataRxPort0Control != null && ml_DataRxPort0Control.Bound && 
                ml_DataRxPort0Status != null && ml_DataRxPort0Status.Bound && 
                ml_DataRxPort0Debug0 != null && ml_DataRxPort0Debug0.Bound && 
                ml_DataRxPort0Debug1 != null && ml_DataRxPort0Debug1.Bound && 
                ml_DataRxPort0Debug2 != null && ml_DataRxPort0Debug2.Bound && 
                ml_DataRxPort0Debug3 != null && ml_DataRxPort0Debug3.Bound && 
                ml_DataRxPort1Control != null && ml_DataRxPort1Control.Bound && 
                ml_DataRxPort1Status != null && ml_DataRxPort1Status.Bound && 
                ml_DataRxPort1Debug0 != null && ml_DataRxPort1Debug0.Bound && 
                ml_DataRxPort1Debug1 != null && ml_DataRxPort1Debug1.Bound && 
                ml_DataRxPort1Debug2 != null && ml_DataRxPort1Debug2.Bound && 
                ml_DataRxPort1Debug3 != null && ml_DataRxPort1Debug3.Bound &&
                ml_DspMemorySize != null && ml_DspMemorySize.Bound && 
                ml_DspMemoryCapture != null && ml_DspMemoryCapture.Bound && 
                ml_DspMemoryPlayBack != null && ml_DspMemoryPlayBack.Bound && 
                ml_DspFullRatePathReset != null && ml_DspFullRatePathReset.Bound && 
                ml_MarkDelay != null && ml_MarkDelay.Bound && 
                ml_MarkSelect != null && ml_MarkSelect.Bound && 
                ml_MarkDelayDelta != null && ml_MarkDelayDelta.Bound && 
                ml_MarkDataNowAction != null && ml_MarkDataNowAction.Bound && 
                ml_MarkAlignAction != null && ml_MarkAlignAction.Bound &&
                m_ManzanitaAdc != null)
            {
                m_ValidHardware = true;
            }
        }

        /// <summary>
        /// Needs Init to have marked the hardware valid. Bus source and DSP mode are written before
        /// alignment, and m_Initialized becomes true only when alignment succeeds. The second error
        /// is logged on any failure, so the missing-hardware case logs two errors.
        /// </summary>
        public void Initialize()
        {
            m_Initialized = false;
            if(!m_ValidHardware)
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::Initialize() - Initialization failed. Required hardware does not exist");
            else
            {
                // Reset data receiver
                SetDataBusSource(DataBusSources.DataReceiver);
                // DownsampleAndFilter writes DSP_OUT_DOWNSAMPLE_FILTER, which is 0, to DspControl.
                ConfigureDspOutput(DspOutputSettings.DownsampleAndFilter);

                // Execute data receiver alignment
                if (ExecuteDataReceiverAlignment() == true)
                {
                    m_Initialized = true;
                }
            }

            if (!m_Initialized)
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::Initialize() - Initialization failed. One or more components failed to initialize");
        }

        /// <summary>
        /// Puts the main module under manual port control, pulses each port's reset for 100 ms,
        /// then pulses the main reset for 100 ms and leaves the control word at DATA_RX_CLR. Five
        /// 0.1 s waits make the sequence take at least half a second. The descramble and monitor
        /// bits end up cleared.
        /// </summary>
        public void ResetDataReceiver()
        {        
            DataRxControl = DATA_RX_CLR;
            SystemTimer.Tarry(0.1);
            // Port control latches are written only after this bit is set, the same order used in
            // ExecuteDataReceiverAlignment.
            DataRxControl = DATA_RX_MAN_PORT_CTRL;

            DataRxPort0Control = DATA_RX_PORT0_RESET;
            SystemTimer.Tarry(0.1);
            DataRxPort0Control = DATA_RX_PORT0_CLR;

            DataRxPort1Control = DATA_RX_PORT1_RESET;
            SystemTimer.Tarry(0.1);
            DataRxPort1Control = DATA_RX_PORT1_CLR;

            // Clearing first drops manual port control before the main reset is pulsed.
            DataRxControl = DATA_RX_CLR;
            SystemTimer.Tarry(0.1);
            DataRxControl = DATA_RX_RESET;
            SystemTimer.Tarry(0.1);
            DataRxControl = DATA_RX_CLR;
        }

        /// <summary>
        /// Decodes a port status word: bits 8 to 11 are separate error flags and bits 2 to 7 form
        /// an error code, where 0 means no error, 1 to 3 are known errors and anything above 3 is
        /// unknown. Every condition present is logged, not just the first, and any one makes the
        /// result false. E.g. 0x0804 (2052) has the tap limit flag and code 1, so it logs two
        /// errors and returns false; 0x0001 returns true.
        /// </summary>
        private bool CheckPortStatus(Int32 portStatus)
        {
            bool status = true;

            bool tapLimitErr = (portStatus & 2048) == 2048;
            bool tapZeroErr = (portStatus & 1024) == 1024;
            bool bitslipErr = (portStatus & 512) == 512;
            bool watchdogErr = (portStatus & 256) == 256;
            // Mask 252 keeps bits 2 to 7, so codeErr ranges from 0 to 63.
            int codeErr = (portStatus & 252) >> 2;

            if (tapLimitErr)
            {
                status = false;
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::CheckPortStatus() Port Error, Tap limit reached.");
            }
            if (tapZeroErr)
            {
                status = false;
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::CheckPortStatus() Port Error, Tap set to zero.");
            }
            if (bitslipErr)
            {
                status = false;
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::CheckPortStatus() Port Error, Bitslip limit reached.");
            }
            if (watchdogErr)
            {
                status = false;
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::CheckPortStatus() Port Error, Watchdog timeout error.");
            }
            if (codeErr == 1)
            {
                status = false;
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::CheckPortStatus() Port Error, Stable bit pattern not found.");
            }
            if (codeErr == 2)
            {
                status = false;
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::CheckPortStatus() Port Error, Eye centering error.");
            }
            if (codeErr == 3)
            {
                status = false;
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::CheckPortStatus() Port Error, Monitor tap limit error.");
            }
            if (codeErr > 3)
            {
                status = false;
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::CheckPortStatus() Port Error, Unknown error code - " + codeErr);
            }

            return status;
        }

        /// <summary>
        /// Reads main status once. The timeout flag takes precedence over the error code, and the
        /// port status words are checked only when main shows neither. In that case both ports are
        /// checked, so each logs its own errors. E.g. 0x8001 reports a timeout, 0x0005 reports code
        /// 1, and 0x0001 goes on to the port checks.
        /// </summary>
        private bool GetReceiverAlignStatus()
        {
            bool status = true;
            // The UInt16 status widens to Int32 without sign change, so bit 15 stays a plain
            // positive 32768.
            Int32 rxStatus = DataRxStatus;
            bool dataRxTo = (rxStatus & 32768) == 32768;
            // Mask 32764 keeps bits 2 to 14, leaving out the done and busy bits 0 and 1 and the
            // timeout bit 15.
            int dataRxCode = (rxStatus & 32764) >> 2;

            if (dataRxTo)
            {
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::GetReceiverAlignStatus() DataRx timeout occured.");
                status = false;
            }
            else if (dataRxCode != 0)
            {
                insertError(ReportEnumType.Datum, "Aif255DataReceiver::GetReceiverAlignStatus() Data Rx Error Code: " + dataRxCode);
                status = false;
            }
            else // Data rx status is good, check port status
            {
                if (CheckPortStatus(DataRxPort0Status) == false)
                {
                    status = false;
                }
                if (CheckPortStatus(DataRxPort1Status) == false)
                {
                    status = false;
                }
            }

            return status;
        }

        /// <summary>
        /// Runs up to ten attempts. Each attempt resets everything, starts alignment, waits for
        /// completion, checks status, then dumps the main and per-port FIFO debug data. A
        /// completion timeout or a bad status ends the loop at once with false; only a zero port
        /// tap value leads to another attempt. Returns true on the first clean attempt, and false
        /// if all ten see zero taps.
        /// </summary>
        public bool ExecuteDataReceiverAlignment()
        {
            bool success = true;
            // With the do-while and --retryCount > 0, the body runs at most ten times, because the
            // count reaches 0 after attempt ten.
            int retryCount = 10;

            do
            {
                ResetDataReceiver();

                // Set alignment bit to 1 to start data receiver alignment
                DataRxControl = DATA_RX_START_ALIGN;

                // Wait for data receiver alignment to complete 
                if (!WaitForTaskCompletion(DataReceiverModules.Main))
                {
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - DataRx module failed to complete bit/channel/word alignment within 500ms time limit");
                    success = false;
                    // This break, like the later failure breaks, skips the port clears and the
                    // descramble and monitor setup further down.
                    break;
                }

                // Check align status
                success = GetReceiverAlignStatus();
                // A status failure ends the loop without another attempt.
                if (!success)
                {
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - DataRx module failed alignment.");
                    break;
                }

                // Reset data receiver and dump alignment debug data
                DataRxControl = DATA_RX_CLR;
                SystemTimer.Tarry(0.1);
                DataRxControl = DATA_RX_READ_FIFO_DATA;

                List<uint> dRxDbg = null;
                if (!WaitForTaskCompletion(DataReceiverModules.Main))
                {
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - DataRx module failed to read FIFO data and dump to debug registers within 500ms time limit");
                    success = false;
                    break;
                }
                else
                {
                    dRxDbg = GetDebugData(DataReceiverModules.Main);           
                }

                // Reset data receiver and then manually clear the rest of the ports
                DataRxControl = DATA_RX_CLR;
                SystemTimer.Tarry(0.1);

                // Manually clear the rest of the ports
                DataRxControl = DATA_RX_MAN_PORT_CTRL;

                // DataReceiverPort0 - Read FIFO data
                DataRxPort0Control = DATA_RX_PORT0_READ_FIFO_DATA;
                if (!WaitForTaskCompletion(DataReceiverModules.Port0))
                {
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - DataRxPort0 module failed to read FIFO and dump to debug registers within 500ms time limit");
                    success = false;
                    break;
                }
                else
                {
                    List<uint> pDbg = GetDebugData(DataReceiverModules.Port0);
                    // Every debug word is checked, so three zero words log three warnings. success
                    // turns false, but the attempt goes on to port 1 so both ports report.
                    for (int i = 0; i < pDbg.Count; i++)
                    {
                        if (pDbg[i] == 0)
                        {
                            success = false;
                            insertWarning(ReportEnumType.Datum, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - Invalid DataRxPort0 tap value generated from data receiver alignment. Re-running alignment");
                        }
                    }
                }

                // Clears the port 0 command after its dump; reached only when the wait above
                // succeeded.
                DataRxPort0Control = DATA_RX_PORT0_CLR;

                // DataReceiverPort1 - Read FIFO data
                DataRxPort1Control = DATA_RX_PORT1_READ_FIFO_DATA;
                if (!WaitForTaskCompletion(DataReceiverModules.Port1))
                {
                    insertError(ReportEnumType.Datum, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - DataRxPort1 module failed to read FIFO and dump to debug registers within 500ms time limit");
                    success = false;
                    break;
                }
                else
                {
                    List<uint> pDbg = GetDebugData(DataReceiverModules.Port1);
                    for (int i = 0; i < pDbg.Count; i++)
                    {
                        if (pDbg[i] == 0)
                        {
                            success = false;
                            insertWarning(ReportEnumType.Datum, "Aif255DataReceiver::ExecuteDataReceiverAlignment() - Invalid DataRxPort1 tap value generated from data receiver alignment. Re-running alignment");
                        }
                    }
                }

                DataRxPort1Control = DATA_RX_PORT1_CLR;

                // This clear drops manual port control and the descramble and monitor bits. The
                // two setters that follow then set those bits by read-modify-write from the
                // configured flags, on every attempt.
                DataRxControl = DATA_RX_CLR;

                // Configure Data Descrambling
                XorDescrambling = ManzanitaXorScramblingMode;

                // Configure DataEye monitoring
                DataEyeMonitoring = ReceiverTrackManzanitaPort;

                // The loop ends early only when success is still true after both port checks;
                // otherwise the next attempt starts again with ResetDataReceiver.
                if (success)
                {
                    break;
                }
            } while (--retryCount > 0);

            return success;
        }

        /// <summary>
        /// Polls one module's status until it reports done, with up to 500 further reads 1 ms apart
        /// after the first read. Main needs done set and busy clear; ports need only the done bit.
        /// Each status read has its own retry loop, so a failing latch stretches the wait well past
        /// 500 ms. An unlisted module returns false without reading anything.
        /// </summary>
        public bool WaitForTaskCompletion(DataReceiverModules module)
        {
            UInt16 status = 0x0000;
            int iter = 0;
            bool done = false;
            switch (module)
            {
                case DataReceiverModules.Main:
                    status = DataRxStatus;
                    // E.g. status 0x0003 (busy and done) masks to 3, not 1, so polling continues;
                    // 0x0001 finishes.
                    done = ((status & DATA_RX_BUSY_AND_DONE) == DATA_RX_DONE);
                    for (; !done && iter < DATA_RX_WAIT_LIMIT; iter++)
                    {
                        // Waits 1 ms between polls; the iteration count, not elapsed time, bounds
                        // the loop.
                        SystemTimer.Tarry(0.001);
                        status = DataRxStatus;
                        done = ((status & DATA_RX_BUSY_AND_DONE) == DATA_RX_DONE);
                    }
                    break;
                case DataReceiverModules.Port0:
                    status = DataRxPort0Status;
                    done = ((status & DATA_RX_PORT0_DONE) == DATA_RX_PORT0_DONE);
                    for (; !done && iter < DATA_RX_PORT0_WAIT_LIMIT; iter++)
                    {
                        SystemTimer.Tarry(0.001);
                        status = DataRxPort0Status;
                        done = ((status & DATA_RX_PORT0_DONE) == DATA_RX_PORT0_DONE);
                    }
                    break;
                case DataReceiverModules.Port1:
                    status = DataRxPort1Status;
                    done = ((status & DATA_RX_PORT1_DONE) == DATA_RX_PORT1_DONE);
                    for (; !done && iter < DATA_RX_PORT1_WAIT_LIMIT; iter++)
                    {
                        SystemTimer.Tarry(0.001);
                        status = DataRxPort1Status;
                        done = ((status & DATA_RX_PORT1_DONE) == DATA_RX_PORT1_DONE);
                    }
                    break;
                default:
                    break;
            }

            return done;
        }

        /// <summary>
        /// Reads the module's debug registers in index order into a new list: six for Main, four
        /// for each port, and none for any other value. Each read may retry as described for the
        /// properties.
        /// </summary>
        public List<uint> GetDebugData(DataReceiverModules module)
        {
            List<uint> debugVals = new List<uint>();

            switch (module)
            {
                case DataReceiverModules.Main:
                    debugVals.Add(DataRxDebug0);
                    debugVals.Add(DataRxDebug1);
                    debugVals.Add(DataRxDebug2);
                    debugVals.Add(DataRxDebug3);
                    debugVals.Add(DataRxDebug4);
                    debugVals.Add(DataRxDebug5);
                    break;
                case DataReceiverModules.Port0:
                    debugVals.Add(DataRxPort0Debug0);
                    debugVals.Add(DataRxPort0Debug1);
                    debugVals.Add(DataRxPort0Debug2);
                    debugVals.Add(DataRxPort0Debug3);
                    break;
                case DataReceiverModules.Port1:
                    debugVals.Add(DataRxPort1Debug0);
                    debugVals.Add(DataRxPort1Debug1);
                    debugVals.Add(DataRxPort1Debug2);
                    debugVals.Add(DataRxPort1Debug3);
                    break;
                default:
                    break;
            }

            return debugVals;
        }

        /// <summary>
        /// Maps a bus source to its latch code; an unlisted source writes nothing and leaves the
        /// previous selection in place.
        /// </summary>
        public void SetDataBusSource(DataBusSources source)
        {
            switch (source)
            {
                case DataBusSources.DataReceiver:
                    DataBusControl = DATA_BUS_SRC_DATA_RCVR;
                    break;
                case DataBusSources.SimpleArb:
                    DataBusControl = DATA_BUS_SRC_SIMPLE_ARB;
                    break;
                case DataBusSources.DataReceiverViaMemory:
                    DataBusControl = DATA_BUS_SRC_DATA_RCVR_VIA_MEMORY;
                    break;
                case DataBusSources.SimpleArbViaMemory:
                    DataBusControl = DATA_BUS_SRC_SIMPLE_ARB_VIA_MEMORY;
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Maps each DspOutputSettings member to its DSP_OUT code; ReplicateChannel0 uses
        /// DSP_OUT_REPLICATE_CHANNEL. Unlisted values write nothing.
        /// </summary>
        public void ConfigureDspOutput(DspOutputSettings setting)
        {
            switch (setting)
            {
                case DspOutputSettings.DownsampleAndFilter:
                    DspControl = DSP_OUT_DOWNSAMPLE_FILTER;
                    break;
                case DspOutputSettings.Downsample:
                    DspControl = DSP_OUT_DOWNSAMPLE;
                    break;
                case DspOutputSettings.BurstFullRate:
                    DspControl = DSP_OUT_BURST_FULLRATE;
                    break;
                case DspOutputSettings.Ramp:
                    DspControl = DSP_OUT_RAMP;
                    break;
                case DspOutputSettings.TwoChannels:
                    DspControl = DSP_OUT_TWO_CHANNELS;
                    break;
                case DspOutputSettings.ReplicateChannel0:
                    DspControl = DSP_OUT_REPLICATE_CHANNEL;
                    break;
                case DspOutputSettings.SwapChannels:
                    DspControl = DSP_OUT_SWAP_CHANNELS;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clamps the request to MaxDspSampleSize, rounds it up to a multiple of 48, writes five
        /// slices per 48 samples to DspMemorySize and returns the rounded count. E.g. 100 with a
        /// large maximum gives fr 3, returns 144 and writes 15. With MaxDspSampleSize left at 0
        /// every request gives 0. Because rounding comes after the clamp, a maximum of 100 also
        /// returns 144.
        /// </summary>
        public uint SetDspSampleSize(uint szSamples)
        {
            szSamples = System.Math.Min(szSamples, MaxDspSampleSize);

            // Ceiling division by 48: 96 gives fr 2 with no remainder, while 97 gives 3.
            uint fr = szSamples / 48;
            if ((szSamples % 48) != 0)
            {
                fr += 1;
            }

            uint actualSzSamples = fr * 48;
            // Each group of 48 samples takes five slices, so fr 2 writes 10.
            uint szSlices = fr * 5;

            DspMemorySize = szSlices;

            return actualSzSamples;
        }
    }
}

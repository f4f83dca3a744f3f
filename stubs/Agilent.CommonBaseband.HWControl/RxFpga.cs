// Stand-in for the receiver API's receiver FPGA control block (outside HADS), as a plain simulated
// device: its ADC settings and its command, event-clear and control registers keep what is written
// (a pulse sets the bits and clears them again); Apply commits the ADC settings, which on the
// simulated device has nothing further to push. The simulated memory interface has no clock timing
// to search, so FindMemoryClockEye finds no eye and SetMemoryDelay keeps the delay it is given. Its
// version register is read through the receiver's driver port as the first receiver register
// (receiver device, byte address 0). The simulated FPGA is of the newest revision, so it has every
// capability asked about, and its LO and hardware settle at once: the status reads settled.
// The event register reads the receiver's event bits (its ADC over-range flags are the receiver's
// ADC clipped events). The frequency-domain and PvT blocks keep what is written; the trigger time
// stamp runs on the 10 MHz time base from the wall-clock time it was last set to.
// The digital IF receiver's measurement block (Meas0: shifts, block fill and count, histogram,
// trigger delay, magnitude trigger mode, packing, accumulation and sum, sample selection), its
// fast-capture block, its data mux and its sample-select lists keep what is written; the control
// register's force-idle fields are bits of the control word. The simulated FFT FIFO never
// overflows (the status reads 0 for it).
// The real-time engine's buffer swap counters (spectrogram and PvT) are 23-bit registers the
// simulated receiver counts its slices in; the FFT control keeps what is written.
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class RxFpga
    {
        public class AdcSettings
        {
            /// <summary>1 inverts the ADC data, 0 passes it as is.</summary>
            public int Invert { get; set; }

            /// <summary>1 turns the ADC dither on.</summary>
            public int DitherCtrl { get; set; }

            public void Apply(bool force)
            {
            }
        }

        /// <summary>
        /// One FPGA register: the last value written, or, for a register behind the driver port,
        /// what the port reads at its address.
        /// </summary>
        public class Register
        {
            private readonly Port m_Port;
            private readonly uint m_Target;
            private int m_Value;

            public Register()
            {
            }

            public Register(Port port, uint target)
            {
                m_Port = port;
                m_Target = target;
            }

            public int Value
            {
                get { return (int)Read(); }
                set { Write(value); }
            }

            /// <summary>Sends the value to the FPGA; the simulated register already holds it.</summary>
            public void Apply(bool force)
            {
            }

            public uint Read()
            {
                return m_Port != null ? (uint)m_Port.ReadRegister(m_Target) : (uint)m_Value;
            }

            public void Write(int value)
            {
                m_Value = value;
            }

            /// <summary>Sets the bits and clears them again.</summary>
            public void Pulse(ControlRegister.Bits bits)
            {
                m_Value |= (int)bits;
                m_Value &= ~(int)bits;
            }
        }

        public static class CommandRegister
        {
            [Flags]
            public enum Bits
            {
                FeldsparPllReset = 0x1,
                LvdsPllReset = 0x2,
                RecoverFeldsparClock = 0x4,
                ClearPllLvdsRegister = 0x8,
                InvertFpgaLvdsClock = 0x10,
                RecoverSampleClock = 0x20,
                DigitizerDataValid = 0x40,
                MemoryDataValid = 0x80
            }
        }

        public static class PLLLvdsLatchRegister
        {
            [Flags]
            public enum Bits
            {
                PllLvdsLockEnable = 0x1,
                PllLvdsLockLatch = 0x2,
                PllLvdsLockMaskFeldspar = 0x4,
                PllLvdsLockMaskVco = 0x8,
                PllLvdsLockMaskFpgaLvds = 0x10,
                PllLvdsLockMaskRef = 0x20
            }
        }

        public class EventRegister
        {
            [Flags]
            public enum Bits
            {
                ChannelBlock2Overrange = 0x1,
                ChannelBlock3Overrange = 0x2,
                All = 0x7FFFFFFF
            }

            private Func<ReceiverEvents> m_Source;
            private ReceiverEvents m_Value;

            internal Func<ReceiverEvents> Source
            {
                set { m_Source = value; }
            }

            /// <summary>Latches the receiver's event bits.</summary>
            public void Read()
            {
                m_Value = (m_Source != null) ? m_Source() : ReceiverEvents.None;
            }

            /// <summary>1 when the I ADC was over range at the last Read.</summary>
            public int AdcIOverRange
            {
                get { return ((m_Value & ReceiverEvents.AdcIClipped) != 0) ? 1 : 0; }
            }

            /// <summary>1 when the Q ADC was over range at the last Read.</summary>
            public int AdcQOverRange
            {
                get { return ((m_Value & ReceiverEvents.AdcQClipped) != 0) ? 1 : 0; }
            }
        }

        /// <summary>The control register and its named fields.</summary>
        public class ControlSettings : Register
        {
            /// <summary>1 takes the ADC data as 15-bit samples (the 255 MHz analog IF).</summary>
            public int ADC15Bit { get; set; }

            public int AIF255Mark0 { get; set; }

            public int AIF255Mark1 { get; set; }

            /// <summary>1 holds the first measurement block idle.</summary>
            public int Meas0_ForceIdle
            {
                get { return (Value & (int)ControlRegister.Bits.Meas0ForceIdle) != 0 ? 1 : 0; }
                set { SetBit(ControlRegister.Bits.Meas0ForceIdle, value); }
            }

            /// <summary>1 holds the second measurement block idle.</summary>
            public int Meas1_ForceIdle
            {
                get { return (Value & (int)ControlRegister.Bits.Meas1ForceIdle) != 0 ? 1 : 0; }
                set { SetBit(ControlRegister.Bits.Meas1ForceIdle, value); }
            }

            private void SetBit(ControlRegister.Bits bit, int value)
            {
                Write((value & 1) != 0 ? (Value | (int)bit) : (Value & ~(int)bit));
            }
        }

        /// <summary>A measurement block of the digital IF receiver.</summary>
        public class MeasSettings
        {
            public int IShift { get; set; }
            public int QShift { get; set; }
            public int Ctrl { get; set; }
            public int BlockFill { get; set; }
            public int Blocks { get; set; }
            public int BlocksRegister { get; set; }
            public int Hist { get; set; }
            public int TrigDelay { get; set; }
            public int MagTrigMode { get; set; }
            public int Pack { get; set; }
            public int Accumulate { get; set; }
            public int Sum { get; set; }
            public int SampleSelectEnable { get; set; }

            /// <summary>Sample-select words in use, less one.</summary>
            public int SegmentCount { get; set; }

            public void Apply(bool force)
            {
            }
        }

        /// <summary>The fast-capture block of the digital IF receiver.</summary>
        public class FastCapSettings
        {
            public int Ctrl { get; set; }
            public int Len { get; set; }
            public int DblBuf { get; set; }
            public int ReadClr { get; set; }
            public int Mode { get; set; }

            public void Apply(bool force)
            {
            }
        }

        /// <summary>The data mux of the digital IF receiver.</summary>
        public class MuxSettings
        {
            public MuxConnections Enable { get; set; }

            public void Apply(bool force)
            {
            }
        }

        /// <summary>The frequency-domain (hardware FFT) processor's settings.</summary>
        public class FreqDomainSettings
        {
            public int FiltEn { get; set; }
            public int MagSel { get; set; }
            public int MuxSel { get; set; }
            public int RstMrk0 { get; set; }
            public int RstMrk1 { get; set; }

            /// <summary>Coefficients of the processor's input filter.</summary>
            public int C0 { get; set; }
            public int C1 { get; set; }
            public int C2 { get; set; }
            public int C3 { get; set; }

            /// <summary>The whole control word; 0 turns the processor off.</summary>
            public int Ctrl
            {
                get { return FiltEn | (MagSel << 1) | (MuxSel << 2) | (RstMrk0 << 3) | (RstMrk1 << 4); }
                set
                {
                    FiltEn = value & 1;
                    MagSel = (value >> 1) & 1;
                    MuxSel = (value >> 2) & 1;
                    RstMrk0 = (value >> 3) & 1;
                    RstMrk1 = (value >> 4) & 1;
                }
            }
        }

        /// <summary>The power-versus-time engine's settings.</summary>
        public class PVTControlSettings
        {
            /// <summary>Power-of-two shift the engine applies to each trace before output.</summary>
            public int TracePreShiftFact { get; set; }
        }

        /// <summary>
        /// The trigger time stamp: the wall-clock time set by SetTime, run on by the 10 MHz time
        /// base (one count is one DateTime tick); ReadTime latches it.
        /// </summary>
        public class TrigTimeRegister
        {
            private DateTime m_SetAt = DateTime.Now;
            private long m_SetCount = HADS.TimeBase.TimeBaseCount;

            public DateTime ReadTime()
            {
                return m_SetAt.AddTicks(HADS.TimeBase.TimeBaseCount - m_SetCount);
            }

            /// <summary>Sets the time stamp to the present time.</summary>
            public void SetTime()
            {
                m_SetCount = HADS.TimeBase.TimeBaseCount;
                m_SetAt = DateTime.Now;
            }
        }

        public static class ControlRegister
        {
            [Flags]
            public enum Bits
            {
                DigitizerSynch = 0x1,
                Channel1Synch = 0x2,
                Meas0ForceIdle = 0x4,
                Meas1ForceIdle = 0x8
            }
        }

        /// <summary>Features that only some FPGA images have.</summary>
        public enum Capability
        {
            LoSettledSignal,
            WaitForSettle
        }

        /// <summary>The status register: Read fetches it, Settled is its settled bit.</summary>
        public class StatusRegister
        {
            private int m_Value;

            public void Read()
            {
                m_Value = 1;
            }

            public int Settled
            {
                get { return m_Value & 1; }
            }

            public int FFTFifoOverflow
            {
                get { return 0; }
            }
        }

        private readonly StatusRegister m_Status = new StatusRegister();

        public StatusRegister Status
        {
            get { return m_Status; }
        }

        private readonly MeasSettings m_Meas0 = new MeasSettings();
        private readonly FastCapSettings m_FastCap = new FastCapSettings();
        private readonly MuxSettings m_Mux = new MuxSettings();
        private readonly int[][] m_SampleSelect = new int[2][];

        public MeasSettings Meas0
        {
            get { return m_Meas0; }
        }

        public FastCapSettings FastCap
        {
            get { return m_FastCap; }
        }

        public MuxSettings Mux
        {
            get { return m_Mux; }
        }

        /// <summary>Loads a measurement block's sample-select list from offset on.</summary>
        public void SetSampleSelect(Port port, int measBlock, ArraySegment<int> words, int offset)
        {
            int[] list = new int[offset + words.Count];
            if (m_SampleSelect[measBlock] != null)
                Array.Copy(m_SampleSelect[measBlock], list, Math.Min(offset, m_SampleSelect[measBlock].Length));
            Array.Copy(words.Array, words.Offset, list, offset, words.Count);
            m_SampleSelect[measBlock] = list;
        }

        /// <summary>Sends the blocks' settings through the port; the simulated FPGA already holds them.</summary>
        public void Apply(Port port, bool force)
        {
        }

        public bool HaveCapability(Capability capability)
        {
            return true;
        }

        private readonly AdcSettings m_Adc = new AdcSettings();
        private readonly Register m_Version;
        private readonly Register m_Command = new Register();
        private readonly Register m_EventClear = new Register();
        private readonly ControlSettings m_Control = new ControlSettings();
        private readonly EventRegister m_Event = new EventRegister();
        private readonly FreqDomainSettings m_FreqDomain = new FreqDomainSettings();
        private readonly PVTControlSettings m_PVTControl = new PVTControlSettings();
        private readonly TrigTimeRegister m_TrigTime = new TrigTimeRegister();

        public RxFpga(Port port)
        {
            m_Version = new Register(port, Port.BuildTarget(1, 0, 0));
        }

        /// <summary>The FPGA's revision register.</summary>
        public Register Version
        {
            get { return m_Version; }
        }

        public AdcSettings Adc
        {
            get { return m_Adc; }
        }

        public Register Command
        {
            get { return m_Command; }
        }

        public Register EventClear
        {
            get { return m_EventClear; }
        }

        public ControlSettings Control
        {
            get { return m_Control; }
        }

        public EventRegister Event
        {
            get { return m_Event; }
        }

        public FreqDomainSettings FreqDomain
        {
            get { return m_FreqDomain; }
        }

        public PVTControlSettings PVTControl
        {
            get { return m_PVTControl; }
        }

        public TrigTimeRegister TrigTime
        {
            get { return m_TrigTime; }
        }

        /// <summary>Memory-clock delay last set.</summary>
        public static int MemoryDelay { get; private set; }

        public void Apply(bool force)
        {
        }

        /// <summary>Puts the registers back to their power-up values.</summary>
        public void Initialize()
        {
            m_Command.Write(0);
            m_EventClear.Write(0);
            m_Control.Write(0);
        }

        /// <summary>Sets up the FPGA behind the port for the hardware family; the simulated FPGA needs nothing.</summary>
        public static void Initialize(Port port, HardwareType type)
        {
        }

        public static bool FindMemoryClockEye(Port port, object log, out int low, out int select, out int high)
        {
            low = 0;
            select = 0;
            high = 0;
            return false;
        }

        public static void SetMemoryDelay(Port port, int channel, int delay)
        {
            MemoryDelay = delay;
        }

        /// <summary>A counter register of the FPGA; the simulated counter reads what it was last set to.</summary>
        public class CounterRegister
        {
            public int Value { get; set; }

            public int Read()
            {
                return Value;
            }
        }

        private readonly CounterRegister m_Meas0SampCnt = new CounterRegister();

        /// <summary>Samples measurement block 0 has counted since it was armed.</summary>
        public CounterRegister Meas0SampCnt
        {
            get { return m_Meas0SampCnt; }
        }

        /// <summary>
        /// A buffer swap counter of the real-time engine: a 23-bit register that rolls over; Read
        /// latches it into Counter.
        /// </summary>
        public class SwapCounterRegister
        {
            private const long sm_Modulus = 1L << 23;

            /// <summary>Slices counted by the engine (the register holds the low 23 bits).</summary>
            internal long Count { get; set; }

            public int Counter { get; private set; }

            public void Read()
            {
                Counter = (int)(Count % sm_Modulus);
            }
        }

        /// <summary>The FFT (spectrum) engine's controls.</summary>
        public class FFTControlSettings
        {
            /// <summary>Power-of-two shift the engine applies to each FFT trace before output.</summary>
            public int FFTTracePreshiftFactor { get; set; }
        }

        private readonly SwapCounterRegister m_FFTBufferSwapCounter = new SwapCounterRegister();
        private readonly SwapCounterRegister m_PvTBufferSwapCounter = new SwapCounterRegister();
        private readonly FFTControlSettings m_FFTControl = new FFTControlSettings();

        /// <summary>Spectrogram slices swapped out since the last trigger.</summary>
        public SwapCounterRegister FFTBufferSwapCounter
        {
            get { return m_FFTBufferSwapCounter; }
        }

        /// <summary>PvT slices swapped out since the last trigger.</summary>
        public SwapCounterRegister PvTBufferSwapCounter
        {
            get { return m_PvTBufferSwapCounter; }
        }

        public FFTControlSettings FFTControl
        {
            get { return m_FFTControl; }
        }
    }
}

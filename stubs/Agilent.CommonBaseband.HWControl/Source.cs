// Stand-in for the source API's FPGA source object (outside HADS), as a plain simulated device: the
// trigger setup, user registers, marker masks, command and sync registers keep what is written, and
// the source flash is 8 MB of memory that reads 0xFF until written. Apply commits the settings,
// which on the simulated device has nothing further to push; a wait for an event returns at once.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using HADS;
using HADS.SigGen;

namespace Agilent.CommonBaseband.HWControl
{
    public class Source
    {
        public enum TrigSource
        {
            Free,
            External,
            OtherSource
        }

        public enum ExternalTrigger
        {
            CardCageTrigger1,
            CardCageTrigger2
        }

        /// <summary>Codes written to the transmit FPGA command register.</summary>
        public enum SourceCmd
        {
            Start = 1,
            SendSwTrigger = 2
        }

        /// <summary>A register that keeps the last word written and reads it back.</summary>
        public class Register
        {
            public int Value;

            public int Read()
            {
                return Value;
            }

            public void Write(int value)
            {
                Value = value;
            }
        }

        /// <summary>Transmit FPGA status: the state word and the flags of the last hardware snapshot.</summary>
        public class StatusFlags : Register
        {
            public bool FeldStat, Stall, Timer, CrfsDone, CrfsRfd, Arm, Pause, Stop, Sync, Idle, Run, Trig;
        }

        public class ErrorFlags
        {
            public bool SlugErr, DspDrop, FadeDrop, FadeOvld, FeldPll, FeldDcm, FeldInPll, MrkErr, DacDrop, DacOvld, IlbErr;
        }

        public class EventFlags
        {
            public bool Error, SlugSrq, CrfsDone, CrfsEvent, FeldStat, Stall, Timer, User1, User0, Arm, Pause, Stop, Sync, Idle,
                Run, Trig, Dma3Done, Dma2Done, Dma1Done, Dma0Done;
        }

        public class SyncControlRegister
        {
            /// <summary>0 takes the trigger input on the rising edge, 1 on the falling edge.</summary>
            public int TrigEdge;
        }

        /// <summary>The serial bus shared with the bridge; its mutex serialises bus access.</summary>
        public class SerialBusPort
        {
            private readonly Mutex m_Mutex = new Mutex();

            public Mutex Mutex
            {
                get { return m_Mutex; }
            }
        }

        public class TransmitFpga
        {
            public readonly StatusFlags Status = new StatusFlags();
            public readonly ErrorFlags Error = new ErrorFlags();
            public readonly EventFlags Event = new EventFlags();
            public readonly Register Command = new Register();
            public readonly SyncControlRegister SyncControl = new SyncControlRegister();
            public readonly SerialBusPort SerialBus = new SerialBusPort();
            public readonly SlugBus SlugBus = new SlugBus();
            public readonly IQDac IQDac = new IQDac();
            public bool Initialized;

            public void Initialize()
            {
                Initialized = true;
            }

            /// <summary>Refreshes the status, error and event snapshot; the simulated flags are the snapshot.</summary>
            public void UpdateFromHardware()
            {
            }
        }

        public class TriggerGeneratorBlock
        {
            private readonly SourceMarkMask m_Mask = new SourceMarkMask();

            public SourceMarkMask Mask
            {
                get { return m_Mask; }
            }

            /// <summary>Length the output pulse is held, in FPGA clocks.</summary>
            public int Stretch;
            /// <summary>True drives the output as a level instead of a pulse.</summary>
            public bool Level;
            public bool Invert;
        }

        public class UserSignals
        {
            public readonly SourceMarkMask User0 = new SourceMarkMask();
            public readonly SourceMarkMask User1 = new SourceMarkMask();
        }

        public class ControlStreamBlock
        {
            /// <summary>True while register writes are streamed to the hardware.</summary>
            public bool Enabled;
        }

        public class Flash
        {
            public const int Size = 0x800000;
            private readonly byte[] m_Memory = new byte[Size];

            public Flash()
            {
                for (int i = 0; i < Size; i++)
                    m_Memory[i] = 0xFF;
            }

            /// <summary>Returns the flash to read mode; the simulated flash is always in it.</summary>
            public void Reset()
            {
            }

            public void Read<T>(ArraySegment<T> data, int address) where T : struct
            {
                Span<byte> bytes = MemoryMarshal.AsBytes(data.AsSpan());
                new ReadOnlySpan<byte>(m_Memory, address, bytes.Length).CopyTo(bytes);
            }

            /// <summary>False when the data would run past the end of the flash.</summary>
            public bool Write<T>(ArraySegment<T> data, int address) where T : struct
            {
                ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes((ReadOnlySpan<T>)data.AsSpan());
                if (address < 0 || address + bytes.Length > Size)
                    return false;
                bytes.CopyTo(new Span<byte>(m_Memory, address, bytes.Length));
                return true;
            }
        }

        private readonly TransmitFpga m_TxFpga = new TransmitFpga();
        private readonly Flash m_FlashMemory = new Flash();
        private readonly TriggerGeneratorBlock[] m_TriggerGenerator = { new TriggerGeneratorBlock(), new TriggerGeneratorBlock() };
        private readonly UserSignals m_Signal = new UserSignals();
        private readonly ControlStreamBlock m_ControlStream = new ControlStreamBlock();
        private readonly Dictionary<int, int> m_UserRegisters = new Dictionary<int, int>();

        private readonly Port m_ActivePort;

        /// <summary>The simulated source keeps the port it works through; the hardware family changes nothing.</summary>
        public Source(Port port, HardwareType type)
        {
            m_ActivePort = port;
        }

        /// <summary>The driver port of the source; its mutex serialises register access.</summary>
        public Port ActivePort
        {
            get { return m_ActivePort; }
        }

        public TransmitFpga TxFpga
        {
            get { return m_TxFpga; }
        }

        public Flash FlashMemory
        {
            get { return m_FlashMemory; }
        }

        public TriggerGeneratorBlock[] TriggerGenerator
        {
            get { return m_TriggerGenerator; }
        }

        public UserSignals Signal
        {
            get { return m_Signal; }
        }

        public ControlStreamBlock ControlStream
        {
            get { return m_ControlStream; }
        }

        public TrigSource TriggerSource { get; set; }

        public ExternalTrigger ExternalTriggerSelect { get; set; }

        /// <summary>Last command sent to the play engine; null before the first.</summary>
        public SourceCommand? LastCommand { get; private set; }

        /// <summary>Commits the settings; nothing further to push on the simulated device.</summary>
        public void Apply()
        {
        }

        public void WriteUserRegister(int register, int value)
        {
            m_UserRegisters[register] = value;
        }

        /// <summary>A register never written reads 0.</summary>
        public int ReadUserRegister(int register)
        {
            int value;
            m_UserRegisters.TryGetValue(register, out value);
            return value;
        }

        public void Command(SourceCommand command)
        {
            LastCommand = command;
        }

        /// <summary>The simulated source latches no events, so there is nothing to clear.</summary>
        public void ClearEvents(SourceEvent sourceEvent)
        {
        }

        /// <summary>The simulated source has no play engine to wait on, so the event counts as come.</summary>
        public void WaitForEvent(SourceEvent sourceEvent)
        {
        }
    }
}

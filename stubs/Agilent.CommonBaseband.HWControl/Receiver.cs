// Stand-in for the receiver API's FPGA receiver object (outside HADS), as a plain simulated device:
// its settings (ReceiverSettings: two receiver channels, options, configuration) and the FPGA
// control block keep what is written to them; the FPGA's registers and the Feldspar status are read
// through the driver port. Receiver
// events come from the driver port: a subscription is a port subscription on the receiver device
// (1), and the port's event bits are handed on as the receiver event that was subscribed.
// Start captures on every channel whose data input is not disabled: its capture memory is filled
// with the raw words the simulated ADC gives, which sees no signal (all zero). The measurement
// complete events are then set (the digitizer event for channel 0, the I/Q event for the others)
// until the next Start or Stop. Data is read from capture memory: from its start for GetData, and
// from the window StartDataOutput sets for GetRawData.
// Triggering: the receiver keeps an event register. Arming a channel (TriggerArm, or Start for a
// channel that needs no arm command) raises the channel's waiting-for-trigger event; a channel
// whose trigger source is free run then triggers at once and raises its trigger-start event. The
// simulated ADC and trigger inputs see no signal, so no other source triggers. ClearEvents clears
// bits of the register and WaitForEvent returns at once for an event it holds. The sync, settle,
// external trigger line, time shift, magnitude block and mask cross-trigger settings and the
// control stream switch keep what is written.
using System;
using HADS.SigAcq;
using System.Threading;
using Agilent.CommonBaseband.DspLib;
using Agilent.SAPhysics.CapturePlayback;

namespace Agilent.CommonBaseband.HWControl
{
    public class Receiver : ReceiverSettings
    {
        private const uint ReceiverDevice = 1;

        private readonly Port m_Port;
        private readonly IFeldsparAlignment m_Calibrator;
        private readonly RxFpga m_RxFpga;
        private readonly Feldspar m_Feldspar;
        private readonly int[][] m_CaptureMemory;
        private readonly int[] m_ReadOffset;
        private readonly int[] m_ReadLength;
        private bool m_Running;
        private ReceiverEvents m_Events;
        private readonly double[] m_TimeShift;
        private bool m_MagnitudeTriggerBlocked;
        private bool m_FMTCrossTriggerEnabled;
        private readonly ControlStreamBlock m_ControlStream = new ControlStreamBlock();

        public class ControlStreamBlock
        {
            /// <summary>True while the receiver is driven by its control stream.</summary>
            public bool Enabled;
        }

        /// <summary>
        /// Each channel's input runs at the ADC clock rate; the ADC invert setting starts as given.
        /// </summary>
        public Receiver(Port port, IFeldsparAlignment calibrator, double adcClockRate, double sandboxClockRate, double feldsparClockRate,
            double memoryClockRate, int memorySizeMB, bool invertAdcData, HardwareType type)
            : base(adcClockRate)
        {
            m_Port = port;
            m_Calibrator = calibrator;
            m_RxFpga = new RxFpga(port);
            m_Feldspar = new Feldspar(port);
            m_RxFpga.Adc.Invert = invertAdcData ? 1 : 0;
            m_CaptureMemory = new int[Channels.Length][];
            m_ReadOffset = new int[Channels.Length];
            m_ReadLength = new int[Channels.Length];
            m_TimeShift = new double[Channels.Length];
        }

        public SyncScopes SyncScope { get; set; }

        public SyncModes SyncMode { get; set; }

        /// <summary>Whether the receiver waits for the hardware to settle before a sync.</summary>
        public SettledWait WaitForSettle { get; set; }

        /// <summary>Line the channels with an external trigger source listen to.</summary>
        public ReceiverExternalTrigger ExternalTriggerSelect { get; set; }

        public ControlStreamBlock ControlStream
        {
            get { return m_ControlStream; }
        }

        /// <summary>Software trigger offset of the channel, in seconds.</summary>
        public void TimeShift(double seconds, int channel)
        {
            m_TimeShift[channel] = seconds;
        }

        public void BlockMagnitudeTrigger(bool block)
        {
            m_MagnitudeTriggerBlocked = block;
        }

        public void EnableFMTCrossTrigger(bool enable)
        {
            m_FMTCrossTriggerEnabled = enable;
        }

        public void ClearEvents(ReceiverEvents events)
        {
            lock (m_CaptureMemory)
            {
                m_Events &= ~events;
            }
        }

        /// <summary>Arms the channels of the mask (bit 0 = first channel).</summary>
        public void TriggerArm(int channelMask)
        {
            for (int i = 0; i < Channels.Length; i++)
            {
                if ((channelMask & (1 << i)) != 0)
                    Arm(i);
            }
        }

        private void Arm(int channel)
        {
            lock (m_CaptureMemory)
            {
                m_Events |= (channel == 0) ? ReceiverEvents.IRQ_WaitingForExtTrigger : ReceiverEvents.IRQ_WaitingForExtTrigger2;
                if (Channels[channel].TriggerSource == ReceiverChannel.TriggerSources.free_run)
                {
                    m_Events |= (channel == 0)
                        ? ReceiverEvents.IRQ_AdcTriggerStart | ReceiverEvents.IRQ_TriggerDetected
                        : ReceiverEvents.IRQ_AdcTriggerStart2;
                }
            }
        }

        private readonly ReceiverTriggerRegister[] m_TriggerOutput =
            { new ReceiverTriggerRegister(), new ReceiverTriggerRegister(), new ReceiverTriggerRegister() };

        /// <summary>The receiver's three trigger outputs.</summary>
        public ReceiverTriggerRegister[] TriggerOutput
        {
            get { return m_TriggerOutput; }
        }

        /// <summary>The delays the receiver's trigger path adds (none on the simulated receiver).</summary>
        public TriggerAdjustments GetTriggerAdjustments()
        {
            return new TriggerAdjustments();
        }

        /// <summary>Trigger alignment of the two channels in decimated clocks (0 on the simulated receiver).</summary>
        public void GetTriggerAdjustments(out double channel1, out double channel2)
        {
            channel1 = 0;
            channel2 = 0;
        }

        public RxFpga RxFpga
        {
            get { return m_RxFpga; }
        }

        public Feldspar Feldspar
        {
            get { return m_Feldspar; }
        }

        /// <summary>The calibration object the receiver was made with.</summary>
        public IFeldsparAlignment Calibration
        {
            get { return m_Calibrator; }
        }

        /// <summary>The driver port the receiver talks through.</summary>
        public Port IOPort
        {
            get { return m_Port; }
        }

        /// <summary>True between Start and Stop.</summary>
        public bool Running
        {
            get { return m_Running; }
        }

        public void EventSubscribe(ReceiverEventDelegate handler, ReceiverEvents receiverEvent, bool clear)
        {
            m_Port.EventSubscribe(delegate(object sender, PortEventArgs e) { handler(this, new ReceiverEventArgs(receiverEvent)); },
                ReceiverDevice, (int)receiverEvent, clear, handler);
        }

        /// <summary>Sends the settings to the hardware; the simulated device already holds them.</summary>
        public void Apply(bool force)
        {
        }

        public void Apply()
        {
            Apply(false);
        }

        /// <summary>Stops any capture, empties the capture memory and clears the events.</summary>
        public void Reset()
        {
            Stop();
            ClearEvents((ReceiverEvents)~0);
            for (int i = 0; i < Channels.Length; i++)
            {
                m_CaptureMemory[i] = null;
                m_ReadOffset[i] = 0;
                m_ReadLength[i] = 0;
            }
        }

        public void Start()
        {
            lock (m_CaptureMemory)
            {
                for (int i = 0; i < Channels.Length; i++)
                {
                    m_CaptureMemory[i] = (Channels[i].InputDataSelect == ReceiverChannel.DataSelection.Disabled)
                        ? null
                        : new int[Channels[i].CaptureWords];
                    if (m_CaptureMemory[i] != null && !Channels[i].TriggerArmRequired)
                        Arm(i);
                }
                m_Running = true;
            }
        }

        public void Stop()
        {
            lock (m_CaptureMemory)
            {
                m_Running = false;
            }
        }

        /// <summary>
        /// Returns once the event is set; an abort event that is set throws AbortException, and an
        /// event that is not set throws TimeoutException (nothing else would set it).
        /// </summary>
        public void WaitForEvent(ReceiverEvents receiverEvent, int msTimeout, WaitHandle abortEvent)
        {
            if (abortEvent != null && abortEvent.WaitOne(0))
                throw new AbortException();
            lock (m_CaptureMemory)
            {
                if ((m_Events & receiverEvent) != 0)
                    return;
                if (!m_Running)
                    throw new TimeoutException();
                for (int i = 0; i < Channels.Length; i++)
                {
                    bool digitizer = (i == 0);
                    if (m_CaptureMemory[i] != null &&
                        (((receiverEvent & ReceiverEvents.DigitizerMeasurementComplete) != 0 && digitizer) ||
                         ((receiverEvent & ReceiverEvents.IandQMeasurementComplete) != 0 && !digitizer)))
                        return;
                }
            }
            throw new TimeoutException();
        }

        public void GetData(int channel, ArraySegment<double> data, out bool overRange, double gainCompensation, int msTimeout, WaitHandle abortEvent)
        {
            overRange = false;
            ReceiverChannel.ScaleData(Captured(channel, 0, -1), data, Channels[channel].OutputDataType,
                Channels[channel].DataSampleSize, gainCompensation, ref overRange);
        }

        public void GetData(int channel, ArraySegment<float> data, out bool overRange, double gainCompensation, int msTimeout, WaitHandle abortEvent)
        {
            overRange = false;
            ReceiverChannel.ScaleData(Captured(channel, 0, -1), data, Channels[channel].OutputDataType,
                Channels[channel].DataSampleSize, gainCompensation, ref overRange);
        }

        public void GetData(int channel, double[] data, out bool overRange, double gainCompensation, int msTimeout, WaitHandle abortEvent)
        {
            GetData(channel, new ArraySegment<double>(data), out overRange, gainCompensation, msTimeout, abortEvent);
        }

        public void GetData(int channel, float[] data, out bool overRange, double gainCompensation, int msTimeout, WaitHandle abortEvent)
        {
            GetData(channel, new ArraySegment<float>(data), out overRange, gainCompensation, msTimeout, abortEvent);
        }

        /// <summary>Sets the window of capture memory, in samples, that GetRawData reads.</summary>
        public void StartDataOutput(int channel, int offset, int length)
        {
            m_ReadOffset[channel] = offset;
            m_ReadLength[channel] = length;
        }

        public void StartDataOutput(int channel, CaptureSettings settings, int offset, int length)
        {
            StartDataOutput(channel, offset, length);
        }

        /// <summary>Copies the raw words of the output window into buffer; words past the capture read 0.</summary>
        public void GetRawData(int channel, ArraySegment<int> buffer, int msTimeout, WaitHandle abortEvent)
        {
            if (abortEvent != null && abortEvent.WaitOne(0))
                throw new AbortException();
            bool packed = Channels[channel].DataSampleSize == ReceiverChannel.DataSizes.ThirtyTwoBit;
            int firstWord = packed ? m_ReadOffset[channel] / 2 : m_ReadOffset[channel];
            int words = packed ? (m_ReadLength[channel] + 1) / 2 : m_ReadLength[channel];
            ArraySegment<int> source = Captured(channel, firstWord, words);
            int n = Math.Min(buffer.Count, source.Count);
            Array.Clear(buffer.Array, buffer.Offset, buffer.Count);
            Array.Copy(source.Array, source.Offset, buffer.Array, buffer.Offset, n);
        }

        /// <summary>Words of the channel's capture memory from first on; count -1 takes all.</summary>
        private ArraySegment<int> Captured(int channel, int first, int count)
        {
            int[] memory = m_CaptureMemory[channel] ?? new int[0];
            first = Math.Max(0, Math.Min(first, memory.Length));
            int available = memory.Length - first;
            return new ArraySegment<int>(memory, first, (count < 0) ? available : Math.Min(count, available));
        }
    }
}

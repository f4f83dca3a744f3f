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
// simulated ADC and trigger inputs see no signal, so no other source triggers, but for a trigger
// that another board of the device file sends to this board's external trigger input: at the next
// wait for an event it triggers the waiting channels when one of them takes the external source.
// ClearEvents clears bits of the register and WaitForEvent returns at once for an event it holds
// (the lowest of them).
// Start also raises each capturing channel's acquisition-done event (AcquisitionDone for the first
// channel, AcquisitionDone2 for the second, and AcquisitionDoneInternal with the first); these are
// one-shot: the WaitForEvent that returns one clears it. The software Trigger triggers every channel
// that is waiting for its trigger, and with a real-time measurement active it raises the RTSA
// trigger events of those channels too; the RTSA polls report whether such a trigger was seen. The
// event register seen by the FPGA block is this one. The histogram memory of the real-time engine
// sees no signal: a flush hands zero words on through the first channel's output. With calibration
// filter auto scaling on, the custom channel filter of the first channel is scaled so its largest
// tap uses the full coefficient range; the scale factor is 1 over that tap (1 with no custom taps
// or with auto scaling off). The trigger path adds no delays. The sync, settle,
// external trigger line, time shift, magnitude block and mask cross-trigger settings and the
// control stream switch keep what is written.
// The digital IF receiver (hardware type DocsisInitialFixed40) has its own event bits as well.
// Start marks each capturing channel running (RunningChannelA/B) and arms the channels that need no
// arm command; arming raises, besides the trigger events above, the channel's FRun0/FRun1, and a
// channel whose trigger source is free run or a one-shot proceed triggers at once: its capture
// completes and raises MagTrig, ADCCap, FifoDne and CaptureEnd of the channel and AdcDataDone, with
// TriggerA, CaptureStartF, CaptureEndF and Count2 for the first channel (A, which feeds the fast
// capture and the power counter) and CaptureStartB for the second. Stop raises TaskIsDone. A
// channel that accumulates a histogram (the APD measurement) keeps, instead of samples, a histogram
// of 2^HistogramISize bins of its sample magnitudes; the simulated ADC sees no signal, so every
// sample falls into bin 0. With a real-time histogram measurement active the capture feeds the
// real-time engine: each capture pass is BlocksPerCapture 1024-point FFTs of the first channel,
// binned per frequency bin into the amplitude row of the display (DisplayOffset - level *
// DisplayMultiplier); a level off the display is counted in the overflow histogram of its frequency
// bin. SwapRTSABuffers2 hands the histogram of the last pass over for reading (the main histogram
// through the second channel, the overflow histogram through the first) and returns its FFT count.
// The control stream records the commands given while it is enabled and connected (Apply, user
// register writes, timer, marks, trigger-state saves and event waits), so a rewound Count drops the
// commands after it; the simulated receiver also carries every command out at once, and a wait
// recorded in the stream does not block. Connecting raises ControlStreamReady. The timer expires at
// once (Timer and Count1). The transit delay of a channel, in its output samples, is a fixed
// pipeline of 16 samples plus half the Feldspar correction filter taps at the input rate and half
// the channel filter taps. Capture memory (MemorySizeMB) is handed out by the capture memory
// manager.
// The wideband real-time engine: with auto-swapping, a trigger of a waiting channel while a
// real-time measurement is active captures the post-trigger slices at once (the swap counters of
// the FPGA count them from the trigger on, the buffer swap and buffer full events are raised and
// the post-trigger capture is complete); without it each hand swap counts one slice. ResetRTSA
// clears the counters and those events.
using System;
using System.Reflection;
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

            internal Receiver Owner;

            /// <summary>True between Connect and Disconnect.</summary>
            public bool Connected { get; private set; }

            /// <summary>Commands recorded in the stream.</summary>
            public int Count { get; set; }

            /// <summary>True when a command given now is recorded in the stream.</summary>
            internal bool Recording
            {
                get { return Enabled && Connected; }
            }

            public void Connect()
            {
                Connected = true;
                Owner.RaiseEvents(ReceiverEvents.ControlStreamReady);
            }

            public void Disconnect()
            {
                Connected = false;
            }

            /// <summary>Plays the recorded stream; the simulated receiver has already carried it out.</summary>
            public void Send(int msTimeout, WaitHandle abortEvent)
            {
                if (abortEvent != null && abortEvent.WaitOne(0))
                    throw new AbortException();
            }

            internal void Record()
            {
                if (Recording)
                    Count++;
            }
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
            m_HistogramFlushWords = new int[Channels.Length];
            m_RxFpga.Event.Source = delegate { lock (m_CaptureMemory) { return m_Events; } };
            m_Type = type;
            m_CaptureMemoryManager = new CaptureMemory(memorySizeMB);
            m_HistogramMemory = new int[Channels.Length][];
            m_ControlStream.Owner = this;
        }

        private readonly int[] m_HistogramFlushWords;

        private const ReceiverEvents sm_OneShotEvents =
            ReceiverEvents.AcquisitionDone | ReceiverEvents.AcquisitionDone2 | ReceiverEvents.AcquisitionDoneInternal;

        /// <summary>The simulated FPGA's capabilities are fixed, so there is nothing to re-read.</summary>
        public void ResetCapabilities()
        {
        }

        /// <summary>Hands count words of the histogram memory from address on out through the first channel.</summary>
        public void StartHistogramDataFlush(int address, int count)
        {
            m_HistogramFlushWords[0] = count;
        }

        public double GetCalFilterScaleFactor()
        {
            if (!CalFilterAutoScaling)
                return 1.0;
            double peak = 0.0;
            foreach (double tap in Channels[0].ChannelFilter.CustomTaps)
                peak = Math.Max(peak, Math.Abs(tap));
            return (peak > 0.0) ? 1.0 / peak : 1.0;
        }

        /// <summary>The trigger zone, delay, delay compensation and trigger filter delays (all 0 on the simulated receiver).</summary>
        public void GetTriggerAdjustments(out double zone, out double delayTicks, out int delayCompSamples,
            out double triggerRcFilterDelaySamples, out double triggerFirFilterDelaySamples)
        {
            zone = 0;
            delayTicks = 0;
            delayCompSamples = 0;
            triggerRcFilterDelaySamples = 0;
            triggerFirFilterDelaySamples = 0;
        }

        /// <summary>Software trigger of every channel that waits for its trigger.</summary>
        public void Trigger()
        {
            lock (m_CaptureMemory)
            {
                bool rtsa = RTSA.ActiveMeasurements != Agilent.CommonBaseband.HWControl.RTSA.MeasurementType.None;
                bool waiting = (m_Events & (ReceiverEvents.IRQ_WaitingForExtTrigger | ReceiverEvents.IRQ_WaitingForExtTrigger2)) != 0;
                if ((m_Events & ReceiverEvents.IRQ_WaitingForExtTrigger) != 0)
                {
                    m_Events |= ReceiverEvents.IRQ_AdcTriggerStart | ReceiverEvents.IRQ_TriggerDetected;
                    if (rtsa)
                        m_Events |= ReceiverEvents.RTSATriggerDetected | ReceiverEvents.RTSATriggerCHA;
                }
                if ((m_Events & ReceiverEvents.IRQ_WaitingForExtTrigger2) != 0)
                {
                    m_Events |= ReceiverEvents.IRQ_AdcTriggerStart2;
                    if (rtsa)
                        m_Events |= ReceiverEvents.RTSATriggerDetected | ReceiverEvents.RTSATriggerCHB;
                }
                if (rtsa && waiting)
                    CaptureRtsaSlices();
            }
        }

        private int m_TriggerInputsSeen;

        /// <summary>
        /// The count of triggers that reached the external trigger input of the board the driver
        /// port has its session on (the port keeps that session to itself); 0 for another port.
        /// </summary>
        private int TriggerInputs()
        {
            FieldInfo session = typeof(HADS.DriverPort).GetField("m_Session", BindingFlags.NonPublic | BindingFlags.Instance);
            NativeWrapper.IOSession board = (m_Port is HADS.DriverPort) ? session.GetValue(m_Port) as NativeWrapper.IOSession : null;
            return (board == null || board.Device == null) ? 0 : board.Device.TriggerInputs;
        }

        /// <summary>
        /// A trigger that reached the external trigger input since the channels were armed triggers
        /// the channels that wait for it with the external source.
        /// </summary>
        private void TakeExternalTrigger()
        {
            int triggerInputs = TriggerInputs();
            bool external = false;
            lock (m_CaptureMemory)
            {
                if (triggerInputs == m_TriggerInputsSeen)
                    return;
                m_TriggerInputsSeen = triggerInputs;
                foreach (ReceiverChannel channel in Channels)
                    external |= channel.TriggerSource == ReceiverChannel.TriggerSources.External;
            }
            if (external)
                Trigger();
        }

        /// <summary>True once a frequency mask trigger was seen.</summary>
        public bool PollFMTTrigger(WaitHandle abortEvent)
        {
            return PollRTSATrigger(abortEvent);
        }

        /// <summary>True once a real-time trigger was seen.</summary>
        public bool PollRTSATrigger(WaitHandle abortEvent)
        {
            lock (m_CaptureMemory)
            {
                return (m_Events & ReceiverEvents.RTSATriggerDetected) != 0;
            }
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
            int triggerInputs = TriggerInputs();
            lock (m_CaptureMemory)
            {
                m_TriggerInputsSeen = triggerInputs;
                m_Events |= (channel == 0) ? ReceiverEvents.IRQ_WaitingForExtTrigger : ReceiverEvents.IRQ_WaitingForExtTrigger2;
                if (Channels[channel].TriggerSource == ReceiverChannel.TriggerSources.free_run)
                {
                    m_Events |= (channel == 0)
                        ? ReceiverEvents.IRQ_AdcTriggerStart | ReceiverEvents.IRQ_TriggerDetected
                        : ReceiverEvents.IRQ_AdcTriggerStart2;
                }
            }
            if (IsDigitalIf)
                ArmDigitalIf(channel);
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
            m_ControlStream.Record();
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
                m_HistogramMemory[i] = null;
                m_ReadOffset[i] = 0;
                m_ReadLength[i] = 0;
            }
        }

        public void Start()
        {
            if (IsDigitalIf)
            {
                StartDigitalIf();
                return;
            }
            lock (m_CaptureMemory)
            {
                for (int i = 0; i < Channels.Length; i++)
                {
                    m_CaptureMemory[i] = (Channels[i].InputDataSelect == ReceiverChannel.DataSelection.Disabled)
                        ? null
                        : new int[Channels[i].CaptureWords];
                    if (m_CaptureMemory[i] != null && !Channels[i].TriggerArmRequired)
                        Arm(i);
                    if (m_CaptureMemory[i] != null)
                        m_Events |= (i == 0) ? ReceiverEvents.AcquisitionDone | ReceiverEvents.AcquisitionDoneInternal : ReceiverEvents.AcquisitionDone2;
                }
                m_Running = true;
            }
        }

        public void Stop()
        {
            lock (m_CaptureMemory)
            {
                m_Running = false;
                if (IsDigitalIf)
                {
                    m_Events &= ~(ReceiverEvents.RunningChannelA | ReceiverEvents.RunningChannelB);
                    m_Events |= ReceiverEvents.TaskIsDone;
                }
            }
        }

        /// <summary>
        /// Returns once the event is set; an abort event that is set throws AbortException, and an
        /// event that is not set throws TimeoutException (nothing else would set it).
        /// </summary>
        public ReceiverEvents WaitForEvent(ReceiverEvents receiverEvent, int msTimeout, WaitHandle abortEvent)
        {
            if (abortEvent != null && abortEvent.WaitOne(0))
                throw new AbortException();
            TakeExternalTrigger();
            lock (m_CaptureMemory)
            {
                ReceiverEvents held = m_Events & receiverEvent;
                if (held != 0)
                {
                    ReceiverEvents first = (ReceiverEvents)((int)held & -(int)held);
                    m_Events &= ~(first & sm_OneShotEvents);
                    return first;
                }
                if (!m_Running)
                    throw new TimeoutException();
                for (int i = 0; i < Channels.Length; i++)
                {
                    bool digitizer = (i == 0);
                    if (m_CaptureMemory[i] != null && (receiverEvent & ReceiverEvents.DigitizerMeasurementComplete) != 0 && digitizer)
                        return ReceiverEvents.DigitizerMeasurementComplete;
                    if (m_CaptureMemory[i] != null && (receiverEvent & ReceiverEvents.IandQMeasurementComplete) != 0 && !digitizer)
                        return ReceiverEvents.IandQMeasurementComplete;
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
            if (m_HistogramFlushWords[channel] > 0)
            {
                Array.Clear(buffer.Array, buffer.Offset, Math.Min(buffer.Count, m_HistogramFlushWords[channel]));
                m_HistogramFlushWords[channel] = 0;
                return;
            }
            if (m_HistogramMemory[channel] != null)
            {
                Array.Clear(buffer.Array, buffer.Offset, buffer.Count);
                Array.Copy(m_HistogramMemory[channel], 0, buffer.Array, buffer.Offset, Math.Min(buffer.Count, m_HistogramMemory[channel].Length));
                return;
            }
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
        #region Digital IF receiver

        private const int sm_FixedTransitSamples = 16;

        private readonly HardwareType m_Type;
        private readonly CaptureMemory m_CaptureMemoryManager;
        private readonly int[][] m_HistogramMemory;
        private readonly int[] m_UserRegisters = new int[4];
        private readonly Agilent.CommonBaseband.HWControl.EMC.EMCSettings m_EMC = new Agilent.CommonBaseband.HWControl.EMC.EMCSettings();
        private readonly ApdSettings m_APD = new ApdSettings();
        private bool m_RtsaRunning;

        private bool IsDigitalIf
        {
            get { return m_Type == HardwareType.DocsisInitialFixed40; }
        }

        /// <summary>Taps of the Feldspar correction filter, the same for every receiver.</summary>
        public static int FeldsparTapCount { get; set; }

        /// <summary>True lets the channels capture one block after another without a new Start.</summary>
        public bool MultiCaptureMode { get; set; }

        public CaptureMemory MemoryManager
        {
            get { return m_CaptureMemoryManager; }
        }

        /// <summary>The port the receiver's blocks are written through.</summary>
        public Port ActivePort
        {
            get { return m_Port; }
        }

        public Agilent.CommonBaseband.HWControl.EMC.EMCSettings EMC
        {
            get { return m_EMC; }
        }

        public ApdSettings APD
        {
            get { return m_APD; }
        }

        internal void RaiseEvents(ReceiverEvents events)
        {
            lock (m_CaptureMemory)
            {
                m_Events |= events;
            }
        }

        public void WriteUserRegister(int register, int value)
        {
            m_UserRegisters[register] = value;
            m_ControlStream.Record();
        }

        /// <summary>Marks the event channel, so the host sees how far the sequence got.</summary>
        public void SetMarkEvent()
        {
            m_ControlStream.Record();
        }

        /// <summary>Starts the timer for the given 10 MHz ticks; the simulated timer expires at once.</summary>
        public void SetTimer(uint ticks)
        {
            m_ControlStream.Record();
            RaiseEvents(ReceiverEvents.Timer | ReceiverEvents.Count1);
        }

        /// <summary>Keeps the channel's trigger state for the host to read back.</summary>
        public void SaveTriggerState(int channel)
        {
            m_ControlStream.Record();
        }

        /// <summary>Arms the synchronisation of the Feldspar channels at the next start.</summary>
        public void ArmFeldsparChannelSynchronization()
        {
            m_ControlStream.Record();
        }

        /// <summary>
        /// Waits for the event. While the control stream records, the wait is recorded and does not
        /// block; otherwise it is WaitForEvent without a time limit or abort.
        /// </summary>
        public void WaitForEvent(ReceiverEvents receiverEvent)
        {
            if (m_ControlStream.Recording)
            {
                m_ControlStream.Record();
                return;
            }
            WaitForEvent(receiverEvent, -1, null);
        }

        /// <summary>Transit delay of the channel's data path, in the channel's output samples.</summary>
        public double EstimateTransitDelay(int channel)
        {
            ReceiverChannel ch = Channels[channel];
            double decimation = (ch.InputSampleRate > 0) ? ch.SampleRate / ch.InputSampleRate : 1.0;
            return sm_FixedTransitSamples + FeldsparTapCount / 2.0 * decimation + ch.ChannelFilter.TapCount / 2.0;
        }

        /// <summary>The receiver's transit delay of the channel plus the given samples.</summary>
        public static double EstimateTransitDelay(Receiver receiver, int channel, int additionalSamples)
        {
            return receiver.EstimateTransitDelay(channel) + additionalSamples;
        }

        /// <summary>How each channel's capture is laid out, for reading it back later.</summary>
        public CaptureSettings GetCaptureSettings()
        {
            CaptureSettings settings = new CaptureSettings(Channels.Length);
            for (int i = 0; i < Channels.Length; i++)
            {
                settings.Channel[i].Pack = (Channels[i].DataSampleSize == ReceiverChannel.DataSizes.ThirtyTwoBit) ? 2 : 1;
                settings.Channel[i].Points = Channels[i].CaptureSamples;
            }
            return settings;
        }

        /// <summary>Hands the histogram of the last capture pass over for reading; returns its FFT count.</summary>
        public int SwapRTSABuffers2(int buffer, WaitHandle abortEvent)
        {
            if (abortEvent != null && abortEvent.WaitOne(0))
                throw new AbortException();
            lock (m_CaptureMemory)
            {
                return HandOverHistogram(m_RtsaRunning ? Math.Max(1, Channels[0].BlocksPerCapture) : 0);
            }
        }

        /// <summary>Bins the given FFTs into the histogram and hands it over for reading, with the receiver's lock held.</summary>
        private int HandOverHistogram(int ffts)
        {
            int frequencyBins = Math.Max(0, RTSA.FrequencyBins);
            int amplitudeBins = Math.Max(0, RTSA.AmplitudeBins);
            int[] histogram = new int[frequencyBins * amplitudeBins];
            int[] overflow = new int[frequencyBins];
            for (int f = 0; f < frequencyBins; f++)
            {
                // The simulated ADC sees no signal: every FFT bin is empty.
                double level = double.NegativeInfinity;
                double row = Math.Floor(RTSA.DisplayOffset - level * RTSA.DisplayMultiplier);
                if (row >= 0 && row < amplitudeBins)
                    histogram[f * amplitudeBins + (int)row] += ffts;
                else
                    overflow[f] += ffts;
            }
            m_HistogramMemory[1] = histogram;
            m_HistogramMemory[0] = overflow;
            return ffts;
        }

        /// <summary>Stops the real-time engine; the last histogram stays readable. True once stopped.</summary>
        public bool StopRTSA(WaitHandle abortEvent)
        {
            if (abortEvent != null && abortEvent.WaitOne(0))
                throw new AbortException();
            lock (m_CaptureMemory)
            {
                m_RtsaRunning = false;
            }
            Stop();
            return true;
        }

        private void StartDigitalIf()
        {
            lock (m_CaptureMemory)
            {
                bool rtsa = (RTSA.ActiveMeasurements & Agilent.CommonBaseband.HWControl.RTSA.MeasurementType.Histogram) != 0;
                for (int i = 0; i < Channels.Length; i++)
                {
                    ReceiverChannel channel = Channels[i];
                    m_HistogramMemory[i] = null;
                    m_CaptureMemory[i] = null;
                    if (channel.InputDataSelect == ReceiverChannel.DataSelection.Disabled)
                        continue;
                    if (!rtsa && channel.Accumulation.Mode == AccumulationModes.Histogram)
                        m_HistogramMemory[i] = MagnitudeHistogram(channel);
                    else if (!rtsa)
                        m_CaptureMemory[i] = new int[channel.CaptureWords];
                    m_Events |= (i == 0) ? ReceiverEvents.RunningChannelA : ReceiverEvents.RunningChannelB;
                    if (!channel.TriggerArmRequired)
                        Arm(i);
                }
                m_RtsaRunning = rtsa;
                m_Running = true;
            }
        }

        /// <summary>Histogram of the channel's sample magnitudes over one capture, 2^HistogramISize bins.</summary>
        private static int[] MagnitudeHistogram(ReceiverChannel channel)
        {
            int[] histogram = new int[1 << Math.Max(0, channel.Accumulation.HistogramISize)];
            long samples = (long)Math.Max(0, channel.BlockSize) * Math.Max(1, channel.BlocksPerCapture);
            // The simulated ADC sees no signal: every sample has magnitude 0.
            int bin = 0;
            histogram[bin] = (int)Math.Min(int.MaxValue, samples);
            return histogram;
        }

        private void ArmDigitalIf(int channel)
        {
            lock (m_CaptureMemory)
            {
                m_Events |= (channel == 0) ? ReceiverEvents.FRun0 : ReceiverEvents.FRun1;
                ReceiverChannel.TriggerSources source = Channels[channel].TriggerSource;
                if (source == ReceiverChannel.TriggerSources.free_run || source == ReceiverChannel.TriggerSources.ProceedOneShot)
                {
                    m_Events |= ReceiverEvents.AdcDataDone | ((channel == 0)
                        ? ReceiverEvents.MagTrig0 | ReceiverEvents.ADCCapA | ReceiverEvents.FifoDne0 | ReceiverEvents.CaptureEndA
                          | ReceiverEvents.TriggerA | ReceiverEvents.CaptureStartF | ReceiverEvents.CaptureEndF | ReceiverEvents.Count2
                        : ReceiverEvents.MagTrig1 | ReceiverEvents.ADCCapB | ReceiverEvents.FifoDne1 | ReceiverEvents.CaptureEndB
                          | ReceiverEvents.CaptureStartB);
                }
            }
        }

        #endregion

        #region EMC engine read-out

        /// <summary>Held (meter) readings of the monitor spectrum's detectors, in dB; false unless it runs.</summary>
        public bool GetEMCMeterReadings(int count, double[] readings, double rbw)
        {
            return m_EMC.ReadDetectors(count, readings, rbw);
        }

        /// <summary>Present (bar) readings of the monitor spectrum's detectors, in dB; false unless it runs.</summary>
        public bool GetEMCBarReadings(int count, double[] readings, double rbw)
        {
            return m_EMC.ReadDetectors(count, readings, rbw);
        }

        /// <summary>Pauses the EMC block's short-time FFT engine (resume false) or lets it run on.</summary>
        public void EMCPauseSTFFTEngine(Agilent.CommonBaseband.HWControl.EMC.EMCSettings emc, bool resume, int msTimeout)
        {
            emc.STFFTEnginePaused = !resume;
        }

        #endregion

        #region List sequencer

        /// <summary>User registers the list sequence reports its progress in.</summary>
        public enum UserRegisters
        {
            /// <summary>Acquisitions of the sequence completed so far.</summary>
            SACQ_CURRENT_LSS_SEQ_STEP = 0,
            /// <summary>Stage the sequence loop has reached (30 once it has run through).</summary>
            SACQ_CURRENT_LSS_SEQ_DONE = 1
        }

        /// <summary>The value last written to the user register.</summary>
        public int ReadUserRegister(int register)
        {
            return m_UserRegisters[register];
        }

        /// <summary>
        /// Time from the trigger of a capture to the moment it can be read and the driver's
        /// correction of its trigger time, in seconds (both 0: the trigger path adds no delays).
        /// </summary>
        public void GetTriggerAdjustments(int sweepMode, CaptureSegment segment, CaptureSettings settings,
            out double timeToSacqRead, out double driverTimeAdjust)
        {
            timeToSacqRead = 0;
            driverTimeAdjust = 0;
        }

        #endregion

        #region Wideband real-time engine (spectrogram and PvT buffers)

        private bool m_RtsaPostTriggerComplete;

        /// <summary>
        /// Capture of a trigger, with the receiver's lock held: with auto-swapping the post-trigger
        /// slices (one update when no count is set) are captured at once. The swap counters count
        /// from the trigger on: the spectrogram counter while a spectrum engine (ROM or RAM) runs,
        /// the PvT counter while the PvT engine runs.
        /// </summary>
        private void CaptureRtsaSlices()
        {
            if (!RTSA.AutoSwapping)
                return;
            long slices = Math.Max(1, RTSA.PostTriggerSlices);
            Agilent.CommonBaseband.HWControl.RTSA.MeasurementType spectrum =
                Agilent.CommonBaseband.HWControl.RTSA.MeasurementType.Rom | Agilent.CommonBaseband.HWControl.RTSA.MeasurementType.Ram;
            m_RxFpga.FFTBufferSwapCounter.Count = RTSA.IsMeasurementActive(spectrum) ? slices : 0;
            m_RxFpga.PvTBufferSwapCounter.Count =
                RTSA.IsMeasurementActive(Agilent.CommonBaseband.HWControl.RTSA.MeasurementType.PowerVsTime) ? slices : 0;
            m_Events |= ReceiverEvents.BufferSwap | ReceiverEvents.BufferFullCALC;
            m_RtsaPostTriggerComplete = true;
        }

        /// <summary>True once the slices after the last trigger have all been captured.</summary>
        public bool RTSAPostTriggerComplete()
        {
            lock (m_CaptureMemory)
            {
                return m_RtsaPostTriggerComplete;
            }
        }

        /// <summary>
        /// Swaps the result buffers by hand (without auto-swapping): the histogram of the update
        /// is handed over for reading (the main histogram through the second channel, the overflow
        /// histogram through the first), the spectrogram counter counts the swap, and the FFT count
        /// of the update is returned (none while the receiver is stopped). fmtOccurred tells
        /// whether a frequency mask trigger was seen.
        /// </summary>
        public int SwapRTSABuffers(WaitHandle abortEvent, out bool fmtOccurred)
        {
            if (abortEvent != null && abortEvent.WaitOne(0))
                throw new AbortException();
            lock (m_CaptureMemory)
            {
                fmtOccurred = RTSA.IsMeasurementActive(Agilent.CommonBaseband.HWControl.RTSA.MeasurementType.FMT)
                    && (m_Events & ReceiverEvents.RTSATriggerDetected) != 0;
                if (m_Running)
                    m_RxFpga.FFTBufferSwapCounter.Count++;
                return HandOverHistogram(m_Running ? Math.Max(1, RTSA.NumFFTsPerUpdate) : 0);
            }
        }

        /// <summary>Resets the real-time engine: its swap counters, its trigger and buffer events.</summary>
        public void ResetRTSA()
        {
            lock (m_CaptureMemory)
            {
                m_RxFpga.FFTBufferSwapCounter.Count = 0;
                m_RxFpga.PvTBufferSwapCounter.Count = 0;
                m_RtsaPostTriggerComplete = false;
                m_Events &= ~(ReceiverEvents.BufferSwap | ReceiverEvents.BufferFullCALC | ReceiverEvents.RTSATriggerDetected
                    | ReceiverEvents.RTSATriggerCHA | ReceiverEvents.RTSATriggerCHB);
            }
        }

        #endregion
    }
}

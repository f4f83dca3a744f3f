// Stand-in for the receiver API's receiver events (outside HADS): each event is one bit of a
// receiver's event register, so masks of several events are ORed. The wideband DIF receiver keeps
// the low four bits for board control and bits 5-6 for the external mixer status; the other
// receiver families use their own register, so their events reuse the same bit positions.
using System;

namespace Agilent.CommonBaseband.HWControl
{
    [Flags]
    public enum ReceiverEvents
    {
        None = 0,

        // Wideband DIF receiver.
        IRQ_Settled = 0x10,
        IRQ_AdcTriggerStart = 0x80,
        IRQ_WaitingForExtTrigger = 0x100,
        IRQ_AdcTriggerStart2 = 0x200,
        IRQ_WaitingForExtTrigger2 = 0x400,
        IRQ_ExtTrigger1 = 0x800,
        IRQ_ExtTrigger2 = 0x1000,
        IRQ_ExtTrigger3 = 0x2000,
        IRQ_TriggerDetected = 0x4000,
        AdcIClipped = 0x8000,
        AdcQClipped = 0x10000,
        BufferSwap = 0x20000,
        BufferFullCALC = 0x40000,
        RTSATriggerDetected = 0x80000,
        RTSATriggerCHA = 0x100000,
        RTSATriggerCHB = 0x200000,
        AcquisitionDone = 0x400000,
        AcquisitionDone2 = 0x800000,
        AcquisitionDoneInternal = 0x1000000,
        AdcDataDone = 0x2000000,
        FirstTrigger = 0x4000000,
        RegistersWritten = 0x8000000,
        Timer = 0x10000000,
        User0 = 0x20000000,

        // Digital IF receiver (T2).
        FifoDne0 = 0x1,
        FifoDne1 = 0x2,
        MagTrig0 = 0x4,
        MagTrig1 = 0x8,
        RunningChannelA = 0x10,
        RunningChannelB = 0x20,
        ADCCapA = 0x40,
        ADCCapB = 0x80,
        FRun0 = 0x100,
        FRun1 = 0x200,
        TriggerA = 0x400,
        CaptureStartB = 0x800,
        CaptureStartF = 0x1000,
        CaptureEndA = 0x2000,
        CaptureEndB = 0x4000,
        CaptureEndF = 0x8000,
        Count1 = 0x10000,
        Count2 = 0x20000,
        ControlStreamError = 0x40000,
        ControlStreamReady = 0x80000,

        // Baseband and other receivers.
        readAllDone = 0x1,
        triggerTimeout = 0x2,
        TaskIsDone = 0x4,
        BlockDone = 0x8,
        IandQMeasurementComplete = 0x10,
        DigitizerMeasurementComplete = 0x20
    }
}

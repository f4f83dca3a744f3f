// Stand-in for the I/Q pairs library's hardbop request (outside HADS): the client's tables of the
// receiver's state. CurrentStateTable is filled with the settings as they are, NewStateTable holds
// the settings the client wants changed (key: FeldsparHardbopContext string form, value: the
// setting), and DoApply asks for the changes to be sent to the hardware at once. The client
// subscribes to the steps of an acquisition it wants to act at; the generator raises each step it
// reaches (OnHardbopEvent) to the client's handler, which may fill NewStateTable, ask for register
// reads and writes, hand a buffer for captured data, and ask to be called again.
using System.Collections;
using System.Collections.Generic;

namespace Agilent.SAPhysics.IQPairs
{
    public class FeldsparHardbopControl
    {
        private readonly Hashtable m_CurrentStateTable = new Hashtable();
        private readonly Hashtable m_NewStateTable = new Hashtable();

        public FeldsparHardbopControl()
        {
            DoApply = true;
        }

        public Hashtable CurrentStateTable
        {
            get { return m_CurrentStateTable; }
        }

        public Hashtable NewStateTable
        {
            get { return m_NewStateTable; }
        }

        public bool DoApply { get; set; }

        public void ClearCurrentState()
        {
            m_CurrentStateTable.Clear();
        }

        public void ClearNewState()
        {
            m_NewStateTable.Clear();
        }

        /// <summary>The steps of an acquisition a client can act at, in the order they come.</summary>
        public enum HardbopEventType
        {
            Start,
            BeforeAnything,
            BeforeFrequencyTrackingMode,
            AfterFrequencyTrackingMode,
            BeforeReceiverStart,
            AfterTriggerArmed,
            AfterTriggerVerified,
            DataReceived,
            DataValid,
            BeforeTransferData,
            AfterAcquisitionStopped,
            AfterAllDone,
            AfterDataProcessed,
            Stop
        }

        /// <summary>A receiver register to read (RegisterWrite false: Value is filled) or write.</summary>
        public struct RegisterAddressValueSpec
        {
            public bool RegisterWrite;
            public uint Address;
            public int Value;
        }

        public delegate void HardbopEventHandler(FeldsparHardbopControl control, HardbopEventType step);

        private readonly HashSet<HardbopEventType> m_Subscribed = new HashSet<HardbopEventType>();

        /// <summary>Called at each subscribed step the generator reaches.</summary>
        public event HardbopEventHandler HardbopEvent;

        public void Subscribe(HardbopEventType step)
        {
            m_Subscribed.Add(step);
        }

        public bool IsSubscribed(HardbopEventType step)
        {
            return m_Subscribed.Contains(step);
        }

        /// <summary>Hands the step to the client; CallAgain is cleared first, so the client sets it to be called once more.</summary>
        public void OnHardbopEvent(HardbopEventType step)
        {
            CallAgain = false;
            if (HardbopEvent != null)
            {
                HardbopEvent(this, step);
            }
        }

        /// <summary>Set by the client to be called again at the same step.</summary>
        public bool CallAgain { get; set; }

        /// <summary>RegisterAddressValueSpec entries to read before and write after each call; null for none.</summary>
        public ArrayList RegisterReadWriteAddressValuePairs { get; set; }

        /// <summary>Buffer of interleaved I/Q values the captured data is read into before the data is transferred; null for none.</summary>
        public double[] DataBuffer { get; set; }

        /// <summary>Receiver channel the data is read from.</summary>
        public int ReadChannel { get; set; }
    }
}

using System;
using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
    public class ReceiverDiagnostics : LogicalMeasHW
    {
        #region Construction and data members
        public ManagedEepromLatch JTAGioPort;

        /// <summary>
        /// Enable reference to a controller.
        /// </summary>
        protected ILBControl m_BusCtrl;

        /// <summary>
        /// CTOR
        /// </summary>
        public ReceiverDiagnostics() { m_BusCtrl = null; }

        /// <summary>
        /// Gets the revision of the control code protocol provided by an IQ source.  An IQ source might not actually provide 
        /// this protocol if it doesn't have a supporting API or (the actual dependency) firmware program revision.
        /// </summary>
        public override UInt16 ControlCodeVersion
        {
            get
            {
                UInt16 ctrlCodeVer = 0;
                // Reports 0 when no receiver API or version latch is bound.
                if ((m_ReceiverApi != null) && (m_ReceiverApi.VersionLatch != null) && (m_ReceiverApi.VersionLatch.Bound))
                {
                    m_ReceiverApi.VersionLatch.Get(ref ctrlCodeVer);
                }
                return ctrlCodeVer;
            }
        }

        protected enum ProgSupport : int
        {
            /// <summary>
            /// Zero is the lowest ProgramableControlCode counted as programmable by IsProgramable.
            /// </summary>
            FirstProgramableVersion = 0,
        };

        private ReceiverApiWrapper m_ReceiverApi;
        #endregion
        #region LogicalMeasHW Overrides

        /// <summary>
        /// First phase of initialization.
        /// </summary>
        /// <param name="hwMgr">The hardware manager.</param>
        public override void Bind( HardwareManager hwMgr )
        {
            JTAGioPort.Bind(hwMgr);
            // m_BusCtrl stays null if no controller of type ILBControl exists for this suffix, and
            // IsProgramable then reports false.
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;
        }
             
        /// <summary>
        /// Second phase of initialization.
        /// </summary>
        public override void Init() {
            // m_sync ends as false; the true write is immediately overwritten.
            m_sync = true;
            m_sync = false;
        }

   
        /// <summary>
        /// Tests to see if the hardware supports programing of its PLD.
        /// </summary>
        /// <returns>True if this instance of the hardware simulation engine (or an actual hardware) support PLD program download.</returns>
        public override bool IsProgramable()
        {
            bool isProgramable = false;
            if (m_BusCtrl != null)
            {
                isProgramable = m_BusCtrl.JTAGcapable() && JTAGioPort.Bound && (ProgramableControlCode >= 0);
            }

            return isProgramable;
        }

        /// <summary>
        /// Takes a programing file and hopefully updates a PLD associated with the receiver.
        /// </summary>
        /// <param name="srcFile">The path to the PLD programming file.</param>
        public override void UpdateAssembly(string srcFile)
        {
            if (IsProgramable())
            {
                // Only JTAG-capable hardware with a bound JTAG port is updated directly; anything
                // else falls back to the base implementation.
                m_BusCtrl.AssemblyUpdate(srcFile, JTAGioPort);
            }
            else
            {
                base.UpdateAssembly(srcFile);
            }
        }
        #endregion
    }
}

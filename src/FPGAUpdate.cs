/*
 * Serves as the base for programming a board's logic device through the bus controller's JTAG
 * support. Bind binds whichever latches are present and looks up the controller by this object's
 * suffix. Init marks the device programmable only when that controller is JTAG capable and the
 * JTAG port is bound. UpdateAssembly sends the file through the controller when programmable and
 * otherwise defers to the base class.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public class FPGAUpdate : LogicalMeasHW
    {
        ///////////////////////////////////////////
        // Hardware Allocation
        ///////////////////////////////////////////
        public ManagedEepromLatch m_JTAGPort;
        public ManagedLatch m_FPGAVersion;
        public string AssemblyName;
        public string AssemblyIdentifier;
        public FPGAUpdate()
        {
            m_BusCtrl = null;
            m_IsProgramable = false;
        }
        public override UInt16 ControlCodeVersion
        {
            get
            {
                // Returns 0 when the version latch is missing or unbound.
                UInt16 version = 0;
                if ((null != m_FPGAVersion) && (m_FPGAVersion.Bound))
                {
                    m_FPGAVersion.Get(ref version);
                }
                return version;
            }
        }
        public override void Bind(HardwareManager hardwareManager)
        {
            if (null != m_JTAGPort)
            {
                m_JTAGPort.Bind(hardwareManager);
            }
            if (null != m_FPGAVersion)
            {
                m_FPGAVersion.Bind(hardwareManager);
            }
            m_BusCtrl = hardwareManager.GetIlbController(Suffix) as ILBControl;
        }

        public override void Init()
        {
            // Without a controller or a port, the flag keeps the false value set in the
            // constructor, so UpdateAssembly defers to the base class.
            if (null != m_BusCtrl && null != m_JTAGPort)
            {
                m_IsProgramable = m_BusCtrl.JTAGcapable() && m_JTAGPort.Bound;
            }
        }

        public override bool IsProgramable()
        {
            return m_IsProgramable;
        }

        public override void UpdateAssembly(string sourceFile)
        {
            if (m_IsProgramable)
            {
                m_BusCtrl.AssemblyUpdate(sourceFile, m_JTAGPort);
            }
            else
            {
                base.UpdateAssembly(sourceFile);
            }
        }
        protected bool m_IsProgramable;
        protected ILBControl m_BusCtrl;
    }
}

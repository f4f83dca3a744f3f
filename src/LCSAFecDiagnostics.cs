/*
 * Reports the front-end FPGA version and loads new firmware into the assembly over JTAG when the
 * bus controller and JTAG port allow it, otherwise handing the update to the base class. Bind must
 * run before IsProgramable or UpdateAssembly, since it binds both latches and fetches the bus
 * controller by this object's Suffix.
 */
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.BusControllers;
using Agilent.Physics.DataTypes;

namespace HADS
{
	/// <summary>
	///  Logical Hardware for SpecAn LCFEC Diagnostics
	/// </summary>
    public class LCSAFecDiagnostics : LogicalMeasHW
    {
        public ManagedLatch LCFecFPGAVersion;
        public ManagedEepromLatch LCFecJTAGioPort;

        protected ILBControl m_BusCtrl;

        public LCSAFecDiagnostics()
        {
        }

        /// <summary>
        /// Returns 0 when the version latch is missing or unbound, so callers can read it before
        /// Bind without an exception.
        /// </summary>
        public override ushort ControlCodeVersion
        {
            get
            {
                ushort version = 0;

                if (LCFecFPGAVersion != null && LCFecFPGAVersion.Bound)
                {
                    this.LCFecFPGAVersion.Get(ref version);
                }
                return version;
            }
        }
        public override void Bind(HardwareManager hdwMgr)
        {
            LCFecFPGAVersion.Bind(hdwMgr);
            LCFecJTAGioPort.Bind(hdwMgr);

            m_BusCtrl = hdwMgr.GetIlbController(Suffix) as ILBControl;
        }

        public override void Init()
        {
        }

        /// <summary>
        /// Both conditions are needed: a JTAG-capable controller alone cannot program without the
        /// bound port latch that AssemblyUpdate is given.
        /// </summary>
        public override bool IsProgramable()
        {
            return m_BusCtrl.JTAGcapable() && LCFecJTAGioPort.Bound;
        }

        public override void UpdateAssembly(string srcFile)
        {
            if (IsProgramable())
            {
                m_BusCtrl.AssemblyUpdate(srcFile, LCFecJTAGioPort);
            }
            else
            {
                base.UpdateAssembly(srcFile);
            }
        }
    }
}

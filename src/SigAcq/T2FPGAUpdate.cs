/*
 * Reads the control code version of the FPGA from the Toronado digital interface found at bind
 * time.
 */
namespace HADS.SigAcq
{
    using System;
    using Agilent.Physics;
    using Agilent.Physics.Tools;
    using Agilent.Physics.SignalAcquisitionHardware;

    public class T2FPGAUpdate : FPGAUpdate
    {
        private ToronadoDigitalIf m_DigitalIf;
        public override ushort ControlCodeVersion
        {
            get
            {
                ushort ver = 0;            
                // If no digital interface was found, the version reads as 0.
                if (m_DigitalIf != null)
                {
                    ver = m_DigitalIf.ControlCodeVersion;
                }
                return (ver);
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {			
            // Any exception from the base binding is swallowed. The finally block still looks up
            // the digital interface, so ControlCodeVersion can work even when the base bind fails.
            try
            {
				base.Bind(hwMgr);
            }
            catch (Exception) {}
			finally
			{
                m_DigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
			}
        }

    }
}

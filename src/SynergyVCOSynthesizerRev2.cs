/*
 * Rev2 synergy VCO synthesizer that adds a fixed lock-angle DAC setting on top of the base
 * synthesizer; Bind must run before Init, since Init writes through the latch that Bind attaches.
 */
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class SynergyVCOSynthesizerRev2 : SynergyVCOSynthesizer
    {
        protected const uint m_SynergyVCOLockAngleDacValue = 0x265;
        public ManagedLatch LockAngleDacLatch;

        public override void Init()
        {
            base.Init();

            VCOLiteBaseSynthesizer.LockAngleControl lockAngleReg = new VCOLiteBaseSynthesizer.LockAngleControl();
            lockAngleReg.DacValue = (ushort)m_SynergyVCOLockAngleDacValue;
            lockAngleReg.PowerDownMode = 0;
            // The register's LatchValue carries the constant DAC value with power-down mode 0 as
            // one latch word.
            LockAngleDacLatch.Set(lockAngleReg.LatchValue);
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            LockAngleDacLatch.Bind(hwMgr);
        }
    }
}

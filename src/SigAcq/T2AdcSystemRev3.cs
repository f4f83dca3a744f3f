/*
 * Extends T2 ADC initialization so that, with control code version 0x53 or later, interrupts are
 * armed right away from the current status.
 */
namespace HADS.SigAcq
{
    using Agilent.Physics;

    public class T2AdcSystemRev3 : T2AdcSystem
    {
        public override void Init()
        {
            base.Init();
            if (this.ControlCodeVersion >= 0x53)
            {
                ushort status = 0;
                this.InterruptsStatusLatch.Get(ref status);
                this.ArmInterrupts(status);
            }
        }
    }
}

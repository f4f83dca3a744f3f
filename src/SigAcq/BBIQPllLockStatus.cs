namespace HADS.SigAcq
{
    /// <summary>
    /// Lock status latches of the baseband I/Q receiver's LVDS PLLs: the Feldspar LVDS PLL and the
    /// receiver FPGA's LVDS PLL each read 1 while locked. Either latch may be left out of the
    /// hardware description; the receiver then waits for a lock it never sees.
    /// </summary>
    public class BBIQPllLockStatus : LogicalMeasHW
    {
        public ManagedLatch FeldsparLvdsPllLockStatus;
        public ManagedLatch FpgaLvdsPllLockStatus;

        public override void Bind(HardwareManager hwMgr)
        {
            if (FeldsparLvdsPllLockStatus != null)
                FeldsparLvdsPllLockStatus.Bind(hwMgr);
            if (FpgaLvdsPllLockStatus != null)
                FpgaLvdsPllLockStatus.Bind(hwMgr);
        }
    }
}

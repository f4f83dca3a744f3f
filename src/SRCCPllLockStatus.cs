namespace HADS
{
    /// <summary>
    /// Lock status of the source control card's PLLs: one bit per PLL in the status latch, set
    /// while that PLL is locked; LockedMask names the bits of the PLLs fitted.
    /// </summary>
    public class SRCCPllLockStatus : LogicalMeasHW
    {
        public ManagedLatch LockStatusLatch;
        public uint LockedMask = 0x1;

        public override void Bind(HardwareManager hwMgr)
        {
            LockStatusLatch.Bind(hwMgr);
        }

        /// <summary>True when any fitted PLL reports no lock.</summary>
        public bool AnyUnlocked
        {
            get
            {
                uint status = 0;
                LockStatusLatch.Get(ref status);
                return (status & LockedMask) != LockedMask;
            }
        }
    }
}

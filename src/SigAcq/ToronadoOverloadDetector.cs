namespace HADS.SigAcq
{
    /// <summary>
    /// Overload detector of the digital IF board. On top of the interrupt handling of
    /// OverloadDetector it masks the detector in hardware: OverloadMaskDelay is the count of 30 MHz
    /// samples masked at the start of a sweep (discarded buckets and filter delays), and
    /// OverloadRemaskDelay the count masked again at its end.
    /// </summary>
    public class ToronadoOverloadDetector : OverloadDetector
    {
        public ManagedLatch ml_OverloadMaskDelay;
        public ManagedLatch ml_OverloadRemaskDelay;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ml_OverloadMaskDelay.Bind(hwMgr);
            ml_OverloadRemaskDelay.Bind(hwMgr);
        }

        public override int OverloadMaskDelay
        {
            get
            {
                int delay = 0;
                ml_OverloadMaskDelay.Get(ref delay);
                return delay;
            }
            set { ml_OverloadMaskDelay.Set(value); }
        }

        public override ulong OverloadRemaskDelay
        {
            get
            {
                ulong delay = 0;
                ml_OverloadRemaskDelay.Get(ref delay);
                return delay;
            }
            set { ml_OverloadRemaskDelay.Set(value); }
        }
    }
}

namespace HADS.SigAcq
{
    /// <summary>
    /// Point trigger to an external source (tracking generator) that steps through a list of
    /// points. When the source has no hardware trigger, the bucket generator steps it from
    /// software: each PointTriggerSource pulses the trigger line once.
    /// </summary>
    public class ExtSourceControl : LogicalMeasHW
    {
        public ManagedLatch ml_PointTrigger;

        public override void Bind(HardwareManager hwMgr)
        {
            ml_PointTrigger.Bind(hwMgr);
        }

        /// <summary>Steps the source to its next point: the trigger line goes 1, then back to 0.</summary>
        public void PointTriggerSource()
        {
            ml_PointTrigger.Set(1);
            ml_PointTrigger.Set(0);
        }
    }
}

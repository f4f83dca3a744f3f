namespace HADS
{
    /// <summary>
    /// The tracking generator's check feature, looked up by name when the tracking generator binds.
    /// It holds no hardware of its own.
    /// </summary>
    public class TrackingGeneratorCheck : LogicalMeasHW
    {
        public override void Bind(HardwareManager hwMgr)
        {
        }
    }
}

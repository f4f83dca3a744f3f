namespace HADS
{
    /// <summary>
    /// Analog section of the source control card; the source wrapper holds it by name and the
    /// section needs no setting of its own.
    /// </summary>
    public class SRCCAnalog : LogicalMeasHW
    {
        public override void Bind(HardwareManager hwMgr)
        {
        }
    }
}

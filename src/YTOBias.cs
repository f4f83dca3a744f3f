namespace HADS
{
    /// <summary>
    /// Class only meant to have a calfile associated with the bias. The value of the bias is set
    /// by the Revxx implementations in inherited classes. The cal file is set by the class
    /// and hardware shoep.cs/HWMgr_1.cs using the Agilent.Physics.HADSUtility class.
    /// </summary>
    public class YTOBias : LogicalMeasHW
    {
        /// <summary>
        /// Nothing to do.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
        }
    }
}

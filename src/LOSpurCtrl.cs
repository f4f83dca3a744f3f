namespace HADS
{
    /// <summary>
    /// Simple class to control spurs and IFBWs based on the path of the instrument.
    /// </summary>
    public class LOSpurCtrl
    {
        /// <summary>
        /// MLIFfilter
        /// </summary>
        public int MLIFfilter;
        /// <summary>
        /// MLLockAngle
        /// </summary>
        public int MLLockAngle;
        /// <summary>
        /// OLLockAngle
        /// </summary>
        public int OLLockAngle;
        /// <summary>
        /// MLPhaseDetGainDLN
        /// </summary>
        public int MLPhaseDetGainDLN;
        /// <summary>
        /// MLPhaseDetGainDLW
        /// </summary>
        public int MLPhaseDetGainDLW;
    }
}

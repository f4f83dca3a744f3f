namespace HADS
{
    /// <summary>
    /// Front end of the low-cost analyzers. Like FrontEnd, its routes are plain state for
    /// subclasses to drive; it adds the choice between the RF input and the calibrator input.
    /// </summary>
    public class SAFrontEndLite : FrontEnd
    {
        public enum FETGCalSelectEnum
        {
            RFInput,
            CalInput
        }

        protected FETGCalSelectEnum m_CalInputRoute = FETGCalSelectEnum.RFInput;

        public virtual FETGCalSelectEnum CalInputRoute
        {
            get { return m_CalInputRoute; }
            set { m_CalInputRoute = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
        }
    }
}

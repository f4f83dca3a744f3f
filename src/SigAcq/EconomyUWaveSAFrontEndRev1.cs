namespace HADS.SigAcq
{
    /// <summary>
    /// Front end of the economy microwave analyzer, first revision. For the fast IF alignments it
    /// puts the calibrator on the RF path and afterwards gives the path back to the RF input; the
    /// band and preamp routes are the front end's own.
    /// </summary>
    public class EconomyUWaveSAFrontEndRev1 : SAFrontEndLite
    {
        public EconomyUWaveSAFrontEndRev1()
            : base()
        {
        }

        public void EnableCalibratorForFastAlign()
        {
            CalInputRoute = FETGCalSelectEnum.CalInput;
        }

        public void DisableCalibratorForFastAlign()
        {
            CalInputRoute = FETGCalSelectEnum.RFInput;
        }
    }
}

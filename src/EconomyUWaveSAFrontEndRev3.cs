using HADS.SigAcq;

namespace HADS
{
    /// <summary>
    /// Front end of the economy microwave analyzer, third revision. For the AIF flatness phase of
    /// the alignments the 322 MHz comb calibrator is put on the RF path, and afterwards the path
    /// is given back to the RF input.
    /// </summary>
    public class EconomyUWaveSAFrontEndRev3 : EconomyUWaveSAFrontEndRev1
    {
        public void EnableCalibratorForAifFlatnessPhase()
        {
            CalInputRoute = FETGCalSelectEnum.CalInput;
        }

        public void DisableCalibratorForAifFlatnessPhase()
        {
            CalInputRoute = FETGCalSelectEnum.RFInput;
        }
    }
}

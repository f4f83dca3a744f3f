namespace HADS.SigAcq
{
    /// <summary>
    /// Switch that puts the internal calibrator on the RF input: Closed routes the calibrator in,
    /// Opened gives the input back to the user's signal. The alignments that measure with the
    /// calibrator save its position, close it, and put the saved position back.
    /// </summary>
    public class RFCalInputSwitch : BasicSwitch
    {
        public RFCalInputSwitch()
            : base()
        {
        }
    }
}

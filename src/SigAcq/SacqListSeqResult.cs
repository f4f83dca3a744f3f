namespace HADS
{
    namespace SigAcq
    {
        /// <summary>
        /// Results of a list-sequencer run, handed to the acquisition delegates.
        /// </summary>
        public class SacqListSeqResult
        {
        }
    }
}

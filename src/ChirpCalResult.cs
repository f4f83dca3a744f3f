namespace HADS {
    /// <summary>  
    /// Describes chrip cal sweep results.  
    /// </summary> 
    public class ChirpCalResult {
        #region inner enum type definition

        /// <summary>
        /// Defines the cal type
        /// </summary>
        public enum CalResultType {
            /// <summary>
            /// Chirp only cal
            /// </summary>
            ChirpCal,
            /// <summary>
            /// Dual chirp cal
            /// </summary>
            DualChirpCal
        }
        #endregion inner enum type definition

        /// <summary>
        /// Only one of the two result fields is set, depending on the constructor used. The other
        /// stays null, so check ResultType before reading either.
        /// </summary>
        private Agilent.CommonBaseband.HWControl.StepCalComplexResult m_ChirpResult;
        private Agilent.CommonBaseband.DspLib.Complex[] m_DualChirpRawResult;
        private CalResultType m_ResultType;

        /// <summary>
        /// Gets teh chirp cal information from the IF sweep
        /// </summary>
        public Agilent.CommonBaseband.HWControl.StepCalComplexResult ChirpResult {
            get { return m_ChirpResult; }
        }

        /// <summary>
        /// Gets the raw complex data returned from chirpcal assuming its the dual chirpcal result
        /// </summary>
        public Agilent.CommonBaseband.DspLib.Complex[] DualChirpRawResult {
            get { return m_DualChirpRawResult; }
        }

        /// <summary>
        /// Gets the type of chirp cal result
        /// </summary>
        public CalResultType ResultType {
            get { return m_ResultType; }
        }

        /// <summary>
        /// For the combined chirpcal and if cal sweeps 
        /// </summary>
        /// <param name="resultIn">  the results of the sweep </param>
        public ChirpCalResult(Agilent.CommonBaseband.HWControl.StepCalComplexResult resultIn) {
            // The result object is stored as passed, without a null check.
            m_ChirpResult = resultIn;
            m_ResultType = ChirpCalResult.CalResultType.ChirpCal;
        }

        /// <summary>
        /// For the combined dual chirp cal sweep will return an array of complex data
        /// </summary>
        /// <param name="resultIn"> the results of the sweep  </param>
        public ChirpCalResult(Agilent.CommonBaseband.DspLib.Complex[] resultIn) {
            // The array reference is stored as is, so later changes by the caller show through
            // DualChirpRawResult.
            m_DualChirpRawResult = resultIn;
            m_ResultType = ChirpCalResult.CalResultType.DualChirpCal;
        }
    }
}

namespace HADS
{
    public interface IBasicSweep
    {
        void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets);
        void Tune (double centerFrequency);
    }
    public interface IFracN
    {
        SweepConfig SweepConfig { get; set; }
        FracNSweepInfo[] FracNSweeps { get; }
        FracNrole Role { get; }
        /// <summary>
        /// DitherRun, Step, PreScaler and DeltaPhase are write-only, so implementers keep their own
        /// copy if a value is needed later.
        /// </summary>
        int DitherRun { set; }
        NFInfo Step { set; }
        void DoStep();
        int PreScaler { set; }
        int DeltaPhase { set; }
        /// <summary>
        /// A Role left at its default value reads as Uninitialized, since that member is 0.
        /// </summary>
        void InitForRole(FracNrole role, double InitialStartFreq, double InitialRefFreq);
        void InitializeFullSweep(FracNSweepInfo[] sweepInfo);
        int SetSegment(int segNum);
        void SetupSweep(FracNSweepInfo sweepInfo);

        /// <summary>
        /// This function executes a power up init of the Frac-N.  It must come up with an 
        /// accumulator reset and the step gear executed, and then the accumulator strobe 
        /// set back to HIGH.
        /// </summary>
        void PowerUpInit(double InitialStartFreq, double InitialRefFreq);

        /// <summary>
        /// Every hand executed accumulator strobe passing through 0 Hz is a complete circle rotation,
        /// so it is treated as sampling to keep it linear.
        /// </summary>
        void StrobePhaseAccumulator();
    }
}

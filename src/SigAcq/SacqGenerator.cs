using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Base of the signal acquisition generators. The host drives an acquisition through these
    /// steps in order: SupportedAcquisition, PreviewSetupData or EarlyConfigure, LateConfigure,
    /// PreAlign, SetupTrigger, ArmTrigger, VerifyTrigger, AutoRetrieval, PostAcquire, DoneWithHw
    /// and FinalPostProcess; repeated acquisitions use NextConfigure, ArmNextTrigger,
    /// VerifyNextTrigger, WaitForAcquisitionComplete and StopLastAcquisition. The defaults here
    /// support no request and do nothing; each generator overrides the steps it needs.
    /// </summary>
    public abstract class SacqGenerator : LogicalMeasHW
    {
        public SacqGenerator()
        {
        }

        /// <summary>The base binds nothing.</summary>
        public override void Bind(HardwareManager hwMgr)
        {
        }

        public virtual bool ValidHardware
        {
            get { return true; }
        }

        public virtual SacqBaseConfig CurrentConfig
        {
            get { return null; }
        }

        public virtual SacqBaseResult CurrentResult
        {
            get { return null; }
        }

        public virtual bool SupportedAcquisition(SacqBaseConfig config)
        {
            return false;
        }

        public virtual bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            return true;
        }

        public virtual bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            return true;
        }

        public virtual bool NextConfigure(SacqBaseConfig config, SacqBaseResult result, int loopCount)
        {
            return true;
        }

        public virtual bool LateConfigure(AbortHandler abortHandler)
        {
            return true;
        }

        public virtual bool PreAlign(AbortHandler abortHandler)
        {
            return true;
        }

        public virtual SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE ArmNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE WaitForAcquisitionComplete(AbortHandler abortHandler, int loopCount)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE StopLastAcquisition(AbortHandler abortHandler, int loopCount)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual bool AutoRetrieval(AbortHandler abortHandler)
        {
            return true;
        }

        public virtual bool PostAcquire()
        {
            return true;
        }

        public virtual bool DoneWithHw()
        {
            return true;
        }

        public virtual bool FinalPostProcess()
        {
            return true;
        }
    }
}

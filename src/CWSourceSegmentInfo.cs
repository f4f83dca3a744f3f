using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// A requested CW source state: the step to play, the output path, the ALC and op-stage
    /// attenuator settings, IQ values that override the stored calibration when their Bypass flag
    /// is set, and the external switch box (RFIO8) ports with their amplitude corrections in dB.
    /// </summary>
    public class CWSourceSegmentInfo
    {
        public TimeStepData RequestedSourceStep = new TimeStepData();
        public CRFSourceRFIO RFPath = CRFSourceRFIO.RFOUT_ONLY;

        public bool ALCOpenLoop;
        public bool LowNoiseMode;
        /// <summary>Requested op-stage attenuation in dB; -1 is RF off, -2 picks it from the latch table.</summary>
        public int TargetOpStageAttenuation;
        /// <summary>Op-stage attenuation in dB that the calibration chose.</summary>
        public int ActualOpStageAttenuation;

        public bool BypassStoredPlatformRms;
        public double PlatformRms = 1.0;
        public bool BypassStoredIQImbalance;
        public double IQImbalance;
        public bool BypassStoredIQRmsTarget;
        public double IQRmsTarget;

        public bool UseExternalSwitchBox;
        public bool[] ExternalTxOutOn;
        public double[] ExternalTxAmpCorrection;
        /// <summary>Receive port in use next to the transmit ports; INVALID for none.</summary>
        public ExternalSignalInput ExternalInputHint = ExternalSignalInput.INVALID;

        /// <summary>Amplitude correction of the port in dB; 0 when none is given for it.</summary>
        public double GetExternalTxAmpCorrection(int port)
        {
            if (ExternalTxAmpCorrection == null || port < 0 || port >= ExternalTxAmpCorrection.Length)
                return 0.0;
            return ExternalTxAmpCorrection[port];
        }
    }
}

using System;

namespace HADS
{
    /// <summary>
    /// The source settings computed for one requested state: attenuators and ALC DACs, IQ gains,
    /// offsets and imbalance, and the external switch box (RFIO8) ports with their attenuator
    /// steps.
    /// </summary>
    public class CRFSCalibrationResult
    {
        public const int NumExternalTxPorts = 8;

        // Request the result was computed for
        public double Frequency;
        public double UserAmplitude;
        public double CompensatedAmplitude;
        public bool LowNoiseMode;
        public bool AlcOpenLoop;
        public double IQDacRms;
        public float iqRuntimeScaling;

        // Output attenuators
        public int OutputAttenuator;
        public int ActualOpStageAttenuation;
        public int AT1Attenuator;
        public int AT2Attenuator;
        public int AT3Attenuator;
        public int TOPSInputAttenuator;
        public int TOPSOutputAttenuator;

        // ALC loop DACs
        public int ALCRefDac;
        public int ALCModOffsetDac;
        public int ALCModBiasDac;
        public int ALCLogOffsetDac;
        public int ALCBulkRefDac;
        public int ALCDetOffsetDac;
        public int ALCTempCompDac;
        public int ALCDetBW;

        // IQ modulator
        public int VBLODac;
        public int QuadDac;
        public int PrelevelRefDac;
        public int iqIOffset;
        public int iqQOffset;
        public float iqIGainImb;
        public float iqQGainImb;
        public float iqRmsTarget;
        public int iqIGain;
        public int iqQGain;
        public double feldsparIGain;
        public double feldsparQGain;

        // External switch box
        public bool[] ExternalTxOutOn = new bool[NumExternalTxPorts];
        public int[] ExternalTxAttenStep = new int[NumExternalTxPorts];
        public bool ExternalTxLowPowerPath;
        public bool UseExternalGpsOut;

        public bool IsValid;
        public DateTime TimeStamp;
        public DateTime LastAccess;

        /// <summary>
        /// Starts the switch box settings from the request: the ports it turns on (none without a
        /// switch box), every attenuator at its largest step, the normal power path.
        /// </summary>
        public void SetExternalSwitchDefault(CWSourceSegmentInfo requestedState)
        {
            for (int port = 0; port < NumExternalTxPorts; port++)
            {
                bool[] on = requestedState.ExternalTxOutOn;
                ExternalTxOutOn[port] = requestedState.UseExternalSwitchBox && on != null && port < on.Length && on[port];
                ExternalTxAttenStep[port] = RFIO8CalData.MAX_TX_ATTEN_STEP;
            }
            ExternalTxLowPowerPath = false;
            UseExternalGpsOut = false;
        }
    }
}

using Agilent.Physics;
using Agilent.SAPhysics.ExternalMixing;

namespace HADS
{
    /// <summary>
    /// The front-end route a measurement asks for: signal input and coupling, attenuators and
    /// bypasses, IF mux input and aux IF output, the IF path, and the RF I/O and external switch
    /// box settings. It carries settings only; the front-end signal routes apply them.
    /// </summary>
    public class FESignalRouteConfig
    {
        public SignalInput SignalInput { get; set; }
        public bool DCCoupled { get; set; }

        public double MechAttenSetting { get; set; }
        public bool MechanicalAttenBypass { get; set; }
        public double FrontEndAttenSetting { get; set; }
        public bool EAtten { get; set; }
        public double EAttenSetting { get; set; }
        public bool LowBandSwitchBypass { get; set; }
        public bool Route500MHzFilter { get; set; }

        /// <summary>With automatic front-end gain the gain scheduler sets the attenuation per sweep.</summary>
        public bool AutoFEGainEnabled { get; set; }
        public double AutoFEGain { get; set; }

        public IFTypes IFType { get; set; }
        public IFPathSelection IFPathSelection { get; set; }
        public IFMuxInput IFMuxInput { get; set; }
        public AuxIFOutType AuxIFOutType { get; set; }

        /// <summary>Frequency (Hz) of the arbitrary IF on the aux IF output.</summary>
        public double ArbIFOutFreq { get; set; }

        public MixerSetup ExternalMixerSetup { get; set; }

        /// <summary>Sequenced RF I/O inputs and outputs, used when SequencedInput/SequencedOutput is set.</summary>
        public bool SequencedInput { get; set; }
        public SignalInput[] RfioSignalInputs { get; set; }
        public bool SequencedOutput { get; set; }
        public CRFSourceRFIO[] RfioSignalOutputs { get; set; }

        /// <summary>External switch box: its receive inputs and preamp states, the first being the direct setting.</summary>
        public bool UseExternalSwitchBox { get; set; }
        public ExternalSignalInput[] ExternalRxInSwitch { get; set; }
        public bool[] ExternalRxPreampOn { get; set; }
        public bool ExternalSwitchBoxSequenced { get; set; }
    }
}

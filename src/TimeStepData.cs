using HADS.SigGen;

namespace HADS
{
    /// <summary>
    /// One step of the source: the tone (frequency in Hz, amplitude in dBm), the waveform it plays
    /// with that waveform's RMS and runtime scaling (percent), and its trigger settings.
    /// </summary>
    public class TimeStepData
    {
        public double Frequency;
        public double Amplitude;

        public CRFSWaveformType WaveformType = CRFSWaveformType.ContinuousWaveMode;
        /// <summary>Waveform id; empty when no waveform plays.</summary>
        public string ID = "";
        public double RMS = 1.0;
        /// <summary>Runtime scaling in percent, 0 to 100.</summary>
        public double RuntimeScaling = 100.0;

        public CRFSTriggerSource TriggerSource = CRFSTriggerSource.Free;
        public CRFSTriggerOutput TriggerOut = CRFSTriggerOutput.None;
        public CRFSTriggerOutSelection TriggerOutSelection = CRFSTriggerOutSelection.Sequence;
        /// <summary>Data mark (1 to 4) routed to the trigger output; 0 for none.</summary>
        public byte UserDefinedDataMarkRouting;
        /// <summary>Bit n-1 set makes data mark n active high.</summary>
        public short MarkerPolarity;
    }
}

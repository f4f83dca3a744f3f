// Stand-in for the framework's monitor of the USB external-mixer LO module (outside framework, not
// part of HADS; a USB device): a plain simulated device. Nothing is plugged in, so no state or
// LO-lost event is raised; the attenuator keeps what is written and the detector gives back the
// voltage held in its register. The mixer's own correction tables are empty (0 dB).
using System;

namespace Agilent.Physics
{
    public class ExternalMixerUSB
    {
        public enum ExternalMixerState
        {
            EXT_MXR_USB_DIS_CONNECTED,
            EXT_MXR_USB_CONNECTED
        }

        private static readonly ExternalMixerUSB m_Instance = new ExternalMixerUSB();

        public static ExternalMixerUSB Instance
        {
            get { return m_Instance; }
        }

#pragma warning disable 67 // raised only by a plugged-in module
        public event EventHandler<ExternalMixerState> StateChangedEvent;
        public event EventHandler<uint> LOLostEvent;
#pragma warning restore 67

        /// <summary>Detector register of the simulated module, in volts.</summary>
        public double DetectorVoltage { get; set; }

        /// <summary>Last value written to the LO attenuator DAC.</summary>
        public int Attenuator { get; private set; }

        /// <summary>The attenuator DAC has 12 bits, like the LO power DAC.</summary>
        public uint LoAttenDacMax
        {
            get { return 4095; }
        }

        public string Model
        {
            get { return ""; }
        }

        public string Serial
        {
            get { return ""; }
        }

        /// <summary>Starts watching the bus; with nothing plugged in, no event follows.</summary>
        public void initUsbMonitor()
        {
        }

        public void readDetectorVoltage(ref double volts)
        {
            volts = DetectorVoltage;
        }

        public void setAttenuator(int value)
        {
            Attenuator = value;
        }

        /// <summary>Detector change, in volts, that tells an LO is connected.</summary>
        public double LOConnectedThreshold()
        {
            return 0.4;
        }

        /// <summary>Band of the mixer's own tables for a harmonic; one band.</summary>
        public int MixerBandIndex(int harmonic)
        {
            return 0;
        }

        public double RfCorrectionAtFreq(double freq, int harmonic)
        {
            return 0.0;
        }

        public double MixerTempCorrection()
        {
            return 0.0;
        }

        public double IFCorrectionAtIFFreq(double ifFreq)
        {
            return 0.0;
        }
    }
}

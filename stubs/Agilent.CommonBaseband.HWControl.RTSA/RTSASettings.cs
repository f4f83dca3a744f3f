// Stand-in for the receiver API's real-time spectrum settings of a receiver (outside HADS), as a
// plain simulated device: the settings keep what is written. The frequency mask trigger reads the
// amplitude offset (dBm) and centre frequency its mask is drawn against, the first and last of
// the displayed frequency bins, and the points by which successive 1024-point FFTs overlap.
namespace Agilent.CommonBaseband.HWControl.RTSA
{
    public class RTSASettings
    {
        public RTSASettings()
        {
            FMTDisplayedBinsStop = 820;
        }

        /// <summary>Points by which successive FFTs overlap (0 for none).</summary>
        public int OverlapPoints { get; set; }

        /// <summary>Amplitude at the top of the mask trigger's amplitude range, in dBm.</summary>
        public double FMTAmplitudeOffset { get; set; }

        /// <summary>Frequency at the centre of the mask trigger's frequency bins.</summary>
        public double FMTCenterFrequency { get; set; }

        /// <summary>First displayed frequency bin.</summary>
        public int FMTDisplayedBinsStart { get; set; }

        /// <summary>Last displayed frequency bin.</summary>
        public int FMTDisplayedBinsStop { get; set; }
    }
}

// Stand-in for the frequency mask trigger setup the measurement hands to the acquisition (outside
// HADS): the upper and lower masks as lists of (frequency, amplitude in dBm) points, the window of
// the point lists in use (Offset and Size; Size 0 takes every point), where the signal must be
// against the masks to trigger, which masks are in use, and the FFT window (type and length, 1024
// points unless set) the spectrum is taken with.
using HADS.SigAcq;

namespace Agilent.SAPhysics.FrequencyMaskTrigger
{
    public class FrequencyMaskTriggerSetup
    {
        public FrequencyMaskTriggerSetup()
        {
            TriggerCriteria = TriggerCriteriaEnum.IsInside;
            TriggerMask = TriggerMaskEnum.Upper;
            FFTWindowLength = 1024;
        }

        public HADS.FFTWindowType FFTWindow { get; set; }

        public int FFTWindowLength { get; set; }

        public double[] UpperFrequencyPoints { get; set; }

        public double[] UpperAmplitudePoints { get; set; }

        public double[] LowerFrequencyPoints { get; set; }

        public double[] LowerAmplitudePoints { get; set; }

        /// <summary>First point of the point lists in use.</summary>
        public int Offset { get; set; }

        /// <summary>Points in use from Offset on; 0 takes every point.</summary>
        public int Size { get; set; }

        public TriggerCriteriaEnum TriggerCriteria { get; set; }

        public TriggerMaskEnum TriggerMask { get; set; }
    }
}

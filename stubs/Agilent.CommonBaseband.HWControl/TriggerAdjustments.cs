// Stand-in for the receiver API's trigger-delay report (outside HADS): the delays, in receiver
// clocks and samples, that the receiver's trigger path adds. The simulated receiver triggers on the
// sample it is given, so every delay is 0.
namespace Agilent.CommonBaseband.HWControl
{
    public class TriggerAdjustments
    {
        /// <summary>Clocks from the sync trigger to the measurement trigger.</summary>
        public int SyncTrigDelay { get; set; }

        /// <summary>Clocks the ADC data packing adds.</summary>
        public int AdcPackingDelay { get; set; }

        /// <summary>Measurement-trigger delay of channel 0 in input clocks, and its absolute part.</summary>
        public double MeasTrigDelay0 { get; set; }
        public double AbsMeasTrigDelay0 { get; set; }

        /// <summary>Delay of the Feldspar filter chain of channel 0 in input clocks.</summary>
        public double FeldsparDelay0 { get; set; }
    }
}

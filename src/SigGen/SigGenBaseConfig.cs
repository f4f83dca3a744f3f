using System.Collections.Generic;
using Agilent.Physics;

namespace HADS.SigGen
{
    /// <summary>
    /// A signal generator setup: its segments in play order, and which trigger inputs it uses with
    /// the edge it takes them on and the polarity of its trigger output.
    /// </summary>
    public class SigGenBaseConfig
    {
        public List<CWSourceSegmentInfo> SourceSegmentInfoList = new List<CWSourceSegmentInfo>();
        public bool ExtTrigInUsed;
        public bool RcvrTrigInUsed;
        public TriggerSlope TrigInPolarity = TriggerSlope.Positive;
        public TriggerOutPolarity TrigOutPolarity = TriggerOutPolarity.Positive;
    }
}

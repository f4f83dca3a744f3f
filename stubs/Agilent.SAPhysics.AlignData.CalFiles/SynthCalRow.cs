// Stand-in for the alignment-data library's row of a synthesizer internal-factors table (outside
// framework, not part of HADS): how one band of the LO mixes. A field the file leaves out throws
// when read, so readers can fall back to their own default.
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class SynthCalRow
    {
        public int? LOHarmonic;
        public int? VCOHarmonic;
        public int? LOBand;
        public int? VCOBand;
        public int? RFBand;
        public double? MaximumSweepRateSLN;
        public double? MaximumSweepRateSLW;

        public int getLOHarmonic() { return Field(LOHarmonic, "LOHarmonic"); }
        public int getVCOHarmonic() { return Field(VCOHarmonic, "VCOHarmonic"); }
        public int getLOBand() { return Field(LOBand, "LOBand"); }
        public int getVCOBand() { return Field(VCOBand, "VCOBand"); }
        public int getRFBand() { return Field(RFBand, "RFBand"); }
        public double getMaximumSweepRateSLN() { return Field(MaximumSweepRateSLN, "MaximumSweepRateSLN"); }
        public double getMaximumSweepRateSLW() { return Field(MaximumSweepRateSLW, "MaximumSweepRateSLW"); }

        private static T Field<T>(T? value, string name) where T : struct
        {
            if (!value.HasValue)
                throw new InvalidOperationException("SynthCalRow: no " + name);
            return value.Value;
        }
    }
}

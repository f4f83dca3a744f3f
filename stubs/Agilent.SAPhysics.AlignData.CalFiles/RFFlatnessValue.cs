// Stand-in for the alignment-data library's value of an RF flatness entity (outside framework, not
// part of HADS): one entry, at its index from 0, of the entity's frequency/dB pairs.
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class RFFlatnessValue
    {
        public RFFlatnessValue(int index, double value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; private set; }
        public double Value { get; private set; }
    }
}

// Stand-in for the source API's marker mask register field (outside HADS): one word whose bits pick
// the marks that drive a trigger output or a user signal. Sequence, trigger and control marks are
// bits 0-2, the four data marks bits 4-7; Mask is the whole word.
namespace Agilent.CommonBaseband.HWControl
{
    public class SourceMarkMask
    {
        private const int DataMarkShift = 4;
        private const int DataMarkBits = 0xF;

        /// <summary>The whole mask word; 0 selects no mark.</summary>
        public int Mask { get; set; }

        public int SequenceMark
        {
            get { return GetBits(0, 1); }
            set { SetBits(0, 1, value); }
        }

        public int TrigMark
        {
            get { return GetBits(1, 1); }
            set { SetBits(1, 1, value); }
        }

        public int CtrlMark
        {
            get { return GetBits(2, 1); }
            set { SetBits(2, 1, value); }
        }

        /// <summary>One bit per data mark, mark n in bit n-1 of the field.</summary>
        public int DataMark
        {
            get { return GetBits(DataMarkShift, DataMarkBits); }
            set { SetBits(DataMarkShift, DataMarkBits, value); }
        }

        private int GetBits(int shift, int bits)
        {
            return (Mask >> shift) & bits;
        }

        private void SetBits(int shift, int bits, int value)
        {
            Mask = (Mask & ~(bits << shift)) | ((value & bits) << shift);
        }
    }
}

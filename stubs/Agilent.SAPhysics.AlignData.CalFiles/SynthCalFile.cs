// Stand-in for the alignment-data library's synthesizer internal-factors table (outside framework,
// not part of HADS): one row per LO band,
//   <CalFile type="SynthCalFile">
//     <Row index="0" LOHarmonic="1" VCOHarmonic="1" LOBand="0" RFBand="1"/> ...
//   </CalFile>
// (optional fields VCOBand, MaximumSweepRateSLN, MaximumSweepRateSLW).

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class SynthCalFile : RowCalFile<SynthCalRow>
    {
        public delegate void ItemChangedEventHandler(object sender, SynthCalFileChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        /// <summary>Reading an index that is not in the table throws; setting one raises ItemChanged.</summary>
        public SynthCalRow this[int index]
        {
            get { return Lookup(index); }
            set { Store(index, value, true); }
        }

        protected override void OnItemChanged(int index, SynthCalRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new SynthCalFileChangedEventArgs(index, value));
        }
    }
}

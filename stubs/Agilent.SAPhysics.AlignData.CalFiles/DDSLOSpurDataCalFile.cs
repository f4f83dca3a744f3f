// Stand-in for the alignment-data library's DDS spur table (outside framework, not part of HADS):
// one spur per index,
//   <CalFile type="DDSLOSpurDataCalFile">
//     <Row index="0" SpurLoLimitDdsFreq="1.2e9" SpurHiLimitDdsFreq="1.21e9" SpurDdsHarm="3"
//          SpurClkHarm="2" AvoidXOnly="1"/> ...
//   </CalFile>
// A field left out of a row reads 0.

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class DDSLOSpurDataCalFile : RowCalFile<DDSStandardSpurDataCalRow>
    {
        public delegate void ItemChangedEventHandler(object sender, DDSLOSpurDataChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        /// <summary>Reading an index that is not in the table throws; setting one raises ItemChanged.</summary>
        public DDSStandardSpurDataCalRow this[int index]
        {
            get { return Lookup(index); }
            set { Store(index, value, true); }
        }

        protected override void OnItemChanged(int index, DDSStandardSpurDataCalRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new DDSLOSpurDataChangedEventArgs(index, value));
        }
    }
}

// Stand-in for the alignment-data library's table of integers (outside framework, not part of HADS).
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class IntegerCalFile : IndexedCalFile<int>
    {
        public delegate void ItemChangedEventHandler(object sender, IntegerCalFileChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        public int this[int index]
        {
            get { return Lookup(index); }
            set { Store(index, value, true); }
        }

        protected override void OnItemChanged(int index, int value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new IntegerCalFileChangedEventArgs(index, value));
        }
    }
}

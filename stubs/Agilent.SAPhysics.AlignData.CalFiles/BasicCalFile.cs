// Stand-in for the alignment-data library's table of doubles (outside framework, not part of HADS).
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class BasicCalFile : IndexedCalFile<double>
    {
        public delegate void ItemChangedEventHandler(object sender, CalFileChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        /// <summary>Reading an index that is not in the table throws; setting one raises ItemChanged.</summary>
        public double this[int index]
        {
            get { return Lookup(index); }
            set { Store(index, value, true); }
        }

        public double GetValue(int index)
        {
            return Lookup(index);
        }

        public void SetValue(int index, double value, bool notify)
        {
            Store(index, value, notify);
        }

        protected override void OnItemChanged(int index, double value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new CalFileChangedEventArgs(index, value));
        }
    }
}

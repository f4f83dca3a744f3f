// Stand-in for the alignment-data library's table of strings (outside framework, not part of HADS):
// <CalFile type="StringValueCalFile"> <Value index="1">name</Value> ... </CalFile>
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class StringValueCalFile : IndexedCalFile<string>
    {
        public delegate void ItemChangedEventHandler(object sender, StringValueCalFileChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        protected override void OnItemChanged(int index, string value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new StringValueCalFileChangedEventArgs(index, value));
        }
    }
}

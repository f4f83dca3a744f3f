// Stand-in for the alignment-data library's table of doubles (outside framework, not part of HADS).
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class BasicCalFile : IndexedCalFile<double>
    {
        /// <summary>
        /// Table entries the library keeps its tables under: the amplitude-limit tables of the
        /// tracking generator, one per frequency band and attenuator band.
        /// </summary>
        public enum TableEntriesID
        {
            CAL_SA_RF_TG_ATTEN_BAND0_NODE_ID = 0,
            CAL_SA_RF_TG_ATTEN_BAND1_NODE_ID = 1,
            CAL_SA_RF_TG_ATTEN_BAND2_NODE_ID = 2,
            CAL_SA_RF_TG_ATTEN_BAND3_NODE_ID = 3,
            CAL_SA_RF_TG_ATTEN_BAND4_NODE_ID = 4,
            CAL_SA_RF_TG_ATTEN_BAND5_NODE_ID = 5,
            CAL_SA_RF_TG_ATTEN_BAND6_NODE_ID = 6,
            CAL_SA_RF_TG_ATTEN_BAND7_NODE_ID = 7,
            CAL_SA_RF_TG_ATTEN_BAND8_NODE_ID = 8,
            CAL_SA_RF_TG_ATTEN_BAND9_NODE_ID = 9,
            CAL_SA_UW1_TG_ATTEN_BAND0_NODE_ID = 10,
            CAL_SA_UW1_TG_ATTEN_BAND1_NODE_ID = 11,
            CAL_SA_UW1_TG_ATTEN_BAND2_NODE_ID = 12,
            CAL_SA_UW1_TG_ATTEN_BAND3_NODE_ID = 13,
            CAL_SA_UW1_TG_ATTEN_BAND4_NODE_ID = 14,
            CAL_SA_UW1_TG_ATTEN_BAND5_NODE_ID = 15,
            CAL_SA_UW1_TG_ATTEN_BAND6_NODE_ID = 16,
            CAL_SA_UW1_TG_ATTEN_BAND7_NODE_ID = 17,
            CAL_SA_UW1_TG_ATTEN_BAND8_NODE_ID = 18,
            CAL_SA_UW1_TG_ATTEN_BAND9_NODE_ID = 19,
            CAL_SA_UW2_TG_ATTEN_BAND0_NODE_ID = 20,
            CAL_SA_UW2_TG_ATTEN_BAND1_NODE_ID = 21,
            CAL_SA_UW2_TG_ATTEN_BAND2_NODE_ID = 22,
            CAL_SA_UW2_TG_ATTEN_BAND3_NODE_ID = 23,
            CAL_SA_UW2_TG_ATTEN_BAND4_NODE_ID = 24,
            CAL_SA_UW2_TG_ATTEN_BAND5_NODE_ID = 25,
            CAL_SA_UW2_TG_ATTEN_BAND6_NODE_ID = 26,
            CAL_SA_UW2_TG_ATTEN_BAND7_NODE_ID = 27,
            CAL_SA_UW2_TG_ATTEN_BAND8_NODE_ID = 28,
            CAL_SA_UW2_TG_ATTEN_BAND9_NODE_ID = 29,
            CAL_SA_UW3_TG_ATTEN_BAND0_NODE_ID = 30,
            CAL_SA_UW3_TG_ATTEN_BAND1_NODE_ID = 31,
            CAL_SA_UW3_TG_ATTEN_BAND2_NODE_ID = 32,
            CAL_SA_UW3_TG_ATTEN_BAND3_NODE_ID = 33,
            CAL_SA_UW3_TG_ATTEN_BAND4_NODE_ID = 34,
            CAL_SA_UW3_TG_ATTEN_BAND5_NODE_ID = 35,
            CAL_SA_UW3_TG_ATTEN_BAND6_NODE_ID = 36,
            CAL_SA_UW3_TG_ATTEN_BAND7_NODE_ID = 37,
            CAL_SA_UW3_TG_ATTEN_BAND8_NODE_ID = 38,
            CAL_SA_UW3_TG_ATTEN_BAND9_NODE_ID = 39,
            CAL_SA_UW4_TG_ATTEN_BAND0_NODE_ID = 40,
            CAL_SA_UW4_TG_ATTEN_BAND1_NODE_ID = 41,
            CAL_SA_UW4_TG_ATTEN_BAND2_NODE_ID = 42,
            CAL_SA_UW4_TG_ATTEN_BAND3_NODE_ID = 43,
            CAL_SA_UW4_TG_ATTEN_BAND4_NODE_ID = 44,
            CAL_SA_UW4_TG_ATTEN_BAND5_NODE_ID = 45,
            CAL_SA_UW4_TG_ATTEN_BAND6_NODE_ID = 46,
            CAL_SA_UW4_TG_ATTEN_BAND7_NODE_ID = 47,
            CAL_SA_UW4_TG_ATTEN_BAND8_NODE_ID = 48,
            CAL_SA_UW4_TG_ATTEN_BAND9_NODE_ID = 49,
        }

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

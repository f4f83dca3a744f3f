// Stand-in for the alignment-data library's preselector flatness table (outside framework, not part
// of HADS): one row per index, from 1 up:
//   <CalFile type="DoublyFlatnessCalFile">
//     <Row index="1" CenterFreq="3.6e9" Band="1" AlignmentTime="46000.5" PeakGain="0.2" CenterGain="0.1"
//          DeltaPeak="0.05" DeltaCenter="0.02"/> ...
//   </CalFile>
// A field left out of a row reads 0.
using System;
using System.Collections.Generic;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class DoublyFlatnessCalFile : RowCalFile<DoublyFlatnessCalRow>
    {
        public delegate void ItemChangedEventHandler(object sender, DoublyFlatnessCalFileChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        /// <summary>Reading an index that is not in the table throws; setting one raises ItemChanged.</summary>
        public DoublyFlatnessCalRow this[int index]
        {
            get { return Lookup(index); }
            set { Store(index, value, true); }
        }

        /// <summary>Every row keyed by its (center frequency, band).</summary>
        public IDictionary<Tuple<double, int>, DoublyFlatnessCalRow> GetFreqIndexTable()
        {
            Dictionary<Tuple<double, int>, DoublyFlatnessCalRow> table = new Dictionary<Tuple<double, int>, DoublyFlatnessCalRow>();
            foreach (DoublyFlatnessCalRow row in GetTable().Values)
                table[new Tuple<double, int>(row.CenterFreq, row.Band)] = row;
            return table;
        }

        /// <summary>Index of the row at this center frequency and band, or -1 when there is none.</summary>
        public int GetIndexForFreqBand(double freq, int band)
        {
            foreach (KeyValuePair<int, DoublyFlatnessCalRow> entry in GetTable())
            {
                if (entry.Value.CenterFreq == freq && entry.Value.Band == band)
                    return entry.Key;
            }
            return -1;
        }

        protected override void OnItemChanged(int index, DoublyFlatnessCalRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new DoublyFlatnessCalFileChangedEventArgs(value));
        }
    }
}

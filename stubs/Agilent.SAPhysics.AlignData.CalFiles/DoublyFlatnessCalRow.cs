// Stand-in for the alignment-data library's row of the preselector flatness table (outside
// framework, not part of HADS): the gains measured at one center frequency of one band with the
// filter peaked and centered, and when that was aligned (a cal-file date, see CalFileEntry).
using System;
using System.Globalization;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class DoublyFlatnessCalRow : IComparable
    {
        public double CenterFreq;
        public int Band;
        public double AlignmentTime;
        public double PeakGain;
        public double CenterGain;
        public double DeltaPeak;
        public double DeltaCenter;

        /// <summary>Rows sort by center frequency, then band.</summary>
        public int CompareTo(object obj)
        {
            DoublyFlatnessCalRow other = (DoublyFlatnessCalRow)obj;
            int result = CenterFreq.CompareTo(other.CenterFreq);
            return (result != 0) ? result : Band.CompareTo(other.Band);
        }

        /// <summary>One tab-separated line: center frequency, center delta and gain, peak delta and gain, alignment time.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\n",
                CenterFreq, DeltaCenter, CenterGain, DeltaPeak, PeakGain, AlignmentTime.CalFileEntryToDateTime());
        }
    }
}

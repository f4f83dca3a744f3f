using System.Collections;
using HADS.TrackingGeneratorEnums;

namespace HADS
{
    /// <summary>
    /// The amplitude-limit calibration of one tracking generator frequency band and attenuator
    /// band: the upper limit (the most power the ALC reaches) or the lower limit (the least), as a
    /// list of inflection points in table order. The cal table holds them row after row, each row
    /// InflectionPointEnum.ElementCount entries long, so entry i is column i % 4 of point i / 4.
    /// </summary>
    public class CalibrationDataInfo
    {
        private readonly int m_NodeID;
        private readonly bool m_IsUpperLimit;
        private readonly ArrayList m_InflectionPoints = new ArrayList();

        /// <summary>An empty limit, belonging to no table.</summary>
        public CalibrationDataInfo()
            : this(-1, false)
        {
        }

        /// <summary>The limit kept under the table entry nodeID; upperLimit tells which one.</summary>
        public CalibrationDataInfo(int nodeID, bool upperLimit)
        {
            m_NodeID = nodeID;
            m_IsUpperLimit = upperLimit;
        }

        public int NodeID
        {
            get { return m_NodeID; }
        }

        public bool IsUpperLimit
        {
            get { return m_IsUpperLimit; }
        }

        /// <summary>The points, as InflectionPoint objects in table order.</summary>
        public ArrayList InflectionPoints
        {
            get { return m_InflectionPoints; }
        }

        public uint LengthOfInflectionPoints
        {
            get { return (uint)m_InflectionPoints.Count; }
        }

        /// <summary>
        /// Takes one changed table entry: the point it belongs to is made when it is not there yet.
        /// </summary>
        public void SetItem(int index, double value)
        {
            int columns = (int)InflectionPointEnum.ElementCount;
            int point = index / columns;
            lock (m_InflectionPoints)
            {
                while (m_InflectionPoints.Count <= point)
                    m_InflectionPoints.Add(new InflectionPoint());
                ((InflectionPoint)m_InflectionPoints[point]).SetColumn((InflectionPointEnum)(index % columns), value);
            }
        }
    }
}

// Stand-in for the measurement framework's error reporter (outside framework, not part of HADS):
// keeps every report it is given so the host can list them.
using System.Collections.Generic;

namespace Agilent.Physics
{
    public class HadsErrorBuilder
    {
        private static readonly HadsErrorBuilder m_Instance = new HadsErrorBuilder();
        private readonly List<KeyValuePair<ReportEnumType, string>> m_ConstructionReports = new List<KeyValuePair<ReportEnumType, string>>();
        private readonly List<KeyValuePair<ReportEnumType, string>> m_Reports = new List<KeyValuePair<ReportEnumType, string>>();

        public static HadsErrorBuilder Instance
        {
            get { return m_Instance; }
        }

        public void insertConstructionReport(ReportEnumType reportType, string reportString)
        {
            lock (m_ConstructionReports)
                m_ConstructionReports.Add(new KeyValuePair<ReportEnumType, string>(reportType, reportString));
        }

        /// <summary>A construction warning with its number, category, text and detail.</summary>
        public void insertConstructionWarning(int number, string category, string message, string detail)
        {
            string text = string.Format("{0} {1}: {2}", category, number, message);
            if (!string.IsNullOrEmpty(detail))
                text += " (" + detail + ")";
            insertConstructionReport(ReportEnumType.WARNING, text);
        }

        public void insertReport(ReportEnumType reportType, string reportString)
        {
            lock (m_Reports)
                m_Reports.Add(new KeyValuePair<ReportEnumType, string>(reportType, reportString));
        }

        public List<KeyValuePair<ReportEnumType, string>> ConstructionReports
        {
            get { lock (m_ConstructionReports) return new List<KeyValuePair<ReportEnumType, string>>(m_ConstructionReports); }
        }

        public List<KeyValuePair<ReportEnumType, string>> Reports
        {
            get { lock (m_Reports) return new List<KeyValuePair<ReportEnumType, string>>(m_Reports); }
        }

        public void Clear()
        {
            lock (m_ConstructionReports) m_ConstructionReports.Clear();
            lock (m_Reports) m_Reports.Clear();
        }
    }
}

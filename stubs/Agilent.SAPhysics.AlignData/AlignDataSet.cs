// Stand-in for the alignment-data library's data set (outside framework, not part of HADS): cal
// tables gathered as DataTables (see AlignDataFactory.FillDataSet).
using System.Data;

namespace Agilent.SAPhysics.AlignData
{
    public class AlignDataSet : DataSet
    {
    }
}

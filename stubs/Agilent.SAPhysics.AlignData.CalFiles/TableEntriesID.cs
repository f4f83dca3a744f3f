// Stand-in for the alignment-data library's table entries of the tracking generator temperature
// coefficients (outside framework, not part of HADS).
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public enum TableEntriesID
    {
        CAL_SA_LOW_TEMP_COEF_TG_VCO_TUNING = 100,
        CAL_SA_NORMAL_TEMP_COEF_TG_VCO_TUNING = 101,
        CAL_SA_HIGH_TEMP_COEF_TG_VCO_TUNING = 102
    }
}

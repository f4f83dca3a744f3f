// Stand-in for the receiver API's EMC measurement choice (outside HADS): the EMC block of the
// receiver FPGA is off, measures the EMI spectrum (monitor spectrum) or the EMI time domain scan.
namespace Agilent.CommonBaseband.HWControl.EMC
{
    public enum MeasurementType
    {
        None,
        EMISpectrum,
        EMITime
    }
}

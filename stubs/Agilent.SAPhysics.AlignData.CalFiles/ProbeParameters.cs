// Stand-in for the alignment-data library's key of a probe entry in the probe cal file (outside
// HADS): the probe (id, model, serial number) on an input port, and for a calibration entry also the
// impedance and gain it was calibrated at (null for the probe's basic entry, which matches every
// calibration of the probe on that port). A probe description of HADS only carries it along.
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class ProbeParameters
    {
        public int ProbeID { get; set; }

        public string ProbeModel { get; set; }

        public string ProbeSerialNumber { get; set; }

        public int InputPort { get; set; }

        public double? Impedance { get; set; }

        public double? Gain { get; set; }

        /// <summary>True when the row belongs to this key.</summary>
        public bool Matches(ProbeRow row)
        {
            return row.ProbeID == ProbeID && row.ProbeModel == ProbeModel && row.ProbeSerialNumber == ProbeSerialNumber
                && row.InputPort == InputPort
                && (!Impedance.HasValue || row.Impedance == Impedance.Value)
                && (!Gain.HasValue || row.Gain == Gain.Value);
        }
    }
}

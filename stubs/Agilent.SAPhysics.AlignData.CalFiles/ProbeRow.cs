// Stand-in for the alignment-data library's probe record (outside HADS): one probe on one input
// port, calibrated at one impedance and gain, with the user settings of the probe and the
// coefficients of its correction filter. A row with ProbeID -1 is an empty record to be filled.
using System.Data.Objects.DataClasses;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class ProbeRow
    {
        private readonly EntityCollection<ProbeCorrectionFilterCoeffsValue> m_Coefficients =
            new EntityCollection<ProbeCorrectionFilterCoeffsValue>();

        public ProbeRow()
        {
            ProbeID = -1;
            ProbeModel = "None";
            ProbeSerialNumber = "0";
            Coupling = "DC_Coupling";
            Description = "";
            Attenuation = 1.0;
            Gain = 1.0;
            Impedance = 50.0;
            MeasuredOffsetDac = -99999999;
        }

        public int ProbeID { get; set; }

        public string ProbeModel { get; set; }

        public string ProbeSerialNumber { get; set; }

        public int InputPort { get; set; }

        /// <summary>Impedance in ohm the probe works into (and was calibrated at).</summary>
        public double Impedance { get; set; }

        /// <summary>Baseband gain the calibration was made at.</summary>
        public double Gain { get; set; }

        public double Attenuation { get; set; }

        public string Coupling { get; set; }

        public bool Differential { get; set; }

        /// <summary>Offset DAC code measured for zero offset; -99999999 when the probe has no offset.</summary>
        public int MeasuredOffsetDac { get; set; }

        /// <summary>Offset DAC counts per volt of offset.</summary>
        public double OffsetSlope { get; set; }

        /// <summary>Date of the calibration; 0 when not calibrated.</summary>
        public double Calibrated { get; set; }

        public string Description { get; set; }

        public EntityCollection<ProbeCorrectionFilterCoeffsValue> ProbeCorrectionFilterCoeffsValues
        {
            get { return m_Coefficients; }
        }
    }
}

using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.BBIQ;

namespace HADS
{
    /// <summary>
    /// Base of the probe managers: the probes connected to the input ports of a baseband input,
    /// their user settings (attenuation, coupling, offset), and their calibration data (correction
    /// filter, filter delay, step magnitude and measured offset per port, impedance and gain).
    /// The derived manager owns the probe detection hardware and the probe cal file.
    /// </summary>
    public abstract class ProbeManager : LogicalMeasHW
    {
        /// <summary>The probe on each input port, null where none is known.</summary>
        public abstract Probe[] ConnectedProbesPerInputPort { get; }

        public abstract int NumberOfInputPorts { get; }

        /// <summary>Id of the probe whose offset is applied in the receiver instead of the offset DAC.</summary>
        public abstract int ProbeID_1153A { get; }

        /// <summary>Looks for a probe on the port and sets the route up for it; true when one is connected.</summary>
        public abstract bool UpdateStateAndSetupHW(int portIndex);

        public abstract void AttenuationSetup(int index, double attenuation);

        public abstract void CouplingSetup(int index, ProbeCouplingEnum coupling);

        public abstract void OffsetSetup(int index, double offset);

        public abstract void OffsetSetup(int index, double gain, double impedance);

        public abstract void MeasuredOffsetSetup(int index, double gain, double impedance, int measuredOffsetDac);

        public abstract double GetOffsetSlope(int index);

        /// <summary>Takes a probe the hardware cannot identify on the port, from its cal file record.</summary>
        public abstract void AddUnidentifiedProbe(int index);

        public abstract void StoreBasicProbeData(int index);

        public abstract void StoreCalibrationData(int index, double impedance, double gain, StepCalResult calResults,
            int measuredOffsetDac, double calibrationDate, double probeMeasOffset_1153A);

        public abstract void ClearCalibrationData(int index);

        public abstract double[] GetCalibrationData(int index, double impedance, double gain);

        /// <summary>Keeps the step magnitude measured without a probe on the path of the key.</summary>
        public abstract void StoreCableCalStepMagnitude(int hashKey, double stepMagnitude);

        public abstract double GetProbeGainCompensation(int index, double impedance, double gain, int hashKey);

        public abstract double GetProbeCorrectionFilterDelay(int index, double impedance, double gain);

        public abstract void ResetProbeMeasuredOffset_1153A(int index, double impedance, double gain);

        public abstract double GetProbeMeasuredOffset_1153A(int index, double impedance, double gain);
    }
}

using System;

namespace HADS
{
    /// <summary>
    /// External USB preamplifier. It reports its own overload limit, takes the overload detector
    /// threshold the compensator works out, gives the change of its gain and noise figure with
    /// temperature, and watches its latched overload flag with an overload monitor thread, passing
    /// each change of the flag to the status reporter.
    /// </summary>
    public class ExternalUsbPreamp : LogicalMeasHW
    {
        /// <summary>Latched overload flag of the preamp, polled by the monitor.</summary>
        public ManagedLatch OverloadEventLatch;
        /// <summary>Overload detector threshold, in dBm.</summary>
        public ManagedLatch OverloadDetectorLatch;
        /// <summary>Preamp temperature in steps of TemperatureScale degrees C.</summary>
        public ManagedLatch TemperatureLatch;

        /// <summary>Input level (dBm) the preamp itself overloads at.</summary>
        public double OverloadLimitInDBm;
        public double TemperatureScale;
        /// <summary>Temperature (deg C) the gain and noise figure tables were measured at.</summary>
        public double CalibrationTemperature;
        /// <summary>Change of the gain with temperature, dB per degree C.</summary>
        public double GainTempCoefficient;
        /// <summary>Change of the noise figure with temperature, dB per degree C.</summary>
        public double NFTempCoefficient;

        private ExternalUsbPreampOLMonitor m_OLMonitor;
        private int m_OverloadState;

        public ExternalUsbPreamp()
            : base()
        {
            OverloadLimitInDBm = 0.0;
            TemperatureScale = 0.1;
            CalibrationTemperature = 25.0;
        }

        public double OverloadLimit
        {
            get { return OverloadLimitInDBm; }
        }

        /// <summary>Last overload flag the monitor read.</summary>
        public int OverloadState
        {
            get { return m_OverloadState; }
        }

        private double Temperature
        {
            get { return TemperatureLatch.Value * TemperatureScale; }
        }

        /// <summary>Gain change (dB) at freq from the calibration temperature to now.</summary>
        public double GetFlatnessTempCorrection(double freq)
        {
            return (Temperature - CalibrationTemperature) * GainTempCoefficient;
        }

        /// <summary>Noise figure change (dB) at freq from the calibration temperature to now.</summary>
        public double GetNFTempCorrection(double freq)
        {
            return (Temperature - CalibrationTemperature) * NFTempCoefficient;
        }

        public void SetOverloadDetector(int limitInDBm)
        {
            OverloadDetectorLatch.Set(limitInDBm);
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            OverloadEventLatch.Bind(hardwareManager);
            OverloadDetectorLatch.Bind(hardwareManager);
            TemperatureLatch.Bind(hardwareManager);
        }

        public override void Init()
        {
            if (m_OLMonitor == null)
            {
                m_OLMonitor = new ExternalUsbPreampOLMonitor();
                m_OLMonitor.OLEventLatch = OverloadEventLatch;
                m_OLMonitor.OverloadEvent += OverloadChanged;
                m_OLMonitor.Start();
            }
        }

        public override void Shutdown()
        {
            if (m_OLMonitor != null)
            {
                m_OLMonitor.AbortRequest = true;
                m_OLMonitor.Stop();
                m_OLMonitor = null;
            }
        }

        private void OverloadChanged(object sender, int state)
        {
            if (state == m_OverloadState)
                return;
            m_OverloadState = state;
            if (state != 0)
                StatusReporter.Instance.SetExternalUsbPreampOverload();
            else
                StatusReporter.Instance.ClearExternalUsbPreampOverload();
        }
    }
}

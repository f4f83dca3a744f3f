/*
 * Derives step-calibration figures from complex sample sets and formats a status message from a
 * stored validation result. Each sample set is split into two clusters around its first sample.
 * The distance between the cluster means is the step magnitude, and the length of their midpoint
 * is the LO magnitude. SetStepCalMagnitudeData must run before SetStepCalJitterData, because the
 * jitter ratio divides by the step magnitude the first call stored. StepCalValidationLimits holds
 * the step magnitude and jitter ratio thresholds as plain settable values.
 */
namespace HADS
{
    using System.Text;

    using Agilent.Common.MemoryManager;
    using Agilent.Physics;
    using Agilent.Physics.Hardware;
    using Agilent.CommonBaseband.DspLib;

    public class StepCalValidationHelper
    {
        #region Private Members
        private StepCalValidationResult m_result;
        private double m_stepMagnitude;
        private double m_LOMagnitude;
        private double m_jitterRatio;

        private Complex[] m_stepCalMagnitudeData;
        private Complex[] m_stepCalJitterData;
        #endregion Private Members

        #region Constructors
        public StepCalValidationHelper(StepCalValidationResult result)
        {
            this.m_result = result;
        }
        #endregion Constructors
        #region Public Members
        public StepCalValidationResult Result
        {
            get { return this.m_result; }
            set { this.m_result = value; }
        }

        public double LOMagnitude
        {
            get { return m_LOMagnitude; }
        }

        public double StepMagnitude
        {
            get { return m_stepMagnitude; }
        }

        public double JitterRatio
        {
            get { return m_jitterRatio; }
        }

        public Complex[] StepCalMagnitudeData
        {
            get { return m_stepCalMagnitudeData; }
        }

        public Complex[] StepJitterData
        {
            get { return m_stepCalJitterData; }
        }

        /// <summary>
        /// True for every result other than stepCalOkay.
        /// </summary>
        public bool IsStepCalError
        {
            get { return (this.m_result == StepCalValidationResult.stepCalOkay) ? false : true; }
        }

        public void SetStepCalMagnitudeData(Complex[] value)
        {
            double stepMag, loMag;
            StepCalAnalyze(value, out stepMag, out loMag);

            m_stepMagnitude = stepMag;
            m_LOMagnitude = loMag;
            m_stepCalMagnitudeData = value;
        }

        public void SetStepCalJitterData(Complex[] value)
        {
            double stepMag, loMag;
            StepCalAnalyze(value, out stepMag, out loMag);

            m_stepCalJitterData = value;
            // Ratio of the jitter set's step to the stored magnitude step; a stored magnitude of 0
            // gives infinity or NaN under double division. The jitter set's LO magnitude is
            // discarded.
            m_jitterRatio = stepMag / this.m_stepMagnitude;
        }

        /// <summary>
        /// Generates the step cal validatin information string.
        /// </summary>
        /// <returns></returns>
        public string GenerateInfoString()
        {
            StringBuilder sb = new StringBuilder();

            // Results outside these six cases return an empty string.
            switch (this.m_result)
            {
                case StepCalValidationResult.stepCalOkay:
                    sb.Append("Step Cal Signal is valid.");
                    // Placeholders are numbered by argument position, so the text shows magnitude,
                    // then LO from index 2, then the jitter ratio from index 1.
                    sb.AppendFormat("  Magnitude - {0:F4}, LO - {2:F4}, Jitter Ratio - {1:F2}",
                        m_stepMagnitude, m_jitterRatio, m_LOMagnitude);
                    break;
                case StepCalValidationResult.stepCalTooLow:
                    sb.Append("Step Cal Signal too low.");
                    sb.AppendFormat("  Magnitude - {0:F4}, LO - {1:F4}",
                        m_stepMagnitude, m_LOMagnitude);
                    break;
                case StepCalValidationResult.stepCalJitter:
                    sb.Append("Step Cal Signal is jittering.");
                    sb.AppendFormat("  Magnitude - {0:F4}, LO - {2:F4}, Jitter Ratio - {1:F2}",
                        m_stepMagnitude, m_jitterRatio, m_LOMagnitude);
                    break;
                case StepCalValidationResult.stepCalMeasurementError:
                    sb.Append("Step Cal unknown measurement error");
                    break;
                case StepCalValidationResult.stepCalBadHardware:
                    sb.Append("Step Cal invalid Digital IF hardware");
                    break;
                case StepCalValidationResult.stepCalOverload:
                    sb.Append("Step Cal Signal overload");
                    break;

            }
            return sb.ToString();
        }

        #endregion Public Members
        #region Private Members

        /// <summary>
        /// Needs at least one sample, since an empty array fails on the first index. For the real
        /// samples 0, 0.1, 2 and 2.1, the largest distance from the first is 2.1, so the threshold
        /// is 1.05. 2 and 2.1 form the outer cluster with mean 2.05, and 0 and 0.1 the centre with
        /// mean 0.05, so the step is 2.0 and the LO magnitude is 1.05.
        /// </summary>
        private void StepCalAnalyze(Complex[] stepCalData, out double stepMag, out double loMag)
        {
            Complex pattern1 = stepCalData[0];
            double maxAbsDist = 0;
            for (int i = 1; i < stepCalData.Length; i++)
            {
                Complex diff = stepCalData[i] - pattern1;
                double absDiff = diff.Mag();
                if (absDiff > maxAbsDist) maxAbsDist = absDiff;
            }

            double centerDist = maxAbsDist / 2.0;

            Complex centerV = pattern1;
            double centerCount = 1;

            Complex outerV = default(Complex);
            double outerCount = 0;

            for (int i = 1; i < stepCalData.Length; i++)
            {
                Complex diff = stepCalData[i] - pattern1;
                double absDiff = diff.Mag();
                // Samples exactly at half the largest distance go to the outer cluster; if all
                // samples are equal the threshold is 0, every later sample lands there, and the
                // step is 0.
                if (absDiff >= centerDist)
                {
                    outerCount += 1;
                    // Running mean: after n samples the mean is (n-1)/n times the old mean plus
                    // the new sample over n, so no sum is kept.
                    outerV = ((outerCount - 1) / outerCount) * outerV + (1 / outerCount) * stepCalData[i];
                }
                else
                {
                    centerCount += 1;
                    centerV = ((centerCount - 1) / centerCount) * centerV + (1 / centerCount) * stepCalData[i];
                }
            }
            Complex stepCal = outerV - centerV;
            stepMag = stepCal.Mag();

            loMag = ((outerV / 2.0) + (centerV / 2.0)).Mag();

        }
        #endregion Private Members
    }


    #region StepCalValidation Limits Class
    /// <summary>
    /// Plain holder for the two limits; both can be replaced after construction.
    /// </summary>
    public class StepCalValidationLimits
    {
        #region Private Members
        private double m_stepMagnitudeLimit;
        private double m_jitterRatioLimit;
        #endregion
        #region Constructors
        public StepCalValidationLimits(double stepMag, double jitterRatio)
        {
            m_stepMagnitudeLimit = stepMag;
            m_jitterRatioLimit = jitterRatio;
        }
        #endregion
        #region Public Members

        public double StepMagnitudeLimit
        {
            get { return m_stepMagnitudeLimit; }
            set { m_stepMagnitudeLimit = value; }
        }

        public double JitterRatioLimit
        {
            get { return m_jitterRatioLimit; }
            set { m_jitterRatioLimit = value; }
        }

        #endregion
    }
    #endregion StepCalValidation Limits Class
}

/*
 * Turns each field of the requested state that a calibration result depends on into text and joins
 * the pieces into one string, with a ';' after each value. Equals, GetHashCode and ToString all
 * work on that string alone, so two requests with the same values give interchangeable keys in a
 * Hashtable.
 */
using System.Globalization;
using System.Text;

namespace HADS
{
    /// <summary>
    /// Cache key of a calibration result: a snapshot of every part of the requested state that the
    /// result depends on, taken when the key is made. Two keys are equal when their states are.
    /// </summary>
    public class CRFSCalibrationResultKey
    {
        private readonly string m_State;

        public CRFSCalibrationResultKey(CWSourceSegmentInfo requestedState)
        {
            TimeStepData step = requestedState.RequestedSourceStep;
            StringBuilder sb = new StringBuilder();
            Append(sb, step.Frequency);
            Append(sb, step.Amplitude);
            Append(sb, step.WaveformType);
            Append(sb, step.ID);
            Append(sb, step.RMS);
            Append(sb, step.RuntimeScaling);
            Append(sb, requestedState.RFPath);
            Append(sb, requestedState.ALCOpenLoop);
            Append(sb, requestedState.LowNoiseMode);
            Append(sb, requestedState.TargetOpStageAttenuation);
            Append(sb, requestedState.BypassStoredPlatformRms);
            Append(sb, requestedState.PlatformRms);
            Append(sb, requestedState.BypassStoredIQImbalance);
            Append(sb, requestedState.IQImbalance);
            Append(sb, requestedState.BypassStoredIQRmsTarget);
            Append(sb, requestedState.IQRmsTarget);
            Append(sb, requestedState.UseExternalSwitchBox);
            Append(sb, requestedState.ExternalInputHint);
            // A null array adds nothing, the same as an empty one, so both give the same key.
            if (requestedState.ExternalTxOutOn != null)
                foreach (bool on in requestedState.ExternalTxOutOn)
                    Append(sb, on);
            // The slash marks where the on flags end and the amplitude corrections begin.
            sb.Append('/');
            if (requestedState.ExternalTxAmpCorrection != null)
                foreach (double correction in requestedState.ExternalTxAmpCorrection)
                    Append(sb, correction);
            m_State = sb.ToString();
        }

        public override bool Equals(object obj)
        {
            CRFSCalibrationResultKey other = obj as CRFSCalibrationResultKey;
            return other != null && other.m_State == m_State;
        }

        public override int GetHashCode()
        {
            // Hashing the same string that Equals compares keeps equal keys in the same hash
            // bucket.
            return m_State.GetHashCode();
        }

        public override string ToString()
        {
            return m_State;
        }

        private static void Append(StringBuilder sb, object value)
        {
            // The invariant culture fixes the number format. For example, 1.5 is written as "1.5"
            // on every machine and never as "1,5", so a key doesn't depend on the machine's
            // culture settings.
            sb.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture)).Append(';');
        }
    }
}

/*
 * Builds a frequency-domain flatness correction from measured power points, then adds it to or
 * removes it from the receiver's channel-0 flatness correction. Bind sizes the shared m_Correction
 * array from the receiver wrapper. GetFrequencies yields a mirrored frequency grid, and
 * SetCorrection interpolates measured power onto the receiver's own grid and negates it. Apply and
 * the CompensationState setter then add or remove that same array. m_ValidCorrection gates every
 * add, so Bind and SetCorrection must both succeed before a correction can be applied.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.CoreCal;
using Agilent.PhysicsServices;
using Agilent.PhysicsServices.Utils;
using Agilent.PhysicsServices.Diag;
using System.Xml.Schema;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    [CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.RFCompensator,
        CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class FeldsparWBDIFExtendedHighbandSwitchedFilterRemovalCompensator : Compensator
    {
        /// <summary>
        /// Starts with no valid correction and the extended mode off, so Apply can only remove
        /// until SetCorrection has succeeded.
        /// </summary>
        public FeldsparWBDIFExtendedHighbandSwitchedFilterRemovalCompensator()
            : base()
        {
            m_ValidCorrection = false;
            m_Enabled = false;
        }

        // Override so that we can remove the compensation when we disable
        public override bool CompensationState
        {
            get { return m_CompensationState; }
            set
            {
                m_CompensationState = value;
                // Turning compensation off removes the correction at once instead of waiting for
                // the next Apply; without a valid correction nothing is removed here.
                if ((!m_CompensationState) && (m_ValidCorrection))
                {
                    m_ReceiverApi.RemoveFlatnessCorrection(0, m_Correction);
                }
            }
        }

        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public double StartFrequency
        {
            get { return m_StartFrequency; }
            set { m_StartFrequency = value; }
        }

        public double EndFrequency
        {
            get { return m_EndFrequency; }
            set { m_EndFrequency = value; }
        }

        public int NumberOfPoints
        {
            get { return m_NumberOfPoints; }
            set { m_NumberOfPoints = value; }
        }

        public string ReceiverApiName
        {
            get { return m_ReceiverApiName; }
            set { m_ReceiverApiName = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // If the named hardware is missing or is not a ReceiverApiWrapper, both m_ReceiverApi
            // and m_Correction stay null.
            m_ReceiverApi = hwMgr.GetHardware(m_ReceiverApiName) as ReceiverApiWrapper;
            if (m_ReceiverApi != null)
            {
                int filterSize = m_ReceiverApi.CorrectionFilterSize;
                // Two entries per filter tap, matching the 2 * CorrectionFilterSize points that
                // SetCorrection fills.
                m_Correction = new double[2*filterSize];
            }
        }

        public override void Init()
        {
        }

        public double[] GetFrequencies()
        {
            // The layout is NumberOfPoints mirrored negative frequencies, one 0.0, then
            // NumberOfPoints positive ones. Example: Start 10, End 40 and 4 points give delta 10
            // and {-40,-30,-20,-10,0,10,20,30,40}.
            double[] retval = new double[NumberOfPoints * 2 + 1];

            double delta = (EndFrequency - StartFrequency) / (NumberOfPoints - 1);
            for (int i = 0; i < NumberOfPoints; i++)
            {
                retval[i] = delta * i - EndFrequency;
            }

            retval[NumberOfPoints] = 0.0;

            for (int i = 0; i < NumberOfPoints; i++)
            {
                retval[NumberOfPoints + i + 1] = StartFrequency + delta * i;
            }

            return retval;
        }

        public void SetCorrection(double[] frequencies, double[] power)
        {
            if ((m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
            {
                double sampleRate = m_ReceiverApi.ReceiverApi.Channels[0].InputSampleRate;
                // The correction grid spans the full input sample rate, from -sampleRate/2 to
                // +sampleRate/2, in filterSize equally spaced points with both ends included.
                int filterSize = m_ReceiverApi.CorrectionFilterSize * 2;

                double freq = -sampleRate / 2.0;
                double delta = sampleRate / (filterSize - 1);

                // Cleanup the switched filter correction
                m_ReceiverApi.RemoveFlatnessCorrection(0, m_Correction);

                // The removal above receives the previous contents of m_Correction, so it must run
                // before this loop overwrites them. frequencies must be sorted ascending for
                // BinarySearch, and power needs at least as many entries.
                for (int i = 0; i < filterSize; i++)
                {
                    int index = Array.BinarySearch(frequencies, freq);
                    if (index >= 0)
                    {
                        m_Correction[i] = -power[index];
                    }
                    else
                    {
                        // Between two points the power is linearly interpolated and negated;
                        // outside the measured range the nearest end value is held. Example:
                        // frequencies {-10,0,10}, power {1,3,5} and freq 5 give ~2 from
                        // BinarySearch, ratio 0.5 and a correction of -(3*0.5+5*0.5) = -4.
                        index = ~index;
                        if (index >= frequencies.Length)
                        {
                            m_Correction[i] = -power[frequencies.Length - 1];
                        }
                        else if (index == 0)
                        {
                            m_Correction[i] = -power[0];
                        }
                        else
                        {
                            double ratio = (freq - frequencies[index - 1]) / (frequencies[index] - frequencies[index - 1]);
                            m_Correction[i] = -((power[index - 1] * (1.0 - ratio)) + (power[index] * ratio));
                        }
                    }
                    freq += delta;
                }
                // Reached only when the receiver is bound; otherwise the method leaves the
                // correction and its flag unchanged.
                m_ValidCorrection = true;
            }
        }

        public void Apply(bool extendedIf, MixFreqBandRouteSelectEnum band)
        {
            // If extended compensator was enabled, then also enable the switched filter correction
            if (Enabled)
            {
                extendedIf = true;
            }

            // Compensation off, the Bypass band or a non-extended IF always ends with the
            // correction removed; an invalid correction is removed but never added.
            if (CompensationState && extendedIf && (band != MixFreqBandRouteSelectEnum.Bypass))
            {
                // Cleanup any old correction
                m_ReceiverApi.RemoveFlatnessCorrection(0, m_Correction);
                if (m_ValidCorrection)
                {
                    m_ReceiverApi.AddFlatnessCorrection(0, m_Correction);
                }
            }
            else
            {
                m_ReceiverApi.RemoveFlatnessCorrection(0, m_Correction);
            }
        }

        double m_StartFrequency;

        double m_EndFrequency;

        int m_NumberOfPoints;

        string m_ReceiverApiName;

        ReceiverApiWrapper m_ReceiverApi;

        /// <summary>
        /// The same array instance is passed to every add and remove call.
        /// </summary>
        double[] m_Correction;

        bool m_ValidCorrection;

        bool m_Enabled;
    }
}

/*
 * Holds noise-correction compensator settings plus per-band RF preselector values: preamp gain,
 * flatness variation and AIF attenuation, each kept in an array indexed by the
 * RFPresel_BandLockEnum value cast to int, and a flag for the second RF input. Setters write one
 * band slot (for AIF attenuation they replace the whole array), and getters read a slot, returning
 * 0.0 for a band index at or past the array length. CopyFrom and CopyNoiseCorrParams copy shared
 * settings from another parameter object; neither touches the per-band arrays.
 */
using System;
using Agilent.Physics;

namespace HADS
{
    public class RFPreselNoiseCorrectionCompensatorParams : NoiseCorrectionCompensatorParams
    {
        /// <summary>
        /// Each per-band array gets one slot per RFPresel_BandLockEnum member, so a band whose int
        /// value is below that count has a slot, and every slot starts at 0.0 dB.
        /// </summary>
        public RFPreselNoiseCorrectionCompensatorParams()
        {
            Array values = Enum.GetValues(typeof(RFPresel_BandLockEnum));

            m_RFPreselPreampGain = new double[values.Length];
            m_RFPreselFlatnessVariation = new double[values.Length];
            m_RFPreselAifAtten = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                m_RFPreselPreampGain[i] = 0.0;
                m_RFPreselFlatnessVariation[i] = 0.0;
                m_RFPreselAifAtten[i] =  0.0;
            }
        }

        /// <summary>
        /// Indicates if second RF input is being used for this configuration.
        /// </summary>
        public bool RfPreselSecondInputSelected
        {
            get { return m_RfPreselSecondInputSelected; }
            set { m_RfPreselSecondInputSelected = value; }
        }

        public void CopyFrom(RFPreselNoiseCorrectionCompensatorParams source)
        {

            // Base settings are copied first, then the one flag that only this subclass holds.
            base.CopyFrom(source);


            // compensation specific;
            m_RfPreselSecondInputSelected = source.m_RfPreselSecondInputSelected;
        }

        /// <summary>
        /// Copies parameters from another <see cref="NoiseCorrectionCompensatorParams"/> object.
        /// </summary>
        /// <param name="Params">Object to copy</param>
        public void CopyNoiseCorrParams(NoiseCorrectionCompensatorParams Params)
        {
            // Copies only this fixed set of shared settings; the second-input flag and the
            // per-band arrays are left as they are.
            AvgType = Params.AvgType;
            Detector1 = Params.Detector1;
            Detector2 = Params.Detector2;
            Detector3 = Params.Detector3;
            Detector4 = Params.Detector4;

            EAttenSetting = Params.EAttenSetting;
            EAttenState = Params.EAttenState;
            MechAttenSetting = Params.MechAttenSetting;

            PreSelectorState = Params.PreSelectorState;

            RBW = Params.RBW; // override
            Span = Params.Span;
            SweepPoints = Params.SweepPoints; // override
            SweepTime = Params.SweepTime;
            SweptMode = Params.SweptMode;
            VBW = Params.VBW; // override
            RBWType = Params.RBWType; // override

            NumDetectors = Params.NumDetectors;
            NBWFactor = Params.NBWFactor;

            LowBandSwitchOff = Params.LowBandSwitchOff;
            IFStepGainState = Params.IFStepGainState;
        }
        public void SetRFPreselPreampGain(RFPresel_BandLockEnum band, double preampInDB)
        {
            // Writes to (int)band with no range check, so the band must map to an existing slot or
            // an IndexOutOfRangeException is thrown.
            m_RFPreselPreampGain[(int)band] = preampInDB;
        }

        public double GetRFPreselPreampGain(RFPresel_BandLockEnum band)
        {
            // A band value at or past the length, e.g. 3 with a three-slot array, returns 0.0
            // instead of throwing; the other two getters behave the same way.
            if ((int)band < m_RFPreselPreampGain.Length)
            {
                return m_RFPreselPreampGain[(int)band];           
            }

            return 0.0;
        }

        public void SetRFPreselFlatnessVariation(RFPresel_BandLockEnum band, double flatnessVar)
        {
            m_RFPreselFlatnessVariation[(int)band] = flatnessVar;
        }
        public double GetRFPreselFlatnessVariation(RFPresel_BandLockEnum band)
        {
            if ((int)band < m_RFPreselFlatnessVariation.Length)
            {
                return m_RFPreselFlatnessVariation[(int)band];
            }

            return 0.0;
        }
        public void SetRFPreselAifAttenValue(double[] rfpsAifAtten)
        {
              // Keeps the caller's array reference, so its length replaces the enum-sized one and
              // later changes the caller makes to that array are seen by GetRFPreselAifAtten.
              m_RFPreselAifAtten = rfpsAifAtten;
        }
        public double GetRFPreselAifAtten(RFPresel_BandLockEnum band)
        {
            if ((int)band < m_RFPreselAifAtten.Length)
            {
                return m_RFPreselAifAtten[(int)band];
            }

            return 0.0;
        }
        private double[] m_RFPreselPreampGain;
        private double[] m_RFPreselAifAtten;
        private double[] m_RFPreselFlatnessVariation;
        private bool     m_RfPreselSecondInputSelected;
    }
}

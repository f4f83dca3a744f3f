/*
 * Splits one RF phase curve into two phase-correction arrays, one per receiver. Each array is
 * shifted by that receiver's NCO offset in IF bins with linear interpolation and installed when
 * compensation is on. Bind fetches the receiver list through ReBind and then the two NCO controls;
 * the phase setter needs both, while Invalidate and the state setter need the list. Unlike the
 * flatness counterpart, the offsets and bin width are not kept after the setter returns.
 */
using HADS;
using Agilent.SAPhysics.Interfaces13;
using System;
using System.Collections.Generic;
using Agilent.SAPhysics;
using System.Security.Cryptography;
using Agilent.Physics;
using Agilent.CommonBaseband.DspLib;
using Agilent.SAPhysics.Interfaces10;
using System.Diagnostics.Contracts;
using Agilent.SAPhysics.Interfaces12;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.HWControl.RfIfControl;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    public class FeldsparWBDIFDualRfPhaseCompensator : FeldsparRfPhaseCompensator
    {
        List<ReceiverApiWrapper> m_ReceiverApis;
        private Aif255NCOControl m_LowNcoControl;
        private Aif255NCOControl m_HighNcoControl;
        double[] m_LowRfPhase;
        double[] m_HighRfPhase;

        /// <summary>
        /// Starts with no computed phase, so switching compensation on does nothing until a curve
        /// is set.
        /// </summary>
        public FeldsparWBDIFDualRfPhaseCompensator()
        {
            m_ValidCorrectionData = false;
        }

        public override bool CompensationState
        {
            get
            {
                return this.m_CompensationState;
            }
            set
            {
                this.m_CompensationState = value;
                if (this.m_CompensationState)
                {
                    // Acts only when a list is bound and phase arrays exist; the low array goes to
                    // receiver 0 and the high array to receiver 1.
                    if (this.m_ReceiverApis != null && this.m_ValidCorrectionData)
                    {
                        this.m_ReceiverApis[0].RemovePhaseCorrection(0,m_LowRfPhase);
                        this.m_ReceiverApis[0].AddPhaseCorrection(0, this.m_LowRfPhase);

                        this.m_ReceiverApis[1].RemovePhaseCorrection(0, m_HighRfPhase);
                        this.m_ReceiverApis[1].AddPhaseCorrection(0, this.m_HighRfPhase);
                    }
                }
                else
                {
                    if (this.m_ReceiverApis != null && this.m_ValidCorrectionData)
                    {
                        this.m_ReceiverApis[0].RemovePhaseCorrection(0, m_LowRfPhase);
                        this.m_ReceiverApis[1].RemovePhaseCorrection(0, m_HighRfPhase);
                    }
                }
            }
        }
        public override ArraySegment<double> RfPhase
        {
            get
            {
                // The getter returns an empty segment; the computed phase is held only in the
                // private arrays.
                return new ArraySegment<double>();
            }
            set
            {
                // Existing arrays are removed first, so an empty curve clears this object's phase
                // correction and marks the data invalid.
                this.m_ReceiverApis[0].RemovePhaseCorrection(0, m_LowRfPhase);
                this.m_ReceiverApis[1].RemovePhaseCorrection(0, m_HighRfPhase);
                if (value.Count == 0)
                {
                    this.m_ValidCorrectionData = false;
                    return;
                }
                // Each array is sized at twice its receiver's correction filter size and
                // reallocated only when that size differs.
                if (this.m_LowRfPhase == null || this.m_LowRfPhase.Length != (m_ReceiverApis[0].CorrectionFilterSize * 2))
                {
                    m_LowRfPhase = new double[m_ReceiverApis[0].CorrectionFilterSize * 2];
                }
                if (this.m_HighRfPhase == null || this.m_HighRfPhase.Length != (m_ReceiverApis[1].CorrectionFilterSize * 2))
                {
                    m_HighRfPhase = new double[m_ReceiverApis[1].CorrectionFilterSize * 2];
                }
                // For example a 100 MHz input sample rate gives 200 MHz of bandwidth; with 400
                // points each bin is 0.5 MHz, and an NCO delta of -1 MHz gives an offset of -2
                // bins.
                double IfStep = GetBw() / value.Count;
                double NcoOffset = this.m_LowNcoControl.DeltaFrequency / IfStep;
                FillInPhaseArray(m_LowRfPhase, value, NcoOffset);
                NcoOffset = this.m_HighNcoControl.DeltaFrequency / IfStep;
                FillInPhaseArray(m_HighRfPhase, value, NcoOffset);
                this.m_ValidCorrectionData = true;
                if (m_CompensationState)
                {
                    this.m_ReceiverApis[0].AddPhaseCorrection(0, this.m_LowRfPhase);
                    this.m_ReceiverApis[1].AddPhaseCorrection(0, this.m_HighRfPhase);
                }
            }
        }
        public override void Bind(HardwareManager hwMgr)
        {
            // Shares the list lookup with ReBind, which refreshes only the receivers and leaves
            // the NCO controls in place.
            ReBind(hwMgr);
            this.m_LowNcoControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            this.m_HighNcoControl = hwMgr.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            //Get the list of receiver APIs
            this.m_ReceiverApis = hwMgr.GetHardwareList<ReceiverApiWrapper>(ReceiverApiName);
            this.m_ReceiverApis.Reverse();   // reverse to get low and high to same* order
            return false;
        }

        public override void Invalidate()
        {
            this.m_ReceiverApis[0].RemovePhaseCorrection(0, m_LowRfPhase);
            this.m_ReceiverApis[1].RemovePhaseCorrection(0, m_HighRfPhase);
            this.m_ValidCorrectionData = false;
  
        }
 
        /// <summary>
        /// Zero when no receivers are bound or the first has no API, which makes the bin width in
        /// the setter zero as well.
        /// </summary>
        private double GetBw()
        {
            double stepBW = 0;
            if(this.m_ReceiverApis  != null)
            {
                if (this.m_ReceiverApis[0].ReceiverApi != null)
                {
                    stepBW = ((ReceiverSettings)(this.m_ReceiverApis[0].ReceiverApi)).Channels[0].InputSampleRate * 2;
                }
            }
            return stepBW;
        }

        /// <summary>
        /// Copies a window of the curve centred on its midpoint and shifted by offset bins,
        /// interpolating linearly by the fractional part. With offset -2, 400 points and a 256-long
        /// target, the start is -2 + 72 = 70, and with no fraction entry i is curve[70+i].
        /// </summary>
        private void FillInPhaseArray(double[] difPhase, ArraySegment<double> rfPhase, double offset)
        {

            int wholePart = (int)Math.Floor(offset);
            double remainder = offset - wholePart;

            wholePart = wholePart + (int)((rfPhase.Count - difPhase.Length) / 2);

            for (int i = 0; i < difPhase.Length; i++)
            {
                difPhase[i] = rfPhase.Array[(int)(rfPhase.Offset + wholePart + i)];
                // The blend reads index i+1, so when the fraction exceeds 1e-6 the window needs
                // one extra point past its end.
                if (remainder > 1e-6)
                {
                    difPhase[i] = difPhase[i] + ((rfPhase.Array[rfPhase.Offset + wholePart + i + 1] - rfPhase.Array[rfPhase.Offset + wholePart + i])* remainder);
                }
            }
        }

    }
}

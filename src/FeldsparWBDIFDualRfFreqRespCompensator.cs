/*
 * Splits one RF flatness curve into two correction arrays, one per receiver. Each array is shifted
 * by that receiver's NCO frequency offset, expressed in IF bins, and linearly interpolated. Bind
 * must run before the flatness setter or Invalidate, because they index the receiver list and the
 * setter reads the two NCO controls Bind fetches. The setter rebuilds both arrays, records the
 * offsets and bin width it used, and marks the data valid; the compensation state then decides
 * whether the arrays are installed in the receivers. Invalidate and an empty curve both remove the
 * arrays and clear the valid flag.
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
    /// <summary>
    /// The declared type of each attribute specifies the "kind" of compensator to assume in the XML.
    /// Transform compensators are passed independently into the callable hardware and allow it to perform
    ///     its own interpolation.
    /// Gain compensators extend the IAmplitudeCorrection.  They are passed to the hardware by interpolating
    ///     onto the current "grid".
    /// </summary>
    public class FeldsparWBDIFDualRfFreqRespCompensator : FeldsparRfFreqRespCompensator
    {

        /// <summary>
        /// Index 0 takes the low array and index 1 the high array; Bind and ReBind reverse the list
        /// as fetched to get that order.
        /// </summary>
        List<ReceiverApiWrapper> m_ReceiverApis;
        private Aif255NCOControl m_LowNcoControl;
        private Aif255NCOControl m_HighNcoControl;
        double[] m_LowRfFlatness;
        double[] m_HighRfFlatness;
        /// <summary>
        /// Last offsets in IF bins and last bin width from the flatness setter, exposed read-only;
        /// they stay zero until a non-empty curve is set.
        /// </summary>
        double m_StoredLowOffset;
        double m_StoredHighOffset;
        double m_IFStep;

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
                    // Acts only once corrections were computed; before that the state is just
                    // recorded, and a later flatness set installs the arrays if it is on.
                    if (this.m_ReceiverApi != null && this.m_ValidCorrectionData)
                    {
                        this.m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfFlatness);
                        this.m_ReceiverApis[0].AddFlatnessCorrection(0, m_LowRfFlatness);
                        this.m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfFlatness);
                        this.m_ReceiverApis[1].AddFlatnessCorrection(0, m_HighRfFlatness);
                    }
                }
                else 
                {
                    if (this.m_ReceiverApi != null && this.m_ValidCorrectionData)
                    {
                        this.m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfFlatness);
                        this.m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfFlatness);
                    }
                }

            }
        }

        public override ArraySegment<double> RfFlatness
        {
            get
            {
                // The getter hands back an empty segment; the computed arrays are read through
                // LowFlatness and HighFlatness.
                return new ArraySegment<double>();
            }
            set
            {
                // Old arrays come out first, so an empty curve leaves the receivers with no
                // flatness correction from this object.
                this.m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfFlatness);
                this.m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfFlatness);
                if (value.Count == 0)
                {
                    this.m_ValidCorrectionData = false;
                    return;
                }
                // Each array holds twice its receiver's correction filter size and is reallocated
                // only when that size changes, so LowFlatness and HighFlatness keep returning the
                // same arrays across same-size updates.
                if (this.m_LowRfFlatness == null || this.m_LowRfFlatness.Length != (this.m_ReceiverApis[0].CorrectionFilterSize * 2))
                {
                    this.m_LowRfFlatness = new double[this.m_ReceiverApis[0].CorrectionFilterSize * 2];
                }
                if (this.m_HighRfFlatness == null || this.m_HighRfFlatness.Length != (this.m_ReceiverApis[1].CorrectionFilterSize * 2))
                {
                    this.m_HighRfFlatness = new double[this.m_ReceiverApis[1].CorrectionFilterSize * 2];
                }
 
                // Bin width is the full bandwidth over the point count: a 100 MHz input sample
                // rate gives 200 MHz, 400 points give 0.5 MHz per bin, and an NCO delta of 1.25
                // MHz becomes an offset of 2.5 bins.
                double IfStep = GetBw() / value.Count;
                double NcoOffset = this.m_LowNcoControl.DeltaFrequency / IfStep;
                m_StoredLowOffset = NcoOffset;
                m_IFStep = IfStep;
                FillInFlatnessArray(m_LowRfFlatness, value, NcoOffset);
                NcoOffset = this.m_HighNcoControl.DeltaFrequency / IfStep;
                m_StoredHighOffset = NcoOffset;
                FillInFlatnessArray(m_HighRfFlatness, value, NcoOffset);
                this.m_ValidCorrectionData = true;
                // Arrays are installed only while compensation is on; otherwise they wait for the
                // state setter.
                if (m_CompensationState)
                {
                    this.m_ReceiverApis[0].AddFlatnessCorrection(0, this.m_LowRfFlatness);
                    this.m_ReceiverApis[1].AddFlatnessCorrection(0, this.m_HighRfFlatness);
                }
            }
        }
        public double HighOffset
        {
            get { return this.m_StoredHighOffset; }
        }
        public double LowOffset
        {
            get { return this.m_StoredLowOffset; }
        }
        public double[] LowFlatness
        {
            get { return this.m_LowRfFlatness; }
        }
        public double[] HighFlatness
        {
            get { return this.m_HighRfFlatness; }
        }
        public double IFStep
        {
            get { return m_IFStep; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            //Get the list of receiver APIs
            this.m_ReceiverApis = hwMgr.GetHardwareList<ReceiverApiWrapper>(ReceiverApiName);
            this.m_ReceiverApis.Reverse();   // reverse to get low and high to same* order

            this.m_LowNcoControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            this.m_HighNcoControl = hwMgr.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;
        }

        /// <summary>
        /// Refreshes only the receiver list, keeping the NCO controls from Bind, and reports false.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            this.m_ReceiverApis = hwMgr.GetHardwareList<ReceiverApiWrapper>(ReceiverApiName);
            this.m_ReceiverApis.Reverse();   // reverse to get low and high to same* order
            return false;
        }
        public override void Invalidate()
        {
            this.m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfFlatness);
            this.m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfFlatness);
            this.m_ValidCorrectionData = false;
        }


        /// <summary>
        /// Returns 0 when no receivers are bound or the first has no API; otherwise twice the first
        /// channel's input sample rate.
        /// </summary>
        public override double GetBw()
        {
            double stepBW = 0;
            if(this.m_ReceiverApis != null)
            {
                if (this.m_ReceiverApis[0].ReceiverApi != null)
                {
                    stepBW = ((ReceiverSettings)this.m_ReceiverApis[0].ReceiverApi).Channels[0].InputSampleRate * 2;
                }
            }
            return stepBW;
        }

        /// <summary>
        /// Sums the correction filter sizes of all bound receivers, so two of 128 give 256, half
        /// the combined length of the two arrays.
        /// </summary>
        public override uint GetFilterSize()
        {
            uint filterSize = 0;
            for (int i = 0; i < m_ReceiverApis.Count; i++)
            {
                filterSize += (uint)m_ReceiverApis[i].CorrectionFilterSize;
            }
            return filterSize;
        }


        /// <summary>
        /// Copies a window of the curve centred on its midpoint and shifted by offset bins,
        /// blending each point with the next by the fractional part. With 400 points, a 256-long
        /// target and offset 2.5, the start is 2 + 72 = 74, and entry i is curve[74+i] plus half of
        /// curve[75+i] minus curve[74+i].
        /// </summary>
        private void FillInFlatnessArray(double[] difFlatness, ArraySegment<double> rfFlatness, double offset)
        {
            int wholePart = (int)Math.Floor(offset);
            // A negative offset such as -2.3 floors to -3 with remainder 0.7.
            double remainder = offset - wholePart;

            wholePart = wholePart + (int)((rfFlatness.Count - difFlatness.Length) / 2);
            for (int i = 0; i < difFlatness.Length; i++)
            {
                // Indices are taken from the segment's Offset in the underlying array; the caller
                // must keep the start at 0 or above and the last index read inside the curve.
                difFlatness[i] = rfFlatness.Array[(int)(rfFlatness.Offset + wholePart + i)];
                // Fractions at or below 1e-6 skip the blend, so the read of index i+1 happens only
                // for fractional offsets.
                if (remainder > 1e-6)
                {
                    difFlatness[i] = difFlatness[i] + ((rfFlatness.Array[rfFlatness.Offset + wholePart + i + 1] - rfFlatness.Array[rfFlatness.Offset + wholePart + i]) * remainder);
                }
            } 
        }
    }

}

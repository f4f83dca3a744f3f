/*
 * Feeds calibration values into a noise correction model whose DANL calculation lives in the base
 * class. Bind attaches handlers to a set of named calibration files, and each change event copies
 * the reported value into shared inherited state. Most values go into a per-band
 * NoiseModelParameters entry in m_NoiseModelParameters. The excess ADC noise density, the second
 * RF gain offset and the first band break go into single fields instead. CalculateDANL then copies
 * the stored gain offset into the inherited property before running the base calculation, so
 * values reach the model only after Bind has run and a file has reported a change.
 */
using System;
using System.Collections.Generic;
using Agilent.SA.Physics.HardwareManager;
using Agilent.SA.SignalProcessing;
using Agilent.Firmware.Physics;
using Agilent.SAPhysics;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

using hardware = HardwareNative.Hardware;

namespace HADS
{
    /// <summary>
    /// a noise correction class
    /// </summary>
    public class RFPreselBypassRf2NoiseCorrectionCompensator : NoiseCorrectionCompensatorG1
    {
        /// <summary>
        /// Holds the value from the last second RF gain offset event for any band above zero. It
        /// starts at 0.0, so CalculateDANL passes 0.0 until that file reports a change.
        /// </summary>
        private double m_RfSecondGainOffset;

        /// <summary>
        /// Does no setup of its own; no handler is attached until Bind is called.
        /// </summary>
        public RFPreselBypassRf2NoiseCorrectionCompensator()
        {
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Runs the base binding before any handler here is attached.
            base.Bind(hwMgr);

            // Each file is looked up by name and cast with as, so a missing file or one that is
            // not a BasicCalFile gives null. Such a file is skipped without error, and its values
            // never reach this model.
            BasicCalFile file = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2InputNoiseDensity") as BasicCalFile;

            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselBypassRf2InputNoiseDensityRowChanged);
            }

            file = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2BackEndNoiseDensity") as BasicCalFile;

            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselBypassRf2BackEndNoiseDensityRowChanged);
            }

            file = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2FlatInputNoise") as BasicCalFile;

            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselBypassRf2FlatInputNoiseRowChanged);
            }

            file = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2InputNoiseSlope") as BasicCalFile;

            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselBypassRf2InputNoiseSlopeRowChanged);
            }

            file = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2ExcessADCNoiseDensity") as BasicCalFile;

            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselBypassRf2ExcessADCNoiseDensityRowChanged);
            }

            file = AlignDataFactory.Instance.GetCalFile("RFPreselSecondRfGainOffset") as BasicCalFile;

            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselSecondRfGainOffsetRowChanged);
            }

            file = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2TempAtTimeOfDANL") as BasicCalFile;

            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselBypassRf2TempAtTimeOfDANLRowChanged);
            }

            file = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2TempCoefficient") as BasicCalFile;

            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselBypassRf2TempCoefficientRowChanged);
            }

            // The band-break file is also watched, but its handler reads only one index.
            file = AlignDataFactory.Instance.GetCalFile("MixingBandBreaks") as BasicCalFile;

            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MixingBandBreaksRowChanged);
            }
        }

        public override void CalculateDANL(
            NoiseCorrectionCompensatorParams parms,
            List<DataBucket> bucketList,
            int startIdx)
        {
            // Set just before delegating so that the base calculation sees the latest offset
            // rather than whatever the property held before.
            RfPreselSecondInputOffset = m_RfSecondGainOffset;
            base.CalculateDANL(parms, bucketList, startIdx);
        }

        /// <summary>
        /// Stores input noise density per band. Every per-band handler below follows the same
        /// pattern: skip index zero or below, then find or create the band entry and set one field.
        /// </summary>
        private void RFPreselBypassRf2InputNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int bandNo = e.Index;
            // ignore the band zero column
            if (bandNo <= 0)
            {
                return;
            }
            double value = e.Value;

            // The key depends only on the band number, so all per-band files share one entry per
            // band. For example, an input density event for band 3 creates the entry, and a later
            // slope event for band 3 fills SlopedInputNoiseDensity on that same object.
            string key = BandPathHashKey.BuildBandPathHashKey(bandNo);
            NoiseModelParameters p;
            if (m_NoiseModelParameters.ContainsKey(key))
            {
                // The stored value is cast back to NoiseModelParameters because the table returns
                // it untyped here.
                p = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                // The first event for a band creates its entry, and any field not yet reported
                // keeps the default of a new NoiseModelParameters.
                p = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, p);
            }
            p.InputNoiseDensity = value;
        }

        /// <summary>
        /// Sets BackEndNoiseDensity using the same find-or-create step as above.
        /// </summary>
        private void RFPreselBypassRf2BackEndNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int bandNo = e.Index;
            // ignore the band zero column
            if (bandNo <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(bandNo);
            NoiseModelParameters p;
            if (m_NoiseModelParameters.ContainsKey(key))
            {
                p = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                p = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, p);
            }
            p.BackEndNoiseDensity = value;
        }

        /// <summary>
        /// Sets FlatInputNoiseDensity on the shared band entry.
        /// </summary>
        private void RFPreselBypassRf2FlatInputNoiseRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int bandNo = e.Index;
            // ignore the band zero column
            if (bandNo <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(bandNo);
            NoiseModelParameters p;
            if (m_NoiseModelParameters.ContainsKey(key))
            {
                p = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                p = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, p);
            }
            p.FlatInputNoiseDensity = value;
        }

        /// <summary>
        /// Sets SlopedInputNoiseDensity on the shared band entry.
        /// </summary>
        private void RFPreselBypassRf2InputNoiseSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int bandNo = e.Index;
            // ignore the band zero column
            if (bandNo <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(bandNo);
            NoiseModelParameters p;
            if (m_NoiseModelParameters.ContainsKey(key))
            {
                p = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                p = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, p);
            }
            p.SlopedInputNoiseDensity = value;
        }

        /// <summary>
        /// Reads the same kind of index as the per-band files, but keeps only one value.
        /// </summary>
        private void RFPreselBypassRf2ExcessADCNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int bandNo = e.Index;
            // ignore the band zero column
            if (bandNo <= 0)
            {
                return;
            }
            double value = e.Value;

            // Every band above zero writes the same field, so if bands 1 through 4 report, the
            // value from the last event to arrive is kept.
            m_ExcessADCNoiseDensityNPRU = value;
        }

        /// <summary>
        /// Sets TempAtNoiseCorrectionAdj for the band, together with the coefficient handler below.
        /// </summary>
        private void RFPreselBypassRf2TempAtTimeOfDANLRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int bandNo = e.Index;
            // ignore the band zero column
            if (bandNo <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(bandNo);
            NoiseModelParameters p;
            if (m_NoiseModelParameters.ContainsKey(key))
            {
                p = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                p = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, p);
            }
            p.TempAtNoiseCorrectionAdj = value;
        }

        /// <summary>
        /// Sets NoiseCorrectionTempSlope on the shared band entry.
        /// </summary>
        private void RFPreselBypassRf2TempCoefficientRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int bandNo = e.Index;
            // ignore the band zero column
            if (bandNo <= 0)
            {
                return;
            }
            double value = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(bandNo);
            NoiseModelParameters p;
            if (m_NoiseModelParameters.ContainsKey(key))
            {
                p = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                p = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, p);
            }
            p.NoiseCorrectionTempSlope = value;
        }

        /// <summary>
        /// Like the ADC handler, this keeps a single value, and later band events overwrite earlier
        /// ones.
        /// </summary>
        private void RFPreselSecondRfGainOffsetRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int bandNo = e.Index;
            // ignore the band zero column
            if (bandNo <= 0)
            {
                return;
            }
            double value = e.Value;

            // This value is used only when CalculateDANL next runs.
            m_RfSecondGainOffset = value;
        }

        /// <summary>
        /// Does not skip index zero; the switch below does the filtering.
        /// </summary>
        private void MixingBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int bandNo = e.Index;
            double value;
            // Only index 1 is used, and its value goes into slot 0 of m_BandStopFrequencies. Every
            // other index, including 0 and 2, leaves the array unchanged.
            switch (bandNo)
            {
                case 1: value = e.Value; m_BandStopFrequencies[0] = value; break;
                default: break;
            }

        }
    }
}

/*
 * Reads one ratio-interpolation record from a calibration table and uses it to derive filter
 * coefficients for some table states from others, or to measure how well that derivation matches.
 * The constructor parses a 16-slot header followed by four equal-length lists of zone and offset
 * numbers. SetZoneSize turns each zone/offset pair into a flat state index (zone * zoneSize +
 * offset), and it must run before the getters, Interpolate, CreateCoeffs or CheckTestStates, since
 * they all read the state lists it builds. EvaluateRatios does the work for every mode: each input
 * state's spectrum is scaled by the measure/reference spectrum ratio, then either written back as
 * an output state or compared with that output state's spectrum to find the largest error.
 * CreateCoeffs also writes the worst-error location and error back into the table.
 */
using System;
using System.Collections.Generic;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SA.BackusDsp;

namespace HADS
{
    /// <summary>
    /// Holds one record's zone/offset pairs plus the flat state indices derived from them for the
    /// current zone size.
    /// </summary>
    public class FilterRatioInterpolator : IFilterInterpolator
    {
        private int m_referenceZone;// refer to zone number of applet
        private int m_referenceOffset;// reference offset says where state index inside this zone
        /// <summary>
        /// Flat indices derived by SetZoneSize; they stay at their previous values when the
        /// reference or measure offset does not fit the zone size.
        /// </summary>
        private int m_referenceState;
        private int m_measureZone;
        private int m_measureOffset;
        private int m_measureState;
        /// <summary>
        /// Loaded from the table, then moved by EvaluateRatios to the output with the largest error
        /// when the dynamic flag is set.
        /// </summary>
        private int m_worseErrorZone;
        private int m_worseErrorOffset;
        /// <summary>
        /// Set to -1 by SetZoneSize when the worst-error offset does not fit the zone size, so that
        /// no output state matches it.
        /// </summary>
        private int m_worseErrorState;
        private double m_maxError;
        private double m_fc;
        private double m_bw;
        /// <summary>
        /// True only when table slot 10 holds exactly 1.0.
        /// </summary>
        private bool m_dynamicErrorState;
        /// <summary>
        /// Entry i of each list forms one mapping: input (zone, offset) feeds output (zone,
        /// offset).
        /// </summary>
        private List<int> m_inputZones;
        private List<int> m_inputOffsets;
        private List<int> m_inputStates;
        /// <summary>
        /// Output states are the table entries that Interpolate overwrites; input states are the
        /// entries it reads.
        /// </summary>
        private List<int> m_outputZones;
        private List<int> m_outputOffsets;
        private List<int> m_outputStates;
        /// <summary>
        /// Starts at 0, so SetZoneSize also relies on its null checks to force the first build.
        /// </summary>
        private int m_zoneSize; // Indicator last zoneSize
        private string m_calTable;
        /// <summary>
        /// Position of this record's first header slot in the table; CreateCoeffs adds header
        /// offsets to it when writing results back.
        /// </summary>
        private int m_tableOffset;

        /// <summary>
        /// On return, index points just past this record, so the caller can parse the next one.
        /// Example: index 100 with ratioSize 3 reads the header at 100..115 and the four lists at
        /// 116..127, and returns 128.
        /// </summary>
        public FilterRatioInterpolator(string CalFile, ref int index)
        {
            m_calTable = CalFile;
            m_tableOffset = index;
            BasicCalFile table = AlignDataFactory.Instance.GetCalFile(m_calTable) as BasicCalFile;
            m_referenceZone = (int)table[index];
            m_referenceOffset = (int)table[index + 1];
            m_measureZone = (int)table[index + 2];
            m_measureOffset = (int)table[index + 3];
            // Length shared by all four lists that follow the header.
            Int32 ratioSize = (int)table[index + 4];
            m_worseErrorZone = (int)table[index + 5];
            m_worseErrorOffset = (int)table[index + 6];
            m_maxError = table[index + 7];
            m_fc = table[index + 8];
            m_bw = table[index + 9];
            m_dynamicErrorState = (table[index + 10] == 1.0);

            m_inputZones = new List<int>(ratioSize);
            m_inputOffsets = new List<int>(ratioSize);
            m_outputZones = new List<int>(ratioSize);
            m_outputOffsets = new List<int>(ratioSize);

            // Header slots 11 to 15 are reserved and never read.
            index = index + RatioHeaderOffset.FirstInputEntry; // First input entry (8 * 2)

            // The four lists are stored back to back in the order input zones, input offsets,
            // output zones, output offsets, so these loops must keep that order.
            for (int i = 0; i < ratioSize; i++)
            {
                m_inputZones.Add((int)table[index++]);
            }
            for (int i = 0; i < ratioSize; i++)
            {
                m_inputOffsets.Add((int)table[index++]);
            }
            for (int i = 0; i < ratioSize; i++)
            {
                m_outputZones.Add((int)table[index++]);
            }
            for (int i = 0; i < ratioSize; i++)
            {
                m_outputOffsets.Add((int)table[index++]);
            }
        }

        /// <summary>
        /// This method should be used as a sequential call with SetZoneSize and it will only be called once for a particular zoneSize.
        ///  e.g. => SetZoneSize() then GetOutputStates().
        /// </summary>
        public virtual List<int> GetOutputStates()
        {
            // Works on a copy, so the caller cannot change the stored list. Remove drops only the
            // first match, and nothing when the worst state is -1 or absent. This matches the
            // states Interpolate writes, since it skips that state.
            List<int> results = new List<int>(m_outputStates);
            results.Remove(m_worseErrorState);
            return results;
        }

        /// <summary>
        /// This method has to be called after GetOutputStates().
        ///  e.g. => SetZoneSize(), GetOutputStates(), then GetCoeffGenStates().
        /// </summary>
        public virtual List<int> GetCoeffGenStates()
        {
            // Output states come first, then input states; duplicates are kept. The reference and
            // measure states are not included.
            List<int> results = new List<int>();
            results.AddRange(m_outputStates);
            results.AddRange(m_inputStates);
            return results;
        }

        /// <summary>
        /// Returns the value read from the table until CreateCoeffs replaces it with a newly
        /// computed one.
        /// </summary>
        public virtual double GetModelError()
        {
            return m_maxError;
        }

        public virtual int GetWorstErrorState()
        {
            return m_worseErrorState;
        }

        /// <summary>
        /// This method should be called first in case zoneSize has changed or if it's the first time. If zoneSize is same as old 
        /// zone size, assignments are not made and works as a cheap no-op. After calling this method, GetOutputStates() and 
        /// GetCoeffGenStates() can be called.
        /// </summary>
        public virtual void SetZoneSize(int zoneSize)
        {
            // Rebuilds only when the size changes or the lists were never built. Example: zoneSize
            // 4 maps zone 2, offset 1 to state 9.
            if (zoneSize != m_zoneSize || m_inputStates == null || m_outputStates == null)
            {
                List<int> inputStates = new List<int>(m_inputZones.Count);
                List<int> outputStates = new List<int>(m_inputZones.Count);
                // If either the reference or the measure offset does not fit, both lists are left
                // empty, so later evaluations loop over nothing.
                if (m_referenceOffset < zoneSize && m_measureOffset < zoneSize)
                {
                    m_referenceState = zoneSize * m_referenceZone + m_referenceOffset;                    
                    m_measureState = zoneSize * m_measureZone + m_measureOffset;

                    if (m_worseErrorOffset < zoneSize)
                    {
                        m_worseErrorState = zoneSize * m_worseErrorZone + m_worseErrorOffset;
                    }
                    else
                    {
                        m_worseErrorState = -1;
                    }

                    // Pairs where either offset is at least zoneSize are dropped together, which
                    // keeps input and output lists aligned by index even though they no longer
                    // align with the table lists.
                    for (int i = m_outputZones.Count, j = 0; j < i; j++)
                    {
                        if (m_inputOffsets[j] < zoneSize && m_outputOffsets[j] < zoneSize)
                        {
                            inputStates.Add(m_inputZones[j] * zoneSize + m_inputOffsets[j]);
                            outputStates.Add(m_outputZones[j] * zoneSize + m_outputOffsets[j]);
                        }
                    }
                }

                inputStates.TrimExcess();
                outputStates.TrimExcess();
                m_inputStates = inputStates;
                m_outputStates = outputStates;
                // Recorded so that EvaluateRatios can split a state back into zone and offset with
                // the same size.
                m_zoneSize = zoneSize;
            }
        }

        /// <summary>
        /// Interpolate and mutate the table elements with calculated values, except the worse error state.
        /// </summary>
        public virtual void Interpolate(StepCalComplexResult[] stepCalFilterTable)
        {
            // Fs, bw and fc are passed as zero because the NoEval path never computes an error.
            EvaluateRatios(stepCalFilterTable, 0, 0, 0, EvalType.NoEval);
        }

        /// <summary>
        /// Calculate the maximum absolute error, stepCalFilterTable will not be changed.
        /// </summary>
        public virtual double CreateCoeffs(StepCalComplexResult[] stepCalFilterTable, double Fs)
        {
            // FullEval checks every pair, including the worst-error state. When the dynamic flag
            // is set, this can move the worst-error zone and offset that are written below.
            m_maxError = EvaluateRatios(stepCalFilterTable, Fs, m_bw, m_fc, EvalType.FullEval);
            BasicCalFile table = AlignDataFactory.Instance.GetCalFile(m_calTable) as BasicCalFile;
            // Writes into the same cal file the constructor read, at this record's header slots.
            table[RatioHeaderOffset.WorseErrorZone + m_tableOffset] = m_worseErrorZone;
            table[RatioHeaderOffset.WorseErrorOffset + m_tableOffset] = m_worseErrorOffset;
            table[RatioHeaderOffset.MaxError + m_tableOffset] = m_maxError;
            return m_maxError;
        }

        /// <summary>
        /// Check only the worse error state. stepCalFilterTable will not be changed.
        /// </summary>
        public virtual double CheckTestStates(StepCalComplexResult[] stepCalFilterTable, double Fs)
        {
            // Only pairs whose output is the worst-error state are checked, so the result is 0
            // when that state is -1 or matches no pair.
            return EvaluateRatios(stepCalFilterTable, Fs, m_bw, m_fc, EvalType.TestEval);
        }

        #region Local Classes, Helpers

        /// <summary>
        /// Slot positions of the record header, relative to the record start; the constructor's
        /// literal offsets 0 to 10 follow this layout.
        /// </summary>
        private class RatioHeaderOffset
        {
            public const int ReferenceZone = 0;
            public const int ReferenceOffset = 1;
            public const int MeasureZone = 2;
            public const int MeasureOffset = 3;
            public const int NumberOfRatioStates = 4;
            public const int WorseErrorZone = 5;
            public const int WorseErrorOffset = 6;
            public const int MaxError = 7;
            public const int Fc = 8;
            public const int Bw = 9;
            public const int DynamicErrorState = 10;
            public const int Reserved1 = 11;
            public const int Reserved2 = 12;
            public const int Reserved3 = 13;
            public const int Reserved4 = 14;
            public const int Reserved5 = 15;
            public const int FirstInputEntry = 16;
        }

        /// <summary>
        /// NoEval writes interpolated coefficients and skips the worst state; TestEval measures
        /// error on the worst state only; FullEval measures error on every pair.
        /// </summary>
        private enum EvalType
        {
            NoEval,
            TestEval,
            FullEval
        }

        /// <summary>
        /// Needs SetZoneSize to have run. The reference and measure spectra are taken once, before
        /// any table entry is replaced. In NoEval mode, a later pair whose input is an earlier
        /// pair's output reads the replaced entry.
        /// </summary>
        private double EvaluateRatios(StepCalComplexResult[] stepCalFilterTable, double Fs, double bw, double fc, EvalType evaluate)
        {
            // Run DSP routines, mutating each table entry as we go.

            Complex[] referenceCoeffs = stepCalFilterTable[m_referenceState].Coefficients;
            Complex[] measureCoeffs = stepCalFilterTable[m_measureState].Coefficients;

            DspVector referenceFFT = FilterInterpolatorHelper.GetFFT(referenceCoeffs);
            DspVector measureFFT = FilterInterpolatorHelper.GetFFT(measureCoeffs);

            double maxError = 0;
            for (int i = 0; i < m_inputStates.Count; i++)
            {
                int outputState = m_outputStates[i];
                // Together with the next test, this selects the pairs: NoEval passes every output
                // except the worst state, TestEval passes only the worst state, and FullEval
                // passes all.
                if (evaluate != EvalType.NoEval || outputState != m_worseErrorState)
                {
                    if (evaluate != EvalType.TestEval || outputState == m_worseErrorState)
                    {
                        StepCalComplexResult stepCacRes = stepCalFilterTable[m_inputStates[i]];
                        Complex[] inputCoeffs = stepCacRes.Coefficients;
                        DspVector tempIO = FilterInterpolatorHelper.GetFFT(inputCoeffs);

                        // The spectrum data is interleaved, so bin j sits at 2j (real) and 2j+1
                        // (imaginary).
                        for (int j = 0; j < tempIO.Points; j++)
                        {
                            int index = j << 1;
                            Complex refCplx = new Complex(referenceFFT.ArraySegmentDouble[index], referenceFFT.ArraySegmentDouble[index + 1]);
                            // Bins whose reference magnitude is at most 1e-7 keep the input value
                            // unscaled, which avoids dividing by a near-zero value.
                            if (refCplx.Mag() > 1e-7)
                            {
                                Complex tempIOCpx = new Complex(tempIO.ArraySegmentDouble[index], tempIO.ArraySegmentDouble[index + 1]);
                                Complex measureCpx = new Complex(measureFFT.ArraySegmentDouble[index], measureFFT.ArraySegmentDouble[index + 1]);
                                // Scales each bin by measure/reference. Example: input 4, measure
                                // 1, reference 2 gives 2.
                                tempIOCpx = tempIOCpx * measureCpx / refCplx;
                                tempIO.ArraySegmentDouble[index] = tempIOCpx.re;
                                tempIO.ArraySegmentDouble[index + 1] = tempIOCpx.im;
                            }
                        }

                        if (evaluate != EvalType.NoEval)
                        {
                            // Compares against the output state's current coefficients, and the
                            // table is not modified in this path.
                            DspVector denomFFT = FilterInterpolatorHelper.GetFFT(stepCalFilterTable[outputState].Coefficients);
                            double error = FilterInterpolatorHelper.GetMagnitudeError(denomFFT, tempIO, Fs, bw, fc);
                            if (error > maxError)
                            {
                                maxError = error;
                                // Example: a worst state of 9 with zone size 4 gives zone 2 and
                                // offset 1 through DivRem.
                                if (m_dynamicErrorState)
                                {
                                    m_worseErrorState = outputState;
                                    m_worseErrorZone = Math.DivRem(m_worseErrorState, m_zoneSize, out m_worseErrorOffset);
                                }
                            }
                        }
                        else
                        {
                            // Converts back to coefficients; the new entry keeps the input state's
                            // step magnitude and delay.
                            inputCoeffs = FilterInterpolatorHelper.GetIFFT(tempIO);
                            stepCalFilterTable[outputState] = new StepCalComplexResult(inputCoeffs, stepCacRes.StepMagnitude, stepCacRes.Delay);
                        }
                    }
                }

            }
            return maxError;
        }
        #endregion
    }
}

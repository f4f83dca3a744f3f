/*
 * Models a group of output filter states as complex-weighted sums of input filter states; the
 * weights and the layout are held in one data block of a calibration file. The constructor reads
 * the block at the given offset and moves the caller's offset past it. SetZoneSize turns the
 * stored zone and offset pairs into state numbers and must run before the other members.
 * Interpolate then fills output states from inputs, CreateCoeffs refits the weights from measured
 * states and writes the block back, and CheckTestStates measures the error at the worst-error
 * state.
 */
using System;
using System.Collections.Generic;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SA.BackusDsp;
using Mapack;

namespace HADS
{
    public class FilterLinearInterpolator
        : IFilterInterpolator
    {
        /// <summary>
        /// Item offsets of the block header, relative to the block start. After FirstInputState
        /// come the input zones, input offsets, output zones, output offsets and weight rows, in
        /// that order.
        /// </summary>
        private struct LinearHeaderOffset
        {
            public const int NumberOfInputStates = 0;
            public const int NumberOfOutputStates = 1;
            public const int WorseErrorZone = 2;
            public const int WorseErrorOffset = 3;
            public const int MaxError = 4;
            public const int Fc = 5;
            public const int Bw = 6;
            public const int DyamicErrorState = 7;
            public const int Reserved1 = 8;
            public const int Reserved2 = 9;
            public const int Reserved3 = 10;
            public const int Reserved4 = 11;
            public const int Reserved5 = 12;
            public const int FirstInputState = 13;
        }
        /// <summary>
        /// Each weight row starts with three reserved items, followed by the real and imaginary
        /// weights interleaved.
        /// </summary>
        private struct CoeffHeaderOffset
        {
            public const int Reserved1 = 0;
            public const int Reserved2 = 1;
            public const int Reserved3 = 2;
            public const int FirstCoeff = 3;
        }

        // data table format
        //      initialize data
        // 0        number of input states
        // 1        number of output states
        // 2        worse error zone
        // 3        worse error offset
        // 4        maximum error
        // 5        fc
        // 6        bw
        // 7        dynamic error state
        // 8        Reserved
        // 9        Reserved
        // 10       Reserved
        // 11       Reserved
        // 12       Reserved
        //
        //      input states
        // 13   1
        // 14   2         zones
        // 15   3
        // 16   4
        // 17   5
        // 18   1
        // 19   2         offsets
        // 20   3
        // 21   4
        // 22   5
        //
        //      interp states
        // 23   1
        // 24   2         zones
        // 25   3
        // 26   4
        // 27   5
        // 28   1
        // 29   2         offsets
        // 30   3
        // 31   4
        // 32   5
        //
        //      interp table
        //      coeff buffer (zone 1, state 4)
        // 33   reserved
        // 34   reserved
        // 35   reserved
        // 36   c1 real  1st coefficient
        // 37.. c1 imag

        private string m_calTable;
        /// <summary>
        /// Start of this block in the cal file, saved before the constructor advances the index, so
        /// WriteCalFile can rewrite the block in place.
        /// </summary>
        private int m_tableOffset;
        private double m_maxError;
        private int m_worseErrorZone;
        private int m_worseErrorOffset;
        /// <summary>
        /// State number of the worst-error output, or -1 when its offset does not fit in the zone.
        /// GetOutputStates leaves it out, so the manager keeps it measured and it can serve as the
        /// test state.
        /// </summary>
        private int m_worseErrorState;
        /// <summary>
        /// Zones and offsets are kept as parallel lists, as read from the file. The state lists
        /// derived from them stay null until the first SetZoneSize.
        /// </summary>
        private List<int> m_inputZones;
        private List<int> m_inputOffsets;
        private List<int> m_inputStates;
        private List<int> m_outputZones;
        private List<int> m_outputOffsets;
        private List<int> m_outputStates;
        /// <summary>
        /// Weights indexed by raw output entry and input entry, both in file order.
        /// </summary>
        private Complex[,] m_interpTable;
        private double m_fc;
        private double m_bw;
        /// <summary>
        /// When set, CreateCoeffs moves the worst-error state to whichever output fitted worst.
        /// </summary>
        private bool m_dynamicErrorState;
        /// <summary>
        /// Starts at zero; together with the null state lists, this makes the first SetZoneSize
        /// call build them.
        /// </summary>
        private int m_zoneSize;

        /// <summary>
        /// Kept between CreateCoeffs calls so the matrices can be reused.
        /// </summary>
        private Matrix A;
        private Matrix Y;


        public FilterLinearInterpolator(string CalFile, ref int index)
        {
            m_calTable = CalFile;
            m_tableOffset = index;

            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(m_calTable) as BasicCalFile;

            // Because index is passed by ref, every index++ below also advances the caller's
            // position. With 5 inputs and 5 outputs the block takes 13 header items, 20 list items
            // and 5 rows of 3 + 10 items, 98 in all, so the next block starts 98 items later.
            int numInputStates = (int)calFile[index];
            int numOutputStates = (int)calFile[1 + index];
            m_worseErrorZone = (int)calFile[2 + index];
            m_worseErrorOffset = (int)calFile[3 + index];
            m_maxError = calFile[4 + index];
            m_fc = calFile[5 + index];
            m_bw = calFile[6 + index];
            // A flag stored as a number; only exactly 1 counts as set.
            m_dynamicErrorState = calFile[7 + index] == 1;

            // consruct input zones and offsets
            m_inputZones = new List<int>(numInputStates);
            m_inputOffsets = new List<int>(numInputStates);
            m_outputZones = new List<int>(numOutputStates);
            m_outputOffsets = new List<int>(numOutputStates);

            index += LinearHeaderOffset.FirstInputState;
            for (int inIndex = 0; inIndex < numInputStates; inIndex++)
            {
                m_inputZones.Add((int)calFile[index++]);
            }
            for (int inIndex = 0; inIndex < numInputStates; inIndex++)
            {
                m_inputOffsets.Add((int)calFile[index++]);
            }
            for (int outIndex = 0; outIndex < numOutputStates; outIndex++)
            {
                m_outputZones.Add((int)calFile[index++]);
            }
            for (int outIndex = 0; outIndex < numOutputStates; outIndex++)
            {
                m_outputOffsets.Add((int)calFile[index++]);
            }

            // construct interpolation table
            m_interpTable = new Complex[numOutputStates, numInputStates];
            for (int outIndex = 0; outIndex < numOutputStates; outIndex++)
            {
                // Skip the three reserved items that begin each row.
                index += CoeffHeaderOffset.FirstCoeff;
                for (int inIndex = 0; inIndex < numInputStates; inIndex++)
                {
                    double re = calFile[index++];
                    double im = calFile[index++];
                    m_interpTable[outIndex, inIndex] = new Complex(re, im);
                }
            }
        }

        #region IFilterInterpolator Members

        /// <summary>
        /// Works on a copy, so removing the worst-error state leaves m_outputStates unchanged.
        /// </summary>
        public virtual List<int> GetOutputStates()
        {
            List<int> outputStates = new List<int>(m_outputStates);
            outputStates.Remove(m_worseErrorState);
            return outputStates;
        }

        /// <summary>
        /// Outputs and inputs together are what a refit must read from measured data. Unlike
        /// GetOutputStates, this keeps the worst-error state, and duplicates are not removed.
        /// </summary>
        public virtual List<int> GetCoeffGenStates()
        {
            List<int> outputStates = new List<int>();
            outputStates.AddRange(m_outputStates);
            outputStates.AddRange(m_inputStates);
            return outputStates;
        }

        public virtual double GetModelError()
        {
            return m_maxError;
        }

        public virtual int GetWorstErrorState()
        {
            return m_worseErrorState;
        }

        /// <summary>
        /// Example with zone size 20: zone 2 offset 3 maps to state 43, while an offset of 20 or
        /// more does not fit in the zone.
        /// </summary>
        public virtual void SetZoneSize(int zoneSize)
        {
            // whenever the zone size changes, recalc the filter zone model states
            if (zoneSize != m_zoneSize || m_inputStates == null || m_outputStates == null)
            {
                // construct the error state
                m_worseErrorState = m_worseErrorOffset >= zoneSize ? (-1) : zoneSize * m_worseErrorZone + m_worseErrorOffset;

                List<int> inputStates = new List<int>(m_inputZones.Count);
                List<int> outputStates = new List<int>(m_outputZones.Count);

                // construct the input states
                int numStates = m_inputZones.Count;
                for (int inIndex = 0; inIndex < numStates; inIndex++)
                {
                    // Both inputs and outputs need an offset strictly less than zoneSize.
                    if (m_inputOffsets[inIndex] < zoneSize)
                    {
                        inputStates.Add(m_inputZones[inIndex] * zoneSize + m_inputOffsets[inIndex]);
                    }
                    else
                    {
                        // if any required input state is not present then none of the outputs are available
                        inputStates.Clear();
                        break;
                    }
                }

                // if the input states are available then construct the output states
                if (inputStates.Count == numStates)
                {
                    // Inputs are all or none, so weight column i always belongs to inputStates[i].
                    // Outputs are kept one at a time, and only those whose offset fits.
                    numStates = m_outputZones.Count;
                    for (int outIndex = 0; outIndex < numStates; outIndex++)
                    {
                        if (m_outputOffsets[outIndex] < zoneSize)
                        {
                            outputStates.Add(m_outputZones[outIndex] * zoneSize + m_outputOffsets[outIndex]);
                        }
                    }
                }

                inputStates.TrimExcess();
                outputStates.TrimExcess();
                m_inputStates = inputStates;
                m_outputStates = outputStates;
                // Recorded last, so a later call with the same size keeps these lists.
                m_zoneSize = zoneSize;
            }
        }

        /// <summary>
        /// Each produced output becomes the weighted sum of the input states' coefficients, with
        /// step magnitude and delay copied from the first input. The loop runs over the raw output
        /// entries rather than m_outputStates, so outIndex matches the weight row. Entries whose
        /// offset does not fit, and the worst-error state, keep whatever the table already holds.
        /// </summary>
        public virtual void Interpolate(StepCalComplexResult[] stepCalFilterTable)
        {
            // do nothing if no inputs are available
            if (m_inputStates.Count == 0)
            {
                return;
            }

            // get the coefficient length
            int coeffLength = stepCalFilterTable[m_inputStates[0]].Coefficients.Length;

            // apply the interpolation table to each state
            for (int outIndex = 0; outIndex < m_outputOffsets.Count; outIndex++)
            {
                int outputState = m_zoneSize * m_outputZones[outIndex] + m_outputOffsets[outIndex];
                if (m_worseErrorState != outputState && m_outputOffsets[outIndex] < m_zoneSize)
                {
                    Complex[] coeffs = new Complex[coeffLength];

                    Evaluate(stepCalFilterTable, outIndex, coeffs);

                    stepCalFilterTable[outputState] = new StepCalComplexResult(coeffs,
                                                                            stepCalFilterTable[m_inputStates[0]].StepMagnitude,
                                                                            stepCalFilterTable[m_inputStates[0]].Delay);
                }
            }
        }

        //      | Vi1  0   -Vq1  0  |   | Ai1 |   | Vo   |
        //      | Vq1  0    Vi1  0  |   | Aq1 |   | Voq  |
        //      | Vi2  0   -Vq2  0  |   | Ai2 |   | Vi   |
        //   A =| Vq2  0    Vi2  0  | Y=| Aq2 | = | Viq  |
        //      | 0   Vi1  0  -Vq1  |   | Bi1 |   
        //      | 0   Vq1  0   Vi1  |   | Bq1 |   
        //      | 0   Vi2  0  -Vq2  |   | Bi2 |   
        //      | 0   Vq2  0   Vi2  |   | Bq2 |
        public virtual double CreateCoeffs(StepCalComplexResult[] stepCalFilterTable, double Fs)
        {
            // With no inputs or no outputs there is nothing to fit, and the stored error is
            // returned unchanged.
            if (m_inputStates.Count == 0 || m_outputStates.Count == 0)
            {
                return m_maxError;
            }

            // The first input's frequency vector is computed here to learn the number of points;
            // the vectors for later inputs are computed inside the loop.
            DspVector vi = FilterInterpolatorHelper.GetFrequencyVector(stepCalFilterTable[m_inputStates[0]].Coefficients, Fs, m_bw, m_fc);
            int rows = vi.Points;
            int inColumns = m_inputZones.Count;
            int outColumns = m_outputZones.Count;

            if (A == null || A.Rows != 2 * rows || A.Columns != 2 * outColumns)
            {
                A = new Matrix(2 * rows, 2 * inColumns);
            }

            // Y holds one output's frequency response as a single column of 2 * rows values.
            if (Y == null || Y.Rows != 2 * rows)
            {
                Y = new Matrix(2 * rows, 1);
            }

            // first calc the A matrix for linear equal constraint
            for (int inColumn = 0; inColumn < inColumns; inColumn++)
            {
                if (inColumn > 0)
                {
                    vi = FilterInterpolatorHelper.GetFrequencyVector(stepCalFilterTable[m_inputStates[inColumn]].Coefficients, Fs, m_bw, m_fc);
                }

                for (int pointIndex = 0; pointIndex < rows; pointIndex++)
                {
                    // Each frequency point p gives rows 2p and 2p+1, and each input i gives
                    // columns 2i and 2i+1; the vector is read as interleaved real and imaginary
                    // parts. For an input value a + jb and a weight c + jd, row 2p gets a*c - b*d
                    // and row 2p+1 gets b*c + a*d, which are the real and imaginary parts of their
                    // product. So A times the stacked weights gives the complex sum over all
                    // inputs at each point.
                    int viIndex = pointIndex << 1;
                    int aIndex = inColumn << 1;

                    // fist line
                    A[viIndex, aIndex] = vi.ArraySegmentDouble[viIndex];
                    A[viIndex, aIndex + 1] = -vi.ArraySegmentDouble[viIndex + 1];

                    // second line
                    A[viIndex + 1, aIndex] = vi.ArraySegmentDouble[viIndex + 1];
                    A[viIndex + 1, aIndex + 1] = vi.ArraySegmentDouble[viIndex];
                }
            }

            Complex[] newCoeffs = new Complex[stepCalFilterTable[m_inputStates[0]].Coefficients.Length];

            // now calc the Y for each state and solve for interp coeffs
            m_maxError = 0;
            for (int outIndex = 0; outIndex < m_outputOffsets.Count; outIndex++)
            {
                // Outputs whose offset does not fit have no state and keep their old weights.
                if (m_outputOffsets[outIndex] >= m_zoneSize)
                {
                    continue;
                }
                int outputState = m_zoneSize * m_outputZones[outIndex] + m_outputOffsets[outIndex];
                DspVector vo = FilterInterpolatorHelper.GetFrequencyVector(stepCalFilterTable[outputState].Coefficients, Fs, m_bw, m_fc);
                for (int i = 0; i < 2 * rows; i++)
                {
                    // Y uses the same interleaved order, real then imaginary, as the rows of A.
                    Y[i, 0] = vo.ArraySegmentDouble[i];
                }

                // do the interpolation
                Matrix Aq = A.Solve(Y);

                // The solution is read back in pairs, real then imaginary, one pair per input, in
                // the column order of A.
                int index = 0;
                for (int inColumn = 0; inColumn < inColumns; inColumn++)
                {
                    double re = Aq[index++, 0];
                    double im = Aq[index++, 0];
                    m_interpTable[outIndex, inColumn] = new Complex(re, im);
                }

                // The fitted weights are applied to the measured inputs, and the result is
                // compared with the measured output in the frequency domain.
                Evaluate(stepCalFilterTable, outIndex, newCoeffs);

                DspVector vm = FilterInterpolatorHelper.GetFrequencyVector(newCoeffs, Fs, m_bw, m_fc);
                double error = FilterInterpolatorHelper.GetMagError(vo, vm);

                if (error > m_maxError)
                {
                    m_maxError = error;
                    if (m_dynamicErrorState)
                    {
                        m_worseErrorState = outputState;
                        // DivRem splits the state back into zone and offset, which WriteCalFile
                        // then stores. For example, state 43 with zone size 20 gives zone 2 and
                        // offset 3.
                        m_worseErrorZone = Math.DivRem(m_worseErrorState, m_zoneSize, out m_worseErrorOffset);
                    }
                }
            }

            // Writes the block at its original offset; the manager calls Update on the file
            // afterwards.
            WriteCalFile();

            return m_maxError;
        }

        /// <summary>
        /// Returns 0 without checking anything when there is no worst-error state, no inputs or no
        /// outputs.
        /// </summary>
        public virtual double CheckTestStates(StepCalComplexResult[] stepCalFilterTable, double Fs)
        {
            double error = 0;

            if (m_worseErrorState >= 0 && m_inputStates.Count > 0 && m_outputStates.Count > 0)
            {
                Complex[] newCoeffs = new Complex[stepCalFilterTable[m_worseErrorState].Coefficients.Length];
                // The table rows follow the raw zone and offset lists, as in Interpolate and
                // CreateCoeffs, so the row is looked up there.
                int outIndex = -1;
                for (int i = 0; i < m_outputOffsets.Count && outIndex < 0; i++)
                {
                    if (m_outputOffsets[i] < m_zoneSize && m_zoneSize * m_outputZones[i] + m_outputOffsets[i] == m_worseErrorState)
                    {
                        outIndex = i;
                    }
                }
                // Applies the current weights of the matching row and compares the result with the
                // measured value of the worst-error state.
                Evaluate(stepCalFilterTable, outIndex, newCoeffs);

                DspVector vo = FilterInterpolatorHelper.GetFrequencyVector(stepCalFilterTable[m_worseErrorState].Coefficients, Fs, m_bw, m_fc);
                DspVector vm = FilterInterpolatorHelper.GetFrequencyVector(newCoeffs, Fs, m_bw, m_fc);
                error = FilterInterpolatorHelper.GetMagError(vo, vm);
            }

            return error;
        }

        #endregion

        /// <summary>
        /// Each output coefficient k is the sum over inputs of input coefficient k times that
        /// input's weight; with two inputs weighted 0.5 each, the output is their average. The
        /// buffer is cleared first because CreateCoeffs reuses it for every output.
        /// </summary>
        private void Evaluate(StepCalComplexResult[] stepCalFilterTable, int outputIndex, Complex[] output)
        {
            Array.Clear(output, 0, output.Length);

            for (int coeffIndex = 0; coeffIndex < output.Length; coeffIndex++)
            {
                for (int inputIndex = 0; inputIndex < m_inputStates.Count; inputIndex++)
                {
                    output[coeffIndex] = output[coeffIndex] + (stepCalFilterTable[m_inputStates[inputIndex]].Coefficients[coeffIndex] * m_interpTable[outputIndex, inputIndex]);
                }
            }
        }

        /// <summary>
        /// Rewrites the whole block in the layout the constructor reads, with the reserved items
        /// set to -1. The counts come from the raw lists, so the block keeps its size and later
        /// blocks keep their offsets.
        /// </summary>
        private void WriteCalFile()
        {
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(m_calTable) as BasicCalFile;

            int initIndex = m_tableOffset;
            calFile[initIndex++] = m_inputZones.Count;
            calFile[initIndex++] = m_outputZones.Count;
            // The worst-error zone and offset may have been changed by CreateCoeffs when dynamic
            // selection is on.
            calFile[initIndex++] = m_worseErrorZone;
            calFile[initIndex++] = m_worseErrorOffset;
            calFile[initIndex++] = m_maxError;
            calFile[initIndex++] = m_fc;
            calFile[initIndex++] = m_bw;
            calFile[initIndex++] = m_dynamicErrorState ? 1 : 0;
            calFile[initIndex++] = -1;
            calFile[initIndex++] = -1;
            calFile[initIndex++] = -1;
            calFile[initIndex++] = -1;
            calFile[initIndex++] = -1;

            int numInputs = m_inputZones.Count;
            int numOutputs = m_outputZones.Count;
            for (int inputIndex = 0; inputIndex < numInputs; inputIndex++)
            {
                calFile[initIndex++] = m_inputZones[inputIndex];
            }
            for (int inputIndex = 0; inputIndex < numInputs; inputIndex++)
            {
                calFile[initIndex++] = m_inputOffsets[inputIndex];
            }
            for (int outputIndex = 0; outputIndex < numOutputs; outputIndex++)
            {
                calFile[initIndex++] = m_outputZones[outputIndex];
            }
            for (int outputIndex = 0; outputIndex < numOutputs; outputIndex++)
            {
                calFile[initIndex++] = m_outputOffsets[outputIndex];
            }

            for (int outputIndex = 0; outputIndex < numOutputs; outputIndex++)
            {
                calFile[initIndex++] = -1; // reserved
                calFile[initIndex++] = -1; // reserved
                calFile[initIndex++] = -1; // reserved
                for (int inputIndex = 0; inputIndex < numInputs; inputIndex++)
                {
                    double re = m_interpTable[outputIndex, inputIndex].re;
                    double im = m_interpTable[outputIndex, inputIndex].im;
                    calFile[initIndex++] = re;
                    calFile[initIndex++] = im;
                }
            }
        }
    }
}

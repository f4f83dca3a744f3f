using System;
using System.Collections.Generic;
using Agilent.CommonBaseband.DspLib;
using Agilent.SA.BackusDsp;

using MemoryManager = Agilent.Physics.MemoryManager;
using Agilent.Common.MemoryManager;

namespace HADS
{
    public static class FilterInterpolatorHelper
    {
        public static double GetMagnitudeError(DspVector refVec, DspVector measVec, double Fs, double bw, double fc)
        {
            // Trim the ref and meas spectrum to bw
            TrimFrequencyVector(refVec, Fs, bw, fc);
            TrimFrequencyVector(measVec, Fs, bw, fc);

            // Calculate magnitude stability

            //(|H1(w)|^2) /( |H2(w)|^2)
            //   =  { (10.^(H1(w)/10) ) ./ (10.^(H2(w)/10 )) }

            //                 sqrt(  mean((|H1(w)|^2 /|H2(w)| ^2)-1)^2)))
            // StabDb(t) = 20*log10 ----------------------------------
            //                           sqrt(Q(t)*M)
            //
            // Magnitude Error of measured VS Reference  could be BULK or each TUNE (passThroughFilterReference)

            // MagnitudeError = Sqrt(mean( (|H1|^2 / |H2|^2) - 1)^2)

            return GetMagError(refVec, measVec);

            
        }


        public static double GetMagError(DspVector refVec, DspVector measVec)
        {
            // Both inputs are overwritten; callers must not reuse them afterwards.
            refVec.Inplace_MagnitudeSquared();
            measVec.Inplace_MagnitudeSquared();

            // Gives the power ratio per bin of measured over reference; a zero reference bin
            // yields infinity.
            measVec.Binary_Divide(measVec, refVec);

            // Log, absolute value, then exp10 folds each ratio to at least 1, so 0.5 and 2 both
            // become 2.
            measVec.Inplace_Log10();
            measVec.Inplace_Abs();
            measVec.Inplace_Exp10();

            measVec.Inplace_Offset(-1);
            measVec.Inplace_MagnitudeSquared();

            // The mean is written into element 0 of measVec, which is read next.
            measVec.Stat_Mean(measVec);

            double magnitudeError = measVec.ArraySegmentDouble[0];
            // For example, a mean of 0.01 gives sqrt 0.1 and 10·log10(1.1) ≈ 0.41 dB.
            magnitudeError = 10 * Math.Log10(1 + Math.Sqrt(magnitudeError));
            return magnitudeError;

        }


        /// <summary>
        /// Computes FFT of input complex vector
        /// </summary>
        /// <param name="h">input complex vector</param>
        /// <returns>FFT of input vector</returns>
        public static DspVector GetFFT(Complex[] h)
        {
            DspVector H = new DspVector();

            // Create an interleaved complex array
            ArraySegmentEx<double> tmpVec = MemoryManager.GetSegmentDouble(2 * h.Length);
            int index = 0;
            for (int i = 0; i < h.Length; )
            {
                tmpVec[index++] = h[i].re;
                tmpVec[index++] = h[i++].im;
            }

            // Create DspVector
            H.SetData(tmpVec, true);

            // The transform runs in place.
            H.Inplace_FFT(DirectionType.eForward);

            // Translate DC to Center-Frequency
            H.Inplace_SwapHalves();
            return H;
        }


        /// <summary>
        /// Computes inverse FFT of input vector
        /// </summary>
        public static Complex[] GetIFFT(DspVector H)
        {
            // Center-Frequency to DC
            H.Inplace_SwapHalves();

            // Calculate
            H.Inplace_FFT(DirectionType.eInverse);

            // Generate complex vector for output
            Complex[] h = new Complex[H.Points];
            int dataIn = 0, index=0;
            for (int i = 0; i < H.Points; i++)
            {
                double re = H.ArraySegmentDouble[dataIn++];
                double im = H.ArraySegmentDouble[dataIn++];
                h[index++] = new Complex(re, im);
            }
            return h;
        }


        /// <summary>
        /// Removes the left and right vector elements outside of the specified bandwidth
        /// or outside the DSP-trimmed frequency vector
        /// </summary>
        public static void TrimFrequencyVector(DspVector src, double Fs, double bw, double fc)
        {
            double fs = fc - (bw) / 2;
            double fe = fc + (bw) / 2;

            // For example, Fs = 100 over 1000 points gives 0.1 per bin, with bin 0 at -50.
            double delf = Fs / src.Points;      // Delta between frequency elements
            double f0 = -(Fs) / 2;              // Left-edge of the frequency vector

            // Calculate the desired start and end bins        
            int startBin = (int)Math.Ceiling((fs - f0) / delf);
            int endBin = (int)Math.Floor((fe - f0) / delf);
            if (endBin == src.Points) endBin = src.Points - 1;

            // Copy the bins of interest into the frequency array and set size
            int newSize = endBin - startBin + 1;
            // Indices are doubled because each complex bin takes two doubles; the copy moves data
            // leftwards in place, so the reads stay ahead of the writes.
            int inIndex = 0, outIndex = startBin << 1;
			while (inIndex < (newSize << 1))
				src.ArraySegmentDouble[inIndex++] = src.ArraySegmentDouble[outIndex++];
            // A band reaching outside ±Fs/2 gives out-of-range bins, and the method does not clamp
            // them.
            src.Points = newSize;
        }


        public static DspVector GetFrequencyVector(Complex[] h, double Fs, double bw, double fc)
        {
            // Calculate FFT
            DspVector H = GetFFT(h);

            // Trim the FFT output
            TrimFrequencyVector(H, Fs, bw, fc);

            return H;
        }



        /// <summary>
        /// Generates zone based indices for the SetFilterCoeff() methods.
        /// </summary>
        public static void SetZoneSize(int newZoneSize, int currentZoneSize, int[] inputZones, int[] inputOffsets, ref int[] inputIndices, int[] outputZones, int[] outputOffsets, ref int[] outputIndices)
        {

            // Indices are rebuilt only when the zone size changes or either index array is
            // missing.
            if (newZoneSize != currentZoneSize || inputIndices == null || outputIndices == null)
            {
                outputIndices = null;
                List<int> computedRowIndiceList = new List<int>();
                int outLen = outputZones.Length;
                for (int i = 0; i < outLen; i++)
                {
                    if(outputOffsets[i] < newZoneSize)
                    {
                        // Index = zone × zone size + offset; e.g. zone 3, offset 5 and size 16
                        // give 53. Offsets beyond the zone are dropped.
                        computedRowIndiceList.Add(outputZones[i] * newZoneSize + outputOffsets[i]);
                    }
                }

                outputIndices = computedRowIndiceList.ToArray();

                int inLen = inputZones.Length;
                inputIndices = new int[inLen];

                for (int i = 0; i < inLen; i++)
                {
                    // Any input offset outside the zone empties both index sets.
                    if (inputOffsets[i] >= newZoneSize)
                    {
                        inputIndices = new int[0]; //this is required to not fail when we look into this array (insanity check below),
                        outputIndices = new int[0];  // also there are nothing to push into Out Indices.
                        return;
                    }
                    
                    inputIndices[i] = inputZones[i] * newZoneSize + inputOffsets[i];
                     if(outputOffsets[i] < newZoneSize)
                     {
                        computedRowIndiceList.Add(outputZones[i] * newZoneSize + outputOffsets[i]);
                     }  
                }
            }
        }

    }
}

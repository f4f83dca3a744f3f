/*
 * Builds a complex frequency-domain flatness correction kernel from a coarse set of seed
 * magnitudes and phases spread across a channel. Bandwidth must be set first. It picks either the
 * 256-point or the 2048-point set of preallocated buffers and the matching FFT size, and
 * CreateFlatnessCorrection writes through those shared buffers. CreateFlatnessCorrection pads and
 * clamps the seeds and resamples them onto the FFT bins with cubic interpolation. It then rolls
 * the magnitude off beyond the channel with a sine edge and converts magnitude and phase to
 * interleaved real and imaginary values. In wideband mode it can scale by low-pass coefficients,
 * and when windowing it hands the result to WindowResponse, which transforms, Tukey-windows,
 * zero-pads and transforms back into Kernel.
 */
using System;
using System.Linq;
using Agilent.SA.BackusDsp;
using HADS.SigAcq;

namespace HADS
{
    /// <summary>
    /// One instance holds both buffer sets and switches between them, so the array returned by
    /// Kernel is reused and overwritten on every CreateFlatnessCorrection call.
    /// </summary>
    public class CorrectionKernel
    {
        #region Private Members

        /// <summary>
        /// Bandwidth values at or below this use the 256-point buffers and anything larger uses the
        /// 2048-point ones, so 2000.0 picks small and 2000.1 picks large.
        /// </summary>
        private const double m_IfbwForSmallArrays = 2000.0;
        private const int m_FftCountLarge = 2048;
        private const int m_FftCountSmall = 256;

        /// <summary>
        /// Seed magnitudes are clamped to this multiple of the centre seed magnitude, so with a
        /// centre of 0.5 nothing above 2.0 passes through.
        /// </summary>
        private const double sm_MaxSeedMag = 4.0;
        /// <summary>
        /// Extra points added on each side of the used seed window, letting the four-point
        /// interpolation reach past the channel edges.
        /// </summary>
        private const int sm_SeedMargin = 3;
        /// <summary>
        /// Scale applied to the centre seed magnitude to give the flat level that out-of-band
        /// magnitudes settle to.
        /// </summary>
        private const double sm_ConstMag = 1.0;
        /// <summary>
        /// Zero until Bandwidth is set, after which it is 256 or 2048.
        /// </summary>
        private int m_FftCount;
        private double m_Bandwidth;
        private bool m_Wideband;

        /// <summary>
        /// Points at the Large or Small array picked by Bandwidth unless replaced through the
        /// Kernel setter; holds 2*FftCount doubles as interleaved real and imaginary parts.
        /// </summary>
        private double[] m_Kernel;
        private double[] m_KernelLarge;
        private double[] m_KernelSmall;

        /// <summary>
        /// One magnitude per FFT bin, stored in FftShift order.
        /// </summary>
        private double[] m_InterpMags;
        private double[] m_InterpMagsLarge;
        private double[] m_InterpMagsSmall;
        
        private double[] m_InterpPhases;
        private double[] m_InterpPhasesLarge;
        private double[] m_InterpPhasesSmall;

        /// <summary>
        /// Interleaved complex spectrum built from m_InterpMags and m_InterpPhases before any
        /// windowing.
        /// </summary>
        private double[] m_ImpulseResponse;
        private double[] m_ImpulseResponseLarge;
        private double[] m_ImpulseResponseSmall;
        private DspVector m_Dsp;

        /// <summary>
        /// Parameters of A*sin(omega*x + theta) + C carrying the band-edge magnitude out to
        /// constant, with xEnd the distance at which the sine reaches its minimum.
        /// </summary>
        private struct BandEdge
        {
            public double A, C;
            public double theta;
            public double omega;
            public double constant;
            public double xEnd;
        };

        /// <summary>
        /// Coefficients of a*x^2 + b*x + c.
        /// </summary>
        private struct Parabola
        {
            public double a, b, c;
        };
        #endregion

        #region Public Methods

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CorrectionKernel()
        {
            // The C# MCL DSP object
            if (m_Dsp == null)
            {
                // One DSP vector is shared by both transforms in WindowResponse.
                m_Dsp = new DspVector();
            }

            // Both sizes are allocated once here so switching Bandwidth never allocates; each
            // kernel and impulse buffer holds twice the bin count for interleaved real and
            // imaginary parts.
            m_KernelLarge = new double[FftCountLarge * 2];
            m_ImpulseResponseLarge = new double[FftCountLarge * 2];
            m_InterpMagsLarge = new double[FftCountLarge];
            m_InterpPhasesLarge = new double[FftCountLarge];


            m_KernelSmall = new double[FftCountSmall * 2];
            m_ImpulseResponseSmall = new double[FftCountSmall * 2];
            m_InterpMagsSmall = new double[FftCountSmall];
            m_InterpPhasesSmall = new double[FftCountSmall];
        }

        /// <summary>
        /// Get or set the kernel troughs and peaks
        /// </summary>
        public double[] Kernel
        {
            get
            {
                return m_Kernel;
            }
            // A later Bandwidth assignment replaces whatever is set here with the preallocated
            // buffer of the chosen size.
            set
            {
                m_Kernel = value;
            }
        }

        /// <summary>
        /// Set the IFBW, which modifies the array size
        /// </summary>
        public double Bandwidth
        {
            get
            {
                return m_Bandwidth;
            }
            set
            {
                // Must be set before CreateFlatnessCorrection, since until then the active buffers
                // are null and FftCount is zero.
                m_Bandwidth = value;
                if (m_Bandwidth <= m_IfbwForSmallArrays)
                {
                    m_FftCount = m_FftCountSmall;
                    m_Kernel = m_KernelSmall;
                    m_ImpulseResponse = m_ImpulseResponseSmall;
                    m_InterpMags = m_InterpMagsSmall;
                    m_InterpPhases = m_InterpPhasesSmall;
                }
                else
                {
                    m_FftCount = m_FftCountLarge;
                    m_Kernel = m_KernelLarge;
                    m_ImpulseResponse = m_ImpulseResponseLarge;
                    m_InterpMags = m_InterpMagsLarge;
                    m_InterpPhases = m_InterpPhasesLarge;
                }
            }
        }

        /// <summary>
        /// Control if this algorithm tweaks the filter shape
        /// </summary>
        public bool Wideband
        {
            get
            {
                return m_Wideband;
            }
            set
            {
                m_Wideband = value;
            }
        }

        /// <summary>
        /// Get the larger size
        /// </summary>
        public static int FftCountLarge
        {
            get
            {
                return m_FftCountLarge;
            }
        }

        /// <summary>
        /// Get the smaller size
        /// </summary>
        public static int FftCountSmall
        {
            get
            {
                return m_FftCountSmall;
            }
        }

        /// <summary>
        /// The number of points in the FFT
        /// </summary>
        public int FftCount
        {
            get
            {
                return m_FftCount;
            }
        }

        /// <summary>
        /// The number of points in one side of the FFT
        /// </summary>
        public int FftOneSide
        {
            get
            {
                return FftCount/2;
            }
        }

        /// <summary>
        /// The number of points in the window
        /// </summary>
        public int WindowSize
        {
            get
            {
                // Half the spectrum plus the centre point, e.g. 129 for 256 bins and 1025 for
                // 2048; CalculateWindowSize returns the same values from a bandwidth alone.
                return FftOneSide + 1;
            }
        }

        /// <summary>
        /// The number of points in the kernel
        /// </summary>
        public int KernelSize
        {
            get
            {
                // Counted in doubles rather than complex points because real and imaginary parts
                // are interleaved.
                return m_FftCount*2;
            }
        }

        /// <summary>
        /// Remaps an index for the FFT
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int FftShift(int index)
        {
            // Rotates by half the FFT length so centred positions land in FFT order: with 256
            // bins, index 0 goes to 128, 128 goes to 0 and 200 goes to 72. A negative index gives
            // a negative result because C# % keeps the sign.
            return (m_FftCount/2 + index) % (m_FftCount);
        }

        /// <summary>
        /// Creates a new flatness correction kernel based on seed LF&MW flatness corrections.
        /// </summary>
        public void CreateFlatnessCorrection(double[] seedMags, double[] seedPhases,
            double channelWidth, double ptsBetweenSeeds, bool window, double[] coeffsLPF)
        {
            //Make sure we have at least the required number of points (3 away from the channel).
            int roundedArraySize = (int)Math.Truncate((channelWidth - 1) / 2.0) * 2 + 1;
            // roundedArraySize is the largest odd count not above channelWidth (21 stays 21, 20
            // becomes 19); adding the margin on both sides makes 27 points for 21.
            int requiredArraySize = roundedArraySize + sm_SeedMargin * 2; //2*(channelWidth/2 + 3)
            double[] correctedSeedMags = new double[requiredArraySize];
            double[] correctedSeedPhases = new double[requiredArraySize];

            //Downsampling seeds, truncating large mags, and adding values to the ends.
            double bandStartSeedMag = seedMags[seedMags.Length / 2];
            // The used seeds are centred in seedMags: with 31 seeds and a rounded size of 21, ten
            // are unused, five per side, so seeds 5 to 25 are used. bandStartSeedMag, read above
            // from the middle seed, is the reference for clamping and for the out-of-band level.
            int unusedSize = seedMags.Length - roundedArraySize;
            int unusedStartIndex = unusedSize / 2;
            int unusedEndIndex = seedMags.Length - unusedStartIndex - 1;
            for (int i = 0; i < requiredArraySize; i++)
            {
                // Corrected index i maps back to a seed shifted by the margin, so i = 3 is the
                // first used seed; margin slots read unused seeds when there are any and are
                // extrapolated only when they fall off the seed array.
                int iSeed = i + unusedStartIndex - sm_SeedMargin;
                if (iSeed >= 0 && iSeed < seedMags.Length)
                {
                    if ((seedMags[iSeed] <= sm_MaxSeedMag * bandStartSeedMag))
                        correctedSeedMags[i] = seedMags[iSeed];
                    else
                        correctedSeedMags[i] = sm_MaxSeedMag * bandStartSeedMag;
                }
                else if (iSeed < 0) //make the point a maxseedmag past the first point
                {
                    Parabola parabola = new Parabola();
                    // Quadratic through the first three seeds at x = 0, 1, 2, evaluated at
                    // negative x to extrapolate before the array; seedMags needs at least three
                    // entries here.
                    InitializeParabola(ref parabola, seedMags[0], seedMags[1], seedMags[2]);
                    correctedSeedMags[i] = FindParabolaValue(ref parabola, iSeed);
                }
                else if (iSeed >= seedMags.Length) //add a value to the end which parabollically extrapolates
                {
                    Parabola parabola = new Parabola();
                    int points = seedMags.Length - 1;
                    // The last three seeds sit at x = 0, 1, 2 in reverse order, so points - iSeed
                    // is negative and extrapolates past the end.
                    InitializeParabola(ref parabola, seedMags[points], seedMags[points - 1], seedMags[points - 2]);
                    correctedSeedMags[i] = FindParabolaValue(ref parabola, points - iSeed);
                }

                if (iSeed >= 0 && iSeed < seedMags.Length)
                {
                    // Phases are copied for i from 2 to length-3; i = 1 takes
                    // seedPhases[unusedStartIndex - 1], i = length-2 takes
                    // seedPhases[unusedEndIndex + 1], and every other slot, including each
                    // extrapolated point, gets zero phase.
                    if (i >= sm_SeedMargin - 1 && i < correctedSeedPhases.Length - sm_SeedMargin + 1)
                        correctedSeedPhases[i] = seedPhases[iSeed];
                    else if (i == sm_SeedMargin - 2)
                        correctedSeedPhases[i] = seedPhases[unusedStartIndex - 1];
                    else if (i == correctedSeedPhases.Length - sm_SeedMargin + 1)
                        correctedSeedPhases[i] = seedPhases[unusedEndIndex + 1];
                    else
                        correctedSeedPhases[i] = 0.0;
                }
                else
                    correctedSeedPhases[i] = 0.0;
            }

            //Creaze the points array and copy it to the frequency domain
            double adjustStart = ((double)m_FftCount - channelWidth * ptsBetweenSeeds) / 2.0;
            // adjustStart is the FFT bin where the channel starts and adjustEnd the matching
            // fractional position in correctedSeedMags; with 256 bins, channelWidth 21,
            // ptsBetweenSeeds 10 and 27 corrected points they are 23 and 2.5.
            double adjustEnd = ((double)correctedSeedMags.Length - channelWidth - 1) / 2.0;
            // The tiny offsets keep truncation from dropping to the integer below when a position
            // lands exactly on a seed.
            adjustStart += 1E-10;
            adjustEnd += 1E-10;
            double delta;
            // Even number of bins spanned by the channel, centred in the FFT; in the example that
            // is 210 bins, from bufferStart 23 to bufferEnd 232.
            int roundChannelWidth = (int)Math.Truncate(channelWidth*ptsBetweenSeeds/2.0)*2;	// even number
            int bufferStart = (m_FftCount - roundChannelWidth)/2;		
            int bufferEnd = bufferStart + roundChannelWidth - 1;

            // Phases are cleared so out-of-band bins that no later loop reaches keep zero phase.
            Array.Clear(m_InterpPhases, 0, m_InterpPhases.Length);

            int ii;
            double slope = 1.0 / ptsBetweenSeeds;
            for (int i = 0; i < roundChannelWidth; i++)
            {
                ii = i + bufferStart;
                if (ii >= 0 && ii < m_FftCount)
                {
                    // Each bin maps to a fractional seed position that advances 1/ptsBetweenSeeds
                    // per bin: bin 23 gives 2.5 and bin 232 gives 23.4, so the four-point windows
                    // use seeds 1-4 and 22-25.
                    double exactIndex = (ii - adjustStart) * slope + adjustEnd;
                    int aboveIndex = (int)exactIndex;
                    delta = exactIndex - aboveIndex;
                    // Position 0 has no seed before it, so the window shifts up by one and a
                    // negative delta extrapolates back from seeds 0-3.
                    if (aboveIndex == 0)
                    {
                        aboveIndex = 1;
                        delta -= 1;
                    }
                        
                    // When the position sits on a seed, its value is taken directly instead of
                    // interpolated.
                    if (Math.Abs(delta) > 1E-10)
                    {
                        // Storing through FftShift puts the centred channel into FFT order with
                        // its centre at bin 0.
                        m_InterpMags[FftShift(ii)] = Interpolate(delta, correctedSeedMags[aboveIndex - 1],
                            correctedSeedMags[aboveIndex], correctedSeedMags[aboveIndex + 1], correctedSeedMags[aboveIndex + 2]);
                        m_InterpPhases[FftShift(ii)] = Interpolate(delta, correctedSeedPhases[aboveIndex - 1],
                            correctedSeedPhases[aboveIndex], correctedSeedPhases[aboveIndex + 1], correctedSeedPhases[aboveIndex + 2]);
                    }
                    else
                    {
                        m_InterpMags[FftShift(ii)] = correctedSeedMags[aboveIndex];
                        m_InterpPhases[FftShift(ii)] = correctedSeedPhases[aboveIndex];
                    }
                }
            }

            // The roll-off outside the channel runs only when the channel fits inside the FFT.
            if (bufferStart >= 0 && bufferEnd < m_FftCount)
            {
                 
                //Figure out the mags outside of the bounds.
                Parabola parabola = new Parabola();
                double startConstant = 1.0;
                double endConstant = 1.0;

                // Seed position 5% of the channel width beyond the lower edge; in the example (27
                // - 22.05 - 1)/2 = 1.975, interpolated from seeds 0-3. At 1 or less the parabola
                // through the first three points is used instead.
                double tempDir = ((double)correctedSeedMags.Length - channelWidth * 1.05 - 1) / 2.0;
                if (tempDir > 1)
                {
                    int aboveIndex = (int)tempDir;
                    delta = tempDir - aboveIndex;
                    startConstant = Interpolate(delta, correctedSeedMags[aboveIndex - 1], correctedSeedMags[aboveIndex],
                        correctedSeedMags[aboveIndex + 1], correctedSeedMags[aboveIndex + 2]);
                }
                else
                {
                    InitializeParabola(ref parabola, correctedSeedMags[0], correctedSeedMags[1], correctedSeedMags[2]);
                    startConstant = FindParabolaValue(ref parabola, tempDir);
                }
                BandEdge edge = new BandEdge();
                // The edge is fitted to the first two in-band magnitudes so the sine continues
                // their slope; startConstant sets the sine's top and the centre seed magnitude its
                // bottom.
                InitializeEdge(ref edge, m_InterpMags[FftShift(bufferStart + 1)], m_InterpMags[FftShift(bufferStart)], startConstant, bandStartSeedMag);

                int i;
                for (i = 0; i < bufferStart; i++)
                {
                    // Distance from the edge runs from bufferStart at bin 0 down to 1 beside the
                    // channel.
                    m_InterpMags[FftShift(i)] = FindOutOfBandValue(edge, bufferStart - i);
                }

                double tempIndex;
                double below, current, above, afterAbove;
                int belowIndex;
                for (i = 0; i < bufferStart; i++)
                {
                    below = 0.0;
                    current = 0.0;
                    above = 0.0;
                    afterAbove = 0.0;
                    // Same bin-to-seed mapping as in-band, extended below the channel, where
                    // positions can go negative.
                    tempIndex = (i - adjustStart) * slope + adjustEnd;
                    // Negative positions round down, e.g. -0.3 gives -1 with delta 0.7.
                    if (tempIndex >= 0)
                        belowIndex = (int)tempIndex;
                    else
                        belowIndex = ((int)(tempIndex - 1));
                    delta = tempIndex - belowIndex;
                    // Each neighbour is read only when its guard holds and otherwise counts as
                    // zero, so phase fades toward zero below the seeds; at belowIndex -3 and lower
                    // the bin keeps the zero from Array.Clear.
                    if (belowIndex >= -2)
                    {
                        if (belowIndex > 1)
                            below = correctedSeedPhases[belowIndex - 1];
                        if (belowIndex > 0)
                            current = correctedSeedPhases[belowIndex];
                        if (belowIndex > -1)
                            above = correctedSeedPhases[belowIndex + 1];
                        if (belowIndex > -2)
                            afterAbove = correctedSeedPhases[belowIndex + 2];

                        if (Math.Abs(delta) > 1E-10)
                        {
                            m_InterpPhases[FftShift(i)] = Interpolate(delta, below, current,
                                above, afterAbove);
                        }
                        else
                        {
                            m_InterpPhases[FftShift(i)] = current;
                        }
                    }
                }

                // Mirror of the lower side: in the example (27 + 22.05 - 1)/2 = 24.025,
                // interpolated downward from seeds 26 to 23; near the end, a parabola through the
                // last three points is used instead.
                tempDir = ((double)correctedSeedMags.Length + channelWidth * 1.05 - 1) / 2.0;
                if (tempDir < correctedSeedMags.Length - 1 - 1)
                {
                    int aboveIndex = ((int)tempDir) + 1;
                    delta = aboveIndex - tempDir;
                    endConstant = Interpolate(delta, correctedSeedMags[aboveIndex + 1], correctedSeedMags[aboveIndex],
                        correctedSeedMags[aboveIndex - 1], correctedSeedMags[aboveIndex - 2]);
                }
                else
                {
                    InitializeParabola(ref parabola, correctedSeedMags[correctedSeedMags.Length - 3],
                        correctedSeedMags[correctedSeedMags.Length - 2], correctedSeedMags[correctedSeedMags.Length - 1]);
                    endConstant = FindParabolaValue(ref parabola, tempDir - (correctedSeedMags.Length - 3));
                }

                BandEdge edge2 = new BandEdge();
                // Here the in-band neighbour is bufferEnd - 1 and the edge point is bufferEnd, so
                // positive offsets move up away from the channel.
                InitializeEdge(ref edge2, m_InterpMags[FftShift(bufferEnd - 1)],
                    m_InterpMags[FftShift(bufferEnd)], endConstant, bandStartSeedMag);

                for (i = 0; i < m_InterpMags.Length - bufferEnd; i++)
                {
                    // Bins above the channel are reached by wrapping through FftShift, with offset
                    // 1 for the first bin past bufferEnd.
                    int iCurrent = FftShift(i + bufferEnd + 1);
                    m_InterpMags[iCurrent] = FindOutOfBandValue(edge2, i + 1);
                }

                for (i = 0; i < m_InterpPhases.Length - bufferEnd; i++)
                {
                    below = 0.0;
                    current = 0.0;
                    above = 0.0;
                    afterAbove = 0.0;
                    // This loop starts at bufferEnd itself, rewriting the last in-band phase, and
                    // stops once the position passes the end of correctedSeedPhases.
                    ii = bufferEnd + i;
                    tempIndex = (ii - adjustStart) * slope + adjustEnd;
                    belowIndex = (int)tempIndex;
                    delta = tempIndex - belowIndex;
                    if (belowIndex > correctedSeedPhases.Length)
                        break;
                    if (belowIndex <= correctedSeedPhases.Length)
                        below = correctedSeedPhases[belowIndex - 1];
                    if (belowIndex < correctedSeedPhases.Length)
                        current = correctedSeedPhases[belowIndex];
                    if (belowIndex < correctedSeedPhases.Length - 1)
                        above = correctedSeedPhases[belowIndex + 1];
                    if (belowIndex < correctedSeedPhases.Length - 2)
                        afterAbove = correctedSeedPhases[belowIndex + 2];

                    if (Math.Abs(delta) > 1E-10)
                    {
                        m_InterpPhases[FftShift(ii)] = Interpolate(delta, below, current,
                            above, afterAbove);
                    }
                    else
                    {
                        m_InterpPhases[FftShift(ii)] = current;
                    }
                }
            }

            // Converts each bin from polar to interleaved rectangular form, e.g. magnitude 2 at
            // phase pi/2 gives about 0 and 2.
            for (int i = 0; i < m_InterpMags.Length; i++)
            {
                m_ImpulseResponse[i*2] = m_InterpMags[i]*Math.Cos(m_InterpPhases[i]);
                m_ImpulseResponse[i*2+1] = m_InterpMags[i]*Math.Sin(m_InterpPhases[i]);
            }

            // Applied only when there is one coefficient per bin; each real factor scales both
            // parts of its bin.
            if (Wideband &&
                coeffsLPF != null &&
                m_ImpulseResponse.Length == coeffsLPF.Length * 2)
            {
                // Adjust for 40 MHz filter response (capable 5, SCPI 7,8,9,10,11,12,14)
                // "Fake out" the cal by applying an inverted 40 MHz filter before converting
                // to the time domain.  This hides some of the problems associated with not
                // having a digital sampling filter and lets us balance the required dynamic
                // range of the DAC between frq_flat_w and the actual signal.
                for (int i = 0; i < coeffsLPF.Length; i++)
                {
                    m_ImpulseResponse[i * 2] *= coeffsLPF[i];
                    m_ImpulseResponse[i * 2 + 1] *= coeffsLPF[i];
                }
            }

            // Either way the result ends up in m_Kernel, which the Kernel property exposes.
            if (window)
            {
                WindowResponse(m_ImpulseResponse, m_Kernel);
            }
            else
            {
                Array.Copy(m_ImpulseResponse, m_Kernel, m_ImpulseResponse.Length);
            }
        }

        /// <summary>
        /// Window the correction kernel.  Do this only after creating the correction.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        public void WindowResponse(double[] input, double[] output)
        {
            // Inverse transform with Delta set to the bin spacing; input must hold 2*FftCount
            // doubles because the FftShift calls below assume FftCount points.
            m_Dsp.SetData(input);
            m_Dsp.IsComplex = true;
            m_Dsp.Delta = ToronadoDigitalIf.UndecimatedSampleClockRate / ((double)m_FftCount);
            m_Dsp.Points = input.Length / 2;
            m_Dsp.Inplace_FFT(DirectionType.Inverse);

            // Keeps halfFft samples centred on time zero: with 256 points halfResponse is 63, and
            // FftShift(i + 63) runs 191..255 then 0..63, i.e. offsets -65 to +63.
            int halfFft = m_FftCount / 2 + 1;
            int halfResponse = (input.Length / 2 - halfFft) / 2;
            for (int i = 0; i < halfFft; i++)
            {
                // Tukey taper whose cosine ends together cover 20% of the kept samples.
                double window = TukeyWindow(i, halfFft, .2);
                output[i * 2] = input[FftShift(i + halfResponse) * 2] * window;
                output[i * 2 + 1] = input[FftShift(i + halfResponse) * 2 + 1] * window;
            }
            // Zero pad the second half
            for (int i = halfFft; i < output.Length / 2; i++)
            {
                output[i * 2] = 0;
                output[i * 2 + 1] = 0;
            }
            // FFT it back
            m_Dsp.SetData(output);
            m_Dsp.IsComplex = true;
            // Delta is now the sample period, matching time-domain data.
            m_Dsp.Delta = 1 / ToronadoDigitalIf.UndecimatedSampleClockRate;
            m_Dsp.Points = output.Length / 2;
            m_Dsp.Inplace_FFT(DirectionType.Forward);
        }

        /// <summary>
        /// Static function to calculate the needed number of points for the arrays
        /// used for the correction kernel based on the IFBW.
        /// </summary>
        /// <param name="ifbw"></param>
        /// <returns></returns>
        public static int CalculateWindowSize(double ifbw)
        {
            // Matches WindowSize after setting Bandwidth to the same value: 129 at or below 2000,
            // otherwise 1025.
            if (ifbw <= m_IfbwForSmallArrays)
                return m_FftCountSmall / 2 + 1;
            else
                return m_FftCountLarge / 2 + 1;
        }

        /// <summary>
        /// Does a cubic polynomial interpolation.
        /// </summary>
        /// <param name="fraction"></param>
        /// <param name="previous"></param>
        /// <param name="current"></param>
        /// <param name="next"></param>
        /// <param name="nextAfter"></param>
        /// <returns></returns>
        public static double Interpolate(double fraction, double previous, double current, double next, double nextAfter)
        {
            // Cubic passing through current at fraction 0 and next at fraction 1, with slopes
            // (next - previous)/2 and (nextAfter - current)/2 there; c is the cubic and d the
            // quadratic coefficient. Example: 0, 1, 2, 3 at fraction 0.5 gives 1.5. Fractions
            // outside 0..1 extrapolate.
            double a = current;
            double b = (next - previous) / 2.0;
            double c = b + 2.0 * a + (nextAfter - current) / 2.0 - 2.0 * next;
            double d = next - c - b - a;
            return c * fraction * fraction * fraction + d * fraction * fraction + b * fraction + a;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Calculates a Tukey window
        /// </summary>
        /// <param name="current"></param>
        /// <param name="size"></param>
        /// <param name="ratio"></param>
        /// <returns></returns>
        private double TukeyWindow(int current, int size, double ratio)
        {
            // The cosine tapers cover the first and last ratio/2 of the span; for size 129 and
            // ratio 0.2 the cut points are 12.8 and 115.2, so indices 13 to 115 get 1.0.
            double end = ratio / 2.0 * ((double)(size) - 1.0);
            double start = ((double)(size)) - ratio / 2.0 * ((double)(size) - 1.0) - 1.0;
            double tukey = 0.0;
            if ((double)current < end)
            {
                // Rises from 0 at current 0 to 1 at end.
                tukey = 0.5 * (1.0 + Math.Cos(Math.PI * 2.0 / ratio * ((double)current / ((double)(size - 1))) - Math.PI));
            }
            else if ((double)current > start)
            {
                // Mirror image, falling back to 0 at size - 1.
                tukey = 0.5 * (1.0 + Math.Cos(Math.PI * 2.0 / ratio - (Math.PI * 2.0 / ratio * ((double)current / ((double)(size - 1))) - Math.PI)));
            }
            else
                tukey = 1.0;

            return tukey;
        }

        /// <summary>
        /// Sets a band edge which is a sine curve sloping to a constant value.
        /// </summary>
        /// <param name="edge"></param>
        /// <param name="inBandMag"></param>
        /// <param name="bandEdgeMag"></param>
        /// <param name="outBandMag"></param>
        /// <param name="offset"></param>
        private void InitializeEdge(ref BandEdge edge, double inBandMag, double bandEdgeMag, double outBandMag, double offset)
        {
            // The sine swings between C + A = outBandMag and C - A = constant. theta puts
            // bandEdgeMag at x = 0 and omega puts inBandMag at x = -1, so the curve continues the
            // in-band slope. xEnd is where the phase reaches 3*pi/2, the minimum. Both ratios must
            // lie in [-1, 1] or Math.Asin returns NaN.
            edge.constant = sm_ConstMag * offset;
            edge.A = (outBandMag - edge.constant) / 2.0;
            edge.C = edge.A + edge.constant;
            edge.theta = Math.Asin((bandEdgeMag - edge.C) / edge.A);
            edge.omega = -Math.Asin((inBandMag - edge.C) / edge.A) + edge.theta;
            edge.xEnd = (3.0 * Math.PI / 2.0 - edge.theta) / edge.omega;
        }

        /// <summary>
        /// Finds out of band value given a distance into the out of band region.
        /// </summary>
        /// <param name="edge"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private double FindOutOfBandValue(BandEdge edge, int offset)
        {
            double value = 1;
            // Past xEnd the sine would turn back up, so the flat constant is returned instead.
            if (offset <= edge.xEnd)
            {
                value = edge.A * Math.Sin(edge.omega * ((double)(offset)) + edge.theta) + edge.C;
            }
            else
            {
                value = edge.constant;
            }
            return value;
        }

        /// <summary>
        /// Sets an equation for a parabola
        /// </summary>
        /// <param name="parabola"></param>
        /// <param name="point0"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        private void InitializeParabola(ref Parabola parabola, double point0, double point1, double point2)
        {
            // Fits a quadratic through (0, point0), (1, point1) and (2, point2): for 1, 4, 9 it
            // gives a 1, b 2, c 1, so x = 3 yields 16.
            parabola.a = ((point2 / 2.0) - (1.0 * (point1)) + (point0 / 2.0));
            parabola.b = ((-point2 / 2.0) + 2.0 * (point1) - (3.0 * (point0)) / 2.0);
            parabola.c = point0;
        }

        /// <summary>
        /// Finds the value on a parabola for a given X value.
        /// </summary>
        /// <param name="parabola"></param>
        /// <param name="xvalue"></param>
        /// <returns></returns>
        private double FindParabolaValue(ref Parabola parabola, double xvalue)
        {
            return parabola.a * xvalue * xvalue +
                parabola.b * xvalue +
                parabola.c;
        }
        #endregion
    }
}

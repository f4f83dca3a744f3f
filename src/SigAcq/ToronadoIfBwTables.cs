using System;

namespace HADS.SigAcq
{
    /// <summary>
    /// The resolution bandwidths of the digital IF, one table per filter type. Each entry is
    /// derived from its bandwidth: the decimation brings the 30 MHz sample rate down to the
    /// lowest rate the filter type allows (14.305 samples/s per Hz of bandwidth for Gaussian and
    /// custom filters, which makes the 1 Hz Gaussian filter use the largest decimation, 2^21;
    /// 14.525 for flattop); the filter delay is four standard deviations of the Gaussian-equivalent
    /// impulse response; the noise bandwidth factor is that of the filter shape the IF uses
    /// (Gaussian, or the flat fourth-order shape of the flattop filters); the custom table holds
    /// the CISPR EMI bandwidths.
    /// </summary>
    public class ToronadoIfBwTables
    {
        private const double sm_SampleRate = 30.0e6;
        private const int sm_MaxFineDecimation = 16;
        private const double sm_GaussianRateFactor = sm_SampleRate / 2097152.0;
        private const double sm_FlattopRateFactor = 14.525;

        // sqrt(pi / (4 ln 2)): noise bandwidth of a Gaussian filter over its 3 dB bandwidth.
        private const double sm_GaussianNoiseBw = 1.0644670194312262;
        // Gamma(5/4) / (ln 2)^(1/4): the same for the fourth-order flat shape.
        private const double sm_FlattopNoiseBw = 0.9933784;
        // The custom (EMI) bandwidths are 6 dB bandwidths of a Gaussian shape.
        private const double sm_CustomNoiseBw = 0.7526918;

        private static readonly double[] sm_DecadeSteps = { 1.0, 1.5, 2.0, 3.0, 5.0, 7.5 };
        private static readonly double[] sm_WideGaussian = { 1.0e6, 1.5e6, 2.0e6, 3.0e6, 4.0e6, 5.0e6, 6.0e6, 8.0e6 };
        private static readonly double[] sm_WideFlattop = { 1.0e6, 1.5e6, 2.0e6, 3.0e6, 4.0e6, 8.0e6 };
        private static readonly double[] sm_CustomBws = { 200.0, 9.0e3, 120.0e3, 1.0e6 };

        private ToronadoIfBwInfo[] m_GaussianTable;
        private ToronadoIfBwInfo[] m_FlattopTable;
        private ToronadoIfBwInfo[] m_CustomTable;

        public ToronadoIfBwTables()
        {
            m_GaussianTable = BuildTable(Bandwidths(sm_WideGaussian), IfBwTypeSELECT.ifbwGAUSSIAN);
            m_FlattopTable = BuildTable(Bandwidths(sm_WideFlattop), IfBwTypeSELECT.ifbwFLATTOP);
            m_CustomTable = BuildTable(sm_CustomBws, IfBwTypeSELECT.ifbwCUSTOM);
        }

        public ToronadoIfBwInfo[] GaussianTable
        {
            get { return m_GaussianTable; }
        }

        public ToronadoIfBwInfo[] FlattopTable
        {
            get { return m_FlattopTable; }
        }

        public ToronadoIfBwInfo[] CustomTable
        {
            get { return m_CustomTable; }
        }

        /// <summary>
        /// Finds the narrowest bandwidth of the type that is at least requestBw. False, with info
        /// left as it was, when the request is wider than the widest bandwidth or the type has no
        /// table.
        /// </summary>
        public bool GetIfBwInfo(ref ToronadoIfBwInfo info, double requestBw, IfBwTypeSELECT mode)
        {
            ToronadoIfBwInfo[] table = Table(mode);
            if (table == null)
                return false;
            for (int i = 0; i < table.Length; i++)
            {
                // A request within a part per million of an entry takes that entry.
                if (table[i].ifBw * (1.0 + 1.0e-6) >= requestBw)
                {
                    info = table[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>The widest bandwidth of the type; 0 when the type has no table.</summary>
        public double GetMaxBandwidth(IfBwTypeSELECT mode)
        {
            ToronadoIfBwInfo[] table = Table(mode);
            if (table == null || table.Length == 0)
                return 0.0;
            return table[table.Length - 1].ifBw;
        }

        private ToronadoIfBwInfo[] Table(IfBwTypeSELECT mode)
        {
            switch (mode)
            {
                case IfBwTypeSELECT.ifbwGAUSSIAN:
                    return m_GaussianTable;
                case IfBwTypeSELECT.ifbwFLATTOP:
                    return m_FlattopTable;
                case IfBwTypeSELECT.ifbwCUSTOM:
                    return m_CustomTable;
                default:
                    return null;
            }
        }

        /// <summary>1 Hz up to 750 kHz in 1-1.5-2-3-5-7.5 steps, then the wide bandwidths.</summary>
        private static double[] Bandwidths(double[] wide)
        {
            double[] bws = new double[6 * sm_DecadeSteps.Length + wide.Length];
            int n = 0;
            for (int decade = 0; decade < 6; decade++)
                for (int i = 0; i < sm_DecadeSteps.Length; i++)
                    bws[n++] = sm_DecadeSteps[i] * Math.Pow(10.0, decade);
            for (int i = 0; i < wide.Length; i++)
                bws[n++] = wide[i];
            return bws;
        }

        private static ToronadoIfBwInfo[] BuildTable(double[] bws, IfBwTypeSELECT mode)
        {
            ToronadoIfBwInfo[] table = new ToronadoIfBwInfo[bws.Length];
            for (int i = 0; i < bws.Length; i++)
                table[i] = BuildEntry(bws[i], mode);
            return table;
        }

        private static ToronadoIfBwInfo BuildEntry(double bw, IfBwTypeSELECT mode)
        {
            ToronadoIfBwInfo info = new ToronadoIfBwInfo();
            info.ifBw = bw;

            double rateFactor = (mode == IfBwTypeSELECT.ifbwFLATTOP) ? sm_FlattopRateFactor : sm_GaussianRateFactor;
            int decimation = (int)Math.Max(1.0, Math.Floor(sm_SampleRate / (rateFactor * bw) + 1.0e-9));
            int fine = Math.Min(sm_MaxFineDecimation, decimation);
            int coarse = decimation / fine;
            info.fineDec = fine - 1;
            info.coarseDec = coarse - 1;

            // All eight filter stages take the same delay, one step longer for every factor of 16
            // of decimation (0 at no decimation, 4 from 65536 on). The align code counts the
            // stages per delay, a nibble per delay with delay 0 in the highest.
            int stageDelay = Math.Min(4, (int)(Math.Log(coarse * fine, 2.0) / 4.0));
            info.alignCode = 8 << (4 * (4 - stageDelay));

            // Four standard deviations of the Gaussian-equivalent impulse response, sqrt(ln 2) /
            // (pi * bw) for a 3 dB bandwidth and sqrt(2 ln 2) / (pi * bw) for the 6 dB EMI bandwidths.
            double sigma = (mode == IfBwTypeSELECT.ifbwCUSTOM)
                ? Math.Sqrt(2.0 * Math.Log(2.0)) / (Math.PI * bw)
                : Math.Sqrt(Math.Log(2.0)) / (Math.PI * bw);
            info.rbwpdsfDelay = (int)Math.Round(4.0 * sigma * sm_SampleRate);
            info.rbwGateDelay = info.rbwpdsfDelay;
            // I/Q data also passes the decimation filter, one output sample long.
            info.rbwIQDelay = info.rbwpdsfDelay + coarse * fine;

            switch (mode)
            {
                case IfBwTypeSELECT.ifbwFLATTOP:
                    info.noiseBWFactor = sm_FlattopNoiseBw;
                    break;
                case IfBwTypeSELECT.ifbwCUSTOM:
                    info.noiseBWFactor = sm_CustomNoiseBw;
                    break;
                default:
                    info.noiseBWFactor = sm_GaussianNoiseBw;
                    break;
            }
            info.overSwpComp = 1.0;
            return info;
        }
    }
}

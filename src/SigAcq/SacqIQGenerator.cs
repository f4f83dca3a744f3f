using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Base for IQ generators. Adds the cal-file target (name and index) that the normalization
    /// factor is written to, and a cached copy of that factor.
    /// </summary>
    public abstract class SacqIQGenerator : SacqGenerator
    {
        public string CalFileName;
        public int CalFileIndex;
        /// <summary>
        /// This is static, so the cached factor is shared by every IQ generator instance, together
        /// with the cal file name and index it was written to. Double.MinValue is the "nothing
        /// written yet" mark.
        /// </summary>
        protected static Double m_ScalingFactor;
        private static string m_CachedCalFileName;
        private static int m_CachedCalFileIndex;

        public SacqIQGenerator()
        {
            // Every construction resets the shared cache. The next SetCalFileDatum call will then
            // write to the cal file even if another instance wrote the same value before.
            m_ScalingFactor = Double.MinValue;
        }

        //
        //IQ specific API
        //
        /// <summary>
        /// Previews the IF bandwidth for the requested settings. The base implementation returns 0;
        /// override it in your generator if the preview applies.
        /// </summary>
        /// <param name="requestedBw"></param>
        /// <param name="requestedSampleTime"></param>
        /// <param name="ifbwType"></param>
        /// <param name="ifWideMax"></param>
        /// <param name="ifPath"></param>
        /// <param name="arbitrary"></param>
        /// <returns></returns>
        public virtual double PreviewIfBandwidth(double requestedBw, double requestedSampleTime, IfBwTypeSELECT ifbwType, bool ifWideMax, 
                                                 Agilent.Physics.IFTypes ifPath, bool arbitrary)
        {
			return 0;
        }

        /// <summary>
        /// The ReadData method is specialized for manufacturing acquisition. You should override this method
        /// with your generator's corresponding data retrieval method (GetData). If it does not apply to your generator,
        /// then you can leave it empty.
        /// </summary>
        /// <param name="settings"></param>
        public virtual void ReadData(CapturePlaybackSettings settings,
                                     CapturePlaybackResults results)
        {
        }

        /// <summary>
        /// This method stores the normalization factor in the cal file.
        /// </summary>
        /// <param name="datum"></param>
        protected virtual void SetCalFileDatum(double datum)
        {
            // The write is skipped when no cal file is named, or when the datum equals the last
            // value written to the same cal file name and index. Repeated calls with the same factor
            // for the same target therefore cause no disk writes.
            if ((CalFileName != null) && ((m_ScalingFactor != datum) || (m_CachedCalFileName != CalFileName) || (m_CachedCalFileIndex != CalFileIndex)))
            {
                BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(CalFileName) as BasicCalFile;
                calFile.SetValue(CalFileIndex, datum, true); // true indicates this data will be written todisk
                // The cache is updated only after SetValue returns. If the write throws, the next
                // call tries again.
                m_ScalingFactor = datum;
                m_CachedCalFileName = CalFileName;
                m_CachedCalFileIndex = CalFileIndex;
            }
        }
    }
}

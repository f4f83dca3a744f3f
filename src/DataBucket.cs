using System.Text;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// This is used for collecting compensation parameters and calculating the correct 
    /// trace point.
    /// </summary>
    public class DataBucket
    {
        #region Constructors...

        /// <summary>
        /// Use this constructor if you have an existing DataBucket that needs to be modified for some reason.
        /// </summary>
        public DataBucket()
        {

        }

        /// <summary>
        /// Use this constructor instead of Init below to skip the Init() call or you can call Init()
        /// later on to explicitly initialize the bucket.
        /// </summary>
        public DataBucket(double frequencyPoint, double bucketWidth, MixFreqBandRouteSelectEnum band, double lowFreqForDataBucket, LowFreqMeasurePosition position)
        {
            // Setting up through Init means every correction starts at its reset value, which the
            // parameterless constructor does not do.
            this.Init(frequencyPoint, bucketWidth, band, lowFreqForDataBucket, position);
        }
        #endregion


        #region Properties...

        // This is the frequency of the data bucket, also known as the center of the bucket.
        public double Frequency
        {
            get { return m_Frequency; }
            set { m_Frequency = value; }
        }

        // This is the frequency to the left of the data bucket by half the bucket width.
        public double LeftSide
        {
            get { return m_LeftSide; }
            set { m_LeftSide = value; }
        }

        // This is the frequency to the right of the data bucket by half the bucket width.
        public double RightSide
        {
            get { return m_RightSide; }
            set { m_RightSide = value; }
        }

        // This is the flatness correction without any of the temperature compensation.
        public double FlatnessCorrection
        {
            get { return m_FlatnessCorrection; }
            set { m_FlatnessCorrection = value; }
        }

        // This is the total temperature correction.
        public double TemperatureCorrection
        {
            // Slope and offset are summed on every read, so setting either one changes the total
            // at once.
            get { return (m_TemperatureSlopeCorrection + m_TemperatureOffsetCorrection); }
        }

        public double PAACorrection
        {
            get { return m_PAACorrection; }
            set { m_PAACorrection = value; }
        }

        public double TemperatureSlopeCorrection
        {
            get { return m_TemperatureSlopeCorrection; }
            set { m_TemperatureSlopeCorrection = value; }
        }

        public double TemperatureOffsetCorrection
        {
            get { return m_TemperatureOffsetCorrection; }
            set { m_TemperatureOffsetCorrection = value; }
        }

        public double ExternalPreampTempCorrection
        {
            get { return m_ExtPreampTempCorrection; }
            set { m_ExtPreampTempCorrection = value; }
        }

        public double ExternalPreampGain
        {
            get { return m_ExtPreampGain; }
            set { m_ExtPreampGain = value; }
        }

        public double DoublyFlatnessPeak
        {
            get { return m_DoublyFlatnessPeak; }
            set { m_DoublyFlatnessPeak = value; }
        }

        public double DoublyFlatnessCenter
        {
            get { return m_DoublyFlatnessCenter; }
            set { m_DoublyFlatnessCenter = value; }
        }

        // This is the width in frequency covered by the data bucket.
        public double BucketSpan
        {
            get { return m_BucketSpan; }
            set { m_BucketSpan = value; }
        }

        // This is the noise correction for the data bucket
        public double NoiseCorrectionForDetector1
        {
            get { return m_NoiseCorrectionForDetector1; }
            set { m_NoiseCorrectionForDetector1 = value; }
        }

        public double NoiseCorrectionForDetector2
        {
            get { return m_NoiseCorrectionForDetector2; }
            set { m_NoiseCorrectionForDetector2 = value; }
        }

        public double NoiseCorrectionForDetector3
        {
            get { return m_NoiseCorrectionForDetector3; }
            set { m_NoiseCorrectionForDetector3 = value; }
        }

        // This is the noise factor for the data bucket
        public double NoiseFactor
        {
            get { return m_NoiseFactor; }
            set { m_NoiseFactor = value; }
        }

        public bool LowFreq
        {
            get { return m_LowFreq; }
            set { m_LowFreq = value; }
        }

        public MixFreqBandRouteSelectEnum MixFreqBand
        {
            get { return m_MixFreqBand; }
            set { m_MixFreqBand = value; }
        }

        public RFPresel_BandLockEnum RfPreselFilterBand
        {
            get { return m_rfpFilterBand; }
            set { m_rfpFilterBand = value; }
        }

        #endregion


        #region Methods...

        public override string ToString()
        {
            StringBuilder outputString = new StringBuilder();
            outputString.Append(Frequency);
            outputString.Append(",");
            outputString.Append(FlatnessCorrection);

            return outputString.ToString();
        }

        /// <summary>
        /// Re-running Init on an existing bucket clears all corrections but leaves
        /// ExternalPreampGain, ExternalPreampTempCorrection, NoiseFactor and RfPreselFilterBand
        /// untouched.
        /// </summary>
        public void Init(double frequencyPoint, double bucketWidth, MixFreqBandRouteSelectEnum band, double lowFreqForDataBucket, LowFreqMeasurePosition position)
        {
            m_Frequency = frequencyPoint;
            m_BucketSpan = bucketWidth;
            // The edges sit half the span on each side of the center, e.g. a 1e6 point with 2e5
            // width gives 9e5 to 1.1e6.
            m_LeftSide = (frequencyPoint) - (BucketSpan / 2);
            m_RightSide = (frequencyPoint) + (BucketSpan / 2);

            // The position picks which point of the bucket is tested against the low-frequency
            // limit. An unknown value is handled like RightSide, the strictest test.
            switch (position)
            {
                case LowFreqMeasurePosition.LeftSide:
                    // The test is inclusive, so an edge exactly on the limit still counts as low
                    // frequency.
                    m_LowFreq = m_LeftSide <= lowFreqForDataBucket;
                    break;
                case LowFreqMeasurePosition.Center:
                    m_LowFreq = m_Frequency <= lowFreqForDataBucket;
                    break;
                case LowFreqMeasurePosition.RightSide:
                default:
                    m_LowFreq = m_RightSide <= lowFreqForDataBucket;
                    break;
            }

            m_MixFreqBand = band;
            
            m_FlatnessCorrection = 0.0;
            m_TemperatureSlopeCorrection = 0.0;
            m_TemperatureOffsetCorrection = 0.0;
            m_PAACorrection = 0.0;

            // The noise corrections start at -200 rather than zero, unlike the other corrections.
            m_NoiseCorrectionForDetector1 = -200.0;
            m_NoiseCorrectionForDetector2 = -200.0;
            m_NoiseCorrectionForDetector3 = -200.0;

            m_DoublyFlatnessPeak = 0.0;
            m_DoublyFlatnessCenter = 0.0;
        }

        #endregion


        #region Definitions...
        public enum LowFreqMeasurePosition
        {
            LeftSide,
            Center,
            RightSide
        }
        #endregion

        #region Data Members...

        private double m_Frequency;
        private double m_LeftSide;
        private double m_RightSide;
        private double m_BucketSpan;
        private double m_FlatnessCorrection;
        private double m_TemperatureSlopeCorrection;
        private double m_TemperatureOffsetCorrection;
        private double m_PAACorrection;
        private double m_ExtPreampGain;
        private double m_ExtPreampTempCorrection;
        private double m_NoiseCorrectionForDetector1;
        private double m_NoiseCorrectionForDetector2;
        private double m_NoiseCorrectionForDetector3;
        private double m_NoiseFactor;
        private double m_DoublyFlatnessPeak;
        private double m_DoublyFlatnessCenter;
        private bool m_LowFreq;
        private MixFreqBandRouteSelectEnum m_MixFreqBand;
        private RFPresel_BandLockEnum m_rfpFilterBand;
        #endregion
    }
}

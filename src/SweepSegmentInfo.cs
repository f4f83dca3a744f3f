/*
 * Holds the settings for one segment of a sweep as a mutable record. It keeps requested and actual
 * frequency ranges and bucket counts, lists of LO, tracking-generator and preselector segment
 * objects, timing delays, acquisition-gate values and flatness-loss bounds. Most members are plain
 * get/set accessors with no validation or cross-checking. The instance methods read the first
 * entries of the LO and preselector lists to derive pre-sweep waits and to detect stepped LO mode.
 * The static GetSegmentAtFrequency picks one segment from a collection. LOSegments must hold at
 * least one LODataAcqSegment before either Calc method is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Agilent.Physics;

namespace HADS {
    /// <summary>
    /// Nothing here keeps the actual StartFreq, StopFreq or NBuckets tied to their Requested
    /// counterparts. Whatever the last setter call stored is what the methods and ToString see.
    /// </summary>
    public class SweepSegmentInfo {

        #region private_fields

        //Sweep Segment
        public int Index;
        /// <summary>
        /// SegmentCount, BandBreakIndex and NBucketsSoFar are public fields rather than properties,
        /// as Index is. ToString prints all of them except NBucketsSoFar.
        /// </summary>
        public int SegmentCount;
        public int BandBreakIndex;
        public int NBucketsSoFar;
        /// <summary>
        /// HWAccListSweep is not created by the constructor, so it stays null until a caller
        /// assigns a list.
        /// </summary>
        public ArrayList HWAccListSweep;
        /// <summary>
        /// The four segment lists are untyped ArrayLists. The methods below cast entries of
        /// LOSegments to LODataAcqSegment and entries of PreselectorSegments to PreselectorSegment,
        /// so any other object type there causes an InvalidCastException when those methods run.
        /// </summary>
        private ArrayList m_LOSegments;
        private ArrayList m_InternalTGSegments;
        private ArrayList m_PreselectorSegments;
        private ArrayList m_RFPreselectorSegments;
        /// <summary>
        /// The requested values are stored beside the actual ones so both stay readable after the
        /// actual range or bucket count is changed.
        /// </summary>
        private double m_requestedStartFreq;
        private double m_requestedStopFreq;
        private int m_requestedNBuckets;
        private double m_StartFreq;
        private double m_StopFreq;
        private double m_SweepTime;
        private int m_NBuckets;
        private int m_emiUIBuckets;
        private double m_GateLengthSecs;
        private bool m_FirstBucketOdd;
        private MixFreqBandRouteSelectEnum m_MixFreqBandRoute;

        private LOMode m_LOMode;
        private bool m_StepSweep;
        private PreAmpMode m_PreAmpModeSetting;
        private bool m_RfPreselPreAmpState;
        private SignalInput m_IFSource;
        private double m_SecondLOFreq;
        private bool m_IQPairs;
        private bool m_InternalTGRFOn;
        private bool m_InternalTGState;
        private double m_InternalTGStartAmpl;
        private double m_InternalTGStopAmpl;
        private double m_InternalTGStartFreq;
        private double m_InternalTGStopFreq;

        private double m_LeadDelaySecs;
        private double m_LagDelaySecs;
        private double m_IFSettlingDelay;

        private double m_ResBw;
        private int m_SAcqBucketLengthCount;
        private double m_SAcqGateDelaySec;
        private double m_SAcqGateDurationSec;
        private double m_PostSweepCapture;
        /// <summary>
        /// These two are unsigned counts, so a negative value cannot be stored, but no upper limit
        /// is checked.
        /// </summary>
        private ulong m_SacqSweepLength;
        private ulong m_DiscardBucketsAtEndOfSweepCount;
        private double m_CompLeadDelaySecsUngated;
        /// <summary>
        /// Seeded in the constructor with opposite extremes rather than zero.
        /// </summary>
        private double m_MaxFlatnessLoss;
        private double m_MinFlatnessLoss;
        private double m_FlatnessTempComp;
        private double m_FlatnessPAAComp;
        private bool m_AutoFEGainEnabled;
        private double m_AutoFEGain;

        // This member keeps the requested start frequency for the EMI detector.
        private double m_EMIDetectorStartFreq;
        // This member keeps the requested end frequency for the EMI detector.
        private double m_EMIDetectorStopFreq;
        // This member keeps whether an EMI detector is used in this segment.
        private bool m_EMIDetector;

        #endregion private_fields

        public SweepSegmentInfo() {

            //Sweep
            m_LOSegments = new ArrayList();
            // The lists are created once here and only exposed through getters, so callers fill
            // them in place and the methods below see those additions.
            m_InternalTGSegments = new ArrayList();
            m_PreselectorSegments = new ArrayList();
            m_RFPreselectorSegments = new ArrayList();

            // Until set, MinFlatnessLoss reads as double.MaxValue and MaxFlatnessLoss as
            // double.MinValue, the most negative finite double, not the smallest positive one.
            // ToString prints the MaxValue seed if nothing was assigned.
            m_MinFlatnessLoss = double.MaxValue;
            m_MaxFlatnessLoss = double.MinValue;
            m_FlatnessTempComp = 0;
            m_FlatnessPAAComp = 0;

            //Default
            m_StepSweep = false;
            // Fields not set here keep their type defaults: 0 for numbers, false for bools, and
            // the zero value for the enum fields LOMode, PreAmpModeSetting, IFSource and
            // MixFreqBandRoute.
            m_RfPreselPreAmpState = false;
            m_AutoFEGainEnabled = false;
            m_AutoFEGain = 0;
            m_EMIDetector = false;
        }
        #region public_properties

        /// <summary>
        /// The start frequency of the EMI detector in this segment.
        /// </summary>
        public double EMIDetectorStart {
            get { return m_EMIDetectorStartFreq; }
            set { m_EMIDetectorStartFreq = value; }
        }

        /// <summary>
        /// The stop frequency of the EMI detector in this segment.
        /// </summary>
        public double EMIDetectorStop {
            get { return m_EMIDetectorStopFreq; }
            set { m_EMIDetectorStopFreq = value; }
        }

        /// <summary>
        /// The EMI detector for this segment.
        /// </summary>
        public bool EMIDetector {
            get { return m_EMIDetector; }
            set { m_EMIDetector = value; }
        }

        public MixFreqBandRouteSelectEnum MixFreqBandRoute {
            get { return m_MixFreqBandRoute; }
            set { m_MixFreqBandRoute = value; }
        }

        public bool FirstBucketOdd {
            get { return m_FirstBucketOdd; }
            set { m_FirstBucketOdd = value; }
        }
        public double SweepTime {
            get { return m_SweepTime; }
            set { m_SweepTime = value; }
        }
        public double StartFreq {
            get { return m_StartFreq; }
            set { m_StartFreq = value; }
        }
        public double StopFreq {
            get { return m_StopFreq; }
            set { m_StopFreq = value; }
        }

        /// <summary>
        /// The property name differs from its field m_SecondLOFreq. ToString does not print this
        /// value.
        /// </summary>
        public double VariableSecondLOFreq {
            get { return m_SecondLOFreq; }
            set { m_SecondLOFreq = value; }
        }

        public int NBuckets {
            get { return m_NBuckets; }
            set { m_NBuckets = value; }
        }

        public double RequestedStartFreq {
            get { return m_requestedStartFreq; }
            set { m_requestedStartFreq = value; }
        }
        public double RequestedStopFreq {
            get { return m_requestedStopFreq; }
            set { m_requestedStopFreq = value; }
        }
        public int RequestedNBuckets {
            get { return m_requestedNBuckets; }
            set { m_requestedNBuckets = value; }
        }

        /// <summary>
        /// This count is held apart from NBuckets and RequestedNBuckets, and none of the three
        /// updates the others.
        /// </summary>
        public int emiUIBuckets {
            get { return m_emiUIBuckets; }
            set { m_emiUIBuckets = value; }
        }

        public PreAmpMode PreAmpModeSetting {
            get { return m_PreAmpModeSetting; }
            set { m_PreAmpModeSetting = value; }
        }

        public bool RfPreselPreAmpState {
            get { return m_RfPreselPreAmpState; }
            set { m_RfPreselPreAmpState = value; }
        }

        public bool IQPairs {
            get { return m_IQPairs; }
            set { m_IQPairs = value; }
        }

        public LOMode LOMode {
            get { return m_LOMode; }
            set { m_LOMode = value; }
        }

        public double ResBw {
            get { return m_ResBw; }
            set { m_ResBw = value; }
        }

        public bool StepSweep {
            get { return m_StepSweep; }
            set { m_StepSweep = value; }
        }

        /// <summary>
        /// Each getter returns the same list instance on every call, never a copy, so callers can
        /// add or remove entries but cannot replace the list.
        /// </summary>
        public ArrayList LOSegments { get { return m_LOSegments; } }
        public ArrayList InternalTGSegments { get { return m_InternalTGSegments; } }
        public ArrayList PreselectorSegments { get { return m_PreselectorSegments; } }
        public ArrayList RFPreselectorSegments { get { return m_RFPreselectorSegments; } }

        /// <summary>
        /// our polite way of telling the guys we're about to start so give them a 
        /// heads up because we're about to start
        /// </summary>
        public double LeadDelaySecs {
            get { return m_LeadDelaySecs; }
            set { m_LeadDelaySecs = value; }
        }
        /// <summary>
        /// The delay setters accept any double, including negative values and NaN.
        /// </summary>
        public double IFSettlingDelay {
            get { return m_IFSettlingDelay; }
            set { m_IFSettlingDelay = value; }
        }
        public double LagDelaySecs {
            get { return m_LagDelaySecs; }
            set { m_LagDelaySecs = value; }
        }

        public double GateLengthSecs {
            get { return m_GateLengthSecs; }
            set { m_GateLengthSecs = value; }
        }

        public int SAcqBucketLengthCount {
            get { return m_SAcqBucketLengthCount; }
            set { m_SAcqBucketLengthCount = value; }
        }
        /// <summary>
        /// Starts at double.MaxValue; see the constructor.
        /// </summary>
        public double MinFlatnessLoss {
            get { return m_MinFlatnessLoss; }
            set { m_MinFlatnessLoss = value; }
        }

        /// <summary>
        /// Starts at double.MinValue and is not included in ToString output.
        /// </summary>
        public double MaxFlatnessLoss {
            get { return m_MaxFlatnessLoss; }
            set { m_MaxFlatnessLoss = value; }
        }

        public double FlatnessTempComp {
            get { return m_FlatnessTempComp; }
            set { m_FlatnessTempComp = value; }
        }

        /// <summary>
        /// Not included in ToString output.
        /// </summary>
        public double FlatnessPAAComp {
            get { return m_FlatnessPAAComp; }
            set { m_FlatnessPAAComp = value; }
        }

        public double SAcqGateDelaySec {
            get { return m_SAcqGateDelaySec; }
            set { m_SAcqGateDelaySec = value; }
        }

        public double SAcqGateDurationSec {
            get { return m_SAcqGateDurationSec; }
            set { m_SAcqGateDurationSec = value; }
        }

        public double PostSweepCapture {
            get { return m_PostSweepCapture; }
            set { m_PostSweepCapture = value; }
        }
        public ulong SacqSweepLength {
            get { return m_SacqSweepLength; }
            set { m_SacqSweepLength = value; }
        }

        public ulong DiscardBucketsAtEndOfSweepCount {
            get { return m_DiscardBucketsAtEndOfSweepCount; }
            set { m_DiscardBucketsAtEndOfSweepCount = value; }
        }

        public double CompLeadDelaySecsUngated {
            get { return m_CompLeadDelaySecsUngated; }
            set { m_CompLeadDelaySecsUngated = value; }
        }

        /// <summary>
        /// InternalTGRFOn is a separate flag from InternalTGState. Only InternalTGState is printed
        /// by ToString.
        /// </summary>
        public bool InternalTGRFOn {
            get { return m_InternalTGRFOn; }
            set { m_InternalTGRFOn = value; }
        }

        public bool InternalTGState {
            get { return m_InternalTGState; }
            set { m_InternalTGState = value; }
        }
        public double InternalTGStartAmpl {
            get { return m_InternalTGStartAmpl; }
            set { m_InternalTGStartAmpl = value; }
        }
        public double InternalTGStopAmpl {
            get { return m_InternalTGStopAmpl; }
            set { m_InternalTGStopAmpl = value; }
        }
        public double InternalTGStartFreq {
            get { return m_InternalTGStartFreq; }
            set { m_InternalTGStartFreq = value; }
        }
        public double InternalTGStopFreq {
            get { return m_InternalTGStopFreq; }
            set { m_InternalTGStopFreq = value; }
        }
        /// <summary>
        /// IFSource and AutoFEGain are plain accessors; only AutoFEGain and AutoFEGainEnabled
        /// appear in ToString.
        /// </summary>
        public SignalInput IFSource {
            get { return m_IFSource; }
            set { m_IFSource = value; }
        }

        public bool AutoFEGainEnabled {
            get { return m_AutoFEGainEnabled; }
            set { m_AutoFEGainEnabled = value; }
        }

        public double AutoFEGain {
            get { return m_AutoFEGain; }
            set { m_AutoFEGain = value; }
        }

        #endregion public_properties

        #region public_functions
        /// <summary>
        /// Writes one " Name value \r\n" line per value in a fixed order. Numbers use the current
        /// culture's default formatting. The requested values, EMI detector fields, emiUIBuckets,
        /// VariableSecondLOFreq, MaxFlatnessLoss, FlatnessPAAComp, IFSource, InternalTGRFOn,
        /// RfPreselPreAmpState, NBucketsSoFar and the segment lists are not written.
        /// </summary>
        public override string ToString() {
            StringBuilder X = new StringBuilder();

            //Sweep
            X.AppendFormat(" BandBreakIndex {0} \r\n", BandBreakIndex.ToString());
            X.AppendFormat(" CompLeadDelaySecsUngated {0} \r\n", CompLeadDelaySecsUngated.ToString());
            X.AppendFormat(" FirstBucketOdd {0} \r\n", FirstBucketOdd.ToString());
            X.AppendFormat(" FlatnessTempComp {0} \r\n", FlatnessTempComp.ToString());
            X.AppendFormat(" GateLengthSecs {0} \r\n", GateLengthSecs.ToString());
            X.AppendFormat(" IFSettlingDelay {0} \r\n", IFSettlingDelay.ToString());
            X.AppendFormat(" Index {0} \r\n", Index.ToString());
            X.AppendFormat(" LagDelaySecs {0} \r\n", LagDelaySecs.ToString());
            X.AppendFormat(" LeadDelaySecs {0} \r\n", LeadDelaySecs.ToString());
            // Enum values are passed without ToString(). AppendFormat formats them anyway, giving
            // the member name, or the number if the value is undefined.
            X.AppendFormat(" LOMode {0} \r\n", LOMode);
            X.AppendFormat(" MinFlatnessLoss {0} \r\n", MinFlatnessLoss.ToString());
            X.AppendFormat(" MixFreqBandRoute {0} \r\n", MixFreqBandRoute);
            X.AppendFormat(" NBuckets {0} \r\n", NBuckets.ToString());
            X.AppendFormat(" PostSweepCapture {0} \r\n", PostSweepCapture.ToString());
            X.AppendFormat(" PreAmpModeSetting {0} \r\n", PreAmpModeSetting);
            X.AppendFormat(" ResBw {0} \r\n", ResBw.ToString());
            X.AppendFormat(" SAcqBucketLengthCount {0} \r\n", SAcqBucketLengthCount.ToString());
            X.AppendFormat(" SAcqGateDelaySec {0} \r\n", SAcqGateDelaySec.ToString());
            X.AppendFormat(" SAcqGateDurationSec {0} \r\n", SAcqGateDurationSec.ToString());
            X.AppendFormat(" SacqSweepLength {0} \r\n", SacqSweepLength.ToString());
            X.AppendFormat(" DiscardBucketsAtEndOfSweepCount {0} \r\n", DiscardBucketsAtEndOfSweepCount.ToString());
            X.AppendFormat(" SegmentCount {0} \r\n", SegmentCount.ToString());
            X.AppendFormat(" StartFreq {0} \r\n", StartFreq.ToString());
            X.AppendFormat(" StepSweep {0} \r\n", StepSweep.ToString());
            X.AppendFormat(" StopFreq {0} \r\n", StopFreq.ToString());
            X.AppendFormat(" SweepTime {0} \r\n", SweepTime.ToString());
            X.AppendFormat(" IQPairs {0} \r\n", IQPairs.ToString());
            // Passed as a bool without ToString(). It still prints True or False, like the lines
            // that call ToString().
            X.AppendFormat(" InternalTGState {0} \r\n", InternalTGState);
            X.AppendFormat(" InternalTGStartAmpl {0} \r\n", InternalTGStartAmpl.ToString());
            X.AppendFormat(" InternalTGStopAmpl {0} \r\n", InternalTGStopAmpl.ToString());
            X.AppendFormat(" InternalTGStartFreq {0} \r\n", InternalTGStartFreq.ToString());
            X.AppendFormat(" InternalTGStopFreq {0} \r\n", InternalTGStopFreq.ToString());
            X.AppendFormat(" AutoFEGain {0} \r\n", AutoFEGain.ToString());
            X.AppendFormat(" AutoFEGainEnabled {0} \r\n", AutoFEGainEnabled.ToString());
            return X.ToString();
        }

        /// <summary>
        /// Determine how long, if needed, to wait before performing the leaderless LO and Preselector states.
        /// </summary>
        /// <returns>Time to wait in seconds</returns>
        public double CalcLOYtfPreSweepTime() {
            // The result is the larger of the first LO segment's PreSweepTime and the first
            // preselector's PreSweepTime, with the preselector counted only when it is active. For
            // example, LO 2 and active preselector 5 give 5; if that preselector is inactive, the
            // result is 2. When the two are equal, the preselector branch returns the same value.
            double waitTime = 0;

            // Method based on old GetLOYTFPreMeasurementDelay(). 
            LODataAcqSegment thisLO = (LODataAcqSegment)LOSegments[0];
            if (PreselectorSegments.Count > 0) {
                PreselectorSegment thispresel = (PreselectorSegment)PreselectorSegments[0];
                if (false == thispresel.PreselectorActive) {
                    waitTime = thisLO.PreSweepTime;
                } 
                else if (thisLO.PreSweepTime > thispresel.PreSweepTime) {
                    waitTime = thisLO.PreSweepTime;
                } 
                else {
                    waitTime = thispresel.PreSweepTime;
                }
            } 
            else {
                // With no preselector segment, the LO time alone decides the wait.
                waitTime = thisLO.PreSweepTime;
            }

            return waitTime;
        }

        /// <summary>
        /// Determine how much longer the active preselector needs beyond the LO pre-sweep time.
        /// </summary>
        /// <returns>Additional delay in seconds, or 0 if the LO pre-sweep time is sufficient</returns>
        public double CalcLOYtfSweepDelay() {
            // The result is the part of the preselector's PreSweepTime that extends past the LO's.
            // In every branch, CalcLOYtfPreSweepTime() equals the LO PreSweepTime plus this value,
            // up to floating-point rounding. For example, LO 2 and active preselector 5 give 3,
            // and 2 + 3 = 5 matches the pre-sweep time.
            double waitTime = 0;

            LODataAcqSegment thisLO = (LODataAcqSegment) LOSegments[0];
            if (this.PreselectorSegments.Count > 0) {
                PreselectorSegment thispresel = (PreselectorSegment) this.PreselectorSegments[0];
                if (false == thispresel.PreselectorActive) {
                    waitTime = 0;
                } 
                else if (thisLO.PreSweepTime > thispresel.PreSweepTime) {
                    waitTime = 0;
                } 
                else {
                    waitTime = thispresel.PreSweepTime - thisLO.PreSweepTime;
                }
            } 
            else {
                waitTime = 0;
            }

            return waitTime;
        }

        /// <summary>
        /// Returns true as soon as any LO entry has SweepMode Stepped. An empty list returns false.
        /// This is independent of the StepSweep property, which is never consulted.
        /// </summary>
        public bool IsLOStepMode() {
            LODataAcqSegment _lo;
            for (int i = 0; i < LOSegments.Count; i++) {
                _lo = (LODataAcqSegment)LOSegments[i];
                if (_lo.SweepMode == LOSweepMode.Stepped)
                    return true;
            }
            return false;

        }

        /// <summary>
        /// Returns the segment that contains the frequency.  If the frequency is on the boundary between
        /// two or more segments, the one with the greatest distance from the segment edge is returned.
        /// </summary>
        /// <param name="sweepSegments">A collection of sweep segments in which to seach</param>
        /// <param name="frequency">The frequency to find</param>
        /// <returns>The sweep segment whose edges are farthest from the frequency, or null if the collection holds no segment.</returns>
        public static SweepSegmentInfo GetSegmentAtFrequency(IEnumerable<SweepSegmentInfo> sweepSegments, double frequency) {
            // Starting below any possible distance lets the first non-null segment always be
            // taken, even when the frequency lies far outside it.
            SweepSegmentInfo retSegment = null;
            double maxDistance = Double.NegativeInfinity;
                
            foreach (SweepSegmentInfo segment in sweepSegments) {
                if (null != segment) {
                    // The distance to the nearer edge is positive inside the segment, zero on an
                    // edge and negative outside. Choosing the largest value therefore also returns
                    // the nearest segment when the frequency is outside all of them. With segments
                    // 1–3 and 3–6: a frequency of 2.5 scores 0.5 and −0.5, so 1–3 is picked; a
                    // frequency of 7 scores −4 and −1, so 3–6 is picked.
                    double currDistance = Math.Min(frequency - segment.StartFreq, segment.StopFreq - frequency);
                    // The strict comparison keeps the earliest segment on a tie, so a frequency of
                    // exactly 3 in the example returns 1–3. A NaN frequency never passes this
                    // test, so null is returned.
                    if (currDistance > maxDistance) {
                        retSegment = segment;
                        maxDistance = currDistance;
                    }
                }
            }

            // Null when the collection is empty or holds only null entries. A null collection
            // throws NullReferenceException in the foreach instead.
            return retSegment;
        }

        #endregion public_functions
    }
}

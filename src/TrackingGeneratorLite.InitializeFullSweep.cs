/*
 * Turns a list of sweep segments into one ordered list of tracking generator pieces and programs
 * the controller with it. LO segments are applied first, so the swept generator segments take
 * their frequency plan from them. Each generator segment then picks a pair of calibration tables
 * by frequency band and attenuator band, is cut at the table breakpoints into pieces that each
 * carry the bracketing slice of both tables, and is applied. The method reads the class's
 * calibration table fields and band lock, and writes attenuator and ALC start back into the
 * caller's generator segments. It sets the class's RF state, band, attenuator and ALC level from
 * the first piece, folds pieces with too few clocks into a neighbour, and hands the whole array to
 * ProgramTGController.
 */
using System.Collections;
using System;
using Agilent.PhysicsServices;
using HADS.TrackingGeneratorEnums;

namespace HADS
{
    public partial class TrackingGeneratorLite : SweptLogicalMeasHW
    {
        /// <summary>
        /// Builds the tracking generator sweep from the sweep segments in three passes: apply the
        /// LO segments, split each generator segment into calibrated pieces, then merge pieces that
        /// are too short and program the controller. Any exception from these passes reaches the
        /// caller, and ProgramTGController is not reached.
        /// </summary>
        public virtual void InitializeFullSweep(SweepSegmentInfo[] segments)
        {
            // Set to false on the first pass through the third loop, so only pieces[0] decides the
            // class's RF state, band, attenuator and ALC level, and later pieces never change
            // them.
            bool isFirstSegment = true;
            // Built only after the second pass ends. The third pass edits these pieces in place,
            // so ProgramTGController receives the merged state.
            InternalTGSegment[] pieces;
            // Collects pieces from every sweep segment in sweep order. All pieces of one generator
            // segment are added one after another, so each segment's pieces stay together and end
            // with the one marked last.
            ArrayList pieceList = new ArrayList();
            ArrayList loSegments = new ArrayList();
            // These two references are replaced by the switch in the second pass and carried from
            // one generator segment to the next. The paired tables must have the same length and
            // the same breakpoint frequencies, or the method throws.
            CalibrationDataInfo tGCalDataOfUpperLimit = new CalibrationDataInfo();
            CalibrationDataInfo tGCalDataOfLowerLimit = new CalibrationDataInfo();
            
            loSegments.Clear();
            pieceList.Clear();
            try
            {
                // First pass. Every LO segment is applied before any generator segment is split,
                // because the swept generator segment takes its values from the LO segment.
                for (int i = 0; i < segments.Length; i++)
                {
                    // Sweep segments are visited in array order. A null segments array fails at
                    // segments.Length, and a null element fails when its LO list is read.
                    SweepSegmentInfo segmentInfo = segments[i];
                    for (int j = 0; j < segmentInfo.LOSegments.Count; j++)
                    {
                        // The cast needs each LOSegments entry to be an LODataAcqSegment. Any
                        // other type throws InvalidCastException before that entry is applied.
                        LODataAcqSegment lOSegment = (LODataAcqSegment)segmentInfo.LOSegments[j];
                        // Every LO segment is applied, whatever its type. Only the swept-type
                        // check below decides whether the generator segment sees it.
                        lOSegment.Apply();
                        loSegments.Add(lOSegment);
                        // Only frequency-swept LO segments feed the generator segment, and always
                        // the first one in the list. If a sweep segment has several swept LO
                        // segments, each later one is applied over the earlier one.
                        if (lOSegment.SegmentType == SegmentTypeEnum.FREQUENCY_SWEPT)
                        {
                            // Index 0 means a sweep segment with a swept LO segment must already
                            // hold at least one generator segment. Further generator segments in
                            // the same sweep segment are not given the LO segment here.
                            InternalTGSegment item = (InternalTGSegment)segmentInfo.InternalTGSegments[0];
                            // Whatever this call sets on item is in place before the second pass
                            // reads that object's sweep state, frequencies, sweep time and
                            // buckets.
                            item.Apply(lOSegment);
                        }
                    }
                }
                // Second pass. Each generator segment becomes one or more pieces in pieceList,
                // kept in sweep order, and each piece carries its own slice of the calibration
                // limits.
                for (int k = 0; k < segments.Length; k++)
                {
                    
                    // Sweep segments are walked in the same order as in the first pass, and the
                    // generator segments inside each one in list order. This is the order in which
                    // pieces land in pieceList.
                    SweepSegmentInfo segmentInfo1 = segments[k];

                    for (int l = 0; l < segmentInfo1.InternalTGSegments.Count; l++)
                    {
                        // This is the caller's segment object. The swept branch writes its
                        // attenuator and ALC start, and the fixed branch changes it throughout.
                        InternalTGSegment internalTGSegment = (InternalTGSegment)segmentInfo1.InternalTGSegments[l];
                        // The attenuator band must be known before the switch below, because it
                        // picks the calibration table together with the frequency band.
                        internalTGSegment.GetAttenuatorBand();
                        double stop;
                        ArrayList arrayLists2;
                        ArrayList arrayLists3;
                        // If the frequency band or attenuator band has no case here, the limits
                        // from the previous segment are kept. For the first segment they stay as
                        // the empty CalibrationDataInfo objects created above.
                        switch (internalTGSegment.InternalTGFrequencyBand)
                        {
                            // RFBand0 selects from the RFBand0 tables. Each frequency band case
                            // maps ATTBand0 through ATTBand9 to its own upper and lower table, so
                            // each band has ten table pairs and eleven attenuator cases.
                            case FrequencyBandEnum.RFBand0:
                                switch (internalTGSegment.InternalTGAttenuatorBand)
                                {
                                    case AttenuatorBandEnum.ATTBand0:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand0UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand0LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand1:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand1UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand1LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand2:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand2UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand2LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand3:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand3UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand3LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand4:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand4UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand4LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand5:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand5UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand5LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand6:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand6UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand6LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand7:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand7UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand7LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand8:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand8UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand8LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand9:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand9UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand9LowerLimit;
                                            break;
                                        }
                                    // ATTBand10 reuses the ATTBand9 limits. The same holds in
                                    // every frequency band below.
                                    case AttenuatorBandEnum.ATTBand10:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfRFBand0AttBand9UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfRFBand0AttBand9LowerLimit;
                                            break;
                                        }
                                }
                                break;
                            // UWBand1 picks from its own ten table pairs, chosen by attenuator
                            // band in the same way as the RFBand0 case.
                            case FrequencyBandEnum.UWBand1:
                                switch (internalTGSegment.InternalTGAttenuatorBand)
                                {
                                    case AttenuatorBandEnum.ATTBand0:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand0UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand0LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand1:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand1UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand1LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand2:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand2UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand2LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand3:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand3UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand3LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand4:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand4UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand4LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand5:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand5UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand5LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand6:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand6UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand6LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand7:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand7UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand7LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand8:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand8UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand8LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand9:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand9UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand9LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand10:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand1AttBand9UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand1AttBand9LowerLimit;
                                            break;
                                        }
                                }
                                break;
                            // UWBand2 picks from its own ten table pairs in the same pattern.
                            case FrequencyBandEnum.UWBand2:
                                switch (internalTGSegment.InternalTGAttenuatorBand)
                                {
                                    case AttenuatorBandEnum.ATTBand0:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand0UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand0LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand1:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand1UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand1LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand2:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand2UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand2LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand3:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand3UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand3LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand4:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand4UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand4LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand5:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand5UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand5LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand6:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand6UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand6LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand7:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand7UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand7LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand8:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand8UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand8LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand9:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand9UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand9LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand10:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand2AttBand9UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand2AttBand9LowerLimit;
                                            break;
                                        }
                                }
                                break;
                            // UWBand3 picks from its own ten table pairs in the same pattern.
                            case FrequencyBandEnum.UWBand3:
                                switch (internalTGSegment.InternalTGAttenuatorBand)
                                {
                                    case AttenuatorBandEnum.ATTBand0:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand0UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand0LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand1:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand1UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand1LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand2:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand2UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand2LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand3:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand3UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand3LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand4:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand4UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand4LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand5:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand5UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand5LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand6:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand6UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand6LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand7:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand7UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand7LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand8:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand8UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand8LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand9:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand9UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand9LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand10:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand3AttBand9UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand3AttBand9LowerLimit;
                                            break;
                                        }
                                }
                                break;
                            // UWBand4 picks from its own ten table pairs in the same pattern.
                            case FrequencyBandEnum.UWBand4:
                                switch (internalTGSegment.InternalTGAttenuatorBand)
                                {
                                    case AttenuatorBandEnum.ATTBand0:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand0UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand0LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand1:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand1UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand1LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand2:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand2UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand2LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand3:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand3UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand3LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand4:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand4UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand4LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand5:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand5UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand5LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand6:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand6UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand6LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand7:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand7UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand7LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand8:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand8UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand8LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand9:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand9UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand9LowerLimit;
                                            break;
                                        }
                                    case AttenuatorBandEnum.ATTBand10:
                                        {
                                            tGCalDataOfUpperLimit = m_TGCalDataOfUWBand4AttBand9UpperLimit;
                                            tGCalDataOfLowerLimit = m_TGCalDataOfUWBand4AttBand9LowerLimit;
                                            break;
                                        }
                                }
                                break;
                        }
                        // Swept segment. It is split at every calibration frequency that lies
                        // strictly inside (start, stop), so each piece stays between two
                        // neighbouring breakpoints.
                        if (internalTGSegment.InternalTGFrequencySweepState)
                        {
                            // The split list always starts with start and ends with stop, so it
                            // has at least two entries and yields at least one piece.
                            stop = internalTGSegment.InternalTGFrequencyStop;
                            double start = internalTGSegment.InternalTGFrequencyStart;
                            // arrayLists2 holds the split points in the order they are cut.
                            // arrayLists3 holds every breakpoint frequency of the selected table
                            // pair, in table order.
                            arrayLists2 = new ArrayList();
                            arrayLists2.Add(start);
                            arrayLists3 = new ArrayList();
                            //Check length of cal data inflection points
                            if (tGCalDataOfUpperLimit.LengthOfInflectionPoints == tGCalDataOfLowerLimit.LengthOfInflectionPoints)
                            {
                                // This is the point count shared by both tables. With a count of
                                // zero no breakpoints are collected, and the segment stays a
                                // single piece from start to stop.
                                uint uLength = tGCalDataOfUpperLimit.LengthOfInflectionPoints;
                                // ToArray(typeof(InflectionPoint)) needs every entry to be an
                                // InflectionPoint, otherwise it throws InvalidCastException.
                                InflectionPoint[] upperInflectionPoints = (InflectionPoint[])tGCalDataOfUpperLimit.InflectionPoints.ToArray(typeof(InflectionPoint));
                                InflectionPoint[] lowerInflectionPoints = (InflectionPoint[])tGCalDataOfLowerLimit.InflectionPoints.ToArray(typeof(InflectionPoint));
                                // Each index pairs the upper and lower point at the same position,
                                // so the two tables are compared entry by entry.
                                for (uint inflectionPointLoop = 0; inflectionPointLoop < uLength; inflectionPointLoop++)
                                {
                                    InflectionPoint upperInflectionPoint = upperInflectionPoints[inflectionPointLoop];
                                    InflectionPoint lowerInflectionPoint = lowerInflectionPoints[inflectionPointLoop];
                                    
                                    //Check the value of frequency from InflectionPoints
                                    if (upperInflectionPoint.Frequency == lowerInflectionPoint.Frequency)
                                    {
                                        // Only the frequency is kept for splitting. Attenuator,
                                        // DAC value and amplitude are read again for each piece
                                        // when its cal data is built.
                                        arrayLists3.Add(upperInflectionPoint.Frequency);
                                    }
                                    else
                                    {
                                        // A mismatch at any index stops the whole set-up. Earlier
                                        // generator segments have already been applied and changed
                                        // by then, and the local piece list is dropped.
                                        throw new System.Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different frequency value");
                                    }
                                }

                            }
                            else
                            {
                                // This is checked once for each swept segment, before any piece of
                                // it is built.
                                throw new System.Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different length");
                            }

                            // Breakpoints equal to start or stop are left out, so no zero-width
                            // piece is made. The breakpoints are taken in table order, so the
                            // split points come out ascending only if the table is ascending.
                            // Example: start 100, stop 300 and breakpoints 50, 150, 250, 350 give
                            // split points 100, 150, 250, 300, which is three pieces.
                            foreach (double frequency in (double[])arrayLists3.ToArray(typeof(double)))
                            {
                                if (frequency > start && frequency < stop)
                                {
                                    arrayLists2.Add(frequency);
                                }
                            }
                            // stop is appended after the inside breakpoints, so the final piece
                            // always ends exactly at the segment's stop.
                            arrayLists2.Add(stop);

                            // The loop index i below also drives the first-piece and last-piece
                            // tests, so frequencies.Length - 2 is the index of the final piece.
                            double[] frequencies = (double[])arrayLists2.ToArray(typeof(double));
                            // One piece for each neighbouring pair of split points. If there is no
                            // breakpoint inside, the result is a single piece from start to stop.
                            for (int i = 0; i < frequencies.Length - 1; i++)
                            {
                                // Neighbouring entries give each piece, so the stop of piece i is
                                // the start of piece i + 1. The pieces cover start..stop with no
                                // gap or overlap.
                                double frequencyStart = frequencies[i];
                                double frequencyStop = frequencies[i + 1];

                                // Each piece is a new object, so the parent's own frequency,
                                // amplitude and timing fields stay unchanged while the pieces are
                                // built from them.
                                var temptSegment = new InternalTGSegment();
                                // RF on, generator state and both sweep-state flags are copied
                                // unchanged, so every piece of a segment has its parent's on/off
                                // and sweep settings.
                                temptSegment.InternalTGRFOn = internalTGSegment.InternalTGRFOn;
                                temptSegment.InternalTGState = internalTGSegment.InternalTGState;//bool
                                temptSegment.InternalTGFrequencySweepState = internalTGSegment.InternalTGFrequencySweepState;//bool
                                temptSegment.InternalTGFrequencyStart = frequencyStart;//double
                                temptSegment.InternalTGFrequencyStop = frequencyStop;//double
                                temptSegment.InternalTGFrequencySpan = frequencyStop - frequencyStart;//double
                                temptSegment.InternalTGAmplitudeSweepState = internalTGSegment.InternalTGAmplitudeSweepState;//bool
                                // In an amplitude sweep, the level is interpolated linearly along
                                // the frequency of the parent segment. Example: the parent goes
                                // from -10 to -20 over 100..300, so piece 150..250 gets -12.5 to
                                // -17.5. A parent with start equal to stop divides by zero here.
                                if (temptSegment.InternalTGAmplitudeSweepState)
                                {
                                    temptSegment.InternalTGAmplitudeStart = internalTGSegment.InternalTGAmplitudeStart +
                                        (temptSegment.InternalTGFrequencyStart - internalTGSegment.InternalTGFrequencyStart) *
                                        (internalTGSegment.InternalTGAmplitudeStop - internalTGSegment.InternalTGAmplitudeStart) /
                                        (internalTGSegment.InternalTGFrequencyStop - internalTGSegment.InternalTGFrequencyStart);//double
                                    temptSegment.InternalTGAmplitudeStop = internalTGSegment.InternalTGAmplitudeStart +
                                        (temptSegment.InternalTGFrequencyStop - internalTGSegment.InternalTGFrequencyStart) *
                                        (internalTGSegment.InternalTGAmplitudeStop - internalTGSegment.InternalTGAmplitudeStart) /
                                        (internalTGSegment.InternalTGFrequencyStop - internalTGSegment.InternalTGFrequencyStart);//double
                                }
                                else
                                {
                                    // Without an amplitude sweep, each piece keeps the parent's
                                    // start and stop amplitudes as they are.
                                    temptSegment.InternalTGAmplitudeStart = internalTGSegment.InternalTGAmplitudeStart;
                                    temptSegment.InternalTGAmplitudeStop = internalTGSegment.InternalTGAmplitudeStop;
                                }
                                // The span is kept as a magnitude, so a falling amplitude sweep
                                // still has a positive span. The direction is read from start
                                // compared with stop.
                                temptSegment.InternalTGAmplitudeSpan = System.Math.Abs(temptSegment.InternalTGAmplitudeStop - temptSegment.InternalTGAmplitudeStart);//double
                                // Sweep time and buckets are shared out in proportion to frequency
                                // width. Example: 2 ms over 200 wide gives a 100-wide piece 1 ms.
                                // The bucket count is truncated, so 401 buckets over half the
                                // width gives 200, and the pieces can add up to fewer buckets than
                                // the parent.
                                temptSegment.InternalTGSweepTime = internalTGSegment.InternalTGSweepTime * (temptSegment.InternalTGFrequencyStop - temptSegment.InternalTGFrequencyStart) / (internalTGSegment.InternalTGFrequencyStop - internalTGSegment.InternalTGFrequencyStart);
                                temptSegment.InternalTGBuckets = (int)(internalTGSegment.InternalTGBuckets * (temptSegment.InternalTGFrequencyStop - temptSegment.InternalTGFrequencyStart) / (internalTGSegment.InternalTGFrequencyStop - internalTGSegment.InternalTGFrequencyStart));//int
                                // The cast truncates the clock count toward zero. Pieces below 50
                                // clocks are merged in the third pass.
                                temptSegment.InternalTGClockTotal = (ulong)(temptSegment.InternalTGSweepTime * temptSegment.InternalTGClock);
                                temptSegment.InternalTGClockNumber = temptSegment.GetInternalTGClockNumber();
                                // The bands are set on the piece before its cal data is gathered
                                // and before Apply. The band lock override is applied only after
                                // Apply.
                                temptSegment.InternalTGFrequencyBand = internalTGSegment.InternalTGFrequencyBand;
                                temptSegment.InternalTGAttenuatorBand = internalTGSegment.InternalTGAttenuatorBand;
                                //Initialize Cal data
                                //tGCalDataOfUpperLimit, tGCalDataOfLowerLimit to temptSegment.UpperLimitCalData, temptSegment.LowerLimitCalData
                                if (tGCalDataOfUpperLimit.LengthOfInflectionPoints == tGCalDataOfLowerLimit.LengthOfInflectionPoints)
                                {
                                    // hasTemptIP becomes set once the lower bracketing point of
                                    // the piece has been added. findBlankSegment becomes set once
                                    // the upper bracketing point has been added. After both are
                                    // set, later table points are ignored.
                                    bool hasTemptIP = false;
                                    bool findBlankSegment = false;
                                    // The arrays are rebuilt from the table for each piece, and
                                    // each piece scans the whole table from index 0.
                                    InflectionPoint[] upperInflectionPoints = (InflectionPoint[])tGCalDataOfUpperLimit.InflectionPoints.ToArray(typeof(InflectionPoint));
                                    InflectionPoint[] lowerInflectionPoints = (InflectionPoint[])tGCalDataOfLowerLimit.InflectionPoints.ToArray(typeof(InflectionPoint));

                                    if (upperInflectionPoints.Length == lowerInflectionPoints.Length)
                                    {
                                        // Trace with breakpoints 50, 150, 250, 350. Piece 100..150
                                        // opens at index 1 by taking point 50 and closes at 150,
                                        // giving [50, 150]. Piece 150..250 gives [150, 250]. For a
                                        // parent 100..400, the last piece 350..400 opens at 350
                                        // and gets a synthetic end at 400, giving [350, 400].
                                        for (int inflectionPointLoop = 0; inflectionPointLoop < upperInflectionPoints.Length; inflectionPointLoop++)
                                        {
                                            //Check the value of frequency and attenuator from InflectionPoints
                                            if ((upperInflectionPoints[inflectionPointLoop].Frequency == lowerInflectionPoints[inflectionPointLoop].Frequency) &&
                                                 (upperInflectionPoints[inflectionPointLoop].AttenuatorValue == lowerInflectionPoints[inflectionPointLoop].AttenuatorValue))
                                            {
                                                // If the piece starts below the first calibration
                                                // point, a synthetic point at the start frequency is
                                                // added with the values of the first point. Setting
                                                // hasTemptIP here also keeps the next block from
                                                // reading index -1.
                                                if ((inflectionPointLoop == 0) && (!hasTemptIP) && (!findBlankSegment) &&
                                                    (temptSegment.InternalTGFrequencyStart < upperInflectionPoints[inflectionPointLoop].Frequency))
                                                {
                                                    //Add useful data
                                                    hasTemptIP = true;
                                                    // New objects are made, so the table entries are not
                                                    // changed when the frequency is moved to the start
                                                    // of the piece.
                                                    InflectionPoint temptUpperIP = new InflectionPoint();
                                                    InflectionPoint temptLowerIP = new InflectionPoint();
                                                    // The synthetic point sits exactly at the start of
                                                    // the piece but carries the first table point's
                                                    // attenuator, DAC value and amplitude. Example:
                                                    // start 20 with first point 50 gives a point at 20
                                                    // with point 50's values.
                                                    temptUpperIP.Frequency = temptSegment.InternalTGFrequencyStart;
                                                    temptUpperIP.AttenuatorValue = upperInflectionPoints[inflectionPointLoop].AttenuatorValue;
                                                    temptUpperIP.DACValue = upperInflectionPoints[inflectionPointLoop].DACValue;
                                                    temptUpperIP.Amplitude = upperInflectionPoints[inflectionPointLoop].Amplitude;

                                                    temptLowerIP.Frequency = temptSegment.InternalTGFrequencyStart;
                                                    temptLowerIP.AttenuatorValue = lowerInflectionPoints[inflectionPointLoop].AttenuatorValue;
                                                    temptLowerIP.DACValue = lowerInflectionPoints[inflectionPointLoop].DACValue;
                                                    temptLowerIP.Amplitude = lowerInflectionPoints[inflectionPointLoop].Amplitude;
                                                    // Upper and lower lists always grow in pairs, so
                                                    // both stay the same length and aligned by index.
                                                    temptSegment.UpperLimitCalData.Add(temptUpperIP);
                                                    temptSegment.LowerLimitCalData.Add(temptLowerIP);
                                                }
                                                // The first table point at or above the start of the
                                                // piece sets the lower bracket. If it lies above the
                                                // start, the point before it is used so that the
                                                // start is covered.
                                                if ((!hasTemptIP) && (!findBlankSegment) && (upperInflectionPoints[inflectionPointLoop].Frequency >= temptSegment.InternalTGFrequencyStart))
                                                {
                                                    hasTemptIP = true;
                                                    if (upperInflectionPoints[inflectionPointLoop].Frequency > temptSegment.InternalTGFrequencyStart)
                                                    {
                                                        // Example: start 100 with points 50 and 150 reaches
                                                        // this branch at index 1 and adds point 50, the last
                                                        // point below the start.
                                                        temptSegment.UpperLimitCalData.Add(upperInflectionPoints[inflectionPointLoop - 1]);
                                                        temptSegment.LowerLimitCalData.Add(lowerInflectionPoints[inflectionPointLoop - 1]);
                                                    }
                                                    else
                                                    {
                                                        // A point exactly at the start is used as it is, and
                                                        // no earlier point is added.
                                                        temptSegment.UpperLimitCalData.Add(upperInflectionPoints[inflectionPointLoop]);
                                                        temptSegment.LowerLimitCalData.Add(lowerInflectionPoints[inflectionPointLoop]);
                                                    }
                                                }
                                                // The first point at or above the stop closes the
                                                // bracket. This can be the same point that opened
                                                // it, when start and stop fall on the same
                                                // breakpoint interval edge.
                                                if (hasTemptIP && (!findBlankSegment) && (upperInflectionPoints[inflectionPointLoop].Frequency >= temptSegment.InternalTGFrequencyStop))
                                                {
                                                    // After this, later indexes add nothing. A later
                                                    // index whose pair disagrees still throws, because
                                                    // the consistency check runs for every index.
                                                    findBlankSegment = true;
                                                    temptSegment.UpperLimitCalData.Add(upperInflectionPoints[inflectionPointLoop]);
                                                    temptSegment.LowerLimitCalData.Add(lowerInflectionPoints[inflectionPointLoop]);
                                                }

                                                // If the stop lies beyond the last table point, a
                                                // synthetic end point at the stop frequency is added
                                                // with the values of the last point. This mirrors
                                                // the synthetic start point.
                                                if (inflectionPointLoop == upperInflectionPoints.Length - 1)
                                                {
                                                    //Check the end node inflection point frequency for stop > node
                                                    if (hasTemptIP && (!findBlankSegment) && (temptSegment.InternalTGFrequencyStop > upperInflectionPoints[inflectionPointLoop].Frequency))
                                                    {
                                                        //Add useful data
                                                        findBlankSegment = true;
                                                        InflectionPoint temptUpperIP = new InflectionPoint();
                                                        InflectionPoint temptLowerIP = new InflectionPoint();
                                                        temptUpperIP.Frequency = temptSegment.InternalTGFrequencyStop;
                                                        temptUpperIP.AttenuatorValue = upperInflectionPoints[inflectionPointLoop].AttenuatorValue;
                                                        temptUpperIP.DACValue = upperInflectionPoints[inflectionPointLoop].DACValue;
                                                        temptUpperIP.Amplitude = upperInflectionPoints[inflectionPointLoop].Amplitude;

                                                        temptLowerIP.Frequency = temptSegment.InternalTGFrequencyStop;
                                                        temptLowerIP.AttenuatorValue = lowerInflectionPoints[inflectionPointLoop].AttenuatorValue;
                                                        temptLowerIP.DACValue = lowerInflectionPoints[inflectionPointLoop].DACValue;
                                                        temptLowerIP.Amplitude = lowerInflectionPoints[inflectionPointLoop].Amplitude;
                                                        temptSegment.UpperLimitCalData.Add(temptUpperIP);
                                                        temptSegment.LowerLimitCalData.Add(temptLowerIP);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // The piece is lost along with the exception, and
                                                // nothing is added to pieceList for it.
                                                throw new System.Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different frequency/attenuator value when getting useful data");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Reached only if InflectionPoints holds a different
                                        // number of entries in the two tables while
                                        // LengthOfInflectionPoints reported equal counts.
                                        throw new System.Exception("TrackingGeneratorLite::InitializeFullSweep():Cal data of upper/lower limit has different length when getting useful data");
                                    }
                                }
                                else
                                {
                                    throw new System.Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different length");
                                }

                                // Apply works out the attenuator and ALC values from the cal data
                                // gathered above, so the cal data must be filled before this call.
                                temptSegment.Apply(InternalTGTemperatureGainSwitch, TGTemperatureCoefficientOfCurrent);
                                // The parent keeps the attenuator of the latest piece, and the ALC
                                // start of the first piece only.
                                internalTGSegment.InternalTGAttenuator = temptSegment.InternalTGAttenuator;
                                if (i == 0)
                                {
                                    internalTGSegment.InternalTGALCStart = temptSegment.InternalTGALCStart;
                                }
                                // Only the final piece of a split segment is marked last. It holds
                                // the piece count and the clock total of the parent, and the third
                                // pass relies on both.
                                if (i == frequencies.Length - 2)
                                {
                                    temptSegment.InternalTGLastSegment = true;
                                    // Example: five split points give frequencies.Length 5, so the
                                    // piece at index 3 is marked last with a counter of 4.
                                    temptSegment.InternalTGSegmentCounter = frequencies.Length - 1;
                                    // This is the parent's clock total as it stood before
                                    // splitting, not a sum over the pieces.
                                    temptSegment.InternalTGSegmentClockTotal = internalTGSegment.InternalTGClockTotal;
                                }
                                // A band lock other than -1 overrides the band of each piece after
                                // Apply, so the calibration data is still chosen by the natural
                                // band.
                                if (InternalTGBandLock != BandLockState.NotBandLocked)
                                {
                                    // The lock value is cast straight to FrequencyBandEnum. Any
                                    // BandLockState other than NotBandLocked is used as a
                                    // frequency band value.
                                    temptSegment.InternalTGFrequencyBand = (FrequencyBandEnum)InternalTGBandLock;
                                }

                                // Pieces are added in ascending index, so the piece marked last is
                                // the final entry of its group in pieceList.
                                pieceList.Add(temptSegment);
                            }

                        }
                        else
                        {
                            // Fixed-frequency segment. temptSegment is reassigned to the original
                            // object, so every change below, including the cal data and the
                            // stretched timing, is made to internalTGSegment itself.
                            InternalTGSegment temptSegment = new InternalTGSegment();
                            temptSegment = internalTGSegment;
                            //Initialize Cal data
                            //tGCalDataOfUpperLimit, tGCalDataOfLowerLimit to temptSegment.UpperLimitCalData, temptSegment.LowerLimitCalData
                            if (tGCalDataOfUpperLimit.LengthOfInflectionPoints == tGCalDataOfLowerLimit.LengthOfInflectionPoints)
                            {
                                bool hasTemptIP = false;
                                bool findBlankSegment = false;
                                InflectionPoint[] upperInflectionPoints = (InflectionPoint[])tGCalDataOfUpperLimit.InflectionPoints.ToArray(typeof(InflectionPoint));
                                InflectionPoint[] lowerInflectionPoints = (InflectionPoint[])tGCalDataOfLowerLimit.InflectionPoints.ToArray(typeof(InflectionPoint));

                                if (upperInflectionPoints.Length == lowerInflectionPoints.Length)
                                {
                                    // Trace with points 50, 150, 250. With start and stop both at
                                    // 200, index 2 takes point 150 to open and then adds 250 to
                                    // close, giving [150, 250]. With both at 150, index 1 opens
                                    // with 150 and closes without adding, giving [150]. With both
                                    // at 400, nothing is added. With both at 20, index 0 opens and
                                    // closes, so point 50 is added twice.
                                    for (int inflectionPointLoop = 0; inflectionPointLoop < upperInflectionPoints.Length; inflectionPointLoop++)
                                    {
                                        //Check the value of frequency and attenuator from InflectionPoints
                                        if ((upperInflectionPoints[inflectionPointLoop].Frequency == lowerInflectionPoints[inflectionPointLoop].Frequency) &&
                                             (upperInflectionPoints[inflectionPointLoop].AttenuatorValue == lowerInflectionPoints[inflectionPointLoop].AttenuatorValue))
                                        {
                                            // Same bracketing as for swept pieces, but without
                                            // synthetic points. If the first table point already
                                            // lies above the start, that first point is used.
                                            if ((!hasTemptIP) && (!findBlankSegment) && (upperInflectionPoints[inflectionPointLoop].Frequency >= temptSegment.InternalTGFrequencyStart))
                                            {
                                                hasTemptIP = true;
                                                if ((inflectionPointLoop > 0) && (upperInflectionPoints[inflectionPointLoop].Frequency > temptSegment.InternalTGFrequencyStart))
                                                {
                                                    temptSegment.UpperLimitCalData.Add(upperInflectionPoints[inflectionPointLoop - 1]);
                                                    temptSegment.LowerLimitCalData.Add(lowerInflectionPoints[inflectionPointLoop - 1]);
                                                }
                                                else
                                                {
                                                    // This is reached both for a point exactly at the
                                                    // start and for index 0 lying above the start.
                                                    temptSegment.UpperLimitCalData.Add(upperInflectionPoints[inflectionPointLoop]);
                                                    temptSegment.LowerLimitCalData.Add(lowerInflectionPoints[inflectionPointLoop]);
                                                }
                                            }
                                            // The closing point is added only when it lies above
                                            // the stop. A point exactly at the stop is not added
                                            // again.
                                            if (hasTemptIP && (!findBlankSegment) && (upperInflectionPoints[inflectionPointLoop].Frequency >= temptSegment.InternalTGFrequencyStop))
                                            {
                                                findBlankSegment = true;
                                                if (upperInflectionPoints[inflectionPointLoop].Frequency > temptSegment.InternalTGFrequencyStop)
                                                {
                                                    temptSegment.UpperLimitCalData.Add(upperInflectionPoints[inflectionPointLoop]);
                                                    temptSegment.LowerLimitCalData.Add(lowerInflectionPoints[inflectionPointLoop]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            throw new System.Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different frequency/attenuator value when getting useful data");
                                        }
                                    }
                                }
                                else
                                {
                                    throw new System.Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different length when getting useful data");
                                }
                            }
                            else
                            {
                                throw new System.Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different length");
                            }

                            // An amplitude ramp is stretched by the lead delay at both ends, with
                            // the same slope, and the sweep time grows by twice the delay.
                            // Example: 1 s from -10 to 0 with a 0.1 s delay gives -11 to 1 over
                            // 1.2 s. A sweep time of zero divides by zero.
                            if (temptSegment.InternalTGAmplitudeSpan != 0)
                            {
                                // Falling ramp: the stop is pushed lower and the start higher.
                                // Example: 1 s from 0 to -10 with a 0.1 s delay gives 1 to -11.
                                if (temptSegment.InternalTGAmplitudeStart > temptSegment.InternalTGAmplitudeStop)
                                {
                                    temptSegment.InternalTGAmplitudeStop = temptSegment.InternalTGAmplitudeStop - segmentInfo1.LeadDelaySecs * (temptSegment.InternalTGAmplitudeSpan / temptSegment.InternalTGSweepTime);
                                    temptSegment.InternalTGAmplitudeStart = temptSegment.InternalTGAmplitudeStart + segmentInfo1.LeadDelaySecs * (temptSegment.InternalTGAmplitudeSpan / temptSegment.InternalTGSweepTime);
                                }
                                else
                                {
                                    // Rising ramp: the stop moves up and the start down by the
                                    // same amount, which is the delay times the slope of span over
                                    // sweep time.
                                    temptSegment.InternalTGAmplitudeStop = temptSegment.InternalTGAmplitudeStop + segmentInfo1.LeadDelaySecs * (temptSegment.InternalTGAmplitudeSpan / temptSegment.InternalTGSweepTime);
                                    temptSegment.InternalTGAmplitudeStart = temptSegment.InternalTGAmplitudeStart - segmentInfo1.LeadDelaySecs * (temptSegment.InternalTGAmplitudeSpan / temptSegment.InternalTGSweepTime);
                                }
                                // The span grows by twice the delay times the slope. In the rising
                                // example it goes from 10 to 12.
                                temptSegment.InternalTGAmplitudeSpan = System.Math.Abs(temptSegment.InternalTGAmplitudeStop - temptSegment.InternalTGAmplitudeStart);
                                temptSegment.InternalTGSweepTime = segmentInfo1.LeadDelaySecs + temptSegment.InternalTGSweepTime + segmentInfo1.LeadDelaySecs;
                                // Clock total and clock number are recomputed from the stretched
                                // time. Without a stretch they keep whatever values the segment
                                // already had.
                                temptSegment.InternalTGClockTotal = (ulong)(temptSegment.InternalTGSweepTime * temptSegment.InternalTGClock);
                                temptSegment.InternalTGClockNumber = temptSegment.GetInternalTGClockNumber();
                            }
                            // Apply runs after the cal data and any stretch are in place. A
                            // segment with zero amplitude span reaches it with its sweep time and
                            // clock values unchanged.
                            temptSegment.Apply(InternalTGTemperatureGainSwitch, TGTemperatureCoefficientOfCurrent);
                            internalTGSegment.InternalTGAttenuator = temptSegment.InternalTGAttenuator;
                            // A fixed segment is always a single piece, so it is marked last with
                            // a counter of 1 and its own clock total.
                            temptSegment.InternalTGLastSegment = true;
                            temptSegment.InternalTGSegmentCounter = 1;
                            temptSegment.InternalTGSegmentClockTotal = temptSegment.InternalTGClockTotal;
                            // As for swept pieces, the band lock is applied only after Apply.
                            if (InternalTGBandLock != BandLockState.NotBandLocked)
                            {
                                temptSegment.InternalTGFrequencyBand = (FrequencyBandEnum)InternalTGBandLock;
                            }

                            // Unlike a swept segment, a fixed segment copies its ALC start back
                            // after Apply. Here this is the same object.
                            internalTGSegment.InternalTGALCStart = temptSegment.InternalTGALCStart;

                            // The fixed segment enters pieceList as itself, so edits in the third
                            // pass reach the caller's segment directly.
                            pieceList.Add(temptSegment);
                        }
                        
                    }
                }
                // Third pass. It works over the flattened list of pieces from all segments, in
                // order.
                pieces = (InternalTGSegment[])pieceList.ToArray(typeof(InternalTGSegment));

                int i1;
                // With no generator segments, pieces is empty. The loop does nothing, the class's
                // RF state, band, attenuator and ALC level stay as they were, and
                // ProgramTGController gets an empty array.
                for (i1 = 0; i1 < pieces.Length; i1++)
                {
                    // The first piece sets the RF state, and also band, attenuator and ALC level
                    // when the generator and RF are both on. The band lock takes priority over the
                    // band of the piece.
                    if (isFirstSegment)
                    {
                        isFirstSegment = false;
                        InternalTGRFOn = pieces[i1].InternalTGRFOn;
                        if (pieces[i1].InternalTGState && pieces[i1].InternalTGRFOn)
                        {
                            if (InternalTGBandLock != BandLockState.NotBandLocked)
                            {
                                // This is the same cast of the lock value used on the pieces, so
                                // the class band matches the band the pieces were given.
                                FrequencyBand = (FrequencyBandEnum)InternalTGBandLock;
                            }
                            else
                            {
                                FrequencyBand = pieces[i1].InternalTGFrequencyBand;
                            }

                            // These come from the first piece after its Apply. For a swept segment
                            // that is its first piece, and for a fixed segment it is the segment
                            // itself.
                            AttenuatorValue = pieces[i1].InternalTGAttenuator;
                            ALCLevelDacValue = pieces[i1].InternalTGALCStart;
                        }

                    }

                    // A piece with a non-zero time but fewer than 50 clocks is folded into a
                    // neighbour. A zero sweep time is exempt.
                    if (((pieces[i1].InternalTGSweepTime != 0) && (pieces[i1].InternalTGClockTotal < 50)))
                    {
                        // A short piece that is not last is merged forward into the next piece.
                        // The counter of the group then drops by one, and that counter sits on the
                        // next piece marked last.
                        if (!pieces[i1].InternalTGLastSegment)
                        {
                            //To adjust end of segment
                            RebuildTGSegment(pieces[i1], pieces[i1 + 1]);

                            //To adjust segment counter
                            for (int j1 = i1 + 1; j1 < pieces.Length; j1++)
                            {
                                if (pieces[j1].InternalTGLastSegment)
                                {
                                    pieces[j1].InternalTGSegmentCounter--;
                                    break;
                                }
                            }
                        }
                        else if (i1 > 0)
                        {
                            //To adjust end of segment
                            RebuildTGSegment(pieces[i1 - 1], pieces[i1]);

                            // Example: pieces with clock totals 1000, 800 and 30, the 30 piece
                            // last. It is rebuilt with the 800 piece, its counter goes from 3 to
                            // 2, and the earlier 800 piece, not the short one, gets a clock total
                            // of 0.
                            pieces[i1].InternalTGSegmentCounter--;
                            pieces[i1 - 1].InternalTGClockTotal = 0;
                        }
                    }
                }

                // The controller receives every piece, including those whose clock total was set
                // to 0 by merging.
                ProgramTGController(pieces);
            }
            catch (System.Exception)
            {
                // A throw with no operand rethrows the caught exception with its original stack
                // trace, so callers still see where it was raised.
                throw;
            }
        }



    }
}

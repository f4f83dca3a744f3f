/*
 * Sets up the tracking generator hardware and turns sweep segments into tracking generator
 * settings for each LO segment. Init writes the ALC level DAC value and three latches, then arms
 * PLL interrupts through SetupInterruptRegister. PreviewFullSweep rebuilds each segment's
 * InternalTGSegments list from its LO segments in one of three ways: a frequency sweep, a power
 * sweep split at the attenuator breaks from CalculateAttenuatorCapability, or a fixed setting.
 * SetupSweep later reads only the first entry of that list to set band, attenuator and ALC level,
 * so it depends on PreviewFullSweep having filled the list.
 */
using System;
using System.Collections;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.Interfaces11;
using Agilent.SAPhysics.InternalTG;


namespace HADS
{
    #region Implementation Class

    public partial class TrackingGeneratorLite : SweptLogicalMeasHW
    {
        #region SG Hw API Functions

        /// <summary>
        /// The latches and safe state are written before the interrupt setup, and TGPresent is set
        /// only after all of these return without throwing.
        /// </summary>
        public override void Init()
        {
            ALCLevelDacValue = 65535;
            TGPowerLatch.Set(1);
            DACConfigFlagLatch.Set(1);
            SafeStateLatch.Set((byte)0);
            SetupInterruptRegister();
            m_HwCapabilities.TGPresent = true;
        }


        /// <summary>
        /// Enables the interrupt request for the opposite PLL transition. New requests are ORed
        /// into InterruptEnableMask, so bits already enabled stay set, and if neither lock bit is
        /// pending the mask is left unchanged.
        /// </summary>
        public virtual void SetupInterruptRegister()
        {
            UInt16 interruptRegister = 0;
            UInt16 interruptRequests = 0;
            InterruptClear = TGInterrupts.PLLStatus;
            interruptRegister = InterruptRegister;
            // A pending lock enables the unlock request, and a pending unlock enables the lock
            // request. The bits are crossed on purpose; keep this mapping.
            if ((interruptRegister & TGInterrupts.PLLLock) != 0)
            {
                interruptRequests |= TGInterrupts.PLLUnlock;
            }

            if ((interruptRegister & TGInterrupts.PLLUnlock) != 0)
            {
                interruptRequests |= TGInterrupts.PLLLock;
            }

            InterruptEnableMask |= interruptRequests;
        }

        /// <summary>
        /// Both frequencies are ignored, so every range gives the same TGMinSweepTime.
        /// </summary>
        public double GetSettlingTime(double startFreq, double stopFreq)
        {
            return TGMinSweepTime;
        }
        #endregion

        #region SG Sweep Support Funcitons
        /// <summary>
        /// Lists the attenuator break points as the Start of break "0" followed by the Stop of
        /// every break in key order. For example, breaks 0: 0→-10 and 1: -10→-20 give [0, -10,
        /// -20]. An empty table gives an empty array.
        /// </summary>
        public double[] CalculateAttenuatorCapability()
        {
            ArrayList AttenuatorBreaks = new ArrayList();

            for (int i = 0; i < m_AttenuatorBreaksHt.Count; i++)
            {
                // Keys are the decimal strings of 0 to Count-1, so the table must be filled with
                // consecutive keys from "0".
                AttenuatorBreakInfo tmpBreak = (AttenuatorBreakInfo)m_AttenuatorBreaksHt[i.ToString()];
                if (i == 0)
                {
                    AttenuatorBreaks.Add(tmpBreak.Start);
                }

                AttenuatorBreaks.Add(tmpBreak.Stop);
            }

            double[] breaksArray = (double[])AttenuatorBreaks.ToArray(typeof(double));
            return breaksArray;
        }
        /// <summary>
        /// Only the first InternalTG segment is used, because nextIteration becomes false after the
        /// first pass. Later entries are looped over but have no effect.
        /// </summary>
        public virtual void SetupSweep(SweepSegmentInfo segment)
        {
            bool nextIteration = true;
            for (int i = 0; i < segment.InternalTGSegments.Count; i++)
            {
                InternalTGSegment TGParams = (InternalTGSegment)segment.InternalTGSegments[i];
                if (nextIteration)
                {
                    nextIteration = false;
                    // If the generator state or RF is off, band, attenuator and ALC are left as
                    // they were.
                    if ((TGParams.InternalTGState == true) && (TGParams.InternalTGRFOn == true))
                    {
                        // A band lock overrides the band chosen for the segment.
                        if (InternalTGBandLock != BandLockState.NotBandLocked)
                        {
                            FrequencyBand = (TrackingGeneratorEnums.FrequencyBandEnum)InternalTGBandLock;
                        }
                        else
                        {
                            FrequencyBand = TGParams.InternalTGFrequencyBand;
                        }
                        // The order of the two hardware writes depends on amplitude direction. A
                        // falling or flat amplitude writes the attenuator first, a rising one
                        // writes the ALC value first; both get the same values.
                        if (TGParams.InternalTGAmplitudeStart > TGParams.InternalTGAmplitudeStop)
                        {
                            AttenuatorValue = TGParams.InternalTGAttenuator;
                            ALCLevelDacValue = TGParams.InternalTGALCStart;
                        }
                        else if (TGParams.InternalTGAmplitudeStart < TGParams.InternalTGAmplitudeStop)
                        {
                            ALCLevelDacValue = TGParams.InternalTGALCStart;
                            AttenuatorValue = TGParams.InternalTGAttenuator;
                        }
                        else
                        {
                            AttenuatorValue = TGParams.InternalTGAttenuator;
                            ALCLevelDacValue = TGParams.InternalTGALCStart;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Each segment's list is rebuilt from scratch, so calling this again replaces earlier
        /// results instead of adding to them.
        /// </summary>
        public virtual void PreviewFullSweep(SweepSegmentInfo[] segments)
        {
            // This counter lives across all segments of one call, so the last segment can take the
            // buckets that earlier ones lost to truncation.
            int bucketCounter = 0;
            for (int i = 0; i < segments.Length; i++)
            {
                SweepSegmentInfo segment = (SweepSegmentInfo)segments[i];
                if (segment.InternalTGSegments != null)
                {
                    segment.InternalTGSegments.Clear();
                }
                else
                {
                    throw new Exception("TrackingGeneratorLite::PreviewFullSweep(); missing container");
                }

                for (int j = 0; j < segment.LOSegments.Count; j++)
                {
                    LODataAcqSegment LoSegment = (LODataAcqSegment)segment.LOSegments[j];
                    //Case 1: Linear sweep of freq
                    if (UserStartCenterFreq != UserStopCenterFreq)
                    {
                        // Case 1 always produces one TG segment per LO segment.
                        InternalTGSegment TGParams = new InternalTGSegment();
                        TGParams.InternalTGRFOn = segment.InternalTGRFOn;
                        TGParams.InternalTGState = segment.InternalTGState;
                        TGParams.InternalTGFrequencyStart = LoSegment.TGStart;
                        TGParams.InternalTGFrequencyStop = LoSegment.TGStop;
                        // Linear interpolation of amplitude at the TG start frequency, equal to As
                        // + (Ae-As)*(f-Fs)/(Fe-Fs). For Fs=1 GHz, Fe=2 GHz, As=-10, Ae=0 and f=1.5
                        // GHz this gives -5. The enclosing test keeps Fe-Fs non-zero.
                        TGParams.InternalTGAmplitudeStart = UserStartCenterAmpl -
                                                            ((UserStopCenterAmpl - UserStartCenterAmpl) * (UserStartCenterFreq - TGParams.InternalTGFrequencyStart) / (UserStopCenterFreq - UserStartCenterFreq));
                        TGParams.InternalTGAmplitudeStop = UserStartCenterAmpl -
                                                            ((UserStopCenterAmpl - UserStartCenterAmpl) * (UserStartCenterFreq - TGParams.InternalTGFrequencyStop) / (UserStopCenterFreq - UserStartCenterFreq));
                        // This case takes its sweep time from the LO segment, while the other two
                        // cases use the whole segment's SweepTime.
                        TGParams.InternalTGSweepTime = LoSegment.TGSweepTime;
                        TGParams.InternalTGBuckets = LoSegment.NBuckets;
                        TGParams.ManualTrackDelayTime = ManualTrackDelayTime;
                        // Apply is called after all fields are set and before the entry is added.
                        TGParams.Apply((MixFreqBandRouteSelectEnum)LoSegment.RFBand);
                        segment.InternalTGSegments.Add(TGParams);
                    }
                    // Case 2: Lin Power sweep for TG busting case
                    //
                    else if (UserStartCenterAmpl != UserStopCenterAmpl)
                    {
                        //Need to break the segment into number of attenuator setting needed
                        ArrayList steps = new ArrayList();
                        // Only breaks strictly inside the power range are added, so each sub-range
                        // lies under one attenuator setting. For example, start -20, stop 0 and
                        // breaks [5, -10, -25] give steps [-20, -10, 0].
                        double[] attenuationCapability = CalculateAttenuatorCapability();
                        steps.Add(UserStartCenterAmpl);
                        for (int k = 0; k < attenuationCapability.Length; k++)
                        {
                            double step = attenuationCapability[k];

                            if (UserStartCenterAmpl < UserStopCenterAmpl)
                            {
                                if ((step > UserStartCenterAmpl) && (step < UserStopCenterAmpl))
                                {
                                    steps.Add(step);
                                }
                            }
                            else
                            {
                                if ((UserStartCenterAmpl > UserStopCenterAmpl) && ((step > UserStopCenterAmpl) && (step < UserStartCenterAmpl)))
                                {
                                    steps.Add(step);
                                }

                            }
                        }
                        steps.Add(UserStopCenterAmpl);
                        // For a falling sweep the steps are sorted ascending and then reversed, so
                        // the list runs from start down to stop.
                        if (UserStartCenterAmpl > UserStopCenterAmpl)
                        {
                            steps.Sort();
                            steps.Reverse();
                        }
                        double[] stepArray = (double[])steps.ToArray(typeof(double));

                        // Segment i takes the i-th sub-range, and only that one. If there are
                        // fewer sub-ranges than segments, later segments get no TG entry for this
                        // LO segment.
                        for (int p = 0; p < stepArray.Length - 1; p++)
                        {
                            double start = stepArray[p];
                            double stop = stepArray[p + 1];
                            if (p == i)
                            {
                                InternalTGSegment TGParams = new InternalTGSegment();
                                TGParams.InternalTGRFOn = segment.InternalTGRFOn;
                                TGParams.InternalTGState = segment.InternalTGState;
                                TGParams.InternalTGFrequencyStart = LoSegment.TGStart;
                                TGParams.InternalTGFrequencyStop = LoSegment.TGStop;
                                TGParams.InternalTGAmplitudeStart = start;
                                TGParams.InternalTGAmplitudeStop = stop;
                                //hack to make sure all the buckets are accounted for due to rounds offs
                                if (i != segments.Length - 1)
                                {
                                    // Buckets are given in proportion to this sub-range's share of
                                    // the total power span and truncated by the int cast. The sign
                                    // cancels in both directions. For example, 100 buckets with a
                                    // -20→-10 step out of -20→0 gives 100*10/20 = 50.
                                    TGParams.InternalTGBuckets = (int)(LoSegment.NBuckets * (TGParams.InternalTGAmplitudeStop - TGParams.InternalTGAmplitudeStart) / (UserStopCenterAmpl - UserStartCenterAmpl));
                                    bucketCounter += TGParams.InternalTGBuckets;
                                }
                                else
                                {
                                    // The last segment takes whatever is left over, so the total
                                    // matches NBuckets even when earlier shares were truncated.
                                    // For example, 100 - 50 = 50.
                                    TGParams.InternalTGBuckets = LoSegment.NBuckets - bucketCounter;
                                }


                                // The values are held as doubles so the ratio is not cut by
                                // integer division. For example, 50 of 100 buckets gives half of
                                // SweepTime.
                                double originalBuckets = LoSegment.NBuckets;
                                double newBuckets = TGParams.InternalTGBuckets;
                                TGParams.InternalTGSweepTime = segment.SweepTime * (newBuckets / originalBuckets);
                                TGParams.ManualTrackDelayTime = ManualTrackDelayTime;
                                TGParams.Apply((MixFreqBandRouteSelectEnum)LoSegment.RFBand);
                                segment.InternalTGSegments.Add(TGParams);
                                // Stops after the one matching sub-range, so at most one entry is
                                // added per LO segment.
                                break;
                            }

                        }
                    }
                    else
                    {
                        // Case 3: frequency and power are both fixed, so the user amplitudes, the
                        // segment's sweep time and the LO buckets are copied unchanged.
                        InternalTGSegment TGParams = new InternalTGSegment();
                        TGParams.InternalTGRFOn = segment.InternalTGRFOn;
                        TGParams.InternalTGState = segment.InternalTGState;
                        TGParams.InternalTGFrequencyStart = LoSegment.TGStart;
                        TGParams.InternalTGFrequencyStop = LoSegment.TGStop;
                        TGParams.InternalTGAmplitudeStart = UserStartCenterAmpl;
                        TGParams.InternalTGAmplitudeStop = UserStopCenterAmpl;
                        TGParams.InternalTGSweepTime = segment.SweepTime;
                        TGParams.InternalTGBuckets = LoSegment.NBuckets;
                        TGParams.ManualTrackDelayTime = ManualTrackDelayTime;
                        TGParams.Apply((MixFreqBandRouteSelectEnum)LoSegment.RFBand);
                        segment.InternalTGSegments.Add(TGParams);
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}

/*
 * Computes signal-path delay and trigger-latency figures by adding calibration values to delays
 * reported by the trigger, digital IF, front-end route, preselector and analog IF route hardware.
 * Bind must run before the delay getters, because it creates the delay arrays, looks each piece of
 * hardware up by name and subscribes row handlers to three cal files. Those handlers are the only
 * writers of the stored delays and FMT coefficients, so these values stay 0.0 until a matching
 * row-change event arrives. Each hardware contribution is left out when its lookup returned null.
 */
namespace HADS
{
    using Agilent.Physics;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using HADS.SigAcq;
    using System;

    [CompensatorType(CompensatorAttributeType.CompensatorType.DelayCompensator, CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class SystemDelayCompensator : CompensatorHw
    {
        /// <summary>
        /// Row range 1 to 3 of the SystemDelay cal file, which maps onto slots 0 to 2 of
        /// m_SystemDelay.
        /// </summary>
        private const int sm_stopSystemDelayIndex = 3;
        private const int sm_startSystemDelayIndex = 1;
        private int m_DIF10CoeffsIndex;
        private double[] m_DIF10Coeffs;
        private ToronadoDigitalIf m_ToronadoDigitalIf;
        private FESignalRoute m_FESignalRoute;
        private SAAifSignalRoute m_AifSignalRoute;
        private Preselector m_Preselector;
        private int m_FreeRunRef10TriggerDelayIndex;
        private double m_FreeRunRef10TriggerDelay;
        private double m_FMTTriggerDelayCompensationOffset;
        private double m_FMTTriggerDelayCompensationSlope;
        private double[] m_MBCoeffs;
        private int m_MBCoeffsIndex;
        private double[] m_NBCoeffs;
        private double[] m_Ref10SystemDelay;
        private double[] m_Ref10VideoTriggerSystemDelay;
        private int m_NBCoeffsIndex;
        private int m_numCoeffsDIF10;
        private int m_numCoeffsMB;
        private int m_numCoeffsNB;
        private double[] m_SystemDelay;
        private ToronadoTrigger m_ToronadoTrigger;

        /// <summary>
        /// The coefficient counts start at zero, so each coefficient array is empty and Init reads
        /// nothing into it. The index fields are the header rows 11, 21, 31 and 41 of the
        /// MasterSlaveRef10Delays file, and Init reads coefficients starting one row past each
        /// header.
        /// </summary>
        public SystemDelayCompensator()
        {
            this.m_numCoeffsNB = 0;
            this.m_NBCoeffs = new double[this.m_numCoeffsNB];
            this.m_numCoeffsDIF10 = 0;
            this.m_DIF10Coeffs = new double[this.m_numCoeffsDIF10];
            this.m_numCoeffsMB = 0;
            this.m_MBCoeffs = new double[this.m_numCoeffsMB];
            this.m_FreeRunRef10TriggerDelay = 0.0;
            this.m_NBCoeffsIndex = 11;
            this.m_DIF10CoeffsIndex = 0x15;
            this.m_MBCoeffsIndex = 0x1f;
            this.m_FreeRunRef10TriggerDelayIndex = 0x29;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Each array has three slots; for m_SystemDelay, slot 0 is the default IF path, slot 1
            // is Video and slot 2 is IF10MHz. They are created before the handlers below are
            // subscribed, because those handlers write into them.
            this.m_SystemDelay = new double[3];
            this.m_Ref10SystemDelay = new double[3];
            this.m_Ref10VideoTriggerSystemDelay = new double[3];
            base.Bind(hwMgr);
            // An `as` cast gives null when the name is missing or the object has another type; the
            // delay getters test each of these fields and leave that part out of the sum.
            this.m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
            this.m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            this.m_FESignalRoute = hwMgr.GetHardware("FESignalRoute") as FESignalRoute;
            this.m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
            this.m_Preselector = hwMgr.GetHardware("Preselector") as Preselector;
            // A missing cal file leaves its handler unsubscribed, so the fields that handler would
            // feed keep their 0.0 default.
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("SystemDelay") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.SystemDelayRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("MasterSlaveRef10Delays") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.Ref10SystemDelayRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("FmtTriggerDelayCompensation") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.FmtTriggerDelayCompensationRowChanged);
            }
        }

        /// <summary>
        /// Negated linear function of sample time; e.g. slope 2, offset 1e-9 and sampleTime 1e-8
        /// give -(2e-8 + 1e-9) = -2.1e-8.
        /// </summary>
        public double GetFMTTriggerDelayCompensation(double sampleTime)
        {
            return -1.0 * (this.m_FMTTriggerDelayCompensationSlope * sampleTime + this.m_FMTTriggerDelayCompensationOffset);
        }

        public double GetIQTriggerLatency(IFTypes ifType, TriggerSource trigger)
        {
            double latency;
            // External and no-trigger sources report zero latency, unlike
            // GetSystemDelay(TriggerSource), which still adds the trigger hardware delay for an
            // external trigger.
            if ((trigger == TriggerSource.TriggerSourceExternal) || (trigger == TriggerSource.TriggerSourceNone))
            {
                latency = 0.0;
            }
            else
            {
                // Starts from the calibrated slot for this IF type; e.g. Video with
                // m_SystemDelay[1] = 5, trigger delay 2, front-end delay 3 and route RFBand0 gives
                // 5 + 2 + 3 = 10, with no preselector or analog IF term.
                double delay = this.GetSystemDelay(ifType);
                if (this.m_ToronadoTrigger != null)
                {
                    delay += this.m_ToronadoTrigger.GetSystemDelay(trigger);
                }
                if (this.m_FESignalRoute != null)
                {
                    delay += this.m_FESignalRoute.SystemDelay;
                    // The preselector delay counts only when the mixer route is a band other than
                    // RFBand0.
                    if ((this.m_Preselector != null) && (this.m_FESignalRoute.MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0))
                    {
                        delay += this.m_Preselector.SystemDelay;
                    }
                }
                // The analog IF route adds its delay only for IF types other than IF10MHz and
                // Video, and only when the route was found; an RF burst trigger adds the burst
                // delay on top.
                if (!(((ifType == IFTypes.IF10MHz) || (ifType == IFTypes.Video)) || (this.m_AifSignalRoute == null)))
                {
                    delay += this.m_AifSignalRoute.SystemDelay;
                    if (trigger == TriggerSource.TriggerSourceRfBurst)
                    {
                        delay += this.m_AifSignalRoute.RFBurstDelay;
                    }
                }
                latency = delay;
            }
            return latency;
        }

        public double GetSyncRef10SystemDelay(IFTypes ifType, TriggerSource trigger, double sampleTime)
        {
            return 0.0;
        }

        public double GetSystemDelay(TriggerSource trigger)
        {
            double delay = 0.0;
            // An external trigger gets only the trigger hardware delay; every other source gets
            // the full path sum.
            if (trigger == TriggerSource.TriggerSourceExternal)
            {
                if (this.m_ToronadoTrigger != null)
                {
                    delay += this.m_ToronadoTrigger.GetSystemDelay(trigger);
                }
            }
            else
            {
                // Uses slot 0, the default IF path, whatever IF is in use, and below adds the
                // analog IF route delay without the IF-type test that GetIQTriggerLatency applies.
                delay += this.m_SystemDelay[0];
                if (this.m_ToronadoTrigger != null)
                {
                    delay += this.m_ToronadoTrigger.GetSystemDelay(trigger);
                }
                if ((this.m_ToronadoDigitalIf != null) && (this.m_AifSignalRoute != null))
                {
                    // m_AifSignalRoute is dereferenced here, so it is null-checked with the
                    // digital IF part.
                    delay += this.m_ToronadoDigitalIf.PreviewPrefilterCompensationDelay(this.m_AifSignalRoute.PrefilterBandWidthInHz, this.m_AifSignalRoute.Prefilter, this.m_ToronadoDigitalIf.IQDecRate);
                }
                if (this.m_FESignalRoute != null)
                {
                    delay += this.m_FESignalRoute.SystemDelay;
                    if ((this.m_Preselector != null) && (this.m_FESignalRoute.MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0))
                    {
                        delay += this.m_Preselector.SystemDelay;
                    }
                }
                if (this.m_AifSignalRoute != null)
                {
                    delay += this.m_AifSignalRoute.SystemDelay;
                    if (trigger == TriggerSource.TriggerSourceRfBurst)
                    {
                        delay += this.m_AifSignalRoute.RFBurstDelay;
                    }
                }
            }
            return delay;
        }

        /// <summary>
        /// Reads each coefficient block from consecutive rows starting one past its header index;
        /// e.g. with m_numCoeffsNB = 3, rows 12, 13 and 14 fill m_NBCoeffs[0..2]. The arrays were
        /// sized from the same counts in the constructor, so raising a count without resizing its
        /// array would index past the end. If the cal file is missing, the arrays keep their
        /// contents.
        /// </summary>
        public override void Init()
        {
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("MasterSlaveRef10Delays") as BasicCalFile;
            if (calFile != null)
            {
                int key = this.m_NBCoeffsIndex + 1;
                if (this.m_numCoeffsNB > 0)
                {
                    for (int i = 0; i < this.m_numCoeffsNB; i++)
                    {
                        this.m_NBCoeffs[i] = calFile.GetValue(key);
                        key++;
                    }
                }
                key = this.m_DIF10CoeffsIndex + 1;
                if (this.m_numCoeffsDIF10 != 0)
                {
                    for (int j = 0; j < this.m_numCoeffsDIF10; j++)
                    {
                        this.m_DIF10Coeffs[j] = calFile.GetValue(key);
                        key++;
                    }
                }
                key = this.m_MBCoeffsIndex + 1;
                if (this.m_numCoeffsMB > 0)
                {
                    for (int k = 0; k < this.m_numCoeffsMB; k++)
                    {
                        this.m_MBCoeffs[k] = calFile.GetValue(key);
                        key++;
                    }
                }
            }
        }

        /// <summary>
        /// Row 1 carries the FMT slope and row 2 the offset used by GetFMTTriggerDelayCompensation;
        /// other rows are ignored.
        /// </summary>
        private void FmtTriggerDelayCompensationRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index == 1)
            {
                this.m_FMTTriggerDelayCompensationSlope = e.Value;
            }
            else if (index == 2)
            {
                this.m_FMTTriggerDelayCompensationOffset = e.Value;
            }
        }

        private double GetSystemDelay(IFTypes ifType)
        {
            int slot;
            double delay = 0.0;
            switch (ifType)
            {
                case IFTypes.IF10MHz:
                    slot = 2;
                    break;

                case IFTypes.Video:
                    slot = 1;
                    break;

                default:
                    slot = 0;
                    break;
            }
            // Returns 0.0 when the slot lies beyond the array; after Bind the array has three
            // slots, so each mapped slot is in range.
            if (slot < this.m_SystemDelay.Length)
            {
                delay = this.m_SystemDelay[slot];
            }
            return delay;
        }

        /// <summary>
        /// Rows 1 to 3 go to m_Ref10SystemDelay[0..2], rows 11, 21 and 31 go to
        /// m_Ref10VideoTriggerSystemDelay[0..2], and the row held in
        /// m_FreeRunRef10TriggerDelayIndex (41) goes to the free-run delay; row 0 and other rows
        /// are ignored. For example, row 21 updates video trigger slot 1.
        /// </summary>
        private void Ref10SystemDelayRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index != 0)
            {
                if (index <= 3)
                {
                    this.m_Ref10SystemDelay[index - 1] = e.Value;
                }
                else if (index == 11)
                {
                    this.m_Ref10VideoTriggerSystemDelay[0] = e.Value;
                }
                else if (index == 0x15)
                {
                    this.m_Ref10VideoTriggerSystemDelay[1] = e.Value;
                }
                else if (index == 0x1f)
                {
                    this.m_Ref10VideoTriggerSystemDelay[2] = e.Value;
                }
                else if (index == this.m_FreeRunRef10TriggerDelayIndex)
                {
                    this.m_FreeRunRef10TriggerDelay = e.Value;
                }
            }
        }

        private void SystemDelayRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Row 1 feeds the default IF slot, row 2 feeds Video and row 3 feeds IF10MHz, matching
            // the slot choice in GetSystemDelay(IFTypes); rows outside 1 to 3 are ignored.
            if ((index >= 1) && (index <= 3))
            {
                this.m_SystemDelay[index - 1] = e.Value;
            }
        }
    }
}

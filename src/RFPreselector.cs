/*
 * Drives an RF preselector's switch network and its conducted and radiated filter controls, and
 * turns sweep plans into per-segment preselector settings. Bind collects switches and controls
 * from the hardware manager, and Init then forces every route into a known state. PreviewFullSweep
 * attaches one preselector segment to each LO segment, InitializeFullSweep adds overload DAC
 * values and radiated-filter register words and gathers the active segments, and SetupSweep
 * programs routes and thresholds for one sweep segment. The route setters touch hardware only when
 * the value changes or the inherited m_sync flag is set. Instances whose Name contains
 * "PredictSettings" skip most hardware binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS
{
	/// <summary>
	/// Base-class RFPreSelector Control
	/// </summary>
	public class RFPreselector : LogicalMeasHW
	{
		#region Members
		/// <summary>
		/// Route before or around the filters; the default is Preselected, the first enum value,
		/// until Init sets Bypassed.
		/// </summary>
		protected RFPreselectorRouteSelectEnum m_rfpreselectorRoute;
		/// <summary>
		/// Starts as Removed, so the RFPreselectorRoute setter closes the input switch for
		/// Preselected.
		/// </summary>
		protected RFPresel_CalPathEnum m_calSignalRoute = RFPresel_CalPathEnum.Removed;
		protected RFPreselInputControl m_rfpreselInputControl;
		protected RadiatedFilterControl m_radiatedFilterControl;
		protected ConductedFilterControl m_conductedFilterControl;

		/// <summary>
		/// The six switches stay null until Bind, and stay null for PredictSettings instances.
		/// </summary>
		protected BasicSwitch m_rfpInputSwitch;
		protected BasicSwitch m_rfpCoaxialSwitch;
		protected BasicSwitch m_rfpCalSignalSwitch;
		protected BasicSwitch m_rfpThruPathSwitch;
		protected BasicSwitch m_rfpFilterSwitch;
		protected BasicSwitch m_rfp2ndInputSwitch;

		protected RFPreselector.FilterPathEnum m_filterPath;
		/// <summary>
		/// NotAssigned means no band lock, so PreviewFullSweep picks filter bands from the sweep
		/// plan.
		/// </summary>
		protected RFPresel_BandLockEnum m_rfpreselBandLock = RFPresel_BandLockEnum.NotAssigned;
		protected RFPreselOverload m_RFPreselOverload;
		protected HardwareStatistics m_hardwareStatistics;
        protected HWCapabilitiesContainer m_HwCapabilities;


		/// <summary>
		/// Filled by InitializeFullSweep with only the active preselector segments, flattened
		/// across all sweep segments.
		/// </summary>
		protected RFPreselectorSegment[] m_RFPreselectorSegments;

		/// <summary>
		/// True selects the second RF input, which opens the second-input switch.
		/// </summary>
		protected bool m_inputPort2;
		/// <summary>
		/// Compared in PreviewFullSweep with 0 and with BandLockState.NotBandLocked to decide
		/// whether band-0 segments use the preselector.
		/// </summary>
		protected int m_BandLock;
		protected double m_tunedFreq;		// used to keep track of sweep mode tuning ability
        protected bool m_isFirstAcquisition;
        protected bool m_isTDSRunning;
        protected bool m_RFPreselUIState;

		#endregion

		public enum FilterPathEnum
		{
			Through,          // 0
			Conducted,        // 1
			Radiated          // 2
		}

		public enum RFPreselectorRouteSelectEnum
		{
			Preselected, // 0
			Bypassed     // 1
		}

		/// <summary>
		/// Statistics are set to null here and bound later, so switch counting only works after
		/// Bind.
		/// </summary>
		public RFPreselector()
		{
			PhysicsTrace.Trace(TraceEventType.Information, "Constructing FilterControl object");
			m_hardwareStatistics = null;
		}


		#region Properties

		public RFPreselectorSegment[] RFPreselectorSegments
		{
			get { return m_RFPreselectorSegments; }
			set { m_RFPreselectorSegments = value; }
		}

		/// <summary>
		/// When the route changes, the coaxial and input switches are set, then after 30 ms of
		/// settling the overload interrupt is cleared and the hardware overload is reset, queried
		/// and reported. A PredictSettings instance only stores the value. If the coaxial switch is
		/// null, nothing is stored either.
		/// </summary>
		public virtual RFPreselector.RFPreselectorRouteSelectEnum RFPreselectorRoute
		{
			get { return m_rfpreselectorRoute; }
			set
			{
				if (Name.IndexOf("PredictSettings") >= 0)
				{
					m_rfpreselectorRoute = value;
					return;
				}

				if ((m_rfpreselectorRoute != value) || (m_sync == true))
				{
					if (m_rfpCoaxialSwitch != null)
					{
						// Position is captured before switching so that only a real toggle of the
						// coaxial switch is counted in the statistics.
						int oldPos = (int)m_rfpCoaxialSwitch.SwitchPosition;
						m_rfpreselectorRoute = value;

						switch (value)
						{
							case RFPreselectorRouteSelectEnum.Preselected:
								// With a cal signal routed in, the input switch stays open even
								// when the filter route is Preselected.
								m_rfpInputSwitch.SwitchPosition = (CalSignalRoute == RFPresel_CalPathEnum.Removed) ? BasicSwitch.PositionEnum.Closed : BasicSwitch.PositionEnum.Opened;
								m_rfpCoaxialSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
								break;

							case RFPreselectorRouteSelectEnum.Bypassed:
								m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
								m_rfpCoaxialSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
								break;
						}
						
						//Need Settling time after switching
						SystemTimer.Tarry(0.03);

						//Allow the Overload interrupt to Set 
						m_rfpreselInputControl.InterruptStatusClear();
						// These steps run after the settle delay so the overload latch starts
						// clean on the new path.
						m_rfpreselInputControl.ResetHardwareOverload();
						m_rfpreselInputControl.QueryRFPreselOverloadStatus();
						m_rfpreselInputControl.ReportRFPreselOverloadStatus();



						// If the switch was already in the requested position, for example during
						// an Init with m_sync set, the bypass counter is not incremented.
						int newPos = (int)m_rfpCoaxialSwitch.SwitchPosition;
						if (oldPos != newPos)
						{
							m_hardwareStatistics.IncrementRFPreselBypassSwitch();
						}
					}
				}
			}
		}


		/// <summary>
		/// Routes the calibration signal by setting the input and cal-signal switches, then waits
		/// 20 ms. For Removed, the input switch follows the current RFPreselectorRoute, so the
		/// order of calls in Init matters: Removed closes the switch while the route is still
		/// Preselected, and the later Bypassed call opens it again.
		/// </summary>
		public virtual RFPresel_CalPathEnum CalSignalRoute
		{
			get { return m_calSignalRoute; }
			set
			{
				if ((m_calSignalRoute != value) || (m_sync == true))
				{
					m_calSignalRoute = value;
					switch (value)
					{
						case RFPresel_CalPathEnum.CalSignal:
							// CalSignal opens both switches and FilterBypassed opens only the
							// input switch; both leave the overload latch untouched.
							m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							m_rfpCalSignalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							break;

						case RFPresel_CalPathEnum.FilterBypassed:
							m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							m_rfpCalSignalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
							break;

						case RFPresel_CalPathEnum.Removed:
							// if filter is used take, note that m_rfpInputSwitch must be closed
							// if filter is not used, note that m_rfpInputSwitch opened.
							if (RFPreselectorRoute == RFPreselectorRouteSelectEnum.Preselected)
							{
								// If signal goes throug filter, we need to close this switch
								m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
							}
							else
							{
								// switch is opened because the signal is routed around the filter
								m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;

								//Allow the Overload interrupt to Set 
								m_rfpreselInputControl.InterruptStatusClear();
								// Only the bypassed branch of Removed clears and re-reads the
								// overload status. In the Preselected branch the switch closes
								// without a reset.
								m_rfpreselInputControl.ResetHardwareOverload();
								m_rfpreselInputControl.QueryRFPreselOverloadStatus();
								m_rfpreselInputControl.ReportRFPreselOverloadStatus();

							}
							break;
					}


					// Need Settling time after switching
					SystemTimer.Tarry(0.02);
				}
			}
		}


		/// <summary>
		/// Through only closes the thru switch and leaves the filter switch as it was. Conducted
		/// opens both switches, and Radiated opens thru and closes the filter switch. Each change
		/// is followed by a 20 ms settle.
		/// </summary>
		public virtual FilterPathEnum FilterRoute
		{
			get { return m_filterPath; }
			set
			{
				if ((m_filterPath != value) || (m_sync == true))
				{
					m_filterPath = value;
					if (m_filterPath == FilterPathEnum.Through)
					{
						m_rfpThruPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
					}
					else if (m_filterPath == FilterPathEnum.Conducted)
					{
						m_rfpThruPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_rfpFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
					}
					else if (m_filterPath == FilterPathEnum.Radiated)
					{
						m_rfpThruPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_rfpFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
					}

					// Need Settling time after switching
					SystemTimer.Tarry(0.02);
				}
			}
		}


		/// <summary>
		/// The filter path is picked from the enum member's name: names with "InputThru" select
		/// Through, "Conducted" selects the conducted filter and hands it the band, and "Radiated"
		/// does the same for the radiated filter. NotAssigned matches none of these, so unlocking
		/// leaves the current switches as they are.
		/// </summary>
		public virtual RFPresel_BandLockEnum RFPreselBandLock
		{
			get { return m_rfpreselBandLock; }
			set
			{
				if (Name.IndexOf("PredictSettings") >= 0)
				{
					m_rfpreselBandLock = value;
					return;
				}

				if ((m_rfpreselBandLock != value) || (m_sync == true))
				{
					//Bug fix CCCC02331063 Require new band lock API value, to identify scenario
                    m_rfpreselBandLock = value;
                    // The substring tests run in order, so a name containing both "InputThru" and
                    // a filter word would be treated as Through.
                    if (m_rfpreselBandLock.ToString().Contains("InputThru"))
                    {
                        FilterRoute = RFPreselector.FilterPathEnum.Through;
                    }else if (m_rfpreselBandLock.ToString().Contains("Conducted"))
                    {
                        FilterRoute = RFPreselector.FilterPathEnum.Conducted;
                        m_conductedFilterControl.BandSelect = m_rfpreselBandLock;
                    }
                    else if (m_rfpreselBandLock.ToString().Contains("Radiated"))
                    {
                        FilterRoute = RFPreselector.FilterPathEnum.Radiated;
                        m_radiatedFilterControl.BandSelect = m_rfpreselBandLock;
                    } 
				}
			}
		}


		public virtual int BandLock
		{
			get { return m_BandLock; }
			set { m_BandLock = value; }

		}

		/// <summary>
		/// Passes the preamp state through to the input control without caching it here.
		/// </summary>
		public virtual bool RFPreselPreampState
		{
			get { return m_rfpreselInputControl.RFPreselPreampState; }
			set { m_rfpreselInputControl.RFPreselPreampState = value; }
		}

		/// <summary>
		/// A change to the second-input switch is counted only when the switch actually moves, as
		/// in the route setter.
		/// </summary>
		public virtual bool RfSignalInput2Selected
		{
			get { return m_inputPort2; }
			set
			{
				if ((m_inputPort2 != value) || (m_sync == true))
				{
					int oldPos = (int)m_rfp2ndInputSwitch.SwitchPosition;
					m_inputPort2 = value;
					if (m_inputPort2)
					{
						// Opened selects port 2 and Closed selects port 1.
						m_rfp2ndInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
					}
					else
					{
						m_rfp2ndInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
					}


					int newPos = (int)m_rfp2ndInputSwitch.SwitchPosition;
					if (oldPos != newPos)
					{
						m_hardwareStatistics.IncrementRFPresel2ndInputSwitch();
					}
				}
			}
		}

		/// <summary>
		/// Stops the radiated filter sweep, writes the fixed center-frequency register, then resets
		/// the sweep strobe. Example: 1.5 GHz gives round(1.5e9 / 4.0e9 * 65536) = 24576. The
		/// getter returns the last value written here, and PreviewFullSweep uses it as the start
		/// and stop of band-locked radiated segments.
		/// </summary>
		public virtual double RadiatedFilterTuningFrequency
		{
			set
			{
				m_radiatedFilterControl.SweepEnable = false;
				m_radiatedFilterControl.CenterFreqRegister = ComputeFreqCount4Register(value);
				m_tunedFreq = value;
				m_radiatedFilterControl.ResetSweepStrobe();
			}
			get { return m_tunedFreq; }
		}


        public virtual bool IsFirstAcquisition
        {
            get { return m_isFirstAcquisition; }
            set { m_isFirstAcquisition = value; }
        }

        public virtual bool RFPreselUIState
        {
            get { return m_RFPreselUIState; }
            set { m_RFPreselUIState = value; }
        }

        //CCEE02325995
        public virtual string[] RFPreselFilterFreqRange()
        {
            // Builds band-edge strings of the form PATH<index>,<low>,<high>, exactly 23 entries.
            // THR gives THR0 20-2E6, THR1 2E6-30E6, then padding entries THR2 30E6-3.6E9 and THR3
            // 20-3.6E9. COND adds COND0 20-40E3 and then COND1 to COND11 from consecutive
            // CondRange pairs. RAD gives RAD0 to RAD6 from RadRange pairs.
            int count = 0;
            string[] paths = { "THR", "COND", "RAD" };
            string[] thruFreqBange = { "20", "2E6", "30E6" };

            string[] CondRange = {    "20",  
										"150E3",   
										"1E6",    
										"2E6",     
										"5E6",     
										"8E6",    
										"11E6",    
										"14E6",   
										"17E6",    
										"20E6",     
										"24E6",    
										"28E6"
									}; //Upper limit 31MHz changed to 28MHz while  ended with last segment 28E6 - 28E6

            string[] RadRange = { 
										"30E6",    
										"70E6",    
										"150E6",   
										"300E6",   
										"600E6",    
										"1E9",     
										"2E9",      
										"3.6E9" 
									};
            // 11 + 1 + 7 + 2 + 2 = 23, which matches the entries written: 4 THR, 12 COND and 7
            // RAD. Adding a range value means this size must grow with it, or the loop will
            // overrun the array.
            string[] rfCoefficient = new string[((CondRange.Length - 1) + 1 + (RadRange.Length - 1) + (thruFreqBange.Length - 1) + 2)]; //Padding for enabling thru & rad RF route at 20Hz and 3.6Ghz

            int bandPt = 0;

            for (int i = 0; i < paths.Length; i++)
            {
                string[] rangePt;

                if (paths[i].Contains("COND"))
                {
                    rangePt = CondRange;
                }
                else if (paths[i].Contains("THR"))
                {
                    rangePt = thruFreqBange;
                }
                else
                {
                    rangePt = RadRange;
                }

                if (paths[i].Contains("COND"))
                {
                    rfCoefficient[count] = paths[i] + bandPt.ToString() + "," + "20"; //first is always 20
                    rfCoefficient[count] = rfCoefficient[count] + "," + "40E3"; //Next band upper limit always 40E3
                    count++;
                    bandPt++;
                }

                // Indices continue from bandPt, so for COND they start at 1 after the fixed COND0
                // entry. For THR and RAD they start at 0.
                for (int j = 0; j < rangePt.Length - 1; j++)
                {
                    rfCoefficient[count] = paths[i] + (bandPt + j).ToString() + "," + rangePt[j];
                    rfCoefficient[count] = rfCoefficient[count] + "," + rangePt[j + 1];
                    count++;

                }
                if (paths[i].Contains("THR"))
                {
                    bandPt = thruFreqBange.Length - 1;
                    rfCoefficient[count] = paths[i] + bandPt.ToString() + "," + "30E6";
                    rfCoefficient[count] = rfCoefficient[count] + "," + "3.6E9";
                    count++;
                    rfCoefficient[count] = paths[i] + (++bandPt).ToString() + "," + "20";
                    rfCoefficient[count] = rfCoefficient[count] + "," + "3.6E9";
                    bandPt = 0;
                    count++;

                }
                // Resets the index so that each path numbers its bands from zero.
                bandPt = 0;

            }


            return rfCoefficient;
        }

        public virtual bool IsTDSRunning
        {
            get { return m_isTDSRunning; }
            set { m_isTDSRunning = value; }

        }
        public static RFPresel_BandLockEnum[] FiltersBandRouteOptions
        {
            // Returns every value of RFPresel_BandLockEnum in declaration order, NotAssigned
            // included.
            get { return (RFPresel_BandLockEnum[])Enum.GetValues(typeof(RFPresel_BandLockEnum)); }
        }
		#endregion


		#region Methods
		/// <summary>
		/// Must run before InitializeFullSweep. It rebuilds each segment's RFPreselectorSegments
		/// with exactly one entry per LO segment, so later code can index both lists with the same
		/// position. It first has the overload object generate the DAC value for the selected input
		/// port.
		/// </summary>
		public virtual void PreviewFullSweep(SweepSegmentInfo[] segments)
		{
			if (RfSignalInput2Selected)
			{
				m_RFPreselOverload.GenerateOverloadDacValue(RFPreselOverload.InputPortSelectEnum.RFInput2);
			}
			else
			{
				m_RFPreselOverload.GenerateOverloadDacValue(RFPreselOverload.InputPortSelectEnum.RFInput1);
			}
			IEnumerator segmentsEnumerator = segments.GetEnumerator();
			bool sweepPreampState = false;
			while (segmentsEnumerator.MoveNext())
			{
				SweepSegmentInfo segment = (SweepSegmentInfo)segmentsEnumerator.Current;
				sweepPreampState = segment.RfPreselPreAmpState;
				if (segment.RFPreselectorSegments != null)
				{
					// A missing container is an error rather than a case to create, because
					// callers own the container.
					segment.RFPreselectorSegments.Clear();
				}
				else
				{
					throw new Exception("RFPreselector::PreviewFullSweep(); missing RFPreselectorSegments container");
				}
				IEnumerator loSegmentsEnumerator = segment.LOSegments.GetEnumerator();
                
				while (loSegmentsEnumerator.MoveNext())
				{
					LODataAcqSegment loSegment = (LODataAcqSegment)loSegmentsEnumerator.Current;
					RFPreselectorSegment rfSegment = new RFPreselectorSegment();

					// Without a band lock, an LO segment gets an active preselector only when it
					// is band 0 and of type MIA. Any other segment is added as constructed, and
					// its active flag is not set here.
					if (RFPreselBandLock == RFPresel_BandLockEnum.NotAssigned)
					{
						if ((loSegment.RFBand == 0 && BandLock == 0) || ((BandLock == BandLockState.NotBandLocked) && (segment.MixFreqBandRoute == HGCommonData.MixFreqBandRouteValue.BAND0)))
						{
							if (loSegment.SegmentType == HGCommonData.SegmentTypeValue.MIA)
							{
								rfSegment.RFPreselectorActive = true;
								rfSegment.RFPreselPreampMode = sweepPreampState;

                                // The band comes from the frequency midpoint when TDS is running,
                                // and otherwise from the segment's band-break index.
                                rfSegment.Band = (IsTDSRunning == true) ? MapLOBandtoFilterBandForTDS(loSegment.DataAcqStart.Freq, loSegment.DataAcqStop.Freq) : MapLOBandtoFilterBand(segment.BandBreakIndex);

								rfSegment.StartFreq = loSegment.DataAcqStart.Freq;
								rfSegment.StopFreq = loSegment.DataAcqStop.Freq;
								rfSegment.SweepRate = loSegment.SweepRate;
                                // this should still match Radiated.PreselSweepRollOverDelay
                                rfSegment.PreSweepTime = loSegment.SweepDelay + Math.Abs(loSegment.Start.Freq - loSegment.DataAcqStart.Freq) / loSegment.SweepRate;
							}
						}
					}
					// The following statement takes care of everything when band locked
					if (RFPreselBandLock != RFPresel_BandLockEnum.NotAssigned)
					{
						// A band lock makes every LO segment active on the locked band with no
						// sweep, whatever its RF band.
						rfSegment.RFPreselectorActive = true;
						rfSegment.RFPreselPreampMode = sweepPreampState;
						rfSegment.Band = RFPreselBandLock;
						rfSegment.SweepRate = 0;
						rfSegment.PreSweepTime = 0;
						// Radiated bands tune to the fixed RadiatedFilterTuningFrequency. The two
						// 3.5 to 3.6 GHz radiated bands and all other bands take the segment start
						// instead.
						if (rfSegment.Band.ToString().Contains("Radiated") && rfSegment.Band != RFPresel_BandLockEnum.Radiated3p5GHz3p6GHz_5dB && rfSegment.Band != RFPresel_BandLockEnum.Radiated3p5GHz3p6GHz_10dB)
                            //Bug fix CCCC02331063
						{
							rfSegment.StartFreq = RadiatedFilterTuningFrequency;
							rfSegment.StopFreq = RadiatedFilterTuningFrequency;
						}
						else
						{
							rfSegment.StartFreq = segment.StartFreq;
							rfSegment.StopFreq = segment.StartFreq; // Not used; field is relevant to tuning
						}
					}
					segment.RFPreselectorSegments.Add(rfSegment);
				}
			}
		}

		/// <summary>
		/// Skipped when the radiated control uses the ramp DAC. Otherwise each active segment from
		/// PreviewFullSweep gets its overload DAC and, for radiated bands, its register words, and
		/// the active ones are stored in m_RFPreselectorSegments. It sets m_isFirstAcquisition if
		/// any segment is active.
		/// </summary>
		public virtual void InitializeFullSweep(SweepSegmentInfo[] segments)
		{
			if (m_radiatedFilterControl.UseRampDac)
				return;

			List<RFPreselectorSegment> preSelSegments = new List<RFPreselectorSegment>();
			for (int segIdx = 0; segIdx < segments.Length; ++segIdx)
			{
				SweepSegmentInfo segment = segments[segIdx];
				for (int loSegIdx = 0; loSegIdx < segment.RFPreselectorSegments.Count; ++loSegIdx)
				{
					RFPreselectorSegment rfSegment = (RFPreselectorSegment)segment.RFPreselectorSegments[loSegIdx];
					// Indexing LOSegments by the same position relies on PreviewFullSweep having
					// added one preselector segment per LO segment.
					LODataAcqSegment loSegment = (LODataAcqSegment)segment.LOSegments[loSegIdx];

					if (rfSegment.RFPreselectorActive)
					{
						m_isFirstAcquisition = true;
                        rfSegment.RFPreselOverloadDac = m_RFPreselOverload.CalculatedOverloadDacValueWithTempCoeff(rfSegment.Band,
							rfSegment.StartFreq, rfSegment.StopFreq, RfSignalInput2Selected ? RFPreselOverload.InputPortSelectEnum.RFInput2 : RFPreselOverload.InputPortSelectEnum.RFInput1, loSegment.ResBw, RFPreselBandLock);


						if (rfSegment.Band.ToString().Contains("Radiated"))
						{

							// if rfSegment is used in DataProcessingUnit
							// we need to overwrite the start & stop freq values
							if (RFPreselBandLock == RFPresel_BandLockEnum.NotAssigned)
							{
								// When unlocked, a radiated segment is widened to begin at the LO
								// start rather than the data start, and it uses the raw sweep
								// delay, so the filter tracks the whole LO ramp.
								rfSegment.StartFreq = loSegment.Start.Freq;
								rfSegment.StopFreq = loSegment.DataAcqStop.Freq;
								rfSegment.SweepRate = loSegment.SweepRate;
								rfSegment.PreSweepTime = loSegment.SweepDelay;

								rfSegment.IsStepModeEnable = loSegment.RFPreselStepMode;
							}
							if (loSegment.RFPreselStepMode)
							{
								// Step mode splits the data span into NBuckets - 1 steps. Example:
								// 100 to 200 MHz with 101 buckets gives 1 MHz, which becomes
								// round(1e6 / 4e9 * 2^40) = 0x10624DD3, so the LSB register is
								// 0x624DD3 and the MSB register is 0x10.
								double stepFreqSize = (loSegment.DataAcqStop.Freq - loSegment.DataAcqStart.Freq) / (segment.NBuckets - 1);
								rfSegment.ExtendedStartStepFreqRegister = ComputeStepFreqLSB4Register(rfSegment.StartFreq);
								rfSegment.StartFreqRegister = ComputeStepFreqMSB4Register(rfSegment.StartFreq);
								rfSegment.StepSizeLSBRegister = ComputeStepFreqLSB4Register(stepFreqSize);
								rfSegment.StepSizeMSBRegister = ComputeStepFreqMSB4Register(stepFreqSize);
							}
							else
							{
								rfSegment.StartFreqRegister = ComputeFreqCount4Register(rfSegment.StartFreq);
							}

							rfSegment.StopFreqRegister = ComputeFreqCount4Register(rfSegment.StopFreq);
							// The rate is divided by 1e9 before conversion. A rate of 1e9 becomes
							// 1.0, which gives round(1 / 1.4211e-7), about 7036803.
							rfSegment.SweepRateRegister = ComputeSweepRate4Register(rfSegment.SweepRate / 1.0e9);
							rfSegment.DelayAfterINT_SWPRegister = ComputeDelayAfterINTSWP4Register(rfSegment.PreSweepTime);
						}
						preSelSegments.Add(rfSegment);
					}
				}
			}
			m_RFPreselectorSegments = preSelSegments.ToArray();
		}


		/// <summary>
		/// Skipped when the ramp DAC is used. For each preselector segment it sets the preamp, then
		/// routes through the radiated or conducted filter with that filter's overload threshold,
		/// or bypasses when the segment is inactive. Segments are applied in order, so the last
		/// one's routing stays in effect.
		/// </summary>
		public virtual void SetupSweep(SweepSegmentInfo segment)
		{
			if (m_radiatedFilterControl.UseRampDac)
				return;

			for (int i = 0; i < segment.RFPreselectorSegments.Count; i++)
			{
				RFPreselectorSegment rfPreselSegment = (RFPreselectorSegment)segment.RFPreselectorSegments[i];
				RFPreselPreampState = rfPreselSegment.RFPreselPreampMode;

				// An active segment whose band name is neither Radiated nor Conducted, or whose
				// filter control is null, changes only the preamp state.
				if ((m_radiatedFilterControl != null) && (rfPreselSegment.RFPreselectorActive == true) &&
						(rfPreselSegment.Band.ToString().Contains("Radiated")))
				{
					RFPreselectorRoute = RFPreselectorRouteSelectEnum.Preselected;
					FilterRoute = FilterPathEnum.Radiated;
					// 255 is written to the unused filter's threshold, so only the selected
					// filter's overload DAC is active.
					m_rfpreselInputControl.ConductedOverloadThreshold = 255;	// set the disabled-filter threshold dac

					// configure the radiated filter
					m_rfpreselInputControl.RadiatedOverloadThreshold = rfPreselSegment.RFPreselOverloadDac;
					m_radiatedFilterControl.SetupSweep(segment);
					// The overload latch is reset after the filter is configured, so a trip during
					// setup is not carried into the sweep.
					m_rfpreselInputControl.ResetHardwareOverload();

				}
				else if ((m_conductedFilterControl != null) && (rfPreselSegment.RFPreselectorActive == true) &&
						 (rfPreselSegment.Band.ToString().Contains("Conducted")))
				{
					RFPreselectorRoute = RFPreselectorRouteSelectEnum.Preselected;
					FilterRoute = FilterPathEnum.Conducted;
					m_rfpreselInputControl.RadiatedOverloadThreshold = 255;		// set the disabled-filter threshold dac
					m_rfpreselInputControl.ConductedOverloadThreshold = rfPreselSegment.RFPreselOverloadDac;
					m_conductedFilterControl.SetupSweep(segment);
					m_rfpreselInputControl.ResetHardwareOverload();
				}
                else if (rfPreselSegment.RFPreselectorActive == false)
                {
                    RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed;
                }
			}
		}
		public virtual void SetupSweepBypass(SweepSegmentInfo segment)
		{


		}

		/// <summary>
		/// The overload object is bound for every instance, but PredictSettings instances return
		/// before any switch or control is bound. Their setters must therefore stay on the
		/// value-only paths.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			m_RFPreselOverload = hwMgr.GetHardware("RFPreselOverload") as RFPreselOverload;
			if (Name.IndexOf("PredictSettings") >= 0)
				return;
			m_rfpInputSwitch = hwMgr.GetHardware("RFPreselInputSwitch") as BasicSwitch;
			m_rfpCoaxialSwitch = hwMgr.GetHardware("RFPreselCoaxialSwitch") as BasicSwitch;
			m_rfpFilterSwitch = hwMgr.GetHardware("RFPreselFilterPathSwitch") as BasicSwitch;
			m_rfpCalSignalSwitch = hwMgr.GetHardware("RFPreselCalSignalSwitch") as BasicSwitch;
			m_rfpThruPathSwitch = hwMgr.GetHardware("RFPreselThruPathSwitch") as BasicSwitch;
			m_rfp2ndInputSwitch = hwMgr.GetHardware("RFPreselFilter2ndInputSwitch") as BasicSwitch;

			m_rfpreselInputControl = hwMgr.GetHardware("InputControl") as RFPreselInputControl;

			m_radiatedFilterControl = hwMgr.GetHardware("RadiatedControl") as RadiatedFilterControl;
			m_conductedFilterControl = hwMgr.GetHardware("ConductedControl") as ConductedFilterControl;
			m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
			m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
		}

		/// <summary>
		/// Sets m_sync so that every setter drives hardware even when the value already equals the
		/// field. The order is through path, cal signal removed, bypassed route, no band lock, then
		/// input 1. Afterwards it resets the flags and publishes that the preselector is present,
		/// along with its band-edge strings.
		/// </summary>
		public override void Init()
		{
			if (Name.IndexOf("PredictSettings") >= 0)
				return;

			m_sync = true;
			FilterRoute = FilterPathEnum.Through;
			CalSignalRoute = RFPresel_CalPathEnum.Removed;
			RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed;
			RFPreselBandLock = RFPresel_BandLockEnum.NotAssigned;
			RfSignalInput2Selected = false;
			// Cleared here so that later setters only act on real changes.
			m_sync = false;
            m_RFPreselUIState = false;
            m_isFirstAcquisition = true;
            m_isTDSRunning = false;
			// set the HW capabilites container.
            //CCEE02325995
			m_HwCapabilities.RFPreselectorHWPresent = true;
            m_HwCapabilities.RFPreselectorFilterFreqRange = RFPreselFilterFreqRange();
		}


		/// <summary>
		/// Maps band-break indices 0 to 18 onto filter bands: 0 to 10 are conducted, 11 to 16
		/// radiated, and 17 and 18 share one band. Any other index gives NotAssigned. Example:
		/// index 12 gives Radiated150MHz300MHz.
		/// </summary>
		public virtual RFPresel_BandLockEnum MapLOBandtoFilterBand(int bandBreakIndex)
		{
			RFPresel_BandLockEnum filterBand = RFPresel_BandLockEnum.NotAssigned;

			switch (bandBreakIndex)
			{
				case 0:
					filterBand = RFPresel_BandLockEnum.Conducted150KHz1MHz;
					break;

				case 1:
					filterBand = RFPresel_BandLockEnum.Conducted1MHz3MHz;
					break;

				case 2:
					filterBand = RFPresel_BandLockEnum.Conducted2MHz5MHz;
					break;

				case 3:
					filterBand = RFPresel_BandLockEnum.Conducted5MHz8MHz;
					break;

				case 4:
					filterBand = RFPresel_BandLockEnum.Conducted8MHz11MHz;
					break;

				case 5:
					filterBand = RFPresel_BandLockEnum.Conducted11MHz14MHz;
					break;

				case 6:
					filterBand = RFPresel_BandLockEnum.Conducted14MHz17MHz;
					break;

				case 7:
					filterBand = RFPresel_BandLockEnum.Conducted17MHz20MHz;
					break;

				case 8:
					filterBand = RFPresel_BandLockEnum.Conducted20MHz24MHz;
					break;

				case 9:
					filterBand = RFPresel_BandLockEnum.Conducted24MHz28MHz;
					break;

				case 10:
					filterBand = RFPresel_BandLockEnum.Conducted28MHz31MHz;

					break;

				case 11:
					filterBand = RFPresel_BandLockEnum.Radiated70MHz150MHz;
					break;

				case 12:
					filterBand = RFPresel_BandLockEnum.Radiated150MHz300MHz;
					break;

				case 13:
					filterBand = RFPresel_BandLockEnum.Radiated300MHz600MHz;
					break;

				case 14:
					filterBand = RFPresel_BandLockEnum.Radiated600MHz1GHz;
					break;

				case 15:
					filterBand = RFPresel_BandLockEnum.Radiated1GHz2GHz;
					break;

				case 16:
					filterBand = RFPresel_BandLockEnum.Radiated2GHz3p6GHz;
					break;

				case 17:
				case 18:
                    filterBand = RFPresel_BandLockEnum.Radiated3p5GHz3p6GHz_5dB;        //Bug fix CCCC02331063
					break;
			}
			return filterBand;
		}

		/**************Modified for TDS Scenario, Perfomance
        * Improvement for SWA Defect 01363649*************************/


		public virtual RFPresel_BandLockEnum MapLOBandtoFilterBandForTDS(double StartFreq, double StopFreq)
		{
			// Chooses a band by the span midpoint, testing thresholds from the top down with
			// strict greater-than. Example: 100 to 200 MHz gives a midpoint of 1.5e8, which is not
			// above 1.5e8 but is above 7e7, so the result is Radiated150MHz300MHz. A midpoint of
			// 20 Hz or below, or above 3.6e9, returns NotAssigned.
			RFPresel_BandLockEnum filterBand = RFPresel_BandLockEnum.NotAssigned;
			Double mid = StartFreq + ((StopFreq - StartFreq) / 2);

			if (mid > 3.6E9)                        //Bug fix CCCC02331063
			{
				filterBand = RFPresel_BandLockEnum.NotAssigned;
			}
			else if (mid > 2.0E9)
			{
				filterBand = RFPresel_BandLockEnum.Radiated3p5GHz3p6GHz_5dB;       //Bug fix CCCC02331063
			}
			else if (mid > 1062500000)
			{
				filterBand = RFPresel_BandLockEnum.Radiated2GHz3p6GHz;
			}
			else if (mid > 6.05E8)
			{
				filterBand = RFPresel_BandLockEnum.Radiated1GHz2GHz;
			}
			else if (mid > 2.95E8)
			{
				filterBand = RFPresel_BandLockEnum.Radiated600MHz1GHz;
			}
			else if (mid > 1.5E8)
			{
				filterBand = RFPresel_BandLockEnum.Radiated300MHz600MHz;
			}
			else if (mid > 7E7)
			{
				filterBand = RFPresel_BandLockEnum.Radiated150MHz300MHz;
			}
			else if (mid > 3.0E7)
			{
				filterBand = RFPresel_BandLockEnum.Radiated70MHz150MHz;
			}
			else if (mid > 24000000.0)
			{
				filterBand = RFPresel_BandLockEnum.Conducted28MHz31MHz;
			}
			else if (mid > 20000000.0)
			{
				filterBand = RFPresel_BandLockEnum.Conducted24MHz28MHz;
			}
			else if (mid > 17000000.0)
			{
				filterBand = RFPresel_BandLockEnum.Conducted20MHz24MHz;
			}
			else if (mid > 14000000.0)
			{
				filterBand = RFPresel_BandLockEnum.Conducted17MHz20MHz;
			}
			else if (mid > 1.1e7)
			{
				filterBand = RFPresel_BandLockEnum.Conducted14MHz17MHz;
			}
			else if (mid > 8000000.0)
			{
				filterBand = RFPresel_BandLockEnum.Conducted11MHz14MHz;
			}
			else if (mid > 5000000.0)
			{
				filterBand = RFPresel_BandLockEnum.Conducted8MHz11MHz;
			}
			else if (mid > 2000000.0)
			{
				filterBand = RFPresel_BandLockEnum.Conducted5MHz8MHz;
			}
			else if (mid > 1000000.0)
			{
				filterBand = RFPresel_BandLockEnum.Conducted2MHz5MHz;
			}
			else if (mid > 150000.0)
			{
				filterBand = RFPresel_BandLockEnum.Conducted1MHz3MHz;
			}
			else if (mid > 20)
			{
				filterBand = RFPresel_BandLockEnum.Conducted150KHz1MHz;
			}
			return filterBand;
		}

		public virtual void MapRBandRFPreselectorCenterFrequency(double freq)
		{
			// Retunes the radiated center register only when the lock is not Radiated2GHz3p6GHz
			// and the last fixed tuning was below 1 GHz. m_tunedFreq is not updated here.
			if (RFPreselBandLock != RFPresel_BandLockEnum.Radiated2GHz3p6GHz && m_tunedFreq < 1.0e9)
			{
				m_radiatedFilterControl.CenterFreqRegister = ComputeFreqCount4Register(freq);
			}
		}
        /*
         *Set the DAC value for TDS scenario
         */
        public virtual void ConfigurePreselOverloadDACforTDS(double CenterFreq, double Rbw)
        {
            // Uses the band lock both as the band and as the lock argument, with start and stop
            // both set to the center frequency. The result is always written to the radiated
            // threshold.
            int tbd = m_RFPreselOverload.CalculatedOverloadDacValueWithTempCoeff(RFPreselBandLock, CenterFreq,
                      CenterFreq, RfSignalInput2Selected ? RFPreselOverload.InputPortSelectEnum.RFInput2 :
                      RFPreselOverload.InputPortSelectEnum.RFInput1, Rbw, RFPreselBandLock);

            m_rfpreselInputControl.RadiatedOverloadThreshold = tbd;
        }
		#endregion


		#region Protected Methods
		protected virtual UInt32 ComputeFreqCount4Register(double freqInHz)
		{
			// Frequency as a fraction of 4 GHz in 16-bit counts. Example: 1 GHz gives 16384.
			return (UInt32)(Math.Round(freqInHz / 4.0e9 * 65536.0));
		}

		protected virtual UInt32 ComputeSweepRate4Register(double sweepRateInMHzPerMilliSecs)
		{
			return (UInt32)(Math.Round(sweepRateInMHzPerMilliSecs / 1.4211e-7));
		}

		protected virtual UInt32 ComputeDelayAfterINTSWP4Register(double delayInSecs)
		{
			// Counts of 100 ns, so 0.001 s gives 10000.
			return (UInt32)(Math.Round(delayInSecs / 1.0e-7));
		}

		protected virtual UInt32 ComputeStepFreqLSB4Register(double freqInHz)
		{
			// The step word uses a 2^40 scale per 4 GHz. This method keeps the low 24 bits.
			UInt64 stepSize = (UInt64)(Math.Round(freqInHz / 4.0e9 * 1099511627776.0));
			return (UInt32)(stepSize & 0xFFFFFF);
		}

		protected virtual UInt32 ComputeStepFreqMSB4Register(double freqInHz)
		{
			UInt32 msbResult = 0;
			UInt64 stepSize = (UInt64)(Math.Round(freqInHz / 4.0e9 * 1099511627776.0));
			// Keeps bits 24 to 39 and shifts them down, giving the upper 16 bits of the 40-bit
			// step word.
			stepSize &= 0xFFFF000000;
			if (stepSize != 0)
			{
				msbResult = (UInt32)(stepSize >> 24);
			}
			return msbResult;
		}


		#endregion
		protected virtual void ProgramRFPreselector(RFPreselectorSegment rfpreselectorSegment)
		{
		}
	}
}

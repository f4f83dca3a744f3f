using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Common.PhysicsServices;
using Agilent.SAPhysics.AlignData;
using Agilent.CommonBaseband.HWControl;
using Agilent.SA.Common.ModelOption;
using Agilent.SAPhysics.DSPSignal;

namespace HADS
{
	/// <summary>
	/// Double-VCO Lite synthesizer driver. Adds extra band breaks so the second LO can be moved
	/// around LO spurs and RF residual responses, follows calibration table changes, and maps band
	/// lock onto the segment edges.
	/// </summary>
	public class DoubleVCOLiteSynthesizer : DoubleVCOBaseSynthesizer
	{
		/// <summary>
		///   Calculate capability I1 for all out-of-band LO Mode with double VCO synthesizer Lite
		/// </summary>
		/// <param name="mode">LO Mode</param>
		/// <param name="preamp">Preamp Mode</param>
		/// <returns>Break point array I1</returns>
        public override double[] CalculateCapability(LOMode mode, PreAmpMode preamp)
        {
            // For the LO frequency band breaks, we want the normal set of band 
            // breaks (I1), plus breaks adjacent to the LO Spur and RF Residual
            // Response (LO-harmonic times).
            m_BandBreakArr = base.CalculateCapability(mode, preamp);

            // 1.) In order to prevent LO band switching effect(Here we don't move 2nd LO for Low end VCO), we need to move calibration point 2nd LO.
            // So the segment of sweep will be break to several parts according 2nd LO moving points. 

            // 2.) In our requirement, only for: segment 0,segment 1,segment 2, segment 3 positive delta LC(RBW10 to 300), we need to move 2nd LO during sweep.
            //     For other sweeps we move 2nd LO according to their original code.

            double[] moving2ndLOBandBreakArr = CalculateAdditionalBreakForMoving2ndLO(m_BandBreakArr);

            // Calculate expanded capability with out-of-band LO Mode with retrace in segment.
            m_BandBreakArrForLOSpurAndRFResidResp = CalculateCapabilityForTG(moving2ndLOBandBreakArr);

            // The array returned here is also kept for MapLOBandToHarmonicBand and
            // GetBandBreakByCenterFreqForInternalTG, so this method has to run before either of
            // them.
            return m_BandBreakArrForLOSpurAndRFResidResp;
        }

		/// <summary>
		///  Recall synthesizer calibration state from Ram saved in ReadPowOnsRomCalData.
		/// </summary>
		  public void RecallSynthesizerState()
		  {
				// With no saved state there is nothing to restore, and the current band lock and
				// moving-2nd-LO settings stay as they are.
				if (VCOLiteBaseSynthesizer.m_SynthesizerState == null || VCOLiteBaseSynthesizer.m_SynthesizerState.Count == 0)
				{
					 return;
				}

				// Each key is optional, so a partial saved state restores only the fields it
				// holds.
				if (VCOLiteBaseSynthesizer.m_SynthesizerState.ContainsKey("LOBandLock"))
				{
					 this.LOBandLock = (int)VCOLiteBaseSynthesizer.m_SynthesizerState["LOBandLock"];
				}

				if (VCOLiteBaseSynthesizer.m_SynthesizerState.ContainsKey("BandLock"))
				{
					 this.BandLock = (int)VCOLiteBaseSynthesizer.m_SynthesizerState["BandLock"];
				}

				if (VCOLiteBaseSynthesizer.m_SynthesizerState.ContainsKey("Moving2ndLOSelect"))
				{
					 this.m_moving2ndLOSelect = (VCOLiteBaseSynthesizer.Moving2ndLOSelectEnum)VCOLiteBaseSynthesizer.m_SynthesizerState["Moving2ndLOSelect"];
				}

            if (VCOLiteBaseSynthesizer.m_SynthesizerState.ContainsKey("SegmentsInfo"))
            {
                // The "as" cast gives null if the stored value is not a SweepSegmentInfo array.
                // The next two calls index and use it without a null check, so whatever stores
                // this key must store that type with at least one segment.
                m_SegmentsInfo = VCOLiteBaseSynthesizer.m_SynthesizerState["SegmentsInfo"] as SweepSegmentInfo[];
                InitializeFullSweep(m_SegmentsInfo);
                // The sweep is reinitialized from the whole segment list first and then restarted
                // at segment 0. After that, SSM is enabled.
                InitNewSweep(m_SegmentsInfo[0]);
                EnableSSM();
            }
		  }

		/// <summary>
		///  Map LO band table index to internal harmonic band values.
		///  Don't use inherient virtual function, treat VCO harmonic to MapLOBandToHarmonicBand() as :1st LO.
		///  So we can use LO band table index wich is Custom-Design 1st LO frequency band breaks.but not internal harmonic band values.
		/// </summary>
		/// <param name="bandBreakIndex">Custom LO band breaks index.</param>
		/// <returns>Virtual internal harmonic break point index.</returns>
		public override int MapLOBandToHarmonicBand(int bandBreakIndex)
		{
		  // The index is read against the expanded break array, which includes the moving-2nd-LO
		  // breaks, so bandBreakIndex + 1 has to be a valid element. After the adjustment the
		  // index must fall within the 13 Option507 bands, 0 to 12.
		  bandBreakIndex = AdjustBandBreakIndex(this.m_BandBreakArrForLOSpurAndRFResidResp[bandBreakIndex], this.m_BandBreakArrForLOSpurAndRFResidResp[bandBreakIndex + 1], bandBreakIndex);

		  if ((bandBreakIndex < 0) || (bandBreakIndex > DoubleVCOBandNumber_Option507 - 1))
		  {
			 throw new Exception(string.Format("DoubleVCOLiteSynthesizer::MapLOBandToHarmonicBand(): Invalid bandBreakIndex = {0}", bandBreakIndex));
		  }

		  int band;

		  // BandLock -1 means no lock. The 13 break indexes fold into seven harmonic bands: 0-3 to
		  // 0, 4 to 1, 5-6 to 2, 7-8 to 3, 9 to 4, 10 to 5, 11-12 to 6.
		  if (this.BandLock == -1)
		  {
			 if (bandBreakIndex <= 3)
			 {
				band = 0;
			 }
			 else if (bandBreakIndex <= 4)
			 {
				band = 1;
			 }
			 else if (bandBreakIndex <= 6)
			 {
				band = 2;
			 }
			 else if (bandBreakIndex <= 8)
			 {
				band = 3;
			 }
			 else if (bandBreakIndex <= 9)
			 {
				band = 4;
			 }
			 else if (bandBreakIndex <= 10)
			 {
				band = 5;
			 }
			 else if (bandBreakIndex <= 12)
			 {
				band = 6;
			 }
			 else
			 {
				band = -1;
			 }
		  }
		  else if (this.BandLock >= 0 && this.BandLock <= 6)
		  {
			 band = this.BandLock;
		  }
		  else
		  {
			 band = -1;
		  }

		  return band;
		}

		/// <summary>
		///  Getting index of band break based on center frequency.
		/// </summary>
		/// <param name="centerFrequency">Input central work frequency.</param>
		/// <returns>Index of band break.</returns>
		public override int GetBandBreakByCenterFreqForInternalTG(double centerFrequency)
		{
			int bandBreakIndexForInternalTG = 0;

			// When moving the second LO is selected, the search uses the expanded breaks.
			// Otherwise it uses the plain I1 breaks. The resulting index is only meaningful
			// against the array that was searched.
			if (this.m_moving2ndLOSelect != default(VCOLiteBaseSynthesizer.Moving2ndLOSelectEnum))
			{
				for (int i = 0; i < this.m_BandBreakArrForLOSpurAndRFResidResp.Length - 1; i++)
				{
					// low end breakpoint of LO band.
					double endPointA = this.m_BandBreakArrForLOSpurAndRFResidResp[i];

					// high end breakpoint of LO band
					double endPointB = this.m_BandBreakArrForLOSpurAndRFResidResp[i + 1];

					// Each band is half-open, [low, high). A frequency below the first break, at
					// or above the last, or NaN matches no band and falls back to index 0.
					if ((centerFrequency >= endPointA) && (centerFrequency < endPointB))
					{
						bandBreakIndexForInternalTG = i;
						break;
					}
				}
			}
			else
			{
				for (int i = 0; i < this.m_BandBreakArr.Length - 1; i++)
				{
					// low end breakpoint of LO band.
					double endPointA = this.m_BandBreakArr[i];

					// high end breakpoint of LO band
					double endPointB = this.m_BandBreakArr[i + 1];

					if ((centerFrequency >= endPointA) && (centerFrequency < endPointB))
					{
						bandBreakIndexForInternalTG = i;
						break;
					}
				}
			}

			return bandBreakIndexForInternalTG;
		}

		#region "protected"

		// Constants.
		// Freq moving width for segment0 to segment3.

		/// <summary>
		/// Moving 2nd LO Freq for RF residual response in segments 0 to 3.
		/// </summary>
		private const double m_Move2ndLOWidth_InRFBand0ResidualResp = 3.5e6;
		/// <summary>
		/// Moving 2nd LO Freq for LO spur in segments 0 to 3.
		/// </summary>
		private const double m_Move2ndLOWidth_InRBBand0LOSpur = 2.5e6;

		/// <summary>
		/// Moving 2nd LO Freq around 1651 MHz.
		/// </summary>
		private const double m_Move2ndLOWidth_In1651M = 3.5e6;
		/// <summary>
		/// Moving 2nd LO Freq.
		/// </summary>
		private const double m_Move2ndLOWidth_InRFResidualResp = 2e6;
		/// <summary>
		/// Moving 2nd LO Freq.
		/// </summary>
		private const double m_Move2ndLOWidth_InLOSpur = 2e6;

        #endregion

		#region "private"

		//Narrow IF = 322.5 MHz Wide IF = 250 MHz
		/// <summary>
		///  Narrow IF = 322.5 MHZ.
		/// </summary>
		private const double DOUBLENARROWBANDIFFREQ = 322.5e6;

		/// <summary>
		///  Wide IF = 250 MHZ.
		/// </summary>
		private const double DOUBLEWIDEBANDIFFREQ = 250e6;

		// Number of bands
		/// <summary>
		/// Double VCO synthesizer with RF amplifier Option503 number of bands.
		/// </summary>
		private const int DoubleVCOBandNumber_Option503 = 4;

		/// <summary>
		/// Double VCO synthesizer with RF amplifier Option507 number of bands.
		/// </summary>
		private const int DoubleVCOBandNumber_Option507 = 13; 

		// Band break table DataRowChanged events.
		/// <summary>
		/// SynthBandBreaks Data Table DataRowChanged event handler.
		/// </summary>
		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaks;

		/// <summary>
		/// SynthBandBreaksLOFreq Data Table DataRowChanged event handler.
		/// </summary>
		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_SynthBandBreaksLOFreq;

		/// <summary>
		/// TrackingGeneratorAttenuatorBreaks Data Table DataRowChanged event handler.
		/// </summary>
		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_InternalTgAttenuatorBreaks;

		/// <summary>
		/// SynthInternalFactors Data Table DataRowChanged event handler.
		/// </summary>
		private static Agilent.SAPhysics.AlignData.CalFiles.SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactors;
		
        /// <summary>
        ///   Initialize new instance of the DoubleVCO synthesizer Lite class.
        /// </summary>
        public DoubleVCOLiteSynthesizer()
            : base()
        {
			// The attenuator-break table is static and shared, so only the first instance creates
			// it. Later instances keep the same table.
			if (VCOLiteBaseSynthesizer.sm_InternalTGAttenuatorBreaksHt == null)
			{
				VCOLiteBaseSynthesizer.sm_InternalTGAttenuatorBreaksHt = new Hashtable();
			}
            m_StatusReporter = StatusReporter.Instance;
        }

		/// <summary>
		/// Virtual method get default 2nd LO frequency.
		/// </summary>
        protected override double Default2ndLoFreq
        {
            get { return 3625e6; }
        }

        /// <summary>
        /// Virtual method get the narrow band IF frequency.
        /// </summary>
        protected override double NarrowBandIfFreq
        {
            get { return DOUBLENARROWBANDIFFREQ; }
        }

        /// <summary>
        /// Virtual method get the wide band IF frequency.
        /// </summary>
        protected override double WideBandIfFreq
        {
            get { return DOUBLEWIDEBANDIFFREQ; }
        }
        
        /// <summary>
        ///   Binds the driver to the hardware instance and populates values.
        /// </summary>
        /// <param name="hwMgr">The <c>HardwareManager</c>.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // Instances whose name contains "PredictSettings" stop after the base bind and never
            // get an AIF signal route.
            if (Name.IndexOf("PredictSettings") >= 0)
            {
                return;
            }
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRouteLite;
        }

        /// <summary>
        ///  Binds the calibration files DataRowChanged event holding calibration data tables.
        /// </summary>
        protected override void BindTables()
        {
            // Only one instance subscribes to the static cal-file events. It records itself as the
            // connecter so that only that same instance unsubscribes later. A missing cal file
            // simply leaves its handler unset.
            if (sm_DataTableEventsConnecter == null)
            {
                sm_DataTableEventsConnecter = this;
				Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile basicCalFile;
                basicCalFile = AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteNarrowIFBandBreaks") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += sm_NarrowIFBandBreaks = new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksRowChanged);
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteSynthBandBreaksLOFreq") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += sm_SynthBandBreaksLOFreq = new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(LOBandBreaksRowChanged);
                }

				// SynthInternalFactors Handler.
				Agilent.SAPhysics.AlignData.CalFiles.SynthCalFile sCal;
				sCal = AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteSynthInternalFactors") as Agilent.SAPhysics.AlignData.CalFiles.SynthCalFile;
				if (sCal != null)
                {
					sCal.ItemChanged += sm_SynthInternalFactors = new Agilent.SAPhysics.AlignData.CalFiles.SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsRowChanged);
				}

				// SweptResidualsFreq and FftResidualsFreq Handler.
				basicCalFile = AlignDataFactory.Instance.GetCalFile("SweptResidualsFreq") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
				if (basicCalFile != null)
				{
					 basicCalFile.ItemChanged += sm_EconUWSweptResidualsFreq = new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(EconUWSweptResidualsFreqRowChanged);
				}
				basicCalFile = AlignDataFactory.Instance.GetCalFile("FftResidualsFreq") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
				if (basicCalFile != null)
				{
					 basicCalFile.ItemChanged += sm_EconUWFftResidualsFreq = new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(EconUWFftResidualsFreqRowChanged);
				}
				basicCalFile = AlignDataFactory.Instance.GetCalFile("TrackingGeneratorAttenuatorBreaks") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
				if (basicCalFile != null)
				{
					 basicCalFile.ItemChanged += sm_InternalTgAttenuatorBreaks = new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(TGAttenuatorBreaksRowChanged);
				}
            }
        }

        /// <summary>
        ///  Unbinds the previously connected table event handlers.
        /// </summary>
        protected override void UnbindTables()
        {
            // Only the three DoubleVCOLite handlers are detached and cleared here. The residuals
            // and TG attenuator subscriptions made in BindTables stay attached.
            if (this == sm_DataTableEventsConnecter)
            {
                if (sm_NarrowIFBandBreaks != null)
                {
                    (AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteNarrowIFBandBreaks") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile).ItemChanged -= sm_NarrowIFBandBreaks;
                    sm_NarrowIFBandBreaks = null;
                }

                if (sm_SynthBandBreaksLOFreq != null)
                {
                    (AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteSynthBandBreaksLOFreq") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile).ItemChanged -= sm_SynthBandBreaksLOFreq;
                    sm_SynthBandBreaksLOFreq = null;
                }

				if (sm_SynthInternalFactors != null)
				{
					 (AlignDataFactory.Instance.GetCalFile("DoubleVCOLiteSynthInternalFactors") as Agilent.SAPhysics.AlignData.CalFiles.SynthCalFile).ItemChanged -= sm_SynthInternalFactors;
					 sm_SynthInternalFactors = null;
				}
                sm_DataTableEventsConnecter = null;
            }
        }

		/// <summary>
		///  Returns an array of initial band break frequencies.
		/// </summary>
		/// <returns>float array of initial band breaks.</returns>
		protected override double[] GetInitialBandBreakArrays()
		{
			List<double> initialBandBreakArrays = new List<double>();

			//add breakpoints to initialBandBreakArrays

			// First segment, the first LO band starts at the reserved 10MHz(-80MHz) rule.
			// In Band0 we don't want to do the 10MHz reservation(-80MHz). reference I1.x-29 XLS.
			initialBandBreakArrays.Add(-80e6);
			// The breaks must stay ascending. Band i covers [break i, break i+1), which gives 14
			// values for 13 bands. The first break, -80 MHz, is below zero on purpose, so Band0
			// gets no 10 MHz reservation.
			initialBandBreakArrays.Add(850e6); // 850MHz
			initialBandBreakArrays.Add(1700e6); // 1700MHz
			initialBandBreakArrays.Add(2150e6); // 2150MHz
			initialBandBreakArrays.Add(3080e6); // 3080MHz
			// The fifth band edge comes from HighEndVCOBreakF and is not a literal, so it has to
			// stay between 3080 MHz and 4350 MHz to keep the order.
			initialBandBreakArrays.Add(HighEndVCOBreakF);
			initialBandBreakArrays.Add(4350e6); // 4350MHz
			initialBandBreakArrays.Add(4550e6); // 4550MHz
			initialBandBreakArrays.Add(4850e6); // 4850MHz
			initialBandBreakArrays.Add(5300e6); // 5300MHz
			initialBandBreakArrays.Add(6050e6); // 6050MHz
			initialBandBreakArrays.Add(6800e6); // 6800MHz
			initialBandBreakArrays.Add(7250e6); // 7250MHz
			initialBandBreakArrays.Add(7580e6); // 7580MHz

			return initialBandBreakArrays.ToArray();
		}


		/// <summary>
		///  Calculate the segment priority to adjust for Band Lock.
		/// </summary>
		/// <param name="index">Band break index.</param>
		/// <param name="priority">Segment priority.</param>
		/// <returns></returns>
		protected override int SetPriority(int index, int priority)
		{   
			int newPriority = priority;

			if(BandLock != -1)
			{
				// When locked to band b, the segment that sits on b's lower break, and whose
				// priority equals its index, is moved up by one. For example, lock 1 with index 3
				// and priority 3 gives 4.
				if((BandLock == 1 && index == 3) 
				  || (BandLock == 2 && index == 4)
				  || (BandLock == 3 && index == 6)
				  || (BandLock == 4 && index == 8)
				  || (BandLock == 5 && index == 9)
				  || (BandLock == 6 && index == 10))
				{
					if(index == priority)
					{
						newPriority = priority + 1;
					}
				}
				else if ((BandLock == 0 && index == 3)
				  || (BandLock == 1 && index == 4)
				  || (BandLock == 2 && index == 6)
				  || (BandLock == 3 && index == 8)
				  || (BandLock == 4 && index == 9)
				  || (BandLock == 5 && index == 10))
				{
					if(priority == index + 1)
					{
						newPriority = priority -1;
					}
				}
			}
			return newPriority;
		}

		/// <summary>
		///  Calculate reserved time for Band Lock when adjusting the end point of the center band segment.
		/// </summary>
		/// <param name="index">Band break index.</param>
		/// <returns></returns>
		protected override double BandLockAdjustStopHz(int index)
		{
			double adjust = 0.0;
			if(BandLock != -1)
			{
				// The last break index of each locked harmonic band (3, 4, 6, 8, 9, 10, 12) gets
				// its stop point pulled back by one LoadTimerClockRate.
				if((BandLock == 0 && index == 3)
				  ||(BandLock == 1 && index == 4)
				  ||(BandLock == 2 && index == 6)
				  ||(BandLock == 3 && index == 8)
				  ||(BandLock == 4 && index == 9)
				  ||(BandLock == 5 && index == 10)
				  ||(BandLock == 6 && index == 12))
				{
					adjust = LoadTimerClockRate;
				}
			}
			return adjust;
		}

		/// <summary>
		///  Calculate reserved time for Band Lock when adjusting the start point of the next center band segment.
		/// </summary>
		/// <param name="index">Band break index.</param>
		/// <returns></returns>
		protected override double BandLockAdjustStartHz(int index)
		{
			double adjust = 0.0;
			if(BandLock != -1)
			{
				// The first index of each locked band from 1 to 6 (4, 5, 7, 9, 10, 11) gets its
				// start point pushed by one LoadTimerClockRate. Band 0 starts at the first break,
				// so it has no start adjustment.
				if((BandLock == 1 && index == 4) 
				  ||(BandLock == 2 && index == 5)
				  ||(BandLock == 3 && index == 7)
				  ||(BandLock == 4 && index == 9)
				  ||(BandLock == 5 && index == 10)
				  ||(BandLock == 6 && index == 11))
				{
					adjust = LoadTimerClockRate;
				}
			}
			return adjust;
		}

		/// <summary>
		///  Get maximum band numbers based on option amplifier.
		/// </summary>
		/// <returns>Maximum option amplifier numbers.</returns>
		protected override int GetMaxBandBasedOnOptions()
		{
			int band = 0;

			PathModelOptions pathModelOptions = PathModelOptions.Instance;

			// Option507
			if (pathModelOptions.IsOption("507"))
			{
				band = DoubleVCOBandNumber_Option507;
			}
			// Option503
			else if (pathModelOptions.IsOption("503"))
			{
				band = DoubleVCOBandNumber_Option503;
			}
			// No Option503, set TX by default band number
			else
			{
				band = DoubleVCOBandNumber_Option507;
			}
			return band;
		}

		/// <summary>
		/// Combining LO spur and RF residual response frequency array, including sorting.
		/// </summary>
		/// <param name="LOSpurFreqList">LO spur frequency list</param>
		/// <param name="RFResidualResponseFreqList">RF residual response spur list</param>
		/// <returns>
		/// Combining array of LO spur and RF residual response frequency 
		/// with ascending order.
		/// </returns>
		protected override ArrayList GetLOAndRFResidualSpurList(ArrayList LOSpurFreqList, ArrayList RFResidualResponseFreqList, int segmentIndex)
		{
			// This is an alias, not a copy. The caller's LO spur list is changed by the Remove,
			// the AddRange and the Sort below.
			ArrayList tempFreqList = LOSpurFreqList;

			if (segmentIndex == 2)
			{  
				// Remove the Spurious Response at band 5  
				tempFreqList.Remove(1652500000d);
			}

			// Population the Double VCO 2nd Nyquist residual spurious response.
			tempFreqList.AddRange(RFResidualResponseFreqList);

			// Sort temporary array with combining LO spur and RF residual response
			tempFreqList.Sort();

			return tempFreqList;
		}

        /// <summary>
        /// Creating new LO Segment for Double VCO Synthesizer Lite board.
        /// </summary>
        /// <param name="segment">Segment infomation.</param>
        /// <param name="currentBand">Current band index value maps to break point.</param>
        /// <param name="ifFreq">IF frequency.</param>
        /// <param name="loFreqOffset">LO frequency offset.</param>
        /// <returns>Return object.</returns>
        protected override LODataAcqSegment CreateLOSegment(SweepSegmentInfo segment, Synthesizer.InternalTable currentBand, double ifFreq, bool loFreqOffset)
        {
            return new DoubleVCOLiteSynthLODataAcqSegment(segment.NBuckets, ifFreq, currentBand.LOHarmonic, currentBand.VCOHarmonic, segment.LOMode);
        }

		/// <summary>
        /// Calculate retrace segment and re-calculate start and stop frequency of segment.
        /// </summary>
        /// <param name="loSegment">LO segment</param>
        /// <param name="nextLoSegment">Next LO segment</param>
        /// <returns>The LodataAcqSegment array returned.</returns>
        protected override LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
        {
            if (loSegment.TGStart == loSegment.TGStop)
            {
                // A segment whose TG start equals its TG stop gets the ordinary transition. Any TG
                // sweep in the segment gets retrace segments.
                return base.CalcTransitionSegments(loSegment, nextLoSegment);
            }

            return base.CalcRetraceSegments(loSegment, nextLoSegment);
        }

        /// <summary>
        ///  Initialize procedure for Picket Fence spur, LO spur and RF residual response, Econ UW and FFT Residuals.
        /// </summary>
        protected override void InitializeFreqInLOSpurAndRFResidualResponse()
        {
            #region LO spur

            // Setup LO spur and Picket Fence Response.
            SetupLoSpurPoints(52500000d,                850000000d, 200000000d, ref m_LOSpurFreqPointInBand0);

            // Each band's spur grid starts at the first argument and goes up to the band's upper
            // break, stepping 200 MHz. Every start is 52.5 MHz, or 28.75 MHz for band 4 and above,
            // off a multiple of 100 MHz. Band 2 starts at 1652.5 MHz, the same value that is
            // removed from segment 2.
            SetupLoSpurPoints(852500000d, 1700000000d, 200000000d, ref m_LOSpurFreqPointInBand1);

            SetupLoSpurPoints(1652500000d,               2150000000d, 200000000d,  ref m_LOSpurFreqPointInBand2);

            SetupLoSpurPoints(2052500000d,               3080000000d, 200000000d, ref m_LOSpurFreqPointInBand3);

            SetupLoSpurPoints(2971250000d,                  HighEndVCOBreakF, 200000000d, ref m_LOSpurFreqPointInBand4);

            SetupLoSpurPoints(3771250000d,                4350000000d, 200000000d, ref m_LOSpurFreqPointInBand5);

            SetupLoSpurPoints(4371250000d,                4550000000d, 200000000d, ref m_LOSpurFreqPointInBand6);

            SetupLoSpurPoints(4571250000d,                4850000000d, 200000000d, ref m_LOSpurFreqPointInBand7);

            SetupLoSpurPoints(4771250000d,                5300000000d, 200000000d, ref m_LOSpurFreqPointInBand8);

            SetupLoSpurPoints(5228750000d,                6050000000d, 200000000d, ref m_LOSpurFreqPointInBand9);

            SetupLoSpurPoints(6028750000d,                6800000000d, 200000000d, ref m_LOSpurFreqPointInBand10);

            SetupLoSpurPoints(6828750000d,                7250000000d, 200000000d, ref m_LOSpurFreqPointInBand11);

            SetupLoSpurPoints(7228750000d,                7580000000d, 200000000d, ref m_LOSpurFreqPointInBand12);

            #endregion
			
            // The residual lists must exist before the frequency ranges below reference them.
            InstantiateResidualsLists();

            #region RF response, Econ UW and FFT Residual
            /*
                RF Residual Response = abs ( 2nd-LO-LOHarmonic×1stLO )
             */
            List<Tuple<ArrayList, Tuple<double, double>>> freqRanges1 = new List<Tuple<ArrayList, Tuple<double, double>>>();
            // Each residual band range overlaps its neighbours by about 50 to 100 MHz. For
            // example, band 2 covers 1600 to 2150 MHz while band 1 ends at 1700 MHz, so residuals
            // near a break are seen from both sides.
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand0, new Tuple<double, double>(-80e6,           850e6)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand1, new Tuple<double, double>(UltraWideBandIFreq, 1700e6)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand2, new Tuple<double, double>(1600e6,       2150e6)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand3, new Tuple<double, double>(2050e6,       3080e6)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand4, new Tuple<double, double>(HighEndVCOFreqL, HighEndVCOBreakF)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand5, new Tuple<double, double>(3700e6,       4350e6)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand6, new Tuple<double, double>(4250e6,      4550e6)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand7, new Tuple<double, double>(4450e6,      4850e6)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand8, new Tuple<double, double>(4750e6,      5300e6)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand9, new Tuple<double, double>(5200e6,      6050e6)));  
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand10, new Tuple<double, double>(5950e6,     6800e6)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand11, new Tuple<double, double>(6700e6,     7250e6)));
            freqRanges1.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand12, new Tuple<double, double>(7150e6,     7580e6)));

            // Setup Double VCO Sweep with RF Residual response at difference bands based on freqRanges
            AddFrequenciesAndSort(freqRanges1, sm_EconUWSweptResidualsFreqHt);

            List<Tuple<ArrayList, Tuple<double, double>>> freqRanges2 = new List<Tuple<ArrayList, Tuple<double, double>>>();
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand0, new Tuple<double, double>(-80e6,           850e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand1, new Tuple<double, double>(UltraWideBandIFreq, 1700e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand2, new Tuple<double, double>(1600e6,       2150e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand3, new Tuple<double, double>(2050e6,       3080e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand4, new Tuple<double, double>(HighEndVCOFreqL, HighEndVCOBreakF)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand5, new Tuple<double, double>(3700e6,       4350e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand6, new Tuple<double, double>(4250e6,      4550e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand7, new Tuple<double, double>(4450e6,      4850e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand8, new Tuple<double, double>(4750e6,      5300e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand9, new Tuple<double, double>(5200e6,      6050e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand10, new Tuple<double, double>(5950e6,     6800e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand11, new Tuple<double, double>(6700e6,     7250e6)));
            freqRanges2.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand12, new Tuple<double, double>(7150e6,     7580e6)));

            // Setup Double VCO Sweep with RF Residual response at difference bands based on freqRanges
            AddFrequenciesAndSort(freqRanges2, sm_EconUWFftResidualsFreqHt);
            #endregion
        }

		#endregion

		#region Lite only variables and functions.

        /// <summary>
        /// Get current segment frequency array based on Moving 2nd LO.
        /// </summary>
        /// <param name="arg">Segment index, Moving2ndLOSelect.</param>
        /// <returns>Frequency array.</returns>
        protected override double[] GetCurrentSegmentFreqArrOfMoving2ndLO(int segIndex, Moving2ndLOSelectEnum arg)
        {
            double[] freqArr;
            ArrayList tempFreqList = new ArrayList();
            ArrayList LOSpurFreqList = GetLOSpurFreqList(segIndex);
            ArrayList RFResidualResponseFreqList = GetRFResidualResponseFreqList(segIndex);

            // Segments 0 to 3 use the wider Band0 move widths. In the combined mode, 1652.5 MHz is
            // dropped from the LO spurs, but not in the LO-only mode.
            if (segIndex == 0 || segIndex == 1 || segIndex == 2 || segIndex == 3)
            {
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                {
                    tempFreqList = FreqToFreqBandWidthOfMoving2ndLO(LOSpurFreqList, m_Move2ndLOWidth_InRBBand0LOSpur);
                }
                else if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                {
                    tempFreqList = FreqToFreqBandWidthOfMoving2ndLO(RFResidualResponseFreqList, m_Move2ndLOWidth_InRFBand0ResidualResp);
                }
                else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                {
                    // This removes the entry from the list returned by GetLOSpurFreqList itself
                    // and does not make a copy.
                    tempFreqList = LOSpurFreqList;
                    tempFreqList.Remove(1652500000d);
                    tempFreqList = FreqToFreqBandWidthOfMoving2ndLO(tempFreqList, m_Move2ndLOWidth_InRBBand0LOSpur);
                    tempFreqList.AddRange(FreqToFreqBandWidthOfMoving2ndLO(RFResidualResponseFreqList, m_Move2ndLOWidth_InRFBand0ResidualResp));
                    tempFreqList.Sort();
                }
            }
            else
            {
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                {
                    tempFreqList = FreqToFreqBandWidthOfMoving2ndLO(LOSpurFreqList, m_Move2ndLOWidth_InLOSpur);
                }
                // This branch is a separate if rather than an else-if. It can only be taken when
                // OnlyRemoveLOSpur was not selected, so the result is the same.
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                {
                    tempFreqList = FreqToFreqBandWidthOfMoving2ndLO(RFResidualResponseFreqList, m_Move2ndLOWidth_InRFResidualResp);
                }
                else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                {
                    tempFreqList = FreqToFreqBandWidthOfMoving2ndLO(LOSpurFreqList, m_Move2ndLOWidth_InLOSpur);
                    tempFreqList.AddRange(FreqToFreqBandWidthOfMoving2ndLO(RFResidualResponseFreqList, m_Move2ndLOWidth_InRFResidualResp));
                    tempFreqList.Sort();
                }
            }

            // A mode not handled above, including the default value, leaves an empty list, so the
            // result is an empty array and not null. ToArray throws if any element is not a
            // double.
            freqArr = tempFreqList.ToArray(typeof(double)) as double[];

            return freqArr;
        }
		
        /// <summary>
        /// Set cycleSlip value based on LOMode.
        /// </summary>
        /// <param name="loMode">Getting data from LOMode base on RBW.</param>
        /// <returns>cycleSlip correction value based on LOMode.</returns>
        protected override double GetCycleSlipFromLoMode(LOMode loMode)
        {   
            double cycleSlip;
            // Normal and Stop give a cycle slip of 1e-3. Both step modes give 1/30000, about
            // 3.33e-5. Any other mode throws, so a new LO mode needs an entry here.
            if (loMode == LOMode.Normal || (LOMode)LOMode2.Stop == loMode)
            {
                cycleSlip = 1.0e-3;
            }
            else if ((LOMode)LOMode2.StepFast == loMode || (LOMode)LOMode2.StepFast2 == loMode)
            {
                cycleSlip = 1.0 / 30000;
            }
            else
            {
                throw new Exception("Invalid LO Mode");
            }

            return cycleSlip;
        }

		#endregion

		#region "handler for table event"

		   /// <summary>
			/// Narrow band breaks table DataRowChanged handler.
			/// </summary>
			/// <param name="sender">DataRowChanged event handler for SynthBandBreaks Data Table DataRowChanged event handler.</param>
			/// <param name="e">DataRowChanged event args.</param>
			private void NarrowBandBreaksRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
			{
				// All three handlers pass false or true for the LO-frequency table and -1, and
				// they differ only in the target hashtable and the table name.
				// WideBandBreaksRowChanged is not subscribed in BindTables.
				BandBreaksRowChanged(VCOLiteBaseSynthesizer.sm_NarrowBandBreaksHt, e, "DoubleVCOLiteNarrowIFBandBreaks", false, -1);
			}

			/// <summary>
			/// wide band breaks table DataRowChanged handler.
			/// </summary>
			/// <param name="sender">DataRowChanged event handler for SynthBandBreaks Data Table DataRowChanged event handler.</param>
			/// <param name="e">DataRowChanged event args.</param>
			private void WideBandBreaksRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
			{
				BandBreaksRowChanged(VCOLiteBaseSynthesizer.sm_WideBandBreaksHt, e, "DoubleVCOLiteWideIFBandBreaks", false, -1);
			}

			/// <summary>
			/// LO band breaks table DataRowChanged handler.
			/// </summary>
			/// <param name="sender">DataRowChanged event handler for SynthBandBreakSLOFreq Data Table DataRowChanged event handler.</param>
			/// <param name="e">DataRowChanged event args.</param>
			private void LOBandBreaksRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
			{
				BandBreaksRowChanged(VCOLiteBaseSynthesizer.sm_LOBandBreaksHt, e, "DoubleVCOLiteSynthBandBreaksLOFreq", true, -1);
			}
		#endregion "handler for table event"
	}
}

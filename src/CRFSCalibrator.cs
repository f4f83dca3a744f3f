/*
 * Turns a requested source step (frequency, amplitude, RF path, ALC and IQ options) into a
 * CRFSCalibrationResult holding attenuator latches, ALC DAC codes and IQ gain settings, by reading
 * and interpolating calibration tables kept in memory as flat arrays. Bind hooks a change handler
 * onto each source cal file and fetches the EEPROM and switchbox helpers. Init compares the
 * installed source header with the stored one, copies flash cal data into the align data set when
 * they differ or the checksum changed, and then loads every table through AlignDataLoaded.
 * GetCalibrationResult computes results on demand and keeps them in a Hashtable cache keyed by
 * CRFSCalibrationResultKey. In-range table edits seen by the handlers, full reloads and switchbox
 * temperature updates clear that cache so that results built from old table values are not
 * returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.CRFSPlay;
using Agilent.SAPhysics.HWControl;
using Agilent.SAPhysics.RFIO8_Service;
using HadsLoggerNET;


namespace HADS
{
  /// <summary>
  /// Two-dimensional tables here are flat row-major arrays with m_NumFreqCalPoints entries per row:
  /// the column is the frequency index and the row is a power or attenuation step. Element (row r,
  /// column c) is therefore at r * m_NumFreqCalPoints + c.
  /// </summary>
  public class CRFSCalibrator : LogicalMeasHW
  {
    #region  Class CRFSCalibrator
    /// <summary>
    /// When an insert takes the cache above MaxCacheSize entries, AddToCache removes CacheFlushSize
    /// of them in one pass, so the size falls back to 9801 and does not shrink again until it
    /// passes 10000.
    /// </summary>
    const int MaxCacheSize = 10000;
    const int CacheFlushSize = 200;
    /// <summary>
    /// Filled from Src_Abus_Correction, or from LoadDefaults with the two values 1.0 and 0.0, and
    /// updated in place by its change handler.
    /// </summary>
    public double [] Abus_Correction ; //!CrfsMonolith,!CrfsSPlusLowPSupport
    /// <summary>
    /// Maps CRFSCalibrationResultKey to CRFSCalibrationResult and matches entries by the key type's
    /// own equality. Each entry's LastAccess is set when it is inserted and again on every cache
    /// hit in GetCalibrationResult.
    /// </summary>
    private Hashtable m_CalCache;
    /// <summary>
    /// Values of Src_Frequency_Index in ascending key order, passed to CRFSCalIndexing to turn a
    /// frequency in kHz into a fractional column index.
    /// </summary>
    private int [] m_Frequency_Index ;
    /// <summary>
    /// Taken from the length of the frequency index table only. It is the row length for every
    /// two-dimensional lookup, so the other tables must be laid out with this many columns.
    /// </summary>
    private int m_NumFreqCalPoints ;
    /// <summary>
    /// Two-dimensional: the row is the ALC lookup power in dB above m_Ref_Dac_Base, the column is
    /// the frequency index, and the result is bilinearly interpolated.
    /// </summary>
    private int [] m_Ref_Dac;
    /// <summary>
    /// Scalar in dB. It is multiplied by 1000 and subtracted from the requested ALC lookup power
    /// before the Ref DAC, AT3 and AT12 tables are indexed.
    /// </summary>
    private int m_Ref_Dac_Base ;
    /// <summary>
    /// The three AT3 and the three AT12 tables come in normal, low-noise and open-loop variants.
    /// GetCalibrationResult checks open loop first, so open loop wins when both flags are set.
    /// </summary>
    private int [] m_AT3_Atten;
    private int [] m_AT3_Atten_LNM;
    private int [] m_AT3_Atten_Open_Loop;
    private int [] m_AT12_Tops_Atten;
    private int [] m_AT12_Tops_Atten_LNM;
    private int [] m_AT12_Tops_Atten_Open_Loop;
    private int [] m_Log_Offset_Dac;
    /// <summary>
    /// The closed-loop and open-loop variants of the Mod bias and Mod offset tables are picked by
    /// the ALCOpenLoop flag of the request.
    /// </summary>
    private int [] m_Mod_Bias_Dac;
    private int [] m_Mod_Bias_Dac_Open_Loop;
    private int [] m_Mod_Offset_Nominal;
    private int [] m_Mod_Offset_Nominal_Open_Loop;
    private int [] m_Mod_Offset_Scale;
    private int [] m_BulkR_Dac;
    private int [] m_Detector_Offset_Dac;
    /// <summary>
    /// Rows are attenuation steps (0 for -1, otherwise attenuation / 2 + 1) and columns are the
    /// frequency index; values are corrections in mdB.
    /// </summary>
    private int [] m_Atten_Flatness;
    /// <summary>
    /// Latch words, used only when the target attenuation is -2. The row is the rounded power in dB
    /// above m_Atten_Base, capped at 169, and the column is the floor of the frequency index.
    /// </summary>
    private int [] m_Atten_Latch;
    /// <summary>
    /// Scalar in dBm. It is the lowest row of the latch table, and GetMinPower reports it.
    /// </summary>
    private int m_Atten_Base ;
    /// <summary>
    /// Per-path flatness and match tables. The RF path switch in GetCalibrationResult copies one of
    /// them into m_System_Flatness and m_Match_Adjust.
    /// </summary>
    private int [] m_SrcInstr_System_Flatness_RFO;
    private int [] m_SrcInstr_System_Flatness_RFIO1 ;
    private int [] m_SrcInstr_System_Flatness_RFIO2 ;
    /// <summary>
    /// Holds a reference to one of the three path flatness arrays, not a copy. Paths not named in
    /// the switch reuse whichever array the last request selected, and AlignDataLoaded resets it to
    /// the RFO table.
    /// </summary>
    private int [] m_System_Flatness ;
    /// <summary>
    /// Holds a reference to one of the match adjust arrays in the same way as m_System_Flatness. It
    /// is read with its row capped at 9.
    /// </summary>
    private int [] m_Match_Adjust ;
    private int [] m_SrcInstr_Match_Adjust_RFO;
    private int [] m_SrcInstr_Match_Adjust_RFIO1;
    private int [] m_SrcInstr_Match_Adjust_RFIO2;
    /// <summary>
    /// Indexed by the same attenuation row and frequency column as m_Atten_Flatness; the value goes
    /// straight into ALCTempCompDac.
    /// </summary>
    private int [] m_Temp_Comp_Dac;
    /// <summary>
    /// Correction in mdB that is subtracted from the latch power only when low noise mode is set
    /// and the latch is chosen from the table.
    /// </summary>
    private int [] m_Low_Noise_Delta ;
    /// <summary>
    /// Threshold in dBm per IQ frequency point. It is read at the truncated IQ index, with no
    /// interpolation, to decide whether the RMS target is scaled up.
    /// </summary>
    private double [] m_IQ_Boost ;
    /// <summary>
    /// Entries 1 and 2 are thresholds in kHz that select ALCDetBW 2 and 3. The array needs at least
    /// three entries, or the lookup throws inside the calculation's try block.
    /// </summary>
    private int [] m_DetBw_Freq;
    /// <summary>
    /// Frequency table for the IQ arrays below. It is kept separate from m_Frequency_Index, so the
    /// IQ tables can use a different grid.
    /// </summary>
    private int [] m_IQ_Frequency_Index ;
    private int [] m_IQ_VBLO ;
    private int [] m_IQ_Prelevel_Ref ;
    private int [] m_IQ_Quad ;
    private double [] m_IQ_Gain_Imb ;
    private int [] m_IQ_I_Offset ;
    private int [] m_IQ_Q_Offset ;
    private double [] m_IQ_RF_RMS_Target ;
    /// <summary>
    /// The field initializer gives a usable instance before Bind runs; Bind replaces it with the
    /// one registered in the hardware manager.
    /// </summary>
    private CRFSEepromAccess m_crfsEepromAccess = new CRFSEepromAccess(); //!CrfsMonolith,!CrfsSPlusLowPSupport
    private RFIO8Compensator m_rfio8Compensator = new RFIO8Compensator(); //!CrfsMonolith,!CrfsSPlusLowPSupport
    /// <summary>
    /// Upper and lower clamps for the IQ gain DAC magnitude. No cal file feeds these two values;
    /// they are set only in LoadDefaults.
    /// </summary>
    private double m_IQGainDACMaxRange;
    private double m_IQGainCrossover;
    /// <summary>
    /// Loaded from single-entry cal files. The first one divides both the RMS cap and the DAC
    /// magnitude, and also caps the Feldspar gain.
    /// </summary>
    private double m_IQGainFeldsparMaxRange;   // RangeRestore
    private double m_IQSpitfireFullScale;
    HardwareManager m_HardwareManager;
    /// <summary>
    /// Set true only after AlignDataLoaded has read every table without error. Init loads the
    /// tables only while this is false.
    /// </summary>
    private bool m_alignDataLoaded;

    /// <summary>
    /// Waveform state saved from the last Normal or IQElementsStaticState request so that
    /// Retain_Drivelevel_Part1 can put it back. An empty ID marks CW mode and turns off the stored
    /// platform RMS path.
    /// </summary>
    private string m_CurrentWaveformID;
    private double m_CurrentIQRMS;
    private double m_CurrentIQRuntimeScaling;


    /// <summary>
    /// LoadDefaults runs first, so every table array is non-null with one element before Bind or
    /// any change handler can touch it.
    /// </summary>
    public CRFSCalibrator()
    {
      m_alignDataLoaded = false;
      LoadDefaults();
      bh =  StatusReporter.Instance;
      m_CalCache = new Hashtable();
      m_CurrentWaveformID = "";
    }
    /// <summary>
    /// Each cal file that exists as the expected type gets its change handler. A missing file, or
    /// one of another type, is skipped without notice, and its array keeps whatever was last loaded
    /// into it.
    /// </summary>
    public override void Bind(HardwareManager hwMgr)
    {
      m_HardwareManager = hwMgr;

      IntegerCalFile intFile;

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Frequency_Index") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Frequency_IndexRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Ref_Dac") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Ref_DacRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Ref_Dac_Base") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Ref_Dac_BaseRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_AT3_Atten") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_AT3_AttenRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_AT3_Atten_LNM") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_AT3_Atten_LNMRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_AT3_Atten_Open_Loop") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_AT3_Atten_Open_LoopRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_AT12_Tops_Atten") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_AT12_Tops_AttenRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_AT12_Tops_Atten_LNM") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_AT12_Tops_Atten_LNMRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_AT12_Tops_Atten_Open_Loop") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_AT12_Tops_Atten_Open_LoopRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Log_Offset_Dac") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Log_Offset_DacRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Mod_Bias_Dac") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Mod_Bias_DacRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Mod_Bias_Dac_Open_Loop") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Mod_Bias_Dac_Open_LoopRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Mod_Offset_Nominal") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Mod_Offset_NominalRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Mod_Offset_Nominal_Open_Loop") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Mod_Offset_Nominal_Open_LoopRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Mod_Offset_Scale") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Mod_Offset_ScaleRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_BulkR_Dac") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_BulkR_DacRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Detector_Offset_Dac") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Detector_Offset_DacRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Atten_Flatness") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Atten_FlatnessRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Atten_Latch") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Atten_LatchRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Atten_Base") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Atten_BaseRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_System_Flatness_RFO") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(SrcInstr_System_Flatness_RFORowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_System_Flatness_RFIO1") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(SrcInstr_System_Flatness_RFIO1RowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_System_Flatness_RFIO2") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(SrcInstr_System_Flatness_RFIO2RowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_Match_Adjust_RFO") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(SrcInstr_Match_Adjust_RFORowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_Match_Adjust_RFIO1") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(SrcInstr_Match_Adjust_RFIO1RowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_Match_Adjust_RFIO2") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(SrcInstr_Match_Adjust_RFIO2RowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Temp_Comp_Dac") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Temp_Comp_DacRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_Low_Noise_Delta") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_Low_Noise_DeltaRowChanged);

      // Double-valued tables and the two scalar IQ ranges are BasicCalFile instances, and their
      // handlers take CalFileChangedEventArgs instead of the integer variant.
      BasicCalFile bascFile;
      bascFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Boost") as BasicCalFile;
      if (bascFile != null)
        bascFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Src_IQ_BoostRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_DetBw_Freq") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_DetBw_FreqRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Frequency_Index") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_IQ_Frequency_IndexRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_VBLO") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_IQ_VBLORowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Quad") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_IQ_QuadRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Prelevel_Ref") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_IQ_Prelevel_RefRowChanged);

      bascFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Gain_Imb") as BasicCalFile;
      if (bascFile != null)
        bascFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Src_IQ_Gain_ImbRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_I_Offset") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_IQ_I_OffsetRowChanged);

      intFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Q_Offset") as IntegerCalFile;
      if (intFile != null)
        intFile.ItemChanged += new IntegerCalFile.ItemChangedEventHandler(Src_IQ_Q_OffsetRowChanged);

      bascFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_RF_RMS_Target") as BasicCalFile;
      if (bascFile != null)
        bascFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Src_IQ_RF_RMS_TargetRowChanged);

      bascFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Gain_Feldspar_Max_Range") as BasicCalFile;
      if (bascFile != null)
        bascFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Src_IQ_Gain_Feldspar_Max_RangeRowChanged);

      bascFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Spitfire_Full_Scale") as BasicCalFile;
      if (bascFile != null)
        bascFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Src_IQ_Spitfire_Full_ScaleRowChanged);

      bascFile = AlignDataFactory.Instance.GetCalFile("Src_Abus_Correction") as BasicCalFile;
      if (bascFile != null)
        bascFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Src_Abus_CorrectionRowChanged);

      // A direct cast, which throws if the registered hardware is of another type. The compensator
      // uses as, so it can become null, and GetExternalSwitchboxTxResultAndLossmdB and
      // SetExternalSwitchboxTempCorOn check for that.
      m_crfsEepromAccess =  (CRFSEepromAccess)hwMgr.GetHardware("CRFSEepromAccess"); //!CrfsMonolith,!CrfsSPlusLowPSupport
      m_rfio8Compensator =  hwMgr.GetHardware("RFIO8Compensator") as RFIO8Compensator; //!CrfsMonolith,!CrfsSPlusLowPSupport
    }

    /// <summary>
    /// Refreshes only the switchbox compensator reference. The cal file subscriptions and the
    /// EEPROM helper from Bind stay as they are, and the method always returns false.
    /// </summary>
    public override bool ReBind(HardwareManager hwMgr)
    {
	  m_rfio8Compensator =  hwMgr.GetHardware("RFIO8Compensator") as RFIO8Compensator; //!CrfsMonolith,!CrfsSPlusLowPSupport
	  return false;
    }

    /// <summary>
    /// Must follow Bind, because it uses the EEPROM helper and the cal files are expected to be
    /// registered. It is the first place the real tables are loaded.
    /// </summary>
    public override void Init()
    {
      // An empty string means no EEPROM header matched the hardware ID prefix. In that case
      // nothing is loaded and the tables keep their defaults until
      // ReloadSourceCalibrationDatafromDatabase runs.
      string installedSourceHeader = ReadSourceHeader();
      if (!installedSourceHeader.Equals(""))
      {
        bool matchHeader = CalDataSourceHeaderEqual(installedSourceHeader);
        bool checksumChange = m_crfsEepromAccess.CalDataChecksumChanged(); //!CrfsMonolith,!CrfsSPlusLowPSupport

        // Flash data is copied only when the stored header differs from the installed one or the
        // EEPROM checksum changed; otherwise the align data already on disk is used.
        if (!matchHeader || checksumChange) //!CrfsMonolith,!CrfsSPlusLowPSupport
        {
          try
          {
            m_crfsEepromAccess.GetCalDataFromFlashToAlignDataSet(); //!CrfsMonolith,!CrfsSPlusLowPSupport
          }
          catch (Exception ex)
          {
            // A flash read failure is reported but not rethrown, so the new header and the current
            // table contents are still written to disk afterwards.
            HadsErrorBuilder.Instance.
              insertConstructionReport(ReportEnumType.EEPROMFAIL, "CRFSEepromAccess exception:" + ex.Message);
            PhysicsTrace.Trace(TraceEventType.Information, 
               string.Format("crfsEepromAccess: %s, use default calibration data", ex.Message));
          }
          WriteSourceHeaderToDataSet(installedSourceHeader);
          AlignDataFactory.Instance.writeAllTablesToDisk();
        }

        // AlignDataLoaded restores the defaults and then throws if any table cannot be read, so a
        // load failure propagates out of Init.
        if (!m_alignDataLoaded)
        {
          AlignDataLoaded(this, new EventArgs());
        }
      }
    }

    /// <summary>
    /// The cache is cleared first. Every cal file whose name starts with Src, which also matches
    /// the SrcInstr_ tables, is refreshed and notified, and then all arrays are reread whatever
    /// m_alignDataLoaded says.
    /// </summary>
    public void ReloadSourceCalibrationDatafromDatabase()
    {
      ClearCache();

      AlignDataFactory factory = AlignDataFactory.Instance;
      List<string> fileNameList = factory.GetCalFileNames();

      for (int i = 0; i < fileNameList.Count; i++)
      {
        if (fileNameList[i].StartsWith("Src"))
        {
          factory.GetCalFile(fileNameList[i]).Refresh();
          factory.GetCalFile(fileNameList[i]).DoNotify();
        }
      }
      AlignDataLoaded(this, new EventArgs());
    }

    /// <summary>
    /// Returns a cached result when the request's key matches one; otherwise it computes and caches
    /// a new one. It also writes ActualOpStageAttenuation back into requestedState, and its
    /// waveform switch writes ID, RMS and runtime scaling into the requested step. Any exception
    /// inside the calculation is reported as CALIFAIL, and the partly filled result is returned
    /// without IsValid being set here and without being cached.
    /// </summary>
    public CRFSCalibrationResult GetCalibrationResult(CWSourceSegmentInfo requestedState)
    {
      // If the calibrator is in waveform mode or IQElements mode then we need to let the calibrator know
      // about the waveform's rms and runtime scaling.  The actual rumtime_scaling and rms_scaling in 
      // RF_PATH if not zero override the API Request.  This remedies backwards compatibility
      // problems with older analyzers, and the RF_PATH information is more reliable.

      TimeStepData currentData = requestedState.RequestedSourceStep;
      // Waveform types not listed here leave both the saved waveform state and the requested step
      // unchanged.
      switch (currentData.WaveformType)
      {
        case CRFSWaveformType.Normal:
        case CRFSWaveformType.IQElementsStaticState:
          {
            // Need to save this information in case we go to continuous wave mode.
            m_CurrentWaveformID = currentData.ID;
            m_CurrentIQRMS = currentData.RMS;
            m_CurrentIQRuntimeScaling = currentData.RuntimeScaling;
            break;
          }
        case CRFSWaveformType.ContinuousWaveMode:
          {
            // We just set these to illegal values to symbolize that we are not in waveform mode
            m_CurrentWaveformID = "";
            currentData.ID = "";
            // With the ID cleared and no bypass, the platform RMS block below is skipped, so
            // iqDacRms and iqRuntimeScaling stay at 1.0 for a CW request.
            m_CurrentIQRMS = 1.0;
            currentData.RMS = 1.0;

            // If we are bypassing the externally configured platform RMS 
            // read from source for ALC/others then preserve the platform
            // RMS value passed down by application. Use the runtime scaling
            // stored with the platform RMS value.
            if (requestedState.BypassStoredPlatformRms)
            {
              // The application's own runtime scaling is kept in m_CurrentIQRuntimeScaling, so a
              // later Retain_Drivelevel_Part1 restores it together with the cleared ID and the 1.0
              // RMS.
              m_CurrentIQRuntimeScaling = requestedState.RequestedSourceStep.RuntimeScaling;
            }
            else
            {
              m_CurrentIQRuntimeScaling = 100.0;
              currentData.RuntimeScaling = 100.0;
            }

            break;
          }
        case CRFSWaveformType.Retain_Drivelevel_Part1:
          {
            // Puts back the state saved by the last waveform or CW request, so the key and the RMS
            // path below see those values instead of what the caller sent.
            currentData.ID = m_CurrentWaveformID;
            currentData.RMS = m_CurrentIQRMS;
            currentData.RuntimeScaling = m_CurrentIQRuntimeScaling;
            break;
          }
      }


      // The key is built after the switch has written the waveform fields of the requested step.
      CRFSCalibrationResultKey key = new CRFSCalibrationResultKey(requestedState);
      CRFSCalibrationResult calResult = (CRFSCalibrationResult)m_CalCache[key];
      if (calResult != null)
      {
        // Need to update this whether we are in waveform mode or not because of this
        // sequence of events ContinuousWave -> Waveform -> Continuous Wave for the same user amplitude
        // In that case, GetCalibrationResult would return the old cached result and send the old 
        // m_currentState.ActualOpStageAttenuation to the source again.
        requestedState.ActualOpStageAttenuation = calResult.ActualOpStageAttenuation;
        // A cache hit refreshes LastAccess and skips the whole calculation, including the trace
        // output and the switchbox query.
        calResult.LastAccess = DateTime.Now;
        return calResult;
      }

      try
      {
        calResult = new CRFSCalibrationResult();

        double freq = requestedState.RequestedSourceStep.Frequency;
        // The frequency in Hz is floored to whole kHz; for example 1,500,000,700 Hz gives
        // 1,500,000 kHz. The same truncation is used for the 375e3 kHz TOPS threshold below.
        int freqkHz = (int)Math.Floor(freq / 1e3);
        bool alcOpenLoop = requestedState.ALCOpenLoop;
        bool lowNoiseMode = requestedState.LowNoiseMode;

        PhysicsTrace.Trace(TraceEventType.Information, "**CRFSCalibrator Generating Cal**");

        // Only look at the platform rms and runtime scaling if the path is an arb file and we are not bypassing.
        double iqDacRms = 1.0;
        float iqRuntimeScaling = 1.0f;

        if (!m_CurrentWaveformID.Equals("") || requestedState.BypassStoredPlatformRms)
        {
          // With bypass, PlatformRms from the request is used; otherwise the RMS stored with the
          // waveform step is used. A value of zero or less leaves iqDacRms at 1.0.
          if (requestedState.BypassStoredPlatformRms)
          {
            if (requestedState.PlatformRms > 0)
            {
              iqDacRms = requestedState.PlatformRms;
            }
          }
          else
          {
            if (currentData.RMS > 0)
            {
              iqDacRms = currentData.RMS;
            }
          }

          // Scaling arrives as a percent, and only values in (0, 100] are taken: 80 becomes 0.8,
          // while 0 or 150 leave the factor at 1.0.
          if ((currentData.RuntimeScaling > 0.0f) && (currentData.RuntimeScaling <= 100))
          {
            iqRuntimeScaling = (float)currentData.RuntimeScaling * 0.01f;  // convert from percent to linear
          }
        }

        // If assigning member variables, use setter to properly set requestedState.ActualOpStageAttenuation
        calResult.Frequency = freq;
        calResult.UserAmplitude = requestedState.RequestedSourceStep.Amplitude;
        calResult.LowNoiseMode = lowNoiseMode;
        calResult.AlcOpenLoop = alcOpenLoop;
        calResult.IQDacRms = iqDacRms;
        calResult.iqRuntimeScaling = iqRuntimeScaling;

        // Also fills the result's external switch fields. It returns the switchbox loss in mdB, or
        // 0 when no switchbox is used or the compensator is missing.
        int totalExternalLosses = GetExternalSwitchboxTxResultAndLossmdB(calResult, requestedState);

        double compensatedAmplitude = 0;
        // Adds the loss to the user amplitude and clips the sum. For example, 8 dBm with 2500 mdB
        // of loss gives 10.5 dBm, which is clipped to 9 dBm except on the two RFO paths, where the
        // cap is 24 dBm.
        GetLimitedAmplitude(requestedState, totalExternalLosses, ref compensatedAmplitude);
        calResult.CompensatedAmplitude = compensatedAmplitude;

        PhysicsTrace.Trace(TraceEventType.Information,
                 String.Format("Input data: freq:%d khz, amplitude:%lf, compensated amplitude %f", freqkHz,
                                     calResult.UserAmplitude, compensatedAmplitude));

        PhysicsTrace.Trace(TraceEventType.Information,
           String.Format("Input Data:isAlcOpenLoop:%d isLowNoiseMode:%d iqDacRms:%lf iqRuntimeScaling:%f",
                                     alcOpenLoop ? 1 : 0, lowNoiseMode ? 1 : 0, iqDacRms, iqRuntimeScaling));

        // calculate target frequency index
        float targetIndex = FreqIndexFromTargetFrequency(freqkHz);

        //
        // ALC loop settings - indexed by target freq only
        //
        // ALCModOffsetDac and ALCModBiasDac uses different tables for open and closed loop.
        calResult.ALCModOffsetDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex,
                                                 alcOpenLoop ? m_Mod_Offset_Nominal_Open_Loop : m_Mod_Offset_Nominal);
        calResult.ALCModBiasDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex,
                                                 alcOpenLoop ? m_Mod_Bias_Dac_Open_Loop : m_Mod_Bias_Dac);

        calResult.ALCLogOffsetDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, m_Log_Offset_Dac);
        calResult.ALCBulkRefDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, m_BulkR_Dac);
        calResult.ALCDetOffsetDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, m_Detector_Offset_Dac);

        // Thresholds are compared from the highest down. With thresholds of 1,000,000 and
        // 3,000,000 kHz, a frequency of 2,000,000 kHz gets bandwidth 2 and 500 kHz gets 1.
        if (freqkHz >= m_DetBw_Freq[2])
          calResult.ALCDetBW = 3;
        else if (freqkHz >= m_DetBw_Freq[1])
          calResult.ALCDetBW = 2;
        else
          calResult.ALCDetBW = 1;

        PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator targetIndex = %f", targetIndex));
        PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator ALCLogOffsetDac = %d", calResult.ALCLogOffsetDac));
        PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator ALCModBiasDac = %d", calResult.ALCModBiasDac));
        PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator ALCModOffsetDac = %d", calResult.ALCModOffsetDac));
        PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator ALCBulkRefDac = %d", calResult.ALCBulkRefDac));
        PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator ALCDetOffsetDac = %d", calResult.ALCDetOffsetDac));
        PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator ALCDetBW = %d", calResult.ALCDetBW));

        // Only the two RFO paths and the two named RFIO paths switch tables. Other paths,
        // including ExternalSource, keep the arrays chosen by the previous request.
        switch (requestedState.RFPath)
        {
          case CRFSourceRFIO.RFOVar:
          case CRFSourceRFIO.RFO1VarContPaus:
            m_System_Flatness = m_SrcInstr_System_Flatness_RFO; //!CrfsMonolith,!CrfsSPlusLowPSupport
            m_Match_Adjust = m_SrcInstr_Match_Adjust_RFO; //!CrfsMonolith,!CrfsSPlusLowPSupport
            break;
          case CRFSourceRFIO.RFIO2VarWide:
            m_System_Flatness = m_SrcInstr_System_Flatness_RFIO1; //!CrfsMonolith,!CrfsSPlusLowPSupport
            m_Match_Adjust = m_SrcInstr_Match_Adjust_RFIO1; //!CrfsMonolith,!CrfsSPlusLowPSupport
            break;
          case CRFSourceRFIO.RFIO1VarNarr:
            m_System_Flatness = m_SrcInstr_System_Flatness_RFIO2; //!CrfsMonolith,!CrfsSPlusLowPSupport
            m_Match_Adjust = m_SrcInstr_Match_Adjust_RFIO2; //!CrfsMonolith,!CrfsSPlusLowPSupport
            break;
        }

        int systemFlatnessCorrmdB = 0;
        if (requestedState.RFPath != CRFSourceRFIO.ExternalSource) // don't compensate flatness for an external source
        {
          //!CrfsMonolith,!CrfsSPlusLowPSupport
          systemFlatnessCorrmdB = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, m_System_Flatness);
        }
        PhysicsTrace.Trace(TraceEventType.Information,
                                String.Format("CRFSCalibrator systemFlatnessCorrmdB = %d", systemFlatnessCorrmdB));

        // Calculate op stage attenuator
        int targetOpStageAttenuation = requestedState.TargetOpStageAttenuation;
        // -2 asks for the latch to be looked up from m_Atten_Latch by power and frequency instead
        // of being derived from a given attenuation. In that mode the retry below is not allowed.
        bool alcLatch = (targetOpStageAttenuation == -2);

        int requestedALCLookupPower = 0;

        // Choose fewest number of loop iterations (i.e. 2) to try and get requested power
        for (int loopIter = 0; loopIter < 2; loopIter++)
        {
          // Select output attenuator step
          if (alcLatch == false)
          {
            // An explicit attenuation maps through the fixed lookup table. A negative value
            // returns a word with bit 0 clear, but targetOpStageAttenuation itself is not changed
            // here, so -1 reaches the flatness step as it is.
            calResult.OutputAttenuator = LatchSettingFromOutputAttenuation(targetOpStageAttenuation);
          }
          else
          {
            int lowNoiseOffset = 0;
            if (lowNoiseMode == true)
            {
              lowNoiseOffset = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, m_Low_Noise_Delta);
            }
            PhysicsTrace.Trace(TraceEventType.Information,
                 String.Format("CRFSCalibrator lowNoiseOffset = %d mdB", lowNoiseOffset));

            int targetAttenFreq = (int)Math.Floor(targetIndex);

            // Example: 12.3 dBm with +500 mdB of flatness and no low-noise offset is 12.8, which
            // rounds to 13; with m_Atten_Base at -120 the row is 133. Only an upper cap of 169 is
            // applied.
            int targetAttenPower = (int)Math.Min(Math.Round(compensatedAmplitude + systemFlatnessCorrmdB / 1000.0
                                                            - lowNoiseOffset / 1000.0,
                    MidpointRounding.AwayFromZero) - m_Atten_Base, 169);

            PhysicsTrace.Trace(TraceEventType.Information,
                                    String.Format("CRFSCalibrator targetAttenFreq = %d", targetAttenFreq));
            PhysicsTrace.Trace(TraceEventType.Information,
                                  String.Format("CRFSCalibrator targetAttenPower = %d", targetAttenPower));

            // Element (row targetAttenPower, column targetAttenFreq) of the flat latch table. With
            // the one-entry defaults, only row 0 and column 0 fit.
            calResult.OutputAttenuator = m_Atten_Latch[targetAttenPower * m_NumFreqCalPoints + targetAttenFreq];

            // Converts the chosen latch back to dB, so that the flatness, temperature compensation
            // and lookup power steps use the attenuation the latch actually gives.
            targetOpStageAttenuation = OutputAttenuationFromLatchSetting(calResult.OutputAttenuator);
          }
          PhysicsTrace.Trace(TraceEventType.Information,
                                  String.Format("CRFSCalibrator OutputAttenuator = %d", calResult.OutputAttenuator));

          // Set actual op stage atten, need to do it again here in case targetOpStageAttenuation is altered by the previous else
          requestedState.ActualOpStageAttenuation = targetOpStageAttenuation;
          calResult.ActualOpStageAttenuation = requestedState.ActualOpStageAttenuation;

          int nominalAttenuation = targetOpStageAttenuation;
          PhysicsTrace.Trace(TraceEventType.Information,
                                  String.Format("CRFSCalibrator nominalAttenuation = %d", nominalAttenuation));

          int attenFlatnessIndex;
          // -1 uses flatness row 0 and adds nothing to the lookup power. Otherwise the row is
          // attenuation / 2 + 1 with integer division, so 14 dB uses row 8 and 15 dB also uses row
          // 8.
          if (nominalAttenuation == -1)
          {
            attenFlatnessIndex = 0;
            nominalAttenuation = 0;
          }
          else
          {
            attenFlatnessIndex = (nominalAttenuation / 2) + 1;
          }

          PhysicsTrace.Trace(TraceEventType.Information,
            String.Format("CRFSCalibrator attenFlatnessIndex = %d", attenFlatnessIndex));

          //!CrfsMonolith,!CrfsSPlusLowPSupport
          int attenFlatnessCorrmdB = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, attenFlatnessIndex, m_NumFreqCalPoints,
                                             m_Atten_Flatness);
          PhysicsTrace.Trace(TraceEventType.Information,
            String.Format("CRFSCalibrator attenFlatnessCorrmdB = %d", attenFlatnessCorrmdB));
          //!CrfsMonolith,!CrfsSPlusLowPSupport
          calResult.ALCTempCompDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, attenFlatnessIndex,
                                               m_NumFreqCalPoints, m_Temp_Comp_Dac);
          PhysicsTrace.Trace(TraceEventType.Information,
                                  String.Format("CRFSCalibrator ALCTempCompDac = %d", calResult.ALCTempCompDac));

          // The match table is read with at most row 9, so every attenuation of 16 dB or more uses
          // the same match row.
          int attenFlatnessCorrindex = Math.Min(attenFlatnessIndex, 9);

          int matchAdjustCorrmdB = 0;
          if (requestedState.RFPath != CRFSourceRFIO.ExternalSource) // don't compensate RF match for an external source
          {
            //!CrfsMonolith,!CrfsSPlusLowPSupport
            matchAdjustCorrmdB = TwoDimensionInterpolate(targetIndex, attenFlatnessCorrindex, m_NumFreqCalPoints, m_Match_Adjust); // !CrfsMonolith,!CrfsSPlusLowPSupport
          }
          PhysicsTrace.Trace(TraceEventType.Information,
                                 String.Format("CRFSCalibrator matchAdjustCorrmdB = %d", matchAdjustCorrmdB));

          // Calculate requested ALC lookup power
          // Every 1mdBm, DAC changes by 4 .. lookup table has 1dBm resolution
          // and spans 4000 * 30 = 120000 mdBm
          requestedALCLookupPower = ((int)(compensatedAmplitude * 1000) + (nominalAttenuation * 1000)
                               + attenFlatnessCorrmdB + systemFlatnessCorrmdB + matchAdjustCorrmdB);

          PhysicsTrace.Trace(TraceEventType.Information,
                                 String.Format("CRFSCalibrator Requested ALCLookupPower = %d", requestedALCLookupPower));

          const int maxLookupPower = 30000;

          // At most 30000 mdB is accepted; that limit is applied before m_Ref_Dac_Base is
          // subtracted.
          if (requestedALCLookupPower <= maxLookupPower)
          {
            break;  // exit out of the for loop
          }

          // Only an explicit attenuation gets one retry. A latch-mode request, or a second
          // failure, throws, and the outer catch turns that into a CALIFAIL report.
          if ((loopIter == 0) && (alcLatch == false))
          {
            // Solves for the attenuation that brings the power just under the limit, less 6 dB of
            // margin. Example: 9 dBm with 500 mdB of corrections gives (30000 - 9500) / 1000 - 6 =
            // 20 - 6 = 14 dB. The second pass then rereads the corrections for the new row.
            targetOpStageAttenuation = ((maxLookupPower - ((int)(compensatedAmplitude * 1000)
                                       + (attenFlatnessCorrmdB
                                        + systemFlatnessCorrmdB
                                        + matchAdjustCorrmdB)))
                                       / 1000) - 6;

            if (targetOpStageAttenuation < 0)
              targetOpStageAttenuation = 0;
          }
          else
          {
            // Caught by the catch at the end of this method, so callers get the partly filled
            // result rather than an exception.
            throw new Exception("CRFSCalibrator::Calculate: unable to support attenuation value");
          }
        }

        PhysicsTrace.Trace(TraceEventType.Information,
           String.Format("CRFSCalibrator Requested ALCLookupPower = %d", requestedALCLookupPower));
        // From here the power is relative to the Ref DAC base row; for example 15600 mdB with a
        // base of -10 dB becomes 25600.
        requestedALCLookupPower -= m_Ref_Dac_Base * 1000;

        // Determine 2D cal tables indices to use based on requested ALCLookupPower
        float ALCLookupIndex = (float)requestedALCLookupPower / 1000;
        // The fraction is counted in quarter-dB steps and rounded away from zero: 25.6 gives 0.6 /
        // 0.25 = 2.4, so 2; 25.9 gives 3.6, so 4. The range is 0 to 4.
        double tmpIndex = ((double)ALCLookupIndex - Math.Floor(ALCLookupIndex)) / 0.25;
        int at3DeltaIndex = (int)(Math.Round(tmpIndex, MidpointRounding.AwayFromZero));

        PhysicsTrace.Trace(TraceEventType.Information,
                           String.Format("CRFSCalibrator ALCLookupIndex = %f", ALCLookupIndex));
        PhysicsTrace.Trace(TraceEventType.Information,
            String.Format("CRFSCalibrator at3DeltaIndex = %d", at3DeltaIndex));

        // ALCLookupIndex is the row here. The interpolation needs it to be non-negative, and its
        // ceiling must still be a row inside m_Ref_Dac.
        calResult.ALCRefDac = TwoDimensionInterpolate(targetIndex, ALCLookupIndex, m_NumFreqCalPoints, m_Ref_Dac);

        PhysicsTrace.Trace(TraceEventType.Information,
           String.Format("CRFSCalibrator ALCRefDac = %d", calResult.ALCRefDac));

        int[] AT3_Atten;
        int[] AT12_Tops_Atten;
        // AT3_Atten & AT12_Tops_Atten in cal table
        if (alcOpenLoop)
        {
          AT3_Atten = m_AT3_Atten_Open_Loop;
          AT12_Tops_Atten = m_AT12_Tops_Atten_Open_Loop;
        }
        else if (lowNoiseMode)
        {
          AT3_Atten = m_AT3_Atten_LNM;
          AT12_Tops_Atten = m_AT12_Tops_Atten_LNM;
        }
        else //"normal lakeside" mode
        {
          AT3_Atten = m_AT3_Atten;
          AT12_Tops_Atten = m_AT12_Tops_Atten;
        }

        if ((null == AT3_Atten) || (null == AT12_Tops_Atten))
        {
          throw new Exception("CRFSCalibrator::Calculate: Null AT3/AT12 array set");
        }

        // Uses the floored power row and the frequency index rounded away from zero, capped at the
        // last column. For example, an index of 7.5 with 8 columns uses column 7.
        int at12AttenIndex = AT12_Tops_Atten[(int)(Math.Floor(ALCLookupIndex) * m_NumFreqCalPoints +
                                                     Math.Min(Math.Round(targetIndex, MidpointRounding.AwayFromZero), m_NumFreqCalPoints - 1))];
        //!CrfsMonolith,!CrfsSPlusLowPSupport

        if (Math.Floor(freq / 1e3) < 375e3) //!CrfsMonolith,!CrfsSPlusLowPSupport
        {
          calResult.AT1Attenuator = (at12AttenIndex & 0x380) >> 7;
          calResult.AT2Attenuator = (at12AttenIndex & 0x070) >> 4;
          calResult.TOPSInputAttenuator = 0;
          calResult.TOPSOutputAttenuator = 0;
        }
        else
        {
          // Packed word layout: bits 9..7 are AT1, bits 6..4 are AT2, bits 3..2 are TOPS input and
          // bits 1..0 are TOPS output. For example, 0x1B6 gives AT1 3, AT2 3, TOPS input 1 and
          // TOPS output 2.
          calResult.AT1Attenuator = (at12AttenIndex & 0x380) >> 7;  //reads 3 bits
          calResult.AT2Attenuator = (at12AttenIndex & 0x070) >> 4;  //reads 3 bits
          calResult.TOPSInputAttenuator = (at12AttenIndex & 0x00C) >> 2;  //reads 2 bits  //!CrfsMonolith,!CrfsSPlusLowPSupport
          calResult.TOPSOutputAttenuator = at12AttenIndex & 0x003;  //reads 2 bits //!CrfsMonolith,!CrfsSPlusLowPSupport
        }

        PhysicsTrace.Trace(TraceEventType.Information,
                String.Format("CRFSCalibrator AT1Attenuator = %d", calResult.AT1Attenuator));
        PhysicsTrace.Trace(TraceEventType.Information,
                String.Format("CRFSCalibrator AT2Attenuator = %d", calResult.AT2Attenuator));
        PhysicsTrace.Trace(TraceEventType.Information,
                String.Format("CRFSCalibrator TOPSInputAttenuator = %d", calResult.TOPSInputAttenuator));
        PhysicsTrace.Trace(TraceEventType.Information,
                String.Format("CRFSCalibrator TOPSOutputAttenuator = %d", calResult.TOPSOutputAttenuator));

        // Every 1mdBm, DAC changes by 2 --> cal file has 500ps resolution
        //           so add steps equal to at3DeltaIndex to get number of 'steps' between 500 ps values
        //
        int dacIndex = AT3_Atten[(int)(Math.Floor(ALCLookupIndex) * m_NumFreqCalPoints +
                                      Math.Min(Math.Round(targetIndex, MidpointRounding.AwayFromZero), m_NumFreqCalPoints - 1))];
        // Adds the 0 to 4 quarter-dB steps found from the fractional lookup power.
        dacIndex += at3DeltaIndex;

        // Only the top is clamped, at 127; for example, a table value of 125 plus 4 steps becomes
        // 127.
        if (dacIndex > 127)  // max AT3 dac code
          dacIndex = 127;

        calResult.AT3Attenuator = dacIndex;

        PhysicsTrace.Trace(TraceEventType.Information,
                               String.Format("CRFSCalibrator AT3Attenuator = %d", dacIndex));

        // Update with forth IQ data from the API
        float iqTargetIndex = CRFSCalIndexing.FreqIndexFromTargetFrequency(freqkHz, m_IQ_Frequency_Index);
        computeIQresults(calResult, requestedState, iqTargetIndex);
        // systemFlatnessCorrmdB is passed as the rfioLoss argument, so the RMS target limit uses
        // the flatness-corrected amplitude.
        computeGainAndRmsTarget(calResult, requestedState, compensatedAmplitude, iqTargetIndex, systemFlatnessCorrmdB);

        // Only a calculation that finishes gets IsValid and a timestamp, and only such a result
        // reaches the cache.
        calResult.IsValid = true;
        calResult.TimeStamp = DateTime.Now;

        PhysicsTrace.Trace(TraceEventType.Information,
                      String.Format("CRFSCalibrator TimeStamp = %d", calResult.TimeStamp));

        // Stores the result under a fresh key built from requestedState and may trigger eviction.
        AddToCache(calResult, requestedState);

        PhysicsTrace.Trace(TraceEventType.Information,
                               String.Format("**CRFSCalibrator Cal Complete**"));
      }
      catch (Exception)
      {
        // Covers every throw above, including table indexing errors and the attenuation limit.
        insertError(ReportEnumType.CALIFAIL, "Invalid CRFS Cal Tables, using defaults");
      }

      return calResult;
    }

    /// <summary>
    /// Returns the latch table base level, in dBm, as a double.
    /// </summary>
    public double GetMinPower()
    {
      double value = m_Atten_Base;
      return (value);
    }

    public void ClearCache()
    {
      m_CalCache.Clear();
    }

    /// <summary>
    /// Lookup only: unlike GetCalibrationResult it does not compute, does not touch LastAccess and
    /// does not write back the attenuation. It returns null when no entry matches.
    /// </summary>
    public CRFSCalibrationResult GetCacheResult(CWSourceSegmentInfo requestedState)
    {
      CRFSCalibrationResultKey key = new CRFSCalibrationResultKey(requestedState);
      return (CRFSCalibrationResult)m_CalCache[key];
    }

    /// <summary>
    /// Removing a key that is not present is a no-op.
    /// </summary>
    public void RemoveCacheResult(CWSourceSegmentInfo requestedState)
    {
      CRFSCalibrationResultKey key = new CRFSCalibrationResultKey(requestedState);
      if (m_CalCache.Contains(key))
      {
        m_CalCache.Remove(key);
      }
    }

    /// <summary>
    /// Does nothing unless checkSwitchBox is true. The cache is cleared only when the compensator's
    /// temperature update returns true.
    /// </summary>
    public void CheckTempComp(bool checkSwitchBox)
    {
      if (checkSwitchBox == true)
      {
        if (m_rfio8Compensator.UpdateTxTemperature(false) == true)
        {
          ClearCache();
        }
      }
    }

    /// <summary>
    /// Sets both the transmit and receive temperature compensation flags together. It is a no-op
    /// when no compensator was found.
    /// </summary>
    public void SetExternalSwitchboxTempCorOn(bool on)
    {
      if (m_rfio8Compensator != null)
      {
        m_rfio8Compensator.TxTempCompOn = on;
        m_rfio8Compensator.RxTempCompOn = on;
      }
    }

    /// <summary>
    /// Bilinear interpolation over a row-major table with rowLength entries per row. x is the
    /// fractional column (frequency index) and y the fractional row. Both x and y must be
    /// non-negative. An x past the last column reads the last column. Ceiling(y) * rowLength must
    /// stay inside data, or the lookup throws. Example: x = 2.5, y = 3.25 with corner values fl3 =
    /// 100, fl1 = 200, fl4 = 300, fl2 = 400. Then fl7 = 125, fl8 = 325, fl9 = 225, and the result is
    /// 225.
    /// </summary>
    private static int TwoDimensionInterpolate(float x, float y, int rowLength, int[] data)
    {
      if (x > rowLength - 1) { x = rowLength - 1; }
      float fl1 = data[(int)(Math.Ceiling(y) * rowLength + Math.Floor(x))];
      float fl2 = data[(int)(Math.Ceiling(y) * rowLength + Math.Ceiling(x))];
      float fl3 = data[(int)(Math.Floor(y) * rowLength + Math.Floor(x))];
      float fl4 = data[(int)(Math.Floor(y) * rowLength + Math.Ceiling(x))];
      float fl5 = (float)(x - Math.Floor(x));
      float fl6 = (float)(y - Math.Floor(y));
      float fl7 = fl6 * (fl1 - fl3) + fl3;
      float fl8 = fl6 * (fl2 - fl4) + fl4;
      float fl9 = fl7 + (fl5 * (fl8 - fl7));
      // AwayFromZero rounding turns 224.5 into 225 and -224.5 into -225.
      int result = (int)Math.Round(fl9, MidpointRounding.AwayFromZero);
      return result;
    }

    /// <summary>
    /// Rereads every table from the align data factory into its array, replacing the old array
    /// references. Only the frequency index count is kept as the row length; the counts of the
    /// other tables go to a local and are not checked against it. On any failure the defaults are
    /// restored before the exception is rethrown.
    /// </summary>
    private void AlignDataLoaded(Object sender, EventArgs e)
    {
      try
      {
        m_Frequency_Index = LoadIntArrayFromTable("Src_Frequency_Index", out m_NumFreqCalPoints);
        int NumFreqCalPoints;
        m_Ref_Dac = LoadIntArrayFromTable("Src_Ref_Dac", out NumFreqCalPoints);
        m_Ref_Dac_Base = LoadIntScalarFromTable("Src_Ref_Dac_Base");
        // AT3_Atten & AT12_Tops_Atten in cal table
        m_AT3_Atten = LoadIntArrayFromTable("Src_AT3_Atten", out NumFreqCalPoints);
        m_AT3_Atten_LNM = LoadIntArrayFromTable("Src_AT3_Atten_LNM", out NumFreqCalPoints);
        m_AT3_Atten_Open_Loop = LoadIntArrayFromTable("Src_AT3_Atten_Open_Loop", out NumFreqCalPoints);
        m_AT12_Tops_Atten = LoadIntArrayFromTable("Src_AT12_Tops_Atten", out NumFreqCalPoints);
        m_AT12_Tops_Atten_LNM = LoadIntArrayFromTable("Src_AT12_Tops_Atten_LNM", out NumFreqCalPoints);
        m_AT12_Tops_Atten_Open_Loop = LoadIntArrayFromTable("Src_AT12_Tops_Atten_Open_Loop", out NumFreqCalPoints);
        m_Log_Offset_Dac = LoadIntArrayFromTable("Src_Log_Offset_Dac", out NumFreqCalPoints);
        m_Mod_Bias_Dac = LoadIntArrayFromTable("Src_Mod_Bias_Dac", out NumFreqCalPoints);
        m_Mod_Bias_Dac_Open_Loop = LoadIntArrayFromTable("Src_Mod_Bias_Dac_Open_Loop", out NumFreqCalPoints);
        m_Mod_Offset_Nominal = LoadIntArrayFromTable("Src_Mod_Offset_Nominal", out NumFreqCalPoints);
        m_Mod_Offset_Nominal_Open_Loop = LoadIntArrayFromTable("Src_Mod_Offset_Nominal_Open_Loop", out NumFreqCalPoints);
        m_Mod_Offset_Scale = LoadIntArrayFromTable("Src_Mod_Offset_Scale", out NumFreqCalPoints);
        m_BulkR_Dac = LoadIntArrayFromTable("Src_BulkR_Dac", out NumFreqCalPoints);
        m_Detector_Offset_Dac = LoadIntArrayFromTable("Src_Detector_Offset_Dac", out NumFreqCalPoints);
        m_Atten_Flatness = LoadIntArrayFromTable("Src_Atten_Flatness", out NumFreqCalPoints);
        m_Atten_Latch = LoadIntArrayFromTable("Src_Atten_Latch", out NumFreqCalPoints);
        m_Atten_Base = LoadIntScalarFromTable("Src_Atten_Base");
        m_SrcInstr_System_Flatness_RFO = 
	LoadIntArrayFromTable("SrcInstr_System_Flatness_RFO", out NumFreqCalPoints); //!CrfsMonolith,!CrfsSPlusLowPSupport
        m_SrcInstr_System_Flatness_RFIO1 =
	LoadIntArrayFromTable("SrcInstr_System_Flatness_RFIO1", out NumFreqCalPoints); //!CrfsMonolith,!CrfsSPlusLowPSupport
        m_SrcInstr_System_Flatness_RFIO2 =
	LoadIntArrayFromTable("SrcInstr_System_Flatness_RFIO2", out NumFreqCalPoints); //!CrfsMonolith,!CrfsSPlusLowPSupport
        // The flatness and match aliases start on the RFO tables until the first request selects
        // another path.
        m_System_Flatness = m_SrcInstr_System_Flatness_RFO;
        m_SrcInstr_Match_Adjust_RFO = 
	LoadIntArrayFromTable("SrcInstr_Match_Adjust_RFO", out NumFreqCalPoints); //!CrfsMonolith,!CrfsSPlusLowPSupport
        m_SrcInstr_Match_Adjust_RFIO1 = 
	LoadIntArrayFromTable("SrcInstr_Match_Adjust_RFIO1", out NumFreqCalPoints); //!CrfsMonolith,!CrfsSPlusLowPSupport
        m_SrcInstr_Match_Adjust_RFIO2 =
	LoadIntArrayFromTable("SrcInstr_Match_Adjust_RFIO2", out NumFreqCalPoints); //!CrfsMonolith,!CrfsSPlusLowPSupport
        m_Match_Adjust = m_SrcInstr_Match_Adjust_RFO;
        m_Temp_Comp_Dac = LoadIntArrayFromTable("Src_Temp_Comp_Dac", out NumFreqCalPoints);
        m_Low_Noise_Delta = LoadIntArrayFromTable("Src_Low_Noise_Delta", out NumFreqCalPoints);
        m_IQ_Boost = LoadDoubleArrayFromTable("Src_IQ_Boost", out NumFreqCalPoints);
        m_DetBw_Freq = LoadIntArrayFromTable("Src_DetBw_Freq", out NumFreqCalPoints);
        m_IQ_Frequency_Index = LoadIntArrayFromTable("Src_IQ_Frequency_Index", out NumFreqCalPoints);
        m_IQ_VBLO = LoadIntArrayFromTable("Src_IQ_VBLO", out NumFreqCalPoints);
        m_IQ_Quad = LoadIntArrayFromTable("Src_IQ_Quad", out NumFreqCalPoints);
        m_IQ_Prelevel_Ref = LoadIntArrayFromTable("Src_IQ_Prelevel_Ref", out NumFreqCalPoints);
        m_IQ_Gain_Imb = LoadDoubleArrayFromTable("Src_IQ_Gain_Imb", out NumFreqCalPoints);
        m_IQ_I_Offset = LoadIntArrayFromTable("Src_IQ_I_Offset", out NumFreqCalPoints);
        m_IQ_Q_Offset = LoadIntArrayFromTable("Src_IQ_Q_Offset", out NumFreqCalPoints);
        m_IQ_RF_RMS_Target = LoadDoubleArrayFromTable("Src_IQ_RF_RMS_Target", out NumFreqCalPoints);
        m_IQGainFeldsparMaxRange = LoadDoubleScalarFromTable("Src_IQ_Gain_Feldspar_Max_Range");  // RangeRestore
        m_IQSpitfireFullScale = LoadDoubleScalarFromTable("Src_IQ_Spitfire_Full_Scale");
        Abus_Correction = LoadDoubleArrayFromTable("Src_Abus_Correction", out NumFreqCalPoints); //!CrfsMonolith,!CrfsSPlusLowPSupport
        // Set only after the last table has loaded, so Init retries a load that failed earlier.
        m_alignDataLoaded = true;
      }
      catch (Exception ex)
      {
        // Defaults replace any tables that had already been loaded, so no mix of new and old
        // tables remains. The warning is recorded, and the exception is then wrapped and rethrown.
        LoadDefaults();
        HadsErrorBuilder.Instance.insertConstructionWarning(99, "Calibration",
            "Cannot load data for CRFS Cal from database, using defaults",
            "");
        throw new Exception("CRFSCalibrator::AlignDataLoaded - Error loading cal tables, defaults used", ex);
      }
    }

    /// <summary>
    /// Copies the table into a SortedDictionary, so the values come out in ascending key order. The
    /// keys themselves are dropped, so a gap in the keys moves later values down one position. A
    /// missing or wrongly typed file gives an empty array and a count of 0.
    /// </summary>
    private int[] LoadIntArrayFromTable(String table, out int count)
    {
      IntegerCalFile file = AlignDataFactory.Instance.GetCalFile(table) as IntegerCalFile;
      int[] result = new int[0];
      if (file != null)
      {
        SortedDictionary<int,int> dict = new SortedDictionary<int,int>(file.GetTable());
        result = dict.Values.ToArray();
      }
      count = result.Length;
      return result;
    }

    // Scalar base values are stored as the first entry of their table.
    private int LoadIntScalarFromTable(String tableName)
    {
      // A missing file gives a null reference, and an empty table gives an index error. Both throw
      // into AlignDataLoaded's catch.
      IntegerCalFile file = AlignDataFactory.Instance.GetCalFile(tableName) as IntegerCalFile;
      int value = file[file.Indices[0]];
      return value;
    }

    /// <summary>
    /// Same as LoadIntArrayFromTable, but for double tables held as BasicCalFile.
    /// </summary>
    private double[] LoadDoubleArrayFromTable(String tableName, out int count)
    {
      BasicCalFile file = AlignDataFactory.Instance.GetCalFile(tableName) as BasicCalFile;
      double[] result = new double[0];
      if (file != null)
      {
        SortedDictionary<int, double> dict = new SortedDictionary<int, double>(file.GetTable());
        result = dict.Values.ToArray();
      }
      count = result.Length;
      return result;
    }

    /// <summary>
    /// Same failure behaviour as LoadIntScalarFromTable, but for double scalars.
    /// </summary>
    private double LoadDoubleScalarFromTable(String tableName)
    {
      BasicCalFile file = AlignDataFactory.Instance.GetCalFile(tableName) as BasicCalFile;
      double value = file[file.Indices[0]];
      return value;
    }

    /// <summary>
    /// Walks the EEPROM headers in order and returns the HeaderString of the first one whose
    /// hardware ID matches the fixed prefix in its first four characters. It returns an empty
    /// string when none match.
    /// </summary>
    private string ReadSourceHeader()
    {
      ArrayList sourceHeaders = HardwareManagerWrapper.GetEepromHeaders();
      string hardwareIdString;
      string installedSourceHeader = "";

      for (int i = 0; i < sourceHeaders.Count; i++)
      {
        ManagedEepromHeader ManagedHeader = (ManagedEepromHeader)sourceHeaders[i];
        hardwareIdString = ManagedHeader.HardwareIdString;
        // The comparison is culture-sensitive and covers only four characters at offset 0 of each
        // string.
        if (String.Compare(hardwareIdString, 0x0, "0056.00", 0x0, 4, System.StringComparison.CurrentCulture) == 0)
        {
          installedSourceHeader = ManagedHeader.HeaderString;
          break;
        }
      }
      return installedSourceHeader;
    }

    /// <summary>
    /// The header is kept as the first index (key) of Src_SerialNumber, not as its value. An empty
    /// table counts as a mismatch, which makes Init copy the cal data from flash.
    /// </summary>
    private bool CalDataSourceHeaderEqual(string InstalledSourceHeader)
    {
      StringCalFile sourceSerialNumberFile =
        AlignDataFactory.Instance.GetCalFile("Src_SerialNumber") as StringCalFile;

      if (sourceSerialNumberFile.Indices.Count == 0)
        return false;

      if (string.Compare(sourceSerialNumberFile.Indices[0], InstalledSourceHeader) == 0)
        return true;
      else
        return false;
    }

    /// <summary>
    /// Stores the installed header as the first index of Src_SerialNumber, so that the next Init
    /// sees a match.
    /// </summary>
    private void WriteSourceHeaderToDataSet(string InstalledSourceHeader)
    {
      // update database header
      StringCalFile sourceSerialNumberFile =
      AlignDataFactory.Instance.GetCalFile("Src_SerialNumber") as StringCalFile;

      if (sourceSerialNumberFile.Indices.Count == 0)
      {
        // Creates the first entry with a fixed value when the table is empty.
        sourceSerialNumberFile.SetValue(InstalledSourceHeader, "9999999999999999", true);
      }
      else
      {
        // Keeps the previous first value and passes CopyFrom a one-entry dictionary that maps the
        // new header to it.
        string oldValue = sourceSerialNumberFile[sourceSerialNumberFile.Indices[0]];

        Dictionary<string, string> sourceSerialNumberDictionary = new Dictionary<string, string>();
        sourceSerialNumberDictionary.Add(InstalledSourceHeader, oldValue);
        sourceSerialNumberFile.CopyFrom(sourceSerialNumberDictionary);
      }
    }

    /// <summary>
    /// Every array becomes a one-element array of zeros, the row length becomes 1, and both bases
    /// become 1, so that single-cell lookups can still run. The IQ gain constants set here are also
    /// the only source of the DAC clamp range.
    /// </summary>
    private void LoadDefaults()
    {
      //Re-initialize the internal Calibration tables, in case alignDataLoaded exception threw in middle of reading.
      //1st Align Data Table Set
      m_NumFreqCalPoints = 1;
      m_Frequency_Index = new int[1];
      m_Ref_Dac = new int[1];
      m_Ref_Dac_Base = 1;
      m_AT3_Atten = new int[1];
      m_AT3_Atten_LNM = new int[1];
      m_AT3_Atten_Open_Loop = new int[1];
      m_AT12_Tops_Atten = new int[1];
      m_AT12_Tops_Atten_LNM = new int[1];
      m_AT12_Tops_Atten_Open_Loop = new int[1];
      m_Log_Offset_Dac = new int[1];
      m_Mod_Bias_Dac = new int[1];
      m_Mod_Bias_Dac_Open_Loop = new int[1];
      m_Mod_Offset_Nominal = new int[1];
      m_Mod_Offset_Nominal_Open_Loop = new int[1];
      m_Mod_Offset_Scale = new int[1];
      m_BulkR_Dac = new int[1];
      m_Detector_Offset_Dac = new int[1];
      m_Atten_Flatness = new int[1];
      m_Atten_Latch = new int[1];
      m_Atten_Base = 1;
      //2nd Align Data Table Set
      m_System_Flatness = new int[1];
      m_SrcInstr_System_Flatness_RFO = new int[1]; //!CrfsMonolith,!CrfsSPlusLowPSupport
      m_SrcInstr_System_Flatness_RFIO1 = new int[1]; //!CrfsMonolith,!CrfsSPlusLowPSupport
      m_SrcInstr_System_Flatness_RFIO2 = new int[1]; //!CrfsMonolith,!CrfsSPlusLowPSupport
      m_Match_Adjust = new int[1];
      m_SrcInstr_Match_Adjust_RFO = new int[1]; //!CrfsMonolith,!CrfsSPlusLowPSupport
      m_SrcInstr_Match_Adjust_RFIO1 = new int[1]; //!CrfsMonolith,!CrfsSPlusLowPSupport
      m_SrcInstr_Match_Adjust_RFIO2 = new int[1]; //!CrfsMonolith,!CrfsSPlusLowPSupport
      m_Temp_Comp_Dac = new int[1];
      m_Low_Noise_Delta = new int[1];
      //3rd Align Data Table Set
      m_IQ_Boost = new double[1];
      m_DetBw_Freq = new int[1];
      m_IQ_Frequency_Index = new int[1];
      m_IQ_VBLO = new int[1];
      m_IQ_Prelevel_Ref = new int[1];
      m_IQ_Quad = new int[1];
      m_IQ_Gain_Imb = new double[1];
      m_IQ_I_Offset = new int[1];
      m_IQ_Q_Offset = new int[1];
      m_IQ_RF_RMS_Target = new double[1];
      // Upper and lower limits applied to the IQ gain DAC magnitude in computeGainAndRmsTarget.
      m_IQGainDACMaxRange = 0.8695; // 0.8695 = FullScale
      m_IQGainCrossover = 0.3211;
      m_IQGainFeldsparMaxRange = 1.0;   // RangeRestore
      m_IQSpitfireFullScale = 1.0;
      // Two entries, unlike the one-entry tables above.
      Abus_Correction = new double[2] { 1.0, 0.0 }; //!CrfsMonolith,!CrfsSPlusLowPSupport
    }

    /// <summary>
    /// Wraps the shared indexing helper with the main frequency table; the IQ lookups call the
    /// helper directly with their own table.
    /// </summary>
    private float FreqIndexFromTargetFrequency(int targetFreqkHz)
    {
      return CRFSCalIndexing.FreqIndexFromTargetFrequency(targetFreqkHz, m_Frequency_Index);
    }

    private int OutputAttenuationFromLatchSetting(int latchSetting)
    {
      // Get attenuation value from the attenuation latch setting word.
      // Bit 0 clear means no RF out, reported as -1.
      // Every other clear bit adds its attenuation step.

      int opStageAttenuation_dB;
      // Example: 0x7FF has every bit set and gives 0 dB; 0x7DF has only bit 5 clear and gives 30
      // dB. With only bit 0 set, the total is 120 dB.
      if ((latchSetting & 0x0001) == 0)
      {
        opStageAttenuation_dB = -1;
      }
      else
      {
        opStageAttenuation_dB = 0;
        if ((latchSetting & 0x0002) == 0) opStageAttenuation_dB += 2;
        if ((latchSetting & 0x0004) == 0) opStageAttenuation_dB += 4;
        if ((latchSetting & 0x0008) == 0) opStageAttenuation_dB += 8;  //!CrfsMonolith,!CrfsSPlusLowPSupport
        if ((latchSetting & 0x0010) == 0) opStageAttenuation_dB += 16; //!CrfsMonolith,!CrfsSPlusLowPSupport
        if ((latchSetting & 0x0020) == 0) opStageAttenuation_dB += 30; 
        if ((latchSetting & 0x0040) == 0) opStageAttenuation_dB += 2;  //!CrfsMonolith,!CrfsSPlusLowPSupport

        if ((latchSetting & 0x0080) == 0) opStageAttenuation_dB += 4;   //!CrfsMonolith,!CrfsSPlusLowPSupport
        if ((latchSetting & 0x0100) == 0) opStageAttenuation_dB += 8;   //!CrfsMonolith,!CrfsSPlusLowPSupport
        if ((latchSetting & 0x0200) == 0) opStageAttenuation_dB += 16;  //!CrfsMonolith,!CrfsSPlusLowPSupport
        if ((latchSetting & 0x0400) == 0) opStageAttenuation_dB += 30;  //!CrfsMonolith,!CrfsSPlusLowPSupport
      }
      return (opStageAttenuation_dB);
    }

    /// <summary>
    /// Maps an attenuation in dB to a latch word through the table. A negative input returns 0x7FE,
    /// and an attenuation beyond the last table entry throws.
    /// </summary>
    private int LatchSettingFromOutputAttenuation(int atten_dB)
    {
      // Known latch settings, one per 2 dB of attenuation

      int[] lut =
      {2047, 2045, 1981, 2041, 1977, 1913, 1849,
       2033, 1969, 1905, 1841, 1777, 1713, 1649,
       1585, 1521, 1457, 1393, 1329, 1265, 1201,
       1137, 1009,  945,  881,  817,  753,  689,
        625,  561,  993,  929,  865,  801,  737,
        673,  609,  545,  481,  417,  353,  289,
        225,  161,   97,  961,  897,  833,  769,
        705,  641,  577,  513,  449,  385,  321,
        257,  193,  129,   65,    1
      };

      // Returned for any negative attenuation; bit 0 is clear in this word.
      int latchSetting = 0x7FE;

      if (atten_dB >= 0)
      {
        // Integer division, so odd values round down: 15 dB uses entry 7. The table has 61
        // entries, so 0 to 121 dB are accepted.
        int lutIndex = atten_dB / 2; //Lut has 2dB resolution, need to shift by a factor of 2

        if ((lutIndex >= 0) && (lutIndex < lut.Length))
        {
          latchSetting = lut[lutIndex];
        }
        else
        {
          throw new Exception("CRFSCalibrator::latchSettingFromOutputAttenuation                                        - Error calculating attenuator latch");
        }
      }

      return latchSetting;
    }

    // Now pass collected external losses (currently just Switchbox Chans 1,3,5,7) field.
    // Need to account for the loss in the amplitude calculation before attempting
    // to apply output attenuation.
    private void GetLimitedAmplitude(CWSourceSegmentInfo requestedState, int externalCompLossmdB,
                                          ref double compensatedAmplitude)
    {

      // The loss is in mdB and is added in dB, so a loss of 2500 raises the amplitude by 2.5 dB.
      compensatedAmplitude = requestedState.RequestedSourceStep.Amplitude + (double)externalCompLossmdB
                                        / 1000.0;  // osc loss compensation

      // Adjust max amplitude for the higher power source heads on the RFO paths
      double maxSourcePower_dBm = 9.0;
      // The two RFO paths allow 24 dBm; every other path, including external, allows 9 dBm.
      if(requestedState.RFPath == CRFSourceRFIO.RFOVar || 
         requestedState.RFPath == CRFSourceRFIO.RFO1VarContPaus)
      {
          maxSourcePower_dBm = 24.0;
      }
      if (compensatedAmplitude > maxSourcePower_dBm)
      {
        compensatedAmplitude = maxSourcePower_dBm;
        PhysicsTrace.Trace(TraceEventType.Error,
          String.Format("Target Amplitude clipped at {0} dBm", maxSourcePower_dBm));
      }
    }

    /// <summary>
    /// Replaces any entry with the same key and stamps LastAccess before inserting, so the eviction
    /// order sees the new time.
    /// </summary>
    private void AddToCache(CRFSCalibrationResult calResult, CWSourceSegmentInfo requestedState)
    {
      CRFSCalibrationResultKey key = new CRFSCalibrationResultKey(requestedState);

      if (m_CalCache.Contains(key))
      {
        m_CalCache.Remove(key);
      }
      calResult.LastAccess = DateTime.Now;
      m_CalCache.Add(key, calResult);

      // The key order comes from CRFSCalibrationResultKeySorter over the cache contents, and the
      // first CacheFlushSize keys in that order are removed. SortedList.Add throws if that
      // comparer reports two keys as equal.
      if (m_CalCache.Count > MaxCacheSize)
      {
        IDictionaryEnumerator dictionaryEnumerator = m_CalCache.GetEnumerator();
        SortedList sorter = new SortedList(new CRFSCalibrationResultKeySorter(m_CalCache));

        while (dictionaryEnumerator.MoveNext())
        {
          sorter.Add(dictionaryEnumerator.Key, dictionaryEnumerator.Value);
        }

        for (int i = 0; i < CacheFlushSize; i++)
        {
          m_CalCache.Remove(sorter.GetKey(i));
        }
      }
    }

    /// <summary>
    /// Fills the IQ imbalance, DAC and offset fields at the IQ frequency index. Its imbalance
    /// output is read by computeGainAndRmsTarget, so it must run first.
    /// </summary>
    private void computeIQresults(CRFSCalibrationResult result,
                                        CWSourceSegmentInfo requestedState,
                                        float iqTargetIndex)
    {
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator::computeIQresults"));
      // Bypass takes the application's imbalance instead of the interpolated table value.
      float iqGainImb = requestedState.BypassStoredIQImbalance ? ((float)requestedState.IQImbalance)
                                                               : (float)CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_Gain_Imb);
      // The imbalance is split symmetrically around 1: 0.02 gives I 1.02 and Q 0.98.
      result.iqIGainImb = 1 + iqGainImb;
      result.iqQGainImb = 1 - iqGainImb;

      PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator iqIGainImb = {0}", result.iqIGainImb));
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator iqQGainImb = {0}", result.iqQGainImb));

      result.VBLODac = CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_VBLO);
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator VBLODac = {0}", result.VBLODac));

      result.QuadDac =  CRFSCalIndexing.OneDimensionInterpolate( iqTargetIndex, m_IQ_Quad);
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator QuadDac = {0}", result.QuadDac));

      result.PrelevelRefDac = CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_Prelevel_Ref);
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator PrelevelRefDac = {0}", result.PrelevelRefDac));

      result.iqIOffset = CRFSCalIndexing.OneDimensionInterpolate( iqTargetIndex, m_IQ_I_Offset);
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator iqIOffset = {0}", result.iqIOffset));

      result.iqQOffset = CRFSCalIndexing.OneDimensionInterpolate( iqTargetIndex, m_IQ_Q_Offset);
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator iqQOffset = {0}", result.iqQOffset));
    }

    /// <summary>
    /// Derives the RMS target and then the I/Q gain DAC counts and Feldspar gains from it. It reads
    /// iqRuntimeScaling, IQDacRms and the imbalance fields already written into result, and it
    /// reports CALIFAIL when a limit is hit but still writes the clamped values.
    /// </summary>
    private void computeGainAndRmsTarget(  CRFSCalibrationResult result,
                                           CWSourceSegmentInfo requestedState,
                                           double compAmplitude,
                                           float iqTargetIndex,
                                           double rfioLoss )
    {
      double platformFullScale = m_IQSpitfireFullScale;
      double runtimeScaling = result.iqRuntimeScaling;
      double platformRms = result.IQDacRms;
      float maxGainCrossover = (float)m_IQGainCrossover;
      float maxGainFfldspar = (float)m_IQGainFeldsparMaxRange;  // RangeRestore
      float maxGainDac = (float)m_IQGainDACMaxRange;
      float iqIGainImb = result.iqIGainImb;
      float iqQGainImb = result.iqQGainImb;

      PhysicsTrace.Trace(TraceEventType.Information, String.Format("CRFSCalibrator::computeGainAndRmsTarget()"));

      // Example: RMS 0.5, scaling 0.8 and full scale 1.0 give 0.5 * 0.8 * 0.70795 = 0.28318.
      float platformRmsFullScale = (float)(platformRms * runtimeScaling * 0.70795 * platformFullScale);
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("IQ RMS FULL SCALE: {0}", platformRmsFullScale));

      float rmsTarget;

      // A bypassed target is used as given, without the amplitude scaling or the cap below.
      if (requestedState.BypassStoredIQRmsTarget)
      {
        result.iqRmsTarget = (float)requestedState.IQRmsTarget;
      }
      else
      {
        result.iqRmsTarget = (float)CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_RF_RMS_Target);

        // Limit rms target to platform capabilities
        double compensatedAmplitude = compAmplitude;
        double compensatedAmplitudeWithLoss = compensatedAmplitude + rfioLoss / 1000.0;
        // Read at the truncated IQ index with no interpolation, so the whole span up to the next
        // point uses the same threshold.
        double iqBoost = m_IQ_Boost[(int)iqTargetIndex];

        if (compensatedAmplitudeWithLoss > iqBoost)
        {
          rmsTarget = result.iqRmsTarget;
          // Scales the target by the amplitude in excess of the threshold. For example, a target
          // of 0.1 (-20 dB), 6 dBm with loss and a threshold of 0 give -14 dB, which is 10^(-0.7),
          // or about 0.1995.
          float rootPower = (float)(20 * Math.Log10(rmsTarget));
          float platformPower = (float)(compensatedAmplitudeWithLoss - iqBoost);
          float requestedPower = platformPower + rootPower;

          // Conversion from dBm to amplitude in mW
          rmsTarget = (float)Math.Pow(1e1, requestedPower / 20f);
          // Caps the target at full scale divided by the Feldspar range. With 0.28318 and a range
          // of 1.0, the 0.1995 from the example is kept.
          float userLimitedRms = platformRmsFullScale / maxGainFfldspar;   // RangeRestore
          result.iqRmsTarget = (userLimitedRms < rmsTarget ? userLimitedRms : rmsTarget);

          PhysicsTrace.Trace(TraceEventType.Information, String.Format("SpitfireCalLimit: {0}", userLimitedRms));
        }
      }

      rmsTarget = result.iqRmsTarget;
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("IQ GAIN FELDSPAR MAX RANGE: {0}", maxGainFfldspar));
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("IQ RMS ARB FILE: {0},  RUNTIME SCALING UI: {1}", platformRms, runtimeScaling));
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("IQ RMS TARGET: {0}", result.iqRmsTarget));

      // Example: 0.1995 / 0.28318 is about 0.7045.
      float gainRatio = rmsTarget / platformRmsFullScale;
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("RMS GAIN RATIO: {0}", gainRatio));

      // Dac reference computed against Spitfire max range
      float iqGainMagDAC;
      // Dividing by the Feldspar range and clamping to [crossover, DAC max] keeps 0.7045 with the
      // defaults of 0.3211 and 0.8695; 0.2 would become 0.3211.
      float iqGainMagDacFldDac = gainRatio / maxGainFfldspar;  // RangeRestore

      if (iqGainMagDacFldDac > maxGainDac)
      {
        iqGainMagDAC = maxGainDac;
      }
      else if (iqGainMagDacFldDac < maxGainCrossover)
      {
        iqGainMagDAC = maxGainCrossover;
      }
      else
      {
        iqGainMagDAC = iqGainMagDacFldDac;
      }

      // Include IQ imbalance calibrator settings
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("IQ GAIN MAG DAC REF: {0}", iqGainMagDAC));
      float iqIGainMagDAC = iqGainMagDAC * iqIGainImb;
      float iqQGainMagDAC = iqGainMagDAC * iqQGainImb;
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("IQ I GAIN DAC REF(without, with imb): {0}, {1}",
                         iqGainMagDAC, iqIGainMagDAC));

      // Feldspar gain computed direct against Feldspar max range
      float iqGainMagFeldspar = gainRatio / maxGainCrossover;

      // Check max feldspar gain
      iqGainMagFeldspar = (iqGainMagFeldspar < maxGainFfldspar ? iqGainMagFeldspar : maxGainFfldspar);  // RangeRestore

      PhysicsTrace.Trace(TraceEventType.Information, String.Format("IQ GAIN MAG FELDSPAR: {0}", iqGainMagFeldspar));

      // Convert to iqIGain and iqQGain DAC values.
      // The gain DAC range is 0..1023, scaled over 1407 counts with an offset of 384 counts.
      bool revrModeLimitExceeded = false;
      bool disableIqDACBoundsCheck = false;
      const int maxCount = 1023;
      const int minCount = 0;
      float defaultGain = 1407f;
      float backoffCount = 384f;

      // Example: 0.7186 * 1407 - 384 = 627.07 for I, and 0.6904 * 1407 - 384 = 587.39 for Q.
      float iqIGainTemp = (iqIGainMagDAC * defaultGain) - backoffCount;
      float iqQGainTemp = (iqQGainMagDAC * defaultGain) - backoffCount;


      // Clamps each channel into 0 to 1023 and flags the limit error whenever a value is moved.
      if (!disableIqDACBoundsCheck)
      {
        // Check Limits
        if (iqIGainTemp < minCount)
        {
          iqIGainTemp = minCount;
          revrModeLimitExceeded = true;
        }
        else if (iqIGainTemp > maxCount)
        {
          iqIGainTemp = maxCount;
          revrModeLimitExceeded = true;
        }

        if (iqQGainTemp < minCount)
        {
          iqQGainTemp = minCount;
          revrModeLimitExceeded = true;
        }
        if (iqQGainTemp > maxCount)
        {
          iqQGainTemp = maxCount;
          revrModeLimitExceeded = true;
        }
      }

      // Set output values
      result.iqIGain = (int)iqIGainTemp;
      result.iqQGain = (int)iqQGainTemp;
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("IQ I GAIN DAC: {0}", result.iqIGain));
      PhysicsTrace.Trace(TraceEventType.Information, String.Format("IQ Q GAIN DAC: {0}", result.iqQGain));

      // Recalculate Feldspar gains
      //  dac slope calibrated at 76.4 mdB with 107.5 counts @ 24 dBm
      //  Therefore dB per count is (76.4/107.5) = 0.710732
      double feldsparIGainTmp = iqGainMagFeldspar * (1 + 0.000710732 * (iqIGainTemp - result.iqIGain));
      double feldsparQGainTmp = iqGainMagFeldspar * (1 + 0.000710732 * (iqQGainTemp - result.iqQGain));

      // Check final values validity (i.e adjusted for Feldspar Gain
      // correction).
      if (!disableIqDACBoundsCheck)
      {
        // Values only just outside [0, 1] are clamped to within 0.000001 of the bound without
        // being flagged. Anything past that margin is also clamped, but it sets the error flag.
        if ((0 > feldsparIGainTmp) || (1 < feldsparIGainTmp) ||
           (0 > feldsparQGainTmp) || (1 < feldsparQGainTmp))
        {
          // Allow for a small Cal error and floating point rounding.
          double allowedCalErrorMargin = 0.000001;

          if ((0 > (feldsparIGainTmp + allowedCalErrorMargin)) || (1 < (feldsparIGainTmp - allowedCalErrorMargin)) ||
              (0 > (feldsparQGainTmp + allowedCalErrorMargin)) || (1 < (feldsparQGainTmp - allowedCalErrorMargin)))
          {
            revrModeLimitExceeded = true;
          }
          if (0 > feldsparIGainTmp)
          {
            feldsparIGainTmp = allowedCalErrorMargin;
          }
          if (1 < feldsparIGainTmp)
          {
            feldsparIGainTmp = 1 - allowedCalErrorMargin;
          }
          if (0 > feldsparQGainTmp)
          {
            feldsparQGainTmp = allowedCalErrorMargin;
          }
          if (1 < feldsparQGainTmp)
          {
            feldsparQGainTmp = 1 - allowedCalErrorMargin;
          }
        }
        // The report is made once, whether the flag came from the DAC count limits or from the
        // Feldspar check.
        if (revrModeLimitExceeded)
        {
          insertError(ReportEnumType.CALIFAIL, "IQ Calibration Calculation error.");
        }
      }

      result.feldsparIGain = feldsparIGainTmp;
      result.feldsparQGain = feldsparQGainTmp;

      PhysicsTrace.Trace(TraceEventType.Information, String.Format("IQ I GAIN FELDSPAR: {0}", result.feldsparIGain));
    }

    // This method gets the external switchbox tx result and loss.
    private int GetExternalSwitchboxTxResultAndLossmdB(CRFSCalibrationResult result,
                                              CWSourceSegmentInfo requestedState)
    {
      result.SetExternalSwitchDefault(requestedState);
      int rfio8BiasmdB = 0;
      if (requestedState.UseExternalSwitchBox == true)
      {
        if (m_rfio8Compensator == null)
        {
          PhysicsTrace.Trace(TraceEventType.Critical,
                                     String.Format("m_rfio8Compensator is NULL!!!!!"));
        }
        else
        {
          int foundBiasPort = 0;
          // The compensator fills the switch fields of result and reports the bias port it found;
          // that port is used only in the trace.
          rfio8BiasmdB = m_rfio8Compensator.GetTxResultAndLossmdB(result, requestedState, ref foundBiasPort);
          PhysicsTrace.Trace(TraceEventType.Information,
                     String.Format("CRFSCalibrator rfio8BiasmdB = {0}, foundBiasPort = {1}", rfio8BiasmdB, foundBiasPort));
        }
      }
      return (rfio8BiasmdB);
    }

    /// <summary>
    /// Clears the cache on any change event it is given; the event data is not read.
    /// </summary>
    public void Rfio8DatbaseChangeCallback(object sender, CalFileChangedEventArgs e)
    {
      ClearCache();
    }

    /// <summary>
    /// Each handler below follows this pattern: an index outside the current array is ignored and
    /// the array is not grown, so new rows appear only after AlignDataLoaded. Only an in-range
    /// write clears the cache.
    /// </summary>
    private void Src_Frequency_IndexRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Frequency_Index.Length - 1))
      {
        m_Frequency_Index[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Changes here alter ALCRefDac for the affected power row and frequency column.
    /// </summary>
    private void Src_Ref_DacRowChanged(Object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Ref_Dac.Length - 1))
      {
        m_Ref_Dac[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Scalar handler: the event index is read but not used, so any row changes the base value, and
    /// the cache is always cleared.
    /// </summary>
    private void Src_Ref_Dac_BaseRowChanged (Object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;
      m_Ref_Dac_Base=value;
      ClearCache();
    }


    /// <summary>
    /// Affects the AT3 code for requests that are neither open loop nor low noise.
    /// </summary>
    private void Src_AT3_AttenRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_AT3_Atten.Length - 1))
      {
        m_AT3_Atten[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects the AT3 code for low-noise requests that are not open loop.
    /// </summary>
    private void Src_AT3_Atten_LNMRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_AT3_Atten_LNM.Length - 1))
      {
        m_AT3_Atten_LNM[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects the AT3 code for open-loop requests, whatever the low noise flag says.
    /// </summary>
    private void Src_AT3_Atten_Open_LoopRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_AT3_Atten_Open_Loop.Length - 1))
      {
        m_AT3_Atten_Open_Loop[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects the packed AT1, AT2 and TOPS settings for requests that are neither open loop nor
    /// low noise.
    /// </summary>
    private void Src_AT12_Tops_AttenRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_AT12_Tops_Atten.Length - 1))
      {
        m_AT12_Tops_Atten[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects the packed AT12 settings for low-noise requests that are not open loop.
    /// </summary>
    private void Src_AT12_Tops_Atten_LNMRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_AT12_Tops_Atten_LNM.Length - 1))
      {
        m_AT12_Tops_Atten_LNM[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects the packed AT12 settings for open-loop requests.
    /// </summary>
    private void Src_AT12_Tops_Atten_Open_LoopRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_AT12_Tops_Atten_Open_Loop.Length - 1))
      {
        m_AT12_Tops_Atten_Open_Loop[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects ALCLogOffsetDac at every frequency near this point.
    /// </summary>
    private void Src_Log_Offset_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Log_Offset_Dac.Length - 1))
      {
        m_Log_Offset_Dac[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects ALCModBiasDac for closed-loop requests only.
    /// </summary>
    private void Src_Mod_Bias_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Mod_Bias_Dac.Length - 1))
      {
        m_Mod_Bias_Dac[index] = value;
        ClearCache();
      }
    }


    /// <summary>
    /// Affects ALCModBiasDac for open-loop requests only.
    /// </summary>
    private void Src_Mod_Bias_Dac_Open_LoopRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Mod_Bias_Dac_Open_Loop.Length - 1))
      {
        m_Mod_Bias_Dac_Open_Loop[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects ALCModOffsetDac for closed-loop requests only.
    /// </summary>
    private void Src_Mod_Offset_NominalRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Mod_Offset_Nominal.Length - 1))
      {
        m_Mod_Offset_Nominal[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects ALCModOffsetDac for open-loop requests only.
    /// </summary>
    private void Src_Mod_Offset_Nominal_Open_LoopRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Mod_Offset_Nominal_Open_Loop.Length - 1))
      {
        m_Mod_Offset_Nominal_Open_Loop[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Updates the Mod offset scale array in place.
    /// </summary>
    private void Src_Mod_Offset_ScaleRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Mod_Offset_Scale.Length - 1))
      {
        m_Mod_Offset_Scale[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects ALCBulkRefDac.
    /// </summary>
    private void Src_BulkR_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_BulkR_Dac.Length - 1))
      {
        m_BulkR_Dac[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects ALCDetOffsetDac.
    /// </summary>
    private void Src_Detector_Offset_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Detector_Offset_Dac.Length - 1))
      {
        m_Detector_Offset_Dac[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects the attenuation flatness correction and therefore the ALC lookup power.
    /// </summary>
    private void Src_Atten_FlatnessRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Atten_Flatness.Length - 1))
      {
        m_Atten_Flatness[index] = value;
        ClearCache();    
      }
    }

    /// <summary>
    /// Affects the latch chosen when the target attenuation is -2.
    /// </summary>
    private void Src_Atten_LatchRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Atten_Latch.Length - 1))
      {
        m_Atten_Latch[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Scalar handler: any row sets the base, which moves every latch table row and the value
    /// GetMinPower reports.
    /// </summary>
    private void Src_Atten_BaseRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int value = e.Value;
      m_Atten_Base = value;
      ClearCache();
    }

    /// <summary>
    /// Writes into the RFO array itself, so m_System_Flatness sees the change at once if it
    /// currently refers to this array.
    /// </summary>
    private void SrcInstr_System_Flatness_RFORowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_SrcInstr_System_Flatness_RFO.Length - 1))
      {
        m_SrcInstr_System_Flatness_RFO[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Same as the RFO handler, for the RFIO1 flatness array, which the RFIO2VarWide path selects.
    /// </summary>
    private void SrcInstr_System_Flatness_RFIO1RowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_SrcInstr_System_Flatness_RFIO1.Length - 1))
      {
        m_SrcInstr_System_Flatness_RFIO1[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Same as the RFO handler, for the RFIO2 flatness array, which the RFIO1VarNarr path selects.
    /// </summary>
    private void SrcInstr_System_Flatness_RFIO2RowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_SrcInstr_System_Flatness_RFIO2.Length - 1))
      {
        m_SrcInstr_System_Flatness_RFIO2[index] = value;
        ClearCache();      
      }
    }

    /// <summary>
    /// Writes into the RFO match array, which m_Match_Adjust may currently refer to.
    /// </summary>
    private void SrcInstr_Match_Adjust_RFORowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_SrcInstr_Match_Adjust_RFO.Length - 1))
      {
        m_SrcInstr_Match_Adjust_RFO[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// RFIO1 match array, selected by the RFIO2VarWide path.
    /// </summary>
    private void SrcInstr_Match_Adjust_RFIO1RowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_SrcInstr_Match_Adjust_RFIO1.Length - 1))
      {
        m_SrcInstr_Match_Adjust_RFIO1[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// RFIO2 match array, selected by the RFIO1VarNarr path.
    /// </summary>
    private void SrcInstr_Match_Adjust_RFIO2RowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_SrcInstr_Match_Adjust_RFIO2.Length - 1))
      {
        m_SrcInstr_Match_Adjust_RFIO2[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects ALCTempCompDac for the attenuation row and frequency column of this entry.
    /// </summary>
    private void Src_Temp_Comp_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Temp_Comp_Dac.Length - 1))
      {
        m_Temp_Comp_Dac[index] = value;      
        ClearCache();
      }
    }

    /// <summary>
    /// Affects the latch power only for low-noise requests in latch mode.
    /// </summary>
    private void Src_Low_Noise_DeltaRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_Low_Noise_Delta.Length - 1))
      {
        m_Low_Noise_Delta[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Double-valued handler. It changes the threshold that decides whether the RMS target is
    /// scaled.
    /// </summary>
    private void Src_IQ_BoostRowChanged(object sender, CalFileChangedEventArgs e)
    {
      int index = e.Index;
      double value = e.Value;

      if ((index >= 0) && (index <= m_IQ_Boost.Length - 1))
      {
        m_IQ_Boost[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Entries 1 and 2 move the detector bandwidth thresholds; entry 0 is not read by the
    /// calculation.
    /// </summary>
    private void Src_DetBw_FreqRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_DetBw_Freq.Length - 1))
      {
        m_DetBw_Freq[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Moves the IQ frequency grid, which changes which IQ table points every request uses.
    /// </summary>
    private void Src_IQ_Frequency_IndexRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_IQ_Frequency_Index.Length - 1))
      {
        m_IQ_Frequency_Index[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects VBLODac.
    /// </summary>
    private void Src_IQ_VBLORowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_IQ_VBLO.Length - 1))
      {
        m_IQ_VBLO[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects QuadDac.
    /// </summary>
    private void Src_IQ_QuadRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_IQ_Quad.Length - 1))
      {
        m_IQ_Quad[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects PrelevelRefDac.
    /// </summary>
    private void Src_IQ_Prelevel_RefRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_IQ_Prelevel_Ref.Length - 1))
      {
        m_IQ_Prelevel_Ref[index] = value;
        ClearCache();
      }
    }

    private void Src_IQ_Gain_ImbRowChanged(object sender, CalFileChangedEventArgs e)
    {
      int index = e.Index;
      double value = e.Value;

      if ((index >= 0) && (index <= m_IQ_Gain_Imb.Length - 1))
      {
        m_IQ_Gain_Imb[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects iqIOffset.
    /// </summary>
    private void Src_IQ_I_OffsetRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_IQ_I_Offset.Length - 1))
      {
        m_IQ_I_Offset[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects iqQOffset.
    /// </summary>
    private void Src_IQ_Q_OffsetRowChanged(object sender, IntegerCalFileChangedEventArgs e)
    {
      int index = e.Index;
      int value = e.Value;

      if ((index >= 0) && (index <= m_IQ_Q_Offset.Length - 1))
      {
        m_IQ_Q_Offset[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Affects the interpolated RMS target for requests that do not bypass it.
    /// </summary>
    private void Src_IQ_RF_RMS_TargetRowChanged(Object sender, CalFileChangedEventArgs e)
    {
      int index = e.Index;
      double value = e.Value;

      if ((index >= 0) && (index <= m_IQ_RF_RMS_Target.Length - 1))
      {
        m_IQ_RF_RMS_Target[index] = value;
        ClearCache();
      }
    }

    /// <summary>
    /// Scalar handler with no index check. The new range changes the RMS cap, the DAC magnitude and
    /// the Feldspar gain cap.
    /// </summary>
    private void Src_IQ_Gain_Feldspar_Max_RangeRowChanged(Object sender, CalFileChangedEventArgs e)
    {
      double value = e.Value;

      m_IQGainFeldsparMaxRange = value;
      ClearCache();
    }

    /// <summary>
    /// Scalar handler with no index check. The value scales platformRmsFullScale and so every gain
    /// ratio.
    /// </summary>
    private void Src_IQ_Spitfire_Full_ScaleRowChanged(Object sender, CalFileChangedEventArgs e)
    {
      double value = e.Value;

      m_IQSpitfireFullScale = value;
      ClearCache();
    }

    /// <summary>
    /// Updates the public correction array in place; an index beyond its current length is ignored.
    /// </summary>
    private void Src_Abus_CorrectionRowChanged(object sender, CalFileChangedEventArgs e)
    {
      int index = e.Index;
      double value = e.Value;

      if ((index >= 0) && (index <= Abus_Correction.Length - 1))
      {
        Abus_Correction[index] = value;
        ClearCache();
      }
    }
    #endregion Class CRFSCalibrator
  }
}

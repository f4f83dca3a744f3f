/*
 * Models spectrum-analyzer front-end hardware and paces software around its settling. Front-end
 * classes turn ECal, preamp, electronic-attenuator and mixer-band selections into codes for two
 * switch latches, derive routes back from latch contents, and drive RF, mmWave and high-band
 * preamp switches. Setting a route property stores the selection and calls SetFEControlLatches,
 * which writes the latches. After a latch write it queues a settling delay on the
 * HadsHardwareSettling singleton. That singleton keeps expiration times in time-base counts, and
 * WaitForSettling blocks until they, plus RBW and VBW settling, have passed.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.HardwareManagement;
using Agilent.SAPhysics.SAHardware;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.DSPSignal;
using System.Threading;
using Agilent.SAPhysics.configsvcs;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.Diagnostics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.Instrument.GlobalInstrument;
using Agilent.SAPhysics.Instrument.CalExecution.BasicExecutionManager;
using Agilent.SAPhysics.Instrument.CoreInstrument.Signal;
using Agilent.SAPhysics.Instrument.CoreInstrument;
using Agilent.SAPhysics.Instrument.CoreInstrument.Trace;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.ACP.Parameters;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.ACP.Measurement;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.ACP.Configure.DataProcessors;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.ACP.PhysicsInterface;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.ACP;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.spectrumDisplayConfig;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.RFI.RFIPowerUnitCoversion;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.RFI.RFIVBW;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.RFI;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.RFI.qHistCalc;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.eZoom0_1.FrequencyAxis;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.eZoom0_1;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.OBW;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.SignalID;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.SignalID.DTAM;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.TOI.Measurement;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.TOI.MeasurementData;
using Agilent.SAPhysics.Instrument.CoreInstrument.Measurement.TOI;
using Agilent.SAPhysics.Instrument.CoreInstrument.Options.AUTOMATION;

namespace HADS
{
  /// <summary>
  /// Plain holder for six coefficients; the constructor sets every field to zero.
  /// </summary>
  public class BandTailingCoefficient
  {
    public double Amp1;
    public double Amp2;
    public double t1;
    public double t2;
    public double K1;
    public double K2;

    public BandTailingCoefficient()
    {
      this.Amp1 = 0.0;
      this.Amp2 = 0.0;
      this.t1 = 0.0;
      this.t2 = 0.0;
      this.K1 = 0.0;
      this.K2 = 0.0;
    }
  };

  /// <summary>
  /// Adds nothing to SAFrontEndLite beyond a public parameterless constructor.
  /// </summary>
  public class SAFrontEndLiteRev1 : SAFrontEndLite
  {
    public SAFrontEndLiteRev1() { }
  };

  /// <summary>
  /// Front end that uses a second latch, SwitchControl2AllLatch, besides the base
  /// SwitchControlAllLatch. Route setters store the choice and rewrite the latches through
  /// SetFEControlLatches. Route getters re-derive the choice from the masked latch contents when
  /// ReadLatchValue is set.
  /// </summary>
  public class RFSAFrontEnd2 : SAFrontEnd
  {
    /// <summary>
    /// Route codes returned by GetFERouteLatchSetting and matched exactly against the masked
    /// SwitchControlAllLatch value in the route getters. Band0ShiftRegister is the only value this
    /// class writes to SwitchControl2AllLatch.
    /// </summary>
    static protected uint RFPreamp=0x500;
    static protected uint RFElecAtten=0x400;
    static protected uint RFECal=0x401;
    static protected uint RFBypass=0x602;
    static protected uint Band0ShiftRegister=0x1050A;

    /// <summary>
    /// Second switch latch; bound in Bind and written only by the SetFEControlLatches overrides,
    /// and only while it reports Bound.
    /// </summary>
    public ManagedLatch SwitchControl2AllLatch;

    public ManagedLatch LO2PowerAmpEnableLatch;

    /// <summary>
    /// Last value written to SwitchControl2AllLatch, starting at 0. SetFEControlLatches compares
    /// against it to skip writes.
    /// </summary>
    protected uint m_FeRouteRF2;

    //*****************************************************************************************
    //*                        Constructor for the Class
    //*****************************************************************************************
    public RFSAFrontEnd2()
    {

    }


    /// <summary>
    /// This class has only the RF band, so the getter reports RFBand0 and also overwrites the
    /// stored field with it.
    /// </summary>
    public override MixFreqBandRouteSelectEnum MixFreqBandRoute
    {
      get
      {
        m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
        return m_MixFreqBandRoute;
      }

      set
      {
        this.m_MixFreqBandRoute = value;
        // The latches are written before SetLOPowerAndMixerBias runs, so the route change is
        // already queued when LO power and mixer bias follow the new band.
        this.SetFEControlLatches();
        this.SetLOPowerAndMixerBias(m_MixFreqBandRoute);
      }
    }

    public override FESignalRoute.PreampRouteSelectEnum PreampRoute
    {
      get
      {
        if (base.ReadLatchValue)
        {
          // With the RF band selected and a bound latch, the route is read back from hardware. Any
          // other band, or an unbound latch, asks GetHBPreampRoute instead. When ReadLatchValue is
          // false, the cached m_PreampRoute is returned unchanged.
          if ((m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0) && (SwitchControlAllLatch != null) && (SwitchControlAllLatch.Bound))
          {
            uint feRouteLatchValue = 0;
            uint tmpRFPreamp = RFPreamp;

            SwitchControlAllLatch.Get(ref feRouteLatchValue);
            // m_clearAttenBits strips bits that do not identify the route, so only an exact
            // RFPreamp code reads as Preamp and anything else reads as PreampBypass.
            feRouteLatchValue &= m_clearAttenBits;
            if (feRouteLatchValue == tmpRFPreamp)
              m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
            else
              m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
          }
          else
            this.m_PreampRoute = GetHBPreampRoute();
        }
        return m_PreampRoute;
      }
      set
      {
        // m_sync forces a rewrite even when the value is unchanged, so hardware can be brought
        // back in line with the cached state.
        if ((value != this.m_PreampRoute) || (m_sync))
        {
          this.m_PreampRoute = value;

          // Outside the RF band the preamp is a separate high-band switch, so only that switch
          // moves. In the RF band the preamp is part of the latch code, so the latches are
          // rewritten.
          if (this.m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
          {
            switch (this.m_PreampRoute)
            {
              case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
                SetHBPreampSwitch(false);
                break;
              case FESignalRoute.PreampRouteSelectEnum.Preamp:
                SetHBPreampSwitch(true);
                break;
            }
          }
          else
          {
            this.SetFEControlLatches();
          }
        }
      }
    }

    public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
    {
      get
      {
        if (base.ReadLatchValue)
        {
          // Unlike PreampRoute, this reads the latch whatever band is set. If the latch is missing
          // or unbound, the cached value is kept.
          if ((SwitchControlAllLatch != null) && (SwitchControlAllLatch.Bound))
          {
            uint feRouteLatchValue = 0;
            uint tmpRFElecAtten = RFElecAtten;

            SwitchControlAllLatch.Get(ref feRouteLatchValue);
            feRouteLatchValue &= m_clearAttenBits;
            // Only an exact RFElecAtten match reads as ElecAtten. A latch holding the preamp or
            // ECal code therefore reports ElecAttenBypass.
            if (feRouteLatchValue == tmpRFElecAtten)
              m_ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten;
            else
              m_ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
          }
        }
        return m_ElecAttenRoute;
      }
      set
      {
        // Same guard as PreampRoute: rewrite on change, or on any set while m_sync is true.
        if ((value != this.m_ElecAttenRoute) || (m_sync))
        {
          this.m_ElecAttenRoute = value;
          this.SetFEControlLatches();
        }
      }
    }

    public override FESignalRoute.ECalRouteSelectEnum ECalRoute
    {
      get
      {
        if (base.ReadLatchValue)
        {
          if ((SwitchControlAllLatch != null) && (SwitchControlAllLatch.Bound))
          {
            uint feRouteLatchValue = 0;
            uint tmpRFECal = RFECal;

            SwitchControlAllLatch.Get(ref feRouteLatchValue);
            feRouteLatchValue &= m_clearAttenBits;
            // Only the exact RFECal code reads as ECal; every other latch value reports FEInput.
            if (feRouteLatchValue == tmpRFECal)
              m_ECalRoute = FESignalRoute.ECalRouteSelectEnum.ECal;
            else
              m_ECalRoute = FESignalRoute.ECalRouteSelectEnum.FEInput;
          }
        }
        return m_ECalRoute;
      }
      set
      {
        if (value != this.m_ECalRoute || this.m_sync)
        {
          this.m_ECalRoute = value;
          this.SetFEControlLatches();
        }
      }
    }

    //*****************************************************************************************
    //*                        Bind the front-end hardware
    //*****************************************************************************************

    public override void Bind(HardwareManager hdwMgr)
    {
      // The base binding runs first, then the second latch is bound.
      base.Bind(hdwMgr);
      this.SwitchControl2AllLatch.Bind(hdwMgr);
      // If the MixerBias calibration file exists, later edits to its rows reach
      // MixerBiasRowChanged. If it does not, no subscription is made and row edits go unseen.
      BasicCalFile basicCalFile = AlignDataFactory.Instance.GetCalFile("MixerBias") as BasicCalFile;
      if (null != basicCalFile)
      {
        basicCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.MixerBiasRowChanged);
      }
    }   

    /// <summary>
    /// Picks one code by priority: ECal, then Preamp, then ElecAtten, then Bypass. The enum's
    /// default value counts as Preamp. mixBand is ignored. Example: FEInput, PreampBypass and
    /// ElecAtten give RFElecAtten, as long as PreampBypass is not the default value.
    /// </summary>
    public override uint GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute,
                                       FESignalRoute.PreampRouteSelectEnum preampRoute,
                                       FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute,
                                       MixFreqBandRouteSelectEnum mixBand)
    {
      uint feRoute = 0;

      // Establish the Front End Route
      if (eCalRoute == FESignalRoute.ECalRouteSelectEnum.ECal)
        feRoute = RFECal;
      else if ((preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp) || (preampRoute == default(FESignalRoute.PreampRouteSelectEnum)))
        feRoute = RFPreamp;
      else if (eAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
        feRoute = RFElecAtten;
      else
        feRoute = RFBypass;

      return feRoute;
    }

    protected override uint GetFERouteLatchSetting()
    {
      // Always evaluated for RFBand0, whatever band is stored.
      uint feRoute = this.GetFERouteLatchSetting(m_ECalRoute, m_PreampRoute, m_ElecAttenRoute, MixFreqBandRouteSelectEnum.RFBand0);

      // Only update if not in pre-amp mode and elec atten is 0 dB
      if ((m_ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal) && (m_PreampRoute != FESignalRoute.PreampRouteSelectEnum.Preamp) &&
          (m_PreampRoute != default(FESignalRoute.PreampRouteSelectEnum)) && (m_ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten))
        this.m_ElecAtten.CurrentValueInDB = this.m_ElecAttenValueInDB;

      return (feRoute);
    }

    /// <summary>
    /// Repeats the priority chain of GetFERouteLatchSetting on the stored fields. Reaching the
    /// ElecAtten branch also pushes m_ElecAttenValueInDB into m_ElecAtten, so calling it has a side
    /// effect.
    /// </summary>
    protected virtual uint GetFERouteShifRegistertLatchSetting()
    {
      uint feRoute = 0;

      if ((m_ECalRoute == FESignalRoute.ECalRouteSelectEnum.ECal))
        feRoute = RFECal;
      else if ((m_PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp) || (m_PreampRoute == default(FESignalRoute.PreampRouteSelectEnum)))
        feRoute = RFPreamp;
      else if ((m_ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten))
      {
        // Only update if not in pre-amp mode and elec atten is 0 dB
        this.m_ElecAtten.CurrentValueInDB = this.m_ElecAttenValueInDB;
        feRoute = RFElecAtten;
      }
      else
        feRoute = RFBypass;

      return (feRoute);
    }

    /// <summary>
    /// The base latches are written first; the second latch is then handled only while the RF band
    /// is selected.
    /// </summary>
    protected override void SetFEControlLatches()
    {
      base.SetFEControlLatches();

      uint feRoute = GetFERouteShifRegistertLatchSetting();
      // The computed route only decides whether a write happens; the value written is always
      // Band0ShiftRegister. Because m_FeRouteRF2 then holds Band0ShiftRegister, the next call
      // writes again only if the computed route differs from that constant.
      if ((m_FeRouteRF2 != feRoute) && SwitchControl2AllLatch != null &&
              SwitchControl2AllLatch.Bound && (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0))
      {
        // only change if route is actually different
        feRoute = Band0ShiftRegister;
        // write the latch
        SwitchControl2AllLatch.Set(feRoute);
        if (0.0 < m_settlingTimeInMilliSecs)
        {
          // Converts milliseconds to whole microseconds, truncating: 2.5 ms becomes 2500 µs and
          // 0.0004 ms becomes 0. A zero or negative setting queues nothing.
          uint settlingTimeUSecs = (uint)(m_settlingTimeInMilliSecs * 1000);
          HadsHardwareSettling.Instance.QueueSettlingTimeuSec(settlingTimeUSecs);
        }

        // only want to update local copy if latch write was successful
        m_FeRouteRF2 = feRoute;
      }
    }

    /// <summary>
    /// Exact comparison with the RFElecAtten code, with no masking.
    /// </summary>
    protected override bool IsElecAttenRoute(uint feRoute)
    {
      return feRoute == RFElecAtten;
    }

    /// <summary>
    /// Handles edits to MixerBias file rows. File item 0 is skipped and item n updates
    /// m_mixerBiasDac[n-1]. If the current band's enum value equals that slot, the DAC is reloaded
    /// at once.
    /// </summary>
    protected void MixerBiasRowChanged(object sender, CalFileChangedEventArgs e)
    {
      int index = e.Index;

      // Mixer Bias Calfile first item is a header, so skip it.
      if (0 >= index)
        return;

      // Example: an event with index 3 writes slot 2, and index 0 or below returns before this
      // point. An index past the array end is ignored, and the value is truncated to int.
      --index;
      double value = e.Value;
      if (index < m_mixerBiasDac.Length)
      {
        m_mixerBiasDac[index] = (int)value;
        // In this class the MixFreqBandRoute getter reports RFBand0 and resets the field, so only
        // the slot equal to RFBand0's numeric value triggers an immediate DAC update here.
        if (((int)this.MixFreqBandRoute == index) && (m_MixerBiasDac != null))
        {
          m_MixerBiasDac.CurrentDacValue = m_mixerBiasDac[index];
        }
      }
    }
  };

  /// <summary>
  /// Adds an FPGA revision latch and JTAG programming to SAFrontEndLite. The assembly is updated
  /// over the ILB controller when possible and by the base class otherwise.
  /// </summary>
  public class SAFrontEndLiteRev2 : SAFrontEndLite
  {
    public ILBControl m_BusCtrl;
    public ManagedEepromLatch SAFrontEndLiteJTAGioPort;
    public ManagedLatch SAFrontEndLiteFpgaCodeRev;

    public SAFrontEndLiteRev2() { }

    /// <summary>
    /// Returns 0 when the revision latch is unbound, so 0 also means the revision could not be
    /// read.
    /// </summary>
    public override ushort ControlCodeVersion
    {
      get
      {
        ushort cc_version = 0;

        if( this.SAFrontEndLiteFpgaCodeRev.Bound ) 
        {
          this.SAFrontEndLiteFpgaCodeRev.Get(ref cc_version);
        }
        return cc_version;	   
      }
    }

 /**
  * @brief Bind the hardware into the configuration.
  */
    public override void Bind(HardwareManager hwMgr)
    {
      base.Bind(hwMgr);
      this.SAFrontEndLiteJTAGioPort.Bind(hwMgr);
      this.SAFrontEndLiteFpgaCodeRev.Bind(hwMgr);
      // The controller is looked up by Suffix. If it is missing or not an ILBControl, m_BusCtrl
      // stays null and IsProgramable reports false.
      m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
    }

    public override void Init()
    {
      base.Init();
    }

    /// <summary>
    /// True only when a controller exists, it reports JTAG capability, and the JTAG port latch is
    /// bound.
    /// </summary>
    public override bool IsProgramable()
    {
      bool programable = false;
      if (m_BusCtrl != null)
      {
        programable = (m_BusCtrl.JTAGcapable() && this.SAFrontEndLiteJTAGioPort.Bound);
      }
      return programable;
    }

 /**
  * Load new FPGA assembly
  * @param path to assembly file.
  */
    public override void UpdateAssembly(string srcFile)
    {
      // The JTAG path hands the file and the JTAG port latch to the controller. Otherwise the base
      // class handles the update.
      if (IsProgramable())
      {
        m_BusCtrl.AssemblyUpdate(srcFile, this.SAFrontEndLiteJTAGioPort);
      }
      else
      {
        base.UpdateAssembly(srcFile);
      }
    }

  };

  /// <summary>
  /// Adds microwave and external-mixer bands to RFSAFrontEnd2. The RF band keeps the parent's latch
  /// codes and Band0ShiftRegister. Every other band uses its own constants, and the RF input switch
  /// opens or closes with the band.
  /// </summary>
  public class uWaveSAFrontEnd2 : RFSAFrontEnd2
  {
    /// <summary>
    /// Band codes returned by GetFERouteLatchSetting and compared, in declaration order, with the
    /// masked latch in the MixFreqBandRoute getter.
    /// </summary>
    static protected uint Band1 = 0x001;  // b0000000001
    static protected uint Band2 = 0x001;  // b0000000001
    static protected uint Band3 = 0x001;  // b0000000001
    static protected uint Band4 = 0x001;  // b0000000001
    static protected uint ExtMixLoX1 = 0x1201;  // b1001000000001
    static protected uint ExtMixLoX2 = 0x1A01;  // b1101000000001

    /// <summary>
    /// Values written to SwitchControl2AllLatch per band by GetFERouteShiftRegistertLatchSetting.
    /// ExMxBandX2 uses the L variant, while X2A and X2B get their own.
    /// </summary>
    static protected uint Band1ShiftRegister   = 0x508;

    static protected uint Band2ShiftRegister   = 0x4481;

    static protected uint Band3ShiftRegister   = 0x30E;

    static protected uint Band4ShiftRegister   = 0x4287;

    static protected uint ExtMixLoX1ShiftRegister = 0x90C;

    static protected uint ExtMixLoX2AShiftRegister = 0x1915;

    static protected uint ExtMixLoX2BShiftRegister = 0xC845;

    static protected uint ExtMixLoX2LShiftRegister = 0x4885;


    /// <summary>
    /// Fetched in Bind; if it is absent or of another type, band changes leave the RF switch alone.
    /// </summary>
    protected BasicSwitch m_RFSwitch;

    //*****************************************************************************************
    //*                        Constructor for the Class
    //*****************************************************************************************
    public uWaveSAFrontEnd2()
    {
    }

    /// <summary>
    /// Unlike the parent, this decodes the band from the latch when ReadLatchValue is set and the
    /// latch is bound. Otherwise it returns the stored band without changing it.
    /// </summary>
    public override MixFreqBandRouteSelectEnum MixFreqBandRoute
    {
      get
      {
        if( (this.ReadLatchValue) && (SwitchControlAllLatch != null) && (SwitchControlAllLatch.Bound) )
        {
          uint latchValue = 0;
          SwitchControlAllLatch.Get(ref latchValue);
          latchValue &= m_clearAttenBits;
          // Checks run in order and the first equal constant wins.
          if (latchValue == Band1)
          {
            this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
          }
          else if (latchValue == Band2)
          {
            this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand2;
          }
          else if (latchValue == Band3)
          {
            this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand3;
          }
          else if (latchValue == Band4)
          {
            this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand4;
          }
          else if (latchValue == ExtMixLoX1)
          {
            this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.ExMxBandX1;
          }
          else if (latchValue == ExtMixLoX2)
          {
            this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.ExMxBandX2;
          }
          else
          {
            // Any latch value matching none of the band constants is taken as the RF band.
            this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
          }
        }
        return this.m_MixFreqBandRoute;
      }
      set
      {

        // The parent setter stores the band, then calls SetFEControlLatches and
        // SetLOPowerAndMixerBias. Virtual dispatch runs this class's SetFEControlLatches, which
        // first runs the parent's.
        base.MixFreqBandRoute = value;

        // The switch is closed for every non-RF band and opened for RFBand0.
        if (null != m_RFSwitch)
        {
          if (this.m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
          {
            m_RFSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
          }
          else
          {
            m_RFSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
          }
        }

        // Move this out of FEControlLatches to take it out of that sequence, as for SCPI the SCPI delay should occur between executions
        if (this.m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
        {
          // The high-band preamp switch is set here, after the latches, LO and RF switch. Routes
          // other than Preamp and PreampBypass leave it untouched.
          switch (this.m_PreampRoute)
          {
            case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
              SetHBPreampSwitch(false);
              break;
            case FESignalRoute.PreampRouteSelectEnum.Preamp:
              SetHBPreampSwitch(true);
              break;
          }
        }
      }
    }

    //*****************************************************************************************
    //*                        Bind the front-end hardware
    //*****************************************************************************************
    public override void Bind(HardwareManager hdwMgr)
    {
      base.Bind(hdwMgr);
      // The base binding runs first, then the RF switch is looked up by name.
      this.m_RFSwitch = hdwMgr.GetHardware("RFSwitch") as BasicSwitch;

    }

    /// <summary>
    /// RFBand0 uses the parent's ECal, preamp and attenuator priority. Other bands return a fixed
    /// band code and ignore those routes. Bands without a case, such as ExMxBandX2A and
    /// ExMxBandX2B, return 0.
    /// </summary>
    public override uint GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute,
                                       FESignalRoute.PreampRouteSelectEnum preampRoute,
                                       FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute,
                                       MixFreqBandRouteSelectEnum mixBand)
    {
      uint feRoute = 0;


      if (mixBand == MixFreqBandRouteSelectEnum.RFBand0)
      {
        feRoute = base.GetFERouteLatchSetting( eCalRoute, preampRoute, eAttenRoute, mixBand);
      }
      else
      {
        switch (mixBand)
        {
          case MixFreqBandRouteSelectEnum.UWBand1:
            feRoute = Band1;
            break;
          case MixFreqBandRouteSelectEnum.UWBand2:
            feRoute = Band2;
            break;
          case MixFreqBandRouteSelectEnum.UWBand3:
            feRoute = Band3;
            break;
          case MixFreqBandRouteSelectEnum.UWBand4:
            feRoute = Band4;
            break;
          case MixFreqBandRouteSelectEnum.ExMxBandX1:
            feRoute = ExtMixLoX1;
            break;
          case MixFreqBandRouteSelectEnum.ExMxBandX2:
            feRoute = ExtMixLoX2;
            break;
        }

      }

      return feRoute;
    }

    protected override uint GetFERouteLatchSetting()
    {
      uint feRoute = 0;
      if( m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
      {
        feRoute = base.GetFERouteLatchSetting();
      }
      else
      {
        // Passes the properties, not the fields, so with ReadLatchValue set each route and the
        // band are first re-read from the latch.
        feRoute = this.GetFERouteLatchSetting(this.ECalRoute, this.PreampRoute, this.ElecAttenRoute, this.MixFreqBandRoute);
      }
      return (feRoute);
    }

    /// <summary>
    /// The parent override covers the RF band and this one covers all other bands. Both share
    /// m_FeRouteRF2, so a band change rewrites the second latch when the new code differs from the
    /// last one written.
    /// </summary>
    protected override void SetFEControlLatches()
    {
      base.SetFEControlLatches();

      uint feRoute = this.GetFERouteShiftRegistertLatchSetting();
      // Unlike the parent, the computed shift-register code itself is written and remembered.
      if ((m_FeRouteRF2 != feRoute) && SwitchControl2AllLatch != null &&
              SwitchControl2AllLatch.Bound && (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0))
      {

        // write the latch
        SwitchControl2AllLatch.Set(feRoute);
        if (0.0 < m_settlingTimeInMilliSecs)
        {
          uint settlingTimeUSecs = (uint)(m_settlingTimeInMilliSecs * 1000);
          HadsHardwareSettling.Instance.QueueSettlingTimeuSec(settlingTimeUSecs);
        }

        // only want to update local copy if latch write was successful
        m_FeRouteRF2 = feRoute;
      }
    }

    /// <summary>
    /// Maps the stored band to its shift-register code, with RFBand0 mapped to the parent's
    /// Band0ShiftRegister. Bands without a case return 0.
    /// </summary>
    private uint GetFERouteShiftRegistertLatchSetting()
    {
      uint feRoute = 0;

      if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
      {
        feRoute = RFSAFrontEnd2.Band0ShiftRegister;
      }
      else
      {
        switch (this.m_MixFreqBandRoute)
        {
          case MixFreqBandRouteSelectEnum.UWBand1:
            feRoute = Band1ShiftRegister;
            break;

          case MixFreqBandRouteSelectEnum.UWBand2:
            feRoute = Band2ShiftRegister;
            break;

          case MixFreqBandRouteSelectEnum.UWBand3:
            feRoute = Band3ShiftRegister;
            break;

          case MixFreqBandRouteSelectEnum.UWBand4:
            feRoute = Band4ShiftRegister;
            break;

          case MixFreqBandRouteSelectEnum.ExMxBandX1:
            feRoute = ExtMixLoX1ShiftRegister;
            break;

          case MixFreqBandRouteSelectEnum.ExMxBandX2:
            feRoute = ExtMixLoX2LShiftRegister; // Latch route selection is defaulted to Ext Lol
            break;

          case MixFreqBandRouteSelectEnum.ExMxBandX2A:
            feRoute = ExtMixLoX2AShiftRegister;
            break;

          case MixFreqBandRouteSelectEnum.ExMxBandX2B:
            feRoute = ExtMixLoX2BShiftRegister;
            break;

        }

      }

      return (feRoute);
    }
  }

  /// <summary>
  /// Front end whose high-band preamp is a position of an mmWave input switch. The switch is set to
  /// RF for the RF band and to preamp or thru for other bands.
  /// </summary>
  public class uWaveSAFrontEndWithmmWaveInputSwitch : uWaveSAFrontEnd
  {
    /// <summary>
    /// Looked up in Bind. When null, every switch operation and read-back in this class is skipped,
    /// and the preamp reads back as bypassed.
    /// </summary>
    protected mmWaveInputSwitch m_mmWaveInputSwitch;

    //*****************************************************************************************
    //*                        Constructor for the Class
    //*****************************************************************************************
    public uWaveSAFrontEndWithmmWaveInputSwitch()
    {
    }

    public override MixFreqBandRouteSelectEnum MixFreqBandRoute
    {
      get
      {

        return base.MixFreqBandRoute;
      }

      set
      {
        SetMixFreqBandRoute( value);          // Duplicate base class's property set but without switch control
        // For the RF band the mmWave switch is set to its RF position. Other bands set it below
        // through SetHBPreampSwitch.
        if ((null != m_mmWaveInputSwitch) && (this.m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0))
        {
          m_mmWaveInputSwitch.SwitchPosition = mmWaveInputSwitch.HiLowBandSwitchEnum.RF;
        }

        // Move this out of FEControlLatches to take it out of that sequence, as for SCPI the SCPI delay should occur between executions
        if (this.m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
        {
          // Only Preamp and PreampBypass move the switch; through the override below they select
          // mmWavePreamp or mmWaveThru.
          switch (this.m_PreampRoute)
          {
            case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
              SetHBPreampSwitch(false);
              break;
            case FESignalRoute.PreampRouteSelectEnum.Preamp:
              SetHBPreampSwitch(true);
              break;
          }
        }
      }
    }

    //*****************************************************************************************
    //*                        Bind the front-end hardware
    //*****************************************************************************************
    public override void Bind(HardwareManager hdwMgr)
    {
      base.Bind(hdwMgr);
      // The base binding runs first, then the mmWave switch is looked up by name.
      this.m_mmWaveInputSwitch = hdwMgr.GetHardware("mmWaveInputSwitch") as mmWaveInputSwitch;

    }

    /// <summary>
    /// true selects mmWavePreamp and false selects mmWaveThru; the switch's RF position is never
    /// chosen here.
    /// </summary>
    protected override void SetHBPreampSwitch(bool arg)
    {
      if (null != m_mmWaveInputSwitch)
      {
        if (arg)
        {
          m_mmWaveInputSwitch.SwitchPosition = mmWaveInputSwitch.HiLowBandSwitchEnum.mmWavePreamp;
        }
        else
        {
          m_mmWaveInputSwitch.SwitchPosition = mmWaveInputSwitch.HiLowBandSwitchEnum.mmWaveThru;
        }
      }
    }

    /// <summary>
    /// Derives the preamp route from the switch position, so both RF and mmWaveThru read as
    /// PreampBypass.
    /// </summary>
    protected override FESignalRoute.PreampRouteSelectEnum GetHBPreampRoute()
    {
      FESignalRoute.PreampRouteSelectEnum tempPreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
      if (null != m_mmWaveInputSwitch)
      {
        if (m_mmWaveInputSwitch.SwitchPosition == mmWaveInputSwitch.HiLowBandSwitchEnum.mmWavePreamp)
        {
          tempPreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
        }
        else
        {
          tempPreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
        }
      }
      return tempPreampRoute;
    }
  }


  /// <summary>
  /// Process-wide settling tracker kept in time-base counts. Latch writers call
  /// QueueSettlingTimeuSec to push a non-RBW deadline forward. WaitForSettling adds RBW and VBW
  /// settling to that deadline, sleeps, and clears the pending flag. CurrentSettlingTimeSec reports
  /// the same wait without sleeping.
  /// </summary>
  public class HadsHardwareSettling
  {
    static private HadsHardwareSettling m_Instance;

    /// <summary>
    /// Set by queuing and by every recalculation; cleared only at the end of WaitForSettling.
    /// </summary>
    private bool m_SettlePending;
    /// <summary>
    /// Cap on any single wait, fixed at 60 seconds of time-base counts.
    /// </summary>
    private uint m_MaxSettleTimeCounts;
    private uint m_VbwSettlingTimeCounts;
    private double m_VbwSettlingTimeSec;
    private uint m_RbwSettlingTimeCounts;
    private double m_RbwSettlingTimeSec;
    /// <summary>
    /// Deadline in absolute counts: the non-RBW deadline plus RBW counts when RBW is active.
    /// Recomputed before each wait or query and zeroed after a wait.
    /// </summary>
    private ulong m_SettlingExpirationTimeCounts;
    /// <summary>
    /// Latest queued non-RBW deadline in absolute counts. It only moves forward: queuing keeps the
    /// later deadline and recalculation raises a passed one to the present.
    /// </summary>
    private ulong m_NonRbwExpirationTimeCounts;

    // Static constructor
    static HadsHardwareSettling()
    {
        // Created once when the type is first used; Instance always returns this object.
        m_Instance= new HadsHardwareSettling();
    }

    
    //*****************************************************************************************
    //*                        Constructor for the Class
    //*****************************************************************************************
    private HadsHardwareSettling()
    {
      // Example: with a 10 MHz time base the cap is 600,000,000 counts.
      m_MaxSettleTimeCounts = (uint)(60 * TimeBase.TimeBaseFreq);
      m_VbwSettlingTimeCounts = 0;  
      m_RbwSettlingTimeCounts = 0;
      m_SettlingExpirationTimeCounts = 0;
      m_NonRbwExpirationTimeCounts = 0;
    }

    //*****************************************************************************************
    //*                        Instance 
    //*****************************************************************************************
    static public HadsHardwareSettling Instance
    {
      get { return m_Instance; }
    }



    //*****************************************************************************************
    //*                        Specify the RBW settling time in seconds
    //*****************************************************************************************
    public double RBWSettlingTimeSec
    {
      get { return m_RbwSettlingTimeSec; }
      // The seconds value is stored as given and also converted to truncated counts. The deadline
      // is then rebuilt with RBW included, which also marks a settle pending.
      set 
      {
        double tbFreq = TimeBase.TimeBaseFreq;

        m_RbwSettlingTimeSec = value;
        m_RbwSettlingTimeCounts = (uint)(value*tbFreq); 
        // Recalculate the RBW delay based upon the new setting
        RecalculateSettlingExpirationTimeCounts( true);
      }
    }

    //*****************************************************************************************
    //*                        Specify the VBW settling time in seconds
    //*                        The VBW settling time is a physics specific setting
    //*****************************************************************************************
    public double VBWSettlingTimeSec
    {
      get { return m_VbwSettlingTimeSec; }
      // Only stored and converted; the VBW counts are added at wait time when the caller says VBW
      // is active.
      set
      {
        double tbFreq = TimeBase.TimeBaseFreq;
        m_VbwSettlingTimeSec = value;
        m_VbwSettlingTimeCounts = (uint)(value*tbFreq);
      }
    }


    //*****************************************************************************************
    //*                         Queue non-RBW settling times
    //*****************************************************************************************
    public void QueueSettlingTimemSec( uint settlingTime)
    {
      // Converts milliseconds to microseconds by multiplying in uint arithmetic.
      this.QueueSettlingTimeuSec( settlingTime * 1000);
    }

    public void QueueSettlingTimeuSec(uint settlingTime)
    {
      // The lock is on this instance and is shared with RecalculateSettlingExpirationTimeCounts,
      // so queuing and recalculating do not interleave.
      Monitor.Enter(this);

      // Example: with a 10 MHz time base, 500 µs queued at count 1,000,000 gives a deadline of
      // 1,005,000. A later, shorter request leaves that deadline in place.
      ulong tmp = CalculateAbsoluteCountsFromuS(settlingTime);
      // Select the expiration time which is furthest ahead in time
      if (tmp > m_NonRbwExpirationTimeCounts)
      {
        // Set as the active expiration time
        m_NonRbwExpirationTimeCounts = tmp;
      }
      this.m_SettlePending = true;
      Monitor.Exit(this);
    }


    //*****************************************************************************************
    //*                        Wait for all settling to occur
    //*****************************************************************************************
    public void WaitForSettling(bool isVbwActive)
    {
      // Overload that treats RBW settling as active.
      WaitForSettling( isVbwActive, true);
    }
    
    public void WaitForSettling( bool isVbwActive, bool isRbwActive)
    {
        ulong waitCounts=0;
        double waitSec=0.0;
        // Rebuilds the deadline from the non-RBW deadline and, if requested, the RBW counts. This
        // also sets m_SettlePending, so the check below passes unless another caller cleared the
        // flag in between.
        RecalculateSettlingExpirationTimeCounts( isRbwActive);

        // We always have to delay the software by the amount of time in settling to ensure
        // that glitching for non-RBW settling does not occur */
        if (this.m_SettlePending)
        {
          // Example: deadline 1,005,000 and now 1,002,000 leave 3,000 counts. With VBW active and
          // 300 VBW counts, the total wait is 3,300 counts.
          ulong now = CalculateAbsoluteCountsFromuS(0);
          if (m_SettlingExpirationTimeCounts > now)
          {
            // Calculate how much further to the settling time
           waitCounts = m_SettlingExpirationTimeCounts - now;
          }
        }

        // And vbw settling Counts. We assume VBW settling counts is always active.
        if (isVbwActive)
          waitCounts += m_VbwSettlingTimeCounts;

        // Check for a runaway rbw stup time
        if (waitCounts > this.m_MaxSettleTimeCounts)
        {
          // The wait is clipped to the 60-second cap and a critical trace is logged.
          PhysicsTrace.Trace(TraceEventType.Critical, "HadsHardwareSettling.WaitForSettling() - Queued settling time exceeds limits, clipping");
          waitCounts = m_MaxSettleTimeCounts;
        }

        // Wait for the hold off
        waitSec = (double)waitCounts / TimeBase.TimeBaseFreq;
        // Blocks the calling thread for the full remaining time; the lock is not held during the
        // wait.
        SystemTimer.Tarry(waitSec); //delay hold off

        // Clears the combined deadline and the pending flag; the non-RBW deadline is left and is
        // pulled up to the present on the next recalculation.
        m_SettlingExpirationTimeCounts = 0;
        this.m_SettlePending = false;
    }


    //*****************************************************************************************
    //*                        return the current settling time remaining
    //*****************************************************************************************
    public double CurrentSettlingTimeSec(bool isVbwActive)
    {
      return CurrentSettlingTimeSec( isVbwActive, true);
    }
 
    /// <summary>
    /// Computes the same wait as WaitForSettling without sleeping or clearing anything. The
    /// recalculation still marks a settle pending.
    /// </summary>
    public double CurrentSettlingTimeSec( bool isVbwActive, bool isRbwActive)
    {
      long waitCounts=0;
      double waitSec=0.0;
      RecalculateSettlingExpirationTimeCounts( isRbwActive);

      // We always have to delay the software by the amount of time in settling to ensure
      // that glitching for non-RBW settling does not occur */
      if (this.m_SettlePending)
      {
        ulong tmpNow = CalculateAbsoluteCountsFromuS(0);
        // The unsigned difference is cast to long, so a deadline that has passed shows up as
        // negative and is clamped to 0.
        waitCounts = (long)(m_SettlingExpirationTimeCounts - tmpNow);
        if (waitCounts < 0)
          waitCounts = 0;
      }

      // And vbw settling Counts. We assume VBW settling counts is always active.
      if (isVbwActive)
        waitCounts += m_VbwSettlingTimeCounts;

      // Check for a runaway rbw stup time
      if (waitCounts > (long)(ulong)this.m_MaxSettleTimeCounts)
      {
        PhysicsTrace.Trace(TraceEventType.Critical, "HadsHardwareSettling.CurrentSettlingTimeSec() - Remaining settling time exceeds limits, clipping");
        waitCounts = m_MaxSettleTimeCounts;
      }

      // Wait for the hold off
      waitSec = (double)waitCounts / (double)TimeBase.TimeBaseFreq;
      // Converts the clipped count to seconds; with a 10 MHz time base, 3,300 counts return
      // 0.00033 s.
      return waitSec;
  }


    //*****************************************************************************************
    //*                        Private Methods
    //*****************************************************************************************

    private void RecalculateSettlingExpirationTimeCounts(bool isRbwActive)
    {
      // Runs under the same instance lock as QueueSettlingTimeuSec.
      Monitor.Enter(this);

      // If the non-RBW expiration time past, move up to current time
      ulong now = CalculateAbsoluteCountsFromuS(0);
      // A non-RBW deadline in the past is raised to the present, so the RBW counts are added to
      // the present time rather than to a stale deadline.
      if (now > m_NonRbwExpirationTimeCounts)
        m_NonRbwExpirationTimeCounts = now;

      this.m_SettlingExpirationTimeCounts = m_NonRbwExpirationTimeCounts;
      // Example: non-RBW deadline 1,005,000 and 2,000 RBW counts give 1,007,000. With RBW inactive
      // the deadline stays 1,005,000.
      if (isRbwActive)
        this.m_SettlingExpirationTimeCounts += this.m_RbwSettlingTimeCounts;

      // Now mark that a settle has been pended
      this.m_SettlePending = true;
      Monitor.Exit(this);
    }

    //*******************************************************************************
    //*          Calculate an absolute counts value from a reference time
    //*******************************************************************************
    private ulong CalculateAbsoluteCountsFromuS(uint extraMicroSeconds)
    {
      // The current time-base count is the reference. The microsecond offset is converted at the
      // time-base frequency and truncated to whole counts, so an offset of 0 returns the present
      // count.
      ulong time = (ulong)TimeBase.TimeBaseCount;
      double tbFreq = TimeBase.TimeBaseFreq;
      uint rbwExtraCounts = (uint)(tbFreq * extraMicroSeconds * 1e-6);
      return time + rbwExtraCounts;
    }

    //*******************************************************************************
    //*          Convert a count to seconds
    //*******************************************************************************
    private double ConvertCountToSec(ulong count)
    {
      long tbFreq = TimeBase.TimeBaseFreq;
      double sec = (double)count / (double)tbFreq;
      return sec;
    }

  }

}

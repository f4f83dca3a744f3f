using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

using Agilent.Common.MemoryManager;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.DSPSignal;

using NativeDefinitions;
using EMC = Agilent.CommonBaseband.HWControl.EMC;
using RTSA = Agilent.CommonBaseband.HWControl.RTSA;

namespace HADS.SigAcq
{
	/// <summary>
	///	Logical Hardware Class for T2Receiver
	/// </summary>
	public class T2Receiver : LogicalMeasHW
	{
		protected const double sm_T2MaxSampleRateNarrowBand = 1e8;
		protected const double sm_T2MaxSampleRateNarrowBandRev1 = 1e8;
		protected const double sm_T2MaxSampleRateWideBandRev1 = 1e8;
		protected const double sm_T2MinSampleRate = 10.0;
		protected const double sm_T2AdcClockRateNarrowBand = 1e8;
		protected const double sm_T2AdcClockRateNarrowBandRev1 = 1e8;
		protected const double sm_T2AdcClockRateWideBandRev1 = 2e8;
		protected const double sm_T2AdcEffectiveNumberOfBitsNarrowBandRev1 = 14.0;
		protected const double sm_T2AdcEffectiveNumberOfBitsWideBandRev1 = 12.0;
		protected const double sm_LowBandwidthIfFrequency = -2.25e7;
		protected const double sm_LowBandwidthIfFrequencyRev1 = -2.25e7;
		protected const double sm_WideBandwidthIfFrequencyRev1 = 2.5e8;
		protected const double sm_SweptBucketIfFrequency = 1.5e7;
		protected const double sm_SweptBucketMediumIfFrequency = 2.425e8;
		protected const double sm_MaxRamAccumulatorRate = 2e7;
		protected const int sm_T2Adc2Gain_0dB = 8;

		/// <summary>
		/// Minimum recovery time in seconds after a change of the center frequency.
		/// </summary>
		protected const double sm_NominalLOSettingTime = 0.0005;
		
		/// <summary>
		/// An scale factor to be multiplied to the estimated transit delay to adjust
		/// the delay that will be used to determine the recovery time.
		/// </summary>
		protected const double sm_TransitTimeScaling = 1.5;

		/// <summary>
		///	The backus name registered in the hardware file for this driver (Only necessary if more than one driver
		///	implements this LogicalHW).
		/// </summary>
		public string DriverName;

		public ManagedLatch ml_AdcDcmReset = null;
		public ManagedLatch ml_AdcDcmLocked = null;
		public ManagedLatch ml_ReceiverCommand = null;
		public ManagedLatch ml_FeldsparCtrlReset = null;
		public ManagedLatch ml_FeldsparPllReset = null;
		public ManagedLatch ml_ReceiverDcmReset = null;
		public ManagedLatch ml_FeldsparPllLocked = null;
		public ManagedLatch ml_FeldsparCClkLocked = null;
		public ManagedLatch ml_SysDcmReset = null;
		public ManagedLatch ml_SysDcmLocked = null;
		public ManagedLatch ml_MemDcmReset = null;
		public ManagedLatch ml_MemDcmLocked = null;
		public ManagedLatch ml_IDelayCtrlReset = null;
		public ManagedLatch ml_IDelayCtrlReady = null;
		public ManagedLatch ml_Adc1DelayReset = null;
		public ManagedLatch ml_Adc2DelayReset = null;
		public ManagedLatch ml_ReceiverDcmPhaseReset = null;
		public ManagedLatch ml_FeldsparPllLvds = null;
		public ManagedLatch ml_FpgaRevision = null;

		/// <summary>
		/// Used to turn on/off the tail compensation.
		/// </summary>
		public bool m_TurnOnTailCompensation = true;

		protected ArraySegmentEx<int> m_ArraySegment;
		protected int m_PrevFeldsparTapCount;
		protected GenovaFrequencyReference m_GenovaFrequencyReference;
		protected ReceiverApiWrapper m_ReceiverApi;
		protected T2ClockDistribution m_T2ClockDistribution;
		protected MemoryController m_T2MemoryController;
		protected T2AdcSystem m_T2AdcSystem;
		protected HWCapabilitiesContainer m_hwCapability;
		protected FeldsparT2Trigger m_FeldsparT2Trigger;
		protected TriggerOutManager m_TriggerOutManager;
		protected ListSeqTrigger m_ListSeqTrig;
		protected SacqReceiverConfig m_Config;
		protected int m_AvailableChannels;
		protected bool m_Dither;
		protected int m_Revision;
		protected double[] m_GainCompensationPerChannel;
		protected bool[] m_EnabledChannels;
		protected ReceiverInputFilter m_MyInputFilter;
		protected DeepCaptureInfo m_CurrentCaptureInfo;
		protected double m_GainAdjustment;
		protected bool m_CheckRecoveryTimeWithException;
		protected bool m_Force1024;

		protected class PllSettings
		{
			public const int pllForCmult0 = 0xC426;
			public const int pllForCmult1 = 0xC266;
			public const int pllForCmult2 = 0xE1A6;
			public const int pllForCmult3 = 0xE1A6;
		}

		/// <summary>
		///	Constructor for the T2Receiver class
		/// </summary>
		public T2Receiver()
		{
			m_Revision = 0;
			m_GainAdjustment = .1;
			m_ArraySegment = null;
			m_CheckRecoveryTimeWithException = true;
			m_Force1024 = false;
		}

		/// <summary>
		/// Dither getter/setter property
		/// </summary>
		public bool Dither
		{
			get { return m_Dither; }
			set
			{
				// Only set it to the hardware if it's changed or a sync is forced
				if ((value != m_Dither) || m_sync)
				{
					// It has changed, so record the new value
					m_Dither = value;

					if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
					{
						if (m_Dither == true)
							m_ReceiverApi.ReceiverApi.RxFpga.Adc.DitherCtrl = 1;
						else
							m_ReceiverApi.ReceiverApi.RxFpga.Adc.DitherCtrl = 0;
		
						m_ReceiverApi.ReceiverApi.RxFpga.Adc.Apply(true); 
					}
				}
			}
		}

		/// <summary>
		/// Accessor for the current configuration
		/// </summary>
		public SacqReceiverConfig CurrentConfig { get { return m_Config; } }

		/// <summary>
		/// Read Only - Returns the input sample rate for Narrow Band data at ADC clock rate
		/// </summary>
		public double InputSampleRateNarrowBand
		{
			get
			{
				if(m_Revision < 1)
				{
					return sm_T2MaxSampleRateNarrowBand;
				}
				else
				{
					return 5e7;
				}
			}
		}

		/// <summary>
		/// Read Only - Returns the input sample rate for Wide Band data at ADC clock rate
		/// </summary>
		public double InputSampleRateWideBand
		{
			get
			{
				return sm_T2MaxSampleRateWideBandRev1;
			}
		}

		/// <summary>
		/// Read Only - Returns the maximum sample rate for Narrow Band data
		/// </summary>
		public double MaxSampleRateNarrowBand 
		{
			get
			{
				if (m_Revision < 1)
				{
					return sm_T2MaxSampleRateNarrowBand;
				}
				else
				{
					return sm_T2MaxSampleRateNarrowBandRev1;
				}
			}
		}

		/// <summary>
		/// Read Only - Returns the maximum sample rate for Wide Band data
		/// </summary>
		public double MaxSampleRateWideBand
		{
			get
			{
				return sm_T2MaxSampleRateWideBandRev1;
			}
		}
		
		/// <summary>
		/// Read Only - Returns the minimum sample rate for data
		/// </summary>
		public double MinSampleRate 
		{
			get
			{
				return sm_T2MinSampleRate;
			}
		}

		/// <summary>
		/// Read Only - Returns the center frequency required to get a LowBandWidth IF Frequency
		/// </summary>
		public double LowBandwidthIfFrequency 
		{
			get
			{
				if(m_Revision < 1)
				{
					return sm_LowBandwidthIfFrequency;
				}
				else
				{
					return sm_LowBandwidthIfFrequencyRev1;
				}
			}
		}

		/// <summary>
		/// Read Only - Returns the required Center Frequency for the IF Frequency
		/// </summary>
		public double WideBandwidthIfFrequency
		{
			get
			{
				return sm_WideBandwidthIfFrequencyRev1;
			}
		}

		/// <summary>
		/// Read Only - Returns the Center Frequency for Wide Band IF Swept Mode
		/// </summary>
		public double SweptBucketIfFrequency
		{
			get
			{
				return sm_SweptBucketIfFrequency;
			}
		}

		/// <summary>
		/// Read Only - Medium Bandwidth IF frequency
		/// </summary>
		public double SweptBucketMediumIfFrequency
		{
			get
			{
				return sm_SweptBucketMediumIfFrequency;
			}
		}

		/// <summary>
		/// Read Only - Returns the Number of Channels Available
		/// </summary>
		public int AvailableChannels { get { return m_AvailableChannels; } }

		/// <summary>
		/// Read Only - Returns the maximum accumulation rate of the RAM Accumulator
		/// </summary>
		public double MaxRamAccumulatorRate
		{
			get
			{
				return sm_MaxRamAccumulatorRate;
			}
		}

		/// <summary>
		/// Read only - Returns the current Input mode
		/// </summary>
		public InputModeEnum InputMode
		{
			get
			{
				if(m_Revision < 1)
				{
					return InputModeEnum.Differential;
				}
				else
				{
					return InputModeEnum.SingleEnded;
				}
			}
		}

		/// <summary>
		/// Returns the Maximum Capture Samples
		/// </summary>
		public ulong MaxCaptureSamples
		{
			get
			{
				ulong MaxSamples = 0;
				if(m_T2MemoryController != null)
				{
					ulong SegmentSize = m_T2MemoryController.AvailableMemoryInMegaBytes/8;
					// A quarter of the available megabytes, counted in units of 2^20 samples, sets
					// the cap. With 1024 MB the cap is 128 * 1048576 = 134217728 samples. Without
					// a memory controller it is 0.
					MaxSamples = SegmentSize * (1024*1024);
				}
				return MaxSamples;
			}
		}

		/// <summary>
		/// Returns the Minimum Capture Samples
		/// </summary>
		public uint MinCaptureSamples
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Read only ReceiverApiWrapper property
		/// </summary>
		public ReceiverApiWrapper ReceiverApi { get{ return m_ReceiverApi; }}

		/// <summary>
		/// The capture information related to the DeepCapture
		/// </summary>
		public DeepCaptureInfo CurrentCaptureInfo
		{
			get
			{
				return m_CurrentCaptureInfo;
			}
			set
			{
				m_CurrentCaptureInfo = value;  
			}
		}

		/// <summary>
		/// Bind to run-time hardware. In this method, we will connect to the Driver and HAL objects we need to access.
		/// </summary>
		/// <param name="hwMgr">Reference to the run-time HardwareManager object.</param>
		public override void Bind(HardwareManager hwMgr)
		{
			//Get latches
			ml_AdcDcmReset.Bind(hwMgr);
			ml_AdcDcmLocked.Bind(hwMgr);
			ml_ReceiverCommand.Bind(hwMgr);
			ml_FeldsparCtrlReset.Bind(hwMgr);
			ml_FeldsparPllReset.Bind(hwMgr);			
			ml_ReceiverDcmReset.Bind(hwMgr);
			ml_FeldsparPllLocked.Bind(hwMgr);
			ml_FeldsparCClkLocked.Bind(hwMgr);

			ml_FpgaRevision.Bind(hwMgr);

			int Data = 0;

			// The FPGA revision is read before the second group of latches is bound, because those
			// latches are bound only on revision 1 and later.
			if (ml_FpgaRevision != null)
			{
				if(ml_FpgaRevision.Bound)
				{
					ml_FpgaRevision.Get(ref Data);
					m_Revision = Data;
				}
			}

			if (m_Revision >= 1)
			{
				ml_SysDcmReset.Bind(hwMgr);
				ml_SysDcmLocked.Bind(hwMgr);
				ml_MemDcmReset.Bind(hwMgr);
				ml_MemDcmLocked.Bind(hwMgr);
				ml_IDelayCtrlReset.Bind(hwMgr);
				ml_IDelayCtrlReady.Bind(hwMgr);
				ml_Adc1DelayReset.Bind(hwMgr);
				ml_Adc2DelayReset.Bind(hwMgr);
				ml_ReceiverDcmPhaseReset.Bind(hwMgr);
				ml_FeldsparPllLvds.Bind(hwMgr);
			}
		
			// Get Genova Frequency Reference
			m_GenovaFrequencyReference = hwMgr.GetHardware("FrequencyReference") as GenovaFrequencyReference;

            m_ReceiverApi = hwMgr.GetHardware("T2ReceiverApiWrapper") as ReceiverApiWrapper;

			m_T2ClockDistribution = hwMgr.GetHardware("T2ClockDistribution") as T2ClockDistribution;

			m_T2MemoryController = hwMgr.GetHardware("T2MemoryController") as MemoryController;

			m_T2AdcSystem = hwMgr.GetHardware("T2AdcSystem") as T2AdcSystem;

			m_FeldsparT2Trigger = hwMgr.GetHardware("FeldsparT2Trigger") as FeldsparT2Trigger;

			m_TriggerOutManager = hwMgr.GetHardware("TriggerOutManager") as TriggerOutManager;

			m_ListSeqTrig = hwMgr.GetHardware("ListSeqTrigger") as ListSeqTrigger;
			
			m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer")
				as HWCapabilitiesContainer;

		}

		/// <summary>
		///	Initialize the instrument. Called once at startup of the instrument.
		/// </summary>
		public override void Init()
		{
			// While m_sync is true, property setters write to hardware even if the cached value
			// matches. It is cleared at the end of Init.
			m_sync = true;
			
			//The ReceiverApiWrapper must have been bound before we can start configuring the
			//receiver API
			if (m_ReceiverApi != null)
			{
				if (m_ReceiverApi.Calibrator == null)
				{
					m_ReceiverApi.Calibrator = new Dif40Calibration();
				}
				
				InitHardware();
				
				if (m_ReceiverApi.ReceiverApi != null)
				{
					// Get the number of receiver channels available
					m_AvailableChannels = m_ReceiverApi.ReceiverApi.Channels.Length;
					
					// Create m_GainCompensationPerChannel with a length equal to the number of
					// available receiver channels
					m_GainCompensationPerChannel = new double[m_AvailableChannels];
					m_EnabledChannels = new bool[m_AvailableChannels];
					
					//Reset the receiver registers that will affect our captures.
					m_ReceiverApi.ReceiverApi.Reset();
					m_ReceiverApi.ReceiverApi.Configuration = Receiver.Configurations.OneChannelIF;
					m_ReceiverApi.ReceiverApi.DigitalInput = Receiver.DigitalInputs.ADC;
					for (int i=0; i< AvailableChannels; i++)
					{
						// Settings for channel 0
						if (i == 0)
						{
							m_ReceiverApi.ReceiverApi.Channels[i].InputDataSelect = ReceiverChannel.DataSelection.ADCCapture;
						}
						// Non-default setting for the other channels
						else
						{
							m_ReceiverApi.ReceiverApi.Channels[i].InputDataSelect = ReceiverChannel.DataSelection.None;
						}

						m_ReceiverApi.ReceiverApi.Channels[i].InputFilter.Shape
							= Filter.FilterShapes.Sinc0Order;
						//Initialize the receiver defaults
						m_ReceiverApi.ReceiverApi.Channels[i].BlockSize = 1024;
						m_ReceiverApi.ReceiverApi.Channels[i].BlocksPerCapture = 1;
						m_ReceiverApi.ReceiverApi.Channels[i].InputSampleRate
							= InputSampleRateNarrowBand;
						m_ReceiverApi.ReceiverApi.Channels[i].SampleRate
							= MaxSampleRateNarrowBand;
						
						m_ReceiverApi.ReceiverApi.Channels[i].CenterFrequency = 0;

						m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Alpha = 0.2;
						m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Bandwidth = 0.8;
						m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Delay = 0.0;
						m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Shape
							= Filter.FilterShapes.Sinc0Order;
						m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.TapCount = 256;

						m_ReceiverApi.ReceiverApi.Channels[i].OutputDataType  = ReceiverChannel.DataTypes.Complex;
					}
					m_ReceiverApi.ReceiverApi.Apply(true);

					//Stop the receiver until we need it
					m_ReceiverApi.ReceiverApi.Stop();
				}
				
				if (m_MyInputFilter == null)
				{
					m_MyInputFilter = (ReceiverInputFilter)m_ReceiverApi.InputFilterFactory();
				}
			}
			
			m_sync = false;
		}
		/// <summary>
		/// Pre-sets up the receiver prior to the actual capture.  In particular, it resets the appropriate filters 
		/// </summary>
		/// <returns>true if configuration transfer successful, false otherwise</returns>
		public bool PreSetupReceiver()
		{
			for (int i = 0; i < AvailableChannels; i++)
			{
				m_ReceiverApi.ChannelFilters(i).Reset();
			}
			return true;
		}
		/// <summary>
		///	Do the actual configuring of the receiver
		/// </summary>
		/// <returns>true if configuration transfer successful, false otherwise</returns>
		public bool SetupReceiver(SacqReceiverConfig config)
		{
			bool success = false;
			
			//Verify that the receiver is already initialized
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{

				//Save the current state of various members to be restored for the next call
				SetCurrentConfig(config);

				m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write(0x38E0087F);

				m_ReceiverApi.ReceiverApi.MultiCaptureMode = false;

				// Turn off all measurements. This is intended to be used to enable only capture mode.
				m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = RTSA.MeasurementType.None;
				
				if (config.RequestType != SacqReqTypes.EMCTimeDomainAcq &&
					config.RequestType != SacqReqTypes.EMCMonitorSpectrumAcq)
				{
					m_ReceiverApi.ReceiverApi.EMC.ActiveMeasurement = EMC.MeasurementType.None;
				}

				m_ReceiverApi.ReceiverApi.CalFilterAutoScaling
					= config.CalFilterAutoScaling;

				// Channels are configured only when the config covers every available channel.
				// Otherwise nothing is written and false is returned.
				if (AvailableChannels <= config.ReceiverChannelConfigArray.Length)
				{
					m_ReceiverApi.ReceiverApi.Configuration = Receiver.Configurations.OneChannelIF;
					m_ReceiverApi.ReceiverApi.DigitalInput = Receiver.DigitalInputs.ADC;

					Dif40Calibration cal = m_ReceiverApi.ReceiverApi.Calibration as Dif40Calibration;
					if(cal != null)
					{
						cal.ReverseFrequency = config.ReverseFrequency;
					}

					//Set/Reset the settings for each channel
					for (int i=0;i<AvailableChannels; i++)
					{
						m_ReceiverApi.ReceiverApi.Channels[i].ContinuousMode	= false;
						m_ReceiverApi.ReceiverApi.Channels[i].TriggerSource		= ReceiverChannel.TriggerSources.None;

						SetupReceiverInput (config.ReceiverChannelConfigArray[i].ChannelDataInput, i);

						m_ReceiverApi.ReceiverApi.Channels[i].SampleRate
							= LimitSampleRate(config.ReceiverChannelConfigArray[i].SampleRate,
							config.AdcDirect, config.IFType);
						m_ReceiverApi.ReceiverApi.Channels[i].InputSampleRate	= GetInputSampleRate();
						m_ReceiverApi.ReceiverApi.Channels[i].SyncFreeRun = false;

						m_MyInputFilter.SetShape((uint)i,
							ReceiverApiWrapper.GetFilterShapeSetting(config.ReceiverChannelConfigArray[i].InputFilterShape));

						if ( config.ReceiverChannelConfigArray[i].InputFilterShape !=
							ChannelFilterShapeEnum.Bypass )
						{
							m_MyInputFilter.SetMode((uint)i, Filter.FilterModes.IIR);
							m_MyInputFilter.SetAlpha((uint)i,
								config.ReceiverChannelConfigArray[i].InputFilterAlpha);
							m_MyInputFilter.SetBandwidth((uint)i,
								config.ReceiverChannelConfigArray[i].InputFilterBandwidth);
							m_MyInputFilter.SetDelay((uint)i, config.ReceiverChannelConfigArray[i].InputFilterDelay);

							if (config.ReceiverChannelConfigArray[i].InputFilterShape ==
								ChannelFilterShapeEnum.FIRUser)
							{
								m_MyInputFilter.SetTapCount((uint)i,
									config.ReceiverChannelConfigArray[i].InputFilterTapCount	);
								m_MyInputFilter.SetTaps((uint)i,
									config.ReceiverChannelConfigArray[i].InputFilterTaps	);
							}
						}

						m_ReceiverApi.ReceiverApi.Channels[i].BlockSize =
							LimitAcquiredPoints(config,
								i);

						m_ReceiverApi.ReceiverApi.Channels[i].BlocksPerCapture =
							config.ReceiverChannelConfigArray[i].BlocksPerCapture;
						m_ReceiverApi.ReceiverApi.Channels[i].CenterFrequency =
							config.ReceiverChannelConfigArray[i].CenterFrequency;

						m_ReceiverApi.ChannelFilters(i).AddChannelSettings(config.ReceiverChannelConfigArray[i].ChannelFilterAlpha,
								config.ReceiverChannelConfigArray[i].ChannelFilterBandwidth,
								config.ReceiverChannelConfigArray[i].ChannelFilterShape,
								config.ReceiverChannelConfigArray[i].ChannelFilterTapCount,
								config.ReceiverChannelConfigArray[i].ChannelFilterMode,
								config.ReceiverChannelConfigArray[i].ChannelFilterDelay,
								config.ReceiverChannelConfigArray[i].ChannelFilterTaps);

						m_ReceiverApi.ApplyChannelFilter(i);

						m_ReceiverApi.ApplyFlatness(i, false);

						m_ReceiverApi.SetupInputFilter(i);
						
						SetupReceiverOutput (
							config.ReceiverChannelConfigArray[i].OutputDataType, i);

						if (BitPacking32Bits(config, i))
						{
							m_ReceiverApi.ReceiverApi.Channels[i].DataSampleSize 
								= ReceiverChannel.DataSizes.Int32;
						}
						else
						{
							m_ReceiverApi.ReceiverApi.Channels[i].DataSampleSize 
								= ReceiverChannel.DataSizes.Int16;
						}

						m_ReceiverApi.ReceiverApi.Channels[i].AutoDataOutput
							= !config.ReceiverChannelConfigArray[i].DeepCapture;

						//Set Accumulation mode and setting
						m_ReceiverApi.ReceiverApi.Channels[i].Accumulation.Mode
							= config.ReceiverChannelConfigArray[i].AccumulationMode;

						if (config.ReceiverChannelConfigArray[i].AccumulationMode !=
							AccumulationModeEnum.None)
						{
							m_ReceiverApi.ReceiverApi.Channels[i].BlocksPerCapture =
								config.ReceiverChannelConfigArray[i].AccumulationCount;
							m_ReceiverApi.ReceiverApi.Channels[i].TriggerPeriod =
								config.ReceiverChannelConfigArray[i].AccumulationPeriod;
						}
						else
						{
							m_ReceiverApi.ReceiverApi.Channels[i].TriggerPeriod = 0;
						}
					}

					SetupReceiverAuxiliaryMux(config);

					//If this is an adcDirectCapture, set the options flag
					if (config.AdcDirect)
					{
						m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.AdcDirectCapture;
					}
					else
					{
						m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.None;
					}

					if (config.SynchUpReceiver == true)
						m_ReceiverApi.ReceiverApi.Apply(); 

					success = true;
				}
			}
			
			return success;
		}

		/// <summary>
		///	Configure the receiver for a list sequence of acquisitions (IF sweep).
		/// </summary>
		/// <param name="config">The IF measurement configuration.</param>
		/// <param name="listConfig">The top level list/IFsweep point level configuration.</param>
		/// <param name="listResult">The top level list/IFsweep point result for storing results and computed error corrections.</param>
		/// <param name="rxGainCompensation">A place holder for iq capture gain compenation scale factor</param>
		/// <param name="ampErrorsIfbwGain">An amplitude error for the input IFBW path as a whole uncorrected</param>
		/// <param name="flatnessSet">The flatness set corrections for front-end only.</param>
		/// <param name="abortHandler">The driver abort handler used to monitor fast hardware sweeps and bail out.</param>
		/// <returns>true if configuration transfer successful, false otherwise</returns>
		public virtual bool SetupReceiver(SacqReceiverConfig config, 
			SacqListSeqConfig listConfig, 
			SacqListSeqResult listResult,
			double[] rxGainCompensation,
			double ampErrorsIfbwGain,
			ArrayList flatnessSet,
			AbortHandler abortHandler)
		{
			bool success = false;

			//Verify that the receiver is already initialized
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				Receiver rx = m_ReceiverApi.ReceiverApi;
				// FeldsparTapCount is static on Receiver, so setting it here affects every
				// receiver instance.
				Receiver.FeldsparTapCount = 1024;
				ReceiverChannel iqChannel = rx.Channels[0];
				ReceiverChannel pwrChannel = rx.Channels[1];

				//Save the current state of various members to be restored for the next call
				SetCurrentConfig(config);

				rx.Stop();

				m_MyInputFilter.SetShape(0, Filter.FilterShapes.Sinc0Order);
				m_MyInputFilter.SetShape(1, Filter.FilterShapes.Sinc0Order);

				m_TriggerOutManager.SetupTrigger1Out(m_TriggerOutManager.CurrentTrigger1OutConfig);
				m_TriggerOutManager.SetupTrigger2Out(m_TriggerOutManager.CurrentTrigger2OutConfig);

				m_ListSeqTrig.SetupT2InternalTrigOutput(listConfig.InternalTriggerOutput);

				Dif40Calibration cal = rx.Calibration as Dif40Calibration;

				cal.ReverseFrequency = true;
				rx.RTSA.ActiveMeasurements = RTSA.MeasurementType.None;
				rx.EMC.ActiveMeasurement = EMC.MeasurementType.None;
				
				// Select the IF frequency and calibration path from the IF type
				if (listConfig.IFType == IFTypes.Wideband)
				{
					iqChannel.CenterFrequency = WideBandwidthIfFrequency;
					pwrChannel.CenterFrequency = WideBandwidthIfFrequency;

					cal.Path = Dif40Calibration.Paths.Wideband;
				}
				else
				{
					iqChannel.CenterFrequency
						= LowBandwidthIfFrequency;
					pwrChannel.CenterFrequency
						= LowBandwidthIfFrequency;
					
					cal.Path = Dif40Calibration.Paths.Narrowband;
				}

				iqChannel.TriggerMode = ReceiverChannel.TriggerModes.Single;
				iqChannel.TriggerHoldoff = 0;
				iqChannel.BlockSize = 4;
				iqChannel.OutputDataType = ReceiverChannel.DataTypes.MagnitudeSquared;
				iqChannel.DataSampleSize = ReceiverChannel.DataSizes.Int16;
				iqChannel.Accumulation.Mode = AccumulationModes.RAM;
				
				// The power channel result goes to a fixed 2048-entry segment, allocated on every
				// call.
				iqChannel.CaptureSegment = rx.MemoryManager.Allocate(2048, CaptureMemoryType.SampleRateDependent);

				rx.SyncScope = SyncScopes.Full;
				pwrChannel.SyncFreeRun = true;

				rx.MultiCaptureMode = true;

				rx.Stop();
				
				// Clear the hardware events used by the acquisition loop.
				ReceiverEvents clearEvents
					= ReceiverEvents.AdcDataDone
					| ReceiverEvents.MagTrig1 | ReceiverEvents.RunningChannelB
					| ReceiverEvents.FifoDne1 | ReceiverEvents.RunningChannelA
					| ReceiverEvents.MagTrig0 | ReceiverEvents.FifoDne0
					| ReceiverEvents.FRun0 | ReceiverEvents.FRun1;

				rx.ClearEvents(clearEvents);

				rx.Configuration = Receiver.Configurations.OneChannelIF;
				rx.DigitalInput = Receiver.DigitalInputs.ADC;

				SetupReceiverInput(InputModeEnum.SingleEnded, 0);
				SetupReceiverInput(InputModeEnum.SingleEnded, 1);

				iqChannel.InputSampleRate = GetInputSampleRate();
				pwrChannel.InputSampleRate = GetInputSampleRate();
				
				rx.AuxiliaryMuxConnections = 0;

				rx.Options = ReceiverOptions.None;
				
				Dif40Calibration cal2 = rx.Calibration as Dif40Calibration;
				if (cal2 != null)
				{
					cal2.ReverseFrequency = true;
				}
				
				// Zero out user registers
				for (int i = 0; i < 4; i++)
				{
					rx.WriteUserRegister(i, 0);
				}

				// Per acquisition variables
				int acqCount = Math.Min(listConfig.NumAcquisitions, listConfig.Acquisitions.Length);
				SacqListSeqAcqConfig prevAcq = new SacqListSeqAcqConfig();
				double dTA0 = 0;// Transit dly for channel 0 of the current acq
				double dTA1 = 0;// Transit dly for channel 1 of the current acq
				double dPrevTA0 = 0;// Transit dly for channel 0 of the prev acq
				double dPrevTA1 = 0;// Transit dly for channel 1 of the prev acq
				double prevPowerSampleRate = 0;
				int prevTargetCount = 0;

				for (int acqIx = 0; acqIx < acqCount; acqIx++)
				{
					SacqListSeqAcqConfig thisAcq
						= listConfig.Acquisitions[acqIx];

					// The tap count is set back to 1024 at the start of every acquisition, so a
					// drop to 128 by CheckRecoveryTime applies only to the acquisition that needed
					// it.
					Receiver.FeldsparTapCount = 1024;

					prevTargetCount = rx.ControlStream.Count;
					bool repeat = false;
					// An acquisition is configured at least once and reconfigured only when
					// CheckRecoveryTime asks for a retry. On a retry the control stream count is
					// rewound to where this acquisition began, so the commands written for the
					// failed attempt are overwritten instead of appended.
					do
					{
						if (repeat)
						{
							rx.ControlStream.Count = prevTargetCount;
						}

						m_ReceiverApi.CurrentReceiverFlatnessSet = flatnessSet[acqIx] as ReceiverFlatnessSet;
						m_ReceiverApi.ApplyFlatness(0, false);
						m_ReceiverApi.ApplyFlatness(1, false);

						// Taps are reloaded only on the first acquisition or when the tap count
						// differs from the previous acquisition. Reloading them every time would
						// spend time the recovery budget does not include.
						if(Receiver.FeldsparTapCount != m_PrevFeldsparTapCount
							|| acqIx == 0)
						{
							cal2.NeedApply = CalApplyMask.AppliesToApplyTapsOnly | cal.NeedApply;
						}

						m_ReceiverApi.SetupInputFilter(0);
						m_ReceiverApi.SetupInputFilter(1);

						pwrChannel.SampleRate = thisAcq.SampleRate;

						bool bp32Bits = BitPacking32Bits(CaptureBitPackingEnum.FillWithHighQualityData, 
							listConfig.IFType, thisAcq.SampleRate, false);
						pwrChannel.DataSampleSize = bp32Bits
							? ReceiverChannel.DataSizes.Int32
							: ReceiverChannel.DataSizes.Int16;
						listResult.Acquisitions[acqIx].BitPacking32Bits = bp32Bits;

						pwrChannel.BlockSize = thisAcq.AcquisitionPoints;
						if (bp32Bits)
						{
							// Same even-size rule as LimitAcquiredPoints: 1001 points are captured
							// as 1002 when packed.
							pwrChannel.BlockSize += thisAcq.AcquisitionPoints % 2;
						}
						pwrChannel.CaptureSegment = thisAcq.CaptureSegment;

						// Setup the channel filter.
						double delay;
						if(thisAcq.ChannelFilterShape == ChannelFilterShapeEnum.FIRUser)
						{
							delay = thisAcq.ChannelFilterDelay;
						}
						else
						{
							delay = thisAcq.ChannelFilterTapCount / 2;
						}
						m_ReceiverApi.ChannelFilters(1).SetChannelSettings(thisAcq.ChannelFilterAlpha,
							thisAcq.ChannelFilterBandwidth,
							thisAcq.ChannelFilterShape,
							thisAcq.ChannelFilterTapCount,
							Filter.FilterModes.Normal,
							delay,
							thisAcq.ChannelFilterTaps);

						pwrChannel.TriggerDelay = 0;
						iqChannel.TriggerDelay = 0;
						pwrChannel.TriggerHoldoff = 0;
						iqChannel.TriggerHoldoff = 0;
						pwrChannel.TriggerSource = ReceiverChannel.TriggerSources.None;
						iqChannel.TriggerSource = ReceiverChannel.TriggerSources.None;

						// On a retry, Apply is passed true so every setting is written again,
						// including the ones that did not change between passes.
						rx.Apply(repeat);
						m_ReceiverApi.ApplyChannelFilter(1);

						// Compute the gain compensation value for this acquisition.
						rxGainCompensation[acqIx]
							= ComputeGainCompensation(thisAcq.FeGainPoint - m_ReceiverApi.FlatnessVideoShift + ampErrorsIfbwGain);

						thisAcq.TriggerConfig.ReceiverALevelCompensation = rxGainCompensation[acqIx];
						thisAcq.TriggerConfig.ReceiverBLevelCompensation = rxGainCompensation[acqIx];

						// Setup the trigger outs.
						SetTriggerOut(rx, thisAcq);

						// Setup the power accumulation
						SacqListSeqPowerAccConfig pwrAccConfig = null;
						if (thisAcq.PowerAccumulations.Length > 0)
						{
							pwrAccConfig = thisAcq.PowerAccumulations[0];
							iqChannel.InputDataSelect = ReceiverChannel.DataSelection.ADCCapture;
							iqChannel.TriggerHoldoff = 0;
							iqChannel.TriggerDelay = pwrAccConfig.PwrAccOffset;

							SetupPowerChannel(iqChannel, pwrAccConfig);
						
							if(listResult.Acquisitions[acqIx].PwrAccResults[0] == null)
							{
								listResult.Acquisitions[acqIx].PwrAccResults[0]
									= new SacqListSeqPwrAccResult();
							}
							listResult.Acquisitions[acqIx].PwrAccResults[0].ScaleFactor
								= iqChannel.AccumulationScaleFactor;
						}
						else
						{
							//Disable the power accumulation channel
							iqChannel.InputDataSelect = ReceiverChannel.DataSelection.None;
							m_ReceiverApi.ChannelFilters(0).SetChannelSettings(0, 0,
								ChannelFilterShapeEnum.Bypass, 0, Filter.FilterModes.Normal, 0, null);
							m_ReceiverApi.ApplyChannelFilter(0);
						}

						// Compute the trigger holdoff from the previous acquisition.
						SacqTriggerConfig trigConfig = thisAcq.TriggerConfig;
						// The holdoff is measured from the previous trigger. It covers the
						// previous acquisition time plus its recovery, plus its trigger delay
						// (less channel 1 transit for External1 triggers) when it had fewer than
						// two power accumulations. Otherwise the delay of its last power
						// accumulation is subtracted.
						double tHoldoff = 0;
						if (acqIx != 0)
						{
							tHoldoff = prevAcq.AcquisitionTime;
							tHoldoff += prevAcq.AcquisitionRecovery;
							
							if(prevAcq.PowerAccumulations.Length < 2)
							{
								tHoldoff += prevAcq.TriggerConfig.TriggerDelaySec;
								if(prevAcq.TriggerConfig.TriggerType == TriggerSource.External1)
								{
									// dTA1 still holds the previous acquisition's channel 1
									// transit here, because it is reassigned only further down in
									// this iteration.
									tHoldoff -= dTA1 / prevAcq.SampleRate;
								}
							}
							else
							{
								SacqListSeqPowerAccConfig prevConfig
									= prevAcq.PowerAccumulations[
									prevAcq.PowerAccumulations.Length-1];
								tHoldoff -= prevConfig.PwrAccDelay;
							}
						}

						trigConfig.TriggerHoldoff = tHoldoff;
						
						// Power accumulation trigger is delayed by the power accumulation delay.
						SacqTriggerConfig pwrAccTrig = new SacqTriggerConfig();				
						pwrAccTrig.copyFrom(trigConfig);
						if (thisAcq.PowerAccumulations.Length > 0)
						{
							// The power accumulation channel fires PwrAccDelay later than the IQ
							// channel from the same trigger. For External1 triggers it waits for
							// both the external trigger and P1.
							pwrAccTrig.TriggerDelaySec += pwrAccConfig.PwrAccDelay;
						}
						if (thisAcq.TriggerConfig.TriggerType == TriggerSource.External1 )
						{
							pwrAccTrig.TriggerType =
								TriggerSource.ExternalAndP1;
						}
						
						// Setup the receiver channel triggers.
						SetupReceiverTriggerForList(pwrAccTrig, 0, abortHandler);
						SetupReceiverTriggerForList(trigConfig, 1, abortHandler);

						int iqDelaySamples = pwrChannel.TriggerDelay;
						if (bp32Bits)
						{
							// Packed 32-bit samples hold IQ pairs, so the delay is rounded toward
							// zero to an even count: 7 becomes 6 and -7 becomes -6. The part of
							// the requested delay that whole samples cannot express is kept as
							// TriggerDelayRemainderInSecs.
							iqDelaySamples = Math.Abs(iqDelaySamples) / 2 * 2 * Math.Sign(iqDelaySamples);
						}
						double iqDelaySeconds =  iqDelaySamples / pwrChannel.SampleRate;
						listResult.Acquisitions[acqIx].TriggerDelayRemainderInSecs =
							trigConfig.TriggerDelaySec - iqDelaySeconds;
					
						rx.SyncScope = SyncScopes.Full;
						iqChannel.TriggerArmRequired = false;

						rx.Apply();

						listResult.Acquisitions[acqIx].CaptureSettings = rx.GetCaptureSettings();

						// Start the control stream
						if (acqIx == 0)
						{
							rx.ControlStream.Enabled = true;
							rx.ControlStream.Count = 0;
							rx.ControlStream.Connect();
							rx.WaitForEvent(ReceiverEvents.FRun1);
						}
						rx.WriteUserRegister(1, 1);

						m_ReceiverApi.ReceiverApi.Apply();

						dTA1 = rx.EstimateTransitDelay(1);
						double dTransitDelaySec = dTA1 / pwrChannel.SampleRate;

						// Check that the power accumulation delay is not shorter than the minimum.
						if(thisAcq.PowerAccumulations.Length > 0
							&& trigConfig.TriggerType == TriggerSource.External1)
						{
							// The check assumes a fixed IQ capture of 1022 samples. The first
							// power accumulation may not start before the transit delay, less that
							// capture length at the power rate, less the trigger delay.
							int iqLengthSamples = 1022;
							double dFeldSparTimeInitial = dTransitDelaySec
								- (iqLengthSamples - 1) / pwrAccConfig.SampleRate
								- trigConfig.TriggerDelaySec;

							if (pwrAccConfig.PwrAccDelay < dFeldSparTimeInitial)
							{
								StringBuilder sb = new StringBuilder();
								sb.Append(String.Format("At Acquisition {0}, ", (acqIx+1).ToString()));
								sb.Append(String.Format(
									"the Power accumulation delay time ({0:e}s) at #1 is less than the minimum delay time {1:e}s",
									pwrAccConfig.PwrAccDelay, dFeldSparTimeInitial));
								throw new Exception(sb.ToString());
							}
						}

						rx.Start();

						// Arm the trigger of channel 1.
						int armChannel = 1;
						// The arm argument is a bit mask, so 1 << 1 = 2 arms only channel 1.
						rx.TriggerArm(1 << armChannel);
						rx.WriteUserRegister(1, 2);
							
						if(thisAcq.PowerAccumulations.Length > 0)
						{
							// Tail compensation starts from the second acquisition, because the
							// tail is the residue left by the previous acquisition at an offset
							// equal to its recovery.
							if (acqIx > 0 && m_TurnOnTailCompensation)
							{
								double offsetSecs
									= prevAcq.AcquisitionRecovery;
								double tailGain = 0;
								bool applyToRam
									= TailCompensationData(thisAcq, prevAcq, offsetSecs, out tailGain);
								if (applyToRam == true)
								{
									pwrChannel.ScalingFactorOn = true;
									iqChannel.ScalingFactorOn = true;

									// sm_T2MinSampleRate is 10.0, so this evaluates 10^(dB/20),
									// turning the tail gain in dB into a linear amplitude factor.
									// For example, 6 dB gives about 1.995 and -6 dB about 0.501.
									double scaleFactor
										= Math.Pow(sm_T2MinSampleRate,
										tailGain / 20.0);
									pwrChannel.ScalingFactor = scaleFactor;
									iqChannel.ScalingFactor = scaleFactor;
									rx.Apply();
								}
								else
								{
									pwrChannel.ScalingFactorOn = false;
									iqChannel.ScalingFactorOn = false;
									rx.Apply();
								}
							}
							rx.WaitForEvent(ReceiverEvents.RunningChannelA);
							
							// Update the tail compensation in steps during the power accumulation.
							if (acqIx > 0 && m_TurnOnTailCompensation)
							{
								// The 10.0 taken from sm_T2MinSampleRate is used here as a step
								// length in microseconds. A power accumulation of 1000 samples at
								// 1 MHz lasts 1 ms, which gives floor(1e-3 / 10e-6) = 100 steps.
								double minInSamples = sm_T2MinSampleRate;
								int numTailChanges
									= (int)(Math.Floor(((pwrAccConfig.PwrAccSamples / pwrAccConfig.SampleRate) / (minInSamples * 1e-6))));
								for (int i = 0; i < numTailChanges; i++)
								{
									double offsetSecs
										= (pwrAccConfig.PwrAccOffset / pwrAccConfig.SampleRate)
										+ prevAcq.AcquisitionRecovery
										+ i * minInSamples * 1e-6;
									double tailGain = 0;
									bool applyToRam
										= TailCompensationData(thisAcq, prevAcq, offsetSecs, out tailGain);
									if (applyToRam == true)
									{
										double scaleFactor
											= Math.Pow(sm_T2MinSampleRate,
											tailGain / 20.0);

										pwrChannel.ScalingFactorOn = true;
										iqChannel.ScalingFactorOn = true;
										pwrChannel.ScalingFactor = scaleFactor;
										iqChannel.ScalingFactor = scaleFactor;
										rx.Apply();

										// 1e7 * 10 / 1e6 = 100 timer ticks, which is one 10 us
										// step if the timer counts at 10 MHz.
										UInt32 delayTicks
											= (UInt32)(1.0e7 * minInSamples / 1e6);
										rx.ClearEvents(ReceiverEvents.Timer);
										rx.SetTimer(delayTicks);
										rx.WaitForEvent(ReceiverEvents.Timer);
										rx.Apply();
									}
									else
									{
										// Once the tail data runs out (no data, or an offset of 2
										// ms or more), scaling is turned off and the remaining
										// steps are skipped, because every later offset is larger.
										pwrChannel.ScalingFactorOn = false;
										iqChannel.ScalingFactorOn = false;
										rx.Apply();
										break;
									}
								}
							}
							// After the first power accumulation, the IQ channel is retriggered
							// one shot at a time by SetupPowerAcc, and channel 1 triggering is
							// disabled.
							pwrChannel.TriggerSource = ReceiverChannel.TriggerSources.Disabled;
							iqChannel.TriggerSource = ReceiverChannel.TriggerSources.ProceedOneShot;
						}

						rx.WriteUserRegister(1, 3);

						int offsetAdc = 0;
						// With more than one power accumulation, the first accumulation's ADC
						// offset is seeded for SetupPowerAcc. That offset is minus the trigger
						// delay, plus the transit delay for External1 triggers, converted at the
						// input sample rate.
						if (thisAcq.PowerAccumulations.Length > 1)
						{
							double offsetSecs = -trigConfig.TriggerDelaySec;
							if (trigConfig.TriggerType == TriggerSource.External1)
							{
								offsetSecs += dTransitDelaySec;
							}

							offsetAdc = (int)(offsetSecs * iqChannel.InputSampleRate);
						}
						SetupPowerAcc(rx, thisAcq, listResult.Acquisitions[acqIx], ref offsetAdc, acqIx);

						dTA0 = Receiver.EstimateTransitDelay(rx, 0, 0); 

						// Valid recovery time is only checked on the second acquisition onwards.
						if(acqIx > 0)
						{
							repeat = CheckRecoveryTime(rx, thisAcq, prevAcq,
								dTA0, dTA1, dPrevTA0, dPrevTA1,
								iqChannel.SampleRate,
								pwrChannel.SampleRate,
								prevPowerSampleRate,
								m_PrevFeldsparTapCount,
								acqIx,
								tHoldoff
								);
						}
					} while (repeat);

					//Notify the driver this acquisition has been configured
					rx.WriteUserRegister(1, 4);

					if (thisAcq.PowerAccumulations.Length > 0)
					{
						// The order of waits follows the hardware order: power FIFO, ADC data,
						// then the IQ FIFO.
						rx.WaitForEvent(ReceiverEvents.FifoDne0);
					}
					
					rx.WriteUserRegister(1, 5);

					rx.WaitForEvent(ReceiverEvents.AdcDataDone);

					//Acquisition complete.
					rx.WriteUserRegister(1, 6);

					rx.SaveTriggerState(1);

					rx.WaitForEvent(ReceiverEvents.FifoDne1);

					rx.WriteUserRegister(1, 7);

					//Tell the caller the number of completed acquisitions
					rx.WriteUserRegister(0, acqIx+1);

					// Mark the Event Channel
					rx.SetMarkEvent();

					// The previous-acquisition state is updated only after the hardware reports
					// completion, so the next iteration's holdoff and recovery checks use settings
					// that actually ran.
					prevAcq.copyFrom(thisAcq);
					m_PrevFeldsparTapCount = Receiver.FeldsparTapCount;

					dPrevTA0 = dTA0;
					dPrevTA1 = dTA1;
					prevPowerSampleRate = iqChannel.SampleRate;
				}
				
				// Notify that the Acquisition Loop has exited
				rx.WriteUserRegister(1, 30);
				rx.SetMarkEvent();
				
				success = true;
			}
			
			return success;
		}
		
		/// <summary>
		///	Do the actual configuring of the receiver to support RTSA
		/// </summary>
		/// <returns>true if configuration transfer successful, false otherwise</returns>
		public bool SetupReceiver(SacqReceiverConfig config, SacqRealTimeSAConfig rtsaConfig)
		{
			if (!m_ReceiverApi.ReceiverApi.RTSA.Available)
			{
				throw new Exception("DIF FPGA does not support RTSA");
			}

			// The plain setup runs first because it turns all RTSA measurements off. The histogram
			// settings below must come after it.
			bool success = SetupReceiver(config);

			if (success)
			{
				m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = RTSA.MeasurementType.Histogram;
				m_ReceiverApi.ReceiverApi.RTSA.FrequencyBins = rtsaConfig.HistogramFrequencySize;
				m_ReceiverApi.ReceiverApi.RTSA.AmplitudeBins = rtsaConfig.HistogramMagnitudeSize;
				m_ReceiverApi.ReceiverApi.RTSA.DisplayMultiplier
					= m_ReceiverApi.ReceiverApi.RTSA.AmplitudeScaleToDisplayMultiplier(
					rtsaConfig.AmplitudeScale);
				m_ReceiverApi.ReceiverApi.RTSA.DisplayOffset
					= m_ReceiverApi.ReceiverApi.RTSA.AmplitudeOffsetToDisplayOffset(
					rtsaConfig.AmplitudeOffset);

				m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = MuxConnections.DebugAdc0Port0Converted;
				m_ReceiverApi.ReceiverApi.Channels[0].BlockSize = 1024;
				m_ReceiverApi.ReceiverApi.Channels[0].BlocksPerCapture = 25600;
			}

			return success;
		}

		/// <summary>
		///	Do the actual configuring of the receiver to support APD
		/// </summary>
		/// <returns>true if configuration transfer successful, false otherwise</returns>
		public bool SetupReceiver(SacqReceiverConfig config, SacqApdConfig ApdConfig)
		{
			// The histogram is cleared before setup, while the previous register values can still
			// be saved and restored around the clear.
			ClearHistogram();

			bool success = SetupReceiver(config);

			if (success)
			{
				m_ReceiverApi.ReceiverApi.Channels[0].ChannelFilter.Shape = 
					Filter.FilterShapes.MovingAverage;
				m_ReceiverApi.ReceiverApi.APD.ApdRunning			= true;
				m_ReceiverApi.ReceiverApi.APD.FeldsparOffsetOutA	= (int)ApdConfig.Offset;
				m_ReceiverApi.ReceiverApi.APD.IShift				= (int)ApdConfig.Shift;

				// Set histogram measurement type and accumulation mode
				double sampleRate = m_ReceiverApi.ReceiverApi.Channels[0].SampleRate;
				m_ReceiverApi.ReceiverApi.Channels[0].ContinuousMode = true;
				m_ReceiverApi.ReceiverApi.Channels[0].OutputDataType = ReceiverChannel.DataTypes.Magnitude;
				m_ReceiverApi.ReceiverApi.Channels[0].Accumulation.Mode = AccumulationModes.Histogram;
				m_ReceiverApi.ReceiverApi.Channels[0].Accumulation.HistogramISize = 10;	// (10)-->1024 bins
				// Out of range values for histogram, either clamped on the endpoints or thrown away
				m_ReceiverApi.ReceiverApi.Channels[0].Accumulation.HistogramOutOfRange = ApdConfig.HistogramOutOfRange;
				// This Apply is needed before the block sizing, because the histogram registers
				// must be programmed first.
				m_ReceiverApi.ReceiverApi.Apply(true); // Needed to get hist relevant regs programmed

				// Set channel measurement time and block size. Block size max limit of 1 Gsamp.
				double dMeasTime = sampleRate * ApdConfig.MeasTime;
				// Determine number of blocks captured
				int numBlocks = 1;
				// Each block is limited to 1e9 samples, so the measurement is halved and the block
				// count doubled until it fits. 3e9 samples becomes 4 blocks of 7.5e8.
				while (dMeasTime > 1e9)
				{
					dMeasTime /= 2.0;
					numBlocks  *= 2;
				}
				m_ReceiverApi.ReceiverApi.Channels[0].BlockSize = (int)dMeasTime;
				m_ReceiverApi.ReceiverApi.Channels[0].BlocksPerCapture = numBlocks;
				m_ReceiverApi.ReceiverApi.Channels[0].TriggerMode = ReceiverChannel.TriggerModes.Single;
				m_ReceiverApi.ReceiverApi.Channels[0].TriggerArmRequired = false;
				m_ReceiverApi.ReceiverApi.Apply(true);

				// These writes go straight to the FPGA after the API Apply, so they are not
				// overwritten by the receiver's own register values.
				m_ReceiverApi.ReceiverApi.RxFpga.Meas0.IShift = 16 + (int)ApdConfig.Shift;
				m_ReceiverApi.ReceiverApi.RxFpga.Meas0.QShift = 16;
				m_ReceiverApi.ReceiverApi.RxFpga.Apply(false);

				m_ReceiverApi.ReceiverApi.Feldspar.OffsetOutA.I = (int)ApdConfig.Offset;
				m_ReceiverApi.ReceiverApi.Feldspar.Apply();

				// Reset events
				m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.FifoDne0 |
					ReceiverEvents.MagTrig0 | ReceiverEvents.RunningChannelA | ReceiverEvents.ADCCapA);
			}

			return success;
		}

		/// <summary>
		///	Do the actual configuring of the receiver to support EMC
		/// </summary>
		/// <returns>true if configuration transfer successful, false otherwise</returns>
		public bool SetupReceiver(SacqReceiverConfig config, SacqEMCTimeDomainConfig emcTimeDomainConfig)
		{
			bool emiSetupError = false;
			if (!m_ReceiverApi.ReceiverApi.EMC.Available)
			{
				throw new Exception("DIF FPGA does not support the EMC block");
			}
			
			m_ReceiverApi.ReceiverApi.EMC.NumberOfDetectors =
				emcTimeDomainConfig.NumDetectors;

			EMC.EMIDetectorModeType detType = EMC.EMIDetectorModeType.QPeak;
			for (int i = 0; i < emcTimeDomainConfig.DetectionModes.Length; i++)
			{
				// Decide which detectors we're using:
				if (i < emcTimeDomainConfig.NumDetectors)
				{
					switch (emcTimeDomainConfig.DetectionModes[i])
					{
						case EMIDetector.PeakMax:
							detType = EMC.EMIDetectorModeType.Peak;
							break;
						case EMIDetector.Average:
							detType = EMC.EMIDetectorModeType.Average;
							break;
						case EMIDetector.PeakMin:
							detType = EMC.EMIDetectorModeType.Min;
							break;
						case EMIDetector.QuasiPeak:
							detType = EMC.EMIDetectorModeType.QPeak;
							break;
						case EMIDetector.CISPR_PK:
							detType = EMC.EMIDetectorModeType.PeakAB;
							break;
						case EMIDetector.CISPR_QP:
							detType = EMC.EMIDetectorModeType.QPeakA;
							break;
						case EMIDetector.CISPR_AV:
							detType = EMC.EMIDetectorModeType.QPeakB;
							break;
						case EMIDetector.IEEE_AV:
							detType = EMC.EMIDetectorModeType.Min;
							break;
					}
				}
				else
				{
					detType = EMC.EMIDetectorModeType.QPeak;
				}

				// Finally actually set the EMI detector:
				if (m_ReceiverApi.ReceiverApi.EMC.SetDetectorModes(detType, i))
				{
					emiSetupError = true;
				}
			}

			m_ReceiverApi.ReceiverApi.EMC.NumberOfDetectors = emcTimeDomainConfig.NumDetectors;

			m_ReceiverApi.ReceiverApi.EMC.FindCISPRDetectors(emcTimeDomainConfig.RBW);
			// With fewer than two bins per RBW, the window is made twice the FFT length.
			int N = 1;
			if (emcTimeDomainConfig.NumberOfBinsPerRBW < 2)
			{
				N = 2;
			}
			double totalTapsNeeded = emcTimeDomainConfig.FFTSize * N;
			double maxOverlap  = m_ReceiverApi.ReceiverApi.EMC.FindMaxOverlap(emcTimeDomainConfig.NumberOfBinsPerRBW,
				emcTimeDomainConfig.RBW,
				emcTimeDomainConfig.FFTSize);
			
			// The shift equals the window length times the non-overlapping fraction. A 1024-tap
			// window at 75 % overlap shifts by ceil(1024 * 0.25) = 256. It never drops below 1.
			double shiftByN = Math.Ceiling(totalTapsNeeded/(1.0/((100.0-maxOverlap)/100.0)));
			if (shiftByN < 1)
			{
				shiftByN = 1;
			}

			// Lengths are written as log2, rounded up: an FFT of 1000 is written as 10. N = 1
			// gives a window length of 0 and N = 2 gives 1.
			m_ReceiverApi.ReceiverApi.EMC.FFTLength = (int)Math.Ceiling(Math.Log(emcTimeDomainConfig.FFTSize, 2));
			m_ReceiverApi.ReceiverApi.EMC.WindowLength = (int)Math.Ceiling(Math.Log(N, 2));

			m_ReceiverApi.ReceiverApi.EMC.SetSampleRate(
				config.ReceiverChannelConfigArray[0].SampleRate);
			
			m_ReceiverApi.ReceiverApi.EMC.SetDwellTime(
				emcTimeDomainConfig.DwellTime);
			
			bool sidebandOnly = false;
			bool sidebandWithCarrier = false;
			// If any detector failed to set, the window taps are built for sidebands only.
			sidebandOnly = emiSetupError;
			
			// Below 100 kHz RBW, or for monitor spectrum, the ordinary window taps are used with
			// the overlap programmed above. Otherwise Tukey taps are used and the shift is passed
			// in directly.
			if (emcTimeDomainConfig.RBW < 100000 ||
				emcTimeDomainConfig.SacqReqType == SacqReqTypes.EMCMonitorSpectrumAcq)
			{
				sidebandWithCarrier = false;
				if (emcTimeDomainConfig.SacqReqType == SacqReqTypes.EMCMonitorSpectrumAcq)
				{
					sidebandWithCarrier = true;
				}
				m_ReceiverApi.ReceiverApi.EMC.OverlapFactor  = (int)shiftByN;

				m_ReceiverApi.ReceiverApi.EMC.SetWindowTaps(
					(int)totalTapsNeeded, 
					emcTimeDomainConfig.FFTSize,
					emcTimeDomainConfig.NumberOfBinsPerRBW,
					emcTimeDomainConfig.RBW,
					sidebandWithCarrier,
					sidebandOnly);
			}
			else
			{
				m_ReceiverApi.ReceiverApi.EMC.SetTukeyWindowTaps(
					(int)totalTapsNeeded,
					emcTimeDomainConfig.FFTSize,
					emcTimeDomainConfig.NumberOfBinsPerRBW,
					(int)shiftByN,
					emcTimeDomainConfig.RBW,
					sidebandOnly);
			}
			m_ReceiverApi.ReceiverApi.EMC.ConfigEMIParameters();

			// Turn on the EMC measurement
			if (emcTimeDomainConfig.SacqReqType == SacqReqTypes.EMCMonitorSpectrumAcq)
			{
				m_ReceiverApi.ReceiverApi.EMC.ActiveMeasurement = EMC.MeasurementType.EMISpectrum;
			}
			else
			{
				m_ReceiverApi.ReceiverApi.EMC.ActiveMeasurement = EMC.MeasurementType.EMITime;
			}

			// The plain setup runs last, and it leaves the EMC measurement alone for the EMC
			// request types, so the detector setup made here survives.
			return this.SetupReceiver(config);
		}
		
		/// <summary>
		///	Start or Re-start the receiver after it's been configured
		/// </summary>
		/// <param name="doApply"> if true, calls the receiver API Apply() </param>
		public void Start(bool doApply)
		{
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				// Must apply contents of capture registers before they are started
				if (doApply)
				{
					m_ReceiverApi.ReceiverApi.Apply();
				}
				m_ReceiverApi.ReceiverApi.Start();
			}
		}

		/// <summary>
		///	Stop the Receiver if it is currently running
		/// </summary>
		public void Stop()
		{
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				m_ReceiverApi.ReceiverApi.ControlStream.Enabled = false;
				m_ReceiverApi.ReceiverApi.ControlStream.Disconnect();
				m_ReceiverApi.ReceiverApi.Stop();
			}
		}
		
		/// <summary>
		/// Clears the APD Histogram
		/// </summary>
		public void ClearHistogram()
		{
			// Save original states
			int origControlVal = m_ReceiverApi.ReceiverApi.RxFpga.Control.Value;
			MuxConnections origMuxVal = m_ReceiverApi.ReceiverApi.RxFpga.Mux.Enable;
			int origMeasCtrlVal = m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Ctrl;
			int origMeasBlockVal = m_ReceiverApi.ReceiverApi.RxFpga.Meas0.BlockFill;
			int origMeasBlocksRegisterVal = m_ReceiverApi.ReceiverApi.RxFpga.Meas0.BlocksRegister;
			int origMeasHistVal = m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Hist;
			int origMeasTrigDelayVal = m_ReceiverApi.ReceiverApi.RxFpga.Meas0.TrigDelay;
			int origCapVal = m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Ctrl;
			int origCapLenVal = m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Len;

			// Write safe values to specific registers
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Meas0_ForceIdle = 1;
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Meas1_ForceIdle = 1;
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Apply(false);
			m_ReceiverApi.ReceiverApi.RxFpga.Mux.Enable = (MuxConnections)0x440000;
			m_ReceiverApi.ReceiverApi.RxFpga.Mux.Apply(false);
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Ctrl = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.MagTrigMode = 3;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Pack = 0x1;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.BlockFill = 0x1;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Blocks = 0x0;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Accumulate = 0x0;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Hist = 0x0;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.TrigDelay = 0x0;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Apply(false);
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Ctrl = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.DblBuf = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Len = 2047;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.ReadClr = 1;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Apply(true);

			// Initialize histogram
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Meas0_ForceIdle = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Apply(false);
			m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x40);
			m_ReceiverApi.ReceiverApi.IOPort.Wait(100);	// Wait to make sure it's cleared

			// Write back original values
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Ctrl = origMeasCtrlVal;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.BlockFill = origMeasBlockVal;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.BlocksRegister = origMeasBlocksRegisterVal;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Hist = origMeasHistVal;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.TrigDelay = origMeasTrigDelayVal;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Apply(false);
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Ctrl = origCapVal;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Len = origCapLenVal;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Apply(false);
			m_ReceiverApi.ReceiverApi.RxFpga.Mux.Enable = origMuxVal;
			m_ReceiverApi.ReceiverApi.RxFpga.Mux.Apply(false);
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Value = origControlVal;
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Apply(false);
		}

		/// <summary>
		///	Retrieve the data from the receiver's fifo
		/// </summary>
		/// <param name="channel">ReceiverChannel to retrieve</param>
		/// <param name="output">Data structure to return data in</param>
		/// <param name="abortHandler">Used to check if the Driver abort has been called</param>
		/// <returns>bool indicating if desired amount of data was read from the receiver
		/// before returning. False if failure</returns>
		public bool GetData(int channel, SacqReceiverChannelResult output, AbortHandler abortHandler)
		{
			bool success = true;
			bool overload = false;
			bool isAborting = false;
			
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				try
				{
					CurrentCaptureInfo = null;

					// In cases where DeepCapture is true, the capture is left in the
					// receiver memory and only its completion is verified here
					if (m_Config.ReceiverChannelConfigArray[channel].DeepCapture)
					{
						//Wait for capture to be complete
						if (channel == 0)
						{
							success = VerifyCaptureComplete(abortHandler,ReceiverEvents.ADCCapA);
						}
						else
						{
							success = VerifyCaptureComplete(abortHandler,ReceiverEvents.ADCCapB);
						}

						// Account for the Cal filter gain in the gain compensation value
						if (this.CurrentCaptureInfo != null)
						{
							// With automatic cal filter scaling, the cal filter scale is divided
							// back out of the stored gain compensation.
							if (m_ReceiverApi.ReceiverApi.CalFilterAutoScaling)
							{
								this.CurrentCaptureInfo.ReceiverGainCompensation =
									m_Config.ReceiverChannelConfigArray[channel].GainCompensation /
									m_ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();
							}
							else
							{
								this.CurrentCaptureInfo.ReceiverGainCompensation =
									m_Config.ReceiverChannelConfigArray[channel].GainCompensation;
							}
						}
					}
					//Otherwise, we can read the data now from the receiver hardware
					else
					{
						//Listen for an Abort
						using (DriverPortContext drvCtx = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
						{
							switch (output.ReceiverSignal.Data.DataType)
							{
								case DataType.Double:
									ArraySegment<double> seg = new ArraySegment<double>(
										(double[])output.ReceiverSignal.Data.Buffer,
										output.ReceiverSignal.Data.Offset,
										output.ReceiverSignal.Data.Length);

									m_ReceiverApi.ReceiverApi.GetData(channel, seg, out overload,
										m_Config.ReceiverChannelConfigArray[channel].GainCompensation,
										-1, abortHandler.getAbortEvent(ref isAborting));
									break;

								case DataType.Float:
									ArraySegment<float> segF = new ArraySegment<float>(
										(float[])output.ReceiverSignal.Data.Buffer,
										output.ReceiverSignal.Data.Offset,
										output.ReceiverSignal.Data.Length);

									m_ReceiverApi.ReceiverApi.GetData(channel, segF, out overload,
										m_Config.ReceiverChannelConfigArray[channel].GainCompensation,
										-1, abortHandler.getAbortEvent(ref isAborting));
									break;

								default:
									throw new Exception("T2Receiver::GetData() - Signal buffer data type is unsupported. Use double or float");
							}
						}
					}
				}
				catch (Exception)
				{
					success = false;
				}
				finally
				{
					// Stop listening for an Abort
					abortHandler.releaseAbortEvent();
				}

				if (success && !isAborting)
				{
					// A BlocksPerCapture of 0 is treated as 1, a capture of one block.
					int blocksPerCapture = m_ReceiverApi.ReceiverApi.Channels[channel].BlocksPerCapture == 0
						? 1 : m_ReceiverApi.ReceiverApi.Channels[channel].BlocksPerCapture;

					output.AcquiredPoints = m_ReceiverApi.ReceiverApi.Channels[channel].BlockSize
						* blocksPerCapture;

					output.SampleRate = m_ReceiverApi.GetSampleRate(channel);
					output.ReceiverSignal.SamplePeriod = 1.0 / output.SampleRate;
				}
				else
				{
					// On failure or abort, zero points are reported and the rate and sample period
					// are set to Double.MinValue.
					output.AcquiredPoints = 0;
					output.SampleRate = Double.MinValue;
					output.ReceiverSignal.SamplePeriod = Double.MinValue;
				}

				// The overload flag from the read itself is used only for 16-bit samples. For
				// 32-bit samples the ADC over-range event bits are read instead.
				if (m_ReceiverApi.ReceiverApi.Channels[channel].DataSampleSize == ReceiverChannel.DataSizes.Int16)
				{
					output.OverLoadDetected = overload;
				}
				else
				{
					output.OverLoadDetected = CheckADCOverloadBits();
				}
			}

			return success;
		}
		
		/// <summary>
		///	Retrieve the histogram from the Receiver's RAM Histogram
		/// </summary>
		/// <param name="channel">ReceiverChannel to retrieve</param>
		/// <param name="dataSize">Size of each sample</param>
		/// <param name="output">Data structure to return data in</param>
		/// <param name="useOverflow">Should the data come from the overflow histogram</param>
		/// <param name="scale">Scale of the data</param>
		/// <param name="abortHandler">Used to check if the Driver abort has been called</param>
		/// <returns>bool indicating if data was read from the receiver</returns>
		public bool GetData(int channel, int dataSize, SacqRealTimeSAResult output, bool useOverflow, double scale,
							AbortHandler abortHandler)
		{
			bool isAborting = false;
			bool gotData = false;

			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				try
				{
					using (DriverPortContext drvCtx = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
					{
						if (useOverflow == true)
						{
							ArraySegment<int> segInt = new ArraySegment<int>(
								(int[])output.OverflowHistogramSignal.Data.Buffer,
								output.OverflowHistogramSignal.Data.Offset,
								output.OverflowHistogramSignal.Data.Length);

							m_ReceiverApi.ReceiverApi.GetRawData(channel, segInt, Win32ApiConstants.Infinite, abortHandler.getAbortEvent(ref isAborting));
						}
						else
						{
							ArraySegment<int> segInt = new ArraySegment<int>(
								(int[])output.HistogramSignal.Data.Buffer,
								output.HistogramSignal.Data.Offset,
								output.HistogramSignal.Data.Length);

							m_ReceiverApi.ReceiverApi.GetRawData(channel, segInt, Win32ApiConstants.Infinite, abortHandler.getAbortEvent(ref isAborting));
						}
					}
				}
				finally
				{
					// Stop listening for an Abort
					abortHandler.releaseAbortEvent();
				}

				output.ADCOverRange = CheckADCOverloadBits();
				gotData = true;
			}
			return gotData;
		}

		/// <summary>
		///	Retrieve the histogram from the Receiver's APD histogram
		/// </summary>
		/// <param name="channel">ReceiverChannel to retrieve</param>
		/// <param name="dataSize">Size of each sample</param>
		/// <param name="output">Data structure to return data in</param>
		/// <param name="useOverflow">Not used</param>
		/// <param name="scale">Scale of the data</param>
		/// <param name="abortHandler">Used to check if the Driver abort has been called</param>
		/// <returns>bool indicating if APD data was read from the receiver</returns>
		public bool GetData(int channel, int dataSize, SacqApdResult output, bool useOverflow, double scale,
							AbortHandler abortHandler)
		{
			bool isAborting = false;
			bool gotData = false;

			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				using (DriverPortContext drvCtx = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
				{
					try
					{
						ArraySegment<int> segInt = new ArraySegment<int>(
							(int[])output.HistogramSignal.Data.Buffer,
							output.HistogramSignal.Data.Offset,
							output.HistogramSignal.Data.Length);

						m_ReceiverApi.ReceiverApi.GetRawData(channel, segInt, -1, abortHandler.getAbortEvent(ref isAborting));
					}
					finally
					{
						// Stop listening for an Abort
						abortHandler.releaseAbortEvent();
					}

					output.ADCOverRange = CheckADCOverloadBits();
					gotData = true;
				}
			}
			return gotData;
		}

		/// <summary>
		///	Retrieve raw ADC data from the receiver
		/// </summary>
		/// <param name="channel">ReceiverChannel to retrieve</param>
		/// <param name="output">Data structure to return data in</param>
		/// <param name="abortHandler">Used to abort on stop key press</param>
		/// <returns>false if the read was aborted, true otherwise</returns>
		public bool GetRawData(int channel, SacqADCResult output, AbortHandler abortHandler)
		{
			bool isAborting = false;

			if(m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				try
				{
					using (DriverPortContext drvCtx = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
					{
						ArraySegment<int> segInt = new ArraySegment<int>(
							(int[])output.Signal.Data.Buffer,
							output.Signal.Data.Offset,
							output.Signal.Data.Length);
	
						m_ReceiverApi.ReceiverApi.GetRawData(channel, segInt, -1, abortHandler.getAbortEvent(ref isAborting));
					}
				}
				finally
				{
					// Stop listening for an Abort
					abortHandler.releaseAbortEvent();
				}
			}
			// Returns false only when the abort event fired. Read errors propagate as exceptions.
			return !isAborting;
		}
		
		/// <summary>
		/// Returns the receiver input sample rate
		/// </summary>
		/// <returns></returns>
		public double GetInputSampleRate()
		{
			double rate = 1.0;

			if (m_Config.IFType == IFTypes.Wideband)
			{
				rate = InputSampleRateWideBand;
			}
			else
			{
				rate = InputSampleRateNarrowBand;
			}
			
			return rate;
		}

		/// <summary>
		/// Send the control stream to the receiver
		/// </summary>
		/// <param name="abortHandler">the abort handler</param>
		/// <param name="overlapInfo">overlap for the operation</param>
		public void StartControlStream(AbortHandler abortHandler, NativeWrapper.OverlapInfoBase overlapInfo)
		{
			bool isAborting = false;

			try
			{
				using (DriverPortContext drvCtx = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler, overlapInfo, DriverPortContext.OverlapType.writeOverlap))
				{
					m_ReceiverApi.ReceiverApi.ControlStream.Send(-1, abortHandler.getAbortEvent(ref isAborting));
				}
			}
			finally
			{
				abortHandler.releaseAbortEvent();
			}
		}

		/// <summary>
		/// Waits for the given receiver capture event and records the capture information.
		/// </summary>
		/// <returns>true, if capture completes before return, false otherwise</returns>
		public bool VerifyCaptureComplete(AbortHandler abortHandler,ReceiverEvents chanDone)
		{
			bool success = false;
			bool abortFlag = false;

			DeepCaptureInfo info = new DeepCaptureInfo();

			if (m_ReceiverApi != null)
			{
				info.IFType = IFTypes.Wideband;
				info.ActiveChannels = 1;

				if (chanDone == ReceiverEvents.ADCCapA )
				{
					info.CaptureSize[0] = m_ReceiverApi.ReceiverApi.Channels[0].BlockSize
						* m_ReceiverApi.ReceiverApi.Channels[0].BlocksPerCapture;
				}
				else
				{
					info.CaptureSize[0] = m_ReceiverApi.ReceiverApi.Channels[1].BlockSize
						* m_ReceiverApi.ReceiverApi.Channels[1].BlocksPerCapture;
				}

				try
				{
					// Every exception from the wait is swallowed, so the caller sees only false.
					// CurrentCaptureInfo is set only on success.
					m_ReceiverApi.ReceiverApi.WaitForEvent(chanDone, Win32ApiConstants.Infinite, abortHandler.getAbortEvent(ref abortFlag));

					success = true;
					this.CurrentCaptureInfo = info;
				}
				catch (AbortException)
				{
				}
				catch (Agilent.CommonBaseband.HWControl.TimeoutException)
				{
				}
				catch
				{
				}
				finally
				{
					// Stop listening for an Abort
					abortHandler.releaseAbortEvent();
				}
			}
		    return success;
		}

	    /// <summary>
	    ///  Read captured data from the receiver's capture FIFO
	    /// </summary>
	    /// <param name="settings">Input settings</param>
	    /// <param name="results">Output results</param>
		public void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
		{
			bool abortFlag = false;
			bool readComplete = true;
			bool overRange = false;

			int chan = settings.Channel;
			ReceiverChannel.DataSizes sampleSize = ReceiverChannel.DataSizes.Int32;

			bool packed32;
			if (settings.CaptureSettings == null)
			{
				//Determine the sample size from the setting in the receiver channel
				packed32 = m_ReceiverApi.ReceiverApi.Channels[chan].DataSampleSize == ReceiverChannel.DataSizes.Int32;
			}
			else
			{
				//Determine the sample size from the actual capture that was done.
				packed32 = settings.CaptureSettings.Channel[chan].Pack == 2;
			}
			
			int offTmp, totalLengthTmp, capPointSizeTmp, oddOffset;
			if (packed32)
			{
				sampleSize = ReceiverChannel.DataSizes.Int32;

				oddOffset = (int)settings.Offset & 0x01;
				// Packed reads fetch whole 32-bit words, so an odd start offset pulls in one extra
				// sample in front. With offset 3 and length 4, oddOffset is 1, the read is ((4|1)
				// + 1) / 2 = 3 words from word 1 (samples 2 to 7), and the view then skips the
				// first sample.
				totalLengthTmp = (((int)settings.Length | oddOffset) + 1) / 2;

				offTmp = (int)(settings.Offset / 2);

				//Each iq pair is packed into a 32-bit integer
				capPointSizeTmp = 2;
			}
			else
			{
				sampleSize = ReceiverChannel.DataSizes.Int16;
				oddOffset = 0;
				totalLengthTmp = (int)settings.Length;
				offTmp = (int)settings.Offset;
				capPointSizeTmp = 1;
			}

			//Create a capture buffer
			ArraySegmentEx<int> segInt
				= MemoryManager.GetSegmentInt(totalLengthTmp * 2);

			ArraySegment<int> rawDataSegment = new ArraySegment<int>(segInt.InnerArray(),
				segInt.InnerLowerBound,
				segInt.Count);
								
			try
			{
				using (DriverPortContext drvCtx = new DriverPortContext(m_ReceiverApi.DevicePort, settings.AbortHandler))
				{
					if (settings.CaptureSettings != null)
					{
						m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, settings.CaptureSettings,
							offTmp, totalLengthTmp);
					}
					else
					{
						m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, offTmp * capPointSizeTmp,
							totalLengthTmp * capPointSizeTmp);
					}
					m_ReceiverApi.ReceiverApi.GetRawData(settings.Channel, rawDataSegment, Win32ApiConstants.Infinite, settings.AbortHandler.getAbortEvent(ref abortFlag));

					if (packed32)
					{
						// The view over the packed buffer is re-aimed past the extra leading
						// sample and trimmed to the requested length before scaling.
						rawDataSegment = new ArraySegment<int>(segInt.InnerArray(),
							segInt.InnerLowerBound + oddOffset,
							(int)settings.Length);
					}

					if (settings.OutputBuffer.GetType().Equals(typeof(double[])))
					{
						ArraySegment<double> outData = new ArraySegment<double>(
							(double[])settings.OutputBuffer);

						// Scales a buffer of ints by the scaling factor and put the output in the dataBuffer
						ReceiverChannel.ScaleData<double>(rawDataSegment, outData, ReceiverChannel.DataTypes.Complex,
							sampleSize, settings.GainCompensation, ref overRange);
					}
					else if (settings.OutputBuffer.GetType().Equals(typeof(float[])))
					{
						ArraySegment<float> outData = new ArraySegment<float>(
							(float[])settings.OutputBuffer);

						// Scales a buffer of ints by the scaling factor and put the output in the dataBuffer
						ReceiverChannel.ScaleData<float>(rawDataSegment, outData, ReceiverChannel.DataTypes.Complex,
							sampleSize, settings.GainCompensation, ref overRange);
					}
					else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<double>)))
					{
						ArraySegment<double> outData = new ArraySegment<double>(
							((ArraySegmentEx<double>)settings.OutputBuffer).InnerArray(),
							((ArraySegmentEx<double>)settings.OutputBuffer).InnerLowerBound,
							((ArraySegmentEx<double>)settings.OutputBuffer).Count);

						// Scales a buffer of ints by the scaling factor and put the output in the dataBuffer
						ReceiverChannel.ScaleData<double>(rawDataSegment, outData, ReceiverChannel.DataTypes.Complex,
							sampleSize, settings.GainCompensation, ref overRange);
					}
					else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<float>)))
					{
						ArraySegment<float> outData = new ArraySegment<float>(
							((ArraySegmentEx<float>)settings.OutputBuffer).InnerArray(),
							((ArraySegmentEx<float>)settings.OutputBuffer).InnerLowerBound,
							((ArraySegmentEx<float>)settings.OutputBuffer).Count);

						// Scales a buffer of ints by the scaling factor and put the output in the dataBuffer
						ReceiverChannel.ScaleData<float>(rawDataSegment, outData, ReceiverChannel.DataTypes.Complex,
							sampleSize, settings.GainCompensation, ref overRange);
					}
					else
					{
						PhysicsTrace.Trace(TraceEventType.Critical,
							"T2Receiver::ReadData() - Output buffer data type is not supported");
						readComplete = false;
					}
				}
			}
			catch (Exception except)
			{
				PhysicsTrace.TraceException("", except);
				readComplete = false;
			}
			finally
			{
				// Stop listening for an Abort
				settings.AbortHandler.releaseAbortEvent();

				//Free the buffer we allocated
				MemoryManager.ClearSegment(segInt);

				// SamplesRead and OverRange are written only on success. On failure the results
				// object keeps whatever it held before.
				if (readComplete)
				{
					results.SamplesRead = settings.Length;
					results.OverRange = overRange;
				}
			}
		}

		/// <summary>
		/// Computes the gain compensation value for the received data from the front end gain.
		/// </summary>
		/// <param name="feGainInDB">Front end gain in dB</param>
		/// <returns>Gain compensation factor</returns>
		public double ComputeGainCompensation(double feGainInDB)
		{
			double gainAdded = 1.0;

			// Front-end gain in dB becomes a linear attenuation, scaled by m_GainAdjustment (0.1
			// by default). A 20 dB gain gives 0.1 * 10^(-1) = 0.01, and 0 dB gives 0.1.
			gainAdded *= m_GainAdjustment * Math.Pow(sm_T2MinSampleRate,
				-feGainInDB / 20.0);
			return gainAdded;
		}

		/// <summary>
		/// Computes the tail compensation gain of an acquisition at a time offset
		/// from the polynomial tail data of the acquisition.
		/// </summary>
		/// <param name="acquisition">The acquisition holding the tail data.</param>
		/// <param name="prevAcquisition">The previous acquisition.</param>
		/// <param name="offsetSecs">Time offset in seconds.</param>
		/// <param name="value">The computed tail gain in dB.</param>
		/// <returns>True if a tail gain was computed, false otherwise.</returns>
		public bool TailCompensationData(SacqListSeqAcqConfig acquisition, SacqListSeqAcqConfig prevAcquisition, double offsetSecs, out double value)
		{
			bool ok = false;
			const double dwellTime = 5.0e-6;//5 us

			// The tail polynomial is indexed in 5 us steps counted from 50 us. An offset of 100 us
			// gives index (100e-6 - 50e-6) / 5e-6 = 10. Offsets under 50 us give a negative index,
			// and the cast truncates toward zero.
			int index = (int)((offsetSecs - dwellTime * 10) / dwellTime);
			// Tail data is used only below 2 ms. Past that, or with no data, the method reports
			// false and a gain of 0.
			if (acquisition.TailData != null
				&& offsetSecs < .002)
			{
				double p0 = acquisition.TailData[0];
				double p1 = acquisition.TailData[1];
				double p2 = acquisition.TailData[2];
				double p3 = acquisition.TailData[3];
				// The polynomial is cubic: TailData must hold at least four coefficients, lowest
				// order first.
				value = p0 + p1 * index + p2 * index * index + p3 * index * index * index;
				ok = true;
			}
			else
			{
				value = 0;
				ok = false;
			}
			return ok;
		}
		
		/// <summary>
		///	Compute whether or not to pack data into 32 bit samples
		/// </summary>
		/// <param name="config">Configuration of the current settings</param>
		/// <param name="channel">Required to compare with sample rate.</param>
		/// <returns>bool indicating whether data should be packed</returns>
		public bool BitPacking32Bits(SacqReceiverConfig config, int channel)
		{
			double sampleRate = LimitSampleRate(config.ReceiverChannelConfigArray[channel].SampleRate,
				config.AdcDirect, config.IFType);
			return BitPacking32Bits(config.ReceiverChannelConfigArray[channel].BitPacking,
				 config.IFType, sampleRate, config.AdcDirect);
		}

		/// <summary>
		/// Return packed channel bit pack information.
		/// </summary>
		/// <param name="requestedPacking">Any packing option selected by user.</param>
		/// <param name="ifType">The IF bandwidth setting of the test point.</param>
		/// <param name="adcDirect">Whether this is an ADC direct capture.</param>
		/// <param name="sampleRate">The sample rate.</param>
		/// <returns>True if data should be packed in the receiver, false otherwise</returns>
		public bool BitPacking32Bits(CaptureBitPackingEnum requestedPacking, IFTypes ifType, double sampleRate, bool adcDirect)
		{
			bool bitPack = false;

			// ADC direct captures are never packed, whatever packing was requested.
			if (adcDirect == true)
			{
				bitPack = false;
			}
			else
			{
				switch (requestedPacking)
				{
					case CaptureBitPackingEnum.Use32BitIQ:
						bitPack = true;
						break;

					case CaptureBitPackingEnum.FillWithHighQualityData:
						double adcRate = sm_T2MaxSampleRateNarrowBand;
						double adcBits = sm_T2AdcEffectiveNumberOfBitsNarrowBandRev1;
						if(ifType == IFTypes.Wideband)
						{
							adcRate = sm_T2AdcClockRateWideBandRev1;
							adcBits = sm_T2AdcEffectiveNumberOfBitsWideBandRev1;
						}
						// Effective bits after decimation from the ADC rate to the sample rate
						double neededBits = adcBits + Math.Log(adcRate / (2.0 * sampleRate)) / Math.Log(4.0);

						bitPack = (neededBits <= 16);
						break;

					case CaptureBitPackingEnum.Use16BitIQ:
					default:
						bitPack = false;
						break;
				}
			}
			return bitPack;
		}

		/// <summary>
		/// Reads a debug capture from channel 0 and writes the IQ data to a csv file.
		/// </summary>
		public void RetreiveDebugCapture()
		{
			Receiver rcvr = m_ReceiverApi.ReceiverApi;

			rcvr.WaitForEvent(ReceiverEvents.ADCCapA);
			int numRet = rcvr.Channels[0].BlockSize;
			rcvr.StartDataOutput(0, 0, numRet);
			bool bOverRangeVal;
			double[] odataSeg = new double[numRet*2];
			rcvr.GetData(0, odataSeg,
				out bOverRangeVal,
				1.0, 1000, null);

			string path = "iqdata.csv";

			// Open the stream and write it.
			using (StreamWriter sw = File.CreateText(path))
			{
				for (int dataIdx = 0; dataIdx < numRet; dataIdx++)
				{
					double idata = odataSeg[dataIdx * 2];
					double qdata = odataSeg[dataIdx * 2 + 1];

					StringBuilder sb = new StringBuilder();
					sb.Append(idata);
					sb.Append(",");
					sb.Append(qdata);
					sw.WriteLine(sb);
				}
			}
			return;
		}

		/// <summary>
		/// Configure the receiver for RetreiveDebugCapture().
		/// </summary>
		/// <param name="numPoints">The length of the receiver capture.</param>
		public void SetupDebugCapture(int numPoints)
		{
			Receiver rcvr = m_ReceiverApi.ReceiverApi;

			//Setup channel 0 for the capture
			rcvr.MultiCaptureMode = false;

			ReceiverChannel ch0 = rcvr.Channels[0];
			ch0.AutoDataOutput = false;
			ch0.BlockSize = numPoints;
			ch0.TriggerSource = ReceiverChannel.TriggerSources.FeldsparTriggerA;

			rcvr.ExternalTriggerSelect = ReceiverExternalTrigger.FeldsparSoftTriggerA;

			rcvr.Apply();

			rcvr.ClearEvents(ReceiverEvents.ADCCapA | ReceiverEvents.FifoDne0 | ReceiverEvents.MagTrig0);
			rcvr.Start();
		}
		
		/// <summary>
		/// Sets the detector gain for the EMC subsystem
		/// </summary>
		/// <param name="detGain">The detector gain</param>
		public void SetDetectorGain(double detGain)
		{
			m_ReceiverApi.ReceiverApi.EMC.SetDetectorCompensation(detGain);
		}

		/// <summary>
		/// Estimates the transit delay of the signal from tabulated values,
		/// interpolating between the nearest sample rates.
		/// </summary>
		/// <param name="sampleRate">The hardware receiver sample rate.</param>
		/// <param name="secondChannel">True for channel 2 information, false for channel 1.</param>
		/// <param name="ifType">The IF type.</param>
		/// <returns>Transit time of the path in seconds.</returns>
		public double EstimateTransitDelayFromTable(double sampleRate, bool secondChannel,
			IFTypes ifType)
		{
			double[] rates;
			if (ifType == IFTypes.Wideband)
			{
				// The rate and delay tables must have the same length. Repeated rates mark points
				// where the delay steps.
				rates = new double[]{
					.01, .02, .05, .1, .2, .5, 1.0, 2.0, 3.0, 3.5,
					4.0, 4.5, 4.9, 5.0, 5.0, 5.1,
					T2Receiver.sm_T2MinSampleRate,
					T2Receiver.sm_T2MinSampleRate,
					15.0, 20.0, 20.0, 25.0, 30.0, 35.0, 40.0, 45.0, 50.0,
					55.0, 60.0, 65.0, 70.0, 75.0, 80.0, 85.0, 90.0, 95.0, 100.0
				};
			}
			else
			{
				rates = new double[]{
					.01, .02, .05, .1, .2, .5, 1.0, 2.0, 2.5, 3.0, 3.5,
					4.0, 4.5, 4.9, 5.0, 5.0, 5.1, 7.5,
					T2Receiver.sm_T2MinSampleRate,
					T2Receiver.sm_T2MinSampleRate,
					12.5, 15.0, 17.5, 20.0, 20.0, 22.5, 25.0, 27.5, 30.0,
					32.5, 35.0, 37.5, 40.0, 42.5, 45.0, 47.5, 50.0
				};
			}

			// Find the table entry below the first rate at or above the sample rate.
			int iLow = 0;
			// The rates are in MHz. iLow ends one entry below the first rate at or above the
			// sample rate, and stays 0 when the first entry already qualifies.
			for (int iRate = 0; iRate < rates.Length; iRate++)
			{
				if (rates[iRate] * 1e6 >= sampleRate)
				{
					if (iRate <= 0)
					{
						break;
					}
					iLow = iRate - 1;
					break;
				}
			}

			double[] thisDelay;
			if (ifType == IFTypes.Wideband
				&& secondChannel == true)
			{
				thisDelay = new double[]{
					41, 41, 43, 45, 50, 63, 82, 119, 153, 170,
					187, 204, 218, 221, 221, 225, 390, 390, 558, 726,
					726, 889, 1057, 1225, 1393, 1561, 1708, 1875, 2043, 2211,
					2379, 2547, 2715, 2883, 3051, 3219, 3345
				};
			}
			else if (ifType == IFTypes.Wideband)
			{
				thisDelay = new double[]{
					57, 57, 58, 60, 63, 73, 90, 125, 157, 174,
					191, 207, 221, 224, 224, 227, 392, 392, 559, 727,
					727, 890, 1058, 1226, 1394, 1562, 1708, 1876, 2044, 2212,
					2380, 2548, 2716, 2884, 3052, 3220, 3345
				};
			}
			else if (ifType == IFTypes.Narrowband
				&& secondChannel == true)
			{
				thisDelay = new double[]{
					41, 42, 45, 49, 57, 80, 118, 187, 222, 257,
					291, 325, 360, 387, 394, 394, 401, 564, 735, 735,
					901, 1072, 1243, 1413, 1413, 1584, 1733, 1904, 2074, 2245,
					2415, 2586, 2756, 2927, 3097, 3268, 3396
				};
			}
			else
			{
				thisDelay = new double[]{
					57, 58, 60, 63, 70, 91, 126, 193, 227, 261,
					295, 329, 363, 390, 397, 397, 404, 566, 737, 737,
					903, 1073, 1244, 1414, 1414, 1585, 1734, 1904, 2075, 2245,
					2416, 2586, 2757, 2927, 3098, 3268, 3396
				};
			}

			// Interpolate between the table entries.
			double thisSec = 0;
			// At either end of the table the entry is used as is, without interpolation.
			if (iLow == thisDelay.Length - 1)
			{
				thisSec = thisDelay[iLow];
			}
			else if (iLow == 0)
			{
				thisSec = thisDelay[iLow];
			}
			else
			{
				double nextDelay = thisDelay[iLow + 1];
				double lowDelay = thisDelay[iLow];
				thisSec = thisDelay[iLow] + (sampleRate * 1e-6 - rates[iLow]) * (nextDelay - lowDelay) / (rates[iLow + 1] - rates[iLow]);
			}

			// The tabulated delay is in samples. 15 samples (1.5 * 10) are subtracted before
			// dividing by the sample rate to get seconds.
			thisSec -= T2Receiver.sm_TransitTimeScaling*10.0;

			thisSec /= sampleRate;
			return thisSec;
		}
		
		/// <summary>
		///	Setup the receiver input blocks
		/// </summary>
		/// <param name="arg">The input sourcing for this channel</param>
		/// <param name="index">Channel number</param>
		protected void SetupReceiverInput(InputModeEnum arg, int index)
		{
			ReceiverChannel.DataSelection val = ReceiverChannel.DataSelection.ADCCapture;

			switch(arg)
			{
				case InputModeEnum.Off:
					val = ReceiverChannel.DataSelection.None;
					break;

				case InputModeEnum.Differential:
					val = ReceiverChannel.DataSelection.DDS;
					break;

				case InputModeEnum.Random:
					val = ReceiverChannel.DataSelection.Unpacked;
					break;

				case InputModeEnum.SingleEnded:
				default:
					val = ReceiverChannel.DataSelection.ADCCapture;
					break;
			}

			//If the ReceiverApiWrapper is bound, we can access the api object
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				m_ReceiverApi.ReceiverApi.Channels[index].InputDataSelect = val;
			}

			// Input off shouldn't enable channel.
			if (val != ReceiverChannel.DataSelection.None)
			{
				// m_EnabledChannels must be allocated in Init before this is called, even when the
				// API object is missing.
				m_EnabledChannels[index] = true;
			}
			else
			{
				m_EnabledChannels[index] = false;
			}
		}

		/// <summary>
		///	Setup the receiver output blocks
		/// </summary>
		/// <param name="arg">The output datatype for this channel</param>
		/// <param name="index">Channel number to configure</param>
		protected void SetupReceiverOutput(OutputDataTypeEnum arg, int index)
		{
			ReceiverChannel.DataTypes val = ReceiverChannel.DataTypes.Complex;
			switch(arg)
			{
				case OutputDataTypeEnum.Magnitude:
					val = ReceiverChannel.DataTypes.Magnitude;
					break;

				case OutputDataTypeEnum.Phase:
					val = ReceiverChannel.DataTypes.Phase;
					break;

				case OutputDataTypeEnum.MagnitudeSquared:
					val = ReceiverChannel.DataTypes.MagnitudeSquared;
					break;

				case OutputDataTypeEnum.Complex:
				default:
					val = ReceiverChannel.DataTypes.Complex;
					break;
			}

			//If the ReceiverApiWrapper is bound, we can access the api object
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				m_ReceiverApi.ReceiverApi.Channels[index].OutputDataType = val;
			}
		}
		
		/// <summary>
		///	Setup the receiver's auxiliary mux hardware
		/// </summary>
		/// <param name="config">Settings holding the auxiliary mux connection of each channel</param>
		protected void SetupReceiverAuxiliaryMux(SacqReceiverConfig config)
		{
			// Each channel's mux connection is ORed in, so several channels can route at once.
			// Unlisted choices add nothing.
			MuxConnections val = 0;
			for (int i=0;i<config.ReceiverChannelConfigArray.Length;i++)
			{
				switch(config.ReceiverChannelConfigArray[i].AuxiliaryMuxConnection)
				{
					case AuxiliaryMuxConnections.FromFeldA_ToExt0:
						val |= MuxConnections.FeldSparA;
						break;

					case AuxiliaryMuxConnections.FromFeldB_ToExt1:
						val |= MuxConnections.FeldsparB;
						break;
				}	
			}

			//If the ReceiverApiWrapper is bound, we can access the api object
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = val;
			}
		}

		/// <summary>
		///	Initial hardware settings: clocks, receiver API and receiver registers.
		/// </summary>
		protected void InitHardware()
		{
			// Without valid hardware, clocks and registers are left untouched.
			if (m_ReceiverApi != null && m_ReceiverApi.ValidHardware == false)
			{
				return;
			}

			// Initialize the clock distribution.
			if (m_T2ClockDistribution != null && m_T2ClockDistribution.Initialized == false)
			{
				m_T2ClockDistribution.Initialize();
			}

			if(m_Revision >= 1)
			{
				InitClocksRev1();
			}
			else
			{
				InitClocks();
			}

			if (m_ReceiverApi != null)
			{
				// Initialize the receiver to a known state
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x20000000);
				
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0xA);
				
				// Clear all events
				m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write(-1);
				
				m_ReceiverApi.Wait(100);

				// Set the ADC 2 gain to 0 dB
				m_T2AdcSystem.Dif40Adc2Gain = T2Receiver.sm_T2Adc2Gain_0dB;
			}
		}

		/// <summary>
		///	Initialize the clocks for Genova hardware
		/// </summary>
		protected void InitClocks()
		{
			// pull DCM down for a moment
			if (ml_AdcDcmReset != null)
			{
				if (ml_AdcDcmReset.Bound == true)
				{
					ml_AdcDcmReset.Set(1);
					ml_AdcDcmReset.Set(0);
				}
			}
			
			//Wait for ADC DCM to lock
			if (ml_AdcDcmLocked != null)
			{
				if (ml_AdcDcmLocked.Bound == true)
				{
					int readVal;
					// Lock is polled up to 2500 times with a wait each time. If lock never comes,
					// start-up continues without an error.
					for (int tries=0; tries<2500; tries++)
					{
						readVal = 0;
						m_ReceiverApi.Wait(100);
						ml_AdcDcmLocked.Get(ref readVal);
						if (readVal == 1)
							break;
					}
				}
			}

			uint MemorySegmentSize = 1024;
			if (m_T2MemoryController != null)
			{
				m_T2MemoryController.SetupMemoryController();
				m_T2MemoryController.InitMemCtrl();
				
				MemorySegmentSize = (uint) m_T2MemoryController.AvailableMemoryInMegaBytes;
			}

			if (m_ReceiverApi != null)
			{
				m_ReceiverApi.MemorySizeMB = MemorySegmentSize;
				// Instantiate receiver api interface
				m_ReceiverApi.InstantiateReceiverApi(HardwareType.DocsisInitialFixed40);

				if(m_ReceiverApi.ReceiverApi != null)
				{
					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x6000000);
					m_ReceiverApi.Wait(100);

					if (m_ReceiverApi.PLLLVDSLatch != null)
					{
						if (m_ReceiverApi.PLLLVDSLatch.Bound == true)
						{
							m_ReceiverApi.PLLLVDSLatch.Set(PllSettings.pllForCmult1);
						}
					}
					
					//Poll the PLL locked register looking for a '1'
					int readPll;
					for (int i=0; i<2500; i++)
					{
						readPll = 0;
						m_ReceiverApi.Wait(100);
						if(ml_FeldsparPllLocked != null)
						{
							if (ml_FeldsparPllLocked.Bound == true)
							{
								ml_FeldsparPllLocked.Get(ref readPll);
							}
						}

						if (readPll == 1)
							break;
					}

					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x2000000);
					m_ReceiverApi.Wait(100);
					
					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x8000000);
					
					// Poll the C locked register
					int readC;
					for (int i=0; i<2500; i++)
					{
						readC = 0;
						m_ReceiverApi.Wait(100);
						if(ml_FeldsparCClkLocked != null)
						{
							if (ml_FeldsparCClkLocked.Bound == true)
							{
								ml_FeldsparCClkLocked.Get(ref readC);
							}
						}

						if (readC == 1)
							break;
					}
				}
			}
		}
		
		/// <summary>
		///	Initialize the clocks for Vesuvius hardware
		/// </summary>
		protected void InitClocksRev1()
		{
			bool okay = true;
			int locked = 0;
			int iTries = 0;

			// If the clock distribution is not initialized, or any reset latch is unbound, the DCM
			// steps are skipped and okay stays true.
			if (m_T2ClockDistribution.Initialized)
			{
				if (ml_SysDcmReset != null && ml_SysDcmReset.Bound &&
					ml_MemDcmReset != null && ml_MemDcmReset.Bound &&
					ml_IDelayCtrlReset != null && ml_IDelayCtrlReset.Bound &&
					ml_Adc1DelayReset != null && ml_Adc1DelayReset.Bound &&
					ml_Adc2DelayReset != null && ml_Adc2DelayReset.Bound)
				{
					// Reset digital and memory DCMs
					ml_SysDcmReset.Set(1);
					ml_MemDcmReset.Set(1);
					ml_IDelayCtrlReset.Set(1);
					
					// Wait for digital DCM to lock
					if (okay)
					{
						do
						{
							Thread.Sleep(200);  // Attempt to prevent multiple unlocks in a row
							ml_SysDcmReset.Set(0);
							ml_SysDcmLocked.Get(ref locked);
							if (locked != 0)
							{
								break;
							}
						} while (iTries++ <= 5);
						// A failed lock sets okay to false, which skips the later lock stages and
						// the receiver API instantiation.
						if (locked == 0)
						{
							okay = false;
						}
					}
					
					// Wait for IDelayControl to lock
					if (okay)
					{
						locked = 0;
						iTries = 0;
						do
						{
							m_ReceiverApi.Wait(1);
							ml_IDelayCtrlReset.Set(0);
							ml_IDelayCtrlReady.Get(ref locked);
							if (locked != 0)
							{
								break;
							}
						} while (iTries++ <= 5);
						if (locked == 0)
						{
							okay = false;
						}
					}
					
					// Wait for memory DCM to lock
					if (okay)
					{
						// iTries is not reset here, so this loop continues counting from the
						// IDelayCtrl loop.
						do
						{
							Thread.Sleep(200);  // Attempt to prevent multiple unlocks in a row
						 	ml_MemDcmReset.Set(0);
							ml_MemDcmLocked.Get(ref locked);
							if (locked != 0)
							{
								break;
							}
						} while (iTries++ <= 5);
						if (locked == 0)
						{
							okay = false;
						}
					}
					
					// Release the ADC delay resets
					if (okay)
					{
						ml_Adc1DelayReset.Set(1);
						ml_Adc2DelayReset.Set(1);
					}
				}
			}

			// Instantiate receiver api interface
			if (okay)
			{
				uint MemorySegmentSize = 1024;
				if (m_T2MemoryController != null)
				{
					m_T2MemoryController.SetupMemoryController();
					m_T2MemoryController.InitMemCtrl();

					MemorySegmentSize = (uint)m_T2MemoryController.AvailableMemoryInMegaBytes;
				}

				m_ReceiverApi.MemorySizeMB = MemorySegmentSize;

				m_ReceiverApi.AdcClockRate = 5e7;

				m_ReceiverApi.FpgaSandboxClockRate = T2Receiver.sm_T2AdcClockRateWideBandRev1;
				m_ReceiverApi.FeldsparClockRate = T2Receiver.sm_T2AdcClockRateWideBandRev1;
				m_ReceiverApi.MemoryClockRate = T2Receiver.sm_T2AdcClockRateWideBandRev1;

				m_ReceiverApi.InstantiateReceiverApi(HardwareType.DocsisInitialFixed40);
				
				if (m_ReceiverApi.ReceiverApi != null)
				{
					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x6000000);
					m_ReceiverApi.Wait(100);

					if (ml_FeldsparPllLvds != null && ml_FeldsparPllLvds.Bound)
					{
						ml_FeldsparPllLvds.Set(PllSettings.pllForCmult2);
					}

					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x2000000);
					m_ReceiverApi.Wait(100);
					
					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x8000000);

					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x20000000);

					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0xA);
				
					// Clear all events
					m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write(-1);
				
					m_ReceiverApi.Wait(100);

					// Reset receiver DCM phase
					if (ml_ReceiverDcmPhaseReset != null && ml_ReceiverDcmPhaseReset.Bound)
					{
						ml_ReceiverDcmPhaseReset.Set(1);

						Thread.Sleep(200);  // Attempt to prevent multiple unlocks in a row

						ml_ReceiverDcmPhaseReset.Set(0);
					}
				}
			}
		}
		
		/// <summary>
		/// Stores config.
		/// </summary>
		/// <param name="arg"></param>
		protected void SetCurrentConfig(SacqReceiverConfig arg)
		{
			this.m_Config = arg;
		}
		
		/// <summary>
		/// Checks sample rate if greater than max, limits it to max
		/// </summary>
		protected double LimitSampleRate(double arg, bool adcDirect, IFTypes ifType)
		{
			double sampleRate = arg;

			double limit = (ifType == IFTypes.Wideband) ?
				MaxSampleRateWideBand : MaxSampleRateNarrowBand;

			// ADC direct captures always run at the band's maximum rate, whatever rate was
			// requested.
			if ( (arg > limit) || adcDirect )
			{
				sampleRate = limit;
			}
			return sampleRate;
		}
		
		/// <summary>
		/// Make sure the blocksize of packed IQ data is an even number.
		/// </summary>
		/// <param name="config"></param>
		/// <param name="channel"></param>
		/// <returns></returns>
		protected int LimitAcquiredPoints(SacqReceiverConfig config, int channel)
		{
			int blockSize = config.ReceiverChannelConfigArray[channel].BlockSize;
			// Adjust BlockSize if necessary
			if ((BitPacking32Bits(config, channel)))
			{
				// Packed samples come in IQ pairs, so an odd block size is raised by one: 1001
				// becomes 1002.
				if ((blockSize % 2) != 0)
				{
					++blockSize;
				}
			}

			// A block size of zero is not allowed.
			if(blockSize == 0)
			{
				blockSize = 2;
			}

			return blockSize;
		}

		/// <summary>
		/// Checks for ADC over-range errors
		/// </summary>
		protected bool CheckADCOverloadBits()
		{
			bool overload = false;
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				//Update the latest status of this register.
				m_ReceiverApi.ReceiverApi.RxFpga.Event.Read();

				//Look at the I and Q over-range bits
				overload = m_ReceiverApi.ReceiverApi.RxFpga.Event.AdcIOverRange == 1
					||
					m_ReceiverApi.ReceiverApi.RxFpga.Event.AdcQOverRange == 1;
			}
			
			return overload;
		}

		/// <summary>
		/// Setup the receiver trigger of a channel for the list sequence.
		/// </summary>
		protected void SetupReceiverTriggerForList(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
		{
			m_ListSeqTrig.SetupReceiverTrigger(trigConfig, chanIdx, abortHandler);
		}

		protected void SetTriggerOut(Receiver receiver, SacqListSeqAcqConfig acquisition)
		{
			ReceiverTriggerRegister trigoutA = null;
			ReceiverTriggerRegister trigoutB = null;
			ReceiverTriggerRegister trigoutC = null;
			trigoutA = receiver.TriggerOutput[0];
			trigoutA.Mask = 0;
			trigoutA.Level = false;
			trigoutA.Stretch = 0;
			trigoutA.Invert = false;
			// Default and Run1 both select Run1. The sync trigger output is a stretched pulse
			// rather than a level.
			if (acquisition.Trigger1Output == TriggerOutType.Default
				||
				acquisition.Trigger1Output == TriggerOutType.Run1
				)
			{
				trigoutA.MaskField.Run1 = 1;
				trigoutA.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.Trigger1)
			{
				trigoutA.MaskField.Trig1 = 1;
				trigoutA.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.Idle1)
			{
				trigoutA.MaskField.Idle1 = 1;
				trigoutA.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.Run0)
			{
				trigoutA.MaskField.Run0 = 1;
				trigoutA.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.Trigger0)
			{
				trigoutA.MaskField.Trig0 = 1;
				trigoutA.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.Idle0)
			{
				trigoutA.MaskField.Idle0 = 1;
				trigoutA.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.SyncTrigger)
			{
				trigoutA.MaskField.SyncTrig = 1;
				trigoutA.Stretch = 30;
			}
			
			// Trigger output 1 follows Run1
			trigoutB = m_ReceiverApi.ReceiverApi.TriggerOutput[1];
			trigoutB.Mask = 0;
			trigoutB.MaskField.Run1 = 1;
			trigoutB.Level = true;

			// Trigger output 2 is the internal sync trigger when requested
			trigoutC = m_ReceiverApi.ReceiverApi.TriggerOutput[2];
			trigoutC.Mask = 0;
			if (acquisition.InternalTriggerOutput == true)
			{
				trigoutC.MaskField.SyncTrig = 1;
				trigoutC.Stretch = 30;
			}
			trigoutC.Level = false;
		}

		/// <summary>
		/// Setup power accumulation channel. This could be overridden in subclasses.
		/// </summary>
		/// <param name="powerChannel">power receiver channel</param>
		/// <param name="power">power accumulation setup</param>
		protected virtual void SetupPowerChannel(ReceiverChannel powerChannel, SacqListSeqPowerAccConfig power)
		{
			//Setup the power channel
			powerChannel.BlockSize = power.PwrAccBlockSize;
			powerChannel.BlocksPerCapture = power.PwrAccSamples / powerChannel.BlockSize;
			powerChannel.SampleRate = power.SampleRate;

			// Setup the channel filter.
			double delay;
			if(power.ChannelFilterShape == ChannelFilterShapeEnum.FIRUser)
			{
				delay = power.ChannelFilterDelay;
			}
			else
			{
				delay = power.ChannelFilterTapCount / 2;
			}
			m_ReceiverApi.ChannelFilters(0).SetChannelSettings(power.ChannelFilterAlpha,
				power.ChannelFilterBandwidth,
				power.ChannelFilterShape,
				power.ChannelFilterTapCount,
				Filter.FilterModes.Normal,
				delay,
				power.ChannelFilterTaps);

			m_ReceiverApi.ApplyChannelFilter(0);
		}

		/// <summary>
		/// Setup and run the power accumulations after the first one of an acquisition.
		/// </summary>
		/// <param name="receiver">DFE Receiver</param>
		/// <param name="acquisition">Acquisition Event</param>
		/// <param name="acqResult">Results after acquisition</param>
		/// <param name="previousAdcOffset">ADC offset of the previous power accumulation; updated on return.</param>
		/// <param name="acqIndex">index for acquisition</param>
		protected void SetupPowerAcc(Receiver receiver, SacqListSeqAcqConfig acquisition,
			SacqListSeqAcqResult acqResult, ref int previousAdcOffset, int acqIndex)
		{
			ReceiverChannel pwrChannel = receiver.Channels[0];
			for (int powAcc = 1; powAcc < acquisition.PowerAccumulations.Length; powAcc++)
			{
				SacqListSeqPowerAccConfig thisPower
					= acquisition.PowerAccumulations[powAcc];

				// Setup the holdoff for the next power accumulation
				int currentAdcOffset = (int)(thisPower.PwrAccDelay * pwrChannel.InputSampleRate);
				// The holdoff is relative to the previous accumulation's ADC offset, so each
				// accumulation's delay is counted from the start of the acquisition. A negative
				// difference wraps when cast to UInt32.
				pwrChannel.TriggerHoldoff = (UInt32)(currentAdcOffset - previousAdcOffset);
				// The new holdoff may only take effect after the previous accumulation has drained
				// its FIFO.
				receiver.WaitForEvent(ReceiverEvents.FifoDne0);

				pwrChannel.TriggerDelay = 0;
				receiver.Apply();
				
				SetupPowerChannel(pwrChannel, thisPower);

				receiver.Channels[1].ScalingFactorOn = false;
				
				pwrChannel.ScalingFactorOn = false;

				acqResult.PwrAccResults[powAcc].ScaleFactor =
					pwrChannel.AccumulationScaleFactor;
				receiver.Apply();

				// Estimate the minimum recovery time from the transit delay
				int prePowTransit = (int)(6 + Receiver.EstimateTransitDelay(receiver, 0, 0));
				// The minimum gap is twice the channel 0 transit plus 6 samples. A transit of 94
				// samples at 1 MHz gives 2 * 100 / 1e6 = 200 us.
				double minRecovery = 2.0 * prePowTransit/thisPower.SampleRate;
				acqResult.PwrAccResults[powAcc-1].MinRecovery = minRecovery;
				
				SacqListSeqPowerAccConfig prevConfig
					= acquisition.PowerAccumulations[powAcc-1];
				
				// The requested delay time
				double thisDly = thisPower.PwrAccDelay;

				// Minimum delay is the end of the previous power accumulation plus the recovery time
				double lastDly = prevConfig.PwrAccDelay + prevConfig.PwrAccTime + minRecovery;
				
				// Call a routine to check the delay.
				CheckPowerAccDelay(thisDly, lastDly, acqIndex, powAcc);

				//Start the receiver and make sure it's running
				receiver.Start();
				receiver.WaitForEvent(ReceiverEvents.RunningChannelA);
				// The offset is passed back by ref so the caller and the next iteration measure
				// from this accumulation.
				previousAdcOffset = currentAdcOffset;
			}
			return;
		}

		/// <summary>
		/// This function checks to see if the recovery time is sufficient between acquisitions.
		/// </summary>
		/// <param name="receiver">DFE Receiver</param>
		/// <param name="acquisition">This acquisition</param>
		/// <param name="prevAcquisition">Prior acquisition</param>
		/// <param name="transitDelay0">Transit delay of channel 0 in raw samples.</param>
		/// <param name="transitDelay1">Transit delay of channel 1 in raw samples.</param>
		/// <param name="prevTransitDelay0">Transit delay of channel 0 of the prior acquisition.</param>
		/// <param name="prevTransitDelay1">Transit delay of channel 1 of the prior acquisition.</param>
		/// <param name="powerChannelSampleRate">The power channel sample rate</param>
		/// <param name="iqChannelSampleRate">The IQ channel sample rate</param>
		/// <param name="prevPowerSampleRate">Previous power channel sample rate</param>
		/// <param name="prevFeldsparTapCount">The previous feldspar tap count</param>
		/// <param name="acqIndex">index for acquisition</param>
		/// <param name="dTriggerHoldoff">The trigger hold off</param>
		/// <returns>True if must be rerun, false otherwise.</returns>
		protected bool CheckRecoveryTime(Receiver receiver, 
			SacqListSeqAcqConfig acquisition, 
			SacqListSeqAcqConfig prevAcquisition, 
			double transitDelay0,
			double transitDelay1,
			double prevTransitDelay0,
			double prevTransitDelay1,
			double powerChannelSampleRate,
			double iqChannelSampleRate,
			double prevPowerSampleRate,
			int prevFeldsparTapCount,
			int acqIndex,
			double dTriggerHoldoff)
		{
			double tA0 = transitDelay0;
			// Only the channel 1 transit delays are stretched by sm_TransitTimeScaling (1.5); the
			// channel 0 delays are used as given. A channel 1 delay of 200 samples counts as 300
			// samples here.
			double tA1 = transitDelay1 * sm_TransitTimeScaling;
			double prevTA0 = prevTransitDelay0;
			double prevTA1 = prevTransitDelay1 * sm_TransitTimeScaling;
			double dfsMinTime = dTriggerHoldoff - prevAcquisition.AcquisitionRecovery;

			// Make sure the trigger holdoff fits into the trigger holdoff register.
			dTriggerHoldoff *= receiver.Channels[1].InputSampleRate
				* m_ReceiverApi.AdcSamplesPerClock;
			if (dTriggerHoldoff >= UInt32.MaxValue)
			{
				double maxDebugTime
					= UInt32.MaxValue/(receiver.Channels[1].InputSampleRate
					* m_ReceiverApi.AdcSamplesPerClock);
				// The limit is reported as a recovery time, so the part of the holdoff that does
				// not come from the recovery (dfsMinTime) is subtracted from the maximum holdoff
				// in seconds.
				double maxRecoveryTime = maxDebugTime - dfsMinTime;
				string msgMaxTriggerHoldoff
					= string.Format("The recovery time at acquisition #{0} is larger than the maximum acquisition recovery time {1}",
					acqIndex.ToString(),
					maxRecoveryTime.ToString());
				throw new Exception(msgMaxTriggerHoldoff);
			}

			bool restart = false;
			double thisTransitSec = tA1 / acquisition.SampleRate;
			double prevTransitSec = prevTA1 / prevAcquisition.SampleRate;
			double prevPowerAccSeconds = prevTransitSec;
			double dFeldandTransitTime = thisTransitSec;
			double dFeldSparInitial = thisTransitSec;

			// With power accumulations, the path has to wait for the slower of the IQ transit and
			// the power channel transit. The previous acquisition's share is reduced by the time
			// it still had after its last power accumulation ended.
			if(acquisition.NumPowerAccumulations > 0)
			{
				dFeldSparInitial = tA0 / powerChannelSampleRate;

				double dPrevFDSTimeStart = 0;
				double postLevelingTime = 0;
				if(prevAcquisition.NumPowerAccumulations > 0)
				{
					dPrevFDSTimeStart = prevTA0 / prevPowerSampleRate;
					
					SacqListSeqPowerAccConfig prevConfig
						= prevAcquisition.PowerAccumulations[prevAcquisition.NumPowerAccumulations - 1];
					double powerAcquisitionTime = prevConfig.PwrAccDelay + prevConfig.PwrAccTime;
					postLevelingTime = (prevAcquisition.AcquisitionTime - powerAcquisitionTime);
				}
				prevPowerAccSeconds = Math.Max(prevTransitSec, dPrevFDSTimeStart - postLevelingTime);
				dFeldandTransitTime = Math.Max(thisTransitSec, dFeldSparInitial);
			}

			double recoveryInSecs = dFeldandTransitTime + prevPowerAccSeconds;

			// The previous acquisition's trigger path transit is also added, taken from channel 1
			// for External1 triggers and from channel 0 for PowerAccumulation triggers.
			if (prevAcquisition.TriggerConfig.TriggerType == TriggerSource.External1)
			{
				recoveryInSecs += prevTA1 / prevAcquisition.SampleRate;
			}
			else if (prevAcquisition.TriggerConfig.TriggerType == TriggerSource.PowerAccumulation)
			{
				recoveryInSecs += prevTA0 / prevPowerSampleRate;
			}

			// The feldspar tap count factors into the warmup when the front end or the path changes
			if (!acquisition.SameAsPrevFrontEnd
				|| (prevAcquisition.NumPowerAccumulations == 0 && acquisition.NumPowerAccumulations > 0)
				|| (prevAcquisition.IFBW <= sm_MaxRamAccumulatorRate && acquisition.IFBW > sm_MaxRamAccumulatorRate)
				|| (prevAcquisition.IFBW > sm_MaxRamAccumulatorRate && acquisition.IFBW <= sm_MaxRamAccumulatorRate))
			{
				recoveryInSecs += 0.00024576 * Receiver.FeldsparTapCount / 1024.0;
			}

			SacqListSeqPowerAccConfig prevConfig1 = null;
			SacqListSeqPowerAccConfig thisConfig1 = null;
			if(prevAcquisition.NumPowerAccumulations > 0)
			{
				prevConfig1 = prevAcquisition.PowerAccumulations[prevAcquisition.NumPowerAccumulations - 1];
			}
			if(acquisition.NumPowerAccumulations > 0)
			{
				thisConfig1 = acquisition.PowerAccumulations[0];
			}
			// Only one filter delay is added. The power channel filter takes precedence when it is
			// active and differs from the previous one. Otherwise the IQ filter delay is added if
			// that filter changed. The delay is 15.36 us per 256 taps, so 1024 taps add 61.44 us.
			if(thisConfig1 != null && thisConfig1.ChannelFilterShape != ChannelFilterShapeEnum.Bypass
				&& (prevConfig1 == null || PowerChannelFilterEquals(prevConfig1, thisConfig1) == false))
			{
				// For power channel we must add the Filter delay
				recoveryInSecs += 1.536e-5 * (thisConfig1.ChannelFilterTapCount / 256.0);
			}
			else if(IQChannelFilterEquals(prevAcquisition, acquisition) == false)
			{
				// For IQ channel we must add the Filter delay
				recoveryInSecs += 1.536e-5 * (acquisition.ChannelFilterTapCount / 256.0);
			}

			// A fixed 5 us margin plus two sample periods at each rate. At 1 MHz for both
			// acquisitions this adds 5 + 2 + 2 = 9 us.
			recoveryInSecs += 5.0e-6 + 2.0 / prevAcquisition.SampleRate
				+ 2.0 / acquisition.SampleRate;

			if (acquisition.CenterFrequency != prevAcquisition.CenterFrequency)
			{
				// When the center frequency changes, the recovery can never be shorter than the LO
				// settling time of 0.5 ms.
				recoveryInSecs = Math.Max(recoveryInSecs, sm_NominalLOSettingTime);
			}

			// If the required recovery exceeds the recovery the caller asked for, the first remedy
			// is one retry at 128 taps. This applies only at 1024 taps, with power accumulation,
			// and for synchronous captures; every other case throws. When
			// m_CheckRecoveryTimeWithException is false, nothing happens here and the acquisition
			// runs as configured.
			if (recoveryInSecs > prevAcquisition.AcquisitionRecovery)
			{
				string msgRecoveryTime
					= string.Format("The recovery time at acquisition #{0} is less than the minimum acquisition recovery time {1} with TapCount {2}",
					acqIndex.ToString(),
					recoveryInSecs.ToString(),
					Receiver.FeldsparTapCount.ToString());
				if (this.m_CheckRecoveryTimeWithException == true)
				{
					// Retry with the short tap count before giving up
					if (Receiver.FeldsparTapCount == 1024
						&& acquisition.NumPowerAccumulations > 0
						&& acquisition.CaptureType == CaptureType.Synchronous)
					{
						// Returning true makes the caller rerun the whole do-while body for this
						// acquisition with the short tap count. On the next pass FeldsparTapCount
						// is 128, so this branch cannot be taken twice.
						Receiver.FeldsparTapCount = 128;
						restart = true;
					}
					else
					{
						throw new Exception(msgRecoveryTime);
					}
				}
			}

			return restart;
		}

		/// <summary>
		/// Throws if the requested power accumulation delay is shorter than the minimum delay.
		/// </summary>
		protected void CheckPowerAccDelay(double requestedDelay, double minDelay, int acqIndex, int powerIndex)
		{
			// A tolerance of 1 ns absorbs rounding in the summed delays.
			if (requestedDelay < (minDelay - 1e-9))
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(String.Format("At Acquisition {0}, ", (acqIndex+1).ToString()));
				sb.AppendFormat("the Power accumulation delay time ({0:e}s) at #{1} is less than the minimum delay time {2:e}s", requestedDelay,
					powerIndex.ToString(), minDelay);
				throw new Exception(sb.ToString());
			}
		}
		
		/// <summary>
		/// Compares the channel filter settings of two power accumulations.
		/// </summary>
		/// <param name="pwrConfig1"></param>
		/// <param name="pwrConfig2"></param>
		/// <returns>True if the filter settings are the same</returns>
		protected virtual bool PowerChannelFilterEquals(SacqListSeqPowerAccConfig pwrConfig1, SacqListSeqPowerAccConfig pwrConfig2)
		{
			if (pwrConfig1.ChannelFilterShape != pwrConfig2.ChannelFilterShape)
			{
				return false;
			}
			// Two bypassed filters compare equal whatever their other fields hold. User FIR
			// filters compare delay and every tap, and other shapes compare alpha and bandwidth.
			if (pwrConfig1.ChannelFilterShape == ChannelFilterShapeEnum.Bypass)
			{
				return true;
			}

			if (pwrConfig1.ChannelFilterTapCount != pwrConfig2.ChannelFilterTapCount)
			{
				return false;
			}
			if (pwrConfig1.ChannelFilterShape == ChannelFilterShapeEnum.FIRUser)
			{
				if (pwrConfig1.ChannelFilterDelay != pwrConfig2.ChannelFilterDelay)
				{
					return false;
				}

				for (int i=0;i<pwrConfig1.ChannelFilterTapCount;i++)
				{
					if (pwrConfig1.ChannelFilterTaps[i] != pwrConfig2.ChannelFilterTaps[i])
					{
						return false;
					}
				}
				return true;
			}
			return (pwrConfig1.ChannelFilterAlpha == pwrConfig2.ChannelFilterAlpha)
				&& (pwrConfig1.ChannelFilterBandwidth == pwrConfig2.ChannelFilterBandwidth)
				;
		}
		
		/// <summary>
		/// Compares the IQ channel filter settings of two acquisitions.
		/// </summary>
		/// <param name="iqConfig1"></param>
		/// <param name="iqConfig2"></param>
		/// <returns>True if the filter settings are the same</returns>
		protected bool IQChannelFilterEquals(SacqListSeqAcqConfig iqConfig1, SacqListSeqAcqConfig iqConfig2)
		{
			if (iqConfig1.ChannelFilterShape != iqConfig2.ChannelFilterShape)
			{
				return false;
			}
			if (iqConfig1.ChannelFilterShape == ChannelFilterShapeEnum.Bypass)
			{
				return true;
			}

			if (iqConfig1.ChannelFilterTapCount != iqConfig2.ChannelFilterTapCount)
			{
				return false;
			}

			if (iqConfig1.ChannelFilterShape == ChannelFilterShapeEnum.FIRUser)
			{
				if (iqConfig1.ChannelFilterDelay != iqConfig2.ChannelFilterDelay)
				{
					return false;
				}

				for (int i=0;i<iqConfig1.ChannelFilterTapCount;i++)
				{
					if (iqConfig1.ChannelFilterTaps[i] != iqConfig2.ChannelFilterTaps[i])
					{
						return false;
					}
				}
				return true;
			}
			return (iqConfig1.ChannelFilterAlpha == iqConfig2.ChannelFilterAlpha)
				&& (iqConfig1.ChannelFilterBandwidth == iqConfig2.ChannelFilterBandwidth)
				;
		}

		/// <summary>
		/// Chooses the feldspar tap count for an acquisition from the recovery times
		/// and the estimated transit delays.
		/// </summary>
		/// <param name="receiver"></param>
		protected void CalcFeldsparTapCount(Receiver receiver,
			SacqListSeqConfig listConfig,
			int acqIndex,
			int numAcquisitions)
		{
			// m_Force1024 pins the long tap count for every acquisition.
			if (m_Force1024)
			{
				Receiver.FeldsparTapCount = 1024;
				return;
			}

			SacqListSeqAcqConfig thisAcq = listConfig.Acquisitions[acqIndex];
			SacqListSeqAcqConfig prevAcq = null;
			if (acqIndex == 0)
			{
				Receiver.FeldsparTapCount = 1024;
			}
			else
			{
				prevAcq = listConfig.Acquisitions[acqIndex-1];
			}

			// A single acquisition keeps whatever tap count was already set. On index 0 that is
			// 1024.
			if (numAcquisitions == 1
				|| listConfig.Acquisitions.Length == 1)
			{
				return;
			}
			
			double nextTransit = 0;
			if(acqIndex < numAcquisitions - 1)
			{
				SacqListSeqAcqConfig nextAcq = listConfig.Acquisitions[acqIndex + 1];
				nextTransit = EstimateTransitDelayFromTable(nextAcq.SampleRate,
					(nextAcq.PowerAccumulations.Length > 0), listConfig.IFType);

				if(nextAcq.SameAsPrevFrontEnd == false)
				{
					// A front-end change adds about 245 us, which is close to the 1024-tap warm-up
					// used in CheckRecoveryTime.
					nextTransit += 0.000245;
				}

				if (nextAcq.PowerAccumulations.Length > 0)
				{
					SacqListSeqPowerAccConfig pwrAccConfig = nextAcq.PowerAccumulations[0];
					
					double iqTransitDelay
						= EstimateTransitDelayFromTable(nextAcq.SampleRate,
						(nextAcq.PowerAccumulations.Length > 0), listConfig.IFType);
					
					double pwrTransitDelay
						= EstimateTransitDelayFromTable(pwrAccConfig.SampleRate,
						(nextAcq.PowerAccumulations.Length > 0), listConfig.IFType);
					
					nextTransit += Math.Max(iqTransitDelay, pwrTransitDelay);
				}
			}

			double prevTransit = 0;
			if(acqIndex > 0)
			{
				prevTransit = 2.0 * EstimateTransitDelayFromTable(thisAcq.SampleRate,
					(thisAcq.PowerAccumulations.Length > 0), listConfig.IFType);

				if (acqIndex > 0 && thisAcq.SameAsPrevFrontEnd == false)
				{
					prevTransit += 0.000245;
				}
			}

			// The short tap count is chosen when this acquisition's recovery cannot cover the next
			// one's transit, or when the previous recovery could not cover this one's transit.
			if (thisAcq.AcquisitionRecovery < nextTransit
				&& acqIndex < numAcquisitions - 1)
			{
				Receiver.FeldsparTapCount = 128;
				return;
			}

			if (acqIndex > 0  && m_PrevFeldsparTapCount == 128
				&& prevAcq.AcquisitionRecovery < prevTransit)
			{
				Receiver.FeldsparTapCount = 128;
				return;
			}

			if (acqIndex > 0
				&& prevAcq.AcquisitionRecovery < prevTransit)
			{
				Receiver.FeldsparTapCount = 128;
				return;
			}

			Receiver.FeldsparTapCount = 1024;
			return;
		}
    }
}

/*
 * Drives a wideband digital IF receiver for signal acquisition. It binds the receiver API wrapper,
 * memory controller and AIF signal route from the hardware manager, resets the hardware, programs
 * the broadband channel for IQ, ADC, hardware-FFT, streaming or real-time spectrum analysis (RTSA)
 * captures, and reads the results back. The usual order is Bind, Init, a SetupReceiver overload
 * (which stores the IQ config that BitPacking32Bits, GetData and SetRtsaGainCompensation later
 * read), Start, then GetData, GetADCData or ReadData, and finally Stop. PreviewSetupReceiver
 * predicts the sample period, IF bandwidth, display bins and FFT counts that a setup would give,
 * using the same rate and bin helpers as the setup path. RTSA spectrogram, power-vs-time and
 * histogram data are fetched by writing small command packets (a command byte, a payload byte
 * count, then fields in host byte order) to a bridge device and reading the reply into caller
 * buffers, with optional re-requests of stale slices.
 */
using System;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Logging;
using Agilent.SAPhysics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.FrequencyMaskTrigger;
using DataTypes = Agilent.CommonBaseband.HWControl.ReceiverChannel.DataTypes;
using DataSizes = Agilent.CommonBaseband.HWControl.ReceiverChannel.DataSizes;
using DataSelection = Agilent.CommonBaseband.HWControl.ReceiverChannel.DataSelection;
using TriggerSources = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources;
using DetectorModeType = Agilent.CommonBaseband.HWControl.RTSA.DetectorModeType;
using MeasurementType = Agilent.CommonBaseband.HWControl.RTSA.MeasurementType;
using ActiveResults = Agilent.SAPhysics.RealTimeSA.ActiveResults;

namespace HADS.SigAcq 
{
	/// <summary>
	/// Derives from LogicalMeasHW and overrides Bind, ReBind and Init. Many methods use
	/// m_ReceiverApi without a null check, so Bind must have found the wrapper before they are
	/// called.
	/// </summary>
	public class FeldsparWBDIFReceiver : LogicalMeasHW
	{

		/// <summary>
		/// Centre frequency that InitHardware writes to the broadband channel; set it before Init
		/// or ReInitHardware for it to take effect.
		/// </summary>
		public double CenterFrequency;
		public int Revision;
		/// <summary>
		/// The constructor sets this to true. It is passed as the checkForStale argument to the
		/// spectrogram and power-vs-time readers in the RTSA GetData.
		/// </summary>
		private bool m_CheckForStaleRTSAData;
		/// <summary>
		/// Last IQ config given to SetupReceiver. GetData reads it for bit packing and
		/// SetRtsaGainCompensation reads its amplitude settings, so both need a SetupReceiver call
		/// first.
		/// </summary>
		private SacqIQConfig m_Config;
		/// <summary>
		/// Cleared at the start of each IQ GetData and set by VerifyCaptureComplete only when a
		/// deep capture finishes; it stays null after an abort, a timeout or any other failure.
		/// </summary>
		private DeepCaptureInfo m_CurrentCaptureInfo;
		private FeldsparWBDIFMemoryController m_FeldsparWBDIFMemoryController;
		/// <summary>
		/// A 50 MHz ceiling that RequestedSampleRate applies when RAM accumulation is on and more
		/// than 2048 points are requested.
		/// </summary>
		private double m_MaxRamAccumulatorRate;
		/// <summary>
		/// Links IF bandwidth and sample rate. RequestedSampleRate multiplies by it and
		/// CalculateActualIFBW divides by it, so a 160 MHz IF asks for 200 MHz.
		/// </summary>
		private double m_OverSampleRatio;
		private ReceiverApiWrapper m_ReceiverApi;
		private AifSignalRoute m_WideBandAifSignalRoute;
		/// <summary>
		/// Last over-range result stored by either GetData overload.
		/// </summary>
		private bool m_ADCOverRange;
		/// <summary>
		/// Display frequency bin counts. 871 and 821 bound the single-DIF range, 1739 is the dual
		/// maximum, and 1641 anchors the dual minimum worked out in GetDisplayFrequencyBins.
		/// </summary>
		private const int sm_DisplayFrequencyBins160 = 821;
		private const int sm_DisplayFrequencyBins255 = 871;
		private const int sm_DisplayFrequencyBins480 = 1641;
		private const int sm_DisplayFrequencyBins510 = 1739;
		/// <summary>
		/// In dual acquisition, an RTSA or frequency-mask FFT window shorter than this makes
		/// RequestedSampleRate use the full FPGA clock rate.
		/// </summary>
		private const int sm_FFTWindowLengthSampleRateLimit = 64;
		/// <summary>
		/// Above this IF bandwidth, without the RT2 option, SetupReceiver turns on FFT blocking and
		/// the POI duration calculation multiplies points per FFT by 5.
		/// </summary>
		private const double sm_RT1SwitchOverBandWidth = 85000000;
		/// <summary>
		/// BitPacking32Bits combines this 400 MHz ADC clock with the 12.2 effective bits below to
		/// estimate bit growth from decimation.
		/// </summary>
		private const double sm_WBDIFAdcClockRate = 400000000;
		private const double sm_WBDIFAdcEffectiveNumberOfBits = 12.2;

		/// <summary>
		/// The numeric values are sent as the result-type field of the MarkRTSAData packet, so they
		/// must stay 0 and 1.
		/// </summary>
		private enum RTSAResultType
		{
			Spectrogram = 0,
			PvT = 1
		}

		/// <summary>
		/// Sets the defaults: a 1.25 oversample ratio, a 50 MHz RAM accumulator limit and
		/// stale-data checking on. Hardware references stay null until Bind.
		/// </summary>
		public FeldsparWBDIFReceiver()
		{
			m_OverSampleRatio = 1.25;
			m_MaxRamAccumulatorRate = 50000000;
			m_CheckForStaleRTSAData = true;
		}

		public bool CheckForStaleRTSAData
		{
			get
			{
				return m_CheckForStaleRTSAData;
			}
			set
			{
				m_CheckForStaleRTSAData = value;
			}
		}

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

		public SacqIQConfig CurrentConfig
		{
			get
			{
				return m_Config;
			}
		}

		public double MaxRamAccumulatorRate
		{
			get
			{
				return m_MaxRamAccumulatorRate;
			}
		}

		public double OverSampleRatio
		{
			get
			{
				return m_OverSampleRatio;
			}
		}

		public ReceiverApiWrapper ReceiverApi
		{
			get
			{
				return m_ReceiverApi;
			}
		}

		/// <summary>
		/// True only when Bind found the wrapper and the wrapper itself reports valid hardware.
		/// </summary>
		public virtual bool ValidHardware
		{
			get
			{
				return m_ReceiverApi != null && m_ReceiverApi.ValidHardware;
			}
		}

		// Returns true if an ADC over range was seen.
		public bool ADCOverRange
		{
			// Updated by both GetData overloads. The RTSA overload leaves it unchanged when an
			// abort was requested.
			get
			{
				return m_ADCOverRange;
			}
		}

		public double MaxDualDisplayFrequencyBins
		{
			get
			{
				// Fixed at 1739 whatever the FFT window.
				// GetMaxFreqBinsAndCenterFreqBinsOffsetBasedOnFFTWindow gives fewer bins for 32-
				// and 64-point windows.
				return sm_DisplayFrequencyBins510;
			}
		}

		/// <summary>
		/// Looks up hardware by name. The as casts leave a field null when the manager returns
		/// another type or nothing. ReBind runs first to set the wrapper and memory controller;
		/// only Bind fetches the AIF route that AifIs255 reads.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			ReBind(hwMgr);
			m_WideBandAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
		}
		/// <summary>
		/// Refreshes the wrapper and memory controller without touching the AIF route, and always
		/// returns false.
		/// </summary>
		public override bool ReBind(HardwareManager hwMgr)
		{
			m_ReceiverApi = hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper") as ReceiverApiWrapper;
			m_FeldsparWBDIFMemoryController = hwMgr.GetHardware("FeldsparWBDIFMemoryController") as FeldsparWBDIFMemoryController;
			return false;		// no reboot required
		}
		/// <summary>
		/// Does nothing when Bind found no wrapper. It picks the calibrator by AIF type, and the
		/// 255 route also rotates the spectrum. It then instantiates the API, resets the hardware
		/// and primes the trigger timer, in that order.
		/// </summary>
		public override void Init()
		{
			if (m_ReceiverApi != null)
			{
				WbdifCalibration wbdifCalibration;
				if (AifIs255())
				{
					wbdifCalibration = new WbAif255Calibration();
					// Both calibrators start with reversed frequency. SetupReceiver later
					// overwrites ReverseFrequency from config.SpectralInversion.
					wbdifCalibration.ReverseFrequency = true;
					m_ReceiverApi.RotateSpectrum = true;
				}
				else
				{
						wbdifCalibration = new WbdifCalibration();
						wbdifCalibration.ReverseFrequency = true;

					m_ReceiverApi.RotateSpectrum = false;
				}
				m_ReceiverApi.Calibrator = wbdifCalibration;
				// InitHardware and InitTriggerTimer both go through ReceiverApi.ReceiverApi, so
				// the API is instantiated before them.
				m_ReceiverApi.InstantiateReceiverApi(HardwareType.Feldspar);
				InitHardware();
				InitTriggerTimer();
			}
		}
		/// <summary>
		/// Repeats the reset and trigger-timer priming without rebuilding the calibrator. In
		/// between, the driver port is reinitialised when it has the expected driver type, and
		/// capabilities are reset last.
		/// </summary>
		public void ReInitHardware()
		{
			InitHardware();
			FeldsparWBDIFDriverPort driverPort = m_ReceiverApi.DevicePort as FeldsparWBDIFDriverPort;
			if (driverPort != null)		// If it's not a real driver server
			{
				driverPort.ReInit();			
			}
			InitTriggerTimer();
			m_ReceiverApi.ReceiverApi.ResetCapabilities();
		}
		// Bit packing is required if the number of acquired points is too large and causes the data to exceed
		//	the 18-bit limit. This test is made regardless of the user's requested bit packing, since it represents
		//	an FPGA limit.
		public bool BitPacking32Bits(SacqIQConfig config)
		{
			// Uses the rate the wrapper can actually reach after limiting, not the raw request.
			double sampleRate = m_ReceiverApi.LimitSampleRate(RequestedSampleRate(config));
			// Estimates resolution after decimation as 12.2 bits plus one bit per factor of 4 in
			// 400 MHz/(2·rate). At 100 MHz the ratio is 2, giving 12.7 bits, so Automatic packs to
			// 32 bits. At 1 MHz the ratio is 200, giving about 16.02 bits, so it does not. The
			// crossover is near 1.03 MHz.
			double bit17 = sm_WBDIFAdcEffectiveNumberOfBits + Math.Log(sm_WBDIFAdcClockRate / (2.0 * sampleRate)) / Math.Log(4);
			bool bitPacking32Bits = false;
			// Enable always packs. Automatic packs only when the estimate is at most 16 bits. Any
			// other setting never packs.
			if (config.BitPacking == CaptureBitPackingEnum.Enable || (config.BitPacking == CaptureBitPackingEnum.Automatic && bit17 <= 16))
			{
				bitPacking32Bits = true;
			}
			return bitPacking32Bits;
		}
		public bool CheckAndClearOverloads(int channel)
		{
			RxFpga.EventRegister events = m_ReceiverApi.ReceiverApi.RxFpga.Event;
			// The status read fills 14 registers, but only the first is tested below.
			int[] statusRegisters = new int[14];
			bool result = false;
			m_ReceiverApi.ReceiverApi.Feldspar.ReadStatus(statusRegisters);
			events.Read();
			if ((events.AdcIOverRange == 1) || (events.AdcQOverRange == 1))
			{
				result = true;
				m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.AdcIClipped | ReceiverEvents.AdcQClipped);
			}
			// The following section checks for gain overflows in special code paths within the input data path.
			if (!result)
			{
				// Channel 1, and any value other than 2 or 3, tests 0x555500. Channel 2 shifts it
				// to 0xAAAA00, and channel 3 tests both as 0xFFFF00.
				int gainOverFlowMask = 0x555500;
				switch (channel)
				{
					case 1 :
						break;
					case 2 :
						gainOverFlowMask <<= 1;
						break;
					case 3 :
						gainOverFlowMask |= gainOverFlowMask << 1;
						break;
				}
				// Gain-overflow bits are only reported here, not cleared.
				if ((statusRegisters[0] & gainOverFlowMask) != 0)
				{
					result = true;	
				}
			}
			return result;
		}
		/// <summary>
		/// Resynchronises the bridge channel. It needs the device port to supply bridge device
		/// info.
		/// </summary>
		public void CleanUpAcquisition()
		{
			ManagedNonTransparentBridgeDeviceInfo ntbsDevice = m_ReceiverApi.DevicePort.GetDeviceInfo() as ManagedNonTransparentBridgeDeviceInfo;
			ntbsDevice.ResyncChannel();
		}
		/// <summary>
		/// Drains histogram memory in two halves. Each half is started at its own address with
		/// StartHistogramDataFlush, read into the overflow-histogram segment with a 200 timeout,
		/// and then stopped. Nothing is read if the abort event had already fired; the event is
		/// released in every case.
		/// </summary>
		public void FlushRTSABuffers(SacqRealTimeSAResult output, Agilent.Physics.AbortHandler abortHandler)
		{
			bool bEndWaitedForAbort = false;
			System.Threading.WaitHandle abortEvent = abortHandler.getAbortEvent(ref bEndWaitedForAbort);
			try
			{
				if (!bEndWaitedForAbort)
				{
					ArraySegment<int> outputBufferSegment = new ArraySegment<int>((int[])output.OverflowHistogramSignal.Data.Buffer, output.OverflowHistogramSignal.Data.Offset, output.OverflowHistogramSignal.HistogramMemorySize);
					m_ReceiverApi.ReceiverApi.StartHistogramDataFlush(0, output.OverflowHistogramSignal.HistogramMemorySize / 2);
					m_ReceiverApi.ReceiverApi.GetRawData(0, outputBufferSegment, 200, abortEvent);
					m_ReceiverApi.ReceiverApi.Stop();
					m_ReceiverApi.ReceiverApi.StartHistogramDataFlush(0x08000000, output.OverflowHistogramSignal.HistogramMemorySize / 2);
					m_ReceiverApi.ReceiverApi.GetRawData(0, outputBufferSegment, 200, abortEvent);
					m_ReceiverApi.ReceiverApi.Stop();
				}
			}
			finally
			{
				abortHandler.releaseAbortEvent();
			}
		}
		/// <summary>
		/// Reads raw broadband ADC data, then post-processes the first BlockSize*2 words in place.
		/// Bit 0 of even-indexed words marks over-range, and each word is arithmetic-shifted right
		/// by 16. For example, 0x00050001 flags over-range and becomes 5, while 0xFFFE0000 becomes
		/// -2.
		/// </summary>
		public bool GetADCData(SacqADCResult output, Agilent.Physics.AbortHandler abortHandler)
		{
			bool adcOverRange = false;
			bool bWaitedForAbort = false;
			using (DriverPortContext portContext = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
			{
				try
				{
					DataTypes transferType = DataTypes.Double;
					// Returns the broadband channel's block count, transfer type, block size and
					// blocks per capture. The initial Double value is overwritten by the out
					// argument.
					m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].GetDataInfo(out int blockCount, out transferType, out int blockSize, out int blocksPerCapture);
					int pointsPerCapture = blockCount * blockSize;
					// Save target length since modified in OutputSignal.Data getter.
					int originalTargetLength = output.Signal.Data.Length;
					// Never asks for more than one capture holds. For example, a 10000-point
					// buffer with 4 blocks of 1024 reads 4096.
					int actualtargetLength = Math.Min(originalTargetLength, pointsPerCapture);
					ArraySegment<int> outputBufferSegment = new ArraySegment<int>((int[])output.Signal.Data.Buffer, output.Signal.Data.Offset, actualtargetLength);
					// The timeout is infinite, so only the abort event can end the wait early.
					m_ReceiverApi.ReceiverApi.GetRawData(0, outputBufferSegment, NativeDefinitions.Win32ApiConstants.Infinite, abortHandler.getAbortEvent(ref bWaitedForAbort));
				}
				finally
				{
					abortHandler.releaseAbortEvent();
				}
			}
			// Examine data to trim data to 12-bits, and to find ADC of the over-range results
			int[] unpackedDataBuffer = (int[])output.Signal.Data.Buffer;
			int bufferOffset = output.Signal.Data.Offset;
			int blockLength = m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlockSize * 2;
			// The loop length comes from the channel's BlockSize, not from the count read above.
			for (int i = 0; i < blockLength; i++)
			{
				// Once an over-range has been found, later words are only shifted.
				if (!adcOverRange && (i % 2 == 0))
				{
					if ((unpackedDataBuffer[bufferOffset + i] & 1) != 0)
					{
						adcOverRange = true;
					}
				}
				unpackedDataBuffer[bufferOffset + i] = (unpackedDataBuffer[bufferOffset + i] >> 16);
			}
			return adcOverRange;
		}
		/// <summary>
		/// IQ path. A deep capture only waits for completion and records gain compensation in
		/// CurrentCaptureInfo. Other captures copy scaled data straight into a double or float
		/// signal buffer, then set bit packing, over-range, acquired point count and sample period
		/// on the output. Returns false when the API is missing or a deep capture does not
		/// complete.
		/// </summary>
		public bool GetData(int channel, SacqIQResult output, double scale, Agilent.Physics.AbortHandler abortHandler)
		{
			bool overloadFlag = false;
			bool bWaitedForAbort = false;
			bool bSuccess = false;
			if ((m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
			{
				// Cleared first so that a failed VerifyCaptureComplete leaves it null.
				CurrentCaptureInfo = null;
				if (CurrentConfig.DeepCapture)
				{
					bSuccess = VerifyCaptureComplete(abortHandler);
					if (CurrentCaptureInfo != null)
					{
						// With auto scaling, the receiver's cal filter scale factor is divided out
						// of the compensation.
						if (m_ReceiverApi.ReceiverApi.CalFilterAutoScaling)
						{
							CurrentCaptureInfo.ReceiverGainCompensation = scale / m_ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();
						}
						else
						{
							CurrentCaptureInfo.ReceiverGainCompensation = scale;
						}
					}
				}
				else
				{
					using (DriverPortContext portContext = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
					{
						try
						{

							// The whole signal buffer, from its offset onward, is filled.
							int targetLength = output.Signal.Data.Length;
							int offset = output.Signal.Data.Offset;

							//Call the fast-path function which doesn't require a boxed type array
							switch (output.Signal.Data.DataType)
							{
								case DataType.Double:                
									ArraySegment<double> doubleDataBufferSegment = new ArraySegment<double>((double[])output.Signal.Data.Buffer, offset, targetLength);
									m_ReceiverApi.ReceiverApi.GetData(channel, doubleDataBufferSegment, out overloadFlag, scale, NativeDefinitions.Win32ApiConstants.Infinite, abortHandler.getAbortEvent(ref bWaitedForAbort));
									break;
								case DataType.Single:
									ArraySegment<float> floatDataBufferSegment = new ArraySegment<float>((float[])output.Signal.Data.Buffer, offset, targetLength);
									m_ReceiverApi.ReceiverApi.GetData(channel, floatDataBufferSegment, out overloadFlag, scale, NativeDefinitions.Win32ApiConstants.Infinite, abortHandler.getAbortEvent(ref bWaitedForAbort));
									break;
								default:
									// Any other buffer type is rejected before a read is made.
									throw new Exception("FeldsparWBDIFReceiver::GetData() - Signal buffer data type is unsupported. Use double or float");
							}
						}
						finally
						{
							abortHandler.releaseAbortEvent();
						}
						// Uses the config stored by SetupReceiver, not anything in output.
						output.BitPacking32Bits = BitPacking32Bits(m_Config);
						// Set ADCOverRange same as overloadFlag from GetData, since bits and flag always agree.
						if (!output.BitPacking32Bits)
						{
							m_ADCOverRange = output.ADCOverRange = overloadFlag;		
						}
						else
						{
							m_ADCOverRange = output.ADCOverRange = CheckADCOverloadBits();
						}
						// BlocksPerCapture of zero is treated as one, a capture of one block.
						int captureCount = m_ReceiverApi.ReceiverApi.Channels[channel].BlocksPerCapture == 0 ? 1 : m_ReceiverApi.ReceiverApi.Channels[channel].BlocksPerCapture;
						// AcquiredPoints is block size times captures. BlockSize 4096 gives 4096
						// with BlocksPerCapture 0 and 32768 with 8.
						output.AcquiredPoints = m_ReceiverApi.ReceiverApi.Channels[channel].BlockSize * captureCount;
						// The period comes from the rate the wrapper reports for the channel.
						output.ActualSamplePeriod = 1.0 / m_ReceiverApi.GetSampleRate(channel);
						output.Signal.SamplePeriod = output.ActualSamplePeriod;
						// This function returns the 5 values used in this section.
						m_ReceiverApi.ReceiverApi.GetTriggerAdjustments(out double zone, out double delayTicks, out int delayCompSamples, out double triggerRcFilterDelaySamples, out double triggerFirFilterDelaySamples);
						// Since some cases return timeout errors, don't use the return value to indicate success or failure until the display result code path is fully implemented.
						bSuccess = true;
					}
				}
			}
			return bSuccess;
		}
		/// <summary>
		/// RTSA path. Picks the raw int buffer for output.CurrentResult, plus a double buffer for
		/// power vs time, then reads it through the matching packet reader or a plain raw read.
		/// Afterwards it sets over-range unless aborted and recomputes FFT window length and
		/// minimum POI duration. An abort that had already fired returns true at once.
		/// </summary>
		public bool GetData(int channel, int dataSize, SacqRealTimeSAResult output, double scale, Agilent.Physics.AbortHandler abortHandler)
		{
			bool overloadFlag = false;
			bool bWaitedForAbort = false;
			bool bSuccess = false;
			if ((m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
			{
				using (DriverPortContext portContext = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
				{
					try
					{
						int[] rawBuffer = null;
						double[] doubleBuffer = null;

						int dataOffset = 0;
						int targetLength = 0;
						System.Threading.AutoResetEvent bp = abortHandler.getAbortEvent(ref bWaitedForAbort);

						if (bWaitedForAbort) return true; // denotes return due to abort, no need to process without hardware

						// Slice info index per result: 1 for histograms, 5 for spectrum, 6 for
						// spectrogram, 7 for power vs time.
						switch (output.CurrentResult)
						{
							case ResultType.OverflowHistogram:
							case ResultType.OverflowHistogramAutoMode:
								rawBuffer = (int[])output.OverflowHistogramSignal.Data.Buffer;
								dataOffset = output.OverflowHistogramSignal.Data.Offset;
								targetLength = output.OverflowHistogramSignal.HistogramMemorySize;
								break;
							case ResultType.Histogram:
							case ResultType.HistogramAutoMode:
								rawBuffer = (int[])output.HistogramSignal.Data.Buffer;
								dataOffset = output.HistogramSignal.Data.Offset;
								targetLength = output.HistogramSignal.HistogramMemorySize;
								break;
							case ResultType.Spectrum:
							case ResultType.SpectrumAutoMode:
								rawBuffer = (int[])output.SpectrumSignal.Data.Buffer;
								dataOffset = output.SpectrumSignal.Data.Offset;
								// Spectrum reads 2048 words per slice, using the slice count in
								// slice info 5.
								targetLength = 2048 * (int)(output.SliceInfo[5].CurrentNumberOfSlices);
								break;
							case ResultType.Spectrogram:
								rawBuffer = (int[])output.SpectrogramSignal.Data.Buffer;
								dataOffset = output.SpectrogramSignal.Data.Offset;
								targetLength = output.SpectrogramSignal.Data.Length;
								break;
							case ResultType.PowerVsTime:
								rawBuffer = (int[])output.RawPowerVsTimeSignal.Data.Buffer;
								doubleBuffer = (double[])output.PowerVsTimeSignal.Data.Buffer;
								dataOffset = output.RawPowerVsTimeSignal.Data.Offset;
								targetLength = output.RawPowerVsTimeSignal.Data.Length;
								break;
						}

						//Call the fast-path function which doesn't require a boxed type array
						if (rawBuffer != null)
						{
							// One segment over the chosen buffer. The packet readers index its
							// array and offset directly.
							ArraySegment<int> rawBufferSegment = new ArraySegment<int>(rawBuffer, dataOffset, targetLength);
							if (output.CurrentResult == ResultType.Spectrogram)
							{
								// Spectrogram slices are marked as read only when
								// output.MarkSpectrogram is set.
								bSuccess = GetRTSASpectrogramData(rawBufferSegment, output.SliceInfo[6].CurrentSliceNumber, output.SliceInfo[6].CurrentNumberOfSlices, m_CheckForStaleRTSAData, output.MarkSpectrogram, abortHandler);
							}
							else if (output.CurrentResult == ResultType.PowerVsTime)
							{
								ArraySegment<double> doubleBufferSegment = new ArraySegment<double>(doubleBuffer, output.PowerVsTimeSignal.Data.Offset, output.PowerVsTimeSignal.Data.Length);
								bool averageDetector = m_ReceiverApi.ReceiverApi.RTSA.PvtDetectorMode == DetectorModeType.Average;
								// Gain compensation with the cal filter scale factor divided out;
								// it is passed on as the scale for the dB conversion.
								output.ReceiverGainCompensation = scale / m_ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();
								// Average detector scale is 2^TracePreShiftFact divided by samples
								// per bin; the first slice divides by samples per bin plus one. A
								// shift of 4 with 16 samples gives 1.0 and 16/17.
								output.PvTAverageDetectorScale = Math.Pow(2.0,m_ReceiverApi.ReceiverApi.RxFpga.PVTControl.TracePreShiftFact) / m_ReceiverApi.ReceiverApi.RTSA.PvTSamplesPerBin;
								output.PvTFirstSliceAverageDetectorScale = Math.Pow(2.0,m_ReceiverApi.ReceiverApi.RxFpga.PVTControl.TracePreShiftFact) / (m_ReceiverApi.ReceiverApi.RTSA.PvTSamplesPerBin + 1.0);
								bSuccess = GetRTSAPowerVsTimeData(rawBufferSegment, doubleBufferSegment, ref overloadFlag, output.ReceiverGainCompensation, output.SliceInfo[7].CurrentSliceNumber, output.SliceInfo[7].CurrentNumberOfSlices, m_CheckForStaleRTSAData, averageDetector, output.PvTAverageDetectorScale, output.PvTFirstSliceAverageDetectorScale, output.SliceTimes, abortHandler);
							}
							else if (output.CurrentResult == ResultType.HistogramAutoMode)
							{
								// Auto-mode histograms are read packed. The overflow variant
								// passes true, so only half the buffer count is requested.
								bSuccess = GetRTSAHistogramData(rawBufferSegment, output.SliceInfo[1].CurrentSliceNumber, output.SliceInfo[1].CurrentNumberOfSlices, false, abortHandler);
								output.HistogramEncoding = HistogramEncodingType.Packed;
							}
							else if (output.CurrentResult == ResultType.OverflowHistogramAutoMode)
							{
								bSuccess = GetRTSAHistogramData(rawBufferSegment, output.SliceInfo[1].CurrentSliceNumber, output.SliceInfo[1].CurrentNumberOfSlices, true, abortHandler);
								output.HistogramEncoding = HistogramEncodingType.Packed;
							}
							else if (output.CurrentResult == ResultType.SpectrumAutoMode)
							{
								bSuccess = GetRTSASpectrogramData(rawBufferSegment, output.SliceInfo[5].CurrentSliceNumber, output.SliceInfo[5].CurrentNumberOfSlices, m_CheckForStaleRTSAData, false, abortHandler);
							}
							else
							{
								// Non-auto histograms, overflow histograms and spectrum are plain
								// raw reads, left in normal encoding.
								m_ReceiverApi.ReceiverApi.GetRawData(channel, rawBufferSegment, NativeDefinitions.Win32ApiConstants.Infinite, bp);
								output.HistogramEncoding = HistogramEncodingType.Normal;
							}
						}
						else
						{
							ArraySegment<double> bufferSegment = new ArraySegment<double>(doubleBuffer, dataOffset, targetLength);
							// GetData trims the data to 12 bits and even when the ADC over range is set the 12 bit path automatically extends the range of the data to avoid the over range
							//	condition.
							m_ReceiverApi.ReceiverApi.GetData(channel, bufferSegment, out overloadFlag, scale, NativeDefinitions.Win32ApiConstants.Infinite, bp);
						}
					}
					finally
					{
						abortHandler.releaseAbortEvent();
					}
				}
				if (!abortHandler.abortRequested())
				{
					m_ADCOverRange = output.ADCOverRange = overloadFlag | CheckADCOverloadBits();
				}
				output.FFTWindowLength = m_ReceiverApi.ReceiverApi.RTSA.WindowLength;
				// Output points per FFT is 1024 minus the hardware overlap, so an overlap of 204
				// gives 820.
				double outputPointsPerFFT = 1024.0 - m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints;
				double inputSampleRate = 1.0 / output.ActualSamplePeriod;
				// Uses output.ActualSamplePeriod as it was already set on the result, for example
				// by PreviewSetupReceiver.
				output.MinSignalDurationForFullPOI = CalculateMinSignalDurationForFullPOIInRTSA(output.FFTWindowLength, outputPointsPerFFT, inputSampleRate, output.ActualIFBW);
				// Since some cases return timeout errors, don't use the return value to indicate success or failure until the display result code path is fully implemented.
				bSuccess = true;

			}
			return bSuccess;
		}
		/// <summary>
		/// Returns the displayed IF bandwidth and fills the bin counts. Single DIF uses the 871/821
		/// limits, and the single-DIF count equals the display count. Dual fixes the single-DIF
		/// count at 871 and takes the maximum from the FFT window: a 32-point window gives 1739 -
		/// 192 = 1547 with centre offset 96, and a minimum of 1641 - 192 = 1449.
		/// </summary>
		public double GetDisplayFrequencyBins(double ifBW, double singleDifSampleRate, int fftWindowLength, bool isDual, ref int displayFreqBins, ref int singleDifDisplayFreqBins, ref int edgeFreqBinsOffset, ref int centerFreqBinsOffset)
		{
			double result = ifBW;
			centerFreqBinsOffset = 0;
			if (isDual == true)
			{
				// Dual channel mode
				singleDifDisplayFreqBins = sm_DisplayFrequencyBins255;
				int maxFreqBins = GetMaxFreqBinsAndCenterFreqBinsOffsetBasedOnFFTWindow(fftWindowLength, ref centerFreqBinsOffset);
				int minFreqBins = sm_DisplayFrequencyBins480 - (sm_DisplayFrequencyBins510 - maxFreqBins);
				result = ConfigureDisplayFrequencyBins(ifBW, singleDifSampleRate, maxFreqBins, minFreqBins, isDual, ref displayFreqBins, ref edgeFreqBinsOffset);
			}
			else
			{
				result = ConfigureDisplayFrequencyBins(ifBW, singleDifSampleRate, sm_DisplayFrequencyBins255, sm_DisplayFrequencyBins160, isDual, ref displayFreqBins, ref edgeFreqBinsOffset);
				singleDifDisplayFreqBins = displayFreqBins;
			}
			return result;
		}
		/// <summary>
		/// Sends a histogram request packet and reads the reply into buffer. Returns false only
		/// when the abort had already fired. Otherwise it returns true, including when the port is
		/// not a bridge device and nothing is read.
		/// </summary>
		public bool GetRTSAHistogramData(ArraySegment<int> buffer, long histogramNumber, uint numSlices, bool overFlow, Agilent.Physics.AbortHandler abort)
		{
			bool bSuccess = true;
			ManagedNonTransparentBridgeDeviceInfo ntbsDevice;
			sbyte[] cmdPacket = new sbyte[11];
			bool bWaitedForAbort = false;
			IntPtr pHandle;
			sbyte overFlowFlag;
			if (overFlow)
			{
				overFlowFlag = 1;
			}
			else
			{
				overFlowFlag = 0;
			}

			// Packet layout: byte 0 is the command, byte 1 the payload byte count (9), bytes 2-5
			// the first four bytes of histogramNumber in host byte order (its low 32 bits on a
			// little-endian host), byte 6 the overflow flag, and bytes 7-10 numSlices.
			cmdPacket[0] = 15;
			cmdPacket[1] = 9;      // two 4 byte, one 1 byte
			Buffer.BlockCopy(BitConverter.GetBytes(histogramNumber), 0, cmdPacket, 2, 4);
			cmdPacket[6] = overFlowFlag;
			Buffer.BlockCopy(BitConverter.GetBytes(numSlices), 0, cmdPacket, 7, 4);
			ntbsDevice = m_ReceiverApi.DevicePort.GetDeviceInfo() as ManagedNonTransparentBridgeDeviceInfo;
			if (ntbsDevice != null)
			{
				try
				{
					pHandle = abort.getAbortEventHandle(ref bWaitedForAbort);
					if (bWaitedForAbort)
					{
						// Just return without error if we aborted
						return false;
					}

					// A 500 abort delay covers the transfer, and the finally block resets it to 0
					// on every exit.
					ntbsDevice.SetAbortDelay(500);
					ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 11, -1, pHandle);
					int startOffset = 2;
					int numDataBytes;

					// Overflow histograms request half the buffer count; normal ones request count
					// times numSlices.
					if (overFlow)
					{
						numDataBytes = buffer.Count / 2;
					}
					else
					{
						numDataBytes = (int)(buffer.Count * numSlices);
					}
					ntbsDevice.ReadData(startOffset, buffer, (uint)numDataBytes, UInt32.MaxValue, pHandle, 0);
				}
				finally
				{
					abort.releaseAbortEventHandle();
					ntbsDevice.SetAbortDelay(0);
				}
			}

			return bSuccess;
		}
		/// <summary>
		/// Reads power-vs-time slices of 2048 ints each and can re-request stale slices. It then
		/// converts each slice's 1024 sample pairs into dB in pvt and marks the slices. Returns
		/// false only for an abort seen before the request; the slice loops stop as soon as an
		/// abort is requested.
		/// </summary>
		public bool GetRTSAPowerVsTimeData(ArraySegment<int> buffer, ArraySegment<double> pvt, ref bool overloadFlag, double scale, long sliceNumber, uint numSlices, bool checkForStale, bool averageDetector, double averageDetectorScale, double firstSliceAverageDetectorScale, SliceTimeInfo sliceTimeInfo, Agilent.Physics.AbortHandler abort)
		{
			bool bSuccess = true;
			ManagedNonTransparentBridgeDeviceInfo ntbsDevice;
			sbyte[] cmdPacket = new sbyte[10];
			bool bWaitedForAbort = false;
			// Same layout as the histogram packet but with two 4-byte fields: slice number (first
			// four bytes) and slice count.
			cmdPacket[0] = 14;
			cmdPacket[1] = 8;      // two 4 byte
			Buffer.BlockCopy(BitConverter.GetBytes(sliceNumber), 0, cmdPacket, 2, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(numSlices), 0, cmdPacket, 6, 4);
			ntbsDevice = m_ReceiverApi.DevicePort.GetDeviceInfo() as ManagedNonTransparentBridgeDeviceInfo;
			if (ntbsDevice != null)
			{
				try
				{
					IntPtr pHandle = abort.getAbortEventHandle(ref bWaitedForAbort);
					if (bWaitedForAbort)
					{
						// Just return without error if we aborted
						return false;
					}
					ntbsDevice.SetAbortDelay(500);
					ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 10, -1, pHandle);
					// As a single block, read the raw data returned
					int startOffset = 2;
					uint nCount;
					// The read count is numSlices × 2048; slice n starts at int n·2048 of the
					// segment.
					nCount = 2048 * numSlices;
					ntbsDevice.ReadData(startOffset, buffer, nCount, UInt32.MaxValue, pHandle, 0);
					if (checkForStale)
					{
						if (!abort.abortRequested())
						{
							for (uint slice = 0; slice < numSlices; slice++)
							{
								bool staleData = true;
								while (staleData)
								{
									if (!abort.abortRequested())
									{
										// A slice is stale when bit 0x02 is set in its first word
										// or in word 2046. It is then re-requested after a 10000
										// wait, with the count field set to 1, and the reply is
										// read back into the same slice at byte offset slice ×
										// 8192. This repeats until the bit clears or an abort is
										// requested.
										int overFlowLoc = buffer.Array[slice * 2048 + buffer.Offset];
										int overFlowLis = buffer.Array[2046 + slice * 2048 + buffer.Offset];
										// If stale, wait, force new trigger
										if ((overFlowLoc & 0x02) != 0 || (overFlowLis & 0x02) != 0)
										{
											ntbsDevice.Wait(1000 * 10);
											long sliceNumber2 = sliceNumber + slice;
											const int forceNewTrigger = 1;
											cmdPacket[0] = 14;
											cmdPacket[1] = 8;      // two 4 byte
											Buffer.BlockCopy(BitConverter.GetBytes(sliceNumber2), 0, cmdPacket, 2, 4);
											Buffer.BlockCopy(BitConverter.GetBytes(forceNewTrigger), 0, cmdPacket, 6, 4);
											ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 10, -1, pHandle);
											int startByteOffset = (int)slice * 2048 * 4;
											nCount = 2048;
											ntbsDevice.ReadData(startOffset, buffer, nCount, UInt32.MaxValue, pHandle, startByteOffset);
										}
										else
										{
											staleData = false;
										}
									}
									else
									{
										break;
									}
								}
								if (abort.abortRequested())
								{
									break;
								}
							}
						}
					}
					if (!abort.abortRequested())
					{
						// Base correction is 20·log10(scale / 2^23) + 10 dB, which is 10 dB when
						// scale is 2^23. With the average detector, 20·log10 of the detector scale
						// is added, using the first-slice scale for first slices.
						double scaleQuad = 20.0 * Math.Log10(scale / (1 << 23)) + 10.0;
						double scaleQuadNew = scaleQuad;
						if (averageDetector)
						{
							scaleQuadNew = scaleQuadNew + 20.0 * Math.Log10(firstSliceAverageDetectorScale);
							scaleQuad = scaleQuad + 20.0 * Math.Log10(averageDetectorScale);
						}
						for (int slice = 0; slice < numSlices; slice++)
						{
							int overFlowLoc = buffer.Array[buffer.Offset + slice * 2048];
							double adjust;
							// Bit 0x10 clear in a slice's first word marks a first slice. It gets
							// the first-slice correction and, when sliceTimeInfo is given, is
							// recorded there by absolute slice number.
							if ((overFlowLoc & 0x10) == 0)
							{
								if (sliceTimeInfo != null)
								{
									sliceTimeInfo.SetAsFirstSlice(SliceTimeInfo.SliceType.PvT, (ulong)slice + (ulong)sliceNumber);
								}
								adjust = scaleQuadNew;
							}
							else
							{
								adjust = scaleQuad;
							}
							for (int sample = 0; sample < 1024; sample++)
							{
								// Each sample is a pair of words. Bit 0x08 of the first sets
								// overloadFlag; the top nibble of the first is ORed with the
								// second shifted left 4. For example, 0x30000000 and 2 give 3 | 32
								// = 35, about 30.88 dB plus the correction.
								int expMntLis = buffer.Array[buffer.Offset + slice * 2048 + 2 * sample];
								if ((expMntLis & 0x08) != 0)
								{
									overloadFlag = true;
								}
								double dPower = ((expMntLis >> 28) & 0xF) | buffer.Array[buffer.Offset + slice * 2048 + 2 * sample + 1] << 4;
								// log10 of zero is negative infinity, so a zero power stores just
								// the correction.
								if (dPower == 0)
								{
									pvt.Array[pvt.Offset + slice * 1024 + sample] = adjust;
								}
								else
								{
									pvt.Array[pvt.Offset + slice * 1024 + sample] = 20.0 * Math.Log10(dPower) + adjust;
								}
							}
						}
						// Marking runs only when no abort was requested after the reads.
						MarkRTSAData(sliceNumber, numSlices, RTSAResultType.PvT, abort);
					}
				}
				finally
				{
					abort.releaseAbortEventHandle();
					ntbsDevice.SetAbortDelay(0);
				}
			}

			return bSuccess;
		}
		/// <summary>
		/// Spectrogram counterpart of the power-vs-time reader: the same request, read and stale
		/// re-request, but with no dB conversion, a 1-unit wait only when later slices remain, and
		/// marking only when markData is set. Data is left raw in buffer.
		/// </summary>
		public bool GetRTSASpectrogramData(ArraySegment<int> buffer, long sliceNumber, uint numSlices, bool checkForStale, bool markData, Agilent.Physics.AbortHandler abort)
		{
			bool bSuccess = true;
			ManagedNonTransparentBridgeDeviceInfo ntbsDevice;
			sbyte[] cmdPacket = new sbyte[10];
			bool bWaitedForAbort = false;
			// Same field layout as the power-vs-time request, with its own command byte: slice
			// number (first four bytes) and slice count.
			cmdPacket[0] = 10;
			cmdPacket[1] = 8;      // two 4 byte
			Buffer.BlockCopy(BitConverter.GetBytes(sliceNumber), 0, cmdPacket, 2, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(numSlices), 0, cmdPacket, 6, 4);
			ntbsDevice = m_ReceiverApi.DevicePort.GetDeviceInfo() as ManagedNonTransparentBridgeDeviceInfo;
			if (ntbsDevice != null)
			{
				try
				{
					IntPtr pHandle = abort.getAbortEventHandle(ref bWaitedForAbort);
					if (bWaitedForAbort)
					{
						// Just return without error if we aborted
						return false;
					}
					ntbsDevice.SetAbortDelay(500);
					ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 10, -1, pHandle);
					// As a single block, read the raw data returned
					int startOffset = 2;
					uint nCount;
					nCount = 2048 * numSlices;
					ntbsDevice.ReadData(startOffset, buffer, nCount, UInt32.MaxValue, pHandle, 0);
					if (checkForStale)
					{
						if (!abort.abortRequested())
						{
							for (uint slice = 0; slice < numSlices; slice++)
							{
								bool staleData = true;
								while (staleData)
								{
									if (!abort.abortRequested())
									{
										int overFlowLoc = buffer.Array[slice * 2048 + buffer.Offset];
										int overFlowLis = buffer.Array[2046 + slice * 2048 + buffer.Offset];
										// If stale, wait, force new trigger
										// but only wait if we know there are more data slices to request this time
										if ((overFlowLoc & 0x02) != 0 || (overFlowLis & 0x02) != 0)
										{
											if ((numSlices - slice) > 1) ntbsDevice.Wait(1);
											long sliceNumber2 = sliceNumber + slice;
											const int forceNewTrigger = 1;
											cmdPacket[0] = 10;
											cmdPacket[1] = 8;      // two 4 byte
											Buffer.BlockCopy(BitConverter.GetBytes(sliceNumber2), 0, cmdPacket, 2, 4);
											Buffer.BlockCopy(BitConverter.GetBytes(forceNewTrigger), 0, cmdPacket, 6, 4);
											ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 10, -1, pHandle);
											int startByteOffset = (int)slice * 2048 * 4;
											nCount = 2048;
											ntbsDevice.ReadData(startOffset, buffer, nCount, UInt32.MaxValue, pHandle, startByteOffset);
										}
										else
										{
											staleData = false;
										}
									}
									else
									{
										break;
									}
								}
								if (abort.abortRequested())
								{
									break;
								}
							}
						}
					}
					if (markData)
					{
						if (!abort.abortRequested())
						{
							MarkRTSAData(sliceNumber, numSlices, RTSAResultType.Spectrogram, abort);
						}
					}
				}
				finally
				{
					abort.releaseAbortEventHandle();
					ntbsDevice.SetAbortDelay(0);
				}
			}
			return bSuccess;
		}
		/// <summary>
		/// Predicts what a setup would produce without starting a capture. It fills ActualIFBW,
		/// ActualSamplePeriod and bit packing, and for RTSA results also display bins, FFT overlap,
		/// window length, histogram update rate and POI duration. It also writes a corrected
		/// FFTOverlapPoints back into rtConfig and calls RTSA.SetupWindow.
		/// </summary>
		public void PreviewSetupReceiver(SacqBaseConfig config, SacqBaseResult result)
		{
			SacqADCConfig adcConfig = config as SacqADCConfig;
			SacqIQConfig iqConfig = config as SacqIQConfig;
			SacqRealTimeSAConfig rtConfig = config as SacqRealTimeSAConfig;
			int displayFreqBins = 0;
			int singleDifDisplayFreqBins = 0;
			int edgeFreqBinsOffset = 0;
			int centerFreqBinsOffset = 0;
			int fftWindowLength = 1024;

			double sampleRate;
			double sampleRate2x;
			double singleDifIFBW = result.ActualIFBW;
			double actualIFBW = result.ActualIFBW;
			if (adcConfig != null)
			{
				// ADC captures use twice the ADC rate for both values.
				sampleRate = m_ReceiverApi.AdcSampleRate * 2.0;
				sampleRate2x = sampleRate;
			}
			else
			{
				if (config.IsDualAcquisition)
				{
					sampleRate = m_ReceiverApi.LimitSampleRate(RequestedSampleRate(config));
					// In dual acquisition sampleRate is per DIF and sampleRate2x is the combined
					// rate, so ActualSamplePeriod below becomes 1/(2·rate).
					sampleRate2x = 2.0 * sampleRate;
				}
				else
				{
					sampleRate = m_ReceiverApi.LimitSampleRate(RequestedSampleRate(config));
					sampleRate2x = sampleRate;
				}
				// Also fills singleDifIFBW. When the requested IF bandwidth is zero, the actual
				// value is derived from the sample rate.
				actualIFBW = CalculateActualIFBW(result.ActualIFBW, sampleRate, config.IsDualAcquisition, ref singleDifIFBW);
				result.ActualIFBW = actualIFBW;
			}
			// Display bins are computed for RTSA and for IQ with a frequency mask trigger. The FMT
			// window length is used when a specification exists; otherwise 1024.
			if (rtConfig != null || (iqConfig != null && iqConfig.TriggerConfig.TriggerType == TriggerSource.FrequencyMaskTrigger))
			{
				if (rtConfig != null)
				{
					fftWindowLength = rtConfig.FFTWindowLength;
				}
				else if (iqConfig.TriggerConfig.FrequencyMaskTriggerSpecification != null)
				{
					fftWindowLength = iqConfig.TriggerConfig.FrequencyMaskTriggerSpecification.FFTWindowLength;
				}
				actualIFBW = GetDisplayFrequencyBins(actualIFBW, sampleRate, fftWindowLength, config.IsDualAcquisition, ref displayFreqBins, ref singleDifDisplayFreqBins, ref edgeFreqBinsOffset, ref centerFreqBinsOffset);
				result.ActualIFBW = actualIFBW;
			}
			result.ActualSamplePeriod = 1.0 / sampleRate2x;
			if (iqConfig != null)
			{
				result.BitPacking32Bits = BitPacking32Bits(iqConfig);
			}
			if (rtConfig != null)
			{
				SacqRealTimeSAResult lresult = result as SacqRealTimeSAResult;
				if (lresult != null)
				{
					double singleDifBlockSamplePeriod = 1.0 / sampleRate;
					// Set default or adjust out of bounds values for FFT overlap.
					if (rtConfig.FFTOverlapEnabled)
					{
						// An out-of-range overlap is reset to 0, and 0 means derive it from the
						// sample rate.
						if (rtConfig.FFTOverlapPoints < 0 || rtConfig.FFTOverlapPoints > 1024)
						{
							rtConfig.FFTOverlapPoints = 0;
						}
						if(rtConfig.FFTOverlapPoints == 0)
						{
							rtConfig.FFTOverlapPoints = CalculateFFTOverlapPointsForRTSA(sampleRate);
						}
					}
					else
					{
						rtConfig.FFTOverlapPoints = 0;
					}
					lresult.FFTOverlapPoints = rtConfig.FFTOverlapPoints;
					// Set and validate RTSA config other than overlap
					m_ReceiverApi.ReceiverApi.RTSA.SetupWindow(rtConfig.FFTWindow, rtConfig.FFTWindowLength, singleDifIFBW, rtConfig.MaxRBWSetting);
					lresult.FFTWindowLength = m_ReceiverApi.ReceiverApi.RTSA.WindowLength;
					lresult.DisplayAmplitudeBins = m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].DisplayedAmplitudeBins;
					lresult.DisplayFrequencyBins = displayFreqBins;
					lresult.SingleDifFrequencyBins = singleDifDisplayFreqBins;
					lresult.EdgeFrequencyBinsOffset = edgeFreqBinsOffset;
					lresult.CenterFrequencyBinsOffset = centerFreqBinsOffset;
					double outputPointsPerFFT = 0.0;
					// When power vs time is active or is the trigger, the RTSA adjusts the slice
					// time and returns samples per bin, spectrogram FFT count and overlap.
					if (rtConfig.IsActive(ActiveResults.PowerVsTime) || rtConfig.TriggerConfig.TriggerType == TriggerSource.PowerVsTime)
					{
						uint samplesPerBin;
						uint spectrogramFFTs;
						uint pvTFFTOverlap;
						lresult.HistogramUpdateRate = m_ReceiverApi.ReceiverApi.RTSA.AdjustSliceTime(sampleRate, m_ReceiverApi.FpgaSandboxClockRate, rtConfig.HistogramUpdateRate, out samplesPerBin, out spectrogramFFTs, (uint)rtConfig.FFTOverlapPoints, out pvTFFTOverlap);
						lresult.PvTSamplesPerBin = samplesPerBin;
						lresult.NumPvTSpectrogramFFTs = spectrogramFFTs;
						lresult.PvTFFTOverlap = pvTFFTOverlap;
						outputPointsPerFFT = 1024.0 - lresult.PvTFFTOverlap;
					}
					else
					{
						outputPointsPerFFT = 1024.0 - lresult.FFTOverlapPoints;
						// Round up to whole number of FFTs
						int fftsPerSliceUpdate = (int)Math.Ceiling(rtConfig.HistogramUpdateRate / (outputPointsPerFFT * singleDifBlockSamplePeriod));
						lresult.HistogramUpdateRate = (double)fftsPerSliceUpdate * outputPointsPerFFT * singleDifBlockSamplePeriod;
					}
					lresult.MinSignalDurationForFullPOI = CalculateMinSignalDurationForFullPOIInRTSA(lresult.FFTWindowLength, outputPointsPerFFT, sampleRate, singleDifIFBW);
					lresult.MinNumberOfFFTs = FeldsparReceiverTrigger.CalculateMinFFTCounts(sampleRate, outputPointsPerFFT);
				}
			}
			else
			{
				// Non-RTSA configs use the overlap derived from the sample rate for the minimum
				// FFT count.
				double outputPointsPerFFT = 1024.0 - CalculateFFTOverlapPointsForRTSA(sampleRate);
				result.MinNumberOfFFTs = FeldsparReceiverTrigger.CalculateMinFFTCounts(sampleRate, outputPointsPerFFT);
			}
		}
		/// <summary>
		/// Reads a playback segment of raw samples and scales it into settings.OutputBuffer,
		/// picking the segment type from the buffer's exact runtime type. Exceptions are traced and
		/// swallowed. SamplesRead and OverRange are set only on success.
		/// </summary>
		public void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results, bool startDataOutput)
		{
			bool adcOverRange = false;
			bool bWaitedForAbort = false;

			bool bSuccess = true;
			// With 32-bit samples an odd length is padded by one, so 1001 reads 1002.
			bool isOddPoints = !((settings.Length % 2) == 0);

			DataSizes samplingResolution = m_ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize;
			// Ints per sample in rawData: one for 32-bit, two otherwise, so 1001 16-bit samples
			// take 2002 ints.
			int iSizeShift = (samplingResolution == DataSizes.Int32) ? 1 : 2; // "1": 32 bits; "2": 16bits

			long totalSamples = (isOddPoints && samplingResolution == DataSizes.Int32 ) ? settings.Length + 1 : settings.Length; 
			try
			{
				Agilent.Common.MemoryManager.ArraySegmentEx<int> rawData = MemoryManager.GetSegmentInt((int)(totalSamples * iSizeShift));
				ArraySegment<int> rawDataSegment = new ArraySegment<int>(rawData.InnerArray(),rawData.InnerLowerBound, rawData.Count);

				using (DriverPortContext portContext = new DriverPortContext(m_ReceiverApi.DevicePort, settings.AbortHandler))
				{
                    // Output is started here only when requested. The CaptureSettings overload is
                    // used when settings carry them.
                    if (startDataOutput)
                    {
                        if (settings.CaptureSettings != null)
                        {
                            m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, settings.CaptureSettings, (int)settings.Offset, (int)totalSamples);
                        }
                        else
                        {
                            m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, (int)settings.Offset, (int)totalSamples);
                        }
                     }
                    m_ReceiverApi.ReceiverApi.GetRawData(settings.Channel, rawDataSegment, NativeDefinitions.Win32ApiConstants.Infinite, settings.AbortHandler.getAbortEvent(ref bWaitedForAbort));
				
					object outputBuffer = settings.OutputBuffer;
					IMergedDataBuffer outputMergedBuffer = outputBuffer as IMergedDataBuffer;
					// For a merged buffer, only its active buffer is scaled.
					if (outputMergedBuffer != null)
					{
						outputMergedBuffer.GetBuffer(outputMergedBuffer.ActiveBuffer);
						outputBuffer = outputMergedBuffer.GetBuffer(outputMergedBuffer.ActiveBuffer);
					}

					// Types must match exactly; subclasses fall to the unsupported branch. Every
					// branch passes DataTypes.Double as the transfer type.
					if (outputBuffer.GetType().Equals(typeof(double[])))
					{
						ArraySegment<double> outputDataBufferSegment = new ArraySegment<double>((double[])outputBuffer);
						ReceiverChannel.ScaleData(rawDataSegment, outputDataBufferSegment, DataTypes.Double, samplingResolution, settings.GainCompensation, ref adcOverRange);
					}
					else if (outputBuffer.GetType().Equals(typeof(float[])))
					{
						ArraySegment<float> outputDataBufferSegment = new ArraySegment<float>((float[])outputBuffer);
						ReceiverChannel.ScaleData(rawDataSegment, outputDataBufferSegment, DataTypes.Double, samplingResolution, settings.GainCompensation, ref adcOverRange);
					}
					else if (outputBuffer.GetType().Equals(typeof(Agilent.Common.MemoryManager.ArraySegmentEx<double>)))
					{
						ArraySegment<double> outputDataBufferSegment = new ArraySegment<double>(((Agilent.Common.MemoryManager.ArraySegmentEx<double>)outputBuffer).InnerArray(),((Agilent.Common.MemoryManager.ArraySegmentEx<double>)outputBuffer).InnerLowerBound, ((Agilent.Common.MemoryManager.ArraySegmentEx<double>)outputBuffer).Count );
						ReceiverChannel.ScaleData(rawDataSegment, outputDataBufferSegment, DataTypes.Double, samplingResolution, settings.GainCompensation, ref adcOverRange);
					}
					else if (outputBuffer.GetType().Equals(typeof(Agilent.SAPhysics.DSPSignal.DataBuffer<double>)))
					{
						IDataBuffer dataBuffer = outputBuffer as IDataBuffer;
						ArraySegment<double> outputDataBufferSegment = new ArraySegment<double>(dataBuffer.Buffer as double[], dataBuffer.Offset, dataBuffer.Length);
						ReceiverChannel.ScaleData(rawDataSegment, outputDataBufferSegment, DataTypes.Double, samplingResolution, settings.GainCompensation, ref adcOverRange);
					}
					else if (outputBuffer.GetType().Equals(typeof(Agilent.Common.MemoryManager.ArraySegmentEx<float>)))
					{
						ArraySegment<float> outputDataBufferSegment = new ArraySegment<float>(((Agilent.Common.MemoryManager.ArraySegmentEx<float>)outputBuffer).InnerArray(),((Agilent.Common.MemoryManager.ArraySegmentEx<float>)outputBuffer).InnerLowerBound, ((Agilent.Common.MemoryManager.ArraySegmentEx<float>)outputBuffer).Count);
						ReceiverChannel.ScaleData(rawDataSegment, outputDataBufferSegment, DataTypes.Double, samplingResolution, settings.GainCompensation, ref adcOverRange);
					}
					else if (outputBuffer.GetType().Equals(typeof(Agilent.SAPhysics.DSPSignal.DataBuffer<float>)))
					{
						IDataBuffer dataBuffer = outputBuffer as IDataBuffer;
						ArraySegment<float> outputDataBufferSegment = new ArraySegment<float>(dataBuffer.Buffer as float[], dataBuffer.Offset, dataBuffer.Length);
						ReceiverChannel.ScaleData(rawDataSegment, outputDataBufferSegment, DataTypes.Double, samplingResolution, settings.GainCompensation, ref adcOverRange);
					}
					else
					{
						PhysicsTrace.Trace(TraceEventType.Critical, "FeldsparWBDIFReceiver::ReadData() - Output buffer data type is not supported");
						bSuccess = false;
					}
				}
			}
			catch (Exception ex)
			{
				PhysicsTrace.TraceException("", ex);
				bSuccess = false;
			}
			finally
			{
				settings.AbortHandler.releaseAbortEvent();
				// SamplesRead reports the padded count.
				if (bSuccess)
				{
                    results.SamplesRead = totalSamples;
					results.OverRange = adcOverRange;
				}
			}
		}
		/// <summary>
		/// Sends three one-byte on/off flags, for spectrogram, power-vs-time and histogram
		/// buffering.
		/// </summary>
		public void SetRTSABufferMode(bool spectrogramOn, bool powerVsTimeOn, bool histogramOn, Agilent.Physics.AbortHandler abortHandler)
		{
			ManagedNonTransparentBridgeDeviceInfo ntbsDevice;
			sbyte[] cmdPacket = new sbyte[5];
			bool bWaitedForAbort = false;
			cmdPacket[0] = 13;
			cmdPacket[1] = 3;      // three 1 byte
			cmdPacket[2] = spectrogramOn ? (sbyte)1 : (sbyte)0;
			cmdPacket[3] = powerVsTimeOn ? (sbyte)1 : (sbyte)0;
			cmdPacket[4] = histogramOn ? (sbyte)1 : (sbyte)0;
			ntbsDevice = m_ReceiverApi.DevicePort.GetDeviceInfo() as ManagedNonTransparentBridgeDeviceInfo;
			if (ntbsDevice != null)
			{
				try
				{
					ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 5, -1, abortHandler.getAbortEventHandle(ref bWaitedForAbort));
				}
				finally
				{
					abortHandler.releaseAbortEventHandle();
				}
			}
		}
		/// <summary>
		/// Sets the RTSA gain shift, display offset and linear multiplier from the gain
		/// compensation and amplitude settings, and returns the pre-scaler in dB. RTSA configs
		/// supply their own amplitude settings; other configs use the trigger config, with quick
		/// measure and spectrum off.
		/// </summary>
		public double SetRtsaGainCompensation(double RxGainCompensation)
		{
			// One shift step is about 6.02 dB.
			double fifteenBitQuadScale = 20.0 * Math.Log10(2.0);
			double amplitudeOffset;
			double amplitudeScale;
			double inputImpedance;
			bool linearMode;
			bool quickMeasureOn;
			bool spectrumOn;
			if (m_Config is SacqRealTimeSAConfig rtConfig)
			{
				amplitudeOffset = rtConfig.AmplitudeOffset;
				amplitudeScale = rtConfig.AmplitudeScale;
				inputImpedance = rtConfig.InputImpedance;
				linearMode = rtConfig.LinearMode;
				quickMeasureOn = rtConfig.IsActive(ActiveResults.QuickMeasure);
				spectrumOn = rtConfig.IsActive(ActiveResults.SpectrumAmplitude) || rtConfig.IsActive(ActiveResults.PowerVsTime);
			}
			else
			{
				amplitudeOffset = m_Config.TriggerConfig.UserAmplitudeOffset;
				amplitudeScale = m_Config.TriggerConfig.AmplitudeScale;
				inputImpedance = m_Config.TriggerConfig.InputImpedance;
				linearMode = m_Config.TriggerConfig.LinearMode;
				quickMeasureOn = false;
				spectrumOn = false;
			}
			// Divides out the cal filter scale factor, as the power-vs-time path does.
			RxGainCompensation = RxGainCompensation / m_ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();
			double startDbfs = amplitudeOffset - 20.0 * Math.Log10(RxGainCompensation * 1000.0) + 30.0 + 10.0 * Math.Log10(inputImpedance) + 3.0;
			double startLinearDbfs = amplitudeOffset - 20.0 * Math.Log10(RxGainCompensation) + 3.0;
			double preScalerDb = 0.0;
			int windowShiftFactor = 0;
			int overloadMin = 225;
			int overloadAmpDivision = 10;
			int maxAbsWindowShiftFactors = 10;
			int maxStartPower = 0;
			startLinearDbfs = startDbfs;
			// Handle potential for overflow and load our preScaler register
			if (startDbfs > 0 && !linearMode)
			{
				// Rounds a positive start level up to whole steps of amplitudeScale·10/225 dB and
				// moves it into the pre-scaler. With a start of 5 dB and amplitude scale 10,
				// ceil(11.25) = 12 steps = 5.33 dB, leaving -0.33 dB.
				maxStartPower = (int)Math.Ceiling((startDbfs * overloadMin) / (amplitudeScale * overloadAmpDivision));
				preScalerDb = maxStartPower * (amplitudeScale * overloadAmpDivision) / overloadMin;
				startDbfs = startDbfs - preScalerDb;
			}
			// Truncates toward zero: -0.33 / -6.02 gives 0, and a start of -20 dB gives 3.
			windowShiftFactor = (int)(startDbfs / -fifteenBitQuadScale);
			// Now we need to check that the calculated windowShiftFactor does not exceed our per-channel maxima
			if (windowShiftFactor + m_ReceiverApi.ReceiverApi.RTSA.WindowShiftFactor > maxAbsWindowShiftFactors)
			{
				// The shift plus the RTSA window shift may not exceed 10, so 3 with a window shift
				// of 8 becomes 2.
				windowShiftFactor = maxAbsWindowShiftFactors - m_ReceiverApi.ReceiverApi.RTSA.WindowShiftFactor;
			}
			// Apply our windowShiftFactor to the registers
			m_ReceiverApi.ReceiverApi.RTSA.GainShiftFactor = windowShiftFactor;
			// Each step raises the start level, so -20 + 2·6.02 gives -7.96 dB.
			startDbfs += fifteenBitQuadScale * windowShiftFactor;
			// Set display offset based on new parameters
			m_ReceiverApi.ReceiverApi.RTSA.DisplayOffset = m_ReceiverApi.ReceiverApi.RTSA.AmplitudeOffsetToDisplayOffset(startDbfs);
			// Linear, quick-measure and spectrum modes recompute the gain shift from
			// startLinearDbfs with the same cap (0 when it is not negative), and set the linear
			// multiplier to 10^(-level/20).
			if (linearMode || quickMeasureOn || spectrumOn)
			{
				if (startLinearDbfs < 0)
				{
					windowShiftFactor = (int)(startLinearDbfs / -fifteenBitQuadScale);
					// Now we need to check that the calculated windowShiftFactor does not exceed our per-channel maxima
					if (windowShiftFactor + m_ReceiverApi.ReceiverApi.RTSA.WindowShiftFactor > maxAbsWindowShiftFactors)
					{
						windowShiftFactor = maxAbsWindowShiftFactors - m_ReceiverApi.ReceiverApi.RTSA.WindowShiftFactor;
					}
					m_ReceiverApi.ReceiverApi.RTSA.GainShiftFactor = windowShiftFactor;
					startLinearDbfs += fifteenBitQuadScale * windowShiftFactor;
				}
				else
				{
					m_ReceiverApi.ReceiverApi.RTSA.GainShiftFactor = 0;
				}
				m_ReceiverApi.ReceiverApi.RTSA.LinearMultiplier = Math.Pow(10.0, (-startLinearDbfs) / 20.0);
				if (linearMode == true)
				{
					preScalerDb = 0.0;		// Linear power mode is only sensitive to RBW
				}
			}
			return preScalerDb;
		}
		/// <summary>
		/// Sends the poll rate and poll mask. With an abort handler the write uses a -1 timeout and
		/// the abort handle; without one it uses 2000 and no handle.
		/// </summary>
		public void SetRTSAPollRate(uint pollRate, uint pollMask, Agilent.Physics.AbortHandler abortHandler)
		{
			ManagedNonTransparentBridgeDeviceInfo ntbsDevice;
			sbyte[] cmdPacket = new sbyte[10];
			bool bWaitedForAbort = false;
			cmdPacket[0] = 18;
			cmdPacket[1] = 8;      // two 4 bytes
			Buffer.BlockCopy(BitConverter.GetBytes(pollRate), 0, cmdPacket, 2, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(pollMask), 0, cmdPacket, 6, 4);
			ntbsDevice = m_ReceiverApi.DevicePort.GetDeviceInfo() as ManagedNonTransparentBridgeDeviceInfo;
			if (ntbsDevice != null)
			{
				if (abortHandler != null)
				{
					try
					{
						IntPtr pHandle = abortHandler.getAbortEventHandle(ref bWaitedForAbort);
						if (bWaitedForAbort)
						{
							// Just return without error if we aborted
							return;
						}
						ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 10, -1, pHandle);
					}
					finally
					{
						abortHandler.releaseAbortEventHandle();
					}
				}
				else
				{
					ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 10, 2000, IntPtr.Zero);
				}
			}
		}
		/// <summary>
		/// Programs the frequency mask trigger's bin window, centre frequency and amplitude offset
		/// for one DIF. Single mode uses bins 0 to count-1 and an unchanged centre. In dual mode
		/// receiver 0 shifts the centre by -offset over bins edge to 868-centre, and receiver 1 by
		/// +offset over bins 1+centre to count-1-edge. With 871 bins, edge 25 and centre 0, that
		/// gives 25..868 and 1..845.
		/// </summary>
		public void SetupFMTFrequencyAndAmplitudeBinOffsets(int whichReceiver, int edgeFreqBinsOffset, int centerFreqBinsOffset, int singleDifDisplayFreqBins, double userCenterFrequency, double centerFrequencyOffset, double userAmplitudeOffset, double videoShift, bool isDualAcquisition)
		{
			double singleDifFactor = 0;
			int startBinOffset = 0;
			int lastBinOffset = singleDifDisplayFreqBins - 1;
			if (isDualAcquisition)
			{
				singleDifFactor = -1.0;
				startBinOffset = edgeFreqBinsOffset;
				lastBinOffset = 868 - centerFreqBinsOffset;
				if (whichReceiver == 1)
				{
					singleDifFactor = 1.0;
					startBinOffset = 1 + centerFreqBinsOffset;
					lastBinOffset = singleDifDisplayFreqBins - 1 - edgeFreqBinsOffset;
				}
			}
			m_ReceiverApi.ReceiverApi.RTSA.FMTDisplayedBinsStart = startBinOffset;
			m_ReceiverApi.ReceiverApi.RTSA.FMTDisplayedBinsStop = lastBinOffset;
			m_ReceiverApi.ReceiverApi.RTSA.FMTCenterFrequency = userCenterFrequency + singleDifFactor * centerFrequencyOffset;
			// The video shift is subtracted from the user amplitude offset.
			m_ReceiverApi.ReceiverApi.RTSA.FMTAmplitudeOffset = userAmplitudeOffset - videoShift;
		}
		/// <summary>
		/// Programs the broadband channel for a single IQ capture from config and stores config for
		/// later calls. The hardware-FFT, stream and RTSA overloads call this first and then
		/// override settings, so changes here affect them too.
		/// </summary>
		public bool SetupReceiver(SacqIQConfig config)
		{
			m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write(32);
			SetCurrentConfig(config);
			m_ReceiverApi.ReceiverApi.DigitalInput = Receiver.DigitalInputs.Ofdm;
			m_ReceiverApi.ReceiverApi.CalFilterAutoScaling = config.CalFilterAutoScaling;
			WbdifCalibration wbdifCalibrator = m_ReceiverApi.Calibrator as WbdifCalibration;
			if (wbdifCalibrator != null)
			{
				wbdifCalibrator.ReverseFrequency = config.SpectralInversion;
			}
			// RTSA measurements are cleared first; only the frequency mask branch below turns the
			// histogram back on.
			m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = 0;
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].OutputDataType = DataTypes.Double;
			// Deep captures turn off automatic data output; GetData then only waits for
			// completion.
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].AutoDataOutput = !config.DeepCapture;
			if (BitPacking32Bits(config))
			{
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].DataSampleSize = DataSizes.Int32;
			}
			else
			{
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].DataSampleSize = DataSizes.Int16;
			}
			// Block size comes from LimitAcquiredPoints, with one block per capture; accumulation
			// below can raise the block count.
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlockSize = LimitAcquiredPoints(config);
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlocksPerCapture = 1;
			// The requested rate is limited by the wrapper before it is set.
			m_ReceiverApi.SetSampleRate(Channels.BroadBand, m_ReceiverApi.LimitSampleRate(RequestedSampleRate(config)));

			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].ContinuousMode = false;
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].TriggerArmRequired = false;
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].Accumulation.Mode = AccumulationModes.Off;
			m_ReceiverApi.ReceiverApi.Options = 0;
			// Channel filter settings go to filter 0 and are applied before flatness and the input
			// filter.
			m_ReceiverApi.ChannelFilters(0).SetChannelSettings(config.ChannelFilterAlpha, config.ChannelFilterBandwidth, config.ChannelFilterShape,
				config.ChannelFilterTapCount, config.ChannelFilterMode, config.ChannelFilterDelay, config.ChannelFilterTaps);
			m_ReceiverApi.ApplyChannelFilter(Channels.BroadBand);

			// Flatness is extended when the config asks for it, and always for the 255 AIF or a
			// 160 MHz flat bandwidth.
			m_ReceiverApi.ApplyFlatness(Channels.BroadBand, config.ExtendIfFlatness  || AlwaysExtendWindow());
			// Call this on every case (even dual) since the filter updates are common to both 0 and 1
			m_ReceiverApi.SetupInputFilter(Channels.BroadBand);


			if (config.AccumulationMode != AccumulationModeEnum.Off)
			{
				// Accumulation captures AccumulationCount blocks at AccumulationPeriod. With
				// accumulation off, the trigger period is 0.
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlocksPerCapture = config.AccumulationCount;
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].Accumulation.Mode = config.AccumulationMode;
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].TriggerPeriod = config.AccumulationPeriod;
			}
			else
			{
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].TriggerPeriod = 0;
			}
			m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = 0;
			// Dual mode uses 871 display bins; single mode computes them from the IF bandwidth and
			// the channel's sample rate.
			if (config.IsDualAcquisition)
			{
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].DisplayedFrequencyBins = sm_DisplayFrequencyBins255;
			}
			else
			{
				int displayFreqBins = 0;
				int edgeFreqBinsOffset = 0;
				ConfigureDisplayFrequencyBins(config.IfBw, m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].SampleRate, sm_DisplayFrequencyBins255, sm_DisplayFrequencyBins160, config.IsDualAcquisition, ref displayFreqBins, ref edgeFreqBinsOffset);
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].DisplayedFrequencyBins = displayFreqBins;
			}

			if (config.SacqReqType == SacqReqTypes.IQAcq)
			{
				// Frequency mask trigger needs the histogram measurement running in the background.
				if (m_ReceiverApi.ReceiverApi.RTSA.Available && (config.TriggerConfig.TriggerType == TriggerSource.FrequencyMaskTrigger))
				{
					double histogramUpdateRate = 0.03; // 33.33 updates per second
					int overlapPoints = CalculateFFTOverlapPointsForRTSA(m_ReceiverApi.GetSampleRate(Channels.BroadBand));
					FrequencyMaskTriggerSetup frequencyMaskTriggerSetup = config.TriggerConfig.FrequencyMaskTriggerSpecification;
					m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = MeasurementType.Histogram;
					m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping = false;
					m_ReceiverApi.ReceiverApi.RTSA.FrequencyBins = 10;
					m_ReceiverApi.ReceiverApi.RTSA.AmplitudeBins = 8;
					m_ReceiverApi.ReceiverApi.RTSA.DisplayMultiplier = m_ReceiverApi.ReceiverApi.RTSA.AmplitudeScaleToDisplayMultiplier(config.TriggerConfig.AmplitudeScale);
					m_ReceiverApi.ReceiverApi.RTSA.DisplayOffset = m_ReceiverApi.ReceiverApi.RTSA.AmplitudeOffsetToDisplayOffset(config.TriggerConfig.UserAmplitudeOffset);
					m_ReceiverApi.ReceiverApi.RTSA.Window = frequencyMaskTriggerSetup.FFTWindow;
					m_ReceiverApi.ReceiverApi.RTSA.WindowLength = frequencyMaskTriggerSetup.FFTWindowLength;
					m_ReceiverApi.ReceiverApi.RTSA.LinearMode = false;
					m_ReceiverApi.ReceiverApi.RTSA.HistogramUpdateRate = histogramUpdateRate;
					m_ReceiverApi.ReceiverApi.RTSA.DetectorMode = DetectorModeType.Positive;
					m_ReceiverApi.ReceiverApi.RTSA.OverlapEnabled = true;
					// The overlap was derived from the channel's current rate, so SetSampleRate
					// must already have run above.
					m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints = overlapPoints;
					const int pointsPerFFT = 1024;
					int outputPointsPerFFT = pointsPerFFT - overlapPoints;
					double blockSamplePeriod = ((double)outputPointsPerFFT) / m_ReceiverApi.GetSampleRate(Channels.BroadBand);
					// At 100 MHz with no overlap, each FFT takes 10.24 µs, so ceil(0.03/10.24e-6)
					// gives 2930 FFTs per update.
					m_ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate = (int)Math.Ceiling(histogramUpdateRate / blockSamplePeriod);
				}
				else
				{
					m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = 0;
				}
			}

			return true;
		}
		/// <summary>
		/// ADC test mode: automatic output, 16-bit samples and one block, at the ADC rate from
		/// RequestedSampleRate without limiting.
		/// </summary>
		public bool SetupReceiver(SacqADCConfig config)
		{
			ReceiverChannel broadbandChannel = m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand];
			broadbandChannel.AutoDataOutput = true;
			broadbandChannel.BlockSize = config.AcquisitionPoints / 2; // BlockSize is interpreted as half the points in ADC mode
			broadbandChannel.BlocksPerCapture = 1;
			broadbandChannel.OutputDataType = DataTypes.Double;
			broadbandChannel.DataSampleSize = DataSizes.Int16;
			broadbandChannel.ContinuousMode = false;
			broadbandChannel.TriggerArmRequired = false;
			broadbandChannel.Accumulation.Mode = AccumulationModes.Off;
			m_ReceiverApi.SetSampleRate(Channels.BroadBand, RequestedSampleRate(config));
			m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.AdcTestMode;
			return true;
		}
		public bool SetupReceiver(SacqHardwareFFTConfig config)
		{
			// Set up default values
			const int filterTapCount = 256;
			const int blockSize = 512;
			SacqIQConfig iqConfig = config;
			// The base IQ setup runs first; the settings below override its output type, block
			// layout and rate.
			bool bRVal = SetupReceiver(iqConfig);

			// Set output format and data length to be compatable with hardware FFT
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].OutputDataType = DataTypes.Fft2032;
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].ChannelFilter.TapCount = filterTapCount;
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlockSize = blockSize;
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlocksPerCapture = 1;
			m_ReceiverApi.ReceiverApi.SyncScope = SyncScopes.Measurement;

			// Use my experimentally derived sample rate, which is basically the max sample rate available with filterTapCount
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].SampleRate = 4.0 * 1.0E8 / 3;
			// Apply(false) pushes the channel settings before the frequency-domain registers are
			// written.
			m_ReceiverApi.ReceiverApi.Apply(false);

			// Here are register settings that are shared by many UI5200 modes, but not ADC acquisition mode
			m_ReceiverApi.ReceiverApi.Feldspar.ModeA.OutputType = 0;
			// The offset controls how far back we go to do hamming window
			m_ReceiverApi.ReceiverApi.Feldspar.Ofdm.Offset = filterTapCount;
			m_ReceiverApi.ReceiverApi.Feldspar.FilterMode2.Function = 0x02;

			// Turn on FFT mode
			ConfigureFrequencyDomainProcessor(true);
			// The FPGA register groups are applied after all FFT registers are set. TurnOffFFTMode
			// undoes the FFT part.
			m_ReceiverApi.ReceiverApi.RxFpga.Apply(false);
			m_ReceiverApi.ReceiverApi.Feldspar.Apply(false);
			return bRVal;
		}
		/// <summary>
		/// Streaming runs the IQ setup, then enables FIFO mode with automatic output and routes
		/// wideband data to the flash path. A StreamLength of 0 streams continuously; otherwise
		/// SetCaptureSize sizes the capture.
		/// </summary>
		public bool SetupReceiver(SacqIQStreamConfig config)
		{
			SacqIQConfig iqConfig = config;
			bool bRVal = SetupReceiver(iqConfig);
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].FifoMode = true;
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].AutoDataOutput = true;
			m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = MuxConnections.WidebandToFlash; // route wideband data to flash path
			if (config.StreamLength == 0)
			{
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].ContinuousMode = true;
			}
			else
			{
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].ContinuousMode = false;
				SetCaptureSize(Channels.BroadBand, config.StreamLength);
			}
			return bRVal;
		}
		/// <summary>
		/// Throws if RTSA is unavailable. Otherwise it runs the IQ setup, builds the measurement
		/// mask, programs the RTSA and sets the broadband block layout.
		/// </summary>
		public bool SetupReceiver(SacqRealTimeSAConfig config)
		{
			if (!m_ReceiverApi.ReceiverApi.RTSA.Available)
			{
				throw (new Exception("DIF FPGA does not support RTSA"));
			}
			SacqIQConfig iqConfig = config;
			bool bRVal = SetupReceiver(iqConfig);
			// Measurement type mask
			MeasurementType rtMeasurements = MeasurementType.None;
			bool dualAcquisition = config.IsDualAcquisition;

			// If spectrogram is on, set ROM, or ROM and RAM if dual acquisition
			if (config.IsActive(ActiveResults.Spectrogram))
			{
				rtMeasurements |= MeasurementType.Rom;
				if (!dualAcquisition)
				{
					// Ok to enable ROM alone
					m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping = false;
				}
				else
				{
					rtMeasurements |= MeasurementType.Ram;
					m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping = true;
				}
			}
			// If QuickMeasure is on, set RAM
			if (config.IsActive(ActiveResults.QuickMeasure))
			{
				rtMeasurements |= MeasurementType.Ram;
				if (!dualAcquisition)
				{
					m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping = false;
				}
				else
				{
					m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping = true;
				}
			}
			// If spectrum is on, set RAM
			if (config.IsActive(ActiveResults.SpectrumAmplitude))
			{
				rtMeasurements |= MeasurementType.Ram;
				m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping = true;
			}
			// If power vs. time or its trigger is on, set power vs. time and RAM
			if (config.IsActive(ActiveResults.PowerVsTime) || config.TriggerConfig.TriggerType == TriggerSource.PowerVsTime)
			{
				rtMeasurements |= MeasurementType.PowerVsTime;
				rtMeasurements |= MeasurementType.Ram;
				m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping = true;
			}
			// When several results are active, the last block that sets AutoSwapping wins;
			// spectrum or power vs time always turn it on.
			m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = rtMeasurements;
            // RTSA settings other than FFT window type and length, resolution bandwidth, overlap,
			// which are configured by call to SetupWindow
			// Window shift factor and per-mode scaling are set by methods outside this call
			m_ReceiverApi.ReceiverApi.RTSA.FrequencyBins = config.HistogramFrequencySize;
			m_ReceiverApi.ReceiverApi.RTSA.AmplitudeBins = config.HistogramMagnitudeSize;
			m_ReceiverApi.ReceiverApi.RTSA.DisplayMultiplier = m_ReceiverApi.ReceiverApi.RTSA.AmplitudeScaleToDisplayMultiplier(config.AmplitudeScale);
			m_ReceiverApi.ReceiverApi.RTSA.DisplayOffset = m_ReceiverApi.ReceiverApi.RTSA.AmplitudeOffsetToDisplayOffset(config.AmplitudeOffset);
			double ifBW = config.IfBw;
			if (config.IsDualAcquisition)
			{
				// In dual acquisition each DIF gets half the IF bandwidth.
				ifBW = ifBW / 2.0;
			}
			m_ReceiverApi.ReceiverApi.RTSA.SetupWindow(config.FFTWindow, config.FFTWindowLength, ifBW, config.MaxRBWSetting);
			m_ReceiverApi.ReceiverApi.RTSA.LinearMode = config.LinearMode;
			m_ReceiverApi.ReceiverApi.RTSA.HistogramUpdateRate = config.HistogramUpdateRate;
			m_ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices = (int)config.NumberOfSpectrogramSlicesToCapture;
			m_ReceiverApi.ReceiverApi.RTSA.DetectorMode = GetDetectorMode(config.DetectorMode);
			m_ReceiverApi.ReceiverApi.RTSA.PvtDetectorMode = GetDetectorMode(config.PowerDetectorMode);
			m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = MuxConnections.WidebandToRtsa;
			m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlockSize = 1024;
			// Spectrogram runs continuously with 1024-sample blocks and an int.MaxValue block
			// count. Otherwise it uses one 2048-sample block, still continuous.
			if (config.IsActive(ActiveResults.Spectrogram))
			{
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlocksPerCapture = int.MaxValue;
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].ContinuousMode = true;
			}
			else
			{
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlocksPerCapture = 1;
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlockSize = 2048;
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].ContinuousMode = true;
			}
			m_ReceiverApi.ReceiverApi.RTSA.OverlapEnabled = config.FFTOverlapEnabled;
			m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints = config.FFTOverlapPoints;
			if (config.IsActive(ActiveResults.PowerVsTime) || (config.TriggerConfig.TriggerType == TriggerSource.PowerVsTime))
			{
				// Power vs time overrides the overlap with PvTFFTOverlap and takes the FFT count
				// and samples per bin from the config.
				m_ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate = (int)config.NumPvTSpectrogramFFTs;
				m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints = (int)config.PvTFFTOverlap;
				m_ReceiverApi.ReceiverApi.RTSA.PvTSamplesPerBin = (int)config.PvTSamplesPerBin;
			}
			else
			{
				double outputPointsPerFFT = 1024.0 - config.FFTOverlapPoints;
				double blockSamplePeriod = (double)outputPointsPerFFT / m_ReceiverApi.GetSampleRate(Channels.BroadBand);
				// Round up to whole number of FFTs
				m_ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate = (int)Math.Ceiling(config.HistogramUpdateRate / blockSamplePeriod);
			}
			// The same RT2 / 85 MHz condition that CalculateMinSignalDurationForFullPOIInRTSA
			// uses.
			if (!PathModelOptions.Instance.IsOption("RT2") && config.IfBw > sm_RT1SwitchOverBandWidth)
			{
				m_ReceiverApi.ReceiverApi.RTSA.FFTBlockingEnabled = true;
			}
			else
			{
				m_ReceiverApi.ReceiverApi.RTSA.FFTBlockingEnabled = false;
			}
			return bRVal;
		}
		/// <summary>
		/// Applies pending settings only when doApply is set, then starts. Does nothing without the
		/// API.
		/// </summary>
		public void Start(bool doApply)
		{
			if ((m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
			{
				if (doApply)
				{
					m_ReceiverApi.ReceiverApi.Apply();
				}
				m_ReceiverApi.ReceiverApi.Start();
			}
		}
		/// <summary>
		/// Starts spectrogram transfer with the slice counts, the capture offset (first four bytes)
		/// and the update rate divided by 1e-6 and truncated, so 0.5 s sends 500000.
		/// </summary>
		public void StartRTSASpectrogramIO(uint numberOfSpectrogramSlices, uint numberOfSpectrogramSlicesToCapture, long captureOffset, double sliceUpdateRate, Agilent.Physics.AbortHandler abortHandler)
		{
			ManagedNonTransparentBridgeDeviceInfo ntbsDevice;
			sbyte[] cmdPacket = new sbyte[18];
			bool bWaitedForAbort = false;
			uint updateRate = (uint)(sliceUpdateRate / 1E-06);
			cmdPacket[0] = 8;
			cmdPacket[1] = 16;      // four 4 byte
			Buffer.BlockCopy(BitConverter.GetBytes(numberOfSpectrogramSlices), 0, cmdPacket, 2, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(numberOfSpectrogramSlicesToCapture), 0, cmdPacket, 6, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(captureOffset), 0, cmdPacket, 10, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(updateRate), 0, cmdPacket, 14, 4);
			ntbsDevice = m_ReceiverApi.DevicePort.GetDeviceInfo() as ManagedNonTransparentBridgeDeviceInfo;
			if (ntbsDevice != null)
			{
				try
				{
					IntPtr pHandle = abortHandler.getAbortEventHandle(ref bWaitedForAbort);
					if (bWaitedForAbort)
					{
						// Just return without error if we aborted
						return;
					}
					ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 18, -1, pHandle);
				}
				finally
				{
					abortHandler.releaseAbortEventHandle();
				}
			}
		}
		public void Stop()
		{
			if (m_ReceiverApi != null)
			{
				m_ReceiverApi.ReceiverApi.Stop();
			}
		}
		/// <summary>
		/// The packet has no payload; the write uses a fixed 2000 timeout and no abort handle.
		/// </summary>
		public void StopRTSASpectrogramIO()
		{
			ManagedNonTransparentBridgeDeviceInfo ntbsDevice;
			sbyte[] cmdPacket = new sbyte[2];
			cmdPacket[0] = 9;
			cmdPacket[1] = 0;      // no parameters
			ntbsDevice = m_ReceiverApi.DevicePort.GetDeviceInfo() as ManagedNonTransparentBridgeDeviceInfo;
			if (ntbsDevice != null)
			{
				ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 2, 2000, IntPtr.Zero);
			}
		}
		/// <summary>
		/// Clears the frequency-domain control register and returns the sync scope to ADC, undoing
		/// the hardware-FFT setup.
		/// </summary>
		public void TurnOffFFTMode()
		{
			// Turn off FFT mode
			ConfigureFrequencyDomainProcessor(false);
			m_ReceiverApi.ReceiverApi.SyncScope = SyncScopes.ADC;
		}
		/// <summary>
		/// Waits for acquisition done on the broadband channel and, when the Fi channel's input is
		/// enabled, on that channel too, building a DeepCaptureInfo with per-channel sizes. Returns
		/// true and publishes the info only when every awaited event arrived. Any exception returns
		/// false and leaves CurrentCaptureInfo unchanged.
		/// </summary>
		public bool VerifyCaptureComplete(Agilent.Physics.AbortHandler abortHandler)
		{
			bool bComplete = false;
			bool bWaitedForAbort = false;
			DeepCaptureInfo captureInfo = new DeepCaptureInfo();
			if (m_ReceiverApi != null)
			{
				try
				{
					uint eventMask = (uint)ReceiverEvents.AcquisitionDone;
					// Bit 0 tracks the broadband channel and bit 1 the Fi channel; each matching
					// event clears its bit.
					uint completionMask = 0x01;
					captureInfo.IFType = IFTypes.Auto;
					// Capture size is block size times blocks per capture, so 1024 × 4 gives 4096.
					captureInfo.CaptureSize[0] = m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlockSize * m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlocksPerCapture;
					if (m_ReceiverApi.ReceiverApi.Channels[Channels.Fi].InputDataSelect != DataSelection.Disabled)
					{
						eventMask |= (uint)ReceiverEvents.AcquisitionDone2;
						completionMask |= 0x02;
						captureInfo.ActiveChannels = (int)DifActiveChannels.BothChannels;
						captureInfo.CaptureSize[1] = m_ReceiverApi.ReceiverApi.Channels[Channels.Fi].BlockSize * m_ReceiverApi.ReceiverApi.Channels[Channels.Fi].BlocksPerCapture;
					}
					else
					{
						captureInfo.ActiveChannels = (int)DifActiveChannels.BroadbandChannel;
					}

					while (completionMask != 0)
					{
						ReceiverEvents resultEvents = 0;
						resultEvents = m_ReceiverApi.ReceiverApi.WaitForEvent((ReceiverEvents)eventMask, NativeDefinitions.Win32ApiConstants.Infinite, abortHandler.getAbortEvent(ref bWaitedForAbort));
						switch (resultEvents)
						{
							case ReceiverEvents.AcquisitionDone:
								completionMask &= 0xFFFFFFFE;
								break;
							case ReceiverEvents.AcquisitionDone2:
								completionMask &= 0xFFFFFFFD;
								break;
						}
					}
					bComplete = true;
					// Tell upper layers we already got the DSP type and point count for display
					CurrentCaptureInfo = captureInfo;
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
					abortHandler.releaseAbortEvent();
				}
			}
			return bComplete;
		}
		/// <summary>
		/// Sends the timeout in milliseconds as the payload; the write itself uses 2000 and no
		/// abort handle.
		/// </summary>
		public void WaitForRTSASpectrogramIO(uint msTimeout)
		{
			ManagedNonTransparentBridgeDeviceInfo ntbsDevice;
			sbyte[] cmdPacket = new sbyte[6];
			cmdPacket[0] = 19;
			cmdPacket[1] = 4;      // one 4 byte
			Buffer.BlockCopy(BitConverter.GetBytes(msTimeout), 0, cmdPacket, 2, 4);
			ntbsDevice = m_ReceiverApi.DevicePort.GetDeviceInfo() as ManagedNonTransparentBridgeDeviceInfo;
			if (ntbsDevice != null)
			{
				ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 6, 2000, IntPtr.Zero);
			}
		}
		/// <summary>
		/// Blocks until the internal acquisition-done event arrives. Returns false if the abort
		/// event had already fired or an AbortException occurred. Otherwise returns true, including
		/// when an abort was requested and no wait took place.
		/// </summary>
		public bool WaitForRTSATrigger(Agilent.Physics.AbortHandler abort)
		{
			bool abortWaitHandleTriggered = false;
			try
			{
				System.Threading.AutoResetEvent abortEvent = abort.getAbortEvent(ref abortWaitHandleTriggered);
				if (abortWaitHandleTriggered)
				{
					return false;
				}
				if (!abort.abortRequested())
				{
					// Wait until the measurement has completed
					ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.AcquisitionDoneInternal, NativeDefinitions.Win32ApiConstants.Infinite, abortEvent);
				}
			}
			catch (AbortException)
			{
				return false;
			}
			finally
			{
				abort.releaseAbortEvent();
			}
			return true;
		}
		// used to determine AIF255 state for rereouting ADC overload method and Calibration inversion settings
		private bool AifIs255()
		{
			bool isAif255 = false;
			// False until Bind has fetched the route.
			if (m_WideBandAifSignalRoute is Aif255SignalRoute)
			{
				isAif255 = true;
			}
			return isAif255;
		}
		private bool AlwaysExtendWindow()
		{
			bool alwaysExtendWindow;
			// The AIF 255 and 160 MHz options always need to extend the window to add enough margin to work
			alwaysExtendWindow = (AifIs255() || m_ReceiverApi.FlatBandwidth == 160000000);
			return alwaysExtendWindow;
		}
		private int CalculateFFTOverlapPointsForRTSA(double sampleRate)
		{
			// Computes floor(1024·(clock - rate)/clock). With a 250 MHz clock and a 200 MHz rate,
			// floor(204.8) gives 204; a rate equal to the clock gives 0.
			int points = (int)Math.Floor(1024.0 * (m_ReceiverApi.FpgaSandboxClockRate - sampleRate) / m_ReceiverApi.FpgaSandboxClockRate);
			return points;
		}
		/// <summary>
		/// Returns (window + points per FFT - 1)/rate, or 0 for a zero rate. A 1024-point window
		/// with no overlap at 100 MHz gives 2047/1e8 = 20.47 µs. Above 85 MHz without RT2 it
		/// becomes (1024 + 5120 - 1)/1e8 = 61.43 µs.
		/// </summary>
		private double CalculateMinSignalDurationForFullPOIInRTSA(int fftWindowLength, double pointsPerFFT, double sampleRate, double ifBW)
		{
			double minSignalDurationForFullPOI = 0.0;
			if (sampleRate != 0.0)
			{
				// Since RT1 has a hardware bug which reduces FFTs per second by "extra" factor of 5 when
				//  IfBW > 85 MHz, this fixes the hardware bug as much as possible by overwriting
				//  pointsPerFFT since:
				//    minSignalDuration = (fftWindowLength + (hops*pointsPerFFT) - 1)/(fs/5)
				//    we compensate for division by 5 by explicity multiplying pointsPerFFT by 5
				if (!PathModelOptions.Instance.IsOption("RT2") && ifBW > sm_RT1SwitchOverBandWidth)
				{
					pointsPerFFT = pointsPerFFT * 5.0;
				}
				minSignalDurationForFullPOI = (double)(fftWindowLength + pointsPerFFT - 1) / sampleRate;
			}
			return minSignalDurationForFullPOI;
		}
		private bool CheckADCOverloadBits()
		{
			bool adcOverRange = false;
			if ((m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
			{
				m_ReceiverApi.ReceiverApi.RxFpga.Event.Read();
				adcOverRange = m_ReceiverApi.ReceiverApi.RxFpga.Event.AdcIOverRange == 1;
				if (adcOverRange)
				{
					m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.AdcIClipped);
				}
			}
			return adcOverRange;
		}
		/// <summary>
		/// Bin width is singleDifSampleRate/1024. When the bins needed for the IF bandwidth reach
		/// maxBins, maxBins is shown; otherwise the spare bins are made even and split equally
		/// between the edges. At 200 MHz with a 160 MHz IF, the width is 195312.5 Hz and 820 bins
		/// are needed. The 51 spare bins become 50, so 821 bins are shown with edge offset 25, and
		/// 160351562.5 Hz is returned.
		/// </summary>
		private double ConfigureDisplayFrequencyBins(double ifBW, double singleDifSampleRate, int maxBins, int minBins, bool isDual, ref int displayFreqBins, ref int edgeFreqBinsOffset)
		{
			double result = singleDifSampleRate / (double)1024;
			double processingBw = ifBW;
			// A zero IF bandwidth is derived from the sample rate through the oversample ratio.
			if (processingBw == 0.0)
			{
				double singleDifIFBW = 0.0;
				processingBw = CalculateActualIFBW(ifBW, singleDifSampleRate, isDual, ref singleDifIFBW);
			}
			edgeFreqBinsOffset = 0;
			int ifBWbinsRequired = (int)Math.Ceiling(processingBw / result);
			if (minBins > maxBins)
			{
				minBins = maxBins;
			}
			if (ifBWbinsRequired >= maxBins)
			{
				displayFreqBins = maxBins;
			}
			else
			{
				int totalBinsOffscreen = maxBins - ifBWbinsRequired;
				if ((totalBinsOffscreen % 2) != 0)
				{
					totalBinsOffscreen = totalBinsOffscreen - 1;
				}
				if (totalBinsOffscreen < 0)
				{
					totalBinsOffscreen = 0;
				}
				displayFreqBins = maxBins - totalBinsOffscreen;
				edgeFreqBinsOffset = totalBinsOffscreen / 2;
			}
			processingBw = displayFreqBins * result;
			return processingBw;
		}
		private void ConfigureFrequencyDomainProcessor(bool enable)
		{
			// Enabling writes the filter enable, select, mark and coefficient registers one by
			// one; disabling clears the whole control register. Nothing is applied here.
			if (enable)
			{
				m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.FiltEn = 0x01;
				m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.MagSel = 0x00;
				m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.MuxSel = 0x01;
				m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.RstMrk0 = 0x00;
				m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.RstMrk1 = 0x00;
				int[] fftProcInputFilterCoef = new int[4] { -127213, 85746, -105906, 73629 };
				m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.C0 = fftProcInputFilterCoef[0];
				m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.C1 = fftProcInputFilterCoef[1];
				m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.C2 = fftProcInputFilterCoef[2];
				m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.C3 = fftProcInputFilterCoef[3];
			}
			else
			{
				m_ReceiverApi.ReceiverApi.RxFpga.FreqDomain.Ctrl = 0x0;
			}
		}
		/// <summary>
		/// Modes not listed map to Positive.
		/// </summary>
		private DetectorModeType GetDetectorMode(Agilent.Physics.DetectorMode mode)
		{
			DetectorModeType detectMode = DetectorModeType.Positive;
			switch (mode)
			{
				case Agilent.Physics.DetectorMode.Rms:
					detectMode = DetectorModeType.Rms;
					break;
				case Agilent.Physics.DetectorMode.Positive:
					detectMode = DetectorModeType.Positive;
					break;
				case Agilent.Physics.DetectorMode.Negative:
					detectMode = DetectorModeType.Negative;
					break;
				case Agilent.Physics.DetectorMode.Average:
					detectMode = DetectorModeType.Average;
					break;
			}
			return detectMode;
		}
		/// <summary>
		/// Windows of 32 and 64 points reserve 96 and 16 centre bins per side; all others reserve
		/// none. Returns 1739 minus twice that offset.
		/// </summary>
		private int GetMaxFreqBinsAndCenterFreqBinsOffsetBasedOnFFTWindow(int fftWindowLength, ref int centerFreqBinsOffset)
		{
			int result = sm_DisplayFrequencyBins510;
			switch (fftWindowLength)
			{
				case 32:
					centerFreqBinsOffset = 96;
					break;
				case 64:
					centerFreqBinsOffset = 16;
					break;
				case 128:
				case 256:
				case 512:
				case 1024:
				default:
					centerFreqBinsOffset = 0;
					break;
			}
			result = result - (2 * centerFreqBinsOffset);
			return result;
		}
		/// <summary>
		/// Skipped when the API is missing or the hardware is simulated. Reset commands are
		/// followed by 10 ms waits before release and before card access; then come the memory
		/// delay, memory controller setup, FPGA initialisation, AIF control bits, a pipeline flush,
		/// channel input selection and a final apply.
		/// </summary>
		private void InitHardware()
		{
			if ((m_ReceiverApi.ReceiverApi != null) && (!SimulatedHardware))
			{
				// Assert reset for FPGAs, LM96530 and MC10530
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Value = 0x06000000;
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Apply(true);

				// Set LM96530/MC10530/MC100EL16 to factory reset state
				if ((m_ReceiverApi.PLLLVDSLatch != null) && m_ReceiverApi.PLLLVDSLatch.Bound)
				{
					m_ReceiverApi.PLLLVDSLatch.Set(0xE0E6u);
				}

				// Wait before de-asserting resets
				System.Threading.Thread.Sleep(10);
				// Clear PE and DIF reset
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Value = 0x08800000;
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Apply(true);
				// Wait before accessing the card
				System.Threading.Thread.Sleep(10);

				m_ReceiverApi.ReceiverApi.RxFpga.Command.Value = 0x20000000;
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Apply(true);

				//Reset the memory delay. Important for the wideband data path
				RxFpga.SetMemoryDelay(m_ReceiverApi.DevicePort, 0, -25);

				// Remove digital control and data lines from DRF FPGA reset state
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Value = 0x0A;
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Apply(true);

				if (m_FeldsparWBDIFMemoryController != null)
				{
					// Allow FPGA memory controllers to set themselves up
					m_FeldsparWBDIFMemoryController.SetupMemoryController();
					m_FeldsparWBDIFMemoryController.InitMemCtrl();
				}

				// Memory controllers are set up before the FPGA is initialised.
				RxFpga.Initialize(m_ReceiverApi.ReceiverApi.IOPort, HardwareType.Feldspar);

				if (AifIs255())
				{
					// Only the 255 AIF sets ADC15Bit; both mark bits are cleared in every case.
					m_ReceiverApi.ReceiverApi.RxFpga.Control.ADC15Bit = 0x01;
				}

				m_ReceiverApi.ReceiverApi.RxFpga.Control.AIF255Mark0 = 0x00;
				m_ReceiverApi.ReceiverApi.RxFpga.Control.AIF255Mark1 = 0x00;
				m_ReceiverApi.ReceiverApi.RxFpga.Control.Apply(true);

				// Allow RAM FPGA pipeline to flush
				m_ReceiverApi.ReceiverApi.Stop();
				m_ReceiverApi.ReceiverApi.Apply();
				m_ReceiverApi.ReceiverApi.Stop();

				// Broadband takes flash input at CenterFrequency. Fi stays disabled, which lets
				// VerifyCaptureComplete wait on the broadband channel alone.
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].InputDataSelect = DataSelection.Flash;
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].CenterFrequency = CenterFrequency;

				m_ReceiverApi.ReceiverApi.Channels[Channels.Fi].InputDataSelect = DataSelection.Disabled;

				m_ReceiverApi.ReceiverApi.Apply(true);
			}
		}
		/// <summary>
		/// Runs one short untriggered-source capture of 1024-sample blocks, triggers it and sets
		/// the trigger time, and leaves the receiver stopped. Skipped for simulated hardware.
		/// </summary>
		private void InitTriggerTimer()
		{
			if ((m_ReceiverApi.ReceiverApi != null) && (!SimulatedHardware))
			{
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].TriggerSource = TriggerSources.None;
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].BlockSize = 2048 / 2;
				m_ReceiverApi.ReceiverApi.Channels[Channels.BroadBand].AutoDataOutput = false;
				// Apply and get 'Analysis' pipeline filled
				m_ReceiverApi.ReceiverApi.Apply();
                
				//fill pipeline:
				m_ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();
				m_ReceiverApi.ReceiverApi.Start();

                //calling this first ensures the calculated pipeline depth for the first receiver trigger captures (pretrigger capture) is accurate.
                //Otherwise it can become inaccurate because it's calculated (internally) by reading the timestamp from the hardware which won't
                //be set until the WaitForEvent succeeds..
				try
				{
					// Waits up to 100 for the first trigger; a timeout or any other error is
					// ignored and setup continues.
					ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.FirstTrigger, 100, null);
				}
				catch
				{
				}

				m_ReceiverApi.ReceiverApi.Trigger();
				m_ReceiverApi.ReceiverApi.RxFpga.TrigTime.SetTime();
				m_ReceiverApi.ReceiverApi.Stop();
			}
		}
		/// <summary>
		/// Dual mode halves the points and adds 256. With 32-bit packing the count must be even,
		/// and 0 becomes 2. A dual request of 10001 gives 5256; a single request of 1001 with
		/// packing gives 1002.
		/// </summary>
		private int LimitAcquiredPoints(SacqIQConfig config)
		{
			int acquisitionPoints = config.AcquisitionPoints;
			if (config.IsDualAcquisition)
			{
				acquisitionPoints = (acquisitionPoints / 2) + 256;
			}
			// FPGA requires this
			if (BitPacking32Bits(config) && ((acquisitionPoints % 2) != 0))
			{
				acquisitionPoints = acquisitionPoints + 1;
			}
			if (acquisitionPoints == 0)
			{
				acquisitionPoints = 2;
			}
			return acquisitionPoints;
		}
		/// <summary>
		/// Sends a mark packet holding the slice number (first four bytes), the slice count and the
		/// result type (0 for spectrogram, 1 for power vs time).
		/// </summary>
		private void MarkRTSAData(long sliceNumber, uint numSlices, RTSAResultType which, Agilent.Physics.AbortHandler abort)
		{
			ManagedNonTransparentBridgeDeviceInfo ntbsDevice;
			sbyte[] cmdPacket = new sbyte[14];
			bool bWaitedForAbort = false;
			cmdPacket[0] = 12;
			cmdPacket[1] = 12;      // three 4 byte
			Buffer.BlockCopy(BitConverter.GetBytes(sliceNumber), 0, cmdPacket, 2, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(numSlices), 0, cmdPacket, 6, 4);
			uint resultType = (uint)which;
			Buffer.BlockCopy(BitConverter.GetBytes(resultType), 0, cmdPacket, 10, 4);
			ntbsDevice = m_ReceiverApi.DevicePort.GetDeviceInfo() as ManagedNonTransparentBridgeDeviceInfo;
			try
			{
				IntPtr pHandle = abort.getAbortEventHandle(ref bWaitedForAbort);
				ntbsDevice.WriteToDevice(ntbsDevice.GetChannel(), cmdPacket, 14, -1, pHandle);
			}
			finally
			{
				abort.releaseAbortEventHandle();
			}
		}
		/// <summary>
		/// The rate is chosen in this order: the ADC rate for ADC configs; the FPGA clock for dual
		/// RTSA or FMT with a window under 64; IF bandwidth × 1.25, halved for dual and capped at
		/// the clock; 1/SampleTime, halved for dual; otherwise 1. A 160 MHz IF gives 200 MHz single
		/// and 100 MHz dual.
		/// </summary>
		private double RequestedSampleRate(SacqBaseConfig config)
		{
			SacqADCConfig adcConfig = config as SacqADCConfig;
			SacqIQConfig iqConfig = config as SacqIQConfig;
			SacqRealTimeSAConfig rtsaConfig = config as SacqRealTimeSAConfig;
			PathModelOptions pmOptions = PathModelOptions.Instance;
			double requestedSampleRate;
			double broadbandRateDivider = 1.0;
			bool forceFpgaRate = false;
			if (config.IsDualAcquisition)
			{
				// we're dividing by single difference block size
				broadbandRateDivider = 0.5;
				// In case of FFT window length less than 64, still need more samples to get the full range of displayable points
				if ((rtsaConfig != null) || ((iqConfig != null) && (iqConfig.TriggerConfig.TriggerType == TriggerSource.FrequencyMaskTrigger)))
				{
					int fftWindowLength = 1024;
					if (rtsaConfig != null)
					{
						fftWindowLength = rtsaConfig.FFTWindowLength;
					}
					else if (iqConfig.TriggerConfig.FrequencyMaskTriggerSpecification != null)
					{
						fftWindowLength = iqConfig.TriggerConfig.FrequencyMaskTriggerSpecification.FFTWindowLength;
					}
					if (fftWindowLength < sm_FFTWindowLengthSampleRateLimit)
					{
						forceFpgaRate = true;
					}
				}
			}
			if (adcConfig != null)
			{
				requestedSampleRate = m_ReceiverApi.AdcSampleRate;
			}
			else
			{
				if (forceFpgaRate == true)
				{
					requestedSampleRate = m_ReceiverApi.FpgaSandboxClockRate;
				}
				else if (config.IfBw > 0)
				{
					requestedSampleRate = Math.Min(m_ReceiverApi.FpgaSandboxClockRate, config.IfBw * m_OverSampleRatio * broadbandRateDivider);
				}
				else if (config.SampleTime > 0)
				{
					requestedSampleRate = broadbandRateDivider / config.SampleTime;
				}
				else
				{
					requestedSampleRate = 1;
				}
				// patch for RAM sample rate, m_MaxRamAccumulatorRate is 50 MHz by default
				if (iqConfig != null && iqConfig.AccumulationMode != AccumulationModeEnum.Off && requestedSampleRate > m_MaxRamAccumulatorRate)
				{
					// The cap applies only above 2048 acquisition points.
					if ((iqConfig.AcquisitionPoints) > (2048))
					{
						requestedSampleRate = m_MaxRamAccumulatorRate;
					}
				}
			}
			return requestedSampleRate;
		}

		/// <summary>
		/// Dual mode with a zero request gives each DIF rate/1.25 and doubles that for the total,
		/// so 100 MHz gives 80 MHz and 160 MHz; a nonzero dual request is halved per DIF. Single
		/// mode with a zero request gives rate/1.25; a nonzero one leaves singleDifIFBW as the
		/// caller passed it.
		/// </summary>
		private double CalculateActualIFBW(double requestedIFBW, double singleDifSampleRate, bool isDualAcquisition, ref double singleDifIFBW)
		{
			double actualIFBW = requestedIFBW;
			if (isDualAcquisition)
			{
				if (requestedIFBW == 0)
				{
					singleDifIFBW = singleDifSampleRate / m_OverSampleRatio;
					actualIFBW = 2.0 * singleDifIFBW;
				}
				else
				{
					singleDifIFBW = requestedIFBW / 2.0;
				}
			}
			else
			{
				if (requestedIFBW == 0)
				{
					singleDifIFBW = singleDifSampleRate / m_OverSampleRatio;
					actualIFBW = singleDifIFBW;
				}
			}
			return actualIFBW;
		}

		/// <summary>
		/// A length below int.MaxValue is one block. Longer lengths use an equal block size and
		/// block count of floor(sqrt(length) + 1), so the capture is at least as long as requested:
		/// 3e9 gives 55773 × 55773 = 3110627529.
		/// </summary>
		private void SetCaptureSize(int channel, long length)
		{
			ReceiverChannel chan = m_ReceiverApi.ReceiverApi.Channels[channel];
			if (length < int.MaxValue)
			{
				chan.BlockSize = (int)length;
				chan.BlocksPerCapture = 1;
			}
			else
			{
				// Must split the capture into a block and blockcount when length * sizeof(data) > int.MaxValue
				long numCaptures = (long)(Math.Sqrt(length) + 1);
				chan.BlocksPerCapture = (int)numCaptures;
				chan.BlockSize = (int)numCaptures;
			}
		}

		/// <summary>
		/// The only place m_Config is written.
		/// </summary>
		private void SetCurrentConfig(SacqIQConfig arg)
		{
			m_Config = arg;
		}
	}
}

/*
 * Describes the digital IF capabilities of a wideband receiver by filling DifCapabilitiesContainer
 * objects obtained from m_HWCapabilitiesContainer. Bind clears the doubler flag and looks up the
 * receiver, utility, signal route and two response compensators by hardware name.
 * CreateDifCapabilitiesContainer then picks a bandwidth class from the route type and the path
 * model options, fills in sample rate, gain, IF frequency and capture limits, and may add an
 * extended-flatness container. SetDoubler doubles bandwidth and sample rate on the digital
 * containers that already exist, and m_Doubler makes later CreateDifCapabilitiesContainer calls
 * double their own values.
 */
using System;
using Agilent.Physics;
using HADS.SigAcq;

namespace HADS
{
	public class DifCapabilitiesManagerFeldsparWBDIF : DifCapabilitiesManager
	{
		private FeldsparWBDIFReceiver		m_FeldsparWBDIFReceiver;
		private FeldsparWBDIFUtil			m_FeldsparWBDIFUtil;
		private FeldsparWBDIFExtendedIfFreqRespCompensator	m_feldsparWBDIFExtendedIfFreqRespCompensator;
		private FeldsparWBDIFChirpIfFreqRespCompensator		m_feldsparWBDIFChirpIfFreqRespCompensator;
		private AifSignalRoute				m_WideBandAifSignalRoute;
		/// <summary>
		/// Set only by SetDoubler and cleared by Bind; it stops SetDoubler from doubling the
		/// existing containers a second time.
		/// </summary>
		private bool						m_Doubler;
		public bool Doubler { get { return m_Doubler; } }

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind (hwMgr);
			m_Doubler = false;
			ReBind (hwMgr);
            // These lookups use 'as', so a missing or differently typed entry leaves the field
            // null. The matching extended container is then skipped, and a null route makes
            // CreateDifCapabilitiesContainer throw.
            m_feldsparWBDIFExtendedIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFExtendedIfFreqRespCompensator") as FeldsparWBDIFExtendedIfFreqRespCompensator;
            m_WideBandAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
            m_feldsparWBDIFChirpIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFChirpIfFreqRespCompensator") as FeldsparWBDIFChirpIfFreqRespCompensator;
		}

		/// <summary>
		/// This method may get called when a Core hardware configuration is rebound.
		/// It is the programmer's responsibility to assure that it is safe to call this afte the first bind,
		/// as well as to NOT call Destroy(), because the configuration has already been reconstructed
		/// and not destroyed before rebinding.
		/// Normal destruction happens as part of the HWCapabilitiesContainer class destructor.
		/// </summary>
		public override bool ReBind(HardwareManager hwMgr)
		{
            // The receiver uses a hard cast, so an entry of another type throws
            // InvalidCastException here. The utility lookup yields null instead, and that only
            // turns off the capture-memory sizing.
            m_FeldsparWBDIFReceiver = (FeldsparWBDIFReceiver)hwMgr.GetHardware("FeldsparWBDIFReceiver");
            m_FeldsparWBDIFUtil = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
            // Returns false on every call.
            return false;
		}

		public void SetDoubler()
		{
			// Doubling only on the first call keeps repeated SetDoubler calls from multiplying
			// again; 140E6 becomes 280E6 once, not 560E6.
			if ( ! m_Doubler )
			{
				DifCapabilitiesContainer[]	allDifContainers = m_HWCapabilitiesContainer.GetAllDifsByType(IFTypes.Digital);

				int		i;
				for ( i = 0; i < allDifContainers.Length; i++ )
				{
					allDifContainers[i].MaxIFBw *= 2;
					allDifContainers[i].MaxSampleRate *= 2;
				}
			}
			m_Doubler = true;
		}

		protected override void CreateDifCapabilitiesContainer(string name, IFTypes iftype, BandwidthOptions bwOption, string request)
		{
			PathModelOptions			pathModelOptions = PathModelOptions.Instance;
			string[]					supportedFilters = { "None", "RaisedCosine", "RootCosine", "ShortNyquist", "RootShortNyquist", "Gaussian", "Custom" };
			string[]					supportedAccMode = { "Off", "VectorAverage" };
			string[]					supportedBitPacking = { "Pack32Bits", "Pack64Bits", "Auto" };
            string[]					supportedRequests = { request };
            DifCapabilitiesManager.BandwidthOptions		bandwidth = DifCapabilitiesManager.BandwidthOptions.B10;
			
            // The route type picks the bandwidth class. A 140 route gives B140, or B160 when
            // requested; a 255 route gives B255. Any other route, null included, throws before a
            // container is made.
            if ( m_WideBandAifSignalRoute is Aif140SignalRoute )
            {
                bandwidth = DifCapabilitiesManager.BandwidthOptions.B140;
				// Handle B160 bandwidth request
				if ( bwOption == DifCapabilitiesManager.BandwidthOptions.B160 )
				{
					bandwidth = DifCapabilitiesManager.BandwidthOptions.B160;
				}
            }
            else if ( m_WideBandAifSignalRoute is Aif255SignalRoute )
            {
                bandwidth = DifCapabilitiesManager.BandwidthOptions.B255;
            }
            else
            {
                throw new Exception("FeldsparWBDIFIQGenerator::Init() - Wide band analog IF not currently supported");
            }
			
			DifCapabilitiesContainer		difContainer = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
			difContainer.Name = name;

			// Both API levels are checked. When either is missing, the fixed 200E6 and 10 are
			// used, so the container can be built without a live receiver API.
			if ( (m_FeldsparWBDIFReceiver.ReceiverApi != null) && (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi != null) )
			{
				difContainer.MaxSampleRate = m_FeldsparWBDIFReceiver.ReceiverApi.AdcSampleRate;
				difContainer.MinSampleRate = m_FeldsparWBDIFReceiver.ReceiverApi.MinSampleRate;
			}
			else
			{
				difContainer.MaxSampleRate = 200E6;
				difContainer.MinSampleRate = 10;
			}
            difContainer.SampleRateEnabled = true;
            difContainer.SupportedAcquisitionRequests = supportedRequests;

			difContainer.MinIFGain = -12.0;
			difContainer.MaxIFGain = 12.0;
			difContainer.IFGainStep = 1.0;
			difContainer.IFType = iftype.ToString();

			// Under B140 and B160 the options are tried in the order B1X, B1A, B85, and the first
			// one present wins. B1X keeps the sample rate read above; the others recompute it,
			// e.g. 125E6 with an OverSampleRatio of 1.25 gives 156.25E6.
			switch ( bandwidth )
            {
                case DifCapabilitiesManager.BandwidthOptions.B140:
					difContainer.IFFreq = 300E6;
					if ( pathModelOptions.IsOption("B1X") )
					{
						difContainer.MaxIFBw = 140E6;
					}
					else if ( pathModelOptions.IsOption("B1A") )
					{
						difContainer.MaxIFBw = 125E6;
						difContainer.MaxSampleRate = difContainer.MaxIFBw * m_FeldsparWBDIFReceiver.OverSampleRatio;
					}
					else if ( pathModelOptions.IsOption("B85") )
					{
						difContainer.MaxIFBw = 85E6;
						difContainer.MaxSampleRate = difContainer.MaxIFBw * m_FeldsparWBDIFReceiver.OverSampleRatio;
					}
					else
					{
						throw new Exception("DifCapabilitiesManagerFeldsparWBDIF::CreateDifCapabilitiesContainer() - Bandwidth option not currently supported");
					}
                    break;
                // B160 fills the base container exactly as B140 does; the 160E6 bandwidth appears
                // only in the chirp-compensated container added at the end.
                case DifCapabilitiesManager.BandwidthOptions.B160:
					difContainer.IFFreq = 300E6;
					if ( pathModelOptions.IsOption("B1X") )
					{
						difContainer.MaxIFBw = 140E6;
					}
					else if ( pathModelOptions.IsOption("B1A") )
					{
						difContainer.MaxIFBw = 125E6;
						difContainer.MaxSampleRate = difContainer.MaxIFBw * m_FeldsparWBDIFReceiver.OverSampleRatio;
					}
					else if ( pathModelOptions.IsOption("B85") )
					{
						difContainer.MaxIFBw = 85E6;
						difContainer.MaxSampleRate = difContainer.MaxIFBw * m_FeldsparWBDIFReceiver.OverSampleRatio;
					}
					else
					{
						throw new Exception("DifCapabilitiesManagerFeldsparWBDIF::CreateDifCapabilitiesContainer() - Bandwidth option not currently supported");
					}
                    break;
                // B255 needs no bandwidth option and keeps the sample rate read from the receiver
                // or the fallback.
                case DifCapabilitiesManager.BandwidthOptions.B255:
					difContainer.IFFreq = 750E6;
					difContainer.MaxIFBw = 255.176E6;
					difContainer.HardwareDBFS = true;
                    break;
                default:
                    throw new Exception("DifCapabilitiesManagerFeldsparWBDIF::CreateDifCapabilitiesContainer() - Bandwidth option not currently supported");
            }

			difContainer.SupportedChannelFilterShapes = supportedFilters;
			difContainer.HardwareCorrectionsSupported = true;
			difContainer.OverSampleRatio = m_FeldsparWBDIFReceiver.OverSampleRatio;
			difContainer.MaxIQPoints = 5000000;
			difContainer.SupportedAccumulatorModes = supportedAccMode;
			difContainer.MaxRamAccumulatorRate = m_FeldsparWBDIFReceiver.MaxRamAccumulatorRate;
			difContainer.CapturePlaybackSupported = true;
			difContainer.SupportedCaptureBitPacking = supportedBitPacking;
			difContainer.ExtAmpCorSupportedInHw = true;

			difContainer.SyncSupported = false;
			difContainer.MaxTriggerInterpTimeInSec = 0;
			difContainer.MaxSyncTriggerTimeInSamples = 0;
			difContainer.HardbopControlEnabled = true;
			difContainer.UseMaxCaptureForPreTriggerLimit = true;

			// This covers containers created after SetDoubler: bandwidth and rate double, e.g.
			// 255.176E6 becomes 510.352E6, and the IF frequency and a two-entry IF list are
			// replaced.
			if ( m_Doubler)
			{
				double [] newIFFreqList = new double[2];

				difContainer.MaxIFBw *= 2;
				difContainer.MaxSampleRate *= 2;
                difContainer.IFFreq = 877.1484375E6;
				newIFFreqList[0] = 750E6;
                newIFFreqList[1] = 877.1484375E6;

				difContainer.IFFreqList = newIFFreqList;
			}

			// Simulated hardware caps capture at MaxIQPoints (5,000,000). Real hardware uses the
			// utility's memory size divided by 8 in integer division, e.g. 1,073,741,824 gives
			// 134,217,728. With neither, the field keeps the value the new container had.
			if ( m_HWCapabilitiesContainer.SimulatedHardware )
			{
				difContainer.MaxCaptureSamples = (ulong)difContainer.MaxIQPoints;
			}
			else if ( m_FeldsparWBDIFUtil != null )
			{
				difContainer.MaxCaptureSamples = m_FeldsparWBDIFUtil.CaptureMemorySize/8;
			}

			if ( m_feldsparWBDIFExtendedIfFreqRespCompensator != null )
			{
				// The copy is taken from the finished base container, so it inherits the doubled
				// rate and IF settings. Its bandwidth is doubled separately because
				// ExtendedFrequency is read undoubled. The method keeps no reference to it.
				DifCapabilitiesContainer extendedIfContainer = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
				extendedIfContainer.Copy(difContainer);
				// IF Freq remains the same. IF Bw is changed to the larger value from the alignment.
				extendedIfContainer.MaxIFBw = m_feldsparWBDIFExtendedIfFreqRespCompensator.ExtendedFrequency;
				extendedIfContainer.Name = name + "_Extended";
				extendedIfContainer.ExtendIfFlatness = true;
				extendedIfContainer.SetRequiredVersion("17.17.0.0");

				if (m_Doubler)
				{
					extendedIfContainer.MaxIFBw *= 2;
				}
			}

			// Needs the chirp compensator, a B160 request on a 140 route, and both B1X and B1Y.
			// The copy widens the B1X bandwidth from 140E6 to 160E6, or to 320E6 when doubled.
			if ( m_feldsparWBDIFChirpIfFreqRespCompensator != null && bandwidth == BandwidthOptions.B160 && pathModelOptions.IsOption("B1X") && pathModelOptions.IsOption("B1Y") )
			{
				DifCapabilitiesContainer extendedIfContainer = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
				extendedIfContainer.Copy(difContainer);
				extendedIfContainer.MaxIFBw = 160E6;
				extendedIfContainer.Name = name + "_Extended";
				extendedIfContainer.ExtendIfFlatness = true;

				if (m_Doubler)
				{
					extendedIfContainer.MaxIFBw *= 2;
				}
			}
		}
	}
}

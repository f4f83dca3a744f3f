/*
 * Keeps the capabilities of one digital IF path as untyped values in a Hashtable whose keys are
 * the property names, so the whole set can be handed out or copied as one table. Each typed
 * property reads through GetValue and writes through SetValue, so a value set under its name comes
 * back with the same type. Copy replaces the table with a clone of another container's table. The
 * constructor keeps the HWCapabilitiesContainer it is given and starts with an empty table, so
 * every capability reads as its type's default until it is set.
 */
using System;
using System.Collections;

namespace HADS
{
	/// <summary>
	/// Capabilities of one digital IF path (its name, IF type, bandwidths, sample rates, supported
	/// requests and features), published through HWCapabilitiesContainer. Every value is kept in
	/// hashTable under its property name, which is what the capability lists hand out.
	/// </summary>
	public class DifCapabilitiesContainer
	{
		/// <summary>The capability values by name.</summary>
		public Hashtable hashTable;

		private HWCapabilitiesContainer m_HWCapabilitiesContainer;

		public DifCapabilitiesContainer(HWCapabilitiesContainer hwCapabilitiesContainer)
		{
			m_HWCapabilitiesContainer = hwCapabilitiesContainer;
			hashTable = new Hashtable();
		}

		/// <summary>Takes every capability value of other; later changes to either stay apart.</summary>
		public void Copy(DifCapabilitiesContainer other)
		{
			// Hashtable.Clone copies only the table, not the values in it: the arrays and
			// ArrayList values stay shared. Changing an element of IFFreqList in one container
			// shows in the other, while assigning a new array through a setter does not. A null
			// other throws before the table is replaced.
			hashTable = other.hashTable.Clone() as Hashtable;
		}

		/// <summary>The lowest version of the host that may use this path.</summary>
		public void SetRequiredVersion(string version)
		{
			// No typed property reads RequiredVersion; it is reached only through hashTable under
			// this key.
			SetValue("RequiredVersion", version);
		}

		#region Capabilities
		/// <summary>
		/// Each key string must match its property name exactly, because the table is read by these
		/// names. A key misspelt in only the getter or only the setter gives a value that is stored
		/// but always reads back as the default.
		/// </summary>
		public string Name { get { return GetValue<string>("Name"); } set { SetValue("Name", value); } }
		public string IFType { get { return GetValue<string>("IFType"); } set { SetValue("IFType", value); } }
		public double IFFreq { get { return GetValue<double>("IFFreq"); } set { SetValue("IFFreq", value); } }
		public double[] IFFreqList { get { return GetValue<double[]>("IFFreqList"); } set { SetValue("IFFreqList", value); } }
		public bool IFWideMax { get { return GetValue<bool>("IFWideMax"); } set { SetValue("IFWideMax", value); } }
		public double MaxIFBw { get { return GetValue<double>("MaxIFBw"); } set { SetValue("MaxIFBw", value); } }
		public double MaxRealTimeIFBw { get { return GetValue<double>("MaxRealTimeIFBw"); } set { SetValue("MaxRealTimeIFBw", value); } }
		public double MaxRTSARBW { get { return GetValue<double>("MaxRTSARBW"); } set { SetValue("MaxRTSARBW", value); } }
		/// <summary>
		/// The ArrayList is stored and returned as the same object, so callers that change it
		/// change the container's value too.
		/// </summary>
		public ArrayList MinRTSAAcquisitionTimes { get { return GetValue<ArrayList>("MinRTSAAcquisitionTimes"); } set { SetValue("MinRTSAAcquisitionTimes", value); } }
		public double MinRealTimeAmplitudeScale { get { return GetValue<double>("MinRealTimeAmplitudeScale"); } set { SetValue("MinRealTimeAmplitudeScale", value); } }
		public int MaxStoredSlices { get { return GetValue<int>("MaxStoredSlices"); } set { SetValue("MaxStoredSlices", value); } }
		public double MaxSampleRate { get { return GetValue<double>("MaxSampleRate"); } set { SetValue("MaxSampleRate", value); } }
		public double MinSampleRate { get { return GetValue<double>("MinSampleRate"); } set { SetValue("MinSampleRate", value); } }
		public bool SampleRateEnabled { get { return GetValue<bool>("SampleRateEnabled"); } set { SetValue("SampleRateEnabled", value); } }
		public double OverSampleRatio { get { return GetValue<double>("OverSampleRatio"); } set { SetValue("OverSampleRatio", value); } }
		public double MinIFGain { get { return GetValue<double>("MinIFGain"); } set { SetValue("MinIFGain", value); } }
		public double MaxIFGain { get { return GetValue<double>("MaxIFGain"); } set { SetValue("MaxIFGain", value); } }
		public double IFGainStep { get { return GetValue<double>("IFGainStep"); } set { SetValue("IFGainStep", value); } }
		public int MaxIQPoints { get { return GetValue<int>("MaxIQPoints"); } set { SetValue("MaxIQPoints", value); } }
		/// <summary>
		/// Reads return 0 unless the stored value is boxed as a ulong. A value stored as an int
		/// under this key fails the type test in GetValue and reads as 0.
		/// </summary>
		public ulong MaxCaptureSamples { get { return GetValue<ulong>("MaxCaptureSamples"); } set { SetValue("MaxCaptureSamples", value); } }
		public int FastCaptureSize { get { return GetValue<int>("FastCaptureSize"); } set { SetValue("FastCaptureSize", value); } }
		public string DigitalIQOutputBus { get { return GetValue<string>("DigitalIQOutputBus"); } set { SetValue("DigitalIQOutputBus", value); } }
		public string[] SupportedAcquisitionRequests { get { return GetValue<string[]>("SupportedAcquisitionRequests"); } set { SetValue("SupportedAcquisitionRequests", value); } }
		public string[] SupportedFilterShapes { get { return GetValue<string[]>("SupportedFilterShapes"); } set { SetValue("SupportedFilterShapes", value); } }
		public string[] SupportedChannelFilterShapes { get { return GetValue<string[]>("SupportedChannelFilterShapes"); } set { SetValue("SupportedChannelFilterShapes", value); } }
		public string[] SupportedAccumulatorModes { get { return GetValue<string[]>("SupportedAccumulatorModes"); } set { SetValue("SupportedAccumulatorModes", value); } }
		public string[] SupportedCaptureBitPacking { get { return GetValue<string[]>("SupportedCaptureBitPacking"); } set { SetValue("SupportedCaptureBitPacking", value); } }
		public double MaxRamAccumulatorRate { get { return GetValue<double>("MaxRamAccumulatorRate"); } set { SetValue("MaxRamAccumulatorRate", value); } }
		public double MaxTriggerInterpTimeInSec { get { return GetValue<double>("MaxTriggerInterpTimeInSec"); } set { SetValue("MaxTriggerInterpTimeInSec", value); } }
		public int MaxSyncTriggerTimeInSamples { get { return GetValue<int>("MaxSyncTriggerTimeInSamples"); } set { SetValue("MaxSyncTriggerTimeInSamples", value); } }
		public bool ExtendIfFlatness { get { return GetValue<bool>("ExtendIfFlatness"); } set { SetValue("ExtendIfFlatness", value); } }
		public bool HardwareCorrectionsSupported { get { return GetValue<bool>("HardwareCorrectionsSupported"); } set { SetValue("HardwareCorrectionsSupported", value); } }
		public bool HardwareDBFS { get { return GetValue<bool>("HardwareDBFS"); } set { SetValue("HardwareDBFS", value); } }
		public bool CapturePlaybackSupported { get { return GetValue<bool>("CapturePlaybackSupported"); } set { SetValue("CapturePlaybackSupported", value); } }
		public bool ExtAmpCorSupportedInHw { get { return GetValue<bool>("ExtAmpCorSupportedInHw"); } set { SetValue("ExtAmpCorSupportedInHw", value); } }
		public bool SyncSupported { get { return GetValue<bool>("SyncSupported"); } set { SetValue("SyncSupported", value); } }
		public bool HardbopControlEnabled { get { return GetValue<bool>("HardbopControlEnabled"); } set { SetValue("HardbopControlEnabled", value); } }
		public bool UseMaxCaptureForPreTriggerLimit { get { return GetValue<bool>("UseMaxCaptureForPreTriggerLimit"); } set { SetValue("UseMaxCaptureForPreTriggerLimit", value); } }
		#endregion

		/// <summary>A value never set reads as the type's default (0, false or null).</summary>
		protected T GetValue<T>(string key)
		{
			// The Hashtable indexer returns null for a key that was never set, and that null fails
			// the type test below.
			object value = hashTable[key];
			// The is test needs the stored object's exact type for value types. For example, an
			// int 5 stored under IFFreq is a boxed int, not a double, so IFFreq reads 0.0 rather
			// than 5.0. A null stored value also reads as the default.
			return (value is T) ? (T)value : default(T);
		}

		protected void SetValue(string key, object value)
		{
			// The indexer adds the key or replaces its value, so setting a capability again leaves
			// one entry. Storing null keeps the key, and the key then reads back as the default.
			hashTable[key] = value;
		}
	}
}

/*
 * Holds the state of a tracking-generator hardware object derived from SweptLogicalMeasHW.
 * Per-instance state includes public latches and an output mux, four public feature objects, a
 * protected capabilities container, and private timing, attenuation, band and channel values with
 * cached on/off flags. A type-wide static layer pairs a calibration descriptor with a
 * change-handler delegate for each frequency group and attenuator band, alongside
 * temperature-coefficient descriptors and three extra handlers. Static members are built once at
 * type initialization and shared by every instance. Only members of this class, in any of its
 * partial declarations, can touch the private fields.
 */
using System;
using System.Collections;

using Agilent.PhysicsServices;
using Agilent.Physics.NativeWrapper ;
using Agilent.SA.BackusDsp ;
using DSPSignalLite = Agilent.SAPhysics.DSPSignal.DSPSignalLite;
using BlockMemoryManager;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Channel;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.LogicalHardwareCSharp;
using Agilent.SAPhysics;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.Interfaces12;
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.Interfaces19;

namespace HADS
{
    /// <summary>
    /// Reference source file of hardware logical item class that is derived from LogicalMeasHW class. 
    /// Classes that are derived from the various HW classes are the major mechanism for HW control method to be defined.
    /// </summary>
    public partial class TrackingGeneratorLite : SweptLogicalMeasHW
    {
        #region Class Fields/Properties

        /// <summary>
        /// latch definitions
        /// </summary>
        public ManagedLatch SafeStateLatch;

        /// <summary>
        /// This and the other latch fields are public, writable and have no initializer. Each stays
        /// null until assigned, and any code holding the instance can replace it. Calling a member
        /// on one before it is assigned throws NullReferenceException, so setup must run before any
        /// latch is used.
        /// </summary>
        public ManagedLatch InterruptsStatusLatch;

        public ManagedLatch SRQ_StatusLatch;

        public ManagedLatch InterruptsEnableLatch;

        /// <summary>
        /// This enable latch sits beside the separate SRQ_StatusLatch, in the same
        /// status-and-enable layout as the two Interrupts latches. m_SRQnMask, further down, is the
        /// per-instance value kept next to them.
        /// </summary>
        public ManagedLatch SRQ_EnableLatch;

        public ManagedLatch PLLUnlock_EnableLatch;

        public ManagedLatch PLLLock_EnableLatch;

        public ManagedLatch InterruptsClearLatch;

        public ManagedLatch Status1Latch;

        public ManagedLatch Status2Latch;

		public ManagedLatch TGPowerLatch;

        public ManagedLatch TemperatureSensorLatch;

        public ManagedLatch ALCLevelLatch;

        public ManagedLatch ALCStartLatch;

        public ManagedLatch DACConfigFlagLatch;

        public ManagedLatch ALCStepLatch;

        public ManagedLatch ClockNumberLatch;

        public ManagedLatch ClockStepLatch;

        public ManagedLatch ClockTotalLatch;

        public ManagedLatch SegmentClockTotalLatch;

        public ManagedLatch SegmentCounterLatch;

        public ManagedLatch TGSweepEnableLatch;

        /// <summary>
        /// The type is BasicMux, not ManagedLatch, despite the name, so it exposes BasicMux members
        /// rather than the latch members of the fields above. Like them it is public and null until
        /// assigned.
        /// </summary>
        public BasicMux m_OutputSwitchLatch;
	
		/// <summary>
		/// TG features
		/// </summary>
        public TrackingGeneratorCheck m_TrackingGeneratorCheck;

        /// <summary>
        /// The four feature objects are public fields with no initializer, the same as the latches.
        /// Each stays null until assigned and can be swapped by any caller holding this instance.
        /// </summary>
        public TrackingGeneratorBridge m_TrackingGeneratorBridge;

        public TrackingGeneratorAmplitude m_TrackingGeneratorAmplitude;

        public TrackingGeneratorFrequency m_TrackingGeneratorFrequency;
		
		/// <summary>
        /// Hardware capabilities.
        /// </summary>
        protected  HWCapabilitiesContainer m_HwCapabilities;
				
        /// <summary>
        /// No initializer, so reads before the first assignment return 0.0.
        /// </summary>
        private double m_VCOFrequency ;
        /// <summary>
        /// The five settle-time doubles have no initializers and hold 0.0, not some default delay,
        /// until they are assigned.
        /// </summary>
        private double m_TGALCSettleTime; // Wait time
        private double m_TGAttenuatorSettleTime; // Wait time
        private double m_TGChannelSettleTime; // Wait time
        private double m_TGFrequencyBandSettleTime; // Wait time
        private double m_TGPLLSettleTime; // Wait time
        /// <summary>
        /// Also starts at 0.0. The sm_TGMinSweepTime handler at the end of the class is bound to a
        /// static method, so it can only write this instance field through an instance reference it
        /// obtains.
        /// </summary>
        private double m_TGMinSweepTime;
        /// <summary>
        /// An untyped ArrayList that is null until created, so reading Count or indexing it before
        /// then throws. Elements come back as object: readers must cast to whatever type was added,
        /// and value types such as double are boxed on insertion.
        /// </summary>
        private ArrayList m_TGTemperatureCoefficientOfCurrent;
		
		#endregion

        /// <summary>
        /// A plain int that starts at 0. The field itself enforces no range, so any limits must be
        /// kept by the code that assigns it.
        /// </summary>
        private int m_InternalTGBandLock;

        /// <summary>
        /// Holds 0 on a new instance until assigned. As an int, it can take negative values unless
        /// callers prevent them.
        /// </summary>
        private int m_AttenuatorValue;
        /// <summary>
        /// This and the next two bools start false. They are plain fields tied to no latch, so
        /// nothing in these declarations keeps them in step with what the hardware is doing.
        /// </summary>
        private bool m_InternalTGRFOn;

        private bool m_InternalTGState;

        private bool m_InternalTGTemperatureGainSwitch;

        /// <summary>
        /// for driver access reading-back value
        /// </summary>
        private double m_ManualTrackDelayTime;

        /// <summary>
        /// With no initializer, this enum field takes the underlying value zero, which need not be
        /// a named member of FrequencyBandEnum. m_Bridge below behaves the same way.
        /// </summary>
        private HADS.TrackingGeneratorEnums.FrequencyBandEnum m_FrequencyBand;
        /// <summary>
        /// Unlike the other two enum fields, this one starts as Normal. Instance field initializers
        /// run before the base-class constructor, so the value is already in place while
        /// SweptLogicalMeasHW's constructor runs.
        /// </summary>
        private HADS.TrackingGeneratorEnums.OutputChannelEnum m_Channel = HADS.TrackingGeneratorEnums.OutputChannelEnum.Normal;
        private HADS.TrackingGeneratorEnums.BridgeChannelEnum m_Bridge;

        /// <summary>
        /// Typed as an interface and null until assigned, so any bus access through it before
        /// assignment throws.
        /// </summary>
        private ILBControl m_BusCtrl; 
        /// <summary>
        /// Set to 0x440 on each instance, also before the base constructor runs. Because it is a
        /// ushort, C# promotes it to int under &amp;, | and ~. The result needs a cast back to
        /// ushort, and ~ sets the upper 16 bits of that int until the cast truncates them.
        /// </summary>
        private ushort m_SRQnMask = 0x440;

        /// <summary>
        /// A single System.EventHandler that is null until assigned, so invoking it while null
        /// throws. Assigning with = replaces any earlier handler rather than adding to the
        /// invocation list.
        /// </summary>
        private EventHandler m_EventHandler;

        /// <summary>
        /// Static, so one Hashtable is shared by every instance and outlives any single object. It
        /// is non-generic: keys and values are object, value types are boxed, and looking up a
        /// missing key returns null rather than throwing. Hashtable allows one writer at a time
        /// alongside concurrent readers, so writes coming from several instances need coordinating.
        /// </summary>
        private static Hashtable m_AttenuatorBreaksHt = new Hashtable();

        //////////////////////////////////////////////////////////////////

        private static TrackingGeneratorLite sm_DataTableEventsConnecter = null;

        //////////////////////////////////////////////////////////////////

        private static BasicCalFile.ItemChangedEventHandler sm_TrackingGeneratorAttenuatorBreaks = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TrackingGeneratorAttenuatorBreaks);

        /// <summary>
        /// Despite its m_ prefix, this descriptor is static: there is one object for the type,
        /// created at type initialization. It is built from the RF attenuator band 0 node ID, cast
        /// to int, plus the flag true. Its LowerLimit twin uses the same ID with false, so that
        /// bool is the only thing that tells the pair apart.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand0UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND0_NODE_ID, true);
        /// <summary>
        /// The delegate is bound to a static method, so it carries no target object. That method
        /// must reach any instance it needs through its arguments or through a static reference
        /// such as sm_DataTableEventsConnecter. Holding the delegate in a static field means it is
        /// built once and the same object can be attached each time.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand0UpperLimit);
        /// <summary>
        /// Same node ID as the UpperLimit descriptor above, with false as the second argument. The
        /// handler below is tied to this descriptor only by its name, which repeats the
        /// descriptor's field name after the TrackingGenerator_DataChanged_ prefix.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand0LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND0_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand0LowerLimit);

        /// <summary>
        /// In the RF group, attenuator band n uses CAL_SA_RF_TG_ATTEN_BANDn_NODE_ID for both of its
        /// descriptors; here band 1 passes BAND1 with true and then with false. The compiler does
        /// not check that the digit in a field name matches the digit in its ID, so a copied line
        /// carrying the wrong ID still builds.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand1UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND1_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand1UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand1LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND1_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand1LowerLimit);

        /// <summary>
        /// Each band repeats the same four lines: upper descriptor, its handler, lower descriptor,
        /// its handler. Every handler names its own static method, which must exist with the
        /// ItemChangedEventHandler signature or the initializer does not compile.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand2UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND2_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand2UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand2LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND2_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand2LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand3UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND3_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand3UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand3LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND3_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand3LowerLimit);

        /// <summary>
        /// None of these static fields is readonly, so any member of this class can reassign a
        /// descriptor or handler after type initialization. Reassigning a handler field does not
        /// detach a delegate that was already attached; that subscription keeps the old object.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand4UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND4_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand4UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand4LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND4_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand4LowerLimit);

        /// <summary>
        /// Bands 0 through 9 make ten bands in the RF group. That is twenty descriptors and twenty
        /// handlers for this group.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand5UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND5_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand5UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand5LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND5_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand5LowerLimit);

        /// <summary>
        /// Static initializers within this declaration run in textual order, so band 6's objects
        /// are created after band 5's and before band 7's. The language does not define the order
        /// between partial declarations of the same class.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand6UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND6_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand6UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand6LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND6_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand6LowerLimit);

        /// <summary>
        /// Detaching with -= matches delegates by method and target, so a newly created delegate
        /// for the same static method would match as well. The static field saves allocating a new
        /// one for each attach or detach.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand7UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND7_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand7UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand7LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND7_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand7LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand8UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND8_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand8UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand8LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND8_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand8LowerLimit);

        /// <summary>
        /// Band 9 is the last attenuator band in every group. Adding another band would need two
        /// more descriptors, two more handler fields, and the two static methods those handlers
        /// name.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand9UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND9_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand9UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfRFBand0AttBand9LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_RF_TG_ATTEN_BAND9_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfRFBand0AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand9LowerLimit);

        /// <summary>
        /// The first UW group follows the RF group's ten-band, upper/lower layout, but every node
        /// ID comes from CAL_SA_UW1_TG_ATTEN_BANDn_NODE_ID. Field names carry UWBand1 where the RF
        /// group's carry RFBand0, so the group number in a name is 0 for RF and 1 to 4 for the UW
        /// groups.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand0UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND0_NODE_ID, true);
        /// <summary>
        /// The handler's method name is TrackingGenerator_DataChanged_ followed by the descriptor's
        /// field name without its m_ prefix. Here that gives TGCalDataOfUWBand1AttBand0UpperLimit.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand0UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand0LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND0_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand0LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand1UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND1_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand1UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand1LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND1_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand1LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand2UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND2_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand2UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand2LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND2_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand2LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand3UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND3_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand3UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand3LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND3_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand3LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand4UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND4_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand4UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand4LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND4_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand4LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand5UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND5_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand5UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand5LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND5_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand5LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand6UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND6_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand6UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand6LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND6_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand6LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand7UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND7_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand7UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand7LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND7_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand7LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand8UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND8_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand8UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand8LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND8_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand8LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand9UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND9_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand9UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand1AttBand9LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW1_TG_ATTEN_BAND9_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand1AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand9LowerLimit);

        /// <summary>
        /// The second UW group draws every node ID from the CAL_SA_UW2 entries, again with ten
        /// attenuator bands and a true/false pair for each.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand0UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND0_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand0UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand0LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND0_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand0LowerLimit);

        /// <summary>
        /// Within a group, only the band digit changes from pair to pair. When editing, the digit
        /// in the node ID, the field name and the handler method name must all be changed together.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand1UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND1_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand1UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand1LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND1_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand1LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand2UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND2_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand2UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand2LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND2_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand2LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand3UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND3_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand3UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand3LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND3_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand3LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand4UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND4_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand4UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand4LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND4_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand4LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand5UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND5_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand5UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand5LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND5_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand5LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand6UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND6_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand6UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand6LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND6_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand6LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand7UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND7_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand7UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand7LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND7_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand7LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand8UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND8_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand8UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand8LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND8_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand8LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand9UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND9_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand9UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand2AttBand9LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW2_TG_ATTEN_BAND9_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand2AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand9LowerLimit);

        /// <summary>
        /// The third UW group uses the CAL_SA_UW3 node IDs in the same ten-band, two-limit
        /// arrangement.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand0UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND0_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand0UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand0LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND0_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand0LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand1UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND1_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand1UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand1LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND1_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand1LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand2UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND2_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand2UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand2LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND2_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand2LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand3UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND3_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand3UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand3LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND3_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand3LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand4UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND4_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand4UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand4LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND4_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand4LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand5UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND5_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand5UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand5LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND5_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand5LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand6UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND6_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand6UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand6LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND6_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand6LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand7UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND7_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand7UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand7LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND7_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand7LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand8UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND8_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand8UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand8LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND8_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand8LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand9UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND9_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand9UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand3AttBand9LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW3_TG_ATTEN_BAND9_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand3AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand9LowerLimit);

        /// <summary>
        /// The fourth UW group is the last frequency group. With the RF group and UW groups 1 to 4,
        /// five groups of ten bands with two limits each give 100 descriptors, each matched by its
        /// own handler.
        /// </summary>
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand0UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND0_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand0UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand0LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND0_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand0LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand1UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND1_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand1UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand1LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND1_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand1LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand2UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND2_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand2UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand2LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND2_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand2LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand3UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND3_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand3UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand3LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND3_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand3LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand4UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND4_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand4UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand4LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND4_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand4LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand5UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND5_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand5UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand5LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND5_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand5LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand6UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND6_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand6UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand6LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND6_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand6LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand7UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND7_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand7UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand7LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND7_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand7LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand8UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND8_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand8UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand8LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND8_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand8LowerLimit);

        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand9UpperLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND9_NODE_ID, true);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand9UpperLimit);
        private static CalibrationDataInfo m_TGCalDataOfUWBand4AttBand9LowerLimit = new CalibrationDataInfo((int)BasicCalFile.TableEntriesID.CAL_SA_UW4_TG_ATTEN_BAND9_NODE_ID, false);
        private static BasicCalFile.ItemChangedEventHandler sm_TGCalDataOfUWBand4AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand9LowerLimit);

        /// <summary>
        /// The temperature coefficients use a different type and constructor. The ID comes from the
        /// unqualified TableEntriesID, resolved through the using directives rather than
        /// BasicCalFile.TableEntriesID, and is cast to uint instead of int. All three pass 0 as the
        /// second argument and a TemperatureRange member, cast to int, as the third.
        /// </summary>
        private static TemperatureCoefficient m_TGTemperatureCoefficientsOfLowTemperature = new TemperatureCoefficient((uint)TableEntriesID.CAL_SA_LOW_TEMP_COEF_TG_VCO_TUNING, 0, (int)TemperatureRange.LowTemperature);
        /// <summary>
        /// Paired by name with the low-temperature descriptor and bound to a static method, like
        /// the attenuator handlers.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGTemperatureCoefficientsOfLowTemperature = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGTemperatureCoefficientsOfLowTemperature);

        /// <summary>
        /// Differs from the low-temperature descriptor only in its table entry ID and its
        /// TemperatureRange.NormalTemperature argument.
        /// </summary>
        private static TemperatureCoefficient m_TGTemperatureCoefficientsOfNormalTemperature = new TemperatureCoefficient((uint)TableEntriesID.CAL_SA_NORMAL_TEMP_COEF_TG_VCO_TUNING, 0, (int)TemperatureRange.NormalTemperature);
        private static BasicCalFile.ItemChangedEventHandler sm_TGTemperatureCoefficientsOfNormalTemperature = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGTemperatureCoefficientsOfNormalTemperature);

        /// <summary>
        /// With the low and normal descriptors above, this covers the three TemperatureRange
        /// members used in this declaration. Each has its own table entry and its own handler.
        /// </summary>
        private static TemperatureCoefficient m_TGTemperatureCoefficientsOfHighTemperature = new TemperatureCoefficient((uint)TableEntriesID.CAL_SA_HIGH_TEMP_COEF_TG_VCO_TUNING, 0, (int)TemperatureRange.HighTemperature);
        private static BasicCalFile.ItemChangedEventHandler sm_TGTemperatureCoefficientsOfHighTemperature = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGTemperatureCoefficientsOfHighTemperature);

        /// <summary>
        /// Unlike the handlers above, this one has no descriptor declared beside it. It is still
        /// created once at type initialization and bound to a static method.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGTemperatureCoefficient = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGTemperatureCoefficient);

        /// <summary>
        /// A single static handler, although each instance carries five separate settle-time
        /// fields. Being static, its method needs an instance reference to change any of them.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGSettleTime = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGSettleTime);

        /// <summary>
        /// The last handler in the class, also created once per type. Like the other two handlers
        /// without a paired descriptor, only its name links it to the instance field
        /// m_TGMinSweepTime.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_TGMinSweepTime = new BasicCalFile.ItemChangedEventHandler(TrackingGenerator_DataChanged_TGMinSweepTime);
    }
}

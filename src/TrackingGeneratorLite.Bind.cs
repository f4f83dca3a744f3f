/*
 * Binds this tracking generator object to its hardware and to the calibration files whose changes
 * it handles. Bind first binds each of the 22 register latches to the hardware manager. It then
 * looks up six peer hardware objects by name, and the bus controller by this instance's Suffix;
 * when a controller is found, StatusInterrupt is attached to its SRQnInterrupt event. The static
 * sm_DataTableEventsConnecter decides which instance subscribes to calibration-file ItemChanged
 * events: only a Bind that finds it null wires the 107 handlers, and each delegate is kept in a
 * matching static field. A lookup that yields nothing is skipped without error and leaves its
 * field null or unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Agilent.PhysicsServices.Common;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.Enums;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.ExternalSourceDriver.Constants;
using Agilent.SAPhysics.Utility;
namespace HADS
{
	public partial class TrackingGeneratorLite : SweptLogicalMeasHW
	{
		/// <summary>
		/// Overrides the base binding step. Until this runs, the latches are unbound and the m_
		/// hardware fields and m_BusCtrl hold no looked-up value, so code that reads them before
		/// Bind sees them unset. Calling Bind again on the same instance binds every latch again,
		/// reassigns all seven fields and adds one more SRQnInterrupt subscription. The calibration
		/// block is not repeated then, because the static connecter is already set.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			// All latches are bound against the same hardware manager, in a fixed order. Status
			// and safe-state latches come first, then the power, level, temperature, clock and
			// segment latches, then the interrupt and SRQ latches, and the sweep-enable latch
			// last. If any Bind call throws, the exception leaves the method at once: later
			// latches stay unbound and none of the lookups below take place.
			this.Status1Latch.Bind(hwMgr);
			this.Status2Latch.Bind(hwMgr);
			this.SafeStateLatch.Bind(hwMgr);
			this.TGPowerLatch.Bind(hwMgr);
			this.ALCLevelLatch.Bind(hwMgr);
			this.TemperatureSensorLatch.Bind(hwMgr);
			this.ALCStartLatch.Bind(hwMgr);
			this.DACConfigFlagLatch.Bind(hwMgr);
			this.ALCStepLatch.Bind(hwMgr);
			this.ClockNumberLatch.Bind(hwMgr);
			this.ClockStepLatch.Bind(hwMgr);
			this.ClockTotalLatch.Bind(hwMgr);
			this.SegmentCounterLatch.Bind(hwMgr);
			this.SegmentClockTotalLatch.Bind(hwMgr);
			// The interrupt, SRQ, PLL and clear latches are bound here, before m_BusCtrl is looked
			// up and StatusInterrupt is attached further down. They are therefore already bound
			// when the first interrupt can arrive through the subscription this method makes.
			this.InterruptsStatusLatch.Bind(hwMgr);
			this.SRQ_StatusLatch.Bind(hwMgr);
			this.InterruptsEnableLatch.Bind(hwMgr);
			this.SRQ_EnableLatch.Bind(hwMgr);
			this.PLLUnlock_EnableLatch.Bind(hwMgr);
			this.PLLLock_EnableLatch.Bind(hwMgr);
			this.InterruptsClearLatch.Bind(hwMgr);
			this.TGSweepEnableLatch.Bind(hwMgr);
			// Each peer object is fetched from the hardware manager by a string key and narrowed
			// with "as". Both a null result and an object of a different type leave the field null
			// instead of throwing here. Nothing later in this method checks these six fields for
			// null.
			this.m_OutputSwitchLatch = (hwMgr.GetHardware("OutputSwitchLatch") as BasicMux);
			this.m_TrackingGeneratorCheck = (hwMgr.GetHardware("TrackingGeneratorCheck") as TrackingGeneratorCheck);
			this.m_TrackingGeneratorBridge = (hwMgr.GetHardware("TrackingGeneratorBridge") as TrackingGeneratorBridge);
			this.m_TrackingGeneratorAmplitude = (hwMgr.GetHardware("TrackingGeneratorAmplitude") as TrackingGeneratorAmplitude);
			this.m_TrackingGeneratorFrequency = (hwMgr.GetHardware("TrackingGeneratorFrequency") as TrackingGeneratorFrequency);
			// The key "HWCapabilitiesContainer" is spelled differently from the field
			// m_HwCapabilities. The lookup goes by the key string alone, so the field name has no
			// bearing on what is found.
			this.m_HwCapabilities = (hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer);
			// The bus controller is looked up by this instance's Suffix rather than by a fixed
			// key, so instances with different suffixes can resolve to different controllers. A
			// result that is not an ILBControl becomes null and skips the subscription below.
			this.m_BusCtrl = (hwMgr.GetIlbController(this.Suffix) as ILBControl);
			// Without a controller, StatusInterrupt is never attached here and m_EventHandler
			// keeps whatever value it held before this call.
			if (this.m_BusCtrl != null)
			{
				// The delegate is stored in m_EventHandler, and that field is added to SRQnInterrupt,
				// so the field and the subscription hold the same delegate instance. The event now
				// holds a reference to this instance for as long as the controller keeps the
				// subscription. The handler is attached only after every lookup above, so any
				// field assigned above already has its value when StatusInterrupt first runs.
				this.m_EventHandler = new EventHandler(this.StatusInterrupt);
				// With a default event accessor, += appends to the invocation list even when an
				// equal delegate is already there. A second Bind on the same instance with the
				// same controller would then run StatusInterrupt twice per raise, and
				// m_EventHandler holds only the newest delegate.
				this.m_BusCtrl.SRQnInterrupt += this.m_EventHandler;
			}
			// The static field is shared by every TrackingGeneratorLite instance. This block runs
			// for whichever instance binds while the field is null and is skipped by every later
			// Bind, so the calibration handlers are attached once rather than once per instance.
			if (TrackingGeneratorLite.sm_DataTableEventsConnecter == null)
			{
				// The connecter is set before any calibration lookup. If a lookup or subscription
				// below throws, the field is already non-null and later Bind calls will not retry
				// the remaining subscriptions. Every handler below is bound to this instance, so
				// change notifications from these files call methods on this instance, not on
				// whichever instance happens to be active.
				TrackingGeneratorLite.sm_DataTableEventsConnecter = this;
				// The attenuator-breaks file is the first of the 107 calibration subscriptions.
				// The same local is reused for every file below, and each "as" assignment replaces
				// it. Each null check therefore tests only the lookup just above it: a missing
				// file skips only its own subscription, and the rest still go ahead.
				BasicCalFile basicCalFile = AlignDataFactory.Instance.GetCalFile("TrackingGeneratorAttenuatorBreaks") as BasicCalFile;
				if (basicCalFile != null)
				{
					// The static field keeps the exact delegate instance that was added to
					// ItemChanged, so it is reachable from any instance. When the file is not
					// found, this field is left as it was, which is null unless something else has
					// set it.
					TrackingGeneratorLite.sm_TrackingGeneratorAttenuatorBreaks = new BasicCalFile.ItemChangedEventHandler(this.AttenuatorBreaksRowChanged);
					// Through the delegate's target, the file's ItemChanged event now refers to
					// this instance for as long as the subscription stays in place.
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TrackingGeneratorAttenuatorBreaks;
				}
				// The RF band 0 group covers attenuator bands 0 to 9, each with an UpperLimit file
				// followed by a LowerLimit file, which makes 20 lookups. Each file gets its own
				// handler method named after it, so an ItemChanged raise on one limit file reaches
				// only that file's handler.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand0UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					// Handler, static field and lookup key share one stem. A new limit file
					// therefore needs all three to match: a key paired with the wrong handler
					// would send that file's changes to the wrong method, with no error raised
					// here.
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand0UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand0UpperLimit;
				}
				// The lower limit of attenuator band 0 is fetched and subscribed separately from
				// the upper limit above. Either one of the pair can be wired while the other is
				// missing.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand0LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand0LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand0LowerLimit;
				}
				// Attenuator band 1 keeps the upper-then-lower order. For attenuator band n in
				// this group the upper file is lookup 2n+1 of the 20, so band 1 gives the 3rd and
				// 4th.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand1UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand1UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand1UpperLimit;
				}
				// If only the upper file of attenuator band 1 exists, only the upper handler is
				// attached, and sm_TGCalDataOfRFBand0AttBand1LowerLimit keeps its previous value.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand1LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand1LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand1LowerLimit;
				}
				// Counting the attenuator-breaks file as subscription 1, the attenuator band 2
				// upper file is subscription 2 + 2×2 = 6, and the lower file below is 7.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand2UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand2UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand2UpperLimit;
				}
				// Each lookup reads AlignDataFactory.Instance again rather than a stored
				// reference, so the property is read once per file, 107 times in this block.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand2LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand2LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand2LowerLimit;
				}
				// Attenuator band 3 upper and lower limits are the 7th and 8th of the 20 RF band 0
				// lookups (2×3+1 and 2×3+2).
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand3UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand3UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand3UpperLimit;
				}
				// The delegate for this lower limit is created only when the file is found, so no
				// handler object exists for a missing file.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand3LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand3LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand3LowerLimit;
				}
				// Attenuator band 4 opens the second half of the ten RF attenuator bands. Its
				// upper file is calibration subscription 2 + 2×4 = 10.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand4UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand4UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand4UpperLimit;
				}
				// Lower limit of attenuator band 4, subscription 11. Like every entry, it is
				// independent of its neighbours, so skipping it changes nothing for band 5.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand4LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand4LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand4LowerLimit;
				}
				// Attenuator band 5 upper limit, subscription 2 + 2×5 = 12, is the 11th of the 20
				// RF lookups.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand5UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand5UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand5UpperLimit;
				}
				// This lower-limit handler is added after the upper one. The two live on different
				// files, so the order of the += calls does not decide which handler runs first
				// when both files change.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand5LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand5LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand5LowerLimit;
				}
				// Attenuator band 6: upper file is subscription 14, lower file is 15.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand6UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand6UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand6UpperLimit;
				}
				// The static field assigned in this block is written only when the file is found
				// and while the connecter was null, so it holds a delegate targeting the connecter
				// instance or stays at its prior value.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand6LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand6LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand6LowerLimit;
				}
				// Attenuator band 7 upper limit is the 15th of the 20 RF lookups (2×7+1),
				// subscription 16 overall.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand7UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand7UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand7UpperLimit;
				}
				// Lower limit of attenuator band 7, subscription 17.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand7LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand7LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand7LowerLimit;
				}
				// Attenuator band 8: upper file is subscription 18, lower file below is 19.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand8UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand8UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand8UpperLimit;
				}
				// If this lookup gives a non-BasicCalFile object, "as" yields null and the block
				// is skipped just as for a missing file.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand8LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand8LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand8LowerLimit;
				}
				// Attenuator band 9 is the last RF band 0 pair. Its upper file is subscription 2 +
				// 2×9 = 20.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand9UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand9UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand9UpperLimit;
				}
				// This lower limit closes the RF band 0 group as subscription 21. The next 80
				// lookups repeat the same 20-file pattern for UW bands 1 to 4.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand9LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand9LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand9LowerLimit;
				}
				// The UW band 1 group uses the same attenuator bands 0 to 9 with upper then lower
				// files. For UW band b, attenuator band n, the upper file is subscription 22 +
				// 20(b−1) + 2n, so this first one is 22.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand0UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					// The UW handlers are bound to this instance just like the RF ones, so the
					// connecter instance also receives every UW limit-file change.
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand0UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand0UpperLimit;
				}
				// Lower limit of UW band 1, attenuator band 0: subscription 23.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand0LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand0LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand0LowerLimit;
				}
				// UW band 1, attenuator band 1 upper file: 22 + 0 + 2 = 24.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand1UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand1UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand1UpperLimit;
				}
				// Subscription 25. Missing here leaves only this static field unset; the UW band 1
				// files after it are still looked up.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand1LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand1LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand1LowerLimit;
				}
				// UW band 1, attenuator band 2 upper: 22 + 4 = 26.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand2UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand2UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand2UpperLimit;
				}
				// Lower limit for attenuator band 2 of UW band 1, subscription 27.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand2LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand2LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand2LowerLimit;
				}
				// UW band 1, attenuator band 3 upper: 22 + 6 = 28.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand3UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand3UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand3UpperLimit;
				}
				// Subscription 29. Its handler name matches the key exactly, as every block in
				// this method requires.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand3LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand3LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand3LowerLimit;
				}
				// UW band 1, attenuator band 4 upper: 22 + 8 = 30.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand4UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand4UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand4UpperLimit;
				}
				// Lower limit, subscription 31, the 10th of the 20 UW band 1 lookups.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand4LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand4LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand4LowerLimit;
				}
				// UW band 1, attenuator band 5 upper: 22 + 10 = 32.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand5UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand5UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand5UpperLimit;
				}
				// Subscription 33, paired with the upper file just above.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand5LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand5LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand5LowerLimit;
				}
				// UW band 1, attenuator band 6 upper: 22 + 12 = 34.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand6UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand6UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand6UpperLimit;
				}
				// Lower limit for attenuator band 6, subscription 35.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand6LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand6LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand6LowerLimit;
				}
				// UW band 1, attenuator band 7 upper: 22 + 14 = 36.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand7UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand7UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand7UpperLimit;
				}
				// Subscription 37. Like every other one in this method, it is added through the
				// static field rather than through the local, so the stored and subscribed
				// delegates are the same instance.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand7LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand7LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand7LowerLimit;
				}
				// UW band 1, attenuator band 8 upper: 22 + 16 = 38.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand8UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand8UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand8UpperLimit;
				}
				// Lower limit of attenuator band 8, subscription 39.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand8LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand8LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand8LowerLimit;
				}
				// UW band 1, attenuator band 9 upper: 22 + 18 = 40.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand9UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand9UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand9UpperLimit;
				}
				// Subscription 41 closes UW band 1; the next group starts at 22 + 20 = 42.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand9LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand9LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand9LowerLimit;
				}
				// UW band 2 repeats the 20-file pattern. Its attenuator band 0 upper file is
				// subscription 22 + 20×1 + 0 = 42.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand0UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand0UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand0UpperLimit;
				}
				// Lower limit, UW band 2 attenuator band 0: subscription 43.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand0LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand0LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand0LowerLimit;
				}
				// UW band 2, attenuator band 1 upper: 42 + 2 = 44.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand1UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand1UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand1UpperLimit;
				}
				// Subscription 45. A failure to find it leaves the matching static handler field
				// unchanged, not cleared.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand1LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand1LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand1LowerLimit;
				}
				// UW band 2, attenuator band 2 upper: 42 + 4 = 46.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand2UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand2UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand2UpperLimit;
				}
				// Lower limit, subscription 47.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand2LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand2LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand2LowerLimit;
				}
				// UW band 2, attenuator band 3 upper: 42 + 6 = 48.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand3UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand3UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand3UpperLimit;
				}
				// Subscription 49, lower limit of attenuator band 3.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand3LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand3LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand3LowerLimit;
				}
				// UW band 2, attenuator band 4 upper: 42 + 8 = 50.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand4UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand4UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand4UpperLimit;
				}
				// Subscription 51. Its handler, like the others, is an instance method of the
				// connecter.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand4LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand4LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand4LowerLimit;
				}
				// UW band 2, attenuator band 5 upper: 22 + 20 + 10 = 52.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand5UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand5UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand5UpperLimit;
				}
				// Lower limit of attenuator band 5, subscription 53.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand5LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand5LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand5LowerLimit;
				}
				// UW band 2, attenuator band 6 upper: 42 + 12 = 54.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand6UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand6UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand6UpperLimit;
				}
				// Subscription 55.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand6LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand6LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand6LowerLimit;
				}
				// UW band 2, attenuator band 7 upper: 42 + 14 = 56.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand7UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand7UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand7UpperLimit;
				}
				// Lower limit of attenuator band 7, subscription 57.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand7LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand7LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand7LowerLimit;
				}
				// UW band 2, attenuator band 8 upper: 42 + 16 = 58.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand8UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand8UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand8UpperLimit;
				}
				// Subscription 59.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand8LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand8LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand8LowerLimit;
				}
				// UW band 2, attenuator band 9 upper: 42 + 18 = 60.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand9UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand9UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand9UpperLimit;
				}
				// Subscription 61 closes UW band 2; UW band 3 starts at 62.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand9LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand9LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand9LowerLimit;
				}
				// UW band 3, attenuator band 0 upper: 22 + 20×2 + 0 = 62.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand0UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand0UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand0UpperLimit;
				}
				// Lower limit, subscription 63.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand0LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand0LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand0LowerLimit;
				}
				// UW band 3, attenuator band 1 upper: 62 + 2 = 64.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand1UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand1UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand1UpperLimit;
				}
				// Subscription 65, checked on its own like every lookup here.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand1LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand1LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand1LowerLimit;
				}
				// UW band 3, attenuator band 2 upper: 62 + 4 = 66.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand2UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand2UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand2UpperLimit;
				}
				// Lower limit of attenuator band 2, subscription 67.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand2LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand2LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand2LowerLimit;
				}
				// UW band 3, attenuator band 3 upper: 62 + 6 = 68.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand3UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand3UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand3UpperLimit;
				}
				// Subscription 69.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand3LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand3LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand3LowerLimit;
				}
				// UW band 3, attenuator band 4 upper: 62 + 8 = 70.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand4UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand4UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand4UpperLimit;
				}
				// Lower limit of attenuator band 4, subscription 71.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand4LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand4LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand4LowerLimit;
				}
				// UW band 3, attenuator band 5 upper: 62 + 10 = 72.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand5UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand5UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand5UpperLimit;
				}
				// Subscription 73.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand5LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand5LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand5LowerLimit;
				}
				// UW band 3, attenuator band 6 upper: 62 + 12 = 74.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand6UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand6UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand6UpperLimit;
				}
				// Lower limit of attenuator band 6, subscription 75.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand6LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand6LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand6LowerLimit;
				}
				// UW band 3, attenuator band 7 upper: 62 + 14 = 76.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand7UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand7UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand7UpperLimit;
				}
				// Subscription 77.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand7LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand7LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand7LowerLimit;
				}
				// UW band 3, attenuator band 8 upper: 62 + 16 = 78.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand8UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand8UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand8UpperLimit;
				}
				// Lower limit of attenuator band 8, subscription 79.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand8LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand8LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand8LowerLimit;
				}
				// UW band 3, attenuator band 9 upper: 62 + 18 = 80.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand9UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand9UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand9UpperLimit;
				}
				// Subscription 81 closes UW band 3; UW band 4 starts at 82.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand9LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand9LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand9LowerLimit;
				}
				// UW band 4 is the last limit-file group. Its attenuator band 0 upper file is 22 +
				// 20×3 + 0 = 82.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand0UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand0UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand0UpperLimit;
				}
				// Lower limit, subscription 83.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand0LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand0LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand0LowerLimit;
				}
				// UW band 4, attenuator band 1 upper: 82 + 2 = 84.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand1UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand1UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand1UpperLimit;
				}
				// Subscription 85.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand1LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand1LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand1LowerLimit;
				}
				// UW band 4, attenuator band 2 upper: 82 + 4 = 86.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand2UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand2UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand2UpperLimit;
				}
				// Lower limit of attenuator band 2, subscription 87.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand2LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand2LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand2LowerLimit;
				}
				// UW band 4, attenuator band 3 upper: 82 + 6 = 88.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand3UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand3UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand3UpperLimit;
				}
				// Subscription 89.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand3LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand3LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand3LowerLimit;
				}
				// UW band 4, attenuator band 4 upper: 82 + 8 = 90.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand4UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand4UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand4UpperLimit;
				}
				// Lower limit of attenuator band 4, subscription 91.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand4LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand4LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand4LowerLimit;
				}
				// UW band 4, attenuator band 5 upper: 82 + 10 = 92.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand5UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand5UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand5UpperLimit;
				}
				// Subscription 93.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand5LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand5LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand5LowerLimit;
				}
				// UW band 4, attenuator band 6 upper: 82 + 12 = 94.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand6UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand6UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand6UpperLimit;
				}
				// Lower limit of attenuator band 6, subscription 95.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand6LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand6LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand6LowerLimit;
				}
				// UW band 4, attenuator band 7 upper: 82 + 14 = 96.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand7UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand7UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand7UpperLimit;
				}
				// Subscription 97.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand7LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand7LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand7LowerLimit;
				}
				// UW band 4, attenuator band 8 upper: 82 + 16 = 98.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand8UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand8UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand8UpperLimit;
				}
				// Lower limit of attenuator band 8, subscription 99.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand8LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand8LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand8LowerLimit;
				}
				// UW band 4, attenuator band 9 upper: 82 + 18 = 100.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand9UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand9UpperLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand9UpperLimit;
				}
				// Subscription 101 is the last of the 100 limit files (20 RF plus 80 UW).
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand9LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand9LowerLimitRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand9LowerLimit;
				}
				// Three temperature-coefficient files follow, for Low, Normal and High, each with
				// its own handler; these are subscriptions 102 to 104.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGTemperatureCoefficientsOfLowTemperature") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGTemperatureCoefficientsOfLowTemperature = new BasicCalFile.ItemChangedEventHandler(this.TGTemperatureCoefficientsOfLowTemperatureRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGTemperatureCoefficientsOfLowTemperature;
				}
				// The Normal file is subscribed independently of Low and High, so any one of the
				// three can be present without the others.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGTemperatureCoefficientsOfNormalTemperature") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGTemperatureCoefficientsOfNormalTemperature = new BasicCalFile.ItemChangedEventHandler(this.TGTemperatureCoefficientsOfNormalTemperatureRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGTemperatureCoefficientsOfNormalTemperature;
				}
				// High-temperature coefficients, subscription 104.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGTemperatureCoefficientsOfHighTemperature") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGTemperatureCoefficientsOfHighTemperature = new BasicCalFile.ItemChangedEventHandler(this.TGTemperatureCoefficientsOfHighTemperatureRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGTemperatureCoefficientsOfHighTemperature;
				}
				// TGTemperatureCoefficient is a separate key from the three temperature files
				// above, subscription 105. Its changes reach only
				// TGTemperatureCoefficientRowChanged.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGTemperatureCoefficient") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGTemperatureCoefficient = new BasicCalFile.ItemChangedEventHandler(this.TGTemperatureCoefficientRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGTemperatureCoefficient;
				}
				// TGSettleTime is subscription 106 and uses the same find, store and add sequence
				// as the limit files.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGSettleTime") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGSettleTime = new BasicCalFile.ItemChangedEventHandler(this.TGSettleTimeRowChanged);
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGSettleTime;
				}
				// TGMinSweepTime is the 107th and last calibration lookup. Every static handler
				// field that was set now holds a delegate targeting this connecter instance.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGMinSweepTime") as BasicCalFile);
				if (basicCalFile != null)
				{
					TrackingGeneratorLite.sm_TGMinSweepTime = new BasicCalFile.ItemChangedEventHandler(this.TGMinSweepTimeRowChanged);
					// If an exception escapes from any earlier lookup, this last += is never
					// reached. Because the connecter is already set, a later Bind will not add
					// this subscription either.
					basicCalFile.ItemChanged += TrackingGeneratorLite.sm_TGMinSweepTime;
				}
			}
		}
	}
}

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
		/// Binds this generator to the hardware manager in a fixed order. It binds the register
		/// latches first, then looks up the related parts by name, then hooks the status interrupt.
		/// The first instance to reach this method also subscribes once to the stored calibration
		/// tables. hwMgr must not be null, because the lookups below dereference it directly.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			// Every latch is bound to the same hwMgr. Each latch property must return a non-null
			// object, or the call throws NullReferenceException and the remaining latches, lookups
			// and subscriptions are skipped.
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
			// The interrupt status, enable and clear latches are bound here, before the SRQn
			// handler is attached further down. Any latch the interrupt path reads is therefore
			// already bound when the first interrupt arrives.
			this.InterruptsStatusLatch.Bind(hwMgr);
			this.SRQ_StatusLatch.Bind(hwMgr);
			this.InterruptsEnableLatch.Bind(hwMgr);
			this.SRQ_EnableLatch.Bind(hwMgr);
			this.PLLUnlock_EnableLatch.Bind(hwMgr);
			this.PLLLock_EnableLatch.Bind(hwMgr);
			this.InterruptsClearLatch.Bind(hwMgr);
			this.TGSweepEnableLatch.Bind(hwMgr);
			// The related parts are found by name and cast with "as". A name that is not
			// registered, or that is registered with a different type, leaves the field null
			// rather than throwing. Code that uses these fields has to allow for null.
			this.m_OutputSwitchLatch = (hwMgr.GetHardware("OutputSwitchLatch") as BasicMux);
			this.m_TrackingGeneratorCheck = (hwMgr.GetHardware("TrackingGeneratorCheck") as TrackingGeneratorCheck);
			this.m_TrackingGeneratorBridge = (hwMgr.GetHardware("TrackingGeneratorBridge") as TrackingGeneratorBridge);
			this.m_TrackingGeneratorAmplitude = (hwMgr.GetHardware("TrackingGeneratorAmplitude") as TrackingGeneratorAmplitude);
			this.m_TrackingGeneratorFrequency = (hwMgr.GetHardware("TrackingGeneratorFrequency") as TrackingGeneratorFrequency);
			// The capabilities container is looked up under "HWCapabilitiesContainer", which
			// differs from the field name. A lookup under the field name would not find it.
			this.m_HwCapabilities = (hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer);
			// The bus controller is chosen by this instance's Suffix, so each instance gets its
			// own controller. The "as" cast yields null when no ILBControl exists for that suffix.
			this.m_BusCtrl = (hwMgr.GetIlbController(this.Suffix) as ILBControl);
			// With no controller, no status interrupt is hooked and m_EventHandler is not assigned
			// here. Binding still goes on to the calibration subscriptions.
			if (this.m_BusCtrl != null)
			{
				ILBControl busCtrl = this.m_BusCtrl;
				// The delegate is stored in m_EventHandler and added to SRQnInterrupt in one step,
				// so the field and the subscription hold the same delegate instance. The event now
				// holds a reference to this instance for as long as the controller keeps the
				// subscription. The handler is attached only after every lookup above, so any
				// field assigned above already has its value when StatusInterrupt first runs.
				EventHandler eventHandler = this.m_EventHandler = new EventHandler(this.StatusInterrupt);
				busCtrl.SRQnInterrupt += eventHandler;
			}
			// Calibration subscriptions are made once per process, not once per instance, because
			// the guard is a static field. Every later instance, and a second Bind on the first
			// instance, finds it set and skips the whole block. Without the guard, each bound
			// instance would add its own handlers and each table change would raise one callback
			// per instance.
			if (TrackingGeneratorLite.sm_DataTableEventsConnecter == null)
			{
				// The guard is set before any table is looked up, so it is set even when none of
				// the tables below is found. All the RowChanged handlers subscribed below are
				// instance methods of this object. Table changes are therefore delivered to the
				// first instance bound, never to instances bound later.
				TrackingGeneratorLite.sm_DataTableEventsConnecter = this;
				// Every block below follows the same rule. Fetch the table by name, cast it with
				// "as", and skip it when the result is null, either because the table does not
				// exist or because it is not a BasicCalFile. A skipped table gets no handler, and
				// its static delegate field is not assigned here. The local basicCalFile is reused
				// by every block, and each block overwrites it before testing it.
				BasicCalFile basicCalFile = AlignDataFactory.Instance.GetCalFile("TrackingGeneratorAttenuatorBreaks") as BasicCalFile;
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile2 = basicCalFile;
					// The delegate is kept in a static field as well as being added to
					// ItemChanged. This keeps the exact instance on the table's event reachable
					// from the static field. Through that subscription the table's event keeps
					// this instance alive as long as the table itself lives.
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler = TrackingGeneratorLite.sm_TrackingGeneratorAttenuatorBreaks = new BasicCalFile.ItemChangedEventHandler(this.AttenuatorBreaksRowChanged);
					basicCalFile2.ItemChanged += itemChangedEventHandler;
				}
				// Amplitude limit tables come next, each as an Upper/Lower pair per attenuator
				// band, numbered AttBand0 to AttBand9. RFBand0 comes first, then UWBand1 to
				// UWBand4. That is 5 bands × 10 attenuator bands × 2 limits = 100 tables. Each
				// table has its own handler and its own static field, so a change in one table
				// triggers only that table's handler.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand0UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile3 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler2 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand0UpperLimitRowChanged);
					basicCalFile3.ItemChanged += itemChangedEventHandler2;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand0LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile4 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler3 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand0LowerLimitRowChanged);
					basicCalFile4.ItemChanged += itemChangedEventHandler3;
				}
				// RFBand0, AttBand1 pair. The same lookup, null check and subscription pattern
				// repeats through AttBand9 for this band.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand1UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile5 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler4 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand1UpperLimitRowChanged);
					basicCalFile5.ItemChanged += itemChangedEventHandler4;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand1LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile6 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler5 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand1LowerLimitRowChanged);
					basicCalFile6.ItemChanged += itemChangedEventHandler5;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand2UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile7 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler6 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand2UpperLimitRowChanged);
					basicCalFile7.ItemChanged += itemChangedEventHandler6;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand2LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile8 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler7 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand2LowerLimitRowChanged);
					basicCalFile8.ItemChanged += itemChangedEventHandler7;
				}
				// RFBand0, AttBand3 pair. The Upper table is always subscribed before the Lower
				// one within a pair. When both exist, their handlers are attached in that order.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand3UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile9 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler8 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand3UpperLimitRowChanged);
					basicCalFile9.ItemChanged += itemChangedEventHandler8;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand3LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile10 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler9 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand3LowerLimitRowChanged);
					basicCalFile10.ItemChanged += itemChangedEventHandler9;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand4UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile11 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler10 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand4UpperLimitRowChanged);
					basicCalFile11.ItemChanged += itemChangedEventHandler10;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand4LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile12 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler11 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand4LowerLimitRowChanged);
					basicCalFile12.ItemChanged += itemChangedEventHandler11;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand5UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile13 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler12 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand5UpperLimitRowChanged);
					basicCalFile13.ItemChanged += itemChangedEventHandler12;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand5LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile14 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler13 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand5LowerLimitRowChanged);
					basicCalFile14.ItemChanged += itemChangedEventHandler13;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand6UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile15 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler14 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand6UpperLimitRowChanged);
					basicCalFile15.ItemChanged += itemChangedEventHandler14;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand6LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile16 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler15 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand6LowerLimitRowChanged);
					basicCalFile16.ItemChanged += itemChangedEventHandler15;
				}
				// RFBand0, AttBand7 pair. The handler names match the table names exactly, so
				// adding a table means adding a handler with the matching name and a matching
				// static field.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand7UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile17 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler16 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand7UpperLimitRowChanged);
					basicCalFile17.ItemChanged += itemChangedEventHandler16;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand7LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile18 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler17 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand7LowerLimitRowChanged);
					basicCalFile18.ItemChanged += itemChangedEventHandler17;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand8UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile19 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler18 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand8UpperLimitRowChanged);
					basicCalFile19.ItemChanged += itemChangedEventHandler18;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand8LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile20 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler19 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand8LowerLimitRowChanged);
					basicCalFile20.ItemChanged += itemChangedEventHandler19;
				}
				// RFBand0, AttBand9 pair is the last in this band. Twenty tables have been handled
				// for RFBand0 so far.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand9UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile21 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler20 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand9UpperLimitRowChanged);
					basicCalFile21.ItemChanged += itemChangedEventHandler20;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand9LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile22 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler21 = TrackingGeneratorLite.sm_TGCalDataOfRFBand0AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfRFBand0AttBand9LowerLimitRowChanged);
					basicCalFile22.ItemChanged += itemChangedEventHandler21;
				}
				// UWBand1 tables start here. This is the first of four bands, UWBand1 to UWBand4,
				// each with ten attenuator bands. Each band takes 20 subscriptions, which makes 80
				// for the four bands together.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand0UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile23 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler22 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand0UpperLimitRowChanged);
					basicCalFile23.ItemChanged += itemChangedEventHandler22;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand0LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile24 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler23 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand0LowerLimitRowChanged);
					basicCalFile24.ItemChanged += itemChangedEventHandler23;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand1UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile25 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler24 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand1UpperLimitRowChanged);
					basicCalFile25.ItemChanged += itemChangedEventHandler24;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand1LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile26 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler25 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand1LowerLimitRowChanged);
					basicCalFile26.ItemChanged += itemChangedEventHandler25;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand2UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile27 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler26 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand2UpperLimitRowChanged);
					basicCalFile27.ItemChanged += itemChangedEventHandler26;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand2LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile28 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler27 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand2LowerLimitRowChanged);
					basicCalFile28.ItemChanged += itemChangedEventHandler27;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand3UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile29 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler28 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand3UpperLimitRowChanged);
					basicCalFile29.ItemChanged += itemChangedEventHandler28;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand3LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile30 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler29 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand3LowerLimitRowChanged);
					basicCalFile30.ItemChanged += itemChangedEventHandler29;
				}
				// UWBand1, AttBand4 pair. A missing table in this band does not affect the other
				// pairs. Each lookup stands on its own, so partial tables are tolerated.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand4UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile31 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler30 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand4UpperLimitRowChanged);
					basicCalFile31.ItemChanged += itemChangedEventHandler30;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand4LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile32 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler31 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand4LowerLimitRowChanged);
					basicCalFile32.ItemChanged += itemChangedEventHandler31;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand5UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile33 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler32 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand5UpperLimitRowChanged);
					basicCalFile33.ItemChanged += itemChangedEventHandler32;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand5LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile34 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler33 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand5LowerLimitRowChanged);
					basicCalFile34.ItemChanged += itemChangedEventHandler33;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand6UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile35 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler34 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand6UpperLimitRowChanged);
					basicCalFile35.ItemChanged += itemChangedEventHandler34;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand6LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile36 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler35 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand6LowerLimitRowChanged);
					basicCalFile36.ItemChanged += itemChangedEventHandler35;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand7UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile37 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler36 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand7UpperLimitRowChanged);
					basicCalFile37.ItemChanged += itemChangedEventHandler36;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand7LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile38 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler37 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand7LowerLimitRowChanged);
					basicCalFile38.ItemChanged += itemChangedEventHandler37;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand8UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile39 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler38 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand8UpperLimitRowChanged);
					basicCalFile39.ItemChanged += itemChangedEventHandler38;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand8LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile40 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler39 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand8LowerLimitRowChanged);
					basicCalFile40.ItemChanged += itemChangedEventHandler39;
				}
				// UWBand1, AttBand9 pair closes this band.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand9UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile41 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler40 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand9UpperLimitRowChanged);
					basicCalFile41.ItemChanged += itemChangedEventHandler40;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand1AttBand9LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile42 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler41 = TrackingGeneratorLite.sm_TGCalDataOfUWBand1AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand1AttBand9LowerLimitRowChanged);
					basicCalFile42.ItemChanged += itemChangedEventHandler41;
				}
				// UWBand2 tables start here. They follow the same ten-pair layout as UWBand1.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand0UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile43 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler42 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand0UpperLimitRowChanged);
					basicCalFile43.ItemChanged += itemChangedEventHandler42;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand0LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile44 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler43 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand0LowerLimitRowChanged);
					basicCalFile44.ItemChanged += itemChangedEventHandler43;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand1UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile45 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler44 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand1UpperLimitRowChanged);
					basicCalFile45.ItemChanged += itemChangedEventHandler44;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand1LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile46 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler45 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand1LowerLimitRowChanged);
					basicCalFile46.ItemChanged += itemChangedEventHandler45;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand2UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile47 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler46 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand2UpperLimitRowChanged);
					basicCalFile47.ItemChanged += itemChangedEventHandler46;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand2LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile48 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler47 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand2LowerLimitRowChanged);
					basicCalFile48.ItemChanged += itemChangedEventHandler47;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand3UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile49 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler48 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand3UpperLimitRowChanged);
					basicCalFile49.ItemChanged += itemChangedEventHandler48;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand3LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile50 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler49 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand3LowerLimitRowChanged);
					basicCalFile50.ItemChanged += itemChangedEventHandler49;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand4UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile51 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler50 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand4UpperLimitRowChanged);
					basicCalFile51.ItemChanged += itemChangedEventHandler50;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand4LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile52 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler51 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand4LowerLimitRowChanged);
					basicCalFile52.ItemChanged += itemChangedEventHandler51;
				}
				// UWBand2, AttBand5 pair. The static field for each table is assigned only inside
				// its own null check, so the fields for missing tables keep whatever value they
				// had before.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand5UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile53 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler52 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand5UpperLimitRowChanged);
					basicCalFile53.ItemChanged += itemChangedEventHandler52;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand5LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile54 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler53 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand5LowerLimitRowChanged);
					basicCalFile54.ItemChanged += itemChangedEventHandler53;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand6UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile55 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler54 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand6UpperLimitRowChanged);
					basicCalFile55.ItemChanged += itemChangedEventHandler54;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand6LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile56 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler55 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand6LowerLimitRowChanged);
					basicCalFile56.ItemChanged += itemChangedEventHandler55;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand7UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile57 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler56 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand7UpperLimitRowChanged);
					basicCalFile57.ItemChanged += itemChangedEventHandler56;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand7LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile58 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler57 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand7LowerLimitRowChanged);
					basicCalFile58.ItemChanged += itemChangedEventHandler57;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand8UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile59 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler58 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand8UpperLimitRowChanged);
					basicCalFile59.ItemChanged += itemChangedEventHandler58;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand8LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile60 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler59 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand8LowerLimitRowChanged);
					basicCalFile60.ItemChanged += itemChangedEventHandler59;
				}
				// UWBand2, AttBand9 pair closes this band.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand9UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile61 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler60 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand9UpperLimitRowChanged);
					basicCalFile61.ItemChanged += itemChangedEventHandler60;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand2AttBand9LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile62 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler61 = TrackingGeneratorLite.sm_TGCalDataOfUWBand2AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand2AttBand9LowerLimitRowChanged);
					basicCalFile62.ItemChanged += itemChangedEventHandler61;
				}
				// UWBand3 tables start here. They follow the same ten-pair layout.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand0UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile63 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler62 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand0UpperLimitRowChanged);
					basicCalFile63.ItemChanged += itemChangedEventHandler62;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand0LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile64 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler63 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand0LowerLimitRowChanged);
					basicCalFile64.ItemChanged += itemChangedEventHandler63;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand1UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile65 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler64 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand1UpperLimitRowChanged);
					basicCalFile65.ItemChanged += itemChangedEventHandler64;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand1LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile66 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler65 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand1LowerLimitRowChanged);
					basicCalFile66.ItemChanged += itemChangedEventHandler65;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand2UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile67 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler66 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand2UpperLimitRowChanged);
					basicCalFile67.ItemChanged += itemChangedEventHandler66;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand2LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile68 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler67 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand2LowerLimitRowChanged);
					basicCalFile68.ItemChanged += itemChangedEventHandler67;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand3UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile69 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler68 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand3UpperLimitRowChanged);
					basicCalFile69.ItemChanged += itemChangedEventHandler68;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand3LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile70 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler69 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand3LowerLimitRowChanged);
					basicCalFile70.ItemChanged += itemChangedEventHandler69;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand4UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile71 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler70 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand4UpperLimitRowChanged);
					basicCalFile71.ItemChanged += itemChangedEventHandler70;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand4LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile72 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler71 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand4LowerLimitRowChanged);
					basicCalFile72.ItemChanged += itemChangedEventHandler71;
				}
				// UWBand3, AttBand5 pair. The Upper and Lower tables get separate handlers even
				// within one pair. A change in the Upper table does not call the Lower handler.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand5UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile73 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler72 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand5UpperLimitRowChanged);
					basicCalFile73.ItemChanged += itemChangedEventHandler72;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand5LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile74 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler73 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand5LowerLimitRowChanged);
					basicCalFile74.ItemChanged += itemChangedEventHandler73;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand6UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile75 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler74 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand6UpperLimitRowChanged);
					basicCalFile75.ItemChanged += itemChangedEventHandler74;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand6LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile76 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler75 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand6LowerLimitRowChanged);
					basicCalFile76.ItemChanged += itemChangedEventHandler75;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand7UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile77 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler76 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand7UpperLimitRowChanged);
					basicCalFile77.ItemChanged += itemChangedEventHandler76;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand7LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile78 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler77 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand7LowerLimitRowChanged);
					basicCalFile78.ItemChanged += itemChangedEventHandler77;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand8UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile79 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler78 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand8UpperLimitRowChanged);
					basicCalFile79.ItemChanged += itemChangedEventHandler78;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand8LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile80 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler79 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand8LowerLimitRowChanged);
					basicCalFile80.ItemChanged += itemChangedEventHandler79;
				}
				// UWBand3, AttBand9 pair closes this band.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand9UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile81 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler80 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand9UpperLimitRowChanged);
					basicCalFile81.ItemChanged += itemChangedEventHandler80;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand3AttBand9LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile82 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler81 = TrackingGeneratorLite.sm_TGCalDataOfUWBand3AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand3AttBand9LowerLimitRowChanged);
					basicCalFile82.ItemChanged += itemChangedEventHandler81;
				}
				// UWBand4 tables start here. This is the last of the limit groups, and it also
				// uses ten attenuator-band pairs.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand0UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile83 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler82 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand0UpperLimitRowChanged);
					basicCalFile83.ItemChanged += itemChangedEventHandler82;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand0LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile84 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler83 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand0LowerLimitRowChanged);
					basicCalFile84.ItemChanged += itemChangedEventHandler83;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand1UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile85 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler84 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand1UpperLimitRowChanged);
					basicCalFile85.ItemChanged += itemChangedEventHandler84;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand1LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile86 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler85 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand1LowerLimitRowChanged);
					basicCalFile86.ItemChanged += itemChangedEventHandler85;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand2UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile87 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler86 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand2UpperLimitRowChanged);
					basicCalFile87.ItemChanged += itemChangedEventHandler86;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand2LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile88 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler87 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand2LowerLimitRowChanged);
					basicCalFile88.ItemChanged += itemChangedEventHandler87;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand3UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile89 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler88 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand3UpperLimitRowChanged);
					basicCalFile89.ItemChanged += itemChangedEventHandler88;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand3LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile90 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler89 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand3LowerLimitRowChanged);
					basicCalFile90.ItemChanged += itemChangedEventHandler89;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand4UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile91 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler90 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand4UpperLimitRowChanged);
					basicCalFile91.ItemChanged += itemChangedEventHandler90;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand4LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile92 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler91 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand4LowerLimitRowChanged);
					basicCalFile92.ItemChanged += itemChangedEventHandler91;
				}
				// UWBand4, AttBand5 pair. With this band, all 100 limit tables have been requested
				// once, whether or not each one exists.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand5UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile93 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler92 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand5UpperLimitRowChanged);
					basicCalFile93.ItemChanged += itemChangedEventHandler92;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand5LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile94 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler93 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand5LowerLimitRowChanged);
					basicCalFile94.ItemChanged += itemChangedEventHandler93;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand6UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile95 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler94 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand6UpperLimitRowChanged);
					basicCalFile95.ItemChanged += itemChangedEventHandler94;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand6LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile96 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler95 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand6LowerLimitRowChanged);
					basicCalFile96.ItemChanged += itemChangedEventHandler95;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand7UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile97 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler96 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand7UpperLimitRowChanged);
					basicCalFile97.ItemChanged += itemChangedEventHandler96;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand7LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile98 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler97 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand7LowerLimitRowChanged);
					basicCalFile98.ItemChanged += itemChangedEventHandler97;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand8UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile99 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler98 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand8UpperLimitRowChanged);
					basicCalFile99.ItemChanged += itemChangedEventHandler98;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand8LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile100 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler99 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand8LowerLimitRowChanged);
					basicCalFile100.ItemChanged += itemChangedEventHandler99;
				}
				// UWBand4, AttBand9 pair is the last limit table. After it, 101 tables have been
				// requested: the attenuator breaks plus the 100 limits.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand9UpperLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile101 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler100 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand9UpperLimitRowChanged);
					basicCalFile101.ItemChanged += itemChangedEventHandler100;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGCalDataOfUWBand4AttBand9LowerLimit") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile102 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler101 = TrackingGeneratorLite.sm_TGCalDataOfUWBand4AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(this.TGCalDataOfUWBand4AttBand9LowerLimitRowChanged);
					basicCalFile102.ItemChanged += itemChangedEventHandler101;
				}
				// Three temperature-coefficient tables follow, one each for low, normal and high
				// temperature, each with its own handler. A change to one range does not trigger
				// the handlers of the other two.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGTemperatureCoefficientsOfLowTemperature") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile103 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler102 = TrackingGeneratorLite.sm_TGTemperatureCoefficientsOfLowTemperature = new BasicCalFile.ItemChangedEventHandler(this.TGTemperatureCoefficientsOfLowTemperatureRowChanged);
					basicCalFile103.ItemChanged += itemChangedEventHandler102;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGTemperatureCoefficientsOfNormalTemperature") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile104 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler103 = TrackingGeneratorLite.sm_TGTemperatureCoefficientsOfNormalTemperature = new BasicCalFile.ItemChangedEventHandler(this.TGTemperatureCoefficientsOfNormalTemperatureRowChanged);
					basicCalFile104.ItemChanged += itemChangedEventHandler103;
				}
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGTemperatureCoefficientsOfHighTemperature") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile105 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler104 = TrackingGeneratorLite.sm_TGTemperatureCoefficientsOfHighTemperature = new BasicCalFile.ItemChangedEventHandler(this.TGTemperatureCoefficientsOfHighTemperatureRowChanged);
					basicCalFile105.ItemChanged += itemChangedEventHandler104;
				}
				// This single coefficient table is separate from the three per-range tables above
				// and has its own handler and static field. Merging it with them would lose that
				// separate notification.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGTemperatureCoefficient") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile106 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler105 = TrackingGeneratorLite.sm_TGTemperatureCoefficient = new BasicCalFile.ItemChangedEventHandler(this.TGTemperatureCoefficientRowChanged);
					basicCalFile106.ItemChanged += itemChangedEventHandler105;
				}
				// The settle-time table is subscribed on the same once-per-process terms as the
				// tables above. Its changes reach only the first bound instance.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGSettleTime") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile107 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler106 = TrackingGeneratorLite.sm_TGSettleTime = new BasicCalFile.ItemChangedEventHandler(this.TGSettleTimeRowChanged);
					basicCalFile107.ItemChanged += itemChangedEventHandler106;
				}
				// The minimum-sweep-time table is the last one subscribed, the 107th table
				// requested in this block. Any table added later needs its own block here, inside
				// the guard, so it is also subscribed only once.
				basicCalFile = (AlignDataFactory.Instance.GetCalFile("TGMinSweepTime") as BasicCalFile);
				if (basicCalFile != null)
				{
					BasicCalFile basicCalFile108 = basicCalFile;
					BasicCalFile.ItemChangedEventHandler itemChangedEventHandler107 = TrackingGeneratorLite.sm_TGMinSweepTime = new BasicCalFile.ItemChangedEventHandler(this.TGMinSweepTimeRowChanged);
					basicCalFile108.ItemChanged += itemChangedEventHandler107;
				}
			}
		}
	}
}

/*
 * Copies background-calibration values from a shared cal file into the register model of an ADC.
 * For each value it picks one of four stored copies, based on the current gear and compensation
 * state. The cal file holds 114 items with four consecutive slots each. Slot 3 holds the default
 * and is also used at apparent gear 0; slots 2, 1 and 0 serve apparent gears 1, 2 and 3. Bind must
 * run before Init, which subscribes to the cal file's ItemChanged event so each edit to the active
 * slot is routed to the matching register fields; Shutdown unsubscribes. Any change of the
 * compensation state, and any gear change that moves the active slot, calls Synchronize, which
 * replays every active-slot value through the same handler and then asks the ADC object to
 * synchronize its registers.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.Interfaces19;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.HardwareManagerWrapper;
using HADS.Manzanita;
using HADS.CompensatorAttributeType;

namespace HADS
{
    /// <summary>
    /// Cal-file item n for slot s lives at index 4*n + s. Each plain accessor below uses the slot
    /// from ApparentOffset, and each ...Default accessor uses slot 3. Reads pass through
    /// Convert.ToUInt32, which rounds a fractional stored value rather than truncating it.
    /// </summary>
    [CompensatorType(CompensatorType.AdcCompensator, CompensatorImplementationType.HardwareCompensation)]
    public class ManzanitaBackgroundCalibrationCompensator : Compensator
    {
        /// <summary>
        /// Item 0 at the active slot. Example: with compensation on and gear 2, ApparentGear is 2
        /// and ApparentOffset is 1, so this reads index 1. With compensation off it reads index 3,
        /// the same entry as IntMaxGainDefault.
        /// </summary>
        public uint IntMaxGain { get { return Convert.ToUInt32(m_calFile[ApparentOffset()]); } set { m_calFile[ApparentOffset()] = value; } }
        /// <summary>
        /// This is always slot 3 of item 0, whatever the gear or compensation state. While
        /// compensation is off, or the gear is 0, it addresses the same entry as IntMaxGain.
        /// </summary>
        public uint IntMaxGainDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset()]); } set { m_calFile[DefaultOffset()] = value; } }
        /// <summary>
        /// The added constant is 4 times the CalFileIndex item number: +4 is item 1 (IntMaxOffset),
        /// and each following pair of accessors steps one item further.
        /// </summary>
        public uint IntMaxOffset { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 4]); } set { m_calFile[ApparentOffset() + 4] = value; } }
        public uint IntMaxOffsetDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 4]); } set { m_calFile[DefaultOffset() + 4] = value; } }
        public uint IntMaxFlash { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 8]); } set { m_calFile[ApparentOffset() + 8] = value; } }
        public uint IntMaxFlashDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 8]); } set { m_calFile[DefaultOffset() + 8] = value; } }
        public uint AddSubOffset { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 12]); } set { m_calFile[ApparentOffset() + 12] = value; } }
        public uint AddSubOffsetDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 12]); } set { m_calFile[DefaultOffset() + 12] = value; } }
        public uint AddSubFlashRadix { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 16]); } set { m_calFile[ApparentOffset() + 16] = value; } }
        public uint AddSubFlashRadixDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 16]); } set { m_calFile[DefaultOffset() + 16] = value; } }
        public uint AddSubFlashMismatch { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 20]); } set { m_calFile[ApparentOffset() + 20] = value; } }
        public uint AddSubFlashMismatchDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 20]); } set { m_calFile[DefaultOffset() + 20] = value; } }
        public uint AddSubGain { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 24]); } set { m_calFile[ApparentOffset() + 24] = value; } }
        public uint AddSubGainDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 24]); } set { m_calFile[DefaultOffset() + 24] = value; } }
        public uint MuOffset { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 28]); } set { m_calFile[ApparentOffset() + 28] = value; } }
        public uint MuOffsetDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 28]); } set { m_calFile[DefaultOffset() + 28] = value; } }
        public uint MuFlashRadix { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 32]); } set { m_calFile[ApparentOffset() + 32] = value; } }
        public uint MuFlashRadixDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 32]); } set { m_calFile[DefaultOffset() + 32] = value; } }
        public uint MuFlashMismatch { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 36]); } set { m_calFile[ApparentOffset() + 36] = value; } }
        public uint MuFlashMismatchDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 36]); } set { m_calFile[DefaultOffset() + 36] = value; } }
        public uint MuGain { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 40]); } set { m_calFile[ApparentOffset() + 40] = value; } }
        public uint MuGainDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 40]); } set { m_calFile[DefaultOffset() + 40] = value; } }
        public uint LatGainFine { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 44]); } set { m_calFile[ApparentOffset() + 44] = value; } }
        public uint LatGainFineDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 44]); } set { m_calFile[DefaultOffset() + 44] = value; } }
        public uint LatOffsetFine { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 48]); } set { m_calFile[ApparentOffset() + 48] = value; } }
        public uint LatOffsetFineDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 48]); } set { m_calFile[DefaultOffset() + 48] = value; } }
        public uint LatGainCoarse { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 52]); } set { m_calFile[ApparentOffset() + 52] = value; } }
        public uint LatGainCoarseDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 52]); } set { m_calFile[DefaultOffset() + 52] = value; } }
        public uint LatOffsetCoarse { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 56]); } set { m_calFile[ApparentOffset() + 56] = value; } }
        public uint LatOffsetCoarseDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 56]); } set { m_calFile[DefaultOffset() + 56] = value; } }
        /// <summary>
        /// +60 is item 15, the last single-valued item before the per-stage groups that start at
        /// item 16.
        /// </summary>
        public uint LatFlash { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 60]); } set { m_calFile[ApparentOffset() + 60] = value; } }
        public uint LatFlashDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 60]); } set { m_calFile[DefaultOffset() + 60] = value; } }
        /// <summary>
        /// Stage groups are addressed as item 16 + index, with index zero-based: stage 01 is index
        /// 0 and stage 10 is index 9. index is not range-checked here, so index 10 would reach item
        /// 26, AddSubStg01Radix, and a negative index would reach the previous group.
        /// </summary>
        public void SetIntMaxBEStg(int index, uint value) { m_calFile[ApparentOffset() + 4 * (16 + index)] = value; }
        public uint GetIntMaxBEStg(int index) { return Convert.ToUInt32(m_calFile[ApparentOffset() + 4 * (16 + index)]); }
        public void SetIntMaxBEStgDefault(int index, uint value) { m_calFile[DefaultOffset() + 4 * (16 + index)] = value; }
        public uint GetIntMaxBEStgDefault(int index) { return Convert.ToUInt32(m_calFile[DefaultOffset() + 4 * (16 + index)]); }
        /// <summary>
        /// Item 26 + index, with index 0 to 9 for AddSubStg01Radix to AddSubStg10Radix.
        /// </summary>
        public void SetAddSubStgRadix(int index, uint value) { m_calFile[ApparentOffset() + 4 * (26 + index)] = value; }
        public uint GetAddSubStgRadix(int index) { return Convert.ToUInt32(m_calFile[ApparentOffset() + 4 * (26 + index)]); }
        public void SetAddSubStgRadixDefault(int index, uint value) { m_calFile[DefaultOffset() + 4 * (26 + index)] = value; }
        public uint GetAddSubStgRadixDefault(int index) { return Convert.ToUInt32(m_calFile[DefaultOffset() + 4 * (26 + index)]); }
        /// <summary>
        /// Item 36 + index, with index 0 to 9 for MuBEStg01Radix to MuBEStg10Radix.
        /// </summary>
        public void SetMuBEStgRadix(int index, uint value) { m_calFile[ApparentOffset() + 4 * (36 + index)] = value; }
        public uint GetMuBEStgRadix(int index) { return Convert.ToUInt32(m_calFile[ApparentOffset() + 4 * (36 + index)]); }
        public void SetMuBEStgRadixDefault(int index, uint value) { m_calFile[DefaultOffset() + 4 * (36 + index)] = value; }
        public uint GetMuBEStgRadixDefault(int index) { return Convert.ToUInt32(m_calFile[DefaultOffset() + 4 * (36 + index)]); }
        /// <summary>
        /// Item 46 + index, so index 9 is item 55, LatBEStg10Radix, the last stage entry before
        /// SeedLFSR.
        /// </summary>
        public void SetLatBEStgRadix(int index, uint value) { m_calFile[ApparentOffset() + 4 * (46 + index)] = value; }
        public uint GetLatBEStgRadix(int index) { return Convert.ToUInt32(m_calFile[ApparentOffset() + 4 * (46 + index)]); }
        public void SetLatBEStgRadixDefault(int index, uint value) { m_calFile[DefaultOffset() + 4 * (46 + index)] = value; }
        public uint GetLatBEStgRadixDefault(int index) { return Convert.ToUInt32(m_calFile[DefaultOffset() + 4 * (46 + index)]); }
        /// <summary>
        /// 224 is 4 * 56, item SeedLFSR. The handler has no register write for this item, so
        /// changing it only changes the cal file.
        /// </summary>
        public uint SeedLFSR { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 224]); } set { m_calFile[ApparentOffset() + 224] = value; } }
        public uint SeedLFSRDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 224]); } set { m_calFile[DefaultOffset() + 224] = value; } }
        /// <summary>
        /// Items 57 to 61 are flags of the LFSR control register. The handler casts the stored
        /// number to Enable before assigning it.
        /// </summary>
        public uint DitherFlipEn  { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 228]); } set { m_calFile[ApparentOffset() + 228] = value; } }
        public uint DitherFlipEnDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 228]); } set { m_calFile[DefaultOffset() + 228] = value; } }
        public uint ChopFlipEn { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 232]); } set { m_calFile[ApparentOffset() + 232] = value; } }
        public uint ChopFlipEnDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 232]); } set { m_calFile[DefaultOffset() + 232] = value; } }
        public uint FlashPermuteFlipEn { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 236]); } set { m_calFile[ApparentOffset() + 236] = value; } }
        public uint FlashPermuteFlipEnDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 236]); } set { m_calFile[DefaultOffset() + 236] = value; } }
        public uint FlashThreshDithFlipEn { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 240]); } set { m_calFile[ApparentOffset() + 240] = value; } }
        public uint FlashThreshDithFlipEnDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 240]); } set { m_calFile[DefaultOffset() + 240] = value; } }
        public uint CmosThreshDithFlipEn { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 244]); } set { m_calFile[ApparentOffset() + 244] = value; } }
        public uint CmosThreshDithFlipEnDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 244]); } set { m_calFile[DefaultOffset() + 244] = value; } }
        /// <summary>
        /// Items 62 to 64 (offsets 248, 252, 256) are written to every element of the matching
        /// calibration-controller array.
        /// </summary>
        public uint GainEn { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 248]); } set { m_calFile[ApparentOffset() + 248] = value; } }
        public uint GainEnDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 248]); } set { m_calFile[DefaultOffset() + 248] = value; } }
        public uint OffsetEn { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 252]); } set { m_calFile[ApparentOffset() + 252] = value; } }
        public uint OffsetEnDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 252]); } set { m_calFile[DefaultOffset() + 252] = value; } }
        public uint FlashRadixEn { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 256]); } set { m_calFile[ApparentOffset() + 256] = value; } }
        public uint FlashRadixEnDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 256]); } set { m_calFile[DefaultOffset() + 256] = value; } }
        /// <summary>
        /// Item 65 + index, with index 0 to 14 for FlashMismatchEn0 to FlashMismatchEn14.
        /// </summary>
        public void SetFlashMismatchEn(int index, uint value) { m_calFile[ApparentOffset() + 4 * (65 + index)] = value; }
        public uint GetFlashMismatchEn(int index) { return Convert.ToUInt32(m_calFile[ApparentOffset() + 4 * (65 + index)]); }
        public void SetFlashMismatchEnDefault(int index, uint value) { m_calFile[DefaultOffset() + 4 * (65 + index)] = value; }
        public uint GetFlashMismatchEnDefault(int index) { return Convert.ToUInt32(m_calFile[DefaultOffset() + 4 * (65 + index)]); }
        /// <summary>
        /// Item 80 + index, with index 0 to 9 for CmosRadixEn0 to CmosRadixEn9.
        /// </summary>
        public void SetCmosRadixEn(int index, uint value) { m_calFile[ApparentOffset() + 4 * (80 + index)] = value; }
        public uint GetCmosRadixEn(int index) { return Convert.ToUInt32(m_calFile[ApparentOffset() + 4 * (80 + index)]); }
        public void SetCmosRadixEnDefault(int index, uint value) { m_calFile[DefaultOffset() + 4 * (80 + index)] = value; }
        public uint GetCmosRadixEnDefault(int index) { return Convert.ToUInt32(m_calFile[DefaultOffset() + 4 * (80 + index)]); }
        /// <summary>
        /// 360 is 4 * 90. Items 90 to 93 are single fields of the disturbance-generation register.
        /// </summary>
        public uint DitherEnable { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 360]); } set { m_calFile[ApparentOffset() + 360] = value; } }
        public uint DitherEnableDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 360]); } set { m_calFile[DefaultOffset() + 360] = value; } }
        public uint ChopEnable { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 364]); } set { m_calFile[ApparentOffset() + 364] = value; } }
        public uint ChopEnableDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 364]); } set { m_calFile[DefaultOffset() + 364] = value; } }
        public uint FlashPermuteEn { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 368]); } set { m_calFile[ApparentOffset() + 368] = value; } }
        public uint FlashPermuteEnDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 368]); } set { m_calFile[DefaultOffset() + 368] = value; } }
        public uint FlashThreshDitherEn { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 372]); } set { m_calFile[ApparentOffset() + 372] = value; } }
        public uint FlashThreshDitherEnDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 372]); } set { m_calFile[DefaultOffset() + 372] = value; } }
        /// <summary>
        /// Item 94 + index, with index 0 to 14 for CmosThreshDitherEn0 to CmosThreshDitherEn14.
        /// </summary>
        public void SetCmosThreshDitherEn(int index, uint value) { m_calFile[ApparentOffset() + 4 * (94 + index)] = value; }
        public uint GetCmosThreshDitherEn(int index) { return Convert.ToUInt32(m_calFile[ApparentOffset() + 4 * (94 + index)]); }
        public void SetCmosThreshDitherEnDefault(int index, uint value) { m_calFile[DefaultOffset() + 4 * (94 + index)] = value; }
        public uint GetCmosThreshDitherEnDefault(int index) { return Convert.ToUInt32(m_calFile[DefaultOffset() + 4 * (94 + index)]); }
        /// <summary>
        /// 436 is 4 * 109, item DitherPDF, which is also written to the disturbance-generation
        /// register.
        /// </summary>
        public uint DitherPDF { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 436]); } set { m_calFile[ApparentOffset() + 436] = value; } }
        public uint DitherPDFDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 436]); } set { m_calFile[DefaultOffset() + 436] = value; } }
        /// <summary>
        /// 440 is 4 * 110. It is the only item that goes to the front-end register.
        /// </summary>
        public uint DdacFullScaleAdj { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 440]); } set { m_calFile[ApparentOffset() + 440] = value; } }
        public uint DdacFullScaleAdjDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 440]); } set { m_calFile[DefaultOffset() + 440] = value; } }
        /// <summary>
        /// 444 is 4 * 111. The handler writes it to every radix-converter element.
        /// </summary>
        public uint GainScale { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 444]); } set { m_calFile[ApparentOffset() + 444] = value; } }
        public uint GainScaleDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 444]); } set { m_calFile[DefaultOffset() + 444] = value; } }
        /// <summary>
        /// Unlike the other accessors, this one keeps the stored number as a double. The handler
        /// writes e.Value unconverted into DitherMultCoeff.FloatValue, so a fractional coefficient
        /// reaches the register intact instead of being rounded.
        /// </summary>
        public double DitherMultCoef { get { return m_calFile[ApparentOffset() + 448]; } set { m_calFile[ApparentOffset() + 448] = value; } }
        public double DitherMultCoefDefault { get { return m_calFile[DefaultOffset() + 448]; } set { m_calFile[DefaultOffset() + 448] = value; } }
        /// <summary>
        /// 452 is 4 * 113, the last item; CalFileEnd (114) follows it.
        /// </summary>
        public uint RadixPRNGCtrl { get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 452]); } set { m_calFile[ApparentOffset() + 452] = value; } }
        public uint RadixPRNGCtrlDefault { get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 452]); } set { m_calFile[DefaultOffset() + 452] = value; } }
        /// <summary>
        /// The setter compares the apparent gear before and after storing, not the raw gear, so
        /// only a change of the active slot triggers a full Synchronize. Example: with compensation
        /// on, going from gear 4 to gear 5 keeps ApparentGear at 3 and writes nothing. With
        /// compensation off, no gear change resynchronizes, because ApparentGear stays 0 either
        /// way.
        /// </summary>
        public ManzanitaGear Gear { get { return m_gear; } set { int oldApparentGear = ApparentGear(); m_gear = value; int newApparentGear = ApparentGear(); if (newApparentGear != oldApparentGear) { Synchronize(); } } }
        /// <summary>
        /// Setting the same value does nothing. Any real change resynchronizes, even when the
        /// active slot stays the same, as at gear 0 where both states use slot 3. The field is
        /// stored before Synchronize runs, so ApparentOffset already reflects the new state during
        /// the replay.
        /// </summary>
        public override bool CompensationState { get { return m_CompensationState; } set { if (m_CompensationState != value) { m_CompensationState = value; Synchronize(); } } }
        
        /// <summary>
        /// Binding must happen before Init and before any accessor is used, since all of them index
        /// m_calFile. The 'as' cast leaves m_manzanita null when the returned object is not a
        /// ManzanitaAdc, and Synchronize checks for that. The cal file uses a direct cast, which
        /// throws InvalidCastException if the object is not a BasicCalFile.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
			m_manzanita = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
            m_calFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcBackgroundCalibration");
        }

        /// <summary>
        /// Subscribing makes later writes to the cal file reach the register model. Current values
        /// are not pushed here; that only happens through Synchronize. Each call adds another
        /// subscription, so a second Init would make every change run the handler twice.
        /// </summary>
        public override void Init()
        {
            m_calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ManzanitaBackgroundCalibrationItemChanged);
        }

        /// <summary>
        /// The cal file outlives this object, so the handler is taken off it again.
        /// </summary>
        public override void Shutdown()
        {
            // This covers the case where Bind never ran or found no cal file, so the removal below
            // is not attempted on a null reference.
            if (m_calFile != null)
            {
                // A freshly created delegate still removes the subscription made in Init, because
                // delegate equality compares the target object and method, not the delegate
                // instance.
                m_calFile.ItemChanged -= new BasicCalFile.ItemChangedEventHandler(ManzanitaBackgroundCalibrationItemChanged);
            }
        }
		
		/// <summary>
		/// All 114 items at the active slot are replayed through the same handler used for cal-file
		/// events, then SynchronizeRegisters is called once at the end. With no ADC bound, the
		/// method does nothing and the register model keeps whatever it held. It is public, so
		/// callers can also force a full refresh without changing gear or state.
		/// </summary>
		public void Synchronize()
        {
			if (m_manzanita != null)
			{
				// The offset is read once so every item uses one slot. The handler computes
				// ApparentOffset again and gets the same value, because nothing in the loop
				// changes the gear or compensation state, so its slot check always passes here.
				int offset = ApparentOffset();
				// CalFileEnd is the item count, so i runs over items 0 to 113, including SeedLFSR,
				// which the handler then ignores.
				for (int i = 0; i < (int)CalFileIndex.CalFileEnd; i++)
				{
					// Example: at gear 1 with compensation on (offset 2), item 7, MuOffset,
					// becomes index 30, and the handler splits it back into item 7 and slot 2.
					int index = i * 4 + offset;
					ManzanitaBackgroundCalibrationItemChanged(this, new CalFileChangedEventArgs(index, m_calFile[index]));
				}
				// This is called after every register field has been assigned, and only once per
				// Synchronize. Individual cal-file events through the handler do not call it.
				m_manzanita.SynchronizeRegisters();
			}
        }
		
        /// <summary>
        /// Cal-file item numbers. Each is multiplied by 4 and added to a slot 0 to 3 to form a
        /// cal-file index. The accessors above hard-code 4 times these numbers, so renumbering or
        /// inserting an item means changing those offsets and the handler cases together.
        /// </summary>
        enum CalFileIndex
        {
            /// <summary>
            /// Items 0 to 15 each map to one field that is repeated in every element of the A
            /// register array.
            /// </summary>
            IntMaxGain = 0,
            IntMaxOffset = 1,
            IntMaxFlash = 2,
            AddSubOffset = 3,
            AddSubFlashRadix = 4,
            AddSubFlashMismatch = 5,
            AddSubGain = 6,
            MuOffset = 7,
            MuFlashRadix = 8,
            MuFlashMismatch = 9,
            MuGain = 10,
            LatGainFine = 11,
            LatOffsetFine = 12,
            LatGainCoarse = 13,
            LatOffsetCoarse = 14,
            LatFlash = 15,
            /// <summary>
            /// Ten stage entries per group. The handler subtracts the group's first member to get a
            /// stage index from 0 to 9.
            /// </summary>
            IntMaxBEStg01 = 16,
            IntMaxBEStg02 = 17,
            IntMaxBEStg03 = 18,
            IntMaxBEStg04 = 19,
            IntMaxBEStg05 = 20,
            IntMaxBEStg06 = 21,
            IntMaxBEStg07 = 22,
            IntMaxBEStg08 = 23,
            IntMaxBEStg09 = 24,
            IntMaxBEStg10 = 25,
            AddSubStg01Radix = 26,
            AddSubStg02Radix = 27,
            AddSubStg03Radix = 28,
            AddSubStg04Radix = 29,
            AddSubStg05Radix = 30,
            AddSubStg06Radix = 31,
            AddSubStg07Radix = 32,
            AddSubStg08Radix = 33,
            AddSubStg09Radix = 34,
            AddSubStg10Radix = 35,
            MuBEStg01Radix = 36,
            MuBEStg02Radix = 37,
            MuBEStg03Radix = 38,
            MuBEStg04Radix = 39,
            MuBEStg05Radix = 40,
            MuBEStg06Radix = 41,
            MuBEStg07Radix = 42,
            MuBEStg08Radix = 43,
            MuBEStg09Radix = 44,
            MuBEStg10Radix = 45,
            LatBEStg01Radix = 46,
            LatBEStg02Radix = 47,
            LatBEStg03Radix = 48,
            LatBEStg04Radix = 49,
            LatBEStg05Radix = 50,
            LatBEStg06Radix = 51,
            LatBEStg07Radix = 52,
            LatBEStg08Radix = 53,
            LatBEStg09Radix = 54,
            LatBEStg10Radix = 55,
            /// <summary>
            /// SeedLFSR has a slot and accessors but falls into the handler's default case, so no
            /// register receives it.
            /// </summary>
            SeedLFSR = 56,
            DitherFlipEn = 57,
            ChopFlipEn = 58,
            FlashPermuteFlipEn = 59,
            FlashThreshDithFlipEn = 60,
            CmosThreshDithFlipEn = 61,
            GainEn = 62,
            OffsetEn = 63,
            FlashRadixEn = 64,
            /// <summary>
            /// Fifteen entries, 65 to 79. Subtracting FlashMismatchEn0 gives stage index 0 to 14.
            /// </summary>
            FlashMismatchEn0 = 65,
            FlashMismatchEn1 = 66,
            FlashMismatchEn2 = 67,
            FlashMismatchEn3 = 68,
            FlashMismatchEn4 = 69,
            FlashMismatchEn5 = 70,
            FlashMismatchEn6 = 71,
            FlashMismatchEn7 = 72,
            FlashMismatchEn8 = 73,
            FlashMismatchEn9 = 74,
            FlashMismatchEn10 = 75,
            FlashMismatchEn11 = 76,
            FlashMismatchEn12 = 77,
            FlashMismatchEn13 = 78,
            FlashMismatchEn14 = 79,
            CmosRadixEn0 = 80,
            CmosRadixEn1 = 81,
            CmosRadixEn2 = 82,
            CmosRadixEn3 = 83,
            CmosRadixEn4 = 84,
            CmosRadixEn5 = 85,
            CmosRadixEn6 = 86,
            CmosRadixEn7 = 87,
            CmosRadixEn8 = 88,
            CmosRadixEn9 = 89,
            DitherEnable = 90,
            ChopEnable = 91,
            FlashPermuteEn = 92,
            FlashThreshDitherEn = 93,
            /// <summary>
            /// Fifteen entries, 94 to 108, written into one array of the disturbance-generation
            /// register.
            /// </summary>
            CmosThreshDitherEn0 = 94,
            CmosThreshDitherEn1 = 95,
            CmosThreshDitherEn2 = 96,
            CmosThreshDitherEn3 = 97,
            CmosThreshDitherEn4 = 98,
            CmosThreshDitherEn5 = 99,
            CmosThreshDitherEn6 = 100,
            CmosThreshDitherEn7 = 101,
            CmosThreshDitherEn8 = 102,
            CmosThreshDitherEn9 = 103,
            CmosThreshDitherEn10 = 104,
            CmosThreshDitherEn11 = 105,
            CmosThreshDitherEn12 = 106,
            CmosThreshDitherEn13 = 107,
            CmosThreshDitherEn14 = 108,
            DitherPDF = 109,
            DdacFullScaleAdj = 110,
            GainScale = 111,
            /// <summary>
            /// This is the only item treated as floating point end to end.
            /// </summary>
            DitherMultCoef = 112,
            RadixPRNGCtrl = 113,
            /// <summary>
            /// CalFileEnd is not an item: it is the count used as the Synchronize loop bound, and
            /// an index of 4 * 114 or above decodes to no case.
            /// </summary>
            CalFileEnd = 114
        }

        /// <summary>
        /// The handler decodes a cal-file index into an item and a slot. Only when the slot is the
        /// active one does it write the value into the register field or fields for that item.
        /// Edits to inactive gear slots change the cal file only, as do edits to the default slot
        /// while compensation is on with a nonzero gear. Such edits reach the registers later, when
        /// the slot becomes active and Synchronize replays it.
        /// </summary>
        private void ManzanitaBackgroundCalibrationItemChanged(object sender, CalFileChangedEventArgs e)
        {
            // The value is converted once for all cases; every case except DitherMultCoef uses it,
            // and a fractional value is rounded to an integer.
            uint value = Convert.ToUInt32(e.Value);
            int stageIndex = 0;
            // Integer division recovers the item number. Example: index 29 gives item 7, MuOffset.
            int index = e.Index / 4;
            // This is the remainder, i.e. the slot 0 to 3. For index 29 it is 29 - 28 = 1.
            int partIndex = e.Index - index * 4;
            int offset = ApparentOffset();
            // Slot 1 matches only when ApparentGear is 2. With compensation off only slot 3
            // matches, so edits to gear slots 0 to 2 are skipped.
            if (partIndex == offset)
            {
                switch (index)
                {
                    // The same value goes into every element of the A register array. An empty
                    // array simply receives nothing.
                    case (int)CalFileIndex.IntMaxGain : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].IntMaxGain.Value = value; } return;
                    case (int)CalFileIndex.IntMaxOffset : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].IntMaxOffset.Value = value; } return;
                    case (int)CalFileIndex.IntMaxFlash : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].IntMaxFlash.Value = value; } return;
                    case (int)CalFileIndex.AddSubOffset : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].AddSubOffset.Value = value; } return;
                    case (int)CalFileIndex.AddSubFlashRadix : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].AddSubFlashRadix.Value = value; } return;
                    case (int)CalFileIndex.AddSubFlashMismatch : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].AddSubFlashMismatch.Value = value; } return;
                    case (int)CalFileIndex.AddSubGain : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].AddSubGain.Value = value; } return;
                    case (int)CalFileIndex.MuOffset : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].MuOffset.Value = value; } return;
                    case (int)CalFileIndex.MuFlashRadix : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].MuFlashRadix.Value = value; } return;
                    case (int)CalFileIndex.MuFlashMismatch : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].MuFlashMismatch.Value = value; } return;
                    case (int)CalFileIndex.MuGain : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].MuGain.Value = value; } return;
                    case (int)CalFileIndex.LatGainFine : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].LatGainFine.Value = value; } return;
                    case (int)CalFileIndex.LatOffsetFine : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].LatOffsetFine.Value = value; } return;
                    case (int)CalFileIndex.LatGainCoarse : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].LatGainCoarse.Value = value; } return;
                    case (int)CalFileIndex.LatOffsetCoarse : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].LatOffsetCoarse.Value = value; } return;
                    case (int)CalFileIndex.LatFlash : { for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationARegisterArr.Items[i].LatFlash.Value = value; } return;
                    case (int)CalFileIndex.IntMaxBEStg01:
                    case (int)CalFileIndex.IntMaxBEStg02:
                    case (int)CalFileIndex.IntMaxBEStg03:
                    case (int)CalFileIndex.IntMaxBEStg04:
                    case (int)CalFileIndex.IntMaxBEStg05:
                    case (int)CalFileIndex.IntMaxBEStg06:
                    case (int)CalFileIndex.IntMaxBEStg07:
                    case (int)CalFileIndex.IntMaxBEStg08:
                    case (int)CalFileIndex.IntMaxBEStg09:
                    // stageIndex picks the element inside each B register's per-stage array. For
                    // example, item 23, IntMaxBEStg08, gives stageIndex 7, written in every B
                    // register element.
                    case (int)CalFileIndex.IntMaxBEStg10: { stageIndex = index - (int)CalFileIndex.IntMaxBEStg01; for (int i = 0; i < m_manzanita.BackgroundCalibrationBRegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationBRegisterArr.Items[i].IntMaxBEStg.Items[stageIndex].Value = value; } return;
                    case (int)CalFileIndex.AddSubStg01Radix:
                    case (int)CalFileIndex.AddSubStg02Radix:
                    case (int)CalFileIndex.AddSubStg03Radix:
                    case (int)CalFileIndex.AddSubStg04Radix:
                    case (int)CalFileIndex.AddSubStg05Radix:
                    case (int)CalFileIndex.AddSubStg06Radix:
                    case (int)CalFileIndex.AddSubStg07Radix:
                    case (int)CalFileIndex.AddSubStg08Radix:
                    case (int)CalFileIndex.AddSubStg09Radix:
                    // The same pattern as the IntMaxBEStg group, starting from item 26. Item 30,
                    // AddSubStg05Radix, gives stageIndex 4.
                    case (int)CalFileIndex.AddSubStg10Radix: { stageIndex = index - (int)CalFileIndex.AddSubStg01Radix; for (int i = 0; i < m_manzanita.BackgroundCalibrationBRegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationBRegisterArr.Items[i].AddSubStgRadix.Items[stageIndex].Value = value; } return;
                    case (int)CalFileIndex.MuBEStg01Radix:
                    case (int)CalFileIndex.MuBEStg02Radix:
                    case (int)CalFileIndex.MuBEStg03Radix:
                    case (int)CalFileIndex.MuBEStg04Radix:
                    case (int)CalFileIndex.MuBEStg05Radix:
                    case (int)CalFileIndex.MuBEStg06Radix:
                    case (int)CalFileIndex.MuBEStg07Radix:
                    case (int)CalFileIndex.MuBEStg08Radix:
                    case (int)CalFileIndex.MuBEStg09Radix:
                    case (int)CalFileIndex.MuBEStg10Radix: { stageIndex = index - (int)CalFileIndex.MuBEStg01Radix; for (int i = 0; i < m_manzanita.BackgroundCalibrationBRegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationBRegisterArr.Items[i].MuBEStgRadix.Items[stageIndex].Value = value; } return;
                    case (int)CalFileIndex.LatBEStg01Radix:
                    case (int)CalFileIndex.LatBEStg02Radix:
                    case (int)CalFileIndex.LatBEStg03Radix:
                    case (int)CalFileIndex.LatBEStg04Radix:
                    case (int)CalFileIndex.LatBEStg05Radix:
                    case (int)CalFileIndex.LatBEStg06Radix:
                    case (int)CalFileIndex.LatBEStg07Radix:
                    case (int)CalFileIndex.LatBEStg08Radix:
                    case (int)CalFileIndex.LatBEStg09Radix:
                    case (int)CalFileIndex.LatBEStg10Radix: { stageIndex = index - (int)CalFileIndex.LatBEStg01Radix; for (int i = 0; i < m_manzanita.BackgroundCalibrationBRegisterArr.Items.Length; i++) m_manzanita.BackgroundCalibrationBRegisterArr.Items[i].LatBEStgRadix.Items[stageIndex].Value = value; } return;
                    // The number is cast directly to the Enable enum, so the stored integer
                    // becomes the enum value as is.
                    case (int)CalFileIndex.DitherFlipEn : { m_manzanita.LFSRControlRegister.DitherFlipEn.Assert = (Enable)value; } return;
                    case (int)CalFileIndex.ChopFlipEn : { m_manzanita.LFSRControlRegister.ChopFlipEn.Assert = (Enable)(value); } return;
                    case (int)CalFileIndex.FlashPermuteFlipEn : { m_manzanita.LFSRControlRegister.FlashPermuteFlipEn.Assert = (Enable)value; } return;
                    case (int)CalFileIndex.FlashThreshDithFlipEn : { m_manzanita.LFSRControlRegister.FlashThreshDithFlipEn.Assert = (Enable)value; } return;
                    // This flag is an array in the LFSR control register, and the one cal-file
                    // value is assigned to all of its elements.
                    case (int)CalFileIndex.CmosThreshDithFlipEn: { for (int i = 0; i < m_manzanita.LFSRControlRegister.CmosThreshDithFlipEn.Items.Length; i++) m_manzanita.LFSRControlRegister.CmosThreshDithFlipEn.Items[i].Assert = (Enable)value; } return;
                    // The calibration-controller enables are arrays, and a single cal-file value
                    // fills every element.
                    case (int)CalFileIndex.GainEn : { for (int i = 0; i < m_manzanita.CalibrationControllerRegister.GainEn.Items.Length; i++) m_manzanita.CalibrationControllerRegister.GainEn.Items[i].Value = value; } return;
                    case (int)CalFileIndex.OffsetEn : { for (int i = 0; i < m_manzanita.CalibrationControllerRegister.OffsetEn.Items.Length; i++) m_manzanita.CalibrationControllerRegister.OffsetEn.Items[i].Value = value; } return;
                    case (int)CalFileIndex.FlashRadixEn : { for (int i = 0; i < m_manzanita.CalibrationControllerRegister.FlashRadixEn.Items.Length; i++) m_manzanita.CalibrationControllerRegister.FlashRadixEn.Items[i].Value = value; } return;
                    case (int)CalFileIndex.FlashMismatchEn0:
                    case (int)CalFileIndex.FlashMismatchEn1:
                    case (int)CalFileIndex.FlashMismatchEn2:
                    case (int)CalFileIndex.FlashMismatchEn3:
                    case (int)CalFileIndex.FlashMismatchEn4:
                    case (int)CalFileIndex.FlashMismatchEn5:
                    case (int)CalFileIndex.FlashMismatchEn6:
                    case (int)CalFileIndex.FlashMismatchEn7:
                    case (int)CalFileIndex.FlashMismatchEn8:
                    case (int)CalFileIndex.FlashMismatchEn9:
                    case (int)CalFileIndex.FlashMismatchEn10:
                    case (int)CalFileIndex.FlashMismatchEn11:
                    case (int)CalFileIndex.FlashMismatchEn12:
                    case (int)CalFileIndex.FlashMismatchEn13:
                    // The target is nested: every outer element receives the value at the same
                    // stageIndex. Item 70, FlashMismatchEn5, writes Items[i].Items[5] for each i.
                    case (int)CalFileIndex.FlashMismatchEn14: { stageIndex = index - (int)CalFileIndex.FlashMismatchEn0; for (int i = 0; i < m_manzanita.CalibrationControllerRegister.FlashMismatchEn.Items.Length; i++) m_manzanita.CalibrationControllerRegister.FlashMismatchEn.Items[i].Items[stageIndex].Value = value; } return;
                    case (int)CalFileIndex.CmosRadixEn0:
                    case (int)CalFileIndex.CmosRadixEn1:
                    case (int)CalFileIndex.CmosRadixEn2:
                    case (int)CalFileIndex.CmosRadixEn3:
                    case (int)CalFileIndex.CmosRadixEn4:
                    case (int)CalFileIndex.CmosRadixEn5:
                    case (int)CalFileIndex.CmosRadixEn6:
                    case (int)CalFileIndex.CmosRadixEn7:
                    case (int)CalFileIndex.CmosRadixEn8:
                    // Same nested write as the flash-mismatch group, with stageIndex 0 to 9 taken
                    // from CmosRadixEn0.
                    case (int)CalFileIndex.CmosRadixEn9: { stageIndex = index - (int)CalFileIndex.CmosRadixEn0; for (int i = 0; i < m_manzanita.CalibrationControllerRegister.CmosRadixEn.Items.Length; i++) m_manzanita.CalibrationControllerRegister.CmosRadixEn.Items[i].Items[stageIndex].Value = value; } return;
                    // Items 90 to 93 are single fields, so there is no loop.
                    case (int)CalFileIndex.DitherEnable : { m_manzanita.DisturbanceGenerationRegister.DitherEnable.Value = value; } return;
                    case (int)CalFileIndex.ChopEnable : { m_manzanita.DisturbanceGenerationRegister.ChopEnable.Value = value; } return;
                    case (int)CalFileIndex.FlashPermuteEn : { m_manzanita.DisturbanceGenerationRegister.FlashPermuteEn.Value = value; } return;
                    case (int)CalFileIndex.FlashThreshDitherEn : { m_manzanita.DisturbanceGenerationRegister.FlashThreshDitherEn.Value = value; } return;
                    case (int)CalFileIndex.CmosThreshDitherEn0:
                    case (int)CalFileIndex.CmosThreshDitherEn1:
                    case (int)CalFileIndex.CmosThreshDitherEn2:
                    case (int)CalFileIndex.CmosThreshDitherEn3:
                    case (int)CalFileIndex.CmosThreshDitherEn4:
                    case (int)CalFileIndex.CmosThreshDitherEn5:
                    case (int)CalFileIndex.CmosThreshDitherEn6:
                    case (int)CalFileIndex.CmosThreshDitherEn7:
                    case (int)CalFileIndex.CmosThreshDitherEn8:
                    case (int)CalFileIndex.CmosThreshDitherEn9:
                    case (int)CalFileIndex.CmosThreshDitherEn10:
                    case (int)CalFileIndex.CmosThreshDitherEn11:
                    case (int)CalFileIndex.CmosThreshDitherEn12:
                    case (int)CalFileIndex.CmosThreshDitherEn13:
                    // Unlike the neighbouring stage groups, this target is a single array, so
                    // exactly one element is written. Item 100 writes element 6.
                    case (int)CalFileIndex.CmosThreshDitherEn14: { stageIndex = index - (int)CalFileIndex.CmosThreshDitherEn0; m_manzanita.DisturbanceGenerationRegister.CmosThreshDitherEn.Items[stageIndex].Value = value; } return;
                    case (int)CalFileIndex.DitherPDF: { m_manzanita.DisturbanceGenerationRegister.DitherPDF.Value = value; } return;
                    case (int)CalFileIndex.DdacFullScaleAdj : { m_manzanita.FrontEndRegister.DdacFullScaleAdj.Value = value; return; }
                    case (int)CalFileIndex.GainScale : { for (int i = 0; i < m_manzanita.RadixConverterControlRegisterArr.Items.Length; i++) m_manzanita.RadixConverterControlRegisterArr.Items[i].GainScale.Value = value; } return;
                    // e.Value is assigned unconverted here, bypassing the rounded uint used by
                    // every other case, so the coefficient keeps its fraction.
                    case (int)CalFileIndex.DitherMultCoef : { for (int i = 0; i < m_manzanita.RadixConverterControlRegisterArr.Items.Length; i++) m_manzanita.RadixConverterControlRegisterArr.Items[i].DitherMultCoeff.FloatValue = e.Value; } return;
                    case (int)CalFileIndex.RadixPRNGCtrl : { for (int i = 0; i < m_manzanita.RadixConverterControlRegisterArr.Items.Length; i++) m_manzanita.RadixConverterControlRegisterArr.Items[i].RadixPRNGCtrl.Value = value; } return;
                    // SeedLFSR and any item number outside the listed cases return without
                    // touching a register.
                    case (int)CalFileIndex.SeedLFSR:
                    default: return;
                }
            }
        }

        /// <summary>
        /// This is 0 while compensation is off; otherwise it is the gear capped at 3. Example: gear
        /// 5 with compensation on gives 3, gear 2 gives 2, and any gear with compensation off gives
        /// 0.
        /// </summary>
        private int ApparentGear()
        {
			return Math.Min(m_CompensationState ? (int)m_gear : 0, 3);
        }
        
        /// <summary>
        /// Apparent gear 0 to 3 maps to slot 3 to 0, which is why gear 0 shares slot 3 with the
        /// defaults. Example: apparent gear 3 reads slot 0.
        /// </summary>
        private int ApparentOffset()
        {
            return 3 - ApparentGear();
        }

        /// <summary>
        /// This is the fixed slot for all ...Default accessors, equal to ApparentOffset at apparent
        /// gear 0.
        /// </summary>
        private int DefaultOffset()
        {
            return 3;
        }

        /// <summary>
        /// This is assigned only in Bind and is null when no ManzanitaAdc was returned there.
        /// </summary>
        private ManzanitaAdc m_manzanita;
        /// <summary>
        /// Every accessor, the handler and Synchronize index into this field, so Bind must have set
        /// it before any of them run.
        /// </summary>
        private BasicCalFile m_calFile;

        /// <summary>
        /// The raw gear as last set. Which slot is used is decided only by ApparentGear, which also
        /// takes the compensation state into account.
        /// </summary>
        private ManzanitaGear m_gear;
    }
}

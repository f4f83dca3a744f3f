/*
 * Binds the RFIO8 FPGA latches and six child controls, resets the FPGA until it reports a nonzero
 * revision, and then initializes registers and children in a fixed order. Bind must run before
 * DoOrderedInit, because the init uses the bound latches and the child references. Transmit setup
 * goes two ways. SetupTxPathOut and SetupTxAllOff set attenuation, switches and LEDs directly.
 * SetTxSequenceBegin, LoadTxSequenceSteps and SetTxSequenceEnd fill the hop RAM from address 0
 * with four words per step and then arm the sequencer. The Makinen subclass binds four more
 * latches and replaces how each step's switch words are encoded.
 */
using System;
using Agilent.Physics;

using Agilent.Physics.Timing;

namespace HADS
{
	/// <summary>
	/// <b>C++ Class name:</b> RFIO8Control<br />
	/// Composite control for the RFIO8 hardware.  All the switch control classes are children of this one class.
	/// </summary>
	public class RFIO8Control:LogicalMeasHW
	{
		/// <summary>
		/// Port count for the transmit loops: ports 0–3 form one group and ports 4–7 the other.
		/// </summary>
		protected const int mc_NumPorts = 8;

		public ManagedLatch m_Rfio8FpgaRevision;
		public ManagedLatch m_Rfio8FpgaReset;
		public ManagedLatch m_Rfio8TxHopRamAddress;
		public ManagedLatch m_Rfio8TxHopRamData;
		public ManagedLatch m_Rfio8TxHopRamDataSingle;
		public ManagedLatch m_Rfio8TxHopRamCtrl;
		public ManagedLatch m_Rfio8TxHopRamCtrlIaRegRw;
		public ManagedLatch m_Rfio8TxHopRamCntStart;
		public ManagedLatch m_Rfio8TxHopRamCntStop;
		public ManagedLatch m_Rfio8TxHopRamCurrentCount;
		public ManagedLatch m_Rfio8TxHopRamSeqCtrl;
		public ManagedLatch m_Rfio8OverPowAdjInitRef;
		public ManagedLatch m_Rfio8DetAdj0123InitRef;
		public ManagedLatch m_Rfio8DetAdj4567InitRef;
		public ManagedLatch m_Rfio8TxHopRamSeqCtrlHopramOwn;
		public ManagedLatch m_Rfio8PortSwArbCtrl;

		/// <summary>
		/// Set only by the constructors, so it tells which subclass built the object.
		/// </summary>
		protected Rfio8HwTypeEnum m_Rfio8HwType;
		public enum Rfio8HwTypeEnum
		{
			RFIO8_OLAF,
			RFIO8_MAKINEN
		}

		/// <summary>
		/// Bit values for the sequencer control latch. SetTxSequenceEnd combines arm, hop RAM
		/// control and LED bypass into 0x302.
		/// </summary>
		private const UInt32 mc_SeqResetOn                = 0x00000001;
		private const UInt32 mc_SeqArmOn                  = 0x00000002;
		private const UInt32 mc_SeqTrigRisingEdge         = 0x00000000;
		private const UInt32 mc_SeqHopRamCtrlOn           = 0x00000100;
		private const UInt32 mc_SeqHopRamCtrlOff          = 0x00000000;
		private const UInt32 mc_SeqHopRamCtrlLedBypass    = 0x00000200;

		private RFIO8Leds m_RFIO8Leds;
		private RFIO8RxPath m_RFIO8RxPath;
		private RFIO8TxAtten m_RFIO8TxAtten;
		private RFIO8AnalogIOControl m_RFIO8AnalogIOControl;
		private RFIO8PwrDetector m_RFIO8PwrDetector;
		private RFIO8OverPowerCtrl m_RFIO8OverPowerCtrl;
		/// <summary>
		/// Words written to hop RAM per step. It is set to 4 in DoOrderedInit, matching the four
		/// words that LoadTxSequenceSteps stores for each step.
		/// </summary>
		private uint m_NumElementsPerStep;

    private const int mc_MaxResetRetries = 10;
		
    public RFIO8Control()
    {
      m_Rfio8HwType = Rfio8HwTypeEnum.RFIO8_OLAF;
    }
    
    /// <summary>
    /// The `as` casts give null when the registered hardware is not of the expected type, and later
    /// calls through that field would then fail.
    /// </summary>
    public override void Bind(HardwareManager hwMgr) 
		{
			m_Rfio8FpgaRevision.Bind(hwMgr);
			m_Rfio8FpgaReset.Bind(hwMgr);
			m_Rfio8TxHopRamAddress.Bind(hwMgr);
			m_Rfio8TxHopRamData.Bind(hwMgr);
			m_Rfio8TxHopRamCtrl.Bind(hwMgr);
			m_Rfio8TxHopRamCtrlIaRegRw.Bind(hwMgr);
			m_Rfio8TxHopRamCntStart.Bind(hwMgr);
			m_Rfio8TxHopRamCntStop.Bind(hwMgr);
			m_Rfio8TxHopRamCurrentCount.Bind(hwMgr);
			m_Rfio8TxHopRamSeqCtrl.Bind(hwMgr);
			m_Rfio8OverPowAdjInitRef.Bind(hwMgr);
			m_Rfio8DetAdj0123InitRef.Bind(hwMgr);
			m_Rfio8DetAdj4567InitRef.Bind(hwMgr);
			m_Rfio8TxHopRamSeqCtrlHopramOwn.Bind(hwMgr);
			m_Rfio8PortSwArbCtrl.Bind(hwMgr);

			m_RFIO8Leds = hwMgr.GetHardware("RFIO8Leds") as RFIO8Leds;

			m_RFIO8RxPath = hwMgr.GetHardware("RFIO8RxPath") as RFIO8RxPath;

			m_RFIO8TxAtten = hwMgr.GetHardware("RFIO8TxAtten") as RFIO8TxAtten;

			m_RFIO8AnalogIOControl = hwMgr.GetHardware("RFIO8AnalogIOControl") as RFIO8AnalogIOControl;

			m_RFIO8PwrDetector = hwMgr.GetHardware("RFIO8PwrDetector") as RFIO8PwrDetector;

			m_RFIO8OverPowerCtrl = hwMgr.GetHardware("RFIO8OverPowerCtrl") as RFIO8OverPowerCtrl;
		}

		/// <summary>
		/// Each try pulses reset low then high, waits 1 ms and reads the revision. A failed read
		/// stops at once. A zero revision retries, up to ten times. If the FPGA is still unreadable
		/// or reads zero, a warning is logged and neither the registers nor the children are
		/// initialized.
		/// </summary>
		public virtual void DoOrderedInit()
		{
			uint fpgaVersion = 0;
			bool fpgaNotFound = false;
			//must poll whilst in reset for FPGA to be accessible.  If link splits it may take a reset cycle to have it all the way in, so give the  firmware a few tries
			for(int tries = 0; tries < mc_MaxResetRetries; tries++)
      {
        m_Rfio8FpgaReset.Set(0);
        m_Rfio8FpgaReset.Set(1);
			  SystemTimer.Tarry(0.001); //ok to put here since always executes on reset, which is more than 1ms
			  bool goodread = GetSettledFPGAVersion(out fpgaVersion);
			  if(!goodread)
			  {
				  fpgaNotFound = true;
				  break;
			  }
			  else if(fpgaVersion != 0)
			  {
				  break;
			  }
      }
			if(fpgaVersion == 0 || fpgaNotFound == true)
			{
				HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.WARNING,"RFIO8Control: FPGA uninitialized");
				return;
			}		     

			// Registers are written only after the FPGA has answered with a nonzero revision.
			m_Rfio8OverPowAdjInitRef.Set(1);
			m_Rfio8DetAdj0123InitRef.Set(1);
			m_Rfio8DetAdj4567InitRef.Set(1);
	      
			m_Rfio8TxHopRamSeqCtrlHopramOwn.Set(0);
			m_Rfio8PortSwArbCtrl.Set(0x2E);
			m_Rfio8TxHopRamCtrlIaRegRw.Set(0);
			m_Rfio8TxHopRamCntStart.Set(0);
			m_Rfio8TxHopRamCntStop.Set(0);
			m_Rfio8TxHopRamSeqCtrl.Set(1);
			m_Rfio8TxHopRamAddress.Set(0);
			m_NumElementsPerStep = 4;


			// The children are initialized after the FPGA registers, in this order.
			m_RFIO8Leds.DoOrderedInit();
			m_RFIO8RxPath.DoOrderedInit();
			m_RFIO8TxAtten.DoOrderedInit();
			m_RFIO8AnalogIOControl.DoOrderedInit();
			m_RFIO8PwrDetector.DoOrderedInit();
			m_RFIO8OverPowerCtrl.DoOrderedInit();
		}

		public void SetupAnaRfPathIn(Agilent.Physics.ExternalSignalInput sigInPort,bool preampOn)
		{
			m_RFIO8RxPath.SetUpRxPath(sigInPort,preampOn);
			m_RFIO8Leds.SetRcvLeds(sigInPort);
		}

		/// <summary>
		/// Both arrays are passed on whole. Each port that is on sets bit i of the LED mask, so
		/// ports 0 and 2 on give 0x5. The attenuation is written before the switches are enabled.
		/// </summary>
		public void SetupTxPathOut(bool[] externalTxOutOn, UInt32[] attenSetting, bool lowPowerPathOn)
		{
			//Force off the sequencer, will be ran in setup
			m_Rfio8TxHopRamSeqCtrl.Set(1);

			int ledBits = 0;

			m_RFIO8TxAtten.SetPathTxAtten(attenSetting);
			for(int i = 0; i < mc_NumPorts; i++)
			{
				if(externalTxOutOn[i])
				{
					ledBits |= (1 << i);
				}
			}

			m_RFIO8AnalogIOControl.EnableTxPorts(externalTxOutOn,lowPowerPathOn);
			m_RFIO8Leds.SetXmtLeds(ledBits);
		}
		public void SetupTxAllOff()
		{
			//Force off the sequencer, will be ran in setup
			m_Rfio8TxHopRamSeqCtrl.Set(1);

			m_RFIO8AnalogIOControl.DisableAllTxPorts();
			m_RFIO8Leds.SetXmtLeds(0);
		}
		/// <summary>
		/// Moves the hop RAM write address back to 0, so the next LoadTxSequenceSteps fills the
		/// table from its start.
		/// </summary>
		public void SetTxSequenceBegin()
		{
			m_Rfio8TxHopRamAddress.Set(0);
		}

		/// <summary>
		/// Element 0 is skipped, so n configs give n-1 steps; 3 configs give 8 words. Each step is
		/// stored as ports 0–3, ports 4–7, attenuation 0–3, attenuation 4–7. The array must not be
		/// empty, because the computed buffer length would then be negative.
		/// </summary>
		public void LoadTxSequenceSteps(CRFSCalibrationResult[] configArray)
		{
			int bufferLength = (int)(configArray.Length -1) * (int)m_NumElementsPerStep;
			UInt32[] hopRamTableData = new UInt32[bufferLength];

			UInt32 hopRamDataLeds;
			UInt32 hopRamDataPorts03;
			UInt32 hopRamDataPorts47;
			UInt32 hopRamDataAtten03;
			UInt32 hopRamDataAtten47;

			int counter = 0;
			//Skip step 0 since not dependent on calibrations
			for(int i = 1; i < configArray.Length; i++)
			{
				hopRamDataLeds = 0;
				hopRamDataPorts03 = 0;
				hopRamDataPorts47 = 0;
				hopRamDataAtten03 = 0;
				hopRamDataAtten47 = 0;
				if(m_RFIO8AnalogIOControl.LoopbackTestOn)
				{
					ComputeLoopbackTxSequenceStep(configArray[i],
						ref hopRamDataLeds,
						ref hopRamDataPorts03,
						ref hopRamDataPorts47,
						ref hopRamDataAtten03,
						ref hopRamDataAtten47);
				}
				else
				{
					ComputeTxSequenceStep(configArray[i],
						ref hopRamDataLeds,
						ref hopRamDataPorts03,
						ref hopRamDataPorts47,
						ref hopRamDataAtten03,
						ref hopRamDataAtten47);
				}
				hopRamTableData[counter++] = hopRamDataPorts03;
				hopRamTableData[counter++] = hopRamDataPorts47;
				hopRamTableData[counter++] = hopRamDataAtten03;
				hopRamTableData[counter++] = hopRamDataAtten47;
			}
			// In loopback mode the analog control also keeps a copy of the table, with its length
			// and words per step.
			if(m_RFIO8AnalogIOControl.LoopbackTestOn)
			{
				m_RFIO8AnalogIOControl.SaveTxHopRamData(hopRamTableData,bufferLength,(int)m_NumElementsPerStep);
			}

			m_Rfio8TxHopRamData.Set(bufferLength, hopRamTableData, 0);       
		}
    
    /// <summary>
    /// endStepCount goes to the stop counter before the control word arms the sequencer.
    /// </summary>
    public void SetTxSequenceEnd(UInt32 endStepCount)
		{
			m_Rfio8TxHopRamCntStop.Set(endStepCount);               
			UInt32 tempSeqCntrl = mc_SeqTrigRisingEdge | mc_SeqArmOn |(mc_SeqHopRamCtrlOn &~ mc_SeqHopRamCtrlLedBypass);

			tempSeqCntrl |= mc_SeqHopRamCtrlLedBypass;
			m_Rfio8TxHopRamSeqCtrl.Set(tempSeqCntrl);

		}

    public  Rfio8HwTypeEnum GetRFIO8HwType()
    {
      return m_Rfio8HwType;
    }

		/// <summary>
		/// Places an attenuation value in byte portNum of the word; port 2 with setting 5 ORs in
		/// 0x050000. Port numbers outside 0–3 leave the word unchanged. PortTxAttenState47 does the
		/// same for ports 4–7.
		/// </summary>
		protected static void PortTxAttenState03(int portNum, uint attenSetting, ref UInt32 dataWord)
		{
			switch(portNum)
			{
				case 0:
					dataWord |= attenSetting;
					break;
				case 1:
					dataWord |= (attenSetting << 8);
					break;
				case 2:
					dataWord |= (attenSetting << 16);
					break;
				case 3:
					dataWord |= (attenSetting << 24);
					break;
			}
		}

		protected static void PortTxAttenState47(int portNum, uint attenSetting, ref UInt32 dataWord)
		{
			switch(portNum)
			{
				case 4:
					dataWord |= attenSetting;
					break;
				case 5:
					dataWord |= (attenSetting << 8);
					break;
				case 6:
					dataWord |= (attenSetting << 16);
					break;
				case 7:
					dataWord |= (attenSetting << 24);
					break;
			}
		}


		/// <summary>
		/// Base encoding: each port that is on ORs 0xB into its nibble, and a port that is off adds
		/// nothing. For example, ports 0 and 3 on give 0xB00B for ports 0–3. Every output is zeroed
		/// first, so earlier values passed in are discarded.
		/// </summary>
		protected virtual void ComputeTxSequenceStep(CRFSCalibrationResult configArray,
			ref UInt32 pHopRamDataLeds,
			ref UInt32 pHopRamDataPorts03,
			ref UInt32 pHopRamDataPorts47,
			ref UInt32 pHopRamDataAtten03,
			ref UInt32 pHopRamDataAtten47)
		{
			pHopRamDataLeds = 0;
			pHopRamDataPorts03 = 0;
			pHopRamDataPorts47 = 0;
			pHopRamDataAtten03 = 0;
			pHopRamDataAtten47 = 0;
			//breakout by groups of four for output data
			for(int i = 0; i < 8; i++)
			{
				if(i <= 3)
				{
					PortTxState03(i, configArray.ExternalTxOutOn[i], ref pHopRamDataPorts03);
					PortTxAttenState03(i, (uint)configArray.ExternalTxAttenStep[i], ref pHopRamDataAtten03);
				}
				else
				{
					PortTxState47(i, configArray.ExternalTxOutOn[i], ref pHopRamDataPorts47);
					PortTxAttenState47(i, (uint)configArray.ExternalTxAttenStep[i], ref pHopRamDataAtten47);
				}
			}
		}

		/// <summary>
		/// In this class the loopback encoding leaves all five words unchanged. LoadTxSequenceSteps
		/// has already zeroed them, so each loopback step writes zeros.
		/// </summary>
		protected virtual void ComputeLoopbackTxSequenceStep(CRFSCalibrationResult configArray,
			ref UInt32 pHopRamDataLeds,
			ref UInt32 pHopRamDataPorts03,
			ref UInt32 pHopRamDataPorts47,
			ref UInt32 pHopRamDataAtten03,
			ref UInt32 pHopRamDataAtten47)
		{
		}


		//leds should turn on when the individual port opens
		private static void PortLedState(int portNum, bool txPortOn, ref UInt32 dataWord)
		{
			// Entry 0 is the hop RAM control bit and entries 1–7 are the LED bypass bit shifted
			// left by 0–6; portNum indexes the table directly.
			UInt32[] mLedStateTable = {
														mc_SeqHopRamCtrlOn,
														mc_SeqHopRamCtrlLedBypass,
														(mc_SeqHopRamCtrlLedBypass << 1),
														(mc_SeqHopRamCtrlLedBypass << 2),
														(mc_SeqHopRamCtrlLedBypass << 3),
														(mc_SeqHopRamCtrlLedBypass << 4),
														(mc_SeqHopRamCtrlLedBypass << 5),
														(mc_SeqHopRamCtrlLedBypass << 6)
													};
			if(txPortOn)
			{
				dataWord |= mLedStateTable[portNum];
			}
		}

		/// <summary>
		/// The nibble for the port is ORed in only when it is on; PortTxState47 maps ports 4–7 the
		/// same way.
		/// </summary>
		private static void PortTxState03(int portNum, bool txPortOn, ref UInt32 dataWord)
		{
			uint mappedPortTxState = 0xB; //makinen default is 2:0, with bit 3 for lowpower
			if(txPortOn)
			{
				switch(portNum)
				{
					case 0: //port1
						dataWord |= mappedPortTxState;
						break;
					case 1: //port2
						dataWord |= (mappedPortTxState << (1 * 4));
						break;
					case 2: //port3
						dataWord |= (mappedPortTxState << (2 * 4));
						break;
					case 3: //port4
						dataWord |= (mappedPortTxState << (3 * 4));
						break;
				}
			}
		}

		private static void PortTxState47(int portNum, bool txPortOn, ref UInt32 dataWord)
		{
			uint mappedPortTxState = 0xB; //makinen default is 2:0, with bit 3 for lowpower
			if(txPortOn)
			{
				switch(portNum)
				{
					case 4: //port5
						dataWord |= mappedPortTxState;
						break;
					case 5: //port6
						dataWord |= (mappedPortTxState << (1 * 4));
						break;
					case 6: //port7
						dataWord |= (mappedPortTxState << (2 * 4));
						break;
					case 7: //port8
						dataWord |= (mappedPortTxState << (3 * 4));
						break;
				}
			}
		}

		/// <summary>
		/// An all-ones revision counts as not yet accessible, and the register is polled every 0.1
		/// s. The count check fails on its seventh pass, so the method gives up after six waits.
		/// Only the first read's success decides the false return for a bad read.
		/// </summary>
		private bool GetSettledFPGAVersion(out uint fpgaVersion)
		{
			fpgaVersion = 0;
			UInt32 tmpFPGAVersion = 0;
			bool bGoodReadback = m_Rfio8FpgaRevision.Get(ref tmpFPGAVersion);
			if(!bGoodReadback)
			{
				return false;
			}
			//wait for FPGA to be accessible after reset
      int count = 0;
			while(tmpFPGAVersion == 0xFFFFFFFF)
			{
        if(count++ > 5)
        {           //count 500 ms, must not be present
          return false;
        }
				SystemTimer.Tarry(0.1);
				m_Rfio8FpgaRevision.Get(ref tmpFPGAVersion);
			}
			fpgaVersion = tmpFPGAVersion;
			return true;
		}
	}

  /// <summary>
  /// Makinen variant. It adds the downlink, port order and trigger source latches and overrides the
  /// transmit step encoding.
  /// </summary>
  public class RFIO8ControlMakinen:RFIO8Control
  {
		public ManagedLatch m_Rfio8EnableMkDownlink;
		public ManagedLatch m_Rfio8PortOrder;
		public ManagedLatch m_Rfio8RxSeqTrigSrc;
		public ManagedLatch m_Rfio8TxSeqTrigSrc;

    public RFIO8ControlMakinen()
    {
      m_Rfio8HwType = Rfio8HwTypeEnum.RFIO8_MAKINEN;
    }

    /// <summary>
    /// The base latches and children are bound first, then the four Makinen latches.
    /// </summary>
    public override void Bind(HardwareManager hwMgr) 
		{
      base.Bind(hwMgr);
			m_Rfio8EnableMkDownlink.Bind(hwMgr);
			m_Rfio8PortOrder.Bind(hwMgr);
			m_Rfio8RxSeqTrigSrc.Bind(hwMgr);
			m_Rfio8TxSeqTrigSrc.Bind(hwMgr);
		}

    /// <summary>
    /// These four latches are written after the base init. They are written even when the base init
    /// returned early after an FPGA failure.
    /// </summary>
    public override void DoOrderedInit()
    {
      base.DoOrderedInit();
			m_Rfio8EnableMkDownlink.Set(1);
			m_Rfio8PortOrder.Set(1);
			m_Rfio8RxSeqTrigSrc.Set(2);
			m_Rfio8TxSeqTrigSrc.Set(3);
    }

		/// <summary>
		/// With the low-power path, the common bit is set, ports that are on get 0xA and ports that
		/// are off get 1. Without it, ports that are on get 0xB and ports that are off get 0. For
		/// example, low power with only port 0 on gives 0x01111A for ports 0–3.
		/// </summary>
		protected override void ComputeTxSequenceStep(CRFSCalibrationResult configArray,
			ref UInt32 pHopRamDataLeds,
			ref UInt32 pHopRamDataPorts03,
			ref UInt32 pHopRamDataPorts47,
			ref UInt32 pHopRamDataAtten03,
			ref UInt32 pHopRamDataAtten47)
		{
			const UInt32 TxPathOn = 0xA;
			const UInt32 TxPathOff = 0xB;
			UInt32 txPortState;
			UInt32 rawStimValue;
			if(configArray.ExternalTxLowPowerPath)
			{
				txPortState = TxPathOn;
				rawStimValue = 1; //turn on the lowpower common path
				pHopRamDataPorts03 = 0x010000;
				pHopRamDataPorts47 = 0x010000;
			}
			else
			{
				txPortState = TxPathOff;
				rawStimValue = 0;
				pHopRamDataPorts03 = 0;
				pHopRamDataPorts47 = 0;
			}
			//breakout by groups of four for alternate ordering
			for(int i = 0; i < 4; i++)
			{
				if(configArray.ExternalTxOutOn[i])
				{
					pHopRamDataPorts03 |= (uint)(txPortState << (i * 4));
				}
				else
				{
					pHopRamDataPorts03 |= (uint)(rawStimValue << (i * 4));
				}
				if(configArray.ExternalTxOutOn[i+4])
				{
					pHopRamDataPorts47 |= (uint)(txPortState << (i * 4));
				}
				else
				{
					pHopRamDataPorts47 |= (uint)(rawStimValue << (i * 4));
				}
				PortTxAttenState03(i, (uint)configArray.ExternalTxAttenStep[i], ref pHopRamDataAtten03);
				PortTxAttenState47(i+4, (uint)configArray.ExternalTxAttenStep[i+4], ref pHopRamDataAtten47);
			}
		}

		/// <summary>
		/// Same layout as ComputeTxSequenceStep, but with one bit per port. In low power, ports
		/// that are off get 1 and ports that are on get 0; otherwise ports that are on get 1. These
		/// are the same words that EnableTxPorts builds for the same settings.
		/// </summary>
		protected override void ComputeLoopbackTxSequenceStep(CRFSCalibrationResult configArray,
			ref UInt32 pHopRamDataLeds,
			ref UInt32 pHopRamDataPorts03,
			ref UInt32 pHopRamDataPorts47,
			ref UInt32 pHopRamDataAtten03,
			ref UInt32 pHopRamDataAtten47)
		{
			const UInt32 TxPathOn = 0x0;
			const UInt32 TxPathOff = 0x1;
			UInt32 txPortState;
			UInt32 rawStimValue;
			if(configArray.ExternalTxLowPowerPath)
			{
				txPortState = TxPathOn;
				rawStimValue = 1; //turn on the lowpower common path
				pHopRamDataPorts03 = 0x010000;
				pHopRamDataPorts47 = 0x010000;
			}
			else
			{
				txPortState = TxPathOff;
				rawStimValue = 0;
				pHopRamDataPorts03 = 0;
				pHopRamDataPorts47 = 0;
			}
			//breakout by groups of four for alternate ordering
			for(int i = 0; i < 4; i++)
			{
				if(configArray.ExternalTxOutOn[i])
				{
					pHopRamDataPorts03 |= (uint)(txPortState << (i * 4));
				}
				else
				{
					pHopRamDataPorts03 |= (uint)(rawStimValue << (i * 4));
				}
				if(configArray.ExternalTxOutOn[i+4])
				{
					pHopRamDataPorts47 |= (uint)(txPortState << (i * 4));
				}
				else
				{
					pHopRamDataPorts47 |= (uint)(rawStimValue << (i * 4));
				}
				PortTxAttenState03(i, (uint)configArray.ExternalTxAttenStep[i], ref pHopRamDataAtten03);
				PortTxAttenState47(i+4, (uint)configArray.ExternalTxAttenStep[i+4], ref pHopRamDataAtten47);
			}
		}

  }
}

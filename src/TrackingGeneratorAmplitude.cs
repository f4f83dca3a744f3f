using System;

namespace HADS
{
	/// <summary>
	/// This LogicalHardware class sets the output attenuator of a tracking generator.
	/// </summary>
	public class TrackingGeneratorAmplitude : LogicalMeasHW
	{
		public ManagedLatch ATTControlAllLatch;
		
		private UInt32	m_AttValue;

		public TrackingGeneratorAmplitude()
		{
			// Starts at 31, the upper limit. Because the stored value already equals 31, setting 31
			// first does nothing.
			m_AttValue = 31;
		}
		
		/// <summary>Arranges to set the attenuator to 'DesiredAttenuation'</summary>
		public virtual UInt32 AttValue
		{
			get
			{
				return m_AttValue;
			}

			set
			{
				Byte tmpAttenuation = 0;
				Byte attPad20 = 0;
				Byte attPad10 = 0;
				Byte attPad5 = 0;
				Byte attPad2 = 0;
				Byte attPad1 = 0;
				Byte attByte = 0;

				//	CONVERT INPUT VALUE TO AN ATTENUATION LEVEL THAT CAN BE APPLIED
				if (value > 31)
				{
					// Values above 31 are clamped to 31.
					value = 31;
				}

				//	SEE IF THE DESIRED ATTEN IS THE SAME AS THE HW ATTEN (NO CHANGE IN SETTING)
				if (m_AttValue != value)
				{
					//	CALCULATE THE BYTE VALUES NEEDED FOR THE ATTEN PADS BASED ON DESIRED ATT
					//
					//	THE ATTEN PAD VALUES WILL HAVE BITS (VALUES OF 1, 2, & 4),
					//	THESE BITS ARE COMBINED TOGETHER TO GET THE INDIVIDUAL ATT PAD BYTE VAL:
					if (value <= 31)
					{
						tmpAttenuation = (Byte)value;
						// The value is split into binary weights 16, 8, 4, 2 and 1, each driving
						// one pad. For example, 13 gives 16:0, 8:1, 4:1, 2:0, 1:1.
						attPad20 = (Byte)(tmpAttenuation/16); // SET THIS TO 20db
						tmpAttenuation = (Byte)(tmpAttenuation % 16);
						attPad10 = (Byte)(tmpAttenuation / 8); // SET THIS TO 10db
						tmpAttenuation = (Byte)(tmpAttenuation % 8);
						attPad5 = (Byte)(tmpAttenuation / 4); // SET THIS TO 5db
						tmpAttenuation = (Byte)(tmpAttenuation % 4);
						attPad2 = (Byte)(tmpAttenuation / 2);// SET THIS TO 2db
						tmpAttenuation = (Byte)(tmpAttenuation % 2);
						attPad1 = (Byte)(tmpAttenuation / 1);// THIS COULD ALSO GET A 4db BIT
					
						// TAKE ALL THE INDIVIDUAL ATTEN PAD BYTES AND COMBINE THEM TOGETHER INTO THE
						// BYTE TO SEND TO THE ARM TO CONTROL THE HARDWARE:
						attByte = (Byte)(0xF8 & ( ( attPad1 << 7 ) | ( attPad2 << 6 ) | ( attPad5 << 5 ) |
											( attPad20 << 4 ) | ( attPad10 << 3 ) ));
						//
						// 0xF8 = 0x80 ATT, 0x40 ATT, 0x20 ATT, 0x10 LVL, 0x08 LVL
						// ** THE 0xF8 SETS THE ATT CONTROL BYTES TO OFF OR ON BY CONTROLLING THE POUT REG

						//	FIRST WRITE OUT ALL "ON":
						ATTControlAllLatch.Set(0xF8);
						
						//	AND THEN WRITE OUT THE ACTUAL INDIVIDUAL ATT PAD BITS THAT ARE TO BE ON
						ATTControlAllLatch.Set(attByte);
					}
					//	MISC:
					m_AttValue = value;
				}
			}
		}//end virtual UInt32 AttValue 

		public override void Bind(HardwareManager hwMgr)
		{
			ATTControlAllLatch.Bind(hwMgr);					
		}

		public override void Init()
		{
		}

	}
}

/*
 * Drives the Makinen RFIO8 transmit port switches through two latches, one for ports 0–3 and one
 * for ports 4–7. In each word, port i of the group is bit i*4 and bit 16 is the low-power common
 * bit. EnableTxPorts, DisableAllTxPorts and SetupLoopbackLockTxRx build those words, CheckTxPortOn
 * reads them back from the separate Current latches, and DoOrderedInit writes the default setting.
 */
using System;

using Agilent.Physics.Timing;

namespace HADS
{
	/// <summary>
	/// Port switch control for the Makinen variant of the RFIO8 analog I/O hardware.
	/// </summary>
	public class RFIO8AnalogIOControlMakinen:RFIO8AnalogIOControl
	{
    public const int DefaultPortSwitchSetting = 0x01BBBB;
		/// <summary>
		/// Needs at least eight entries. With the low-power path, the common bit is set and a
		/// port's bit marks that port off; otherwise a set bit marks it on. For example, low power
		/// with only port 0 on gives 0x011110 for ports 0–3.
		/// </summary>
		public override void EnableTxPorts(bool[] externalTxOutOn, bool lowPowerPathOn)
		{
			uint port0123 = 0;
			uint port4567 = 0;
			if(lowPowerPathOn)
			{
				port0123 |= 0x010000;
				port4567 |= 0x010000;
				for(int i = 0; i < 4; i++)
				{
					if(!externalTxOutOn[i])
					{
						port0123 |= (uint)(1 << (i * 4));
					}
					if(!externalTxOutOn[i + 4])
					{
						port4567 |= (uint)(1 << (i * 4));
					}
				}
			}
			else
			{
				for(int i = 0; i < 4; i++)
				{
					if(externalTxOutOn[i])
					{
						port0123 |= (uint)(1 << (i * 4));
					}
					if(externalTxOutOn[i + 4])
					{
						port4567 |= (uint)(1 << (i * 4));
					}
				}
			}
			// 0x011111 covers the four port bits and the common bit, and it is the mask for both
			// groups.
			SetMask(m_Rfio8Portswitches0123, port0123, 0x011111);
			SetMask(m_Rfio8Portswitches4567, port4567, 0x011111);
		}
		/// <summary>
		/// Sets the low-power common bit and every port bit in both groups, matching what EnableTxPorts
		/// writes with lowPowerPathOn and every port off.
		/// </summary>
		public override void DisableAllTxPorts()
		{
      SetMask(m_Rfio8Portswitches0123, 0x011111, 0x011111);
      SetMask(m_Rfio8Portswitches4567, 0x011111, 0x011111);
		}

		public override void DoOrderedInit()
		{
			m_Rfio8Portswitches0123.Set(DefaultPortSwitchSetting);
      m_Rfio8Portswitches4567.Set(DefaultPortSwitchSetting);
      m_Rfio8CalHotSwitchesAll.Set(RFIO8AnalogIOControl.CHSALLTHRU);
		}
		/// <summary>
		/// Reads the Current latch of the port's group and tests that port's bit; port 5, for
		/// example, tests 0x10 in the ports 4–7 word. Any set bit reads as on.
		/// </summary>
		public override bool CheckTxPortOn(int port)
		{
      bool ison = false;
      UInt32 bfFromHW = 0;
      UInt32 mask = 0;
      if(port < 4)
      {
        m_Rfio8Portswitches0123Current.Get(ref bfFromHW);
        mask = (uint)(1 << (port * 4));
      }
      else
      {
        m_Rfio8Portswitches4567Current.Get(ref bfFromHW);
        mask = (uint)(1 << ((port-4) * 4));
      }

      ison = (bfFromHW & mask) > 0 ? true : false;
      return ison;
		}

    /// <summary>
    /// Clears both Lock flags first. Loopback off restores the default setting and leaves both
    /// groups unlocked. Loopback on writes a single-port pattern and then locks both groups. Only
    /// the result of the ports 4–7 write is returned.
    /// </summary>
    public override bool SetupLoopbackLockTxRx(int port, bool loopbackOn,  bool lowPowerPathOn) 
    {
			bool rv = true;
      m_Rfio8Portswitches0123.Lock = false;
      m_Rfio8Portswitches4567.Lock = false; 
      if(!loopbackOn)
      {
        m_Rfio8Portswitches0123.Set(DefaultPortSwitchSetting);
        rv = m_Rfio8Portswitches4567.Set(DefaultPortSwitchSetting);
      }
      else
      {
        UInt32 port0123 = 0;
        UInt32 port4567 = 0;
        // Low power starts from all bits set and clears the chosen port's bit: port 6 gives
        // 0x011011 for ports 4–7 and 0x011111 for ports 0–3. Otherwise only the chosen bit is set:
        // port 2 gives 0x100 for ports 0–3 and 0 for ports 4–7.
        if(lowPowerPathOn)
        {
          port0123 = 0x011111;
          port4567 = 0x011111;
          if (port < 4) 
          {
            port0123 &= (UInt32)~(1 << (port * 4));
          }
          else
          {
            port4567 &= (UInt32)~(1 << ((port-4) * 4));
          }
        }
        else
        {
          if (port < 4)
          {
            port0123 = (UInt32)(1 << (port * 4));
          }
          else
          {
            port4567 = (UInt32)(1 << ((port-4) * 4));
          }
        }
        m_Rfio8Portswitches0123.Set(port0123);
        rv = m_Rfio8Portswitches4567.Set(port4567);
        m_Rfio8Portswitches0123.Lock = true;
        m_Rfio8Portswitches4567.Lock = true; 
      }
      return rv; 
    }
  }
}

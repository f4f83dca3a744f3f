/*
 * Replaces the mechanical attenuator's write with one that returns while locked, clamps to the dB
 * limits, writes the latch word only when it changes, and then settles. It does not step the pad
 * switch counters.
 */
using BRT = Agilent.CommonBaseBand.Runtime.Tracing;

namespace HADS
{
  public class MechAttenuatorRev1 : MechAttenuator
  {
    [BRT::Trace]
    public override void SetCurrentValueInDB(double valueInDB, bool settleNow)
    {
      if (Locked)
      {
        return;
      }

      if (valueInDB >= m_MaxValueInDB)
      {
        valueInDB = m_MaxValueInDB;
      }
      else if (valueInDB <= m_MinValueInDB)
      {
        valueInDB = m_MinValueInDB;
      }

      int setLatchValue = this.GetLatchValue();
      int getLatchValue = this.GetLatchMapping(valueInDB);

      if (setLatchValue != getLatchValue)
      {
        this.SetLatch(getLatchValue);

        if (SettlingInMilliSecs > 0.0)
        {
          // Unlike the two-latch preamp, a present SettlingLatch makes this write queue the
          // settling time in microseconds instead of only flushing.
          if (SettlingLatch == null)
          {
            if (settleNow)
            {
              this.FlushIoBuffers();
              Agilent.Physics.Timing.SystemTimer.Tarry(m_SettlingInMilliSecs / 1000.0);
            }
            else
            {
              m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000));
            }
          }
          else
            m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000));
        }
      }
    }
  }
}

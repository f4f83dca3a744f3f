/*
 * Programs the second LO synthesizer by writing a fixed 17-word command list, one word at a time,
 * to RFSecondLOPLLCommandLatch, with one list for 4 GHz and one for 3.995 GHz. m_SecondLOFreqInHz
 * caches the last frequency programmed, so a repeated request sends nothing. Init clears that
 * cache before requesting 4 GHz, so the list is always sent at start-up. Any other frequency is
 * ignored, with no latch writes and no cache change, and a set FilterMarginFlag turns the next
 * request into 3.995 GHz once.
 */
using System;

namespace HADS
{
    /// <summary>
    /// This class represents the logical hardware for the second LO P2 PLL controller. 
    /// </summary>
    public class SecondLOPLLController : SecondLOLite
    {
        #region Constants
        // Command List sizes.
        private const int m_CommandListLength = 17;
        #endregion

        #region Properties

        /// <summary>
        /// The setter only stores the value and sends no command, so the next SetupSecondLOFreq
        /// compares against whatever was stored here.
        /// </summary>
        public double SecondLOFreqInHz
        {
            get
            {
                return m_SecondLOFreqInHz;
            }

            set
            {
                m_SecondLOFreqInHz = value;
            }
        }
        #endregion

        #region Initialization

        public override void Init()
        {
            m_sync = true;
            // Zeroing the cache defeats the repeat check in SetupSecondLOFreq, so the 4 GHz list
            // goes out even if it was sent before; m_sync is held true only for the duration of
            // this setup.
            m_SecondLOFreqInHz = 0;
            SetupSecondLOFreq(4e9);
            m_sync = false;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This method is responsible to set the VCO based off the correct command
        /// value and associated freq.
        /// </summary>
        /// <param name="secondLOFreq">secondLOFreq</param>
        public override void SetupSecondLOFreq(double secondLOFreq)
        {
            // The flag is cleared as it is used, so only one call is redirected to 3.995 GHz, and
            // the frequency requested in that call is discarded.
            if (FilterMarginFlag == true)
            {
                // Change frequency to lower edge preselector to calibrate with margin on.
                FilterMarginFlag = false;
                secondLOFreq = 3.995e9;
            }
            // Frequencies within 1e-6 Hz of the cached value count as equal; for example, after
            // Init has cached 4e9, a second request for 4e9 returns here with no latch writes.
            if (Math.Abs(secondLOFreq - m_SecondLOFreqInHz) < 1E-06)
            {
                return;
            }
            if (Math.Abs(secondLOFreq - 4e9) < 1E-06)
            {
                // Do the commands in the array.
                for (int i = 0; i < m_CommandListLength; i++)
                {
                    // Words go out in array order, index 0 through 16; the cache is updated only
                    // after all 17 have been written.
                    RFSecondLOPLLCommandLatch.Set(VcoCommandListFor4000M[i]);
                }
                m_SecondLOFreqInHz = secondLOFreq;
                return;
            }
			if (Math.Abs(secondLOFreq - 3.995e9) < 1E-06)
			{
				// Do the commands in the array.
				for (int i = 0; i < m_CommandListLength; i++)
				{
					RFSecondLOPLLCommandLatch.Set(VcoCommandListFor3995M[i]);
				}
				m_SecondLOFreqInHz = secondLOFreq;
				return;
			}
		}
		#endregion

        public SecondLOPLLController()
        { }

        #region Private Members
        /// <summary>
        /// Last frequency whose command list was fully sent; 0 means none has been sent, and it
        /// matches neither supported frequency.
        /// </summary>
        private double m_SecondLOFreqInHz;

        // The member values are unsigned because the individual command bits are shifted into
        // place by the SynthConfig2 code. 
        private readonly UInt32[] VcoCommandListFor3995M = new UInt32[17] {
                                                                             0x02000004,
                                                                             0x04000002,
                                                                             0x09E66666,
                                                                             0x0C0016F4,
                                                                             0x0600004E,
                                                                             0x0A00000A,
                                                                            0x0E00009A,
                                                                            0x10037DFE,
                                                                            0x137FFFFE,
                                                                            0x1400C78C,
                                                                            0x160F00EA,
                                                                            0x18000000,
                                                                            0x1E000102,
                                                                            0x20000020,
                                                                            0x220FFFFE,
                                                                            0x24000004,
                                                                            0x260024B2,
                                                                           };

        /// <summary>
        /// Both command lists are sent word by word in this order and must hold at least
        /// m_CommandListLength entries, or the send loop throws IndexOutOfRangeException.
        /// </summary>
        private readonly UInt32[] VcoCommandListFor4000M = new UInt32[17] {
                                                                             0x02000004,
                                                                             0x04000002,
                                                                             0x06000050,
                                                                             0x08000000,
                                                                             0x0A00000A,
                                                                            0x0C000794,
                                                                            0x0E00009A,
                                                                            0x10037DFE,
                                                                            0x133FFFFE,
                                                                            0x1400C78C,
                                                                            0x160F00EA,
                                                                            0x18000000,
                                                                            0x1E000102,
                                                                            0x20000020,
                                                                            0x220FFFFE,
                                                                            0x24000004,
                                                                            0x260024B2,
                                                                            };
        #endregion
    }
}

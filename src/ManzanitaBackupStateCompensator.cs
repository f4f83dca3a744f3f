using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Runs the ADC from its backup state: the register image kept in the board's EEPROM. The board
    /// turns it on when the ADC alignments are bypassed, in place of the powerup, clock and
    /// coefficients compensators. Turning it on loads the image through ManzanitaImageApi and reads
    /// the loaded registers back into the ADC's register buffers.
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator,
        CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ManzanitaBackupStateCompensator : Compensator
    {
        private ManzanitaAdc m_manzanita = null;
        private ManzanitaImageApi m_imageApi = null;

        /// <summary>
        /// The backup state is off until the board asks for it.
        /// </summary>
        public ManzanitaBackupStateCompensator()
        {
            m_CompensationState = false;
        }

        /// <summary>
        /// Turning it on loads the EEPROM image; it stays off when the load fails (the image API
        /// reports why). Setting the same value again, or turning it off, writes nothing: the next
        /// power-up with alignments rewrites the registers.
        /// </summary>
        public override bool CompensationState
        {
            get { return m_CompensationState; }
            set
            {
                if (value && !m_CompensationState)
                {
                    m_CompensationState = m_imageApi.LoadImageFromEeprom();
                    if (m_CompensationState)
                    {
                        m_manzanita.SynchronizeRegisters();
                    }
                }
                else if (!value)
                {
                    m_CompensationState = false;
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_manzanita = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
            m_imageApi = hwMgr.GetHardware("ManzanitaImageApi") as ManzanitaImageApi;
        }
    }
}

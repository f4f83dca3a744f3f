using System;
using System.Collections;
using System.Net;
using System.Text;
using NoiseSource = Agilent.SAPhysics.NoiseSource;

namespace HADS
{
    /// <summary>
    /// Physics representation of a noise source.
    /// </summary>
    public class ToronadoNoiseSourceControl : LogicalMeasHW
    {
        #region NoiseSource Constants
        // initial Eeprom index block length
        const int SNSEEPROMINDEXLEN = 33;
        // eeprom index block header parameters (these are all indices into the index block, not bytes)
        const int SNSHEADERBLOCKSIZE = 9;
        const int SNSFREQDATABLOCKSIZE = 16;
        const int SNSLASTBLOCKADDR = 26;
        const int SNSLASTBLOCKSIZE = 30;
        // the fields filled in by the links:
        const int SNSMODELNUMOFFSET = 0;
        const int SNSMODELNUMLEN = 16;
        const int SNSSERIALNUMOFFSET = 16;
        const int SNSSERIALNUMLEN = 10;
        const int SNSCALDATEOFFSET = 36;
        const int SNSCALDATELEN = 8;
        const int SNSPERFREQPOINTSIZE = 44;
        //new added to support Difinity N9913 tracking
        const int NEWCPLDVERSION = 5;
        #endregion NoiseSource Constants

        #region ManagedLatch
        public ManagedLatch ml_DNSpower;
        public ManagedLatch ml_SNSpower;
        public ManagedLatch ml_SNSpowerDown;
        public ManagedLatch ml_SNSdac;
        public ManagedLatch ml_SNStemperature;
        public ManagedEepromLatch ml_SNSeepromIndex;
        public ManagedEepromLatch ml_SNSeeprom;
        #endregion ManagedLatch

        #region member variables
        NoiseSource.NoiseSourceType m_NStype;
        NoiseSource.EepromFormatType m_EepromFormatType;
        bool m_SNSpowerDown;    // state of variable to control high or low power
        short m_SNSdac;         // the dac due to cal and frequency
        bool m_ValidHardware;
        Hashtable m_EepromData; // contains the eeprom data
        int m_newCPLD;          // version of the FPGA which controls these latches
        bool m_SNSConnected;        // SNS connected
        bool m_isSNS;           // is there a valid SNS connected?
        bool m_SNSPowerOn;	// is SNS power on?
        bool m_DNSPowerOn; // is DNS power on?
        System.DateTime m_SNSPowerSwitchTime; // last time the SNS was switched on/off
        System.DateTime m_SNSDacSwitchTime; // last time the dac value was set
        System.DateTime m_DNSPowerSwitchTime; // last time the DNS was switched on/off
        System.EventHandler m_EventHandler;
        HADS.SigAcq.AdcSystem m_AdcSystem;
        #endregion member variables

        public ToronadoNoiseSourceControl()
        {
            // -1 marks the CPLD version as not yet queried. See NewDifCPLD.
            m_newCPLD = -1;
        }

        #region properties

        /// <summary>
        /// mode controls the internal control signals
        /// </summary>
        public NoiseSource.NoiseSourceType NoiseSourceMode
        {
            get
            {
                return m_NStype;
            }
            set
            {
                m_NStype = value;
            }
        }
        public NoiseSource.EepromFormatType EepromFormatType
        {
            get
            {
                return m_EepromFormatType;
            }
            set
            {
                m_EepromFormatType = value;
            }
        }

        /// <summary>
        /// Controls the POWER for the SNS by toggling internal switches.
        /// </summary>
        public bool PowerOn
        {
            get
            {
                if ( !m_ValidHardware )
                {
                    return false;
                }

                if ( NoiseSource.NoiseSourceType.DNS == m_NStype )
                {
                    return m_DNSPowerOn;
                }
                else
                {
                    return m_SNSpowerDown;
                }
            }
            set
            {
                if ( !m_ValidHardware )
                {
                    return;
                }

                if ( NoiseSource.NoiseSourceType.DNS == m_NStype ) //added to support DNS
                {
                    // An unchanged DNS state returns early, so no latch write or settling time is
                    // queued.
                    if ( m_DNSPowerOn == value )
                    {
                        return;
                    }
                    setDNSPower( value );
                }
                else    //original SNS code
                {
                    //if nothing to do return
                    if ( m_SNSpowerDown == value || !m_SNSConnected )
                    {
                        return;
                    }

                    if ( !m_isSNS )
                    {
                        throw new Exception( "The device connected to the SNS port is not a Smart Noise Source, or it is not fully connected!" );
                    }

                    // For single CPLD(N2820A) model, PD-p and PD-b of the dac chip value are
                    // controlled by the +28 power supply, so before we can set the dac value,
                    // we need the +28V power supply to (be on)
                    if ( !m_SNSPowerOn )
                    {
                        throw new Exception( "Set SNS DAC Power Error: It needs +28V power supply to be turned on first! Please make a read-eeprom request to turn +28V on" );
                    }

                    // set the appropriate power state and the power switching time
                    if ( value )
                    {
                        // Driving the power-down latch low enables the DAC output. The switch time
                        // is stamped only on enable, because SettleAdditionalBasedOnFreq measures
                        // remaining settling from this moment and returns early when the source is
                        // off.
                        ml_SNSpowerDown.Set( 0 );
                        m_SNSDacSwitchTime = System.DateTime.Now;
                        HadsHardwareSettling.Instance.QueueSettlingTimeuSec( (uint)getSNSSettlingTimeuSec( true ) );
                    }
                    else
                    {
                        // Disabling queues 80 µs of settling from getSNSSettlingTimeuSec, against
                        // 10 µs for enabling.
                        ml_SNSpowerDown.Set( 1 );
                        HadsHardwareSettling.Instance.QueueSettlingTimeuSec( (uint)getSNSSettlingTimeuSec( false ) );
                    }
                    m_SNSpowerDown = value;
                }
            }
        }

        public bool ValidHardware
        {
            get
            {
                return m_ValidHardware;
            }
        }

        /// <summary>
        /// Gets the SNS temperature prediction.
        /// This is a 9-bit 2's complement number. Bit 8 (0x100) is the sign bit. 
        /// Bit0 (0x001) = 0.25 degree C; 0x1FF means failure.
        /// CPLD version 0005; postion 9&10;U16 so band1 and band2 are different;bug in MCPLD code:NMON-238; 0x1FF means failure of initialization
        /// </summary>
        public double SNSTemperature
        {
            get
            {
                double retVal = 0;

                if ( !m_ValidHardware || !m_SNSConnected || NoiseSource.NoiseSourceType.DNS == m_NStype) //DNS has no temp output
                {
                    return retVal;
                }

                if ( !m_isSNS )
                {
                    throw new Exception( "The device connected to the SNS port is not an Agilent, series N400xA SNS, or it is not fully connected!" );
                }

                // For single CPLD(N2820A) model, the SNS temperature sensor is controlled by
                // the +15 power supply, so before we can read the temp, we need the
                // +15V power supply to (be on)
                if ( !NewDifCPLD() ) // single CPLD must turn on +15V to read temp
                {
                    if ( !m_SNSPowerOn )
                    {
                        throw new Exception( "SNS Temperature Error: SNS +15V power supply needs to be turned on first!" );
                    }
                }

                int iTemp = 0;
                ml_SNStemperature.Get( ref iTemp );

                // 0x1FF is reserved for the sensor's initialization failure, so it is rejected
                // before any sign handling.
                if ( 0x1FF == iTemp )
                {
                    throw new Exception( "SNS temperature sensor failed initialization" );
                }
                else if ( iTemp > 0x1FF )
                {
                    // Values above 0x1FF are treated as negative by two's complement within 9
                    // bits. For example, 0x3FC gives (~0x3FC & 0x1FF) + 1 = 4, which is -1.0 deg
                    // C.
                    iTemp = (~iTemp & 0x1FF) + 1;
                    retVal = -0.25 * iTemp;
                }
                else
                {
                    // Each count is 0.25 deg C, so 0x064 (100) reads as 25.0 deg C.
                    retVal = 0.25 * iTemp; // deg C
                }
                return retVal; // deg C
            }
        }

        #endregion properties

        #region LogicalMeasHW implementation

        override public void Bind(HardwareManager hwMgr)
        {
            object hw = hwMgr.GetHardware("ToronadoDigitalIf");

            // Without the digital IF hardware, the latches are never bound and every public member
            // short-circuits on m_ValidHardware.
            if (!(hw is HADS.SigAcq.ToronadoDigitalIf))
            {
                m_ValidHardware = false;
                return;
            }

            //get the ADC system
            m_AdcSystem = hwMgr.GetHardware("T2AdcSystem") as HADS.SigAcq.AdcSystem;

            //added to support SMSA ATS4
            if ( null == m_AdcSystem )
            {
                // This is a fallback name for the ADC system. It is needed because NewDifCPLD
                // reads the control code version from it.
                m_AdcSystem = hwMgr.GetHardware( "ToronadoAdcSystem" ) as HADS.SigAcq.AdcSystem;
            }


            if ( null == m_AdcSystem )
            {
                m_ValidHardware = false;
                return;
            }

            m_ValidHardware = true;

            //bind to the status reporter
            bh = StatusReporter.Instance;
            // The handler is kept in m_EventHandler so the same delegate instance can be detached
            // from the status reporter.
            bh.OnConnectionEvent += m_EventHandler = new System.EventHandler( StatusUpdateHandler );


            // The latches are bound only after the hardware is validated, so an invalid setup
            // leaves them unbound.
            ml_DNSpower.Bind(hwMgr);
            ml_SNSpower.Bind(hwMgr);
            ml_SNSpowerDown.Bind(hwMgr);
            ml_SNSdac.Bind(hwMgr);
            ml_SNStemperature.Bind(hwMgr);
            ml_SNSeepromIndex.Bind(hwMgr);
            ml_SNSeeprom.Bind(hwMgr);
        }

        override public void Init()
        {
            if ( !m_ValidHardware )
            {
                return;
            }

            // init to spectrum analyzer type
            m_NStype = NoiseSource.NoiseSourceType.SpecAn;
            m_EepromFormatType = NoiseSource.EepromFormatType.None;

            // power off DNS
            setDNSPower( false );

            // initialize to high power
            m_SNSpowerDown = false;

            // init the switching time
            m_SNSPowerSwitchTime = System.DateTime.Now;
            m_DNSPowerSwitchTime = System.DateTime.Now;
        }

        #endregion LogicalMeasHW implementation

        #region public interface

        /// <summary>
        /// gets the Eeprom data from the SNS
        /// </summary>
        /// <returns></returns>
        public Hashtable getSNSCalData()
        {
            // check valid state
            if ( !m_SNSConnected || NoiseSource.NoiseSourceType.DNS == m_NStype )
            {
                return new Hashtable();
            }

            // For southern cross (N2820A) model, the index and data eeprom are
            // controlled by the +15 power supply, so before we can read the eeprom,
            // we need the +15V power supply to (be on)
            if ( !NewDifCPLD() )
            {
                if ( !m_SNSPowerOn )
                {
                    throw new Exception( "SNS Cal Data Error: SNS +15V power supply needs to be turned on first!" );
                }
            }

            ReadEeprom();
            return m_EepromData;
        }

        /// <summary>
        /// sets the Eeprom data from the SNS
        /// </summary>
        /// <returns></returns>
        public void setSNSCalData( byte[] eepromIndexBlk, byte[] eepromDataBlk )
        {
            // check valid state
            if ( null == bh || !bh.GetSNSConnected() )
            {
                throw new Exception( "SNS Cal Data Error: No SNS Device Connected" );
            }

            // For southern cross (N2820A) model, the index and data eeprom are
            // controlled by the +15 power supply, so before we can read the eeprom,
            // we need the +15V power supply to (be on)
            if ( !NewDifCPLD() )
            {
                if ( !m_SNSPowerOn )
                {
                    throw new Exception( "SNS Cal Data Error: SNS +15V power supply needs to be turned on first!" );
                }
            }

            WriteEeprom( eepromIndexBlk, eepromDataBlk );
        }

        public void SettleAdditionalBasedOnFreq(double lowFrequency)
        {
            // The additional settling is used when a low freq is being measured.
            if (lowFrequency < 100E6) // value of 100e6 is used in AMB. good enough
            {
                System.DateTime switchTime;

                // are we switching the SNS high or low voltage?
                if (m_NStype == NoiseSource.NoiseSourceType.DNS)
                {
                    // DNS settling is measured from its last power switch. SNS settling uses the
                    // DAC enable time instead.
                    if (!m_DNSPowerOn) return;  // power off, nothing to settle on
                    switchTime = m_DNSPowerSwitchTime; // DNS switch
                }
                else
                {
                    if (!m_SNSpowerDown || !m_SNSConnected)
                    {
                        return; // power off, nothing to settle on
                    }
                    switchTime = m_SNSDacSwitchTime; // SNS switch
                }

                // how long has it been since this happened?
                // zero = settled, < 0 = not!
                long n = 10000; // actually max is often 6000
                // 10000 * 0.12 = 1200 ticks. At 100 ns per tick, that is a 120 µs settling window
                // after the switch.
                int nMaxSettlingTime = (int)System.Math.Ceiling(n * .12); // get whole number

                System.DateTime actualSettling = switchTime.AddTicks(nMaxSettlingTime);
                System.TimeSpan remainingSettlingTime = actualSettling - System.DateTime.Now;
                if (remainingSettlingTime > new System.TimeSpan(0))
                {
                    // The remaining TimeSpan is converted to microseconds. For example, 0.05 ms
                    // left queues 50 µs. Nothing is queued once the window has passed.
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(remainingSettlingTime.TotalMilliseconds * 1E3));
                }
            }
        }

        #endregion public interface

        #region event handlers

        /// <summary>
        /// Is the SNS connected Status Bar changed?
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ev"></param>
        void StatusUpdateHandler(System.Object obj, System.EventArgs ev)
        {
            if ( null == bh )
            {
                return;
            }

            if ( !bh.GetSNSConnected() )
            {
                // State changes only on a transition, so repeated connection events do not toggle
                // power or requeue settling.
                if ( m_SNSConnected )
                {
                    //  This is a switch to disconnected
                    m_SNSConnected = false;
                    setSNSPower( false ); //turn it back off.
                }
            }
            else if ( !m_SNSConnected ) //SNS-er status is connected
            {
                //  This is a switch to connected
                m_SNSConnected = true;
                if ( !NewDifCPLD() )
                {
                    // Older CPLD boards power up on connect so the DAC readback can be latched.
                    // Newer boards leave power alone until needed.
                    setSNSPower( true ); //south cross need to turn on auxSync power to letch read back value for the DAC
                }
            }
        }

        #endregion event handlers

        #region private methods

        /// <summary>
        /// gets the eeprom data and loads it into the member variable
        /// </summary>
        private void ReadEeprom()
        {
            // A fresh table is made on each call, so a format of None returns an empty table
            // rather than stale data.
            m_EepromData = new System.Collections.Hashtable();

            if ( m_EepromFormatType == NoiseSource.EepromFormatType.None )
            {
                return;
            }

            // sanity checking
            if ( ml_SNSeepromIndex.NumberOfBytes != SNSEEPROMINDEXLEN )
            {
                string msg = string.Format( "ToronadoNoiseSourceControl::ReadSNSCalData: {0}; Byte length error", ml_SNSeepromIndex.Name );
                throw new System.Exception( msg );
            }

            // get the header block to validate the SNS_id and P/N
            TwoBytesToShort bytevalue = new TwoBytesToShort();

            ml_SNSeepromIndex.Get( 2, bytevalue.Bytes, SNSHEADERBLOCKSIZE );
            // value is in MSB order
            short headerblocksize = IPAddress.NetworkToHostOrder( bytevalue.Value );

            // A zero header size means the index block read back as empty. Treating it as a real
            // size would make a zero-length buffer that the substring steps cannot use.
            if ( 0 == headerblocksize )
            {
                throw new System.Exception( "The device on SNS port is unresponsive" );
            }


            // next get the header block and validate that its really an N400xA-series SNS
            string header;
            byte[] buffer = null;
            try
            {
                buffer = new byte[headerblocksize];

                ml_SNSeeprom.Get( headerblocksize, buffer );
                // need all the characters up through P/N
                header = Encoding.ASCII.GetString( buffer, 0, SNSPERFREQPOINTSIZE );
            }
            finally
            {
                buffer = null;
            }

            // limits the string to the actual valid range
            string modelNumb  = header.Substring( SNSMODELNUMOFFSET, SNSMODELNUMLEN ).Trim();
            if ( modelNumb.StartsWith( "N400" ) )
            {
                // don't turn it off if we already have it on
                setSNSPower( true );
                m_isSNS = true;
            }
            else
            {
                m_isSNS = false;
                throw new Exception( "The device connected to the SNS port is not an Agilent, series N400xA SNS, or it is not fully connected!" );
            }

            // add to return data
            if ( m_EepromFormatType == NoiseSource.EepromFormatType.Vcal )
            {
                m_EepromData.Add( "ModelNumber", modelNumb );

                string serialNumb = header.Substring( SNSSERIALNUMOFFSET, SNSSERIALNUMLEN ).Trim();
                m_EepromData.Add( "SerialNumber", serialNumb );

                string calDate = header.Substring( SNSCALDATEOFFSET, SNSCALDATELEN ).Trim();
                m_EepromData.Add( "CalDate", calDate );

                // get the number of points
                // the first TWO bytes hold the size of exactly the header...
                ml_SNSeeprom.Get( 2, bytevalue.Bytes, headerblocksize );
                // value is in MSB order
                short nFreqPoints = IPAddress.NetworkToHostOrder( bytevalue.Value );

                // validate the size of the freq table
                ml_SNSeepromIndex.Get( 2, bytevalue.Bytes, 16 );	// Freq block length
                // value is in MSB order
                short freqblocksize = IPAddress.NetworkToHostOrder( bytevalue.Value );

                // Each frequency point takes 44 bytes and the block has a 4-byte prefix. For
                // example, 10 points require a block size of 444.
                if ( freqblocksize != (nFreqPoints * SNSPERFREQPOINTSIZE + 4) )
                {
                    string msg = string.Format( "ToronadoNoiseSourceControl::ReadSNSCalData: {0}; Freq Data Block Size error", ml_SNSeepromIndex.Name );
                    throw new System.Exception( msg );
                }
                m_EepromData.Add( "FreqPointsNumber", nFreqPoints );

                // In firmware 3.x, the frequency table entries are in the freq block of
                // the eeprom, but not in the index block (ie not) the eeProm().block_size
                // parameter. However, in firmware 2.x they were in the index block.
                // So, get the freq block from the eeprom directly.


                // fill in the Eeprom data successively
                ///  ***NOTE: Hashtable (freqMap) does not have the same order as in 
                ///  BIN file now, but this does not matter as long as the getSNS*
                ///  routines don't care about the order
                Hashtable freqMap = new Hashtable();
                for ( int i = 0; i < nFreqPoints; i++ )
                {
                    FourBytesToInt bytevaluesngl = new FourBytesToInt();
                    FloatToInt32 tmpsngl = new FloatToInt32();
                    
                    // freq is 4 bytes
                    ml_SNSeeprom.Get( 4, bytevaluesngl.Bytes, headerblocksize + 4 + (i * SNSPERFREQPOINTSIZE) );
                    // freq value is in MSB order
                    int key = IPAddress.NetworkToHostOrder( bytevaluesngl.Value );

                    // values are a single
                    ml_SNSeeprom.Get( 4, bytevaluesngl.Bytes, headerblocksize + 8 + (i * SNSPERFREQPOINTSIZE) );
                    // value is in MSB order
                    tmpsngl.Int32Field = IPAddress.NetworkToHostOrder( bytevaluesngl.Value );

                    // do floating point custom conversion
                    float value = tmpsngl.FloatField;
                    // Hashtable.Add throws if two points carry the same frequency, so a duplicate
                    // entry aborts the read.
                    freqMap.Add( key, value );
                }

                m_EepromData.Add( "FreqPointsTable", freqMap );
            }
            else if ( m_EepromFormatType == NoiseSource.EepromFormatType.File )
            {
                // Raw binary file format
                byte[] indexbytevalue = new byte[SNSEEPROMINDEXLEN];
                ml_SNSeepromIndex.Get( SNSEEPROMINDEXLEN, indexbytevalue );

                m_EepromData.Add( "EepromIndexLength", indexbytevalue.Length );
                m_EepromData.Add( "EepromIndex", indexbytevalue );

                // The data length is the end of the last block minus the index block, read from
                // two big-endian words. For example, an address of 0x0100 (256) and a size of
                // 0x0040 (64) give 256 + 64 - 33 = 287 bytes.
                int eepromdatalength = indexbytevalue[SNSLASTBLOCKADDR] * 256 /*word wide*/+ indexbytevalue[SNSLASTBLOCKADDR + 1] + indexbytevalue[SNSLASTBLOCKSIZE] * 256 + indexbytevalue[SNSLASTBLOCKSIZE + 1] - SNSEEPROMINDEXLEN;
                m_EepromData.Add( "EepromDataLength", eepromdatalength );
                byte[] datavalue = new byte[eepromdatalength];
                ml_SNSeeprom.Get( eepromdatalength, datavalue );

                m_EepromData.Add( "EepromData", datavalue );
            }

            // set default Dac major value
            ml_SNSeepromIndex.Get( 2, bytevalue.Bytes, SNSLASTBLOCKADDR );
            // The last block's address counts from the start of the whole EEPROM. The data EEPROM
            // excludes the 33-byte index block, so the index length is subtracted to get an offset
            // into the data EEPROM.
            short sneextblockstart = (short)(IPAddress.NetworkToHostOrder( bytevalue.Value ) - SNSEEPROMINDEXLEN);
            ml_SNSeeprom.Get( 2, bytevalue.Bytes, sneextblockstart );
            short c = IPAddress.NetworkToHostOrder( bytevalue.Value ); //IPAddress has MSB byte-swapping

            // The DAC default is applied on every successful read, for both Vcal and File formats.
            // setSNSDac ignores it when disconnected or in DNS mode.
            setSNSDac( c );
        }

        /// <summary>
        /// writes the eeprom from the passed in eeprom block
        /// </summary>
        /// <param name="eepromIndexBlk"></param>
        /// <param name="eepromDataBlk"></param>
        private void WriteEeprom( byte[] eepromIndexBlk, byte[] eepromDataBlk )
        {
            string msg;

            // sanity checking
            if ( ml_SNSeepromIndex.NumberOfBytes != SNSEEPROMINDEXLEN )
            {
                msg = string.Format( "ToronadoNoiseSourceControl::ReadSNSCalData: {0}; Byte length error", ml_SNSeepromIndex.Name );
                throw new System.Exception( msg );
            }

            // validate the eeprom index block and data block are the correct size
            if ( SNSEEPROMINDEXLEN != eepromIndexBlk.Length )
            {
                throw new System.Exception( "WriteEeprom(): Index Block length incorrect" );
            }

            // bytes are big-endian
            int eepromdatalength = eepromIndexBlk[SNSLASTBLOCKADDR] * 256 /*word wide*/+ eepromIndexBlk[SNSLASTBLOCKADDR + 1] + eepromIndexBlk[SNSLASTBLOCKSIZE] * 256 + eepromIndexBlk[SNSLASTBLOCKSIZE + 1] - SNSEEPROMINDEXLEN;
            if ( eepromdatalength != eepromDataBlk.Length )
            {
                throw new System.Exception( "WriteEeprom(): Data Block length incorrect" );
            }

            byte[] tmpIndex = null;
            byte[] tmpData = null;
            try
            {
                tmpIndex = new byte[SNSEEPROMINDEXLEN]; // because PUT messes with the data
                System.Buffer.BlockCopy( eepromIndexBlk, 0, tmpIndex, 0, eepromIndexBlk.Length );
                tmpData = new byte[eepromdatalength]; // because PUT messes with the data
                System.Buffer.BlockCopy( eepromDataBlk, 0, tmpData, 0, eepromDataBlk.Length );

                // The index block is written before the data block. Both lengths have already been
                // checked, so a length mismatch never leaves only one block written.
                ml_SNSeepromIndex.Set( SNSEEPROMINDEXLEN, tmpIndex );
                ml_SNSeeprom.Set( eepromdatalength, tmpData );
            }
            finally
            {
                tmpData = null;
                tmpIndex = null;
            }
        }

        /// <summary>
        /// sets the SNS DAC based on the cal data
        /// </summary>
        void setSNSDac( short arg )
        {
            // check valid state - src is GALAHAD's SrcShutdown
            if ( !m_SNSConnected || m_NStype == NoiseSource.NoiseSourceType.DNS )
            {
                return;
            }

            // The cached DAC value is updated even when the latch is unbound.
            if ( ml_SNSdac.Bound )
            {
                ml_SNSdac.Set( arg );
            }                           

            m_SNSdac = arg;
        }

        /// <summary>
        /// sets the SNS power state
        /// </summary>
        /// <param name="arg"></param>
        private void setSNSPower( bool arg )
        {
            if ( !m_ValidHardware )
            {
                return;
            }
            ml_SNSpower.Set( arg ? 1 : 0 );

            m_SNSPowerOn = arg;

            System.DateTime switchTime = System.DateTime.Now;
            // The interval is taken against the previous switch time before that time is
            // overwritten, which is how the short or long turn-on is chosen.
            double sleepTime = getSettlingTimeuSec( arg, switchTime - m_SNSPowerSwitchTime );
            m_SNSPowerSwitchTime = System.DateTime.Now;

            HadsHardwareSettling.Instance.QueueSettlingTimeuSec( (uint)sleepTime );
        }

        private void setDNSPower( bool arg )
        {
            if ( !m_ValidHardware )
            {
                return;
            }
            ml_DNSpower.Set( arg ? 1 : 0 );

            m_DNSPowerOn = arg;

            System.DateTime switchTime = System.DateTime.Now;
            double sleepTime = getSettlingTimeuSec( arg, switchTime - m_DNSPowerSwitchTime );
            m_DNSPowerSwitchTime = System.DateTime.Now;

            HadsHardwareSettling.Instance.QueueSettlingTimeuSec( (uint)sleepTime );
        }

        /// <summary>Function to check new DifCPLD latches</summary>
        bool NewDifCPLD()
        {	
            // The CPLD generation is looked up once and cached. -1 means not yet known, 1 means
            // control code version 5 or later, and 0 means an older single-CPLD board.
            if ( 0 > m_newCPLD )
            {
                if ( null == m_AdcSystem )
                {
                    // Without an ADC system the version cannot be read, so the hardware is marked
                    // invalid. The cache stays at -1, so the check repeats on the next call.
                    m_ValidHardware = false;
                    return false;
                }

                if ( 5 <= m_AdcSystem.ControlCodeVersion )
                {
                    m_newCPLD = 1;
                }
                else
                {
                    m_newCPLD = 0;
                }
            }

            return (0 == m_newCPLD) ? false : true;
        }

        /// <summary> 
        /// Calculate settling time for turn off/on based on interval since turn off/on
        /// </summary>
        /// <param name="turnon">Indicates turn on</param>
        /// <param name="interval">Time between switching</param>
        /// <returns>High voltage settling time in micro Sec</returns>
        private double getSettlingTimeuSec(bool turnon, System.TimeSpan interval)
        {
            if (!turnon)
            {
                return 80; // in latest model truns off in 80us
            }

            // smaller than 5s use short turnon
            if (5.0 >= interval.TotalSeconds)
            {
                return 20;
            }
            return 3000; // long turn on
        }

        /// <summary>
        /// Calculate settling time for turn on/off
        /// </summary>
        /// <param name="turnon">Indicates turn on</param>
        /// <returns>High voltage settling time in micro Sec</returns>
        private double getSNSSettlingTimeuSec(bool turnon)
        {
            if (!turnon)
            {
                return 80; // in latest model truns off in 80us
            }

            return 10;
        }
        #endregion private methods
    }
}

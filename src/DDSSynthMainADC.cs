/*
 * Reads loop-integrator voltages from a board ADC through managed latches and converts them to
 * signal voltages. Bind attaches every latch and resets the stored output offset to its 14.75
 * default. ADCVoffsetAlignment can then replace that offset with a measured one, and
 * ReadLoopIntegratorOutputVoltage uses whichever offset is current. Both public reads go through
 * ReadADCInputVoltage, which repeats latch reads until two consecutive counts settle.
 */
using System;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Physics.HardwareManagerWrapper;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
    public class DDSSynthMainADC : LogicalMeasHW
    {
        const double ADCInputEquivalentResistance = 909.090909090909;
        const double ADCCountToVoltageScaling = 0.0006103515625;
        /// <summary>
        /// Static, so setting ReadDelay on any instance changes the wait between ADC reads for
        /// every instance.
        /// </summary>
        private static double m_ReadDelay = 0.0005;   // 500us - default read delay for ADC readings

        #region Class constructor and member functions
        public ManagedLatch ml_TemperatureSensor;
        public ManagedLatch ml_LoopIntgOutVolt;
        public ManagedLatch ml_LoopIntgInVolt;
        public ManagedLatch ml_FirstDoublerPwrDet;
        public ManagedLatch ml_PretuneVolt;
        public ManagedLatch ml_MainCoilSenseVolt;
        public ManagedLatch ml_OffsetIFPwrDet;
        public ManagedLatch ml_DDSOutPwrDet;
        public ManagedLatch ml_MBCtrlPdPfdOpen;
        public ManagedLatch ml_MBCtrlPLLShort;
        private double m_ADCOutputVoltageOffset;

        #region Properties
        public double ReadDelay
        {
            get { return m_ReadDelay; }
            set { m_ReadDelay = value; }
        }
        #endregion

        #region Public Member Functions
        /// <summary>
        /// Each latch field must already be assigned, since every one is dereferenced here. Calling
        /// Bind again discards any offset found by an earlier alignment.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_ADCOutputVoltageOffset = 14.75;
            ml_TemperatureSensor.Bind(hwMgr);
            ml_LoopIntgOutVolt.Bind(hwMgr);
            ml_LoopIntgInVolt.Bind(hwMgr);
            ml_FirstDoublerPwrDet.Bind(hwMgr);
            ml_PretuneVolt.Bind(hwMgr);
            ml_MainCoilSenseVolt.Bind(hwMgr);
            ml_OffsetIFPwrDet.Bind(hwMgr);
            ml_DDSOutPwrDet.Bind(hwMgr);
            ml_MBCtrlPdPfdOpen.Bind(hwMgr);
            ml_MBCtrlPLLShort.Bind(hwMgr);
        }

        /// <summary>
        /// Both control latches are set before the read and cleared in the finally block, so they
        /// return to 0 even when the read throws. A measured offset is kept only inside 14.5 to
        /// 15.1. Outside that window, or on any exception such as an unstable reading, the 14.75
        /// default is used.
        /// </summary>
        public void ADCVoffsetAlignment()
        {
            ml_MBCtrlPdPfdOpen.Set(1);
            ml_MBCtrlPLLShort.Set(1);

            try
            {
                double INTGVoutIds, Voffset, Voffset_11k;
                // Reads channel 1 with a tolerance of 10 counts, tighter than the 20 used for the
                // normal integrator read.
                INTGVoutIds = ReadADCInputVoltage(1, 10);
                Voffset = INTGVoutIds * 1.0090909090909091e-3;
                Voffset_11k = 11.0e3 * Voffset + INTGVoutIds;

                if ((Voffset_11k < 14.5) || (Voffset_11k > 15.1))
                {
                    m_ADCOutputVoltageOffset = 14.75;
                }
                else
                {
                    m_ADCOutputVoltageOffset = Voffset_11k;
                }
            }
            catch
            {
                m_ADCOutputVoltageOffset = 14.75;
            }
            finally
            {
                ml_MBCtrlPdPfdOpen.Set(0);
                ml_MBCtrlPLLShort.Set(0);
            }
        }

        public double ReadLoopIntegratorOutputVoltage()
        {
            double INTGVout = ReadADCInputVoltage(1, 20);
            // The offset is divided by 11e3 to give the Io term; with the 14.75 default that is
            // about 1.341e-3.
            double INTGVout_volt = ComputeSignalVoltage(INTGVout, ADCInputEquivalentResistance, 10e3,
                m_ADCOutputVoltageOffset / 11e3);

            return INTGVout_volt;
        }
        #endregion
        #region Private Member Functions

        ///<summary>
        /// Read ADC input voltage
        ///</summary>
        private double ReadADCInputVoltage(int chan, int maxDev)
        {
            ManagedLatch latch = null;

            switch (chan)
            {
                case 0:
                    latch = ml_TemperatureSensor;
                    break;
                case 1:
                    latch = ml_LoopIntgOutVolt;
                    break;
                case 2:
                    latch = ml_LoopIntgInVolt;
                    break;
                case 3:
                    latch = ml_FirstDoublerPwrDet;
                    break;
                case 4:
                    latch = ml_PretuneVolt;
                    break;
                case 5:
                    latch = ml_MainCoilSenseVolt;
                    break;
                case 6:
                    latch = ml_OffsetIFPwrDet;
                    break;
                case 7:
                    latch = ml_DDSOutPwrDet;
                    break;
            }
            // Makes up to nine reads in total: the first one below plus at most eight retries. A
            // pair is accepted once its counts differ by at most maxDev. Otherwise the newer count
            // becomes the reference and the loop waits ReadDelay again.
            int numTries = 0;
            ushort adcVal = 0;
            ushort lastVal = 0;

            // get first value
            latch.Get(ref lastVal);

            // gets repeated ADC values until they're only within maxDev of each other, or fail
            // after 8 tries
            do
            {
                SystemTimer.Tarry(ReadDelay);
                latch.Get(ref adcVal);
                if (Math.Abs(lastVal - adcVal) <= maxDev)
                    break;
                numTries++;
                // After the eighth failure lastVal is left unchanged, so the exception reports the
                // last two counts that were compared.
                if (numTries < 8)
                    lastVal = adcVal;
            } while (numTries < 8);

            if (numTries < 8)
            {

                // take the average of the adcVal and last val as an integer ADC count
                int evalADC = (lastVal + adcVal) / 2;
                return evalADC * ADCCountToVoltageScaling;
            }
            else
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("   DDSSynthMainADC::ReadADC(chan) - Unstable ADC reading. ");
                sb.Append("adcVal= ");
                sb.Append(adcVal);
                sb.Append(", lastVal= ");
                sb.Append(lastVal);
                throw (new Exception(sb.ToString()));
            }
        }

        ///<summary>
        /// Compute measured voltage from loop integrator to remove 
        /// ADC input network and circuit effects
        ///</summary>
        private double ComputeSignalVoltage(double adcVolt, double Req, double Ri, double Io)
        {
            // Removes the Io term from the input current adcVolt/Req, then scales the result by
            // Ri.
            double siginVolt = (adcVolt / Req - Io) * Ri;

            return siginVolt;
        }
    }
    #endregion  // Private Member Functions
    #endregion  // Constructor and Public Member Functions

}

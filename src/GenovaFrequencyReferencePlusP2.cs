using System;
using System.Linq;

using Agilent.Physics.Timing;
using Agilent.Physics.Logging;
using Agilent.Physics.BasicMath;

namespace HADS
{
    /// <summary>
    /// Adds an input attenuator with steps 0..31 and a doubler-voltage readback. These level the
    /// reference before it reaches the loop.
    /// </summary>
    public class GenovaFrequencyReferencePlusP2 : GenovaFrequencyReferencePlusP1
    {

        private const int        MAXTIMEBASEATTENUATION      = 31;
        private const double     TimebaseDetectorVoltageScaling      = 0.1511;

        private const int DiagMuxExtTimebaseVoltageLatchValue = 0;
        private const int DiagMuxIntTimebaseVoltageLatchValue = 1;

        private const double     ExtRefAmpTargetPower        = 0.8720125;

        public ManagedLatch TimebaseAttenuatorLatch;
        public ManagedLatch Timebase20MHzDoublerAdc;

        /// <summary>
        /// Reading the external level leaves the diagnostic mux on the internal timebase channel
        /// afterwards.
        /// </summary>
        public double ExternalRefVoltage
        {
            get
            {
                double ret = ReadDiagADC(DiagMuxExtTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling);
                DiagMuxLatch.Set(DiagMuxIntTimebaseVoltageLatchValue);
                return ret;
            }
        }

        public override int TimeBaseSourceAttenuation
        {
            get
            {
                int ret;
                ret = (int)TimebaseAttenuatorLatch.Value;
                return ret;
            }
        }

        protected double Timebase20MHzDoublerVoltage
        {
            get
            {
                int rawTimebase20MHzDoublerAdc = (int)Timebase20MHzDoublerAdc.Value;
                return rawTimebase20MHzDoublerAdc * DiagADCCountToVoltScaling;
            }
        }

        private uint m_AttenuatorSetting = 0;

        /// <summary>
        /// Values above 31 are clamped. The latch is written only when the value changes, or when
        /// m_sync forces a write.
        /// </summary>
        protected uint AttenuatorSetting
        {
            get
            {
                return m_AttenuatorSetting; 
            }
            
            set
            {
               if ((value != m_AttenuatorSetting) || m_sync)
               {
                m_AttenuatorSetting = Math.Min(value,(uint) MAXTIMEBASEATTENUATION);
                TimebaseAttenuatorLatch.Set (m_AttenuatorSetting);
               }
            } 
        }

        public override void Bind (HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            TimebaseAttenuatorLatch.Bind(hwMgr);
            Timebase20MHzDoublerAdc.Bind(hwMgr);
        }

        /// <summary>
        /// m_sync forces the zero to reach the hardware even when the cached value is already 0.
        /// Without it, the latch could keep a stale power-on value.
        /// </summary>
        public override void Init()
        {
            base.Init();
            m_sync = true;
            AttenuatorSetting = 0;
            m_sync = false;
        }

        /// <summary>
        /// A 10 MHz reference, or a 100 MHz reference with phase sync off, keeps the multiplier
        /// path so the lock is not disturbed. The &amp;&amp; binds only to the 100 MHz test, so 10
        /// MHz goes this way whatever RefSyncPhaseEnable is. Any other external frequency is
        /// divided down, and the fractional-N sweep is set up at twice the phase-detector
        /// frequency, starting from 600 MHz.
        /// </summary>
        protected override void ProgramDividerAndPresto()
        {
            switch (m_TimebaseSource)
            {

                case GenovaFrequencyReference.TimebaseSource.ExternalReference:

                    //try to avoid the risk of programming divider and presto when 
                    //locking with external reference, since it could cause temporary
                    //loss of phase lock
                    if (((ExternalReferenceFrequency == 10.0E6) ||
                         (ExternalReferenceFrequency == 100.0E6) && (RefSyncPhaseEnable==false)))
                    {
                        EnableHighPerformanceMode();
                        break;
                    }

                    TimebaseMultEnabled = false;
                    ReferenceDivider    = FindFreqDividerNumber(ExternalReferenceFrequency);

                    ClearReferenceAttenuation();

                    // ReferenceDivider must be nonzero here.
                    m_PhaseDetFreq      = ExternalReferenceFrequency / ReferenceDivider;
                    PllDivideMode       = PllDivMode.Div2;

                    ReferenceLOFracNSweepInfo sweepInfo = new ReferenceLOFracNSweepInfo(2.0 * m_PhaseDetFreq);
                    sweepInfo.Start.Freq = 600.0E6;

                    m_FracN.SetupSweep(sweepInfo);

                    break;

                case GenovaFrequencyReference.TimebaseSource.AutoSenseExternalReference:
                    break;

                    case GenovaFrequencyReference.TimebaseSource.InternalReference:
                    case GenovaFrequencyReference.TimebaseSource.ExternalPulseReference:

                    EnableHighPerformanceMode();
                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Writes AttenuatorSetting and TimebaseMultGainLatch, and waits between steps so the
        /// doubler voltage settles before it is read.
        /// </summary>
        protected void SetupReferenceAttenuation()
        {
            //No matter what the case is, we are not going to
            //auto-range the external reference amplitude.  The doubler is
            //only rated to 125 MHz, and is highly inefficient at higher
            //frequencies.  Instead, for high frequency sources, the user will
            //be required to manually adjust the level of the input reference.  
            //This will be specified in our manual and through documentation.
            if ((m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.InternalReference) ||
                (m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.ExternalPulseReference))
            {
                // Setup for internal doubler - doubler is not needed/used for an AC-coupled external reference
                TimebaseMultGainLatch.Set(0);
                // Starts at 4 so the loop below can move the attenuator either way. Its guard
                // stops at 0 or 31.
                AttenuatorSetting = 4;

                //Needs to tarry for a bit
                SystemTimer.Tarry((double)0.002);
                double doublerVoltage = Timebase20MHzDoublerVoltage;

                // DCTs have shown the need to loop here and change the attenuator for internally 
                // generated references too, and ensure we are centered in our test limits.  The attenuation
                // must be set precisely.
                int numTries = 0;
                // The target is 0.2 to 0.5 V, with at most 3 corrections. For example, 0.25 V at a
                // setting of 4 gives 20*log10(2) = 6.02 dB, so 4-6.02 clips to 0. A reading of 0 V
                // makes the log infinite, and the setting then clips to 0.
                while(((doublerVoltage < 0.2) || (doublerVoltage > 0.5)) &&
                      ((AttenuatorSetting > 0) && (AttenuatorSetting < 31)) &&
                      (numTries++ < 3))
                {
                    double desiredVoltage = 0.5;    // Desired voltage (V)
                    double calculatedAttenuation = 20.0 * Math.Log10(desiredVoltage / doublerVoltage);
                    double newAttenuator = AttenuatorSetting - calculatedAttenuation;   // Calculate new attenuator setting
                    newAttenuator = (newAttenuator < 0) ? 0.0 :             // Clip new setting
                                ((newAttenuator > 31) ? 31 :                // to legal limits 
                                Math.Ceiling(newAttenuator));               // and Ceil() it to ensure it is a whole number
                    AttenuatorSetting = (uint)newAttenuator;

                    //Needs to tarry for a bit
                    SystemTimer.Tarry((double)0.002);
                    doublerVoltage = Timebase20MHzDoublerVoltage;
                }
                
                // numTries counts the failed final test too, so 3 can mean the limit was reached
                // even when the third correction succeeded.
                if (numTries >= 3)
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Unable to setup attenuator for Internal reference in three tries");
                }
            }
            else if (ReferenceDivider == 1)
            {
                // Setup for PLL directly off of external reference (no divider)
                bool deSync = (TimebaseMultGainLatch.Value != 0);
                TimebaseMultGainLatch.Set (0);
                
                //If we are turning off the doubler that could cause temporary unlock
                if(deSync)
                {
                    SystemTimer.Tarry((double)0.001);
                }
                	
                // If this external reference does not have an output impedance of 50 ohms, 
                // we will compute the level prior to attenuation and try to never exceed 
                // 4 dBm on the back panel.  This allows some tolerance for some external 
                // references that might drift in output level for some reason.
                double TimebaseSourceInputPwrDbm = CalculateExternalRefInputPower();
                bool ok = false;
                
                // Does this input require attenuation to meet the level spec?
                if(TimebaseSourceInputPwrDbm >= 4.0)
                {
                    // No attenuation
                    AttenuatorSetting = 0;
                    // Make sure the attenuator has time to settle
                    SystemTimer.Tarry((double)0.002);
                    double settledVoltage = Timebase20MHzDoublerVoltage;
                    if (settledVoltage > 0.2) // AC-coupled sources have very high impedance, Vx2 rises rapidly with attenuation
                    {
                        ok = true;
                    }
                }

                if(!ok)
                {
                    // The input level source does not meet the amplitude stability spec
                    // or thae input amplitude is low and unstable, so we use the FP Amp
                    // Set level at minimum value for stability: Min FP Gain and Max Atten.
                    AttenuatorSetting = 3;
                    TimebaseMultGainLatch.Set (1);
                
                    // Let the voltage be read from an accurate DAC reference					
                    SystemTimer.Tarry((double)0.01);
                }
                
                //Initially, we found the hardware could not reliably distinguish levels that weren't
                //stable.  Thus they would be calculated to be still below 4 dBm.
                int tries = 0;
                double doublerVoltage = Timebase20MHzDoublerVoltage;
                // Aims for ExtRefAmpTargetPower and runs at most 5 times. Errors within 1 dB are
                // left alone, since one step is about 1 dB. The loop exits once the doubler reads
                // 0.44 to 0.5 V.
                while(!ok && (tries++ < 5) && (AttenuatorSetting > 0) && (AttenuatorSetting < 31))
                {
                    // Calculate input power and correct attenuator setting to meet 4 dBm target spec
                    double inputPwrDbm = CalculateEquivalentInputPower(doublerVoltage);
                    double atnValFrmPwr = ExtRefAmpTargetPower - inputPwrDbm;
                    
                    // Values less than 1.0 dB (thus is basically our resolution in setting our atn) 
                    // won't be adjusted.  We are change less than one atn setting
                    if(Math.Abs(atnValFrmPwr) > 1.0)
                    {
                        // For example, a setting of 3 that is 2.5 dB low gives ceil(3-(-2.5)) = 6.
                        // This is then clamped to 0..31.
                        int atenVal =  (int)(Math.Ceiling(AttenuatorSetting - atnValFrmPwr));
                        if(atenVal<0)                              	//limit for extreme cases
                            atenVal = 0;
                        else if(atenVal > MAXTIMEBASEATTENUATION)
                            atenVal = MAXTIMEBASEATTENUATION;
                        AttenuatorSetting = (uint)atenVal;          //And update the atten value...if required
                    }
                    
                    // Wait for the input power change output power of the attenuator to register
                    SystemTimer.Tarry((double)0.002);
                    doublerVoltage = Timebase20MHzDoublerVoltage;
                    if((doublerVoltage >= 0.44) && (doublerVoltage <= 0.5))  //limit for input power
                    {
                        ok = true;     // exit loop if atn setting is no longer being changed
                    }
                }
                
                // The trace also needs ok to be false, so success on the fifth try is not
                // reported.
                if(!ok && tries >= 5)
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Unable to setup attenuator for External reference in five tries");
                }
            }
            else
            {
                // Setup for external source divided ending up at 10 MHz PLL (Fout=6.25 GHz)
                // No attenuation required!
                AttenuatorSetting = 0;
            }
        }

        protected void ClearReferenceAttenuation()
        {
            //There are no requirements to protect against high voltages or high
            //frequencies, so just disable this thing since we won't use it anymore,
            //so we don't have to do any calculations of any sort.
            TimebaseAttenuatorLatch.Set (0);
        }

        /// <summary>
        /// In High performance indoor mode is used to use both multiplier and presto
        /// </summary>
        private void EnableHighPerformanceMode()
        {
            if (InternalRefEnabled ||
                (InternalRefEnabled == false) && (ExternalReferenceFrequency == 10.0E6))
            {
                TimebaseMultEnabled = true;
            }
            else
            {
                TimebaseMultEnabled = false;
            }
            ReferenceDivider = 1;
            SetupReferenceAttenuation();
            PllDivideMode = PllDivMode.Div6;
            m_PhaseDetFreq = 100.0E6;
        }
        
        /// <summary>
        /// Waits until two successive raw ADC reads differ by fewer than 10 counts, for at most 11
        /// polls. It then applies a cubic in the natural log of a fresh read, with coefficients
        /// that depend on frequency. A raw read of 0 makes the log negative infinity. Afterwards
        /// the mux is left on channel 1.
        /// </summary>
        private double CalculateExternalRefInputPower()
        {
            double freqMHz = ExternalReferenceFrequency / 1.0e6;
            
            double serAdj = -0.0009624703 * freqMHz + 0.2522954;
            double phyAdj = 0.01623512 * freqMHz - 4.085434;
            double issueAdj = -0.09019944 * freqMHz + 27.99064;
            double bias = 0.1845949 * freqMHz - 81.25266;

            double volts;
            int rawVal =(int)ReadDiagADCRaw(DiagMuxExtTimebaseVoltageLatchValue);
            bool stable = false;
            int count = 0;
            //Wait until the values are close to one another.
            //The voltages seem to be very hard to settle.
            do
            {
                SystemTimer.Tarry((double)0.0003);
                volts = (int)ReadDiagADCRaw(0);
                if ((Math.Abs(volts - rawVal)) < 10)
                {
                    stable = true;
                }
                rawVal = (int)volts;
                count++;

            } while (stable == false && count <= 10);

            double lnVal = Math.Log(ReadDiagADCRaw(DiagMuxExtTimebaseVoltageLatchValue));

            DiagMuxLatch.Set (1);
            
            double inputPwr = serAdj * (lnVal * lnVal * lnVal) + phyAdj * (lnVal * lnVal) + issueAdj * lnVal + bias;
            return inputPwr;
       }

        // Convert a voltage to an equivalent input power level referenced to 
        // a 50 Ohm source.  Assumes that the voltage results from reading the
        // timebase doubler output through the internal 0.15 multiplier
        private double CalculateEquivalentInputPower(double voltage)
        {

            double equvivalentInputPower = 
                1382.81 * MathFunctions.FastPow(voltage, 5) - 
                2491.26 * MathFunctions.FastPow(voltage, 4) + 
                1767.81 * MathFunctions.FastPow(voltage, 3) -
                635.736 * MathFunctions.FastPow(voltage, 2) + 
                139.872 * voltage - 18.6153;

            return equvivalentInputPower;
        }
        


    }//end class GenovaFrequencyReferencePlusP2


}

//This file contains the following classes:
//1. AifVarAttenuator

using System.Diagnostics.CodeAnalysis;
using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Attenuator whose latch code equals the integer dB value, filled from the min, max and step
    /// fields.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification = "Grandfathered in")]
    public class AifVarAttenuator : Gain
    {
        #region public data member

        #region public virtual double MinAttenInDB [double]
        /// <summary>
        /// minimum atten value in db before mapping
        /// </summary>
        /// <remarks>
        /// <para><b>MinAttenInDB</b> indicates minimum atten value in db before mapping.</para> 
        /// </remarks>
        public double MinAttenInDB;

        #endregion

        #region public virtual double MaxAttenInDB [double]
        /// <summary>
        /// maximum atten value in db before mapping
        /// </summary>
        /// <remarks>
        /// <para><b>MaxAttenInDB</b> indicates maximum atten value in db before mapping.</para> 
        /// </remarks>
        public double MaxAttenInDB;

        #endregion

        #region public virtual double HwMinAttenInDB [public, double]
        /// <summary>
        /// polled minimum atten value in db before mapping
        /// </summary>
        public double HwMinAttenInDB;

        #endregion

        #region public virtual double HwMaxAttenInDB
        /// <summary>
        /// polled maximum atten value in db before mapping
        /// </summary>
        public double HwMaxAttenInDB;

        #endregion

        #region public virtual double RefAttenInDB [double]
        /// <summary>
        /// reference atten value in db before mapping
        /// </summary>
        /// <remarks>
        /// <para><b>RefAttenInDB</b> indicates reference atten value in db before mapping.</para> 
        /// </remarks>
        public double RefAttenInDB;

        #endregion

        #region public virtual double AttenStepInDB [double]
        /// <summary>
        /// step atten value in db before mapping
        /// </summary>
        /// <remarks>
        /// <para><b>AttenStepInDB</b> indicates step atten value in db before mapping</para> 
        /// </remarks>
        public double AttenStepInDB;                        // End public attribute

        #endregion

        #endregion

        #region bind method

        public override void Bind( HardwareManager hardwareManager )
        {
            // The value map must be full before the Min and Max setters below look up their latch
            // settings.
            BindBaseLatches( hardwareManager );

            // Inclusive step count; e.g. 0 to 31 dB in 1 dB steps gives 32 entries.
            int nSteps = (int)((MaxAttenInDB - MinAttenInDB) / AttenStepInDB ) + 1;
            double dAttenInDB = MinAttenInDB ;
            int iLatchValue = 0;

            for(int i = 0; i<nSteps; i++)
            {
                // The code is the dB value truncated toward zero; fractional steps make
                // neighbouring dB entries share a code.
                iLatchValue = (int) dAttenInDB;
                InitValueMap(dAttenInDB, iLatchValue);

                // Repeated addition can drift for non-integer steps, so later keys may not match
                // exact requested values.
                dAttenInDB += AttenStepInDB;

            } // End for loop

            //copy the value mapped  directly from SA analyzer to HaDaS
            MinValueInDB = MinAttenInDB;
            MaxValueInDB = MaxAttenInDB;
            HwMinValueInDB = HwMinAttenInDB;
            HwMaxValueInDB = HwMaxAttenInDB;
            RefValueInDB = RefAttenInDB;
            StepValueInDB = AttenStepInDB;
        }
        #endregion bind method

        #region HADS override methods

        #region init method

        public override void Init()
        {
            Sync = true;

            // Sync is raised so the reference value is written even if it already matches.
            CurrentValueInDB = RefValueInDB;

            Sync = false;
        }
        #endregion

        #endregion HADS override methods

        #region public virtual methods

        #region SetLatchNoSWLimit
        public virtual void SetLatchNoSWLimit(double valueInDB)
        {
            //1. Outer loop verifying the lower/upper bound for gain
            //2. Only set when necessary
            if (valueInDB > HwMaxValueInDB)
            {
                valueInDB = HwMaxValueInDB;
            }
            else if(valueInDB < HwMinValueInDB)
            {
                valueInDB = HwMinValueInDB;
            }
            
            
            SetLatch(ConvertToLatchValue(valueInDB));
        }
        #endregion

        #endregion

        #region protected virtual methods

        #region ConvertToLatchValue

        protected virtual int ConvertToLatchValue(double valueInDB)
        {
            int latchValue = (int)valueInDB;

            return latchValue;
        }
        #endregion

        #endregion
    }
}

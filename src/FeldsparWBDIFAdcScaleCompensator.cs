using HADS;
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics;
using System.Security.Cryptography;
using Agilent.Physics;
using static Agilent.CommonBaseband.HWControl.Filter;
using Agilent.CommonBaseband.DspLib;
using Agilent.SAPhysics.Interfaces10;
using System.Diagnostics.Contracts;
using Agilent.SAPhysics.Interfaces12;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.HWControl.RfIfControl;
using Agilent.Physics.NativeWrapper;
using Agilent.SAPhysics.Interfaces19;

namespace HADS
{
    /// <summary>
    /// The declared type of each attribute specifies the "kind" of compensator to assume in the XML.
    /// Transform compensators are passed independently into the callable hardware and allow it to perform
    ///     its own interpolation.
    /// Gain compensators extend the IAmplitudeCorrection.  They are passed to the hardware by interpolating
    ///     onto the current "grid".
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.TransformCompensator, CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class FeldsparWBDIFAdcScaleCompensator : Compensator
    {
        /// <summary>
        /// Defaults to 0.1 until replaced through Scale. The setter accepts any value unchecked,
        /// including zero and negative values.
        /// </summary>
        private double m_Scale;
        /// <summary>
        /// The tweaked type declaration has some information hiding.  For example, no frequency-aware 
        /// interaction is anticipated in this (frequency-agnostic) ADC tweak, but ha the option is there
        /// if needed, without changing the file format of stored csv xml files.
        /// </summary>
        public FeldsparWBDIFAdcScaleCompensator()
        {
            // The default applies whenever a stored setting does not supply a scale.
            m_Scale = 0.1;
        }

        public double Scale
        {
            get { return m_Scale; }
            set { m_Scale = value; }
        }

        /// <summary>
        /// Nothing is taken from the hardware manager. This compensator only carries the Scale
        /// value.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
        }
    }

}

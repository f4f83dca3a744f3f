using System;

namespace HADS
{
    /// <summary>
    /// Struct to save the information of attenuator breakpoints.
    /// </summary>
    public class AttenuatorBreakInfo : ICloneable
    {
        /// <summary>
        /// Enums of attenuator breakpoint information.
        /// </summary>
        public enum ABInfoData
        {
            /// <summary>
            /// Index of the start field.
            /// </summary>
            StartField,

            /// <summary>
            /// Index of the stop field.
            /// </summary>
            StopField,

            /// <summary>
            /// Index of the priority field.
            /// </summary>
            PriorityField,

            /// <summary>
            /// Number of fields.
            /// </summary>
            ElementCount,
        }

        /// <summary>
        /// The start frequency.
        /// </summary>
        public double Start;

        /// <summary>
        /// The stop frequency.
        /// </summary>
        public double Stop; 

        /// <summary>
        /// Priority level.
        /// </summary>
        public int Priority;

        #region ICloneable Members

        /// <summary>
        /// Clone a AttenuatorBreakInfo.
        /// </summary>
        public object Clone()
        {
            // The fields are all value types, so a shallow copy gives a fully independent copy.
            return MemberwiseClone();
        }

        #endregion
    }
}

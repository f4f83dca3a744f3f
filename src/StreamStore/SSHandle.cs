namespace HADS.StreamStore
{
    /// <summary>
    /// Type-safe wrapper that represents an open handle to a Stream Store XLR device.
    /// </summary>
    /// <remarks>
    /// This class is provided to explicitly 
    /// identify public and private methods that accept/return a stream store handle.
    /// </remarks>
    public class SSHandle
    {
        /// <summary>
        /// Stored unsigned; the int conversions reinterpret the same 32 bits, so a handle of
        /// 0xFFFFFFFF reads back as -1 and converts back unchanged.
        /// </summary>
        uint handle;

        private SSHandle(uint value)
        {
            handle = value;
        }

        #region Implicit conversion methods
        /// <summary>
        /// Converts the specified int value to it's equivalent SSHandle representation.
        /// </summary>
        public static implicit operator SSHandle(int value)
        {
            return new SSHandle((uint)value);
        }


        /// <summary>
        /// Converts SSHandle object to it's equivalent int representation.
        /// </summary>
        public static implicit operator int(SSHandle handle)
        {
            // Converting a null SSHandle to int or uint throws, because the field is read
            // directly.
            return (int)handle.handle;
        }
        /// <summary>
        /// Converts the specified uint value to it's equivalent SSHandle representation.
        /// </summary>
        public static implicit operator SSHandle(uint value)
        {
            return new SSHandle(value);
        }

        /// <summary>
        /// Converts SSHandle object to it's equivalent uint representation.
        /// </summary>
        public static implicit operator uint(SSHandle handle)
        {
            return handle.handle;
        }
        #endregion
    }
}

/*
 * Converts calibration values to and from the unsigned integer form kept in EEPROM. On the way
 * out, a double (or a float narrowed from it) is written into one field of a LogicalMeasHW helper
 * and read out of its integer field. That integer is put into network (big-endian) byte order and
 * read out again as an unsigned integer. The reverse overloads undo these steps, so a value
 * produced with UInt64 must be read with the UInt64 overload, and one produced with UInt32 with
 * the UInt32 overload.
 */
using System;
using System.Net;

namespace HADS
{
    public static class EepromConverter
    {
        public enum EepromDataType
        {
            UInt64,
            UInt32
        }

        /// <summary>
        /// Returns the UInt64Field or UInt32Field value boxed as object, so callers must unbox to
        /// the matching type. An enum value outside the two cases returns null. The UInt32 path
        /// narrows the double to float first, so precision beyond single precision is lost.
        /// </summary>
        public static object ConvertCalDataToEepromData(double value, EepromDataType toType = EepromDataType.UInt64)
        {
            object convertedValue = null;

            switch (toType)
            {
                case EepromDataType.UInt64:
                    {
                        LogicalMeasHW.DoubleToInt64 doubleToInt64 = new LogicalMeasHW.DoubleToInt64();
                        LogicalMeasHW.Int64ToUInt64 int64ToUInt64 = new LogicalMeasHW.Int64ToUInt64();

                        doubleToInt64.DoubleField = value;
                        // HostToNetworkOrder fixes the stored byte order as big-endian, so the
                        // EEPROM layout does not depend on the host's byte order.
                        int64ToUInt64.Int64Field = IPAddress.HostToNetworkOrder(doubleToInt64.Int64Field);
                        convertedValue = int64ToUInt64.UInt64Field;
                    }
                    break;
                case EepromDataType.UInt32:
                    {
                        LogicalMeasHW.FloatToInt32 floatToInt32 = new LogicalMeasHW.FloatToInt32();
                        LogicalMeasHW.Int32ToUInt32 int32ToUInt32 = new LogicalMeasHW.Int32ToUInt32();

                        floatToInt32.FloatField = (float)value;
                        int32ToUInt32.Int32Field = IPAddress.HostToNetworkOrder(floatToInt32.Int32Field);
                        convertedValue = int32ToUInt32.UInt32Field;
                    }
                    break;
            }

            return convertedValue;
        }

        /// <summary>
        /// Reverses the UInt64 path: NetworkToHostOrder restores host order before the integer is
        /// read back through the double field.
        /// </summary>
        public static double ConvertEepromDataToCalData(UInt64 value)
        {
            LogicalMeasHW.DoubleToInt64 doubleToInt64 = new LogicalMeasHW.DoubleToInt64();
            LogicalMeasHW.Int64ToUInt64 int64ToUInt64 = new LogicalMeasHW.Int64ToUInt64();

            int64ToUInt64.UInt64Field = value;
            doubleToInt64.Int64Field = IPAddress.NetworkToHostOrder(int64ToUInt64.Int64Field);
            return doubleToInt64.DoubleField;
        }

        /// <summary>
        /// Float counterpart of the overload above; widening its result to double does not bring
        /// back precision lost when the value was narrowed.
        /// </summary>
        public static float ConvertEepromDataToCalData(UInt32 value)
        {
            LogicalMeasHW.FloatToInt32 floatToInt32 = new LogicalMeasHW.FloatToInt32();
            LogicalMeasHW.Int32ToUInt32 int32ToUInt32 = new LogicalMeasHW.Int32ToUInt32();

            int32ToUInt32.UInt32Field = value;
            floatToInt32.Int32Field = IPAddress.NetworkToHostOrder(int32ToUInt32.Int32Field);
            return floatToInt32.FloatField;
        }
    }
}

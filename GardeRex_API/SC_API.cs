using GARDEREX_Library;
using GardeRex_Devices.TLP7000_H048;
using static GARDEREX_Library.Protocol;

namespace GardeRex_API
{
    /// <summary>
    /// a static class which encapsulates all API methods
    /// </summary>
    public static class SC_API
    {
        /// <summary>
        /// connect to the port
        /// </summary>
        /// <param name="baudRate">baudrate</param>
        /// <param name="portName">port name</param>
        /// <returns></returns>
        public static bool Connect(int baudRate, string portName)
        {
            // Any exception while setting the port name or speed, or while opening the port, is
            // reported as false, so the caller cannot tell which step failed.
            try
            {
                GARDEREX_Library.COM.PortName = portName;
                GARDEREX_Library.COM.BaudRate = baudRate;
                return COM.connect();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// disconnect the port
        /// </summary>
        /// <returns></returns>
        public static bool Disconnect()
        {
            try
            {
                return COM.disconnect();
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// various functions functions
    /// </summary>
    static class Misc
    {
        /// <summary>
        /// Converts a status word byte value value to a boolean flag
        /// </summary>
        /// <param name="value">word value</param>
        /// <param name="bDataBitIdx">bit index</param>
        /// <returns></returns>
        internal static bool ConvertStatusWord(object value, byte bDataBitIdx)
        {
            // Bits of a ushort[] are counted across words: index 18 reads word 18/16 = 1, bit
            // 18%16 = 2. A value of any other type returns false, and a null value throws.
            if (value.GetType() == typeof(ushort[]))
            {
                ushort wParam = ((ushort[])value)[(int)(bDataBitIdx / 16)];
                if (((wParam >> (int)(bDataBitIdx % 16)) & 0x1) == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (value.GetType() == typeof(ushort))
            {
                // For a single ushort, an index from 16 to 31 shifts every bit out and reads
                // false.
                ushort wParam = (ushort)value;
                if (((wParam >> bDataBitIdx) & 0x1) == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
    }
}

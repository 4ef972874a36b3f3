/*
 * Turns raw frame bytes into numbers: two bytes taken high byte first as an unsigned or signed
 * 16-bit value, then scaled by a multiplier and rounded; one byte shifted down by 50; or four
 * bytes read as a float in the machine's byte order.
 */
using System;

namespace GardeRex_Devices.StaticMethods
{
    /// <summary>
    /// Handle conversion 
    /// </summary>
    public static class RxDataConvert
    {
        public static double ReadAsUInt16(byte dH, byte dL, double multiplier, int round)
        {
            // For example, bytes 0x01 and 0x2C give 300, and a multiplier of 0.01 with round 2
            // gives 3.00.
            return Math.Round((ushort)((dH << 8) + dL) * multiplier, round);
        }

        internal static double ReadAsInt16(byte dH, byte dL, double multiplier, int round)
        {
            // Bytes 0xFF and 0x38 give -200 here, where the unsigned reader gives 65336.
            return Math.Round((Int16)((dH << 8) + dL) * multiplier, round);
        }

        internal static double ReadAsTemp(byte d)
        {
            var temp = (Int16)(d - 50);
            return temp;
        }

        internal static double ReadAsFloat(byte[] msg, byte startIndex)
        {
            return BitConverter.ToSingle(msg, startIndex);
        }
        
    }
}

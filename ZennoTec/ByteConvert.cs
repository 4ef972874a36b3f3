/*
 * Converts between byte arrays and hex text; StringToByteArray accepts either output form of
 * ByteToString, because it strips spaces, commas and 0x prefixes.
 */
using System;
using System.Text;

namespace ZennoTec
{
    public static class ByteConvert
    {
        public static string ByteToString(byte[] bytes, bool prefix)
        {
            StringBuilder hexString = new StringBuilder();

            if (prefix)
            {
                hexString.Append("0x");
                foreach (byte b in bytes)
                {
                    hexString.AppendFormat("{0:X2}", b);
                    hexString.Append(", 0x");
                }
                // Trims the trailing ", 0x" left by the loop, so {0x12, 0xAB} gives "0x12, 0xAB";
                // for an empty array the lone "0x" is removed as well.
                hexString.Remove(Math.Max(hexString.Length - 4, 0), Math.Min(4, hexString.Length));
            }
            else
            {
                foreach (byte b in bytes)
                {
                    hexString.AppendFormat("{0:X2}", b);
                }
            }
            return hexString.ToString();
        }

        public static byte[] StringToByteArray(string hexString)
        {
            string trimmedString = hexString.Replace(" ", "").Replace(",", "").Replace("0x", "");

            int strLength = trimmedString.Length;

            // Needs an even count of hex digits after trimming; an odd count makes the last
            // Substring throw.
            byte[] bytes = new byte[strLength / 2];

            for (int ii = 0; ii < strLength; ii += 2)
            {
                bytes[ii / 2] = Convert.ToByte(trimmedString.Substring(ii, 2), 16);
            }
            return bytes;
        }
    }
}

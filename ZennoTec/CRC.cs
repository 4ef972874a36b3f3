/*
 * Bitwise, MSB-first CRC routines that start from a caller-supplied value and process datalength
 * bytes of data one bit at a time. Each bit shifts the register left and XORs the polynomial when
 * the top bit was set.
 */
namespace ZennoTec
{
    public static class CRC
    {
        /// <summary>
        /// Calculates crc16 ccitt with polynomial x16 + x12 + x5 + 1 = 1021
        /// </summary>
        public static ushort CRC16_CCITT(ushort initVal, int datalength, byte[] data)
        {
            // No final XOR; with initVal 0xFFFF this is CRC-16/CCITT-FALSE, whose check value for
            // the ASCII text 123456789 is 0x29B1.
            ushort crc = initVal;

            for (int i = 0; i < datalength; i++)
            {
                // Each byte enters the high half of the register before its eight shifts.
                crc ^= (ushort)(((ushort)data[i] & 0xff) << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x1021;  //Polynomial
                    }
                    else crc <<= 1;
                }
            }
            return crc;
        }
        /// <summary>
        /// Same computation over data[startByte] through data[startByte + datalength - 1], so a CRC
        /// can be taken over part of a buffer.
        /// </summary>
        public static ushort CRC16_CCITT(ushort initVal, int datalength, byte[] data, int startByte)
        {

            ushort crc = initVal;

            for (int i = startByte; i < (startByte + datalength); i++)
            {
                crc ^= (ushort)(((ushort)data[i] & 0xff) << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x1021;  //Polynomial
                    }
                    else crc <<= 1;
                }
            }
            return crc;
        }
        /// <summary>
        /// Polynomial 0x07 with no final XOR; initVal 0 gives plain CRC-8, with check value 0xF4
        /// for 123456789.
        /// </summary>
        public static byte CRC8_CCITT(byte initVal, int datalength, byte[] data)
        {
            byte crc = initVal;

            for (int i = 0; i < datalength; i++)
            {
                crc ^= (byte)(data[i] & 0xff);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07;  //Polynomial
                    }
                    else crc <<= 1;
                }
                crc &= 0xff;
            }
            return crc;
        }
        /// <summary>
        /// Calculates crc8 SAE J1850 with polynomial x8 + x4 + x3 + x2 + 1 = 0x1D
        /// </summary>
        public static byte CRC8_SAEJ1850(byte initVal, int datalength, byte[] data)
        {
            // The result is inverted on return; with initVal 0xFF this matches CRC-8/SAE-J1850,
            // check value 0x4B.
            byte crc = initVal;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (byte)(data[i] & 0xff);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x1D;  //Polynomial
                    }
                    else crc <<= 1;
                }
                crc &= 0xff;
            }
            return (byte)~crc;
        }
        /// <summary>
        /// Calculates crc8 8H2F with polynomial x8 + x5 + x3 + x2 + x1 + 1 = 0x2F 
        /// </summary>
        public static byte CRC8_8H2F(byte initVal, int datalength, byte[] data)
        {
            // Also inverted on return; with initVal 0xFF this matches the AUTOSAR CRC-8 with
            // polynomial 0x2F, check value 0xDF.
            byte crc = initVal;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (byte)(data[i] & 0xff);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x2F;  //Polynomial
                    }
                    else crc <<= 1;
                }
                crc &= 0xff;
            }
            return (byte)~crc;
        }
    }
}

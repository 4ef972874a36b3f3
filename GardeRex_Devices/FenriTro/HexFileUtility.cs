/*
 * Reads product and subdevice ids, application revision and date, and bootloader revision from a
 * firmware image for one of three processor families. LoadFile must run first: it stores the path
 * and has BinaryFile turn the hex file into a byte array with a start address. Each getter then
 * takes one of two routes. A path ending in "bps" is re-read as text and the record for the info
 * address is parsed; any other path is read from the converted bytes at an offset from the start
 * address. ProcesorType picks field positions and byte order, and any exception makes a getter
 * return false.
 */
using System;
using ZennoTec;

namespace FenriTro
{
    public class HexFileUtility
    {
         public enum eProcesorType
        {
            ePIC32 = 0,
            eTexas = 1,
            eAtSam = 2,
        }


        /// <summary>
        /// Provides StartAddress after LoadFile; every binary-route offset is measured from it.
        /// </summary>
        BinaryFile binaryFile = new BinaryFile();

        private bool is32Bit;
        private byte[] binaryData;

        public string FilePath = "";
        /// <summary>
        /// Addresses of the application and bootloader info blocks; they must be set before the
        /// getters, and the "bps" route matches only their last four hex digits.
        /// </summary>
        public uint InfoAddressFw;
        public uint InfoAddressBld;
        /// <summary>
        /// Picks field positions and byte order in every getter; defaults to eTexas.
        /// </summary>
        public eProcesorType ProcesorType = eProcesorType.eTexas;

        public void LoadFile(string hexFilePath)
        {
            // Replaces path and image together; the "bps" route re-reads FilePath itself and uses
            // only the path.
            FilePath = hexFilePath;
            binaryFile.ReadHexFileAsBin(hexFilePath, out binaryData, out is32Bit);
        }

        //----------------------------------------------------------------------------------
        public bool GetAppId(out ushort subdeviceId, out ushort productId)
        {
            // Outputs start at zero, and the catch does not reset them, so an exception after one
            // output was set returns false with that value kept.
            subdeviceId = 0;
            productId = 0;
            try
            {
                // The extension check is case-sensitive, and a path shorter than three characters
                // throws, which the catch turns into false.
                if (FilePath.Substring(FilePath.Length - 3, 3).Equals("bps"))
                {
                    string[] lines = System.IO.File.ReadAllLines(FilePath);
                    // The search key is ":20", the last four hex digits of the address, then "09":
                    // InfoAddressFw 0x1D001000 gives "1000" and the key ":20100009". An address of
                    // fewer than four hex digits throws here and gives false.
                    string tmpPom = this.InfoAddressFw.ToString("X");
                    foreach (string line in lines)
                    {
                        if (line.IndexOf(":20" + tmpPom.Substring(tmpPom.Length - 4, 4) + "09") > -1)
                        {
                            // Data bytes start after the first nine characters and exclude the
                            // last two; each matching line overwrites the outputs, so the last
                            // match wins, and no match returns true with zeros.
                            byte[] bytesArr = ByteConvert.StringToByteArray(line.Substring(9, line.Length - 11));
                            switch (this.ProcesorType)
                            {
                                case eProcesorType.eTexas:
                                    // Texas fields are big-endian and PIC32 fields little-endian,
                                    // with PIC32 placing the second field four bytes on instead of
                                    // two; eAtSam is not read on this route and keeps zeros.
                                    productId = (ushort)((bytesArr[0] << 8) + bytesArr[1]);
                                    subdeviceId = (ushort)((bytesArr[2] << 8) + bytesArr[3]);
                                    break;
                                case eProcesorType.ePIC32:
                                    productId = (ushort)((bytesArr[1] << 8) + bytesArr[0]);
                                    subdeviceId = (ushort)((bytesArr[5] << 8) + bytesArr[4]);
                                    break;
                                case eProcesorType.eAtSam:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    switch (this.ProcesorType)
                    {
                        case eProcesorType.eTexas:
                            // For Texas and PIC32 the address difference is doubled to reach the
                            // byte index; AtSam uses it unchanged. With InfoAddressFw 0x110 and
                            // StartAddress 0x100 the Texas index is 32, so productId is byte 32
                            // shifted up 8 plus byte 33. An index outside binaryData, or a null
                            // binaryData when LoadFile was not called, throws and returns false.
                            productId = (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 1] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2] << 8));
                            subdeviceId = (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 3] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 2] << 8));
                            break;
                        case eProcesorType.ePIC32:
                            productId = (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 1] << 8));
                            subdeviceId = (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 4] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 5] << 8));
                            break;
                        case eProcesorType.eAtSam:
                            productId = (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress)] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 1] << 8));
                            subdeviceId = (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 2] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 3] << 8));
                            break;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        //----------------------------------------------------------------------------------
        public bool GetAppRevision(out byte appMajor, out byte appMinor, out byte appBuild)
        {
            appMajor = 0;
            appMinor = 0;
            appBuild = 0;
            try
            {
                if (FilePath.Substring(FilePath.Length - 3, 3).Equals("bps"))
                {
                    string[] lines = System.IO.File.ReadAllLines(FilePath);
                    
                    string tmpPom = this.InfoAddressFw.ToString("X");
                    foreach (string line in lines)
                    {
                        if (line.IndexOf(":20" + tmpPom.Substring(tmpPom.Length - 4, 4) + "09") > -1)
                        {
                            byte[] bytesArr = ByteConvert.StringToByteArray(line.Substring(9, line.Length - 11));
                            switch (this.ProcesorType)
                            {
                                case eProcesorType.eTexas:
                                    // Each output is a 16-bit field cast to byte, so only the low
                                    // byte survives: Texas bytes 0x00 0x05 at positions 4 and 5
                                    // give appMajor 5, while for PIC32 the low byte is the first
                                    // of each pair.
                                    appMajor = (byte)((bytesArr[4] << 8) + bytesArr[5]);
                                    appMinor = (byte)((bytesArr[6] << 8) + bytesArr[7]);
                                    appBuild = (byte)((bytesArr[8] << 8) + bytesArr[9]);
                                    break;
                                case eProcesorType.ePIC32:
                                    appMajor = (byte)((bytesArr[9] << 8) + bytesArr[8]);
                                    appMinor = (byte)((bytesArr[13] << 8) + bytesArr[12]);
                                    appBuild = (byte)((bytesArr[17] << 8) + bytesArr[16]);
                                    break;
                                case eProcesorType.eAtSam:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    switch (this.ProcesorType)
                    {
                        case eProcesorType.eTexas:
                            // As on the text route, only the low byte of each pair reaches the
                            // output, which is the second byte for Texas and the first for PIC32
                            // and AtSam.
                            appMajor = (byte)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 5] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 4] << 8));
                            appMinor = (byte)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 7] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 6] << 8));
                            appBuild = (byte)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 9] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 8] << 8));
                            break;
                        case eProcesorType.ePIC32:
                            appMajor = (byte)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 8] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 9] << 8));
                            appMinor = (byte)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 12] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 13] << 8));
                            appBuild = (byte)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 16] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 17] << 8));
                            break;
                        case eProcesorType.eAtSam:
                            appMajor = (byte)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 4] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 5] << 8));
                            appMinor = (byte)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 6] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 7] << 8));
                            appBuild = (byte)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 8] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 9] << 8));
                            break;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        //----------------------------------------------------------------------------------
        public bool GetAppDate(out ushort appDay, out ushort appMonth,out ushort appYear)
        {
            appDay = 0;
            appMonth = 0;
            appYear = 0;
            try
            {
                if (FilePath.Substring(FilePath.Length - 3, 3).Equals("bps"))
                {
                    string[] lines = System.IO.File.ReadAllLines(FilePath);

                    string tmpPom = this.InfoAddressFw.ToString("X");
                    foreach (string line in lines)
                    {
                        if (line.IndexOf(":20" + tmpPom.Substring(tmpPom.Length - 4, 4) + "09") > -1)
                        {
                            byte[] bytesArr = ByteConvert.StringToByteArray(line.Substring(9, line.Length - 11));
                            switch (this.ProcesorType)
                            {
                                case eProcesorType.eTexas:
                                     // Texas keeps day and month in single bytes after a
                                     // big-endian year at 14 and 15; PIC32 stores the year
                                     // little-endian at 28 and 29 and day and month at 32 and 33.
                                     appDay=bytesArr[17];
                                     appMonth=bytesArr[16];
                                     appYear = (ushort)((bytesArr[14] << 8) + bytesArr[15]);
                                    break;
                                case eProcesorType.ePIC32:
                                     appDay=bytesArr[32];
                                     appMonth = bytesArr[33];
                                     appYear = (ushort)((bytesArr[29] << 8) + bytesArr[28]);
                                    break;
                                case eProcesorType.eAtSam:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    switch (this.ProcesorType)
                    {
                        case eProcesorType.eTexas:
                            appDay = binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 17];
                            appMonth = binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 16];
                            appYear = (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 15] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 14] << 8));
                            // Only on this branch, a year above 8000 is read as a value whose hex
                            // digits are decimal digits: year bytes 0x20 0x24 give 0x2024 = 8228,
                            // whose text "2024" parses to 2024, and day 0x15 becomes 15. A hex
                            // digit A to F makes Convert throw, and the method returns false.
                            if (appYear > 8000)
                            {
                                appDay = Convert.ToUInt16(appDay.ToString("X"));
                                appMonth = Convert.ToUInt16(appMonth.ToString("X"));
                                appYear = Convert.ToUInt16(appYear.ToString("X"));
                            }
                            break;
                        case eProcesorType.ePIC32:
                            appDay = binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 32];
                            appMonth = binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 33];
                            appYear = (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 28] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) * 2 + 29] << 8));
                            break;
                        case eProcesorType.eAtSam:
                            // AtSam uses the offset undoubled, with a little-endian year at +14
                            // and +15 and then day and month at +16 and +17.
                            appDay = binaryData[(InfoAddressFw - binaryFile.StartAddress) + 16];
                            appMonth = binaryData[(InfoAddressFw - binaryFile.StartAddress) + 17];
                            appYear = (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 14] + (ushort)(binaryData[(InfoAddressFw - binaryFile.StartAddress) + 15] << 8));
                            break;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        //----------------------------------------------------------------------------------
        public bool GetBldRevision(out byte bldMajor, out byte bldMinor)
        {
            bldMajor = 0;
            bldMinor = 0;
            try
            {
                if (FilePath.Substring(FilePath.Length - 3, 3).Equals("bps"))
                {
                    string[] lines = System.IO.File.ReadAllLines(FilePath);
                   
                    string tmpPom = this.InfoAddressBld.ToString("X");
                    foreach (string line in lines)
                    {
                        if (line.IndexOf(":20" + tmpPom.Substring(tmpPom.Length - 4, 4) + "09") > -1)
                        {
                            byte[] bytesArr = ByteConvert.StringToByteArray(line.Substring(9, line.Length - 11));
                            switch (this.ProcesorType)
                            {
                                case eProcesorType.eTexas:
                                     // The bootloader revision is found through InfoAddressBld,
                                     // with the same positions and low-byte truncation as the
                                     // application ids on this route.
                                     bldMajor = (byte)((bytesArr[0] << 8) + bytesArr[1]);
                                     bldMinor = (byte)((bytesArr[2] << 8) + bytesArr[3]);
                                    break;
                                case eProcesorType.ePIC32:
                                    bldMajor = (byte)((bytesArr[1] << 8) + bytesArr[0]);
                                     bldMinor = (byte)((bytesArr[5] << 8) + bytesArr[4]);
                                    break;
                                case eProcesorType.eAtSam:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    switch (this.ProcesorType)
                    {
                        case eProcesorType.eTexas:
                            // Shifting the high byte and then casting it to byte leaves zero, so
                            // each result is exactly one byte: offset*2+1 and +3 for Texas,
                            // offset*2 and +4 for PIC32, offset+18 and +20 for AtSam.
                            bldMajor = (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) * 2 + 1] + (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) * 2] << 8));
                            bldMinor = (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) * 2 + 3] + (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) * 2 + 2] << 8));
                            break;
                        case eProcesorType.ePIC32:
                            bldMajor = (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) * 2] + (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) * 2 + 1] << 8));
                            bldMinor = (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) * 2 + 4] + (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) * 2 + 5] << 8));
                            break;
                        case eProcesorType.eAtSam:
                            bldMajor = (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) + 18] + (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) + 19] << 8));
                            bldMinor = (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) + 20] + (byte)(binaryData[(InfoAddressBld - binaryFile.StartAddress) + 21] << 8));
                            break;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

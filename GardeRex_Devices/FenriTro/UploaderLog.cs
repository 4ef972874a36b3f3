/*
 * Builds fixed-layout byte records for a device upload log, and turns a buffer of such records
 * into a comma-separated text file. CreateLogDataVer1 fills the 32-byte layout that eLogVersion1
 * describes and stamps the local time into it. Savelog walks a buffer one record at a time. The
 * first byte of each record picks one of the eLogVersion enums; that enum's names, in value order,
 * give the column headers, and its member count gives the record length. A header row is written
 * only when the layout changes from the previous record, and explanatory notes are appended after
 * the data.
 */
using System;

namespace FenriTro
{
	public static class UploaderLog
	{
        #region Log Structure

        /// <summary>
        /// Record length in bytes. It equals the number of members in eLogVersion0, eLogVersion1
        /// and eLogVersion2, and that member count is what Savelog uses to step through a buffer.
        /// </summary>
        public const int LOG_SIZE_VER1 = 32;
        public const int LOG_SIZE_VER2 = 32;

        /// <summary>
        /// Written to byte 0 of the record built by CreateLogDataVer1. Savelog reads that byte and,
        /// for the value 1, decodes the record with eLogVersion1.
        /// </summary>
        public const byte LOG_VERSION1 = 1;
        public const byte LOG_VERSION2 = 1;

        /// <summary>
        /// Returns a new 32-byte record in the eLogVersion1 layout: version at offset 0,
        /// subdeviceId at 3 and again at 13, productId big-endian at 11 and 12, bootloader version
        /// at 14 and 15, application version at 16 to 18, and the time at 19 to 24. Every other
        /// byte is zero.
        /// </summary>
        public static byte[] CreateLogDataVer1(byte subdeviceId,
        ushort productId,
        byte bldMajor,
        byte bldMinor,
        byte appMajor,
        byte appMinor,
        byte appBuild)
        {

            // Read once, so that all six time fields come from the same local-time instant.
            DateTime now = DateTime.Now;

            // The year does not fit in one byte, so it is split into the century (Year / 100) and
            // the two-digit remainder (Year % 100).
            byte[] baRet =
            {
                LOG_VERSION1, 0x00, 0x00,    subdeviceId,            0, 0,  0, 0, 0, 0, 0,
                (byte)(productId >> 8),                                  (byte)productId, subdeviceId,
                bldMajor,                    bldMinor,
                appMajor,                    appMinor,          appBuild,
                (byte)(now.Year / 100),      (byte)(now.Year % 100),     (byte)now.Month, (byte)now.Day,   (byte)now.Hour, (byte)now.Minute,
                0, 0, 0, 0, 0, 0, 0  // 32 bytes
            };

            return baRet;
        }

        /// <summary>
        /// Returns only the six time bytes, in the order of offsets 1 to 6 of eLogVersion2, with no
        /// version byte in front.
        /// </summary>
        public static byte[] CreateLogDataVer2()
        {
            DateTime now = DateTime.Now;

            byte[] baRet = { (byte)(now.Year / 100),      (byte)(now.Year % 100),     (byte)now.Month, (byte)now.Day,   (byte)now.Hour, (byte)now.Minute
                                    };

            return baRet;
        }

        /// <summary>
        /// Each layout enum serves Savelog twice. Enum.GetNames returns the names sorted by value,
        /// so they line up with byte offsets as column headers, and the name count is the record
        /// length. In this layout byte 0 is a zero flag, so a record whose first byte is 0 is read
        /// with it.
        /// </summary>
        enum eLogVersion0
        {
            eLogZeroFlag = 0,
            eLogVersion = 1,
            eLogValidAppFlag = 2,
            eLogSubdeviceIdActual = 3,
            eLogProductIdHighActual = 4,
            eLogProductIdLowActual = 5,
            eLogBldMajorActual = 6,
            eLogBldMinorActual = 7,
            eLogFwMajorActual = 8,
            eLogFwMinorActual = 9,
            eLogFwBuildActual = 10,

            eLogReserve1 = 11,
            eLogReserve2 = 12,
            eLogReserve3 = 13,
            eLogReserve4 = 14,
            eLogReserve5 = 15,
            eLogReserve6 = 16,
            eLogReserve7 = 17,
            eLogReserve8 = 18,
            eLogReserve9 = 19,
            eLogReserve10 = 20,
            eLogReserve11 = 21,
            eLogReserve12 = 22,
            eLogReserve13 = 23,
            eLogReserve14 = 24,
            eLogReserve15 = 25,
            eLogReserve16 = 26,
            eLogReserve17 = 27,
            eLogReserve18 = 28,
            eLogReserve19 = 29,
            eLogReserve20 = 30,
            eLogReserve21 = 31,
        }

        enum eLogVersion1
        {
            eLogVersion = 0,
            eLogReserve1 = 1,
            eLogValidAppFlag = 2,
            eLogSubdeviceIdActual = 3,
            eLogProductIdHighActual = 4,
            eLogProductIdLowActual = 5,
            eLogBldMajorActual = 6,
            eLogBldMinorActual = 7,
            eLogFwMajorActual = 8,
            eLogFwMinorActual = 9,
            eLogFwBuildActual = 10,
            eLogProductIdHighNew = 11,
            eLogProductIdLowNew = 12,
            eLogSubdeviceIdNew = 13,
            eLogBldMajorNew = 14,
            eLogBldMinorNew = 15,
            eLogFwMajorNew = 16,
            eLogFwMinorNew = 17,
            eLogFwBuildNew = 18,
            eLogYearH = 19,
            eLogYearL = 20,
            eLogMonth = 21,
            eLogDay = 22,
            eLogHour = 23,
            eLogMinute = 24,
            eLogReserve2 = 25,
            eLogReserve3 = 26,
            eLogReserve4 = 27,
            eLogReserve5 = 28,
            eLogReserve6 = 29,
            eLogReserve7 = 30,
            eLogReserve8 = 31
        }

        enum eLogVersion2
        {
            eLogVersion = 0,

            eLogYearH = 1,
            eLogYearL = 2,
            eLogMonth = 3,
            eLogDay = 4,
            eLogHour = 5,
            eLogMinute = 6,

            eLogValidAppFlag = 7,
            eLogSubdeviceIdActual = 8,
            eLogProductIdHighActual = 9,
            eLogProductIdLowActual = 10,
            eLogBldMajorActual = 11,
            eLogBldMinorActual = 12,
            eLogFwMajorActual = 13,
            eLogFwMinorActual = 14,
            eLogFwBuildActual = 15,


            eLogSubdeviceIdNew = 16,
            eLogProductIdHighNew = 17,
            eLogProductIdLowNew = 18,
            eLogBldMajorNew = 19,
            eLogBldMinorNew = 20,
            eLogFwMajorNew = 21,
            eLogFwMinorNew = 22,
            eLogFwBuildNew = 23,

            eLogReserve1 = 24,
            eLogReserve2 = 25,
            eLogReserve3 = 26,
            eLogReserve4 = 27,
            eLogReserve5 = 28,
            eLogReserve6 = 29,
            eLogReserve7 = 30,
            eLogReserve8 = 31
        }

        /// <summary>
        /// Has only eight members, so a record whose first byte is 3 is read as an 8-byte record.
        /// </summary>
        enum eLogVersion3
        {
            eLogReserve1 = 0,
            eLogReserve2 = 1,
            eLogReserve3 = 2,
            eLogReserve4 = 3,
            eLogReserve5 = 4,
            eLogReserve6 = 5,
            eLogReserve7 = 6,
            eLogReserve8 = 7
        }

        /// <summary>
        /// Returns false without writing when a record starts with a byte other than 0 to 3, and
        /// also when the file write throws. Otherwise it writes the whole text in one call and
        /// returns true. An empty buffer produces a file that holds only the notes.
        /// </summary>
        public static bool Savelog(string path, byte[] logData)
        {
            string sOut = "";
            // -1 can never equal a byte value, so the first record always gets a header row.
            int iVersion = -1;
            int i = 0;
            int iSize = 0;
            bool bNewVersion = true;

            while (i < logData.Length)
            {
                if (iVersion != logData[i])
                {
                    bNewVersion = true;
                }
                else
                    bNewVersion = false;

                iVersion = logData[i];

                string[] saStructureMap = new string[0];
                if (iVersion == 0)
                    saStructureMap = Enum.GetNames(typeof(eLogVersion0));
                else if (iVersion == 1)
                    saStructureMap = Enum.GetNames(typeof(eLogVersion1));
                else if (iVersion == 2)
                    saStructureMap = Enum.GetNames(typeof(eLogVersion2));
                else if (iVersion == 3)
                    saStructureMap = Enum.GetNames(typeof(eLogVersion3));

                
                if (saStructureMap.Length != 0)
                {
                    iSize = saStructureMap.Length;

                    if (bNewVersion)
                    {
                        sOut += Environment.NewLine;

                        // Every name starts with the four characters eLog, which Substring(4)
                        // removes, so eLogVersion becomes the header Version.
                        foreach (string sName in saStructureMap)
                        {
                            sOut += sName.Substring(4, sName.Length - 4) + ",";
                        }

                        sOut += Environment.NewLine;
                    }

                    // Reads iSize bytes starting at i, so the buffer must end on a record
                    // boundary. Values are written in decimal. For example, two version-1 records
                    // of 32 bytes give one header row and two data rows, and i ends at 64.
                    for (int z = 0; z < iSize; z++)
                    {
                        sOut += logData[i + z] + ",";
                    }

                    sOut += Environment.NewLine;

                    i += iSize;
                }
                else
                {
                    return false;
                }

            }

            sOut += Environment.NewLine;
            sOut += "Note" + Environment.NewLine
                    + "Version - version of log" + Environment.NewLine
                    + "ZeroFlag - always set to zero for searching algoritmus in firmware" + Environment.NewLine
                    + "ValidAppFlag - 255 - no Application is written  0 - bad SHA256 of Application    1 - Application has correct SHA256" + Environment.NewLine
                    + Environment.NewLine
                    + "First log is writen after first start bootloader. " + Environment.NewLine
                    + "Log started with Version is writen at the start / end of upload sequence." + Environment.NewLine
                    + "Log started with ZeroFlag is writen after upload sequence (independently of success). This log is writen only on some types of bootloader";


            // Any exception from the write, such as one caused by a bad path, becomes a false
            // result.
            try
            {
                System.IO.File.WriteAllText(path, sOut);
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}

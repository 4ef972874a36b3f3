/*
 * Validates a numeric licence key and keeps the outcome in shared static fields that other code
 * reads, such as the licence level index checked by the TCP3500 device control. ReadLicenseFile
 * reads a dash-separated key from license.lic under the user's LocalApplicationData folder into
 * sCurrentUserLicenseKey and passes it to CheckLicenseKey. CheckLicenseKey XORs each hex part with
 * a mask derived from one fixed multiplier, accepts the key only when the check part cancels to
 * zero, and maps the decoded numbers to their positions in the lookup tables. WriteLicenseFile
 * writes sCurrentUserLicenseKey back in the same dash-separated form that ReadLicenseFile parses.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace JalraRen
{
    public static partial class License
    {
        /// <summary>
        /// Values run from 0 to 9 and are stored as the byte index in saLicLevels, in the same
        /// order as that table. CheckLicenseKey stores the matching array position, not this enum.
        /// </summary>
        public enum eLicenseLevelIdx
        {
            LIC_LEVEL_CUSTOMER_0 = 0,
            LIC_LEVEL_CUSTOMER_1,
            LIC_LEVEL_CUSTOMER_2,
            LIC_LEVEL_CUSTOMER_3,
            LIC_LEVEL_CUSTOMER_4,
            LIC_LEVEL_CUSTOMER_5,
            LIC_LEVEL_CUSTOMER_6,
            LIC_LEVEL_CUSTOMER_7,
            LIC_LEVEL_CUSTOMER_8,
            FENNEVEX,
        }

        /// <summary>
        /// Gives the byte index for each row of saProductFams; the order of the values matches that
        /// table.
        /// </summary>
        public enum eLicenseProductFamilyIdx
        {
            LIC_PRODUCT_FAMILY_0 = 0,
            LIC_PRODUCT_FAMILY_1,
            LIC_PRODUCT_FAMILY_2,
            LIC_PRODUCT_FAMILY_3,
            LIC_PRODUCT_FAMILY_4,
            LIC_PRODUCT_FAMILY_5,
            LIC_PRODUCT_FAMILY_6,
            LIC_PRODUCT_FAMILY_7,
            LIC_PRODUCT_FAMILY_8,
            LIC_PRODUCT_FAMILY_9,            
        }

        /// <summary>
        /// Gives the byte index for each row of saLicUserIds; the order of the values matches that
        /// table.
        /// </summary>
        public enum eLicenseUserIdx
        {
            LIC_USER_0 = 0,
            LIC_USER_1,
            LIC_USER_2,
            LIC_USER_3,
            LIC_USER_4,
            LIC_USER_5,
            LIC_USER_6,
            LIC_USER_7,
            LIC_USER_8,
            LIC_USER_9
        }

        /// <summary>
        /// Pairs a level index with the 16-bit level number that a decoded key must equal exactly
        /// for that level to be granted.
        /// </summary>
        public struct sLicenseLevel
        {
            public byte bLevelIdx;
            public UInt16 uiLevelNumber;

            public sLicenseLevel(byte _bLevelIdx, UInt16 _uiLevelNumber)
            {
                bLevelIdx = _bLevelIdx;
                uiLevelNumber = _uiLevelNumber;
            }
        }

        /// <summary>
        /// Pairs a user index with the 16-bit user id that a decoded key must equal exactly.
        /// </summary>
        public struct sLicenseUserId
        {
            public byte bUserIdx;
            public UInt16 uiUserId;
            public sLicenseUserId(byte _bUserIdx, UInt16 _uiUserId)
            {
                uiUserId = _uiUserId;
                bUserIdx = _bUserIdx;
            }
        }

        /// <summary>
        /// Pairs a product index with the 16-bit family id that a decoded key must equal exactly.
        /// </summary>
        public struct sProductFamily
        {
            public byte bProductIdx;
            public UInt16 uiProductFamilyId;

            public sProductFamily(byte _bProductIdx, UInt16 _uiProductFamilyId)
            {
                uiProductFamilyId = _uiProductFamilyId;
                bProductIdx = _bProductIdx;
            }
        }

        /// <summary>
        /// CheckLicenseKey also uses 65535 as the reset value for uiCurrentUserLicenseUserID. After
        /// a successful match that field instead holds a table position from 0 to 9.
        /// </summary>
        public const UInt16 USER_ID_NO_USER_DEFINED = 65535;

        public const UInt16 USER_ID_GARVOVEL = 0;
        public const UInt16 USER_ID_RALNEBEX = 1001;                

        /// <summary>
        /// Used as the reset value for uiCurrentUserProductFamily. The other family ids here,
        /// together with 16, 64, 128 and 256 in saProductFams, are each a single bit.
        /// </summary>
        public const UInt16 PRODUCT_FAMILY_ID_NONE = 255;
        public const UInt16 PRODUCT_FAMILY_ID_ALL = 32;
        public const UInt16 PRODUCT_FAMILY_ID_TCP3500 = 1;        
        public const UInt16 PRODUCT_FAMILY_ID_BPEU = 2;        
        public const UInt16 PRODUCT_FAMILY_ID_LORBEBEX = 4;
        public const UInt16 PRODUCT_FAMILY_ID_LORVOVEL = 8;

        /// <summary>
        /// These statics hold the result of the last CheckLicenseKey call and are read elsewhere.
        /// For example, the device control shows EEPROM write features only when the level index is
        /// 9.
        /// </summary>
        public static UInt16 uiCurrentUserLicenseLevel = 0;
        public static UInt16 uiCurrentUserLicenseUserID = USER_ID_NO_USER_DEFINED;
        public static UInt16 uiCurrentUserProductFamily = PRODUCT_FAMILY_ID_NONE;
        /// <summary>
        /// Human-readable licence state; CheckLicenseKey and ReadLicenseFile overwrite it.
        /// </summary>
        public static string sCurrentUserLicense = "Not Licensed";

        /// <summary>
        /// Holds the key as five hex text parts. sKeyC is never parsed, read from the file or
        /// written back, because its value is fixed in CheckLicenseKey.
        /// </summary>
        public struct LicenseKey
        {
            public string sKeyA;
            public string sKeyB;
            public string sKeyC;
            public string sKeyD;
            public string sKeyE;
        }
        
        /// <summary>
        /// Shared by ReadLicenseFile (fills it), CheckLicenseKey (normalises it on success) and
        /// WriteLicenseFile (saves it).
        /// </summary>
        public static LicenseKey sCurrentUserLicenseKey;

        /// <summary>
        /// Decodes parts A, B, D and E, checks them against one another, then looks up the decoded
        /// level, user and family in the three tables. It returns true and sets the status text
        /// only when the check value comes out as zero.
        /// </summary>
        public static bool CheckLicenseKey(LicenseKey sKey)
        {
            UInt16 uiLevelNumber = 0;
            UInt16 uiUserId = 0;
            UInt16 uiCRC = 0;
            UInt16 uiProductFamilyId = 0;

            //Levelnumber XOR multiplier
            //UIUser ID XOR multiplier
            //CRC of A & B & Checksum
            //Product family XOR multiplierv


            //parse string to integer numeric        
            UInt16 uiKeyA = System.Convert.ToUInt16(sKey.sKeyA, 16);
            // Convert.ToUInt16 with base 16 throws for non-hex text or a value above FFFF. This
            // happens before the reset below, so a failed parse leaves the previous licence fields
            // as they were, and the exception reaches the caller.
            UInt16 uiKeyB = System.Convert.ToUInt16(sKey.sKeyB, 16);
            UInt16 uiKeyC = 0;//fixed multiplier
            UInt16 uiKeyD = System.Convert.ToUInt16(sKey.sKeyD, 16);
            UInt16 uiKeyE = System.Convert.ToUInt16(sKey.sKeyE, 16);

            //init current license
            uiCurrentUserLicenseLevel = 0;
            // From here on, a key that fails the check leaves level 0, no user and no product
            // family.
            uiCurrentUserLicenseUserID = USER_ID_NO_USER_DEFINED;
            uiCurrentUserProductFamily = PRODUCT_FAMILY_ID_NONE;

            //fixed multiplier
            uiKeyC = 8968;

            //decode
            if (uiKeyC == 8968)
            {
                // The integer masks are 8968 / 3 = 2989, 8968 / 5 = 1793 and, for part E, 8968 / 2
                // = 4484. The division truncates, so 2989 * 3 gives 8967, not 8968.
                uiLevelNumber = (UInt16)(uiKeyA ^ (uiKeyC / 3));
                uiUserId = (UInt16)(uiKeyB ^ (uiKeyC / 5));

                // Shifts the user id into the high byte and keeps the low 16 bits. For example,
                // user 1000 gives 256000 % 65536 = 59392.
                UInt32 uiCRCIntermediate = ((UInt32)(uiUserId * 256)) % 65536;
                // This is zero only when part D equals level XOR shifted user XOR 8968, so a
                // change to part A or B also changes the part D that is needed.
                uiCRC = (UInt16)(uiKeyD ^ uiLevelNumber ^ uiCRCIntermediate ^ uiKeyC);

                uiProductFamilyId = (UInt16)(uiKeyE ^ (uiKeyC / 2));
            }

            //check integrity
            if (uiCRC == 0)
            {                
                // Every row is scanned, so if numbers repeat the last match wins. With no match
                // the reset values stay. The stored value is the position i, so a level number of
                // 6820 yields index 9.
                for (int i = 0; i < saLicLevels.Length; i++)
                {
                    if (uiLevelNumber == saLicLevels[i].uiLevelNumber)
                    {
                        License.uiCurrentUserLicenseLevel = (UInt16)i;
                    }
                }

                // Stores the table position of the matched user id; position 1 holds the 65535
                // entry.
                for (int i = 0; i < saLicUserIds.Length; i++)
                {
                    if (uiUserId == saLicUserIds[i].uiUserId)
                    {
                        License.uiCurrentUserLicenseUserID = (UInt16)i;
                    }
                }

                // Stores the table position of the matched family id. Position 0 is the "all"
                // entry with id 32.
                for (int i = 0; i < saProductFams.Length; i++)
                {
                    if (uiProductFamilyId == saProductFams[i].uiProductFamilyId)
                    {
                        License.uiCurrentUserProductFamily = (UInt16)i;
                    }
                }

                // The text shows the three indices, for example "Licensed - 9-2-0" for level 9,
                // user position 2 and family position 0.
                sCurrentUserLicense = "Licensed - " + uiCurrentUserLicenseLevel+ "-" + uiCurrentUserLicenseUserID + "-" + uiCurrentUserProductFamily;
                // Stores the parts again as four uppercase hex digits, so input "a" becomes "000A"
                // before WriteLicenseFile saves it.
                sCurrentUserLicenseKey.sKeyA = uiKeyA.ToString("X4");
                sCurrentUserLicenseKey.sKeyB = uiKeyB.ToString("X4");
                sCurrentUserLicenseKey.sKeyD = uiKeyD.ToString("X4");
                sCurrentUserLicenseKey.sKeyE = uiKeyE.ToString("X4");
                return true;
            }
            else
            {
                // Only the status text changes here; the numeric fields keep the reset values from
                // above.
                sCurrentUserLicense = "Not Licensed";
                return false;
            }
        }

        /// <summary>
        /// Lookup table for decoded level numbers; the array position is the level index that the
        /// rest of the program sees.
        /// </summary>
        public static sLicenseLevel[] saLicLevels =
            {
                new sLicenseLevel((byte)eLicenseLevelIdx.LIC_LEVEL_CUSTOMER_0, 2431),
                new sLicenseLevel((byte)eLicenseLevelIdx.LIC_LEVEL_CUSTOMER_1, 3646),
                new sLicenseLevel((byte)eLicenseLevelIdx.LIC_LEVEL_CUSTOMER_2, 5469),
                new sLicenseLevel((byte)eLicenseLevelIdx.LIC_LEVEL_CUSTOMER_3, 8203),
                new sLicenseLevel((byte)eLicenseLevelIdx.LIC_LEVEL_CUSTOMER_4, 12304),
                new sLicenseLevel((byte)eLicenseLevelIdx.LIC_LEVEL_CUSTOMER_5, 18456),
                new sLicenseLevel((byte)eLicenseLevelIdx.LIC_LEVEL_CUSTOMER_6, 27684),
                new sLicenseLevel((byte)eLicenseLevelIdx.LIC_LEVEL_CUSTOMER_7, 41526),
                new sLicenseLevel((byte)eLicenseLevelIdx.LIC_LEVEL_CUSTOMER_8, 62289),
                new sLicenseLevel((byte)eLicenseLevelIdx.FENNEVEX,        6820),
            };

        /// <summary>
        /// Lookup table for decoded user ids. USER_ID_GARVOVEL (0) is at position 0 and
        /// USER_ID_NO_USER_DEFINED at position 1.
        /// </summary>
        public static sLicenseUserId[] saLicUserIds =
            {
                new sLicenseUserId((byte)eLicenseUserIdx.LIC_USER_0,        USER_ID_GARVOVEL),
                new sLicenseUserId((byte)eLicenseUserIdx.LIC_USER_1,        USER_ID_NO_USER_DEFINED),
                new sLicenseUserId((byte)eLicenseUserIdx.LIC_USER_2,        1000),
                new sLicenseUserId((byte)eLicenseUserIdx.LIC_USER_3,        1127),
                new sLicenseUserId((byte)eLicenseUserIdx.LIC_USER_4,        1238),
                new sLicenseUserId((byte)eLicenseUserIdx.LIC_USER_5,        1397),
                new sLicenseUserId((byte)eLicenseUserIdx.LIC_USER_6,        3580),
                new sLicenseUserId((byte)eLicenseUserIdx.LIC_USER_7,        4650),
                new sLicenseUserId((byte)eLicenseUserIdx.LIC_USER_8,        7862),
                new sLicenseUserId((byte)eLicenseUserIdx.LIC_USER_9,        9871),
            };

        /// <summary>
        /// Lookup table for decoded product family ids. PRODUCT_FAMILY_ID_NONE (255) sits at
        /// position 1, while the reset value of uiCurrentUserProductFamily is 255 itself, not a
        /// position.
        /// </summary>
        public static sProductFamily[] saProductFams =
            {
                new sProductFamily((byte)eLicenseProductFamilyIdx.LIC_PRODUCT_FAMILY_0, PRODUCT_FAMILY_ID_ALL),
                new sProductFamily((byte)eLicenseProductFamilyIdx.LIC_PRODUCT_FAMILY_1, PRODUCT_FAMILY_ID_NONE),
                new sProductFamily((byte)eLicenseProductFamilyIdx.LIC_PRODUCT_FAMILY_2, PRODUCT_FAMILY_ID_TCP3500),
                new sProductFamily((byte)eLicenseProductFamilyIdx.LIC_PRODUCT_FAMILY_3, PRODUCT_FAMILY_ID_BPEU),
                new sProductFamily((byte)eLicenseProductFamilyIdx.LIC_PRODUCT_FAMILY_4, PRODUCT_FAMILY_ID_LORBEBEX),
                new sProductFamily((byte)eLicenseProductFamilyIdx.LIC_PRODUCT_FAMILY_5, PRODUCT_FAMILY_ID_LORVOVEL),
                new sProductFamily((byte)eLicenseProductFamilyIdx.LIC_PRODUCT_FAMILY_6, 16),
                new sProductFamily((byte)eLicenseProductFamilyIdx.LIC_PRODUCT_FAMILY_7, 64),
                new sProductFamily((byte)eLicenseProductFamilyIdx.LIC_PRODUCT_FAMILY_8, 128),
                new sProductFamily((byte)eLicenseProductFamilyIdx.LIC_PRODUCT_FAMILY_9, 256),
            };

        /// <summary>
        /// Loads and checks the stored key. It returns false only when the line cannot be split or
        /// parsed. A missing file, an empty first line or a key that fails the check all return
        /// true, and the licence state is then read from the static fields.
        /// </summary>
        public static bool ReadLicenseFile()
        {
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalraRen\\License\\license.lic"))
            {
                StreamReader file = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalraRen\\License\\license.lic");

                // Only the first line is used; any further lines are ignored.
                string line = file.ReadLine();
                if ((line != null) && (line.Length > 0))
                {
                    try
                    {
                        string sTemp;
                        // For a line such as 1A2B-3C4D-5E6F-7A8B, parts A, B and D are taken up to
                        // each dash in turn. A line with fewer than three dashes makes IndexOf
                        // return -1, so Substring throws and the catch runs.
                        sTemp = line.Substring(0, line.IndexOf("-"));
                        sCurrentUserLicenseKey.sKeyA = sTemp;
                        line = line.Remove(0, line.IndexOf("-") + 1);

                        sTemp = line.Substring(0, line.IndexOf("-"));
                        sCurrentUserLicenseKey.sKeyB = sTemp;
                        line = line.Remove(0, line.IndexOf("-") + 1);

                        sTemp = line.Substring(0, line.IndexOf("-"));
                        sCurrentUserLicenseKey.sKeyD = sTemp;
                        line = line.Remove(0, line.IndexOf("-") + 1);

                        // Part E is all the text left after the third dash, including any further
                        // dashes.
                        sCurrentUserLicenseKey.sKeyE = line;
                        line = line.Remove(0, line.IndexOf("-") + 1);

                        // The bool result is not used here; the outcome is stored in the static
                        // fields and in sCurrentUserLicense.
                        License.CheckLicenseKey(sCurrentUserLicenseKey);
                    }
                    catch
                    {
                        // The key parts are cleared, so a later WriteLicenseFile would write only
                        // three dashes.
                        sCurrentUserLicenseKey.sKeyA = "";
                        sCurrentUserLicenseKey.sKeyB = "";
                        sCurrentUserLicenseKey.sKeyD = "";
                        sCurrentUserLicenseKey.sKeyE = "";
                        file.Close();
                        return false;
                    }
                }
                // The reader is closed only on the success path and when the first line is empty;
                // the catch closes it on its own before it returns.
                file.Close();
                file.Dispose();
            }
            else
            {
                // A missing file leaves the numeric licence fields unchanged and returns true.
                sCurrentUserLicense = "Not Licensed";
            }
            return true;
        }

        /// <summary>
        /// Creates the JalraRen and License folders if needed, deletes any old license.lic and
        /// writes the current key parts. Any IO failure returns false and nothing is thrown.
        /// </summary>
        public static bool WriteLicenseFile()
        {
            try
            {
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalraRen"))
                {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalraRen");
                }
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalraRen\\License"))
                {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalraRen\\License");
                }
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalraRen\\License" + "\\license.lic"))
                {
                    File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalraRen\\License" + "\\license.lic");
                }
                StreamWriter file = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalraRen\\License" + "\\license.lic");
                // The output has the form A-B-D-E with no line ending, which is the single line
                // that ReadLicenseFile splits.
                file.Write(sCurrentUserLicenseKey.sKeyA + "-" + sCurrentUserLicenseKey.sKeyB + "-" + sCurrentUserLicenseKey.sKeyD + "-" + sCurrentUserLicenseKey.sKeyE);
                file.Close();
                file.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

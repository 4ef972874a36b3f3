/*
 * Reads one status flag out of packed 16-bit status words and returns it as a bool. Any failure,
 * such as an index past the end of the array, gives false.
 */
namespace ZennoTec
{
    public static class StatusFlagWordsToBool
    {

        public static bool ConvertWordToBool( byte index, ushort[] uiaStatusWords)
        {
            try
            {
                // The flag index picks the word with index / 16 and the bit with index % 16, so
                // index 19 reads bit 3 of word 1.
                if (((uiaStatusWords[index / 16] >> (index % 16)) & 1) == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch { }
            return false;
        }
        public static bool ConvertWordToBool(byte index, ushort uiaStatusWords)
        {
            try
            {
                // Single-word form that tests bit index of the given value directly.
                if ((uiaStatusWords>> index & 1) == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }


            }
            catch { }
            return false;
        }
    }
}

/*
 * Plain row of text fields: an address and its value as decimal, hex and ASCII.
 */
namespace JalraRen.BPEU2510
{
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }

    }
}

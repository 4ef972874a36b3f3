/*
 * Four settable strings forming one row of Eeprom.EepromContent, unchecked.
 */
namespace JalraRen.MELVIVEX
{
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec{ get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }
}

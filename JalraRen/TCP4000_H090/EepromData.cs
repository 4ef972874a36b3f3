/*
 * Holds one EEPROM table row entirely as strings, an address and three value texts; nothing here
 * converts between or checks them.
 */
namespace JalraRen.TCP4000_H090
{
    public class EepromData
    {
        public string sAddress
        {
            get;
            set;
        }
        public string sValDec
        {
            get;
            set;
        }
        public string sValHex
        {
            get;
            set;
        }
        public string sValAscii
        {
            get;
            set;
        }
    }
}

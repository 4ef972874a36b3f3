using System.Runtime.CompilerServices;

namespace JalraRen.TXP4000_1060G
{
    // Here we use automatic getter and setter methods, no boilerplate for OnPropertyChanged needed anymore
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
       
    }
}

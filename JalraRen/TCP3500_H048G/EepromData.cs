/*
 * Holds one EEPROM table row as strings, listed in Eeprom.EepromContent.
 */
namespace JalraRen.TCP3500_H048G
{
	// EEPROM entry
	public class EepromData
	{
		public string sAddress { get; set; }
		public string sValDec { get; set; }
		public string sValHex { get; set; }
		public string sValAscii { get; set; }
	}
}

/*
 * Test subclass of the device message class that fills its readback data with fixed sample values.
 */
using MelroLio;

namespace GardeRex_Devices.TLP7000_H048
{
    public class SerialComMessages_TLP7000_H048_Test : SerialComMessages_TLP7000_H048
    {
        //Constructor
        public SerialComMessages_TLP7000_H048_Test() : base()
        {
        }

        public void GetTestVals()
        {
            // Only slots 0, 1 and 29 are set; every other slot keeps its previous value.
            DevReadBackData.ReadBackValues[0].Value = 10.5;
            DevReadBackData.ReadBackValues[1].Value = 20.2;
            DevReadBackData.ReadBackValues[29].Value = 15;
        }
    }
}

/*
 * Ties one TCP4000_H090 unit on a TLS_4_90 device to its sub-address, its read-back binding data
 * and a view created for it.
 */
namespace JalraRen.TLS_4_90
{
    public class Device_TCP4000_H090
    {
        public Device_TLS_4_90 DeviceTLS;
        public byte subAddrTCP;
        public GardeRex_Devices.TLS_4_90.BindingData_TCP4000_H090 DevReadBackData;
        public ucData_TCP4000_H090 viewTCP4000_H090;


        public Device_TCP4000_H090(Device_TLS_4_90 devTLS, GardeRex_Devices.TLS_4_90.BindingData_TCP4000_H090 devReadBackData, byte subAddrTCP)
        {
            DeviceTLS = devTLS;
            this.subAddrTCP = subAddrTCP;
            DevReadBackData = devReadBackData;
            // The view is built last and receives this object, so it can reach the device and the
            // sub-address.
            viewTCP4000_H090 = new ucData_TCP4000_H090(this, devReadBackData);
        }

        public void SetAddressForGUI(byte bAddress)
        {
            // The address is kept in three places: this field, the binding data and the text box.
            // This method changes all three together.
            this.subAddrTCP = bAddress;
            this.DevReadBackData.SubAddrTCP = bAddress;
            this.viewTCP4000_H090.txtAddressTCP.Text = bAddress.ToString();
        }
    }
}

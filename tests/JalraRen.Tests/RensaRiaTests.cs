using System.Runtime.CompilerServices;
using GARDEREX_Library;
using GardeRex_API.Api_TCP3500_24S590;
using GardeRex_API.Api_TLP7000_H048;
using GardeRex_API.Api_TLS_4_90;
using GardeRex_Devices.TCP3500_24S590;
using GardeRex_Devices.TLP7000_H048;
using GardeRex_Devices.TLS_4_90;
using Xunit;

namespace JalraRen.Tests
{
    /// <summary>
    /// API library (GardeRex_API). On Linux no SerialComMessages_* can be
    /// built (its FenriTro.Uploader binds a WPF Visibility) and SerialCom cannot start (static
    /// DispatcherTimer), so the Api's read calls can't run; the reading side runs through the Api.
    /// </summary>
    public class RensaRiaTests
    {
        [Fact]
        public void TCP3500_24S590_GetFlagAndGetValue_ReadWhatTheRepliesFilledIn()
        {
            var api = new Api_TCP3500_24S590 { DevReadBackData = new BindingData_TCP3500_24S590() };
            api.DevReadBackData.StatusWordsError1[0] = 0x0008; // bit 3: eAC_Vin_OV
            api.DevReadBackData.ReadBackValues[(int)Protocol_TCP3500_24S590.eReadbackValue.eVout].Value = 24.5;

            Assert.True(api._GetFlag_ErrorIndicator1(Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eAC_Vin_OV));
            Assert.False(api._GetFlag_ErrorIndicator1(Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eAC_Vin_UV));
            Assert.Equal(24.5.ToString(), api._GetValue(Protocol_TCP3500_24S590.eReadbackValue.eVout));
        }

        [Fact]
        public void TLS_4_90_GetFlag_ReadsTheChosenSubUnitOnly()
        {
            var api = new Api_TLS_4_90 { DevReadBackDataTCPArray = new[] {
                new BindingData_TCP4000_H090(16), new BindingData_TCP4000_H090(17),
                new BindingData_TCP4000_H090(18), new BindingData_TCP4000_H090(19) } };
            api.DevReadBackDataTCPArray[1].StatusWordsPSUStatus[0] = 0x0004;

            Assert.True(api._GetFlag_PSUStatus(Protocol_TLS_4_90.eSubDeviceTCP.TCP2, Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus.eEnable));
            Assert.False(api._GetFlag_PSUStatus(Protocol_TLS_4_90.eSubDeviceTCP.TCP1, Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus.eEnable));
        }

        [Fact]
        public void ConnectToSerialPort_OpensTheGivenPortAndSpeed()
        {
            using var pty = new PtyPair();
            var tcp = new Api_TCP3500_24S590();
            var tls = new Api_TLS_4_90();
            // Its constructor needs WPF; connecting uses none of the fields it builds.
            var tlp = (Api_TLP7000_H048)RuntimeHelpers.GetUninitializedObject(typeof(Api_TLP7000_H048));
            foreach (Func<int, string, bool> connect in new Func<int, string, bool>[] {
                tcp._ConnectToSerialPort, tls._ConnectToSerialPort, tlp._ConnectToSerialPort })
            {
                COM.PortName = "/nonexistent/ttyRensaRia";
                COM.BaudRate = 115200;
                try
                {
                    // The call then reaches SerialCom, which cannot start here (see above).
                    Record.Exception(() => connect(9600, pty.PortA));
                    Assert.True(COM.comPortIsOpen());
                    Assert.Equal(9600, COM.BaudRate);
                }
                finally { COM.disconnect(); }
            }
        }
    }
}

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
    /// API library (001_RensaRia, assembly GardeRex_API). On Linux no SerialComMessages_* can be
    /// built (its FenriTro.Uploader binds a WPF Visibility) and SerialCom cannot start (static
    /// DispatcherTimer), so a read call is checked up to the frame it hands to SerialCom: the
    /// channel the Api picks, framed by the device protocol; the reading side runs through the Api.
    /// </summary>
    public class RensaRiaTests
    {
        [Fact]
        public void TLP7000_H048_ReadOutputVoltageChannel_GivesVoutFrame()
        {
            // _TxMsg_Read_OutpVoltage -> TxMsg_ReadChnannelVal(DevChannelPars.OUTP_VTG)
            var ch = Protocol_TLP7000_H048.saChannels[(int)DevChannelPars.OUTP_VTG];
            var payload = new byte[ch.bReadArgsLengthInBytes + 2];
            payload[0] = ch.bChannel_code;

            // start, length 9, address 5, host 0, reply wanted, token, channel 129 read, sum 400 & 0xFF
            Assert.Equal(new byte[] { 0xFF, 0x09, 0x05, 0x00, 0x01, 0x01, 0x81, 0x00, 0x90 },
                Protocol_TLP7000_H048.CreateCompleteTxMessage(5, payload, 1));
        }

        [Fact]
        public void TLS_4_90_ReadVoutChannel_GivesVoutFrameForTheSubUnit()
        {
            // _TxMsg_Read_VOUT(TCP2) -> TxMsg_ReadChnannelVal(17, CHNID_VOUT) for a rack at base 16
            var ch = Protocol_TLS_4_90.saChannels[(int)Protocol_TLS_4_90.eChannelID.CHNID_VOUT];
            var payload = new byte[ch.bReadArgsLengthInBytes + 2];
            payload[0] = ch.bChannel_code;

            Assert.Equal(new byte[] { 0xFF, 0x09, 0x11, 0x00, 0x01, 0x01, 0x81, 0x00, 0x9C },
                Protocol_TLS_4_90.CreateCompleteTxMessage(17, payload, 1));
        }

        [Fact]
        public void TCP3500_24S590_ReadPsuStatusChannel_GivesStatusFrame()
        {
            // _TxMsg_Read_PSUStatus -> TxMsg_ReadChnannelVal(7, CHNID_PSU_STATUS)
            var ch = Protocol_TCP3500_24S590.saChannels[(int)Protocol_TCP3500_24S590.eChannelID.CHNID_PSU_STATUS];
            var payload = new byte[ch.bReadArgsLengthInBytes + 2];
            payload[0] = ch.bChannel_code;

            // This protocol sends from host address 0x80.
            Assert.Equal(new byte[] { 0xFF, 0x09, 0x07, 0x80, 0x01, 0x01, 0x98, 0x00, 0x29 },
                Protocol_TCP3500_24S590.CreateCompleteTxMessage(7, payload, 1));
        }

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
    }
}

/*
 * Checks the ZennoTec helpers against fixed inputs. The CRC routines run on the ASCII check string
 * with different start values and a start offset. The tests also cover hex-string formatting, an
 * Intel HEX write and reread through BinaryFile, AES chaining across calls, ECC signing, verifying
 * and key agreement, and the program's product version. The cryptographic tests make fresh keys on
 * each run, so they compare the results of two operations instead of fixed bytes.
 */
using System.Text;
using ZennoTec;
using Xunit;

namespace JalraRen.Tests
{
    public class ZennoTecTests
    {
        /// <summary>
        /// These are the nine ASCII digits that serve as the usual CRC check input.
        /// </summary>
        static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void Crc_KnownVectors()
        {
            // CRC16_CCITT takes a start value, a length and the data. Only the start value differs
            // between this assertion and the next.
            Assert.Equal(0x29B1, CRC.CRC16_CCITT(0xFFFF, 9, Check));
            Assert.Equal(0x31C3, CRC.CRC16_CCITT(0x0000, 9, Check));
            byte[] padded = new byte[] { 0xAA }.Concat(Check).ToArray();
            // The trailing 1 is a start offset, so the 0xAA in front is skipped and the nine
            // digits give the same CRC as without padding.
            Assert.Equal(0x29B1, CRC.CRC16_CCITT(0xFFFF, 9, padded, 1));
            // Each 8-bit variant is called with its own start value, 0x00 or 0xFF, and pinned to
            // one result.
            Assert.Equal(0xF4, CRC.CRC8_CCITT(0x00, 9, Check));
            Assert.Equal(0x4B, CRC.CRC8_SAEJ1850(0xFF, 9, Check));
            Assert.Equal(0xDF, CRC.CRC8_8H2F(0xFF, 9, Check));
        }

        [Fact]
        public void ByteToString_WithPrefix_EmptyAndFilled()
        {
            Assert.Equal("", ByteConvert.ByteToString(new byte[0], true));
            Assert.Equal("0xAB, 0x01", ByteConvert.ByteToString(new byte[] { 0xAB, 0x01 }, true));
        }

        [Fact]
        public void HexFile_WriteThenReadBack()
        {
            string file = Path.GetTempFileName();
            byte[] data = Enumerable.Range(0, 64).Select(i => (byte)i).ToArray();
            data[20] = 0x00;
            // StartAddress 0x1000 is written into the file and must come back through the reader.
            var writer = new BinaryFile { StartAddress = 0x1000 };
            Assert.True(writer.CreateHexFile(file, ref data, false));
            // The file must end with the Intel HEX end-of-file record, which has no data, type 01
            // and checksum FF.
            Assert.EndsWith(":00000001FF", File.ReadAllText(file).Trim());

            var reader = new BinaryFile();
            Assert.True(reader.ReadHexFileAsBin(file, out byte[] back, out bool hex32, 0, 0xFFFFFFFF));
            Assert.False(hex32);
            Assert.Equal(0x1000ul, reader.StartAddress);
            Assert.Equal(data, back.Take(data.Length).ToArray());

            // A changed data byte breaks the line checksum and the file is refused.
            string[] lines = File.ReadAllLines(file);
            // The first 9 characters are the colon, the byte count, the address and the record
            // type, so characters 9 and 10 are the first data byte. That byte changes from 00 to
            // FF, while the line checksum stays as written.
            lines[0] = lines[0].Substring(0, 9) + "FF" + lines[0].Substring(11);
            File.WriteAllLines(file, lines);
            Assert.False(new BinaryFile().ReadHexFileAsBin(file, out _, out _, 0, 0xFFFFFFFF));
            File.Delete(file);
        }

        [Fact]
        public void HexFile_ShorterSecondRecordIsNot32Bit()
        {
            // A 16-byte record at 0 followed by an 8-byte one at 0x10 is contiguous 8-bit data.
            string file = Path.GetTempFileName();
            // Worked checksum of the first line: 0x10 plus the data bytes 0..15 (sum 0x78) is
            // 0x88, and 0x100 - 0x88 = 0x78. For the second line, 0x08 + 0x10 plus the bytes
            // 0x10..0x17 (sum 0x9C) is 0xB4, and 0x100 - 0xB4 = 0x4C.
            File.WriteAllLines(file, new[] { ":10000000000102030405060708090A0B0C0D0E0F78", ":0800100010111213141516174C", ":00000001FF" });
            Assert.True(new BinaryFile().ReadHexFileAsBin(file, out byte[] back, out bool hex32, 0, 0xFFFFFFFF));
            File.Delete(file);
            Assert.False(hex32);
            // back holds exactly the 24 bytes, with no gap or padding between the two records.
            Assert.Equal(Enumerable.Range(0, 24).Select(i => (byte)i).ToArray(), back);
        }

        [Fact]
        public void Aes_EncryptDecryptChains()
        {
            byte[] key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            byte[] iv = new byte[16];
            byte[] plain = Enumerable.Range(0, 32).Select(i => (byte)(i * 3)).ToArray();
            var enc = new AES(key, 256, iv);
            var dec = new AES(key, 256, iv);
            // The encryptor and decryptor get the same key and IV, and each is started with InitIV
            // before use.
            enc.InitIV();
            dec.InitIV();
            // The 32 bytes of plaintext fill two 16-byte AES blocks.
            byte[] c1 = enc.Encrypt(plain);
            byte[] c2 = enc.Encrypt(plain);
            Assert.NotEqual(c1, c2); // the last block of c1 is the IV of c2
            Assert.Equal(plain, dec.Decrypt(c1));
            // dec keeps its own chain, so c1 must be decrypted before c2, in the order they were
            // made.
            Assert.Equal(plain, dec.Decrypt(c2));
        }

        [Fact]
        public void Ecc_SignVerifyAndSharedSecret()
        {
            var a = new ECC("secp256r1", false, "SHA-256withECDSA");
            var b = new ECC("secp256r1", false, "SHA-256withECDSA");
            a.GenerateKeys();
            b.GenerateKeys();
            byte[] text = Encoding.ASCII.GetBytes("firmware image");
            byte[] sig = a.GenerateSignature(a.PrivateKey, text);
            // The 64 bytes are R and S as two 32-byte halves, not DER.
            Assert.Equal(64, sig.Length);
            Assert.True(a.VerifySignature(a.PublicKey, text, sig));
            // The same signature checked with the other key pair's public key must fail.
            Assert.False(a.VerifySignature(b.PublicKey, text, sig));
            // Each side combines its own private key with the other side's public key, and both
            // must reach the same secret.
            Assert.Equal(a.GetSharedSecret(a.PrivateKey, b.PublicKey), b.GetSharedSecret(b.PrivateKey, a.PublicKey));
        }

        [Fact]
        public void Ecc_SignatureWithShortDerInteger_Verifies()
        {
            // About 1 signature in 256 has an R or S under 31 bytes in DER; it comes back padded
            // with a 0x00 and must verify.
            var a = new ECC("secp256r1", false, "SHA-256withECDSA");
            a.GenerateKeys();
            byte[] text = Encoding.ASCII.GetBytes("firmware image");
            // Up to 5000 fresh signatures are made until one has a short R or S.
            for (int i = 0; i < 5000; i++)
            {
                byte[] sig = a.GenerateSignature(a.PrivateKey, text);
                // A 0x00 lead followed by a byte below 0x80 in either 32-byte half marks R (offset
                // 0) or S (offset 32) as a value that was padded.
                if ((sig[0] == 0 && sig[1] < 0x80) || (sig[32] == 0 && sig[33] < 0x80))
                {
                    Assert.True(a.VerifySignature(a.PublicKey, text, sig));
                    return;
                }
            }
            // This is reached only if none of the 5000 signatures had a short integer.
            Assert.Fail("no signature with a short integer");
        }

        [Fact]
        public void Updater_ProductVersionParses()
        {
            // The update check compares new Version(ProductVersion) of the program with the setup's.
            string program = Path.Combine(AppContext.BaseDirectory, "JalraRen.dll");
            // new Version throws on text it cannot parse, such as a suffix after the numbers, so
            // ProductVersion must read exactly 1.0.0.
            Assert.Equal(new Version(1, 0, 0), new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(program).ProductVersion));
        }
    }
}

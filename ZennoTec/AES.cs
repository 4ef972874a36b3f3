/*
 * Encrypts and decrypts raw blocks with RijndaelManaged set to a 128-bit block, CBC mode and no
 * padding. It keeps a working IV across calls, so consecutive Encrypt or Decrypt calls continue
 * one CBC chain. The key and a default IV come from the constructors or from SetKey and SetIV,
 * either as bytes or as hex text parsed by ByteConvert.StringToByteArray. InitIV copies the
 * default IV into the working IV. It must run before the first call, because the working IV starts
 * null, and again whenever a new chain should start.
 */
using System.IO;
using System.Security.Cryptography;
using System.Linq;

namespace ZennoTec
{
    public class AES
    {
        private byte[] key;
        private byte[] defaultIV;
        /// <summary>
        /// Working IV for the next call; after each Encrypt or Decrypt it holds the last 16-byte
        /// ciphertext block.
        /// </summary>
        private byte[] iv;
        /// <summary>
        /// Applied to RijndaelManaged.KeySize on every call, before the key is assigned.
        /// </summary>
        private int keySize = 256;

        public AES()
        {
        }
        public AES(byte[] key, int keySize)
        {
            SetKey(key);
            this.keySize = keySize;
        }
        public AES(string key, int keySize)
        {
            SetKey(key);
            this.keySize = keySize;
        }
        public AES(byte[] key, int keySize, byte[] InitialValue):this(key, keySize)
        {
            SetIV(InitialValue);
        }
        public AES(string key, int keySize, string InitialValue) : this(key, keySize)
        {
            SetIV(InitialValue);
        }

        public byte[] Key
        {
            get
            {
                return key;
            }
        }
        public int KeySize
        {
            get
            {
                return keySize;
            }
            set
            {
                keySize = value;
            }
        }
        /// <summary>
        /// Returns the default IV, not the working IV that changes with each call.
        /// </summary>
        public byte[] IV
        {
            get
            {
                return defaultIV;
            }
        }
        
        public void InitIV()
        {
            iv = defaultIV;
        }

        public void SetKey(byte[] key)
        {
            this.key = key;
        }
        public void SetKey(string key)
        {
            this.key = ByteConvert.StringToByteArray(key);
        }

        public void SetIV(byte[] InitialValue)
        {
            this.defaultIV = InitialValue;
        }
        public void SetIV(string InitialValue)
        {
            this.defaultIV = ByteConvert.StringToByteArray(InitialValue);
        }

        public byte[] Encrypt(byte[] bytesToBeEncrypted)
        {
            int bytesLength = bytesToBeEncrypted.Length;
            byte[] bEncrypted = new byte[bytesLength];

            using (MemoryStream msMemory = new MemoryStream())
            {
                using (RijndaelManaged myRijndael = new RijndaelManaged())
                {
                    myRijndael.KeySize = this.keySize;
                    myRijndael.BlockSize = 128;
                    myRijndael.Key = key;
                    myRijndael.IV = iv;
                    myRijndael.Mode = CipherMode.CBC;
                    // Without padding, the input length must be a multiple of 16 bytes, and the
                    // ciphertext is exactly as long as the input, which is why bEncrypted is sized
                    // from the input.
                    myRijndael.Padding = PaddingMode.None;

                    using (CryptoStream csEncrypted = new CryptoStream(msMemory,
                        myRijndael.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        //First encrypt the data
                        csEncrypted.Write(bytesToBeEncrypted, 0, bytesLength);
                        csEncrypted.FlushFinalBlock();
                        msMemory.Position = 0;
                        // FlushFinalBlock writes the last block before the memory stream is
                        // rewound and copied out.
                        msMemory.Read(bEncrypted, 0, bytesLength);
                        csEncrypted.Close();
                    }
                }
            }

            // For example, encrypting 32 bytes leaves bytes 16 to 31 as the IV, so the next
            // Encrypt continues the same chain.
            iv = bEncrypted.Skip(bEncrypted.Length -16).Take(16).ToArray();
            return bEncrypted;
        }

        public byte[] Decrypt(byte[] bytesToBeDecrypted)
        {
            int bytesLength = bytesToBeDecrypted.Length;
            byte[] bDecrypted = new byte[bytesLength];

            using (MemoryStream msMemory = new MemoryStream())
            {
                using (RijndaelManaged myRijndael = new RijndaelManaged())
                {
                    myRijndael.KeySize = this.keySize;
                    myRijndael.BlockSize = 128;
                    myRijndael.Key = key;
                    myRijndael.IV = iv;
                    myRijndael.Mode = CipherMode.CBC;
                    myRijndael.Padding = PaddingMode.None;

                    using (CryptoStream csDecrypted = new CryptoStream(msMemory, myRijndael.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        //First decrypt the data
                        csDecrypted.Write(bytesToBeDecrypted, 0, bytesLength);
                        csDecrypted.Close();
                    }
                    // Read after the CryptoStream is closed; closing it pushes the last decrypted
                    // block into msMemory.
                    bDecrypted = msMemory.ToArray();
                }
            }

            // Chains on the last block of the ciphertext input, which matches what Encrypt leaves
            // after producing that ciphertext.
            iv = bytesToBeDecrypted.Skip(bytesToBeDecrypted.Length - 16).Take(16).ToArray();
            return bDecrypted;
        }
    }
}

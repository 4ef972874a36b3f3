using System;
using System.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Utilities;

namespace ZennoTec
{
    /// <summary>
    /// Wraps a SEC named curve. curveSize is the field size in bytes. isASN1format selects DER
    /// signatures and signed key and secret bytes over raw R|S and unsigned big-endian bytes.
    /// </summary>
    public class ECC
    {
        private X9ECParameters curve;
        private int curveSize;
        ECDomainParameters domain;
        private AsymmetricCipherKeyPair key;
        private bool isASN1format;
        private string signatureType;

        public ECC(string curveName, bool isASN1format, string signatureType)
        {
            curve = SecNamedCurves.GetByName(curveName);
            // For example, a 256-bit field gives 32.
            curveSize = curve.Curve.FieldSize/8;
            domain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
            this.isASN1format = isASN1format;
            this.signatureType = signatureType;
        }

        /// <summary>
        /// signatureType stays null here, so signing and verifying need the other constructor.
        /// </summary>
        public ECC(string curveName, bool isASN1format)
        {
            curve = SecNamedCurves.GetByName(curveName);
            curveSize = curve.Curve.FieldSize/8;
            domain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
            this.isASN1format = isASN1format;
        }

        public int CurveSize
        {
            get
            {
                return curveSize;
            }
        }

        /// <summary>
        /// Valid only after GenerateKeys. The signed form gains a leading 0x00 when the top bit is
        /// set, and the unsigned form never does.
        /// </summary>
        public byte[] PrivateKey
        {
            get
            {
                if (isASN1format)
                {
                    return ((ECPrivateKeyParameters)key.Private).D.ToByteArray();
                }
                else
                {
                    return ((ECPrivateKeyParameters)key.Private).D.ToByteArrayUnsigned();
                }
            }
        }
        public byte[] PublicKey
        {
            get
            {
                // Returns the compressed point, 1+curveSize bytes, for example 33 on a 256-bit
                // curve.
                return ((ECPublicKeyParameters)key.Public).Q.GetEncoded(true);
            }
        }

        public AsymmetricCipherKeyPair GenerateKeys()
        {
            ECDomainParameters ecDomain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H, curve.GetSeed());
            IAsymmetricCipherKeyPairGenerator keyGenerator = GeneratorUtilities.GetKeyPairGenerator("ECDSA");
            SecureRandom rnd = new SecureRandom();
            keyGenerator.Init(new ECKeyGenerationParameters(ecDomain, rnd));
            key = keyGenerator.GenerateKeyPair();

            return key;
        }


        public byte[] GenerateSignature(byte[] privateKey, byte[] inputData)
        {
            byte[] ziro = new byte[1] { 0x00 };
            //seems that the BC curve9 library has a bug in which it unnecessarily padds private key with 0x00 byte
            //This is tolerated with 'non-adjacent form' formatted keys, but not by the general BC class (Byte to string conversion -> complaints maximum of 33 bytes for 32 byte curve)
            //that is why we fix the situation here!
            if ((privateKey[0] & 0x80) > 0)
            {
                privateKey = ziro.Concat(privateKey).ToArray();
            }

            //Nonce is generated here..
            ISigner sig = SignerUtilities.GetSigner(signatureType);

            sig.Init(true, new ECPrivateKeyParameters(new BigInteger(privateKey), domain));
            sig.BlockUpdate(inputData, 0, inputData.Length);

            byte[] signature = sig.GenerateSignature();

            // R and S are the two DER integers of the sequence, each left-padded to curveSize.
            Asn1Sequence seq = Asn1Sequence.GetInstance(signature);
            byte[] r = BigIntegers.AsUnsignedByteArray(curveSize, DerInteger.GetInstance(seq[0]).Value);
            byte[] s = BigIntegers.AsUnsignedByteArray(curveSize, DerInteger.GetInstance(seq[1]).Value);
            

            if (isASN1format)
            {
                return signature;
            }
            else
            {
                //signature in [R|S] format
                return r.Concat(s).ToArray();
            }
        }

        public bool VerifySignature(byte[] publicKey, byte[] inputData, byte[] signature)
        {
            byte[] signatureASN1 = null;
            // The raw input is R in the first curveSize bytes and S in the next. Each gets a 0x00
            // prefix when its top bit is set so it stays positive in the DER integer.
            if (!isASN1format)
            {
                byte[] ziro = new byte[1] { 0x00 };
                byte[] r = signature.Skip(0).Take(curveSize).ToArray();
                byte[] s = signature.Skip(curveSize).Take(curveSize).ToArray();
                if ((r[0] & 0x80) > 0)
                {
                    r = ziro.Concat(r).ToArray();
                }
                if ((s[0] & 0x80) > 0)
                {
                    s = ziro.Concat(s).ToArray();
                }



                signatureASN1 = (new DerSequence(new Asn1Encodable[] { new DerInteger(new BigInteger(r)), new DerInteger(new BigInteger(s)) })).GetDerEncoded();
            }
            else
            {
                signatureASN1 = signature;
            }
            ISigner sig = SignerUtilities.GetSigner(signatureType);
            // publicKey must be an encoded curve point, compressed or uncompressed.
            sig.Init(false, new ECPublicKeyParameters(domain.Curve.DecodePoint(publicKey), domain));
            sig.BlockUpdate(inputData, 0, inputData.Length);

            return sig.VerifySignature(signatureASN1);
        }

        public byte[] GetSharedSecret(byte[] privateKey, byte[] publicKey)
        {
            byte[] ziro = new byte[1] { 0x00 };
            //seems that the BC curve9 library has a bug in which it unnecessarily padds private key with 0x00 byte
            //This is tolerated with 'non-adjacent form' formatted keys, but not by the general BC class (Byte to string conversion -> complaints maximum of 33 bytes for 32 byte curve)
            //that is why we fix the situation here!
            if ((privateKey[0] & 0x80) > 0)
            {
                privateKey = ziro.Concat(privateKey).ToArray();
            }

            // The cofactor variant equals plain ECDH on curves with cofactor 1.
            ECDHCBasicAgreement a = new ECDHCBasicAgreement();
            ECPrivateKeyParameters privKey = null;
            ECPublicKeyParameters pubKey = null;
            privKey = new ECPrivateKeyParameters(new BigInteger(privateKey), domain);
            pubKey = new ECPublicKeyParameters(domain.Curve.DecodePoint(publicKey), domain);
            a.Init(privKey);
            BigInteger secret1aff = a.CalculateAgreement(pubKey);
            if (isASN1format)
            {
                return secret1aff.ToByteArray();
            }
            else
            {
                // Leading zero bytes are dropped, so the secret can be shorter than curveSize.
                return secret1aff.ToByteArrayUnsigned();
            }
        }
    }
}

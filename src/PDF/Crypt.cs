/*
 * Derives PDF standard-security keys from a password and uses them to encrypt or decrypt single
 * objects with RC4 or AES-CBC, or to pass data through unchanged. A Crypt is built either from a
 * method and a bit length or from a crypt-filter dictionary. CreateKey then derives the file key,
 * Initialise stores it and builds a per-object key buffer, and CalculateU produces the value the
 * caller compares with the stored U entry. EncryptObject and Decrypt hash the file key together
 * with the object number and generation to get each object's key. All hashing goes through one MD5
 * instance per thread, which the methods reset around their incremental use, and the RC4 and AES
 * static classes do the cipher work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using AESCrypto = System.Security.Cryptography.Aes;

namespace Splash.PDF
{
    public class Crypt
    {
        /// <summary>
        /// Supplies Revision, which selects the key-derivation and U-calculation variants used
        /// below.
        /// </summary>
        public readonly PDFEncryption Parent;

        /// <summary>
        /// Key length in bits, for example 40 for V=1, or 128 when a crypt filter gives Length 16.
        /// </summary>
        readonly int m_Length;
        internal readonly Methods Method;
        /// <summary>
        /// File key stored by Initialise and used by CalculateU and PrepareObjectKey.
        /// </summary>
        byte[] m_Key;
        /// <summary>
        /// File key followed by five slots for object number and generation, plus four fixed
        /// trailing bytes for AES. PrepareObjectKey rewrites it in place for each object.
        /// </summary>
        byte[] m_ExtendedKey;
        /// <summary>
        /// Each thread gets its own lazily created MD5, because CreateKey and CalculateU feed it
        /// step by step across several calls.
        /// </summary>
        [ThreadStatic] private static MD5 s_MD5;
        private static MD5 MD5 => s_MD5 ?? (s_MD5 = System.Security.Cryptography.MD5.Create());
        /// <summary>
        /// Fixed 32-byte padding that fills out short passwords and, for revision 2, is
        /// RC4-encrypted to form U.
        /// </summary>
        private static readonly byte[] PASSWORDPADSTRING = new byte[]
        {
            0x28, 0xbf, 0x4e, 0x5e, 0x4e, 0x75, 0x8a, 0x41,
            0x64, 0x00, 0x4e, 0x56, 0xff, 0xfa, 0x01, 0x08,
            0x2e, 0x2e, 0x00, 0xb6, 0xd0, 0x68, 0x3e, 0x80,
            0x2f, 0x0c, 0xa9, 0xfe, 0x64, 0x53, 0x69, 0x7a
        };

        /// <summary>
        /// Identity returns copies of the data without transforming them.
        /// </summary>
        public enum Methods { RC4, AES, Identity }

        public Crypt(PDFEncryption parent, Methods method, int length)
        {
            Method = method;
            m_Length = length;
            this.Parent = parent;
        }

        public Crypt(PDFEncryption parent, PDFDictionary CFentry)
        {
            this.Parent = parent;

            // A missing CFM is treated as "None", which is rejected just below.
            string encryptionMethod = CFentry["CFM"]?.ToString() ?? "None";
            switch (encryptionMethod)
            {
                case "None":
                    throw new Exception("Encryption CFM=None not permitted");
                case "V2":
                    this.Method = Methods.RC4;
                    break;
                case "AESV2":
                    this.Method = Methods.AES;
                    break;
                default:
                    throw new Exception("Encryption CFM=" + encryptionMethod + " not expected");
            }

            // Without a Length, the key is of 128 bits, the only size that AESV2 allows
            int length = CFentry.GetInteger("Length", 16);

            // Length in the filter dictionary is read as bytes and converted to bits, so 16
            // becomes 128.
            length *= 8;
            m_Length = length;
        }

        /// <summary>
        /// Must run after CreateKey and before any object is encrypted or decrypted. For Identity
        /// the key is stored, but no per-object buffer is built.
        /// </summary>
        public void Initialise(byte[] key)
        {
            m_Key = key;

            switch (Method)
            {
                case Methods.AES:
                    // For a 16-byte key the buffer is 25 bytes: key at 0..15, object and
                    // generation at 16..20, and the fixed bytes at 21..24.
                    m_ExtendedKey = new byte[m_Key.Length + 9];
                    m_ExtendedKey[m_ExtendedKey.Length - 4] = 0x73;
                    m_ExtendedKey[m_ExtendedKey.Length - 3] = 0x41;
                    m_ExtendedKey[m_ExtendedKey.Length - 2] = 0x6C;
                    m_ExtendedKey[m_ExtendedKey.Length - 1] = 0x54;
                    break;
                case Methods.RC4:
                    // For RC4 the buffer is the key plus five bytes, for example 10 bytes for a
                    // 40-bit key.
                    m_ExtendedKey = new byte[m_Key.Length + 5];
                    break;
                case Methods.Identity:
                    return;
                default:
                    throw new InvalidOperationException($"Invalid encryption method: {Method}");
            }
            // The key goes at the front, and PrepareObjectKey fills the trailing slots for each
            // object.
            Array.Copy(m_Key, m_ExtendedKey, m_Key.Length);
        }

        /// <summary>
        /// Takes the first element of the trailer ID array and keeps the low byte of each
        /// character. Throws when ID is absent or empty.
        /// </summary>
        private static byte[] GetID0AsBytes(PDFDictionary trailer)
        {
            PDFArray id = (PDFArray)trailer["ID"];
            if (id == null || id.Length < 1)
                throw new Exception("Trailer ID entry missing or empty");
            string id0 = id.Contents[0].ToString();
            byte[] id0Data = new byte[id0.Length];
            for (int i = 0; i < id0.Length; i++)
                id0Data[i] = (byte)(id0[i] & 0xff);
            return id0Data;
        }

        /// <summary>
        /// Builds the file key as an MD5 over the padded password, the first 32 bytes of O, P as
        /// four little-endian bytes and the first ID element. Four 0xFF bytes are added when
        /// revision is 4 or above and metadata is not encrypted, and revision 3 or above rehashes
        /// 50 times. The result is 5 bytes for revision 2 or below, otherwise m_Length/8 bytes.
        /// </summary>
        public byte[] CreateKey(string password, PDFDictionary dict, PDFDictionary trailer, bool encryptMetadata)
        {
            // Below 8 bits, m_Length/8 would be zero and the rehash and take below would produce
            // an empty key.
            if (m_Length < 8)
                throw new Exception($"Encryption key length {m_Length} not valid");
            byte[] handlerinput = new byte[32];
            int i;
            // At most 32 characters are used, each cut to its low byte. An empty password leaves i
            // at 0, so the whole pad is used.
            for (i = 0; i < password.Length && i < 32; i++)
                handlerinput[i] = (byte)password[i];

            // Fills the rest with the leading pad bytes. A 5-character password takes pad bytes
            // 0..26 into positions 5..31.
            for (int j = 0; (j + i) < 32; j++)
                handlerinput[i + j] = PASSWORDPADSTRING[j];

            MD5.Initialize();
            MD5.TransformBlock(handlerinput, 0, 32, null, 0);

            string Okey = dict.GetSafeString("O");
            byte[] Obytes = PDFEncryption.StringToSingleByte(Okey ?? "");
            // Only the first 32 bytes of O enter the hash, so a longer O is accepted.
            if (Obytes.Length < 32)
                throw new Exception("Encryption O entry is too short");
            MD5.TransformBlock(Obytes, 0, 32, null, 0);

            // A missing P becomes int.MinValue. The uint cast keeps the bit pattern, and bytes are
            // written low first, so -4 gives FC FF FF FF.
            uint P = (uint)dict.GetInteger("P", int.MinValue);
            byte[] Pbytes = new byte[4];
            Pbytes[0] = (byte)(P & 0xff);
            Pbytes[1] = (byte)(P >> 8);
            Pbytes[2] = (byte)(P >> 16);
            Pbytes[3] = (byte)(P >> 24);
            MD5.TransformBlock(Pbytes, 0, 4, null, 0);

            byte[] id0 = GetID0AsBytes(trailer);
            if ((Parent.Revision < 4) | encryptMetadata)
                MD5.TransformFinalBlock(id0, 0, id0.Length);
            else
            {
                MD5.TransformBlock(id0, 0, id0.Length, null, 0);
                byte[] fourFFff = { 0xFF, 0xFF, 0xFF, 0xFF };
                MD5.TransformFinalBlock(fourFFff, 0, fourFFff.Length);
            }

            // Hash is available only because the branch above ended with TransformFinalBlock.
            byte[] MD5hash = MD5.Hash;

            MD5.Initialize();
            // Each round hashes the first m_Length/8 bytes of the previous digest, so a 128-bit
            // key rehashes all 16 bytes 50 times.
            if (Parent.Revision >= 3)
                for (i = 0; i < 50; i++)
                    MD5hash = MD5.ComputeHash(MD5hash, 0, Math.Min(MD5hash.Length, m_Length / 8));
            // The digest has 16 bytes, so Take returns at most 16, whatever m_Length is.
            int keyLength = Parent.Revision <= 2 ? 5 : m_Length / 8;
            return MD5hash.Take(keyLength).ToArray();
        }

        /// <summary>
        /// For revision 2 the pad is RC4-encrypted with the file key, giving 32 bytes. Otherwise
        /// MD5 of pad plus first ID goes through 20 RC4 passes, giving 16 bytes. Needs m_Key, so
        /// Initialise must come first.
        /// </summary>
        public byte[] CalculateU(PDFDictionary trailer)
        {
            if (Parent.Revision == 2)
                return RC4.Encrypt(m_Key, PASSWORDPADSTRING);

            MD5.TransformBlock(PASSWORDPADSTRING, 0, PASSWORDPADSTRING.Length, null, 0);
            byte[] id0 = GetID0AsBytes(trailer);
            MD5.TransformFinalBlock(id0, 0, id0.Length);

            byte[] encryptState = MD5.Hash;

            // Pass i uses every key byte XORed with i, so pass 0 uses the key unchanged and pass
            // 19 XORs with 19.
            for (byte i = 0; i < 20; i++)
            {
                byte[] x = new byte[m_Key.Length];
                for (int j = 0; j < x.Length; j++)
                    x[j] = (byte)(m_Key[j] ^ i);
                encryptState = RC4.Encrypt(x, encryptState);
            }

            // Resets the shared per-thread MD5 so the next incremental user starts clean.
            MD5.Initialize();

            return encryptState;
        }

        /// <summary>
        /// Writes the low three bytes of the object number and the low two of the generation,
        /// little-endian, after the key. It then hashes the whole buffer, AES trailing bytes
        /// included, and keeps min(key bytes + 5, 16): 10 bytes for a 40-bit key, 16 for a 128-bit
        /// key.
        /// </summary>
        private byte[] PrepareObjectKey(int objectNumber, int objectGeneration)
        {
            m_ExtendedKey[m_Key.Length] = (byte)(objectNumber & 0xff);
            m_ExtendedKey[m_Key.Length + 1] = (byte)((objectNumber >> 8) & 0xff);
            m_ExtendedKey[m_Key.Length + 2] = (byte)((objectNumber >> 16) & 0xff);
            m_ExtendedKey[m_Key.Length + 3] = (byte)(objectGeneration & 0xff);
            m_ExtendedKey[m_Key.Length + 4] = (byte)((objectGeneration >> 8) & 0xff);
            byte[] toBeHashed = MD5.ComputeHash(m_ExtendedKey);
            int keyLength = Math.Min(m_Length / 8 + 5, 16);
            // MD5 yields 16 bytes, so truncation happens only when keyLength is below 16.
            if (toBeHashed.Length != keyLength)
                toBeHashed = toBeHashed.Take(keyLength).ToArray();
            return toBeHashed;
        }

        public byte[] EncryptObject(byte[] raw, int objectNumber, int objectGeneration)
        {
            switch (Method)
            {
                case Methods.Identity:
                    // Returns a copy, so the result never aliases the caller's array.
                    return (byte[])raw.Clone();
                case Methods.RC4:
                    return RC4.Encrypt(PrepareObjectKey(objectNumber, objectGeneration), raw);
                case Methods.AES:
                    return AES.Encrypt(PrepareObjectKey(objectNumber, objectGeneration), raw);
                default:
                    throw new InvalidOperationException("Unexpected encryption method: " + Method.ToString());
            }
        }

        public byte[] Decrypt(byte[] encrypted, int objectNumber, int objectGeneration)
        {
            // The object-number check runs before the method switch, so Identity rejects zero or
            // negative numbers too.
            if (objectNumber <= 0)
                throw new ArgumentException("Bad object number in decrypt");
            switch (Method)
            {
                case Methods.Identity:
                    return (byte[])encrypted.Clone();
                case Methods.RC4:
                    byte[] k = PrepareObjectKey(objectNumber, objectGeneration);
                    return RC4.Decrypt(k, encrypted);
                case Methods.AES:
                    byte[] key = PrepareObjectKey(objectNumber, objectGeneration);
                    return AES.Decrypt(key, encrypted);
                default:
                    throw new InvalidOperationException("Unexpected encryption method: " + Method.ToString());
            }
        }
    }

    /// <summary>
    /// RC4 is symmetric, so Encrypt and Decrypt run the same keystream XOR, each call starting from
    /// fresh state built from the key.
    /// </summary>
    public static class RC4
    {
        public static byte[] Encrypt(byte[] key, byte[] data) => EncryptOutput(key, data).ToArray();

        public static byte[] Decrypt(byte[] key, byte[] data) => EncryptOutput(key, data).ToArray();

        /// <summary>
        /// Key scheduling mixes a permutation of 0..255 with the key bytes, cycled. An empty key
        /// makes i % key.Length throw DivideByZeroException.
        /// </summary>
        static byte[] EncryptInitalize(byte[] key)
        {
            var s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            int i = 0;
            int j = 0;
            for (; i < 256; i++)
            {
                j = (j + key[i % key.Length] + s[i]) & 255;
                Swap(s, i, j);
            }
            return s;
        }

        static IEnumerable<byte> EncryptOutput(byte[] key, IEnumerable<byte> data)
        {
            // This is an implentation of RC4
            byte[] s = EncryptInitalize(key);
            int i = 0;
            int j = 0;
            // The lambda captures s, i and j, so the sequence must be enumerated exactly once and
            // in order; the ToArray calls above do this.
            return data.Select(b =>
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                Swap(s, i, j);
                return (byte)(b ^ s[(s[i] + s[j]) & 255]);
            });
        }

        static void Swap(byte[] s, int i, int j)
        {
            byte t = s[i];
            s[i] = s[j];
            s[j] = t;
        }
    }

    /// <summary>
    /// AES in CBC mode through one shared RijndaelManaged instance, with a random IV stored in
    /// front of the ciphertext.
    /// </summary>
    public static class AES
    {
        private static readonly System.Security.Cryptography.RijndaelManaged Rijndael;

        static AES()
        {
            // Key size is not fixed here; each key passed to CreateEncryptor or CreateDecryptor
            // sets it per call.
            Rijndael = new System.Security.Cryptography.RijndaelManaged {BlockSize = 128, Mode = CipherMode.CBC};
        }

        public static byte[] Encrypt(byte[] key, byte[] raw)
        {
            // Always adds 1 to 16 padding bytes, each equal to the count. 20 bytes gain twelve
            // 0x0C bytes to reach 32, and 32 bytes gain a full block of 0x10.
            int remainder = 16 - (raw.Length % 16);

            byte[] input = new byte[raw.Length + remainder];
            System.Array.Copy(raw, input, raw.Length);
            for (byte i = 0; i < remainder; i++)
                input[raw.Length + i] = (byte)remainder;

            byte[] iv;
            // GenerateIV changes the shared instance, so generating the IV and reading it back
            // happen under one lock.
            lock (Rijndael)
            {
                Rijndael.GenerateIV();
                iv = Rijndael.IV;
            }

            var encryptor = Rijndael.CreateEncryptor(key, iv);
            // The output is the 16-byte IV followed by ciphertext of the same length as the padded
            // input.
            byte[] answer = new byte[input.Length + iv.Length];
            System.Array.Copy(iv, answer, iv.Length);

            // Encrypt all but last block
            for (int i = 0; i < (input.Length - 16); i += 16)
                encryptor.TransformBlock(input, i, 16, answer, Rijndael.IV.Length + i);

            // Encrypt last block and write to answer
            byte[] trans = encryptor.TransformFinalBlock(input, input.Length - 16, 16);
            // Only the first 16 bytes of the final-block result are copied into the last block of
            // the answer.
            System.Array.Copy(trans, 0, answer, answer.Length - 16, 16);

            return answer;
        }

        /// <summary>
        /// The first 16 bytes are the IV and the rest is decrypted through a CryptoStream, whose
        /// default padding mode strips the trailing padding. Input shorter than 16 bytes makes
        /// Array.Copy throw.
        /// </summary>
        public static byte[] Decrypt(byte[] key, byte[] encrypted)
        {
            byte[] IV = new byte[16];
            System.Array.Copy(encrypted, IV, 16);

            var decryptor = Rijndael.CreateDecryptor(key, IV);
            using (var msDecrypt = new System.IO.MemoryStream(encrypted, 16, encrypted.Length - 16))
            {
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    // Sized from the ciphertext length, which the plaintext never exceeds.
                    using (var useMe = new System.IO.MemoryStream((int)msDecrypt.Length))
                    {
                        csDecrypt.CopyTo(useMe);
                        return useMe.ToArray();
                    }
                }
            }
        }
    }
}

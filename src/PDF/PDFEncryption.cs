/*
 * Reads the trailer's Encrypt dictionary, builds Crypt objects according to its V entry, and
 * checks the supplied password, empty by default. The check derives each key and compares the
 * computed value with the stored U entry, throwing PasswordException on a mismatch. V=1 and V=2
 * use a single RC4 crypt for strings, streams and embedded files. V=4 builds named crypts from CF
 * plus a built-in Identity and picks the defaults through StmF, StrF and EFF. DecryptString and
 * DecryptStream then pass data to the chosen default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Splash.PDF
{
    public class PDFEncryption
    {
        /// <summary>
        /// A missing R gives int.MinValue, which CreateKey handles like revision 2 (5-byte key, no
        /// rehash).
        /// </summary>
        internal readonly int Revision;

        public PDFDictionary Dictionary { get; }

        readonly Dictionary<string, Crypt> m_Crypts;
        Crypt m_StringDefault;
        Crypt m_StreamDefault;
        Crypt m_EmbeddedDefault;
        /// <summary>
        /// Set only for V=4, so it stays false otherwise.
        /// </summary>
        bool EncryptMetaData;

        public PDFEncryption(PDFDictionary trailer, string usePassword = "")
        {
            // First pass through the encryption parameters
            Dictionary = (PDFDictionary)trailer["Encrypt"].Actualise();
            // Length defaults to 40 bits when absent.
            int length = Dictionary.GetInteger("Length", 40);
            Revision = Dictionary.GetInteger("R", int.MinValue);

            if (Dictionary["Filter"].ToString() != "Standard")
                throw new Exception($"Encryption filter '{Dictionary["Filter"]}' not defined");

            // PDF 1.7 standard available at 
            // http://www.adobe.com/content/dam/Adobe/en/devnet/acrobat/pdfs/PDF32000_2008.pdf

            m_Crypts = new Dictionary<string, Crypt>();
            int V = Dictionary.GetInteger("V", 0);
            switch (V)
            {
                case 1:
                    if (length != 40)
                        Globals.NonFatalOperationalError($"Encryption length overridden from {length} to 40 for V=1", true);
                    // V=1 forces 40 bits, reporting any other stated length as a non-fatal error
                    // first.
                    length = 40;
                    m_StringDefault = m_StreamDefault = m_EmbeddedDefault = new Crypt(this, Crypt.Methods.RC4, length);
                    // Registered so that the password check loop below also derives and checks
                    // this crypt's key.
                    m_Crypts.Add("GLOBAL", m_StringDefault);
                    break;

                case 2:
                    m_StringDefault = m_StreamDefault = m_EmbeddedDefault = new Crypt(this, Crypt.Methods.RC4, length);
                    m_Crypts.Add("GLOBAL", m_StringDefault);
                    break;

                case 0:
                case 3:
                    throw new Exception($"Encryption mode V={V} not permitted in PDF");

                case 4:
                    EncryptMetaData = Dictionary.GetBoolean("EncryptMetaData", true);
                    // Identity is added before the CF names, so a CF entry also called Identity
                    // would make Add throw on the duplicate key.
                    m_Crypts.Add("Identity", new Crypt(this, Crypt.Methods.Identity, 0));

                    PDFDictionary x = (PDFDictionary)Dictionary["CF"].Actualise();
                    foreach (string name in x.Contents.Keys)
                        m_Crypts.Add(name, new Crypt(this, (PDFDictionary)x[name]));

                    // A missing StmF, StrF or EFF falls back to Identity; a name absent from CF
                    // makes the lookup throw.
                    string streamCryptName = Dictionary["StmF"]?.ToString() ?? "Identity";
                    m_StreamDefault = m_Crypts[streamCryptName];

                    string stringCryptName = Dictionary["StrF"]?.ToString() ?? "Identity";
                    m_StringDefault = m_Crypts[stringCryptName];

                    string embeddedCryptName = Dictionary["EFF"]?.ToString() ?? "Identity";
                    m_EmbeddedDefault = m_Crypts[embeddedCryptName];
                    break;

                default:
                    throw new Exception($"Unknown encryption mode V={V}");
            }

            // Fetch the encrypted default password string and see if it matches the computed default
            foreach (Crypt crypt in m_Crypts.Values)
            {
                // Only as many bytes of U as were calculated are compared: 32 for revision 2 and
                // 16 otherwise.
                if (crypt.Method != Crypt.Methods.Identity)
                {
                    byte[] encryptionKey = crypt.CreateKey(usePassword, Dictionary, trailer, EncryptMetaData);
                    crypt.Initialise(encryptionKey);

                    byte[] calculated = crypt.CalculateU(trailer);
                    byte[] actual = StringToSingleByte(Dictionary["U"].ToString());
                    if (actual.Length < calculated.Length)
                        throw new Exception("Encryption U entry is too short");
                    for (int i = 0; i < calculated.Length; i++)
                        if (calculated[i] != actual[i])
                            throw new Reader.PasswordException();
                }
            }
        }

        /// <summary>
        /// Keeps the low byte of each character, so strings read as single-byte data become their
        /// raw bytes.
        /// </summary>
        internal static byte[] StringToSingleByte(string s) =>  s.Cast<char>().Select((char c) => ( (byte)c)).ToArray();

        public byte[] DecryptString(byte[] encrypted, int objectNumber, int objectGeneration) =>
            m_StringDefault.Decrypt(encrypted, objectNumber, objectGeneration);

        /// <summary>
        /// Only a Filter array is searched for Crypt; a single Filter name goes straight to the
        /// stream default.
        /// </summary>
        public byte[] DecryptStream(byte[] encrypted, PDFDictionary streamDictionary, int objectNumber, int objectGeneration)
        {
            Element e = streamDictionary["Filter"];
            if (e is PDFArray a)
                if (a.Any((Element f) => { return ((PDFName)f).Content == "Crypt"; }))
                    throw new Exception("Custom crypt not supported");
            return m_StreamDefault.Decrypt(encrypted, objectNumber, objectGeneration);
        }
    }
}

/*
 * Assembles small PDF files in memory for tests. Objects are numbered in the order Add and
 * AddStream receive them, and stream data is kept apart by number. Build writes the header, or
 * copies a previous file and links back to its xref. With a password it derives an RC4 key and
 * adds an encryption dictionary to the builder's own list. It then writes each object, encrypting
 * stream data per object, and ends with either an xref table and trailer or an object stream
 * indexed by an xref stream. Pages builds a catalog and page tree through Add and AddFlateStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Splash.Tests
{
    /// <summary>
    /// Writes small PDF files for the tests: numbered objects, then an xref table, or an xref stream with the
    /// dictionaries packed into an object stream; streams can be RC4-encrypted (standard security handler, revision 2);
    /// a file can be written as an update appended to another
    /// </summary>
    internal class PdfBuilder
    {
        /// <summary>
        /// Pad appends these bytes to a password and cuts the result to 32. Revision 2 encrypts
        /// them as /U, and revision 4 hashes them with the ID.
        /// </summary>
        private static readonly byte[] PAD =
        {
            0x28, 0xbf, 0x4e, 0x5e, 0x4e, 0x75, 0x8a, 0x41, 0x64, 0x00, 0x4e, 0x56, 0xff, 0xfa, 0x01, 0x08,
            0x2e, 0x2e, 0x00, 0xb6, 0xd0, 0x68, 0x3e, 0x80, 0x2f, 0x0c, 0xa9, 0xfe, 0x64, 0x53, 0x69, 0x7a
        };
        /// <summary>
        /// Used twice in /ID and in every key derivation, so the derived keys depend on these 16
        /// bytes.
        /// </summary>
        private static readonly byte[] ID = Encoding.ASCII.GetBytes("0123456789abcdef");
        /// <summary>
        /// Written as /P and also hashed into the key as BitConverter's four bytes, so both uses
        /// see one value.
        /// </summary>
        private const int PERMISSIONS = -44;

        /// <summary>
        /// Object n's dictionary is at index n - 1; object 0 is the free xref entry and has no
        /// slot.
        /// </summary>
        private readonly List<string> m_Dictionaries = new List<string>();
        private readonly Dictionary<int, byte[]> m_StreamData = new Dictionary<int, byte[]>();

        /// <summary>Adds an object (a dictionary, without stream data) and returns its number</summary>
        public int Add(string body)
        {
            m_Dictionaries.Add(body);
            // The count after adding is the new object's number, so numbering starts at 1 and
            // follows the order of calls.
            return m_Dictionaries.Count;
        }

        public int AddStream(string entries, byte[] data)
        {
            // /Length is the plain size, and RC4 in Build keeps the size, so it still matches
            // after encryption.
            int number = Add("<< " + entries + " /Length " + data.Length + " >>");
            m_StreamData[number] = data;
            return number;
        }

        public int AddStream(string entries, string text) => AddStream(entries, Latin1(text));

        /// <summary>Content compressed by FlateDecode, after any other entries of the stream</summary>
        public int AddFlateStream(string text, string entries = "")
        {
            byte[] raw = Latin1(text);
            using (var output = new MemoryStream())
            {
                // A zlib wrapper made by hand: header bytes 0x78 0x9C, then raw deflate data, then
                // the Adler-32 of the uncompressed bytes.
                output.WriteByte(0x78);
                output.WriteByte(0x9C);
                // leaveOpen keeps output usable after deflate is disposed, which flushes its last
                // block before the checksum goes on.
                using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                    deflate.Write(raw, 0, raw.Length);
                // Adler-32 modulo 65521: for the text "A" (65), a = 66 and b = 66, giving
                // 0x00420042.
                uint a = 1, b = 0;
                foreach (byte c in raw)
                {
                    a = (a + c) % 65521;
                    b = (b + a) % 65521;
                }
                // On a little-endian machine BitConverter gives the low byte first; reversing
                // gives the big-endian order zlib expects.
                output.Write(Enumerable.Reverse(BitConverter.GetBytes((b << 16) | a)).ToArray(), 0, 4);
                return AddStream(entries + "/Filter /FlateDecode", output.ToArray());
            }
        }

        /// <summary>A catalog and page tree of the given page contents (one compressed stream each), sharing the resources</summary>
        public static PdfBuilder Pages(string resources, params string[] contents)
        {
            var pdf = new PdfBuilder();
            pdf.Add("<< /Type /Catalog /Pages 2 0 R >>");
            // Reserves number 2 for the page tree, whose Kids are known only after the pages are
            // added.
            pdf.Add("");
            var kids = new List<int>();
            foreach (string content in contents)
            {
                int stream = pdf.AddFlateStream(content);
                // Each content takes two numbers, its stream and then its page: two contents give
                // objects 3 to 6, with pages 4 and 6.
                kids.Add(pdf.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Resources {resources} /Contents {stream} 0 R >>"));
            }
            // Index 1 is object 2; for two pages this gives /Count 2 /Kids [4 0 R 6 0 R].
            pdf.m_Dictionaries[1] = "<< /Type /Pages /Count " + kids.Count + " /Kids [" + string.Join(" ", kids.Select(k => k + " 0 R")) + "] >>";
            return pdf;
        }

        /// <param name="previous">A file which this one updates: written after it, with the xref pointing back to the file's own</param>
        /// <param name="cryptFilter">Encrypted through a crypt filter without a Length, so with a key of 128 bits</param>
        public byte[] Build(string userPassword = null, bool xrefStream = false, byte[] previous = null, bool cryptFilter = false)
        {
            var output = new MemoryStream();
            // text.Length equals the byte count only because Latin1 writes one byte per char.
            void Write(string text) => output.Write(Latin1(text), 0, text.Length);
            int size = m_Dictionaries.Count + 1;
            string trailer = "/Root 1 0 R /ID [<" + Hex(ID) + "> <" + Hex(ID) + ">]";
            if (previous == null)
                Write("%PDF-1.5\n%\xe2\xe3\xcf\xd3\n");
            else
            {
                // The update follows the whole previous file, so every offset taken from
                // output.Position counts from the start of the combined file.
                output.Write(previous, 0, previous.Length);
                // The previous file must end with startxref, its offset and %%EOF, each followed
                // by \n, as Build writes them.
                trailer += " /Prev " + Regex.Match(Encoding.ASCII.GetString(previous), @"startxref\n(\d+)\n%%EOF\n$").Groups[1].Value;
            }
            byte[] key = null;
            if (userPassword != null)
            {
                // The padded user password, RC4-encrypted with the first 5 bytes of the MD5 of the
                // padded owner password "owner".
                byte[] owner = Rc4(Md5(Pad("owner")).Take(5).ToArray(), Pad(userPassword));
                // MD5 over the padded user password, the owner entry, the permission bytes and the
                // ID, in that order.
                key = Md5(Pad(userPassword).Concat(owner).Concat(BitConverter.GetBytes(PERMISSIONS)).Concat(ID).ToArray());
                if (!cryptFilter)
                {
                    // Revision 2 keeps 5 bytes (40 bits), and /U is the padding encrypted with
                    // them.
                    key = key.Take(5).ToArray();
                    m_Dictionaries.Add($"<< /Filter /Standard /V 1 /R 2 /O <{Hex(owner)}> /U <{Hex(Rc4(key, PAD))}> /P {PERMISSIONS} >>");
                }
                else
                {
                    // Revision 4 keeps all 16 bytes and hashes them 50 more times.
                    for (int i = 0; i < 50; i++)
                        key = Md5(key);
                    byte[] u = Md5(PAD.Concat(ID).ToArray());
                    // Twenty passes; pass i uses every key byte XORed with i, so pass 0 uses the
                    // key itself.
                    for (int i = 0; i < 20; i++)
                        u = Rc4(key.Select(b => (byte)(b ^ i)).ToArray(), u);
                    // /U is 32 bytes: the 16 computed ones, then the first 16 padding bytes.
                    m_Dictionaries.Add($"<< /Filter /Standard /V 4 /R 4 /CF << /StdCF << /CFM /V2 >> >> /StmF /StdCF /StrF /StdCF /O <{Hex(owner)}> /U <{Hex(u.Concat(PAD).Take(32).ToArray())}> /P {PERMISSIONS} >>");
                }
                // The encryption dictionary was appended last, so its number is the old size, and
                // size now counts it.
                trailer += " /Encrypt " + size++ + " 0 R";
            }

            var offsets = new long[size];
            var compressed = new List<int>();
            for (int number = 1; number < size; number++)
            {
                // With an xref stream, every object without stream data is packed into the object
                // stream, the encryption dictionary too.
                if (xrefStream && !m_StreamData.ContainsKey(number))
                {
                    compressed.Add(number);
                    continue;
                }
                offsets[number] = output.Position;
                Write(number + " 0 obj\n" + m_Dictionaries[number - 1]);
                if (m_StreamData.TryGetValue(number, out byte[] data))
                {
                    // Per-object key: MD5 of the file key, the object number's low three bytes and
                    // two zero generation bytes. It is cut to the key length plus 5, at most 16:
                    // 10 bytes for revision 2 and 16 for revision 4. Only stream data is
                    // encrypted.
                    if (key != null)
                        data = Rc4(Md5(key.Concat(new byte[] { (byte)number, (byte)(number >> 8), (byte)(number >> 16), 0, 0 }).ToArray()).Take(Math.Min(key.Length + 5, 16)).ToArray(), data);
                    Write("\nstream\n");
                    output.Write(data, 0, data.Length);
                    Write("\nendstream");
                }
                Write("\nendobj\n");
            }

            long start;
            if (!xrefStream)
            {
                start = output.Position;
                // Object 0 heads the free list with generation 65535; every entry, including its
                // space and newline, is 20 bytes.
                Write("xref\n0 " + size + "\n0000000000 65535 f \n");
                for (int number = 1; number < size; number++)
                    Write(offsets[number].ToString("0000000000") + " 00000 n \n");
                Write("trailer\n<< /Size " + size + " " + trailer + " >>\n");
            }
            else
            {
                // The dictionaries go into one object stream, indexed by an xref stream
                int objectStream = size, xref = size + 1;
                // Pairs each packed number with its offset past /First; a newline follows each
                // dictionary, hence + 1. Objects 1 and 2 of lengths 30 and 40 give "1 0 2 31 ".
                string header = string.Join(" ", compressed.Select((n, i) => n + " " + compressed.Take(i).Sum(c => m_Dictionaries[c - 1].Length + 1))) + " ";
                string body = string.Concat(compressed.Select(n => m_Dictionaries[n - 1] + "\n"));
                // Slots for the object stream's offset and for the xref stream, whose row uses
                // start instead.
                offsets = offsets.Concat(new[] { output.Position, 0L }).ToArray();
                Write($"{objectStream} 0 obj\n<< /Type /ObjStm /N {compressed.Count} /First {header.Length} /Length {header.Length + body.Length} >>\nstream\n{header}{body}\nendstream\nendobj\n");
                start = output.Position;
                // Each row is 4 bytes, following /W [1 2 1]; row 0 is the free entry.
                var rows = new List<byte> { 0, 0xFF, 0xFF, 0 };
                for (int number = 1; number <= xref; number++)
                {
                    int index = compressed.IndexOf(number);
                    // A packed object points to the object stream's number and the rest to byte
                    // offsets, which must stay below 65536 to fit two bytes.
                    long at = number == xref ? start : index >= 0 ? objectStream : offsets[number];
                    // Type 2 rows give the index within the object stream; type 1 rows get
                    // generation 0 because Math.Max turns -1 into 0.
                    rows.AddRange(new[] { (byte)(index >= 0 ? 2 : 1), (byte)(at >> 8), (byte)at, (byte)Math.Max(index, 0) });
                }
                Write($"{xref} 0 obj\n<< /Type /XRef /Size {xref + 1} /W [1 2 1] {trailer} /Length {rows.Count} >>\nstream\n");
                output.Write(rows.ToArray(), 0, rows.Count);
                Write("\nendstream\nendobj\n");
            }
            // A later update reads this offset back for /Prev.
            Write("startxref\n" + start + "\n%%EOF\n");
            return output.ToArray();
        }

        /// <summary>
        /// Characters above 255 keep only their low byte.
        /// </summary>
        private static byte[] Latin1(string text) => text.Select(c => (byte)c).ToArray();

        private static string Hex(byte[] data) => string.Concat(data.Select(b => b.ToString("x2")));

        /// <summary>
        /// The password's bytes, then padding, cut to 32: an empty password is all padding.
        /// </summary>
        private static byte[] Pad(string password) => Latin1(password).Concat(PAD).Take(32).ToArray();

        private static byte[] Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return md5.ComputeHash(data);
        }

        private static byte[] Rc4(byte[] key, byte[] data)
        {
            byte[] s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
            }
            var result = new byte[data.Length];
            // Each output byte is the input XORed with the next keystream byte, so one call both
            // encrypts and decrypts.
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
                result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 255]);
            }
            return result;
        }
    }
}

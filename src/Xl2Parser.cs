/*
 * Reads the XL2 chunked binary format: a 4-byte ASCII magic and a length, then chunks that each
 * start with a 4-character tag and an Int32 payload length. ParseB64 scans for the license-key
 * chunk and hands it to ParseLKEY, which decrypts it with a key built from resource strings and
 * reads fixed-width fields. ParseShortB64 walks every chunk instead, filling one shared
 * Xl2ReportFormat from the firmware, serial-number and lump chunks and seeking past the rest. Each
 * chunk length is checked against the bytes left in the stream before use, and malformed input
 * ends in an ArgumentException carrying a resource message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TordeZo.BuildingAcoustics.Controller;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// Holds the information read from an XL2 buffer
    /// </summary>
    internal class Xl2ReportFormat
    {
        /// <summary>
        /// Set only by ParseLKEY, from the first field of the decrypted payload.
        /// </summary>
        public uint Magic;
        public string SerialNumber;
        public string BeginDateTimeString;
        public string EndDateTimeString;
        public string FwVer;
        /// <summary>
        /// ParseShortB64 starts this as an empty array, so it is never null on that path.
        /// </summary>
        public string[] Licenses;
        /// <summary>
        /// Holds the whole license-key chunk as stored, including its 4-byte version, before
        /// decryption.
        /// </summary>
        public byte[] RawBuffer;
    }

    /// <summary>
    /// Parses XL2 buffers read through a binary reader
    /// </summary>
    internal class Xl2Parser
    {
        /// <summary>
        /// Parses a buffer and returns the content of its license key chunk.
        /// </summary>
        /// <param name="reader">Reader of the buffer</param>
        /// <returns>The parsed data, or null if no license key chunk is found</returns>
        internal static Xl2ReportFormat ParseB64(BinaryReader reader)
        {
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != Magics.GeneralChunk)
                throw new ArgumentException(Properties.Resources.Error_Parser_UnsupportedFile);

            // The declared total length is read to move past the header; the loop is bounded by
            // the stream's own length instead.
            var fileLength = reader.ReadUInt32();

            var ms = reader.BaseStream;
            while (ms.Position < ms.Length)
            {
                var tag = Encoding.ASCII.GetString(reader.ReadBytes(4));
                var ltag = reader.ReadInt32();
                // Checked before use so that a negative or oversized length throws rather than
                // seeking beyond the data.
                CheckChunkLength(ms, ltag);
                switch (tag)
                {    
                    case Magics.LicenseFile:
                        // Returns at the first license-key chunk, so any chunks after it are never
                        // read.
                        return ParseLKEY(reader, ltag);
                    default:
                        ms.Position += ltag;
                        break;
                }
            }
            // Reached when the stream ends without a license-key chunk.
            return null;
        }

        /// <summary>
        /// Parses a buffer without license key chunk, collecting firmware version, serial number and measurement dates.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        internal static Xl2ReportFormat ParseShortB64(BinaryReader reader)
        {
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != Magics.GeneralChunk)
                throw new ArgumentException(Properties.Resources.Error_Parser_UnsupportedFile);

            var fildeLength = reader.ReadUInt32();
            var ms = reader.BaseStream;

            // Each handler writes into this one object, so a repeated chunk overwrites earlier
            // values and fields whose chunk is absent stay null.
            var Xl2Data = new Xl2ReportFormat() { Licenses = new string[0] };
            while (ms.Position < ms.Length)
            {
                var tag = Encoding.ASCII.GetString(reader.ReadBytes(4));
                var ltag = reader.ReadInt32();
                CheckChunkLength(ms, ltag);
                switch (tag)
                {
                    case Magics.CHFGFile:
                        ParseCHFG(reader, ltag, Xl2Data);
                        break;
                    case Magics.MI3004LPT:
                        ParseMI3004LPT(reader, ltag, Xl2Data);
                        break;
                    case Magics.LUMP:
                        ParseAndVerifyLumpBlock(reader, ltag, Xl2Data);
                        break;
                    default:
                        ms.Position += ltag;
                        break;
                }
            }

            return Xl2Data;
        }

        /// <summary>
        /// Reads the firmware version from the CHFG chunk; files older than 2.32 and version 2.40 are rejected.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="ltag"></param>
        /// <param name="Xl2Data"></param>
        private static void ParseCHFG(BinaryReader reader, int ltag, Xl2ReportFormat Xl2Data)
        {
            // 36 bytes are consumed below: the tag (4), an ignored dword (4), HEAD (4), three
            // ignored dwords (12) and the 12-byte version text.
            if (ltag < 24 + 12)
                throw new ArgumentException(Properties.Resources.Error_Parser_UnsupportedFile);

            var tag = Encoding.ASCII.GetString(reader.ReadBytes(4));
            if (tag == Magics.OLD_CHFG)
                throw new ArgumentException(Properties.Resources.Error_Parser_FileTooOld);
            if (tag != Magics.CHFG)
                throw new ArgumentException(Properties.Resources.Error_Parser_NoChfgTag);

            reader.ReadUInt32(); // ignored
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != Magics.HEAD)
                throw new ArgumentException(Properties.Resources.Error_Parser_NoHeadTag);

            reader.ReadUInt32();
            reader.ReadUInt32();
            reader.ReadUInt32();
            // The 12 bytes are trimmed of trailing NULs and split on spaces; only the first token
            // is used.
            var fwAndLicenses = Encoding.ASCII.GetString(reader.ReadBytes(12)).TrimEnd('\0').Split(' ');
            // The first character of the token is dropped before parsing. Because Version compares
            // fields numerically, "2.4" is minor 4 and is rejected as older than 2.32.
            var fwTag = new Version(fwAndLicenses[0].Substring(1));
            if (fwTag < new Version(2, 32))
                throw new ArgumentException(Properties.Resources.Error_Parser_FileTooOld);
            if (fwTag == new Version(2, 40))
                throw new ArgumentException(Properties.Resources.Error_Parser_Unsupported);

            // The token is stored with its leading character still attached.
            Xl2Data.FwVer = fwAndLicenses[0];

            // Skips whatever follows the 36 bytes read, leaving the stream at the next chunk
            // header.
            reader.BaseStream.Position += ltag - (24 + 12);
        }

        /// <summary>
        /// Reads the obfuscated serial number from its chunk.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="ltag"></param>
        /// <param name="Xl2Data"></param>
        private static void ParseMI3004LPT(BinaryReader reader, int ltag, Xl2ReportFormat Xl2Data)
        {
            var sn = reader.ReadBytes(ltag);
            // Each byte is shifted by 47 plus 15 times its index, modulo 256; for example a byte
            // 200 at index 2 becomes (200 + 47 + 30) % 256 = 21.
            for (int i = 0; i < sn.Length; i++)
                sn[i] = (byte)((sn[i] + 47 + 15 * i) % 256);
            Xl2Data.SerialNumber = Encoding.ASCII.GetString(sn);
        }

        /// <summary>
        /// Reads the measurement begin and end time from the first matching data record of the lump block.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="ltag"></param>
        /// <param name="Xl2Data"></param>
        private static void ParseAndVerifyLumpBlock(BinaryReader reader, int ltag, Xl2ReportFormat Xl2Data)
        {
            var ms = reader.BaseStream;
            long lumpBlockStart = ms.Position;

            long lumpBlockEnd = lumpBlockStart + ltag;

            // Each record starts with two 4-character tags; only the first record matching one of
            // the two tag pairs is used.
            while (ms.Position < lumpBlockEnd)
            {
                var tag = Encoding.ASCII.GetString(reader.ReadBytes(4));
                var lheaderTag = Encoding.ASCII.GetString(reader.ReadBytes(4));

                if (tag == Magics.LumpSlc2 && lheaderTag == Magics.LzRtc3)
                {
                    reader.ReadSingle();
                    reader.ReadUInt32();
                    var dataTime1 = reader.ReadUInt32();

                    // The dword packs the start time in bit fields: bits 31–25 hold years after
                    // 1980, 24–21 the month, 20–16 the day, 15–11 the hour, 10–5 the minute and
                    // 4–0 half the seconds, so a field of 5 means 10 seconds.
                    uint year = 1980 + (dataTime1 >> 25);
                    uint month = (dataTime1 << 7) >> 28;
                    uint day = (dataTime1 << 11) >> 27;
                    uint hour = (dataTime1 << 16) >> 27;
                    uint min = (dataTime1 << 21) >> 26;
                    uint sec = ((dataTime1 << 27) >> 27) * 2;

                    // DateTime throws ArgumentOutOfRangeException for impossible fields, such as a
                    // month field of 0 or a seconds field of 30 (which gives 60).
                    var startTime = new DateTime((int)year, (int)month, (int)day, (int)hour, (int)min, (int)sec);
                    Xl2Data.BeginDateTimeString = startTime.ToString("yyyy-MM-dd_HH:mm");

                    var secondsIncrementsBy10deSecs = reader.ReadUInt32();
                    // The count is in tenths of a second, and integer division drops the
                    // remainder, so 125 becomes 12 seconds. The start time and the added span are
                    // both whole seconds, so ".fff" in the end string always prints 000.
                    var secondsIncrements = new TimeSpan(0, 0, 0, (int)(secondsIncrementsBy10deSecs / 10));
                    var endTime = startTime + secondsIncrements;
                    Xl2Data.EndDateTimeString = endTime.ToString("yyyy-MM-dd_HH:mm:ss.fff");

                    ms.Position = lumpBlockEnd; //go to end of block no need to read more of these items
                    return;
                }
                // This record type has one dword before the packed time and one more between it
                // and the duration, unlike the RTC3 layout above, which starts with a float and a
                // dword.
                if (tag == Magics.LumpSlc2 && (lheaderTag == Magics.LzSlc2 || lheaderTag == Magics.LzMi3004))
                {
                    reader.ReadUInt32();
                    var dataTime1 = reader.ReadUInt32();
                    uint year = 1980 + (dataTime1 >> 25);
                    uint month = (dataTime1 << 7) >> 28;
                    uint day = (dataTime1 << 11) >> 27;
                    uint hour = (dataTime1 << 16) >> 27;
                    uint min = (dataTime1 << 21) >> 26;
                    uint sec = ((dataTime1 << 27) >> 27) * 2;

                    var startTime = new DateTime((int)year, (int)month, (int)day, (int)hour, (int)min, (int)sec);
                    Xl2Data.BeginDateTimeString = startTime.ToString("yyyy-MM-dd_HH:mm");

                    reader.ReadUInt32();
                    var secondsIncrementsBy10deSecs = reader.ReadUInt32();

                    var secondsIncrements = new TimeSpan(0, 0, 0, (int)(secondsIncrementsBy10deSecs / 10));
                    var endTime = startTime + secondsIncrements;
                    Xl2Data.EndDateTimeString = endTime.ToString("yyyy-MM-dd_HH:mm:ss.fff");

                    ms.Position = lumpBlockEnd; //go to end of block                
                    return;
                }

                // The two tags already read are 8 bytes, so each skipped record spans 512 bytes in
                // all.
                ms.Position += 504; //skip the rest of this data record
            } //end of while loop

            // A lump chunk with no matching record fails the whole parse rather than leaving the
            // dates null.
            throw new ArgumentException(Properties.Resources.Error_Parser_NoSlc2OrRtc3Tag);
        }

        /// <summary>
        /// Decrypts the license key chunk and reads its data.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="ltag"></param>
        /// <returns></returns>
        internal static Xl2ReportFormat ParseLKEY(BinaryReader reader, int ltag)
        {
            var readerXl2 = new Xl2ReportFormat();
            var ms = reader.BaseStream;
            var position = ms.Position;

            // Repeated here because this method is also callable directly, not only from ParseB64.
            CheckChunkLength(ms, ltag);
            // Needs the 4-byte version plus at least one 16-byte block.
            if (ltag < 4 + 16)
                throw new ArgumentException(Properties.Resources.Error_Parser_UnsupportedFile);

            // store buffer in the Xl2ReportFormat
            readerXl2.RawBuffer = reader.ReadBytes(ltag);

            // Rewinds after copying the raw bytes so the version and the encrypted data can be
            // read again.
            ms.Position = position;

            if (reader.ReadUInt32() != 1) // LKEY version
                throw new NotImplementedException(Properties.Resources.Error_Parser_UnsupportedLicense);

            // Concatenate the 4 key parts
            var keyDwords = Convert.FromBase64String(TordeZo.BuildingAcoustics.Properties.Resources.VNDCK).Concat(Convert.FromBase64String(TordeZo.BuildingAcoustics.Properties.Resources.YWXCJ))
                .Concat(Convert.FromBase64String(TordeZo.BuildingAcoustics.Properties.Resources.BQJCL)).Concat(Convert.FromBase64String(TordeZo.BuildingAcoustics.Properties.Resources.FVVYH)).ToArray();

            var rijndaelKeychain = new Rijndael256Eax(256, ref keyDwords);

            // For example, ltag 100 gives 96 encrypted bytes, which is six blocks, so the loop
            // below starts at block 5.
            var encodedBytes = reader.ReadBytes(ltag - 4); //reads the rest encrypted except the version

            var zeenCharPos = encodedBytes.Length / 16 - 1;
            var decodedMessage = new byte[encodedBytes.Length];
            // Works from the last block down to block 1: each block is inverse-ciphered, then
            // XORed with the previous ciphertext block. If the length is not a multiple of 16, the
            // trailing bytes past the last full block stay zero.
            for (var i = zeenCharPos; i > 0; i--)
            {
                rijndaelKeychain.InvCipher(encodedBytes, i * 16, 16, decodedMessage, i * 16);
                for (var j = 0; j < 16; j++)
                    decodedMessage[j + i * 16] ^= encodedBytes[j + (i - 1) * 16];
            }

            // Block 0 is decrypted but has no preceding block to XOR with, and the reader below
            // starts at offset 16, so its content is never used.
            rijndaelKeychain.InvCipher(encodedBytes, 0, 16, decodedMessage, 0);


            // The payload after block 0 is read as 4 + 12 + 20 + 20 + 7 + 1 bytes followed by two
            // bytes per license. If it is shorter, ReadBytes returns short strings and the next
            // ReadUInt32 or ReadByte throws EndOfStreamException.
            using (var readerDecoded = new BinaryReader(new MemoryStream(decodedMessage, 16, decodedMessage.Length - 16)))
            {
                readerXl2.Magic = readerDecoded.ReadUInt32();
                readerXl2.SerialNumber = Encoding.ASCII.GetString(readerDecoded.ReadBytes(12));
                readerXl2.BeginDateTimeString = Encoding.ASCII.GetString(readerDecoded.ReadBytes(20));
                readerXl2.EndDateTimeString = Encoding.ASCII.GetString(readerDecoded.ReadBytes(20));
                // Only the firmware text has its NUL padding trimmed; the serial and date strings
                // keep their full widths.
                readerXl2.FwVer = Encoding.ASCII.GetString(readerDecoded.ReadBytes(7)).TrimEnd('\0');
                var count = readerDecoded.ReadByte();
                readerXl2.Licenses = new string[count];
                for (var c = 0; c < count; c++)
                    readerXl2.Licenses[c] = Encoding.ASCII.GetString(readerDecoded.ReadBytes(2));
            }

            return readerXl2;
        }

        private static void CheckChunkLength(Stream stream, int length)
        {
            // For example, with a stream of 1000 bytes at position 992, a length of 16 exceeds the
            // 8 bytes left and throws.
            if (length < 0 || length > stream.Length - stream.Position)
                throw new ArgumentException(Properties.Resources.Error_Parser_UnsupportedFile);
        }
    }
}

using System;
using System.IO;
using System.Text;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// Reads licences through src/Xl2Parser.cs: from a data file (the base64 text of its chunks) and
    /// from the licence server's reply (a licence key chunk).
    /// </summary>
    public static class LicenseHelper
    {
        /// <summary>
        /// Serial number, firmware and measurement times of a data file, without licences. Throws
        /// for a file that is not a data file.
        /// </summary>
        public static LicenseResult ReadLicenseFileTextFile(BinaryReader reader)
        {
            using (var decoded = Decode(reader))
            {
                return ToLicenseResult(Xl2Parser.ParseShortB64(decoded));
            }
        }

        /// <summary>
        /// The licence embedded in a data file; null when the file holds none or it cannot be read
        /// (the caller then checks the licence online).
        /// </summary>
        public static LicenseResult ReadLicenseFileBinary(BinaryReader reader)
        {
            try
            {
                using (var decoded = Decode(reader))
                {
                    var data = Xl2Parser.ParseB64(decoded);
                    return data == null ? null : ToLicenseResult(data);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The licence of the server's reply; NotImplementedException for an unknown format.</summary>
        public static LicenseResult ReadLicenseResponse(BinaryReader reader, int length)
        {
            return ToLicenseResult(Xl2Parser.ParseLKEY(reader, length));
        }

        private static BinaryReader Decode(BinaryReader reader)
        {
            var text = Encoding.ASCII.GetString(reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position)));
            return new BinaryReader(new MemoryStream(Convert.FromBase64String(text)));
        }

        /// <summary>The texts of a licence key chunk are zero-padded; its magic number is the count of
        /// measurements per day.</summary>
        private static LicenseResult ToLicenseResult(Xl2ReportFormat data)
        {
            return new LicenseResult
            {
                SerialNumber = data.SerialNumber?.TrimEnd('\0'),
                FwVersion = data.FwVer,
                ValidFrom = data.BeginDateTimeString?.TrimEnd('\0'),
                ValidUntil = data.EndDateTimeString?.TrimEnd('\0'),
                Licenses = data.Licenses,
                MaxMeasurementsPerDay = data.Magic
            };
        }
    }
}

/*
 * Turns the microphone-correction list into XML text and back through one shared serializer, so
 * the whole list fits in one string setting.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TordeZo.BuildingAcoustics.Core.Data
{
    /// <summary>
    /// The microphone corrections as the text of the MicrophoneCorrections user setting.
    /// </summary>
    public static class DataMicrophoneCorrectionList
    {
        /// <summary>
        /// Created once and reused by both methods.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<DataMicrophoneCorrection>));

        /// <summary>
        /// For malformed or foreign text, XmlSerializer throws InvalidOperationException, which the
        /// caller must handle.
        /// </summary>
        public static List<DataMicrophoneCorrection> Deserialize(string text)
        {
            using (var reader = new StringReader(text))
                return (List<DataMicrophoneCorrection>)Serializer.Deserialize(reader);
        }

        public static string Serialize(List<DataMicrophoneCorrection> list)
        {
            using (var writer = new StringWriter())
            {
                Serializer.Serialize(writer, list);
                return writer.ToString();
            }
        }
    }
}

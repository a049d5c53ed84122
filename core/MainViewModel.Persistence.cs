/*
 * Saves and reads the binary project file. Save writes header fields, room data, the standard
 * settings as enum integers, the ProjectSettings as XML text and then each measurement, and Read
 * consumes exactly the same sequence, so any change to one must be made identically in the other.
 * Strings and byte arrays carry a presence flag or a length of -1, so null survives the round
 * trip. Load replaces this project's measurements and recalculates once. LoadMeasurements reads
 * through a throwaway view model, so only the measurements of the other file are added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// The project file: the signature "TZBAPRJ1", a format version, the header fields, the
    /// standard, the settings (as XML text) and the measurements with their blocks.
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// Eight ASCII bytes at the very start; Read rejects any file whose first bytes differ.
        /// </summary>
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("TZBAPRJ1");
        /// <summary>
        /// Read accepts this version and lower ones and refuses a higher number.
        /// </summary>
        private const int Version = 1;
        private const string NotAProjectError = "The file is not a project of this program.";
        private const string NewerVersionError = "The project was saved by a newer version of this program.";
        /// <summary>
        /// Created once and shared; XmlSerializer construction for a type is costly.
        /// </summary>
        private static readonly XmlSerializer SettingsSerializer = new XmlSerializer(typeof(ProjectSettings));

        public void Save(BinaryWriter writer)
        {
            // The order of every write below is the file format; Read must read the same fields in
            // the same order.
            writer.Write(Signature);
            writer.Write(Version);
            WriteString(writer, Client);
            WriteString(writer, Object);
            WriteString(writer, Description);
            WriteString(writer, Appendix);
            WriteString(writer, NumberOfTest);
            // ToBinary keeps the DateTimeKind, which FromBinary restores.
            writer.Write(DateOfTest.ToBinary());
            // A presence flag precedes the nullable date, and its value is written only when
            // present.
            writer.Write(Date.HasValue);
            if (Date.HasValue) writer.Write(Date.Value.ToBinary());
            writer.Write(AreaOfCommonPartition);
            writer.Write(SourceRoomVolume);
            writer.Write(ReceivingRoomVolume);
            writer.Write(AngleOfIncidence);
            // A null image is written as length -1, distinct from an empty array of length 0.
            WriteBytes(writer, Image);
            // Enums are stored as their integer values, so renumbering an enum member changes the
            // meaning of saved files.
            writer.Write((int) StandardFamily);
            writer.Write((int) StandardPart);
            writer.Write((int) SoundSource);
            writer.Write((int) TestArrangement);
            writer.Write((int) MeasurementMethod);
            writer.Write((int) ImportLevel);
            // The settings are serialized to XML text and stored as one length-prefixed string
            // inside the binary stream.
            using (var text = new StringWriter())
            {
                SettingsSerializer.Serialize(text, Settings);
                writer.Write(text.ToString());
            }

            // The count comes first so that Read knows how many measurement records follow.
            writer.Write(Measurements.Count);
            foreach (var m in Measurements)
            {
                WriteString(writer, m.Name);
                WriteString(writer, m.Filename);
                WriteString(writer, m.DeviceSN);
                WriteString(writer, m.MicType);
                WriteString(writer, m.MicSN);
                WriteString(writer, m.Setting);
                WriteString(writer, m.Rt60Method);
                writer.Write(m.IsEnabled);
                writer.Write(m.IsRt60);
                writer.Write(m.IsEditable);
                writer.Write(m.Is1ThirdOctave);
                writer.Write((int) m.Level);
                writer.Write(m.StartDateTime.ToBinary());
                writer.Write(m.EndDateTime.ToBinary());
                // The flag says whether group and position follow; NoBlock is stored as the flag
                // alone.
                writer.Write(m.Block != Measurement.NoBlock);
                if (m.Block != Measurement.NoBlock)
                {
                    writer.Write((int) m.Block.Group);
                    writer.Write(m.Block.Position);
                }

                // A length of -1 stands for null data, so an empty array and null are kept apart.
                writer.Write(m.Data?.Length ?? -1);
                foreach (var value in m.Data ?? new double[0]) writer.Write(value);
            }

            // Only flushed, not closed; the caller owns the stream. HasChanged is cleared only
            // after every write succeeded.
            writer.Flush();
            HasChanged = false;
        }

        /// <summary>Replaces the project by the one read; a file that is not a project throws.</summary>
        public void Load(BinaryReader reader)
        {
            // Reading happens before Measurements is cleared, so a file rejected for its signature
            // or version leaves the project unchanged.
            var measurements = Read(reader);
            Measurements.Clear();
            foreach (var m in measurements) Measurements.Add(m);
            // The old selection refers to removed measurements, so it is reset to empty.
            ChangeMeasurementsSelection(new List<Measurement>());
            Calculate();
            // Reset after Calculate and the setters called by Read, so a freshly loaded project
            // counts as unchanged.
            HasChanged = false;
        }

        /// <summary>Adds the measurements of another project file and returns them.</summary>
        public List<Measurement> LoadMeasurements(BinaryReader reader)
        {
            // A new view model receives the other file's header and settings, so this project's
            // own fields are not overwritten.
            var measurements = new MainViewModel().Read(reader);
            foreach (var m in measurements)
            {
                // The block read is applied through this view model's SetBlock, since the first
                // SetBlock call ran on the throwaway instance.
                SetBlock(m, m.Block);
                Measurements.Add(m);
            }

            // Adding nothing leaves HasChanged and the calculations as they were.
            if (measurements.Count > 0)
            {
                HasChanged = true;
                Calculate();
            }

            return measurements;
        }

        /// <summary>Reads the project's fields into this view model and returns its measurements.</summary>
        private List<Measurement> Read(BinaryReader reader)
        {
            // ReadBytes returns fewer bytes at the end of a short stream, which also fails the
            // comparison and throws.
            if (!reader.ReadBytes(Signature.Length).SequenceEqual(Signature))
                throw new InvalidDataException(NotAProjectError);
            if (reader.ReadInt32() > Version)
                throw new InvalidDataException(NewerVersionError);

            Client = ReadString(reader);
            Object = ReadString(reader);
            Description = ReadString(reader);
            Appendix = ReadString(reader);
            NumberOfTest = ReadString(reader);
            DateOfTest = DateTime.FromBinary(reader.ReadInt64());
            // Mirrors Save: the date is read only when its presence flag is true.
            Date = reader.ReadBoolean() ? DateTime.FromBinary(reader.ReadInt64()) : (DateTime?) null;
            // Set past the setters, which recalculate: Load calculates once at the end.
            SetChanged(ref areaOfCommonPartition, reader.ReadDouble(), nameof(AreaOfCommonPartition));
            SetChanged(ref sourceRoomVolume, reader.ReadDouble(), nameof(SourceRoomVolume));
            SetChanged(ref receivingRoomVolume, reader.ReadDouble(), nameof(ReceivingRoomVolume));
            SetChanged(ref angleOfIncidence, reader.ReadDouble(), nameof(AngleOfIncidence));
            Image = ReadBytes(reader);
            StandardFamily = (StandardFamily) reader.ReadInt32();
            StandardPart = (StandardPart) reader.ReadInt32();
            SoundSource = (SoundSource) reader.ReadInt32();
            TestArrangement = (TestArrangement) reader.ReadInt32();
            MeasurementMethod = (MeasurementMethod) reader.ReadInt32();
            ImportLevel = (ImportLevel) reader.ReadInt32();
            // The settings are read back from their XML string, then change notifications are
            // raised for Settings and the two properties shown next to it.
            using (var text = new StringReader(reader.ReadString()))
                Settings = (ProjectSettings) SettingsSerializer.Deserialize(text);
            OnPropertyChanged(nameof(Settings));
            OnPropertyChanged(nameof(Rt60Method));
            OnPropertyChanged(nameof(Rt60InputRange));

            var measurements = new List<Measurement>();
            // One record per counted measurement; a count of zero or less reads none.
            for (var count = reader.ReadInt32(); count > 0; count--)
            {
                var m = new Measurement
                {
                    Name = ReadString(reader),
                    Filename = ReadString(reader),
                    DeviceSN = ReadString(reader),
                    MicType = ReadString(reader),
                    MicSN = ReadString(reader),
                    Setting = ReadString(reader),
                    Rt60Method = ReadString(reader),
                    IsEnabled = reader.ReadBoolean(),
                    IsRt60 = reader.ReadBoolean(),
                    IsEditable = reader.ReadBoolean(),
                    Is1ThirdOctave = reader.ReadBoolean(),
                    Level = (ImportLevel) reader.ReadInt32(),
                    StartDateTime = DateTime.FromBinary(reader.ReadInt64()),
                    EndDateTime = DateTime.FromBinary(reader.ReadInt64())
                };
                // Arguments are evaluated left to right, so the group is read before the position,
                // the order Save wrote them in.
                SetBlock(m, reader.ReadBoolean()
                    ? new Block((Group) reader.ReadInt32(), reader.ReadInt32())
                    : Measurement.NoBlock);
                var length = reader.ReadInt32();
                // A stored length of -1 leaves Data unassigned, restoring a measurement saved
                // without data.
                if (length >= 0)
                {
                    m.Data = new double[length];
                    for (var i = 0; i < length; i++) m.Data[i] = reader.ReadDouble();
                }

                measurements.Add(m);
            }

            return measurements;
        }

        /// <summary>
        /// A boolean flag precedes the string so that null can be told apart from an empty string.
        /// </summary>
        private static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null) writer.Write(value);
        }

        private static string ReadString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        private static void WriteBytes(BinaryWriter writer, byte[] value)
        {
            // The length comes first, -1 for null; the bytes follow only when present.
            writer.Write(value?.Length ?? -1);
            if (value != null) writer.Write(value);
        }

        private static byte[] ReadBytes(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            // A negative length gives null; at the end of the stream ReadBytes can return fewer
            // bytes than asked for.
            return length < 0 ? null : reader.ReadBytes(length);
        }
    }
}

/*
 * Saves projects through MainViewModel.Save into memory streams and loads them back. It checks
 * that every view-model property, every settings value and every measurement survives. Properties
 * are compared by reflection, and settings by comparing their XML serialization. Other tests cover
 * appending another project's measurements, assigning blocks and deleting, editing reverberation
 * data, and rejecting a stream that is not a project. NewProject sets nearly every ProjectSettings
 * field to a value other than its default, so a field that Save or Load drops shows up as a
 * difference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TordeZo.BuildingAcoustics.Core;
using Xunit;

namespace TordeZo.BuildingAcoustics.Tests
{
    public class ProjectTests
    {
        private static MainViewModel NewProject(string client)
        {
            var model = new MainViewModel();
            model.New(StandardFamily.DIN_4109, StandardPart.Impact, SoundSource.DHammerRubberball,
                TestArrangement.TechnicalElement, MeasurementMethod.FieldLong, new ProjectSettings
                {
                    Mapping = Mapping.CreateDefault(), Positions = 2, MeasurementLength = 7, MinRta = 10, MaxRta = 90,
                    Rt60Method = Rt60Method.RtGraph_T20, Rt60InputRange = InputRange.HIGH, UsePa3Amplifier = true,
                    ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.DIN_4109, StandardPart.Impact),
                    RemoteDevices = new List<RemoteDevice> { new RemoteDevice { DeviceSN = "A2A-1", Room = Room.Receiving } },
                    Logo = new byte[] { 1, 2 }, Signature = new byte[] { 3 }, TestInstitute = "Lab", Uncertainty = true
                });
            model.Client = client;
            return model;
        }

        private static Measurement Add(MainViewModel model, string filename, bool isRt60)
        {
            // The RT60 file gets input range HIGH and method RtGraph_T20, and the level file gets
            // W4. End is DateTime.MaxValue, an extreme date the round trip must keep. RT60 data is
            // f/5000 (100 Hz gives 0.02 s, 5 kHz gives 1.0 s), and level data is all NaN.
            return model.AddMeasurement(filename, new ParsedMeasurement(isRt60, "A2A-1", "M2230", "5011", true,
                isRt60 ? "HIGH" : "W4", ImportLevel.Fast, new DateTime(2024, 5, 6, 7, 8, 9), DateTime.MaxValue,
                isRt60 ? "RtGraph_T20" : string.Empty, string.Empty)
            {
                Data = Const.Frequencies.Select(f => isRt60 ? f / 5000 : double.NaN).ToArray()
            });
        }

        private static MemoryStream Save(MainViewModel model)
        {
            var stream = new MemoryStream();
            // The BinaryWriter is not disposed, because disposing it would also close the stream.
            // Rewinding lets Load read from the start.
            model.Save(new BinaryWriter(stream));
            stream.Position = 0;
            return stream;
        }

        private static string Xml(ProjectSettings settings)
        {
            var writer = new StringWriter();
            // Serializing both settings objects to XML compares them field by field, with no
            // Equals on ProjectSettings.
            new XmlSerializer(typeof(ProjectSettings)).Serialize(writer, settings);
            return writer.ToString();
        }

        [Fact]
        public void SavedProjectLoadsWithEveryField()
        {
            var model = NewProject("Client");
            model.Object = "Object";
            model.Description = "Line 1\nLine 2";
            model.Appendix = "A1";
            model.NumberOfTest = "17";
            model.DateOfTest = new DateTime(2024, 5, 6);
            model.Date = new DateTime(2024, 6, 1);
            model.AreaOfCommonPartition = 12.5;
            model.SourceRoomVolume = 40.2;
            model.ReceivingRoomVolume = 20.1;
            model.AngleOfIncidence = 45;
            model.Image = new byte[] { 9, 8, 7 };
            // The L2 file is disabled and lands in BackgroundAirborneReceivingRoom at position 1.
            // "room.txt" stays unassigned, and both states must survive the round trip.
            Add(model, "L2_1_NR0001_1.asd", false).IsEnabled = false;
            Add(model, "room.txt", true);
            Assert.True(model.HasChanged);

            var loaded = new MainViewModel();
            loaded.Load(new BinaryReader(Save(model)));

            // Saving clears HasChanged on the saved model, and the loaded model also starts
            // unchanged.
            Assert.False(model.HasChanged);
            Assert.False(loaded.HasChanged);
            foreach (var p in new[] { "Client", "Object", "Description", "Appendix", "NumberOfTest", "DateOfTest", "Date",
                         "AreaOfCommonPartition", "SourceRoomVolume", "ReceivingRoomVolume", "AngleOfIncidence", "Image",
                         "StandardFamily", "StandardPart", "SoundSource", "TestArrangement", "MeasurementMethod", "ImportLevel" })
                Assert.Equal(typeof(MainViewModel).GetProperty(p).GetValue(model), typeof(MainViewModel).GetProperty(p).GetValue(loaded));
            Assert.Equal(Xml(model.Settings), Xml(loaded.Settings));
            Assert.Equal(2, loaded.Measurements.Count);
            for (var i = 0; i < 2; i++)
            {
                // Every public Measurement property except Block and Children is compared by
                // value. Block is checked through its group and position instead.
                foreach (var p in typeof(Measurement).GetProperties().Where(p => p.Name != "Block" && p.Name != "Children"))
                    Assert.Equal(p.GetValue(model.Measurements[i]), p.GetValue(loaded.Measurements[i]));
                Assert.Equal(model.Measurements[i].Block.Group, loaded.Measurements[i].Block.Group);
                Assert.Equal(model.Measurements[i].Block.Position, loaded.Measurements[i].Block.Position);
            }

            Assert.Equal(Group.BackgroundAirborneReceivingRoom, loaded.Measurements[0].Block.Group);
            Assert.Equal(1, loaded.Measurements[0].Block.Position);
            // An unassigned measurement loads back with the shared NoBlock instance itself.
            Assert.Same(Measurement.NoBlock, loaded.Measurements[1].Block);
        }

        [Fact]
        public void LoadMeasurementsAddsOnlyTheOtherProjectsMeasurements()
        {
            var other = NewProject("Other");
            Add(other, "B_NR0002_1.asd", false);
            Add(other, "T_RT0003001.txt", true);
            var model = NewProject("This");
            Add(model, "mine.asd", false);

            // The other project's stream supplies only measurements: this project's fields, such
            // as Client, stay as they were. The returned list holds just the two appended
            // measurements, after the one already present.
            var added = model.LoadMeasurements(new BinaryReader(Save(other)));

            Assert.Equal(new[] { "B_NR0002_1.asd", "T_RT0003001.txt" }, added.Select(m => m.Name));
            Assert.Equal(3, model.Measurements.Count);
            Assert.Equal("This", model.Client);
            Assert.Equal(Group.Rt60, model.Measurements[2].Block.Group);
        }

        [Fact]
        public void AssignedMeasurementGetsTheBlockAndCanBeDeleted()
        {
            var model = NewProject("Client");
            var m = Add(model, "room.txt", true);
            Assert.Same(Measurement.NoBlock, m.Block);

            // Assigning Block(Group.Rt60, 0) sets the group, and BlockName then reads "T".
            model.AssignBlocks(new List<Measurement> { m }, new Block(Group.Rt60, 0));
            Assert.Equal(Group.Rt60, m.Block.Group);
            Assert.Equal("T", m.BlockName);

            model.DeleteMeasurements(new List<Measurement> { m });
            Assert.Empty(model.Measurements);
        }

        [Fact]
        public void T2EditCopiesAMeasuredOneAndChangesAnEditableOneInPlace()
        {
            var model = NewProject("Client");
            var measured = Add(model, "T_RT0003001.txt", true);
            var before = (double[]) measured.Data.Clone();
            var values = Enumerable.Repeat(0.5, Const.Frequencies.Length).ToArray();

            // Editing a measured RT60 file leaves its data untouched and appends an editable RT60
            // copy with the given name and values.
            var copy = model.EditT2Measurement(measured, "T copy", values);
            Assert.NotSame(measured, copy);
            Assert.True(copy.IsEditable && copy.IsRt60);
            Assert.Equal(values, copy.Data);
            Assert.Equal(before, measured.Data);
            Assert.Equal(2, model.Measurements.Count);

            values[0] = 0.7;
            // The second edit targets the editable copy, so the same object comes back renamed
            // with the new data, and no measurement is added.
            Assert.Same(copy, model.EditT2Measurement(copy, "T edited", values));
            Assert.Equal("T edited", copy.Name);
            Assert.Equal(0.7, copy.Data[0]);
            Assert.Equal(2, model.Measurements.Count);
        }

        [Fact]
        public void LoadingAFileThatIsNotAProjectFailsWithAMessage()
        {
            var model = NewProject("Client");
            // Text bytes instead of a saved project make Load throw with a message containing "not
            // a project", and the model keeps its existing Client.
            var ex = Assert.ThrowsAny<Exception>(() =>
                model.Load(new BinaryReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("hello, world")))));
            Assert.Contains("not a project", ex.Message);
            Assert.Equal("Client", model.Client);
        }
    }
}

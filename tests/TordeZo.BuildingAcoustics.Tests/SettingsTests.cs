/*
 * Checks how ApplicationSettings is stored, loaded and moved to and from a project, that a
 * cancelled microphone correction edit leaves the stored values unchanged, and which remote steps
 * RemoteViewModel lists. Several tests write the program's user settings through SetUserSetting
 * before building a view model that reads them. Because RemoteTests writes the same settings, the
 * assembly-wide attribute runs every test class one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Data;
using Xunit;

// The tests share the program's user settings (Settings.Default) and the PA3 port: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TordeZo.BuildingAcoustics.Tests
{
    public class SettingsTests
    {
        // The program's Settings class is internal; using it directly makes Mono resolve the
        // program's WPF assembly attributes, which it cannot, so it is reached by reflection.
        private static void SetUserSetting(string name, object value)
        {
            // The Settings type is found by its full name in the assembly of NewWindowViewModel,
            // and its static Default property gives the instance. A wrong setting name yields a
            // null PropertyInfo, and the SetValue call throws.
            var settings = typeof(NewWindowViewModel).Assembly.GetType("TordeZo.BuildingAcoustics.Properties.Settings")
                .GetProperty("Default").GetValue(null);
            settings.GetType().GetProperty(name).SetValue(settings, value);
        }

        [Fact]
        public void OlderSettingsStringLoadsIntoTheNewDialogWithDefaultLists()
        {
            // ImpactPositions 7 and the nickname "Src" are markers that must survive the load.
            var stored = new ApplicationSettings { Mapping = Mapping.CreateDefault(), ImpactPositions = 7 };
            stored.Mapping.List[0].Nickname = "Src";
            // Like a string written before the result lists and device lists existed.
            var older = stored.ToString();
            // This confirms the premise: the string carries no result lists.
            Assert.DoesNotContain("ResultEnabledList", older);
            SetUserSetting("ApplicationSettings", older);
            // MeasurementMethod is stored as an int, so the enum is cast.
            SetUserSetting("MeasurementMethod", (int)MeasurementMethod.FieldLong);

            var viewModel = new NewWindowViewModel();

            var settings = viewModel.ApplicationSettings;
            // The test expects MaxPositions to come from the stored ImpactPositions, 7.
            Assert.Equal(7, viewModel.MaxPositions);
            Assert.Equal("Src", settings.Mapping.List[0].Nickname);
            // Missing device lists load as null, while missing result lists load with defaults, as
            // the next two assertions show.
            Assert.Null(settings.AirborneRemoteDevices);
            Assert.Contains(settings.FacadeGlobalResultEnabledList, x => x.IsEnabled);
            Assert.Equal(Group.Impact, settings.ImpactRubberBall10140ResultEnabledList[0].Group);

            settings.AstmImpactResultEnabledList[0].IsEnabled = false;
            // A ToString then FromString round trip keeps the disabled entry. Text that is not
            // settings gives null rather than an exception.
            var reloaded = ApplicationSettings.FromString(settings.ToString());
            Assert.False(reloaded.AstmImpactResultEnabledList[0].IsEnabled);
            Assert.Equal(settings.FacadeNen5077ResultEnabledList.Count, reloaded.FacadeNen5077ResultEnabledList.Count);
            Assert.Null(ApplicationSettings.FromString("not settings"));
        }

        [Fact]
        public void CopyFromWritesOnlyTheSlotOfItsStandard()
        {
            var settings = new ApplicationSettings
            {
                AirbornePositions = 5,
                ImpactPositions = 4,
                ImpactRubberBall10140ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140,
                    StandardPart.Impact, SoundSource.DHammerRubberball),
                Impact10140ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140, StandardPart.Impact),
                ImpactResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Impact)
            };

            // The family, part and source select the rubber-ball 10140 impact slot; the project's
            // positions come from ImpactPositions, which is 4.
            var project = settings.CopyTo(StandardFamily.EN_ISO_10140, StandardPart.Impact, SoundSource.DHammerRubberball,
                TestArrangement.Standard, MeasurementMethod.LabShort);
            Assert.Equal(4, project.Positions);
            project.Positions = 9;
            project.ResultEnabledList[0].IsEnabled = false;
            project.RemoteDevices = new List<RemoteDevice> { new RemoteDevice { DeviceSN = "A1", Room = Room.Receiving } };
            // The project keeps its own copy until it is written back.
            Assert.True(settings.ImpactRubberBall10140ResultEnabledList[0].IsEnabled);

            // CopyFrom writes only to the same slot. The other two impact lists stay enabled,
            // ImpactPositions becomes 9, AirbornePositions stays 5, and the remote devices go to
            // impact only.
            settings.CopyFrom(project, StandardFamily.EN_ISO_10140, StandardPart.Impact, SoundSource.DHammerRubberball,
                TestArrangement.Standard, MeasurementMethod.LabShort);

            Assert.False(settings.ImpactRubberBall10140ResultEnabledList[0].IsEnabled);
            Assert.True(settings.Impact10140ResultEnabledList[0].IsEnabled);
            Assert.True(settings.ImpactResultEnabledList[0].IsEnabled);
            Assert.Equal(9, settings.ImpactPositions);
            Assert.Equal(5, settings.AirbornePositions);
            Assert.Equal("A1", settings.ImpactRemoteDevices.Single().DeviceSN);
            Assert.Null(settings.AirborneRemoteDevices);
        }

        [Fact]
        public void CancelledMicrophoneCorrectionEditIsNotStored()
        {
            var correction = new MicrophoneCorrection(new DataMicrophoneCorrection { Type = "M4261", SerialNumber = "1234" });
            correction.Data[20] = 1.5;
            correction.BeginEdit();
            correction.Type = "M2230";
            correction.Data[20] = -3;
            // CancelEdit restores the type and the data value to what they were at BeginEdit:
            // "M4261" and 1.5.
            correction.CancelEdit();

            // The serialize and deserialize round trip shows that the restored values are also the
            // ones stored.
            var text = DataMicrophoneCorrectionList.Serialize(new List<DataMicrophoneCorrection> { correction.ToDataMicrophoneCorrection });
            var stored = DataMicrophoneCorrectionList.Deserialize(text).Single();

            Assert.Equal("M4261", stored.Type);
            Assert.Equal("1234", stored.SerialNumber);
            Assert.Equal(1.5, stored.Data[20]);
        }

        /// <summary>
        /// Blocks within one step are joined by "+" and steps by "|". Simultaneous work pairs L1
        /// with L2 in one step, and the 20 m³ rooms add corner steps that 30 m³ rooms lack; for
        /// example, airborne, simultaneous, 20 gives "L1 1+L2 1|L1Corner 1+L2Corner 1|B|BCorner|T".
        /// Impact has no L1 steps.
        /// </summary>
        [Theory]
        [InlineData(StandardPart.Airborne, false, 30, "L1 1|L2 1|B|T")]
        [InlineData(StandardPart.Airborne, false, 20, "L1 1|L1Corner 1|L2 1|L2Corner 1|B|BCorner|T")]
        [InlineData(StandardPart.Airborne, true, 30, "L1 1+L2 1|B|T")]
        [InlineData(StandardPart.Airborne, true, 20, "L1 1+L2 1|L1Corner 1+L2Corner 1|B|BCorner|T")]
        [InlineData(StandardPart.Impact, false, 30, "L2 1|B|T")]
        [InlineData(StandardPart.Impact, true, 20, "L2 1|L2Corner 1|B|BCorner|T")]
        public void RemoteStepsFollowThePartTheModeAndTheRoomSize(StandardPart part, bool simultaneous, double volume, string steps)
        {
            var settings = new ApplicationSettings { Mapping = Mapping.CreateDefault(), AirbornePositions = 1, ImpactPositions = 1, Simultaneous = simultaneous };
            // The same settings are stored as the user setting as well, since RemoteViewModel also
            // reads Settings.Default.
            SetUserSetting("ApplicationSettings", settings.ToString());
            var project = settings.CopyTo(StandardFamily.BauSchG_DIN_4109, part, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
            var remote = new RemoteViewModel();
            // The one volume is passed for both rooms.
            remote.Init(StandardFamily.BauSchG_DIN_4109, part, SoundSource.Everything, MeasurementMethod.LabShort, volume, volume, 0,
                project, new List<DataMicrophoneCorrection>(), ImportLevel.Off);

            Assert.Equal(steps, string.Join("|", remote.MeasurementTypeList.Select(t => string.Join("+", t.Blocks.Select(b => b.GetName(project.Mapping))))));
        }
    }
}

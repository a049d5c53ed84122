using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Data;
using TordeZo.BuildingAcoustics.Properties;
using Xunit;

namespace TordeZo.BuildingAcoustics.Tests
{
    // The PA3 scan binds UDP 50674, and the scan reads one set of registry keys: one at a time.
    [Collection("Pa3")]
    public class RemoteTests
    {
        /// <summary>
        /// The settings string is written first because the view model reads saved simultaneous
        /// airborne assignments from Settings.Default. The defaults give sequential work without
        /// PA3, 30 m³ for both rooms and one position. The single microphone correction entry
        /// carries micType and micSerial, which are empty unless given.
        /// </summary>
        private static RemoteViewModel NewViewModel(bool simultaneous = false, bool usePa3 = false, string micType = "", string micSerial = "", List<RemoteDevice> saved = null)
        {
            Settings.Default.ApplicationSettings = new ApplicationSettings { Mapping = Mapping.CreateDefault(), AirborneSimultaneousRemoteDevices = saved }.ToString();
            var vm = new RemoteViewModel();
            vm.Init(StandardFamily.BauSchG_DIN_4109, StandardPart.Airborne, SoundSource.Everything, MeasurementMethod.LabShort, 30, 30, 0,
                new ProjectSettings { Mapping = Mapping.CreateDefault(), Positions = 1, MeasurementLength = 1, Simultaneous = simultaneous, UsePa3Amplifier = usePa3, Rt60MeasurementLength = 3 },
                new List<DataMicrophoneCorrection> { new DataMicrophoneCorrection { Type = micType, SerialNumber = micSerial } }, ImportLevel.Off);
            return vm;
        }

        [Fact]
        public void ScanFindsMetersWithTheirLicencesAndSkipsASilentPort()
        {
            using (var rig = new RemoteRig())
            {
                // The ports end up as meter 00002 at index 0, the silent port at 1 and meter 00001
                // at 2.
                rig.Meter("A2A-00002-E0");
                rig.SilentPort();
                var meter = rig.Meter("A2A-00001-E0", "110,103,112", "MIC-TYPE-7", 4660);
                rig.RegisterPorts();
                var vm = NewViewModel(micType: "MIC-TYPE-7", micSerial: "4660");

                vm.Scan();

                // The meters were made as 00002, silent, 00001, yet 00001 comes first, so the list
                // is not in port order. The silent port adds no entry.
                Assert.Equal(new[] { "A2A-00001-E0", "A2A-00002-E0" }, vm.DeviceList.Select(x => x.DeviceSN));
                var licensed = vm.DeviceList[0];
                // MicInfo joins the type and serial with "; ". MicCorrection is true because a
                // correction with that type and serial was supplied.
                Assert.Equal(("3.25", "MIC-TYPE-7; 4660", true), (licensed.FwVer, licensed.MicInfo, licensed.MicCorrection));
                Assert.Equal((true, true, true, Resources.License_ValidRtaRt60), (licensed.NewFw, licensed.ValidLicense, licensed.EapLicense, licensed.Status));
                var unlicensed = vm.DeviceList[1];
                Assert.Equal((Resources.Text_NoAsd, false, Resources.License_Missing), (unlicensed.MicInfo, unlicensed.ValidLicense, unlicensed.Status));
                // Nothing is saved for sequential work, so the licensed meter alone takes both rooms.
                Assert.Equal((Room.Both, Room.None), (licensed.Room, unlicensed.Room));
                Assert.True(meter.WaitFor("rx SYS_SHUTDOWN!", 2000));
            }
        }

        [Fact]
        public async Task MeterWithoutTheImmediateOptionIsRefusedByTheOnlineCheck()
        {
            using (var rig = new RemoteRig())
            {
                rig.Meter("A2A-00003-E0", "110");
                rig.RegisterPorts();
                var vm = NewViewModel();

                vm.Scan();

                var meter = vm.DeviceList.Single();
                // The online check still runs after Scan returns, so this polls Checking for up to
                // 100 × 50 ms = 5 s.
                for (var i = 0; i < 100 && meter.Checking; i++) await Task.Delay(50);
                Assert.Equal((false, false, Resources.License_Missing), (meter.Checking, meter.ValidLicense, meter.Status));
            }
        }

        [Fact]
        public void RoomsFollowTheModeAndTheSavedAssignmentAndTheConfigNamesWhatIsMissing()
        {
            using (var rig = new RemoteRig())
            {
                rig.Meter("A2A-00004-E0", "110,103");
                rig.RegisterPorts();
                var vm = NewViewModel(simultaneous: true, saved: new List<RemoteDevice>
                {
                    new RemoteDevice { DeviceSN = "A2A-00004-E0", Room = Room.Source },
                    new RemoteDevice { DeviceSN = "A2A-09999-E0", Room = Room.Receiving }
                });

                vm.Scan();

                Assert.Equal(new[] { Room.None, Room.Source, Room.Receiving }, vm.AvailableRooms.ToArray());
                // The saved device that is absent stays in the list with Connected false.
                Assert.Equal(new[] { (Room.Source, true), (Room.Receiving, false) }, vm.DeviceList.Select(x => (x.Room, x.Connected)));
                Assert.False(vm.ValidConfig);
                // Receiving is held only by the disconnected device, so the configuration is
                // invalid and the error names the receiving room.
                Assert.Equal(Resources.Error_AssignAtLeastOneDeviceReceiving, vm.Error);

                vm.DeviceList[0].Room = Room.Receiving;
                // The commit returns only the connected device, and the device list afterwards
                // holds only that one.
                var committed = vm.CommitRemoteDevices().Single();
                Assert.Equal(("A2A-00004-E0", Room.Receiving), (committed.DeviceSN, committed.Room));
                Assert.Single(vm.DeviceList);
                Assert.True(vm.ValidConfig);

                // Sequential work keeps an assignment of its own; with none saved, both rooms.
                vm.Simultaneous = false;
                Assert.Equal(new[] { Room.None, Room.Both }, vm.AvailableRooms.ToArray());
                Assert.Equal(Room.Both, vm.DeviceList.Single().Room);
            }
        }

        [Fact]
        public async Task Pa3IsFoundThenUnmutedAndMutedAroundALevelStep()
        {
            using (var rig = new RemoteRig())
            {
                // The PA3 needs no registered port; the scan finds it over UDP on the loopback
                // address.
                var pa3 = rig.Pa3();
                var vm = NewViewModel(usePa3: true);

                await vm.ScanPa3();
                Assert.Equal("127.0.0.1", vm.Pa3Ip);
                // No meter port was registered, so the error reports that no device was found even
                // though the PA3 was.
                Assert.Equal(Resources.Error_NoDeviceFound, vm.Error);

                // No meter is found, so the step measures nothing between the two switches.
                Assert.Empty(await vm.ExecuteAsync());
                Assert.True(pa3.WaitFor("muted", 2000));
                // The exact log shows one unmute before one mute and no other command.
                Assert.Equal(new[] { "ready", "unmuted", "muted" }, pa3.Lines);
            }
        }

        [Fact]
        public async Task StepWithoutPa3ReturnsTheMessageAndMeasuresNothing()
        {
            using (var rig = new RemoteRig())
            {
                var meter = rig.Meter("A2A-00005-E0", "110,103");
                rig.RegisterPorts();
                var vm = NewViewModel(usePa3: true);
                vm.Scan();
                await vm.ScanPa3();
                Assert.Equal(Resources.Error_Pa3AmplifierNotFound, vm.Error);
                // The line count after the scan, compared after the step, shows that no command
                // reached the meter.
                var scanLines = meter.Lines.Count;

                var result = (await vm.ExecuteAsync()).Single();

                Assert.Equal((Resources.Text_UnableToDiscoverPa3, null, null), (result.Error, result.DeviceSN, result.Data));
                Assert.Equal(scanLines, meter.Lines.Count);
            }
        }

        [Fact]
        public async Task LevelStepEndsInTheProgramsErrorWhereTheMeterNeedsHiddenCommands()
        {
            using (var rig = new RemoteRig())
            {
                var meter = rig.Meter("A2A-00006-E0", "110,103");
                rig.RegisterPorts();
                // PA3 is off, so the step goes straight to the meter.
                var vm = NewViewModel();
                vm.Scan();

                // The preparation's identity query is a hidden text: a blank line the meter does not answer.
                var result = (await vm.ExecuteAsync()).Single();

                Assert.Equal(("A2A-00006-E0", null), (result.DeviceSN, result.Data));
                // The expected text is the resource format filled with TimeoutException's default
                // message.
                Assert.Equal(string.Format(Resources.ErrorRemote_RtaException, new TimeoutException().Message), result.Error);
                // The final "rx " line is the blank line the meter received and did not answer.
                Assert.Equal("rx ", meter.Lines.Last());
            }
        }
    }
}

/*
 * Configures and runs remote measurements on XL2 devices for one building-acoustics test. Init
 * copies the test setup and project settings, builds the selectable measurement steps, picks the
 * rooms a device may be given, and applies the stored device-to-room assignments. Scan, device
 * property changes and the Simultaneous setter keep DeviceList, SourceList, ReceivingList, Error
 * and ValidConfig in step through FixAssignedDevices and GetValidConfig. ExecuteAsync picks the
 * devices for the selected step, may drive the PA3 amplifier, runs the device measurements in
 * parallel and returns their parsed results, naming files with a running counter.
 */
using System;
using TordeZo.BuildingAcoustics.Core.Mvvm;
using System.Collections.Generic;
using System.Linq;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Properties;
using TordeZo.BuildingAcoustics.Core.Data;
using System.Reflection;
using System.Threading.Tasks;


namespace TordeZo.BuildingAcoustics
{
  public class RemoteViewModel : BindableBase
  {
    /// <summary>
    /// Owns the cancellation source, the muting cycle and Stop used by ExecuteAsync; its NoiseRun
    /// events are passed on through AddAdditionalMeasurement.
    /// </summary>
    private Remote _remote;
    public List<Xl2Device> DeviceList { get; private set; }
    public List<Xl2Device> SourceList { get; private set; }
    public List<Xl2Device> ReceivingList { get; private set; }
    public StandardFamily StandardFamily { get; private set; }
    public StandardPart StandardPart { get; private set; }
    public SoundSource SoundSource { get; private set; }
    public MeasurementMethod MeasurementMethod { get; private set; }
    public double SourceRoomVolume { get; private set; }
    public double ReceivingRoomVolume { get; private set; }
    public List<string> MeasurementNameList { get; private set; }
    private Mapping _mapping;
    /// <summary>
    /// Stored serial-to-room assignments, taken from application settings by RetrieveAvailableRooms
    /// and replaced by CommitRemoteDevices; when null, FixAssignedDevices assigns default rooms
    /// instead.
    /// </summary>
    private List<RemoteDevice> _remoteDevices;
    /// <summary>
    /// Number of measurement positions; each position from 1 up to this value adds its own steps in
    /// RetrieveMeasurementTypes.
    /// </summary>
    private int _positions;
    private List<DataMicrophoneCorrection> MicrophoneCorrectionList;
    private ImportLevel FastImpactLevel;
    private int _measurementLength;
    public int MeasurementLength
    {
      get { return _measurementLength; }
      set { SetProperty(ref _measurementLength, value); }
    }
    private InputRange _rt60InputRange;
    public InputRange Rt60InputRange
    {
      get { return _rt60InputRange; }
      set { SetProperty(ref _rt60InputRange, value); }
    }
    private Rt60Method _rt60Method;
    public Rt60Method Rt60Method
    {
      get { return _rt60Method; }
      set { SetProperty(ref _rt60Method, value); }
    }
    private bool _simultaneous;
    public bool Simultaneous
    {
      get { return _simultaneous; }
      set
      {
        // The rebuild below runs on every set, even when the value is unchanged. The order
        // matters: the step list is rebuilt before its first entry is selected, and
        // RetrieveAvailableRooms loads the stored assignments that ApplyRemoteDevicesToDeviceList
        // then applies.
        SetProperty(ref _simultaneous, value);
        RetrieveMeasurementTypes();
        SelectMeasurementType(MeasurementTypeList[0]);
        RetrieveAvailableRooms();
        ApplyRemoteDevicesToDeviceList();
      }
    }
    private bool _usePa3Amplifier;
    public bool UsePa3Amplifier
    {
      get { return _usePa3Amplifier; }
      set { SetProperty(ref _usePa3Amplifier, value); }
    }
    private int _rt60MeasurementLength;
    public int Rt60MeasurementLength
    {
      get { return _rt60MeasurementLength; }
      set { SetProperty(ref _rt60MeasurementLength, value); }
    }
    public List<MeasurementType> MeasurementTypeList { get; set; }
    public MeasurementType SelectedMeasurementType
    {
      // Null when no step is marked as selected.
      get { return MeasurementTypeList.FirstOrDefault(x => x.IsSelected); }
    }


    public void SelectMeasurementType(MeasurementType e)
    {
      // Marks the matching step and clears the flag on every other one, so at most one match is
      // reported by SelectedMeasurementType.
      foreach (var x in MeasurementTypeList) x.IsSelected = x == e;
      // The notification carries this method's name, "SelectMeasurementType", not a property name.
      OnPropertyChanged(MethodBase.GetCurrentMethod().Name);
    }

    private List<Room> _availableRooms;
    public List<Room> AvailableRooms
    {
      get { return _availableRooms; }
      set { SetProperty(ref _availableRooms, value); }
    }

    private bool _validConfig;
    public bool ValidConfig
    {
      get { return _validConfig;  }
      set { SetProperty(ref _validConfig, value); }
    }

    private string _error;
    public string Error
    {
      get { return _error; }
      private set { SetProperty(ref _error, value); }
    }

    /// <summary>
    /// Running file counter, seeded by Init and incremented once per generated file name in
    /// GetMeasurementName.
    /// </summary>
    private int _measurementCount;

    /// <summary>
    /// Defaults of 15 and 3 apply until Init overwrites both from the project settings.
    /// </summary>
    public RemoteViewModel()
    {
      _measurementLength = 15;
      _rt60MeasurementLength = 3;
      _remote = new Remote();
      _remote.NoiseRun += ParsedMeasuerementAvailable;
    }


    /// <summary>
    /// Must run before any other member is used, since the step list, rooms and assignments are
    /// first built here. Settings go into the backing fields directly, so no property notifications
    /// are raised for them.
    /// </summary>
    public void Init(StandardFamily standardFamily, StandardPart standardPart, SoundSource soundSource, MeasurementMethod measurementMethod,
      double sourceRoomVolume, double receivingRoomVolume, int measurementCount, ProjectSettings projectSettings, List<DataMicrophoneCorrection> microphoneCorrectionList,
      ImportLevel fastImpactLevel)
    {
      this.StandardFamily = standardFamily;
      this.StandardPart = standardPart;
      this.SoundSource = soundSource;
      this.MeasurementMethod = measurementMethod;
      this.SourceRoomVolume = sourceRoomVolume;
      this.ReceivingRoomVolume = receivingRoomVolume;
      _measurementCount = measurementCount;
      _mapping = projectSettings.Mapping;
      _measurementLength = projectSettings.MeasurementLength;
      _rt60InputRange = projectSettings.Rt60InputRange;
      _rt60Method = projectSettings.Rt60Method;
      // Written to the field so the Simultaneous setter's rebuild does not run; the same rebuild
      // follows below once all inputs are set.
      _simultaneous = projectSettings.Simultaneous;
      _usePa3Amplifier = projectSettings.UsePa3Amplifier;
      _rt60MeasurementLength = projectSettings.Rt60MeasurementLength;
      _positions = projectSettings.Positions;

      // Same order as in the Simultaneous setter; indexing entry 0 is safe because
      // RetrieveMeasurementTypes always adds an Rt60 step.
      RetrieveMeasurementTypes();
      SelectMeasurementType(MeasurementTypeList[0]);
      RetrieveAvailableRooms();
      ApplyRemoteDevicesToDeviceList();
      MicrophoneCorrectionList = microphoneCorrectionList;
      FastImpactLevel = fastImpactLevel;
    }

    /// <summary>
    /// Builds the steps per position, adding corner steps only for rooms under 24.5 when the
    /// standard supports corners. Example, airborne, not simultaneous, two positions, source 20,
    /// receiving 30, corners supported: each position gives background source, corner source and
    /// background receiving, so 6 entries, then a noise step when the method check below allows it,
    /// then Rt60.
    /// </summary>
    private void RetrieveMeasurementTypes()
    {
      var cornerSupported = Standards.SupportsCorner(StandardFamily, StandardPart, SoundSource, MeasurementMethod);

      MeasurementTypeList = new List<MeasurementType>();

      for(int i = 1; i <= _positions; i++) {
        if(StandardPart == StandardPart.Impact) {
          // For this family with simultaneous measuring, one step holds a source block at position
          // 0 and a receiving block at position i.
          if(StandardFamily == StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro && Simultaneous == true)
          {
            MeasurementTypeList.Add(new MeasurementType(_mapping, Group.BackgroundAirborneSourceRoom, 0, Group.BackgroundAirborneReceivingRoom, i));
          }
          else
          {
            MeasurementTypeList.Add(new MeasurementType(_mapping, Group.BackgroundAirborneReceivingRoom, i));
          }
          if(ReceivingRoomVolume < 24.5 & cornerSupported) MeasurementTypeList.Add(new MeasurementType(_mapping, Group.CornerAirborneReceivingRoom, i));
        }
        else {
          if(Simultaneous == true)
          {
            MeasurementTypeList.Add(new MeasurementType(_mapping, Group.BackgroundAirborneSourceRoom, Group.BackgroundAirborneReceivingRoom, i));
            // When both rooms are small, one combined corner step is added; otherwise only the
            // small room gets a corner step.
            if(SourceRoomVolume < 24.5 && ReceivingRoomVolume < 24.5 && cornerSupported) MeasurementTypeList.Add(new MeasurementType(_mapping, Group.CornerAirborneSourceRoom, Group.CornerAirborneReceivingRoom, i));
            else if(SourceRoomVolume < 24.5 & cornerSupported) MeasurementTypeList.Add(new MeasurementType(_mapping, Group.CornerAirborneSourceRoom, i));
            else if(ReceivingRoomVolume < 24.5 & cornerSupported) MeasurementTypeList.Add(new MeasurementType(_mapping, Group.CornerAirborneReceivingRoom, i));
          }
          else
          {
            MeasurementTypeList.Add(new MeasurementType(_mapping, Group.BackgroundAirborneSourceRoom, i));
            if(SourceRoomVolume < 24.5 & cornerSupported) MeasurementTypeList.Add(new MeasurementType(_mapping, Group.CornerAirborneSourceRoom, i));
            MeasurementTypeList.Add(new MeasurementType(_mapping, Group.BackgroundAirborneReceivingRoom, i));
            if(ReceivingRoomVolume < 24.5 & cornerSupported) MeasurementTypeList.Add(new MeasurementType(_mapping, Group.CornerAirborneReceivingRoom, i));
          }
        }
      }

      // The noise step is skipped only when the standard supports a measurement method and that
      // method is a single-event level.
      if(!Standards.SupportsMeasurementMethod(StandardFamily, StandardPart) || !MeasurementMethods.IsSingleEventLevel(MeasurementMethod))
      {
        MeasurementTypeList.Add(new MeasurementType(_mapping, Group.NoiseDevice, 0));
        if(ReceivingRoomVolume < 24.5 & cornerSupported) MeasurementTypeList.Add(new MeasurementType(_mapping, Group.CornerNoiseDevice, 0));
      }

      MeasurementTypeList.Add(new MeasurementType(_mapping, Group.Rt60, 0));

      // Without simultaneous measuring, this family's impact test measures the source room once,
      // at position 0, after all other steps.
      if(StandardFamily == StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro && StandardPart == StandardPart.Impact && Simultaneous == false)
      {
        MeasurementTypeList.Add(new MeasurementType(_mapping, Group.BackgroundAirborneSourceRoom, 0));
      }

      // As in SelectMeasurementType, the notification carries the method name.
      OnPropertyChanged(MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// Reads application settings on each call and chooses both the room choices and which stored
    /// assignment list applies: impact tests outside the micro family use receiving only,
    /// simultaneous tests use source and receiving, all others use Both.
    /// </summary>
    private void RetrieveAvailableRooms()
    {
      var appSettings = ApplicationSettings.FromString(Properties.Settings.Default.ApplicationSettings);

      if(StandardPart == StandardPart.Impact && StandardFamily != StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro)
      { 
        AvailableRooms = new List<Room>() { Room.None, Room.Receiving };
        _remoteDevices = appSettings.ImpactRemoteDevices;
      }
      else if(Simultaneous)
      {
        AvailableRooms = new List<Room>() { Room.None, Room.Source, Room.Receiving };
        _remoteDevices = appSettings.AirborneSimultaneousRemoteDevices;
      }
      else
      {
        AvailableRooms = new List<Room>() { Room.None, Room.Both };
        _remoteDevices = appSettings.AirborneRemoteDevices;
      }
    }

    /// <summary>
    /// Keeps only licensed, connected devices that have a room, returns them for the caller to
    /// store, and drops disconnected devices from DeviceList. DeviceList must not be null here.
    /// </summary>
    public List<RemoteDevice> CommitRemoteDevices()
    {
      _remoteDevices = DeviceList
        .Where(x => x.ValidLicense && x.Connected && x.Room != Room.None)
        .Select(x => new RemoteDevice() { DeviceSN = x.DeviceSN, Room = x.Room })
        .ToList();

      DeviceList = DeviceList.Where(x => x.Connected).ToList();

      ValidConfig = GetValidConfig();

      return _remoteDevices;
    }

    /// <summary>
    /// Clears every room first so devices missing from the stored assignment end up with Room.None,
    /// then reapplies the stored or default assignment.
    /// </summary>
    public void ApplyRemoteDevicesToDeviceList()
    {
      if(DeviceList != null) foreach(var xl2 in DeviceList) xl2.Room = Room.None;
      FixAssignedDevices();

      ValidConfig = GetValidConfig();
    }

    /// <summary>
    /// FixAssignedDevices may add placeholder entries for stored serials that were not found and
    /// may replace the list with a sorted copy, so the handlers are attached afterwards to the
    /// final list.
    /// </summary>
    public void Scan()
    {
      DeviceList = Remote.Xl2GetDevices(MicrophoneCorrectionList);
      FixAssignedDevices();
      if(DeviceList != null) foreach(var x in DeviceList) x.PropertyChanged += DeviceList_PropertyChanged;
      OnPropertyChanged(nameof(DeviceList));
      ValidConfig = GetValidConfig();

      if(DeviceList == null) return;
      // Only devices whose licence check is still pending are handed to the main control.
      Xl2Control.MainControl.ProcessXl2CheckLicenseResult(DeviceList.Where(x => x.Checking).ToList());
    }

    /// <summary>
    /// Validity is recomputed even without the amplifier, because GetValidConfig reports a missing
    /// amplifier address whenever UsePa3Amplifier is set.
    /// </summary>
    public async Task ScanPa3()
    {
      if(UsePa3Amplifier)
      {
        await PA3Amplifier.Pa3Amplifier.Scan();
        OnPropertyChanged(nameof(Pa3Ip));
      }
      ValidConfig = GetValidConfig();
    }

    public string Pa3Ip => PA3Amplifier.Pa3Amplifier.Ip;


    /// <summary>
    /// A licence change reruns the assignment because default rooms go only to licensed devices;
    /// timer and checking changes only affect MaxSettlingTimer.
    /// </summary>
    private void DeviceList_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case nameof(Xl2Device.Room): ValidConfig = GetValidConfig(); break;
        case nameof(Xl2Device.ValidLicense):
          FixAssignedDevices();
          ValidConfig = GetValidConfig();
          break;
        case nameof(Xl2Device.Checking):
        case nameof(Xl2Device.Timer): OnPropertyChanged(nameof(MaxSettlingTimer)); break;
      }
    }

    /// <summary>
    /// Longest timer among settling devices, or 0 when the last run was not on new firmware, there
    /// is no list or none is settling. Example: settling timers 5 and 12 give 12.
    /// </summary>
    public int MaxSettlingTimer
    {
      get
      {
        if(NewFwMeasurement == false) return 0;
        else if(DeviceList == null) return 0;
        else
        {
          var x = DeviceList.Where(d => d.IsSettling).ToList();
          if(x.Count != 0) return x.Max(d => d.Timer);
          else return 0;
        }
      }
    }


    /// <summary>
    /// Set by ExecuteAsync; true only when every device in the step has new firmware, and also true
    /// for an empty device list, since All returns true for no elements.
    /// </summary>
    public bool NewFwMeasurement { get; set; }

    /// <summary>
    /// Rebuilds SourceList and ReceivingList from licensed, connected devices, where a Both device
    /// appears in both lists, then collects errors. Returns true only when Error ends up empty.
    /// </summary>
    private bool GetValidConfig()
    {
      if (DeviceList == null || DeviceList.Count == 0)
      {
        Error = Resources.Error_NoDeviceFound;
        OnPropertyChanged(nameof(ValidConfig));
        SourceList = new List<Xl2Device>();
        OnPropertyChanged(nameof(SourceList));
        ReceivingList = new List<Xl2Device>();
        OnPropertyChanged(nameof(ReceivingList));
        return false;
      }

      SourceList = DeviceList.Where(x => x.ValidLicense && x.Connected && (x.Room == Room.Source || x.Room == Room.Both)).ToList();
      OnPropertyChanged(nameof(SourceList));
      ReceivingList = DeviceList.Where(x => x.ValidLicense && x.Connected && (x.Room == Room.Receiving || x.Room == Room.Both)).ToList();
      OnPropertyChanged(nameof(ReceivingList));

      Error = string.Empty;
      // These test kinds need at least one source device; the message depends on whether source
      // devices are assigned on their own.
      if (StandardPart == StandardPart.HeightSoundInsulation || StandardPart == StandardPart.Reflexion ||
          (StandardPart == StandardPart.Impact && StandardFamily == StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro))
      {
        if (!SourceList.Any()) Error = Simultaneous ? Resources.Error_AssignAtLeastOneDeviceSource : Resources.Error_AssignAtLeastOneDevice;
      }
      if ((StandardPart == StandardPart.Impact && StandardFamily != StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro ) || Simultaneous)
      {
        // Messages are joined with a newline; with source and receiving both missing, Error holds
        // the source message, a newline, then the receiving message.
        if (!ReceivingList.Any()) Error += (Error.Length == 0 ? "" : "\n") + Resources.Error_AssignAtLeastOneDeviceReceiving;
      }

      if(UsePa3Amplifier && Pa3Ip == null) Error += (Error.Length == 0 ? "" : "\n") + Resources.Error_Pa3AmplifierNotFound;
      OnPropertyChanged(nameof(ValidConfig));
      return Error == string.Empty;
    }

    /// <summary>
    /// With stored assignments, each stored serial gets its room, and a serial not in the list is
    /// added as a new device, so the list can hold devices that were not scanned. Without them,
    /// rooms are assigned by default among licensed devices only.
    /// </summary>
    private void FixAssignedDevices()
    {
      if(_remoteDevices != null)
      {
        if(DeviceList == null) DeviceList = new List<Xl2Device>();

        foreach(var xl2 in _remoteDevices)
        {
          var existing = DeviceList.FirstOrDefault(x => x.DeviceSN == xl2.DeviceSN);
          if(existing == null) DeviceList.Add(new Xl2Device(xl2.DeviceSN, xl2.Room));
          else existing.Room = xl2.Room;
        }

        // Sorting makes a new list ordered by serial, so references to the old list no longer
        // match DeviceList.
        DeviceList = DeviceList.OrderBy(x => x.DeviceSN).ToList();
      }
      else
      {
        var x = DeviceList?.Where(d => d.ValidLicense).ToList();
        if(x == null || x.Count == 0) return;

        // The first licensed device measures the receiving room and the others are unassigned.
        if(StandardPart == StandardPart.Impact && StandardFamily != StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro)
        {
          x[0].Room = Room.Receiving;
          for(int i = 1; i < x.Count; i++) x[i].Room = Room.None;
        }
        else if(Simultaneous)
        {
          // Fewer than two licensed devices leaves the current rooms unchanged.
          if(x.Count < 2) return;
          x[0].Room = Room.Source;
          x[1].Room = Room.Receiving;
          for(int i = 2; i < x.Count; i++) x[i].Room = Room.None;
        }
        else
          foreach(var xl2 in x) xl2.Room = Room.Both;
      }
     }

    /// <summary>
    /// Runs the selected step: checks licences, prepares the amplifier, picks the devices, may do a
    /// first room level or rapid run on new firmware, starts the main runs in parallel, then mutes
    /// or stops the amplifier. Errors come back as result entries.
    /// </summary>
    internal async Task<List<ParsedMeasurement>> ExecuteAsync()
    {
      // Combined steps carry a second block, used to name the receiving-room files of a
      // simultaneous run.
      var primaryBlock = SelectedMeasurementType.Blocks[0];
      var secondaryBlock = SelectedMeasurementType.Blocks.Length > 1 ? SelectedMeasurementType.Blocks[1] : null;

      if (primaryBlock.Group == Group.Rt60)
      {
        // A reverberation step needs the EAP licence on every receiving device; otherwise a single
        // error result is returned and nothing is measured.
        if (ReceivingList.Any(x => !x.EapLicense))
        {
          return new List<ParsedMeasurement> { new ParsedMeasurement(Resources.Text_MissingEap) };
        }
      }

      // A fresh cancellation source is made before any awaits so Stop can end this run.
      _remote.NewCancellationTokenSource();

      // The amplifier is unmuted only for airborne background and corner steps; if it cannot be
      // found, a single error result is returned before any device runs.
      if(UsePa3Amplifier && primaryBlock.Group != Group.NoiseDevice && primaryBlock.Group != Group.CornerNoiseDevice && primaryBlock.Group != Group.Rt60 && StandardPart != StandardPart.Impact)
      {
        if(await PA3Amplifier.Pa3Amplifier.Scan())
        {
          await PA3Amplifier.Pa3Amplifier.ConnectAndUnmute();
        }
        else
        {
          return new List<ParsedMeasurement>() { new ParsedMeasurement(Resources.Text_UnableToDiscoverPa3) };
        }
      }
      else if(UsePa3Amplifier && primaryBlock.Group == Group.Rt60)
      {
        // With the amplifier in use, a reverberation step switches the amplifier on and off every
        // reverberation length in seconds until Stop ends it.
        _remote.MutingMode(Rt60MeasurementLength);
      }

      // This local list hides the DeviceList property; it drives the room labels, the firmware
      // check and the first run below.
      List<Xl2Device> DeviceList = new List<Xl2Device>();
      switch (primaryBlock.Group)
      {
        case Group.NoiseDevice:
        case Group.CornerNoiseDevice: DeviceList = ReceivingList; break;
        case Group.BackgroundAirborneSourceRoom:
        // Impact tests outside the micro family, and every non-simultaneous test, use only
        // receiving devices; otherwise source and receiving devices are merged, with duplicates
        // removed by Union.
        case Group.BackgroundAirborneReceivingRoom: DeviceList = StandardPart == StandardPart.Impact && StandardFamily != StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro || !Simultaneous ? ReceivingList : SourceList.Union(ReceivingList).ToList(); break;
        case Group.CornerAirborneSourceRoom:
        case Group.CornerAirborneReceivingRoom:
          if (StandardPart == StandardPart.Impact && StandardFamily != StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro || !Simultaneous) DeviceList = ReceivingList;
          else if (secondaryBlock != null) DeviceList = SourceList.Union(ReceivingList).ToList();
          else if (primaryBlock.Group == Group.CornerAirborneSourceRoom) DeviceList = SourceList;
          else DeviceList = ReceivingList;
          break;
        case Group.Rt60: DeviceList = ReceivingList; break;
      }

      // Without simultaneous measuring, devices are assigned Both, so each device is told which
      // room this step measures.
      if (!Simultaneous)
      {
        var room = Room.None;
        switch (primaryBlock.Group)
        {
          case Group.BackgroundAirborneSourceRoom:
          case Group.CornerAirborneSourceRoom: room = Room.Source; break;
          case Group.BackgroundAirborneReceivingRoom:
          case Group.CornerAirborneReceivingRoom:
          case Group.Rt60:
          case Group.NoiseDevice:
          case Group.CornerNoiseDevice: room = Room.Receiving; break;
        }
        foreach (var x in DeviceList) x.ActualRoom = room;
      }

      NewFwMeasurement = DeviceList.All(x => x.NewFw);
      if (NewFwMeasurement)
      {
        // On new firmware every device first runs a rapid measurement for reverberation or a room
        // level otherwise; if any result carries an error, all devices are stopped and these
        // results are returned.
        var resultList = (await Task.WhenAll(primaryBlock.Group == Group.Rt60
        ? DeviceList.Select(x => _remote.Xl2RapidMeasurementAsync(x, Rt60InputRange.ToString(), Rt60Method))
        : DeviceList.Select(x => _remote.Xl2RoomLevelAsync(x, MeasurementLength)))).ToList();

        if (resultList.Any(x => x.Error != null))
        {
          foreach (var x in DeviceList) x.Stopped();
          return resultList;
        }
      }

      List<Task<ParsedMeasurement>> resultTasks = new List<Task<ParsedMeasurement>>();
      // Filled as GetMeasurementName is called while the task lists below are built.
      MeasurementNameList = new List<string>();

      switch (primaryBlock.Group)
      {
        case Group.NoiseDevice:
        case Group.CornerNoiseDevice: resultTasks = ReceivingList.Select(x => _remote.Xl2NoiseRunAsync(x, GetMeasurementName(primaryBlock), MeasurementLength, NewFwMeasurement, ImportLevel.Off)).ToList(); break;
        case Group.BackgroundAirborneSourceRoom:
        case Group.BackgroundAirborneReceivingRoom:
          // Fast import applies to every background step, interpolated import only to steps whose
          // primary block is not the source room, and all other cases turn import off. Example:
          // Interpolated with a source-room step gives Off.
          var level = FastImpactLevel == ImportLevel.Fast ? ImportLevel.Fast : (FastImpactLevel == ImportLevel.Interpolated && primaryBlock.Group != Group.BackgroundAirborneSourceRoom) ? ImportLevel.Interpolated : ImportLevel.Off;
          // Select runs lazily, so names are generated while ToList runs: source devices first
          // with the primary block, then receiving devices with the secondary block, each taking
          // the next counter value.
          if(StandardPart == StandardPart.Impact && StandardFamily != StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro || !Simultaneous) resultTasks = ReceivingList.Select(x => _remote.Xl2NoiseRunAsync(x, GetMeasurementName(primaryBlock), MeasurementLength, NewFwMeasurement, level)).ToList(); 
          else resultTasks = SourceList.Select(x => _remote.Xl2NoiseRunAsync(x, GetMeasurementName(primaryBlock), MeasurementLength, NewFwMeasurement, level)).Union(
            ReceivingList.Select(x => _remote.Xl2NoiseRunAsync(x, GetMeasurementName(secondaryBlock), MeasurementLength, NewFwMeasurement, level))).ToList(); break;
        case Group.CornerAirborneSourceRoom:
        case Group.CornerAirborneReceivingRoom:
          // On new firmware corner steps take room levels and no file names are generated;
          // otherwise they run with import off, named from the block of the room they measure.
          if (StandardPart == StandardPart.Impact && StandardFamily != StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro || !Simultaneous) resultTasks = ReceivingList.Select(x => NewFwMeasurement ? _remote.Xl2RoomLevelAsync(x, MeasurementLength) : _remote.Xl2NoiseRunAsync(x, GetMeasurementName(primaryBlock), MeasurementLength, false, ImportLevel.Off)).ToList();
          else if (secondaryBlock != null) resultTasks = SourceList.Select(x => NewFwMeasurement ? _remote.Xl2RoomLevelAsync(x, MeasurementLength) : _remote.Xl2NoiseRunAsync(x, GetMeasurementName(primaryBlock), MeasurementLength, false, ImportLevel.Off)).Union(
            ReceivingList.Select(x => NewFwMeasurement ? _remote.Xl2RoomLevelAsync(x, MeasurementLength) : _remote.Xl2NoiseRunAsync(x, GetMeasurementName(secondaryBlock), MeasurementLength, false, ImportLevel.Off))).ToList(); 
          else if (primaryBlock.Group == Group.CornerAirborneSourceRoom) resultTasks = SourceList.Select(x => NewFwMeasurement ? _remote.Xl2RoomLevelAsync(x, MeasurementLength) : _remote.Xl2NoiseRunAsync(x, GetMeasurementName(primaryBlock), MeasurementLength, false, ImportLevel.Off)).ToList();
          else resultTasks = ReceivingList.Select(x => NewFwMeasurement ? _remote.Xl2RoomLevelAsync(x, MeasurementLength) : _remote.Xl2NoiseRunAsync(x, GetMeasurementName(primaryBlock), MeasurementLength, false, ImportLevel.Off)).ToList();
          break;
        case Group.Rt60: resultTasks = ReceivingList.Select(x => _remote.Xl2RapidMeasurementAsync(x, GetMeasurementName(primaryBlock), NewFwMeasurement, Rt60InputRange.ToString(), Rt60Method)).ToList(); break;
      }

      // Results follow the order of resultTasks.
      var results = (await Task.WhenAll(resultTasks)).ToList();

      // Mutes the amplifier again after the steps that unmuted it, but only when an amplifier
      // address is known.
      if(UsePa3Amplifier && primaryBlock.Group != Group.NoiseDevice && primaryBlock.Group != Group.CornerNoiseDevice && primaryBlock.Group != Group.Rt60 && StandardPart != StandardPart.Impact)
      {
        if(!string.IsNullOrEmpty(PA3Amplifier.Pa3Amplifier.Ip))
        {
          await PA3Amplifier.Pa3Amplifier.ConnectAndMute();
        }
      }
      else if(UsePa3Amplifier && primaryBlock.Group == Group.Rt60)
      {
        // This ends the amplifier's on and off cycle of the reverberation step.
        _remote.Stop();
      }
      return results;
    }

    // The infixes GetMeasurementName writes; the main view reads the counter back after them and
    // one separator character, which is the first digit of the four.
    public const string BliptoneLocalFileName = "NR";
    public const string BliptoneSmsFileName = "RT";

    /// <summary>
    /// Joins the block's file prefix, the infix, the counter after increment as four digits, and an
    /// ending that depends on the step. Example: counter 41 on a non-reverberation step gives the
    /// prefix followed by "NR0042_1.asd".
    /// </summary>
    private string GetMeasurementName(Block block)
    {
      var suffix = block.ToFilePrefix(_mapping);
      var infix = block.Group == Group.Rt60 ? "RT" : "NR";
      var name = suffix + infix + (++_measurementCount).ToString("0000") + (block.Group == Group.Rt60 ? "001.txt" : "_1.asd");
      MeasurementNameList.Add(name);
      return name;
    }

    /// <summary>
    /// Ends the remote's current work, used to stop an ongoing run.
    /// </summary>
    internal void Stop()
    {
      _remote.Stop();
    }
    internal event EventHandler<ParsedMeasurement> AddAdditionalMeasurement;
    /// <summary>
    /// Passes each NoiseRun result on with this view model as the sender.
    /// </summary>
    private void ParsedMeasuerementAvailable(object sender, ParsedMeasurement e)
    {
      AddAdditionalMeasurement?.Invoke(this, e);
    }
  }
}

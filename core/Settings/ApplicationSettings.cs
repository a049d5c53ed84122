/*
 * Keeps the user's defaults for every standard combination and turns them into one XML string and
 * back with a single XmlSerializer. CopyTo builds a ProjectSettings for one family, part, sound
 * source, test arrangement and measurement method. It picks that combination's result list,
 * position count and meter list, and copies them together with the values all standards share.
 * CopyFrom writes a project back along the same routes, so the two stay symmetric. The result list
 * slot is chosen by name through ResultEnabledListName and read or written by reflection. The
 * airborne meter slot depends on Simultaneous, so Simultaneous must be current before that slot is
 * read or written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using TordeZo.BuildingAcoustics.Core.Mvvm;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// The user's defaults for all standards, stored as one string in the user settings. Each
    /// standard combination has its slot: its result list, its position count and its meter
    /// assignment; the rest is shared.
    /// </summary>
    public class ApplicationSettings : BindableBase
    {
        /// <summary>
        /// Used by CopyTo and CopyFrom for every part other than Impact, so facade projects share
        /// it with airborne ones.
        /// </summary>
        private int airbornePositions = 5;
        /// <summary>
        /// Used only when the standard part is Impact, including the Micro family whose meters come
        /// from the airborne lists.
        /// </summary>
        private int impactPositions = 4;
        private byte[] logo;
        private byte[] signature;
        /// <summary>
        /// These four limits have no slot of their own; every standard reads and overwrites the
        /// same values.
        /// </summary>
        private double minRta = 0;
        private double maxRta = 100;
        private double minRt60 = 0;
        private double maxRt60 = 3;
        private int measurementLength = 10;
        private InputRange rt60InputRange;
        private Rt60Method rt60Method;
        private bool simultaneous;
        private bool usePa3Amplifier;
        private int rt60MeasurementLength = 5;
        private bool showAppendix;
        private bool alignTitleToTheLeft;
        private bool hideEquipment;
        private bool hideSourceRoomVolume;
        private bool hideAreaOfCommonPartition;
        private bool uncertainty;
        private string testInstitute;

        /// <summary>
        /// Plain property without change notification; CopyTo and CopyFrom pass it through Clone so
        /// a project and the defaults never share GroupNickname entries.
        /// </summary>
        public Mapping Mapping { get; set; }

        public int AirbornePositions
        {
            get { return this.airbornePositions; }
            set { this.SetProperty(ref this.airbornePositions, value); }
        }

        public int ImpactPositions
        {
            get { return this.impactPositions; }
            set { this.SetProperty(ref this.impactPositions, value); }
        }

        public byte[] Logo
        {
            get { return this.logo; }
            set { this.SetProperty(ref this.logo, value); }
        }

        public byte[] Signature
        {
            get { return this.signature; }
            set { this.SetProperty(ref this.signature, value); }
        }

        public double MinRta
        {
            get { return this.minRta; }
            set { this.SetProperty(ref this.minRta, value); }
        }

        public double MaxRta
        {
            get { return this.maxRta; }
            set { this.SetProperty(ref this.maxRta, value); }
        }

        public double MinRt60
        {
            get { return this.minRt60; }
            set { this.SetProperty(ref this.minRt60, value); }
        }

        public double MaxRt60
        {
            get { return this.maxRt60; }
            set { this.SetProperty(ref this.maxRt60, value); }
        }

        public int MeasurementLength
        {
            get { return this.measurementLength; }
            set { this.SetProperty(ref this.measurementLength, value); }
        }

        public InputRange Rt60InputRange
        {
            get { return this.rt60InputRange; }
            set { this.SetProperty(ref this.rt60InputRange, value); }
        }

        public Rt60Method Rt60Method
        {
            get { return this.rt60Method; }
            set { this.SetProperty(ref this.rt60Method, value); }
        }

        public bool Simultaneous
        {
            get { return this.simultaneous; }
            set { this.SetProperty(ref this.simultaneous, value); }
        }

        public bool UsePa3Amplifier
        {
            get { return this.usePa3Amplifier; }
            set { this.SetProperty(ref this.usePa3Amplifier, value); }
        }

        public int Rt60MeasurementLength
        {
            get { return this.rt60MeasurementLength; }
            set { this.SetProperty(ref this.rt60MeasurementLength, value); }
        }

        public bool ShowAppendix
        {
            get { return this.showAppendix; }
            set { this.SetProperty(ref this.showAppendix, value); }
        }

        public bool AlignTitleToTheLeft
        {
            get { return this.alignTitleToTheLeft; }
            set { this.SetProperty(ref this.alignTitleToTheLeft, value); }
        }

        public bool HideEquipment
        {
            get { return this.hideEquipment; }
            set { this.SetProperty(ref this.hideEquipment, value); }
        }

        public bool HideSourceRoomVolume
        {
            get { return this.hideSourceRoomVolume; }
            set { this.SetProperty(ref this.hideSourceRoomVolume, value); }
        }

        public bool HideAreaOfCommonPartition
        {
            get { return this.hideAreaOfCommonPartition; }
            set { this.SetProperty(ref this.hideAreaOfCommonPartition, value); }
        }

        public bool Uncertainty
        {
            get { return this.uncertainty; }
            set { this.SetProperty(ref this.uncertainty, value); }
        }

        public string TestInstitute
        {
            get { return this.testInstitute; }
            set { this.SetProperty(ref this.testInstitute, value); }
        }

        /// <summary>
        /// The three meter slots; GetRemoteDevices and CopyFrom choose between them by
        /// IsImpactDevices and then Simultaneous.
        /// </summary>
        public List<RemoteDevice> AirborneRemoteDevices { get; set; }
        public List<RemoteDevice> AirborneSimultaneousRemoteDevices { get; set; }
        public List<RemoteDevice> ImpactRemoteDevices { get; set; }

        /// <summary>
        /// One list per slot returned by ResultEnabledListName; the lists are found by property
        /// name, and each name is also the XML element name in the stored string.
        /// </summary>
        public List<ResultEnabled> AirborneResultEnabledList { get; set; }
        public List<ResultEnabled> ImpactResultEnabledList { get; set; }
        public List<ResultEnabled> ImpactRubberBallResultEnabledList { get; set; }
        public List<ResultEnabled> FacadeResultEnabledList { get; set; }
        public List<ResultEnabled> FacadeGlobalResultEnabledList { get; set; }
        public List<ResultEnabled> FacadeSia2020ResultEnabledList { get; set; }
        public List<ResultEnabled> FacadeGlobalDin4109ResultEnabledList { get; set; }
        public List<ResultEnabled> AstmAirborneResultEnabledList { get; set; }
        public List<ResultEnabled> AstmImpactResultEnabledList { get; set; }
        public List<ResultEnabled> AstmFacadeResultEnabledList { get; set; }
        public List<ResultEnabled> Airborne10140ResultEnabledList { get; set; }
        public List<ResultEnabled> Airborne10140TechnicalElementResultEnabledList { get; set; }
        public List<ResultEnabled> Impact10140ResultEnabledList { get; set; }
        public List<ResultEnabled> ImpactRubberBall10140ResultEnabledList { get; set; }
        public List<ResultEnabled> AirborneBB93ResultEnabledList { get; set; }
        public List<ResultEnabled> ImpactBB93ResultEnabledList { get; set; }
        public List<ResultEnabled> FacadeNen5077ResultEnabledList { get; set; }

        /// <summary>Null when the text is empty or unreadable.</summary>
        public static ApplicationSettings FromString(string text)
        {
            // Null or empty text returns null before any parsing, so callers treat it like an
            // unreadable string.
            if (string.IsNullOrEmpty(text)) return null;
            try
            {
                ApplicationSettings settings;
                // Malformed XML makes Deserialize throw InvalidOperationException and
                // XDocument.Parse throw XmlException; both are caught below, and any other
                // exception reaches the caller.
                using (var reader = new StringReader(text))
                    settings = (ApplicationSettings)Serializer.Deserialize(reader);
                // The serializer creates empty lists for missing elements; a list missing from an
                // older string must come back null so that the callers fill in its defaults.
                var root = XDocument.Parse(text).Root;
                // Only the List properties are generic here, which covers the 3 meter lists and 17
                // result lists; Mapping and the byte arrays are never touched. A list whose
                // element is present but empty stays an empty list and does not get defaults.
                foreach (var property in typeof(ApplicationSettings).GetProperties()
                    .Where(x => x.PropertyType.IsGenericType && root.Element(x.Name) == null))
                    property.SetValue(settings, null);
                // A list property whose element is missing from the text is null at this point,
                // and a caller seeing null fills in that list's defaults.
                return settings;
            }
            catch (System.Xml.XmlException)
            {
                // Returned for text that is not well-formed XML.
                return null;
            }
            catch (System.InvalidOperationException)
            {
                // Returned when the XML does not fit this type.
                return null;
            }
        }

        /// <summary>
        /// Produces the string that FromString reads back with the same static serializer, so both
        /// sides agree on element names.
        /// </summary>
        public override string ToString()
        {
            using (var writer = new StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Shared by FromString and ToString so that both use the one format.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ApplicationSettings));

        /// <summary>The project settings of one standard combination.</summary>
        public ProjectSettings CopyTo(StandardFamily standardFamily, StandardPart standardPart, SoundSource soundSource,
            TestArrangement testArrangement, MeasurementMethod measurementMethod)
        {
            // Chosen with this object's Simultaneous, not the project's; for the Micro family with
            // the Impact part this is an airborne list.
            var remoteDevices = GetRemoteDevices(standardFamily, standardPart);
            // Lists and the mapping are copied element by element, so edits in the project change
            // the defaults only through CopyFrom. A null list stays null via the ?. operator. Logo
            // and Signature are assigned as references, so both objects hold the same arrays.
            return new ProjectSettings
            {
                Mapping = Clone(Mapping),
                Positions = standardPart == StandardPart.Impact ? ImpactPositions : AirbornePositions,
                ResultEnabledList = GetResultEnabledList(standardFamily, standardPart, soundSource, testArrangement,
                    measurementMethod)?.Select(x => x.Clone()).ToList(),
                RemoteDevices = remoteDevices?.Select(x => new RemoteDevice { DeviceSN = x.DeviceSN, Room = x.Room }).ToList(),
                MeasurementLength = MeasurementLength,
                Rt60InputRange = Rt60InputRange,
                Rt60Method = Rt60Method,
                Simultaneous = Simultaneous,
                UsePa3Amplifier = UsePa3Amplifier,
                Rt60MeasurementLength = Rt60MeasurementLength,
                MinRta = MinRta,
                MaxRta = MaxRta,
                MinRt60 = MinRt60,
                MaxRt60 = MaxRt60,
                ShowAppendix = ShowAppendix,
                AlignTitleToTheLeft = AlignTitleToTheLeft,
                HideEquipment = HideEquipment,
                HideSourceRoomVolume = HideSourceRoomVolume,
                HideAreaOfCommonPartition = HideAreaOfCommonPartition,
                Uncertainty = Uncertainty,
                TestInstitute = TestInstitute,
                Logo = Logo,
                Signature = Signature
            };
        }

        /// <summary>
        /// Writes the project settings back into the slot of their standard combination and into
        /// the shared values; the other standards' slots are kept.
        /// </summary>
        public void CopyFrom(ProjectSettings projectSettings, StandardFamily standardFamily, StandardPart standardPart,
            SoundSource soundSource, TestArrangement testArrangement, MeasurementMethod measurementMethod)
        {
            // A null mapping in the project makes the stored mapping null as well.
            Mapping = Clone(projectSettings.Mapping);
            // Facade and airborne projects both write AirbornePositions, matching how CopyTo read
            // it.
            if (standardPart == StandardPart.Impact) ImpactPositions = projectSettings.Positions;
            else AirbornePositions = projectSettings.Positions;

            // Cloned so that later edits to the project's entries do not reach the stored
            // defaults; a null list nulls the slot.
            var resultEnabledList = projectSettings.ResultEnabledList?.Select(x => x.Clone()).ToList();
            // Uses the same name lookup as CopyTo, so a project written back lands in the slot it
            // was read from and the other slots keep their lists.
            SetResultEnabledList(standardFamily, standardPart, soundSource, testArrangement, measurementMethod, resultEnabledList);

            // New RemoteDevice objects keep the project's list and the stored list apart; a null
            // list writes null into the chosen slot.
            var remoteDevices = projectSettings.RemoteDevices?.Select(x => new RemoteDevice { DeviceSN = x.DeviceSN, Room = x.Room }).ToList();
            // The slot follows the meter assignment of the remote dialog: impact (outside micro),
            // simultaneous airborne or sequential airborne. Simultaneous is read after it is copied.
            Simultaneous = projectSettings.Simultaneous;
            // Example: Impact with ASTM goes to ImpactRemoteDevices, while Impact with
            // Schallschutzklassen_DIN_EN_717_1_Micro goes to one of the airborne lists, picked by
            // the Simultaneous value copied just above.
            if (IsImpactDevices(standardFamily, standardPart)) ImpactRemoteDevices = remoteDevices;
            else if (Simultaneous) AirborneSimultaneousRemoteDevices = remoteDevices;
            else AirborneRemoteDevices = remoteDevices;

            // The remaining values have one copy for all standards, so writing back any project
            // changes them for every other standard too.
            MeasurementLength = projectSettings.MeasurementLength;
            Rt60InputRange = projectSettings.Rt60InputRange;
            Rt60Method = projectSettings.Rt60Method;
            UsePa3Amplifier = projectSettings.UsePa3Amplifier;
            Rt60MeasurementLength = projectSettings.Rt60MeasurementLength;
            MinRta = projectSettings.MinRta;
            MaxRta = projectSettings.MaxRta;
            MinRt60 = projectSettings.MinRt60;
            MaxRt60 = projectSettings.MaxRt60;
            ShowAppendix = projectSettings.ShowAppendix;
            AlignTitleToTheLeft = projectSettings.AlignTitleToTheLeft;
            HideEquipment = projectSettings.HideEquipment;
            HideSourceRoomVolume = projectSettings.HideSourceRoomVolume;
            HideAreaOfCommonPartition = projectSettings.HideAreaOfCommonPartition;
            Uncertainty = projectSettings.Uncertainty;
            TestInstitute = projectSettings.TestInstitute;
            Logo = projectSettings.Logo;
            Signature = projectSettings.Signature;
        }

        /// <summary>
        /// True for the Impact part in any family except Schallschutzklassen_DIN_EN_717_1_Micro;
        /// that family measures impact with the airborne meter assignment.
        /// </summary>
        private static bool IsImpactDevices(StandardFamily standardFamily, StandardPart standardPart)
        {
            return standardPart == StandardPart.Impact &&
                   standardFamily != StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro;
        }

        /// <summary>
        /// Returns the stored list itself, possibly null; CopyTo copies the entries before handing
        /// them to a project.
        /// </summary>
        private List<RemoteDevice> GetRemoteDevices(StandardFamily standardFamily, StandardPart standardPart)
        {
            if (IsImpactDevices(standardFamily, standardPart)) return ImpactRemoteDevices;
            return Simultaneous ? AirborneSimultaneousRemoteDevices : AirborneRemoteDevices;
        }

        /// <summary>
        /// Name of the result list of a standard combination: a family's own list wins over the
        /// generic one; rubber ball, technical element and the global facade method have their own.
        /// </summary>
        private static string ResultEnabledListName(StandardFamily standardFamily, StandardPart standardPart,
            SoundSource soundSource, TestArrangement testArrangement, MeasurementMethod measurementMethod)
        {
            // The rubber ball source matters only for Impact, the FieldLong method only for
            // Facade, and the test arrangement only for EN_ISO_10140 airborne.
            var rubberBall = soundSource == SoundSource.DHammerRubberball;
            var global = measurementMethod == MeasurementMethod.FieldLong;
            // Example: Facade, DIN_4109, FieldLong gives FacadeGlobalDin4109ResultEnabledList.
            // DIN_4109 with any other method falls to FacadeResultEnabledList. Any part that is
            // neither Impact nor Facade takes the default branch.
            switch (standardPart)
            {
                case StandardPart.Impact:
                    // ASTM is tested first, so an ASTM impact project ignores the sound source.
                    if (standardFamily == StandardFamily.ASTM) return nameof(AstmImpactResultEnabledList);
                    if (standardFamily == StandardFamily.BB93) return nameof(ImpactBB93ResultEnabledList);
                    if (standardFamily == StandardFamily.EN_ISO_10140)
                        return rubberBall ? nameof(ImpactRubberBall10140ResultEnabledList) : nameof(Impact10140ResultEnabledList);
                    return rubberBall ? nameof(ImpactRubberBallResultEnabledList) : nameof(ImpactResultEnabledList);
                case StandardPart.Facade:
                    if (standardFamily == StandardFamily.ASTM) return nameof(AstmFacadeResultEnabledList);
                    if (standardFamily == StandardFamily.SIA_2020) return nameof(FacadeSia2020ResultEnabledList);
                    if (standardFamily == StandardFamily.NEN_5077_2016) return nameof(FacadeNen5077ResultEnabledList);
                    if (standardFamily == StandardFamily.DIN_4109 && global) return nameof(FacadeGlobalDin4109ResultEnabledList);
                    return global ? nameof(FacadeGlobalResultEnabledList) : nameof(FacadeResultEnabledList);
                default:
                    if (standardFamily == StandardFamily.ASTM) return nameof(AstmAirborneResultEnabledList);
                    if (standardFamily == StandardFamily.BB93) return nameof(AirborneBB93ResultEnabledList);
                    if (standardFamily == StandardFamily.EN_ISO_10140)
                        return testArrangement == TestArrangement.TechnicalElement
                            ? nameof(Airborne10140TechnicalElementResultEnabledList)
                            : nameof(Airborne10140ResultEnabledList);
                    return nameof(AirborneResultEnabledList);
            }
        }

        /// <summary>
        /// Returns the stored list reference, which may be null when the settings string had no
        /// element for it.
        /// </summary>
        private List<ResultEnabled> GetResultEnabledList(StandardFamily standardFamily, StandardPart standardPart,
            SoundSource soundSource, TestArrangement testArrangement, MeasurementMethod measurementMethod)
        {
            var name = ResultEnabledListName(standardFamily, standardPart, soundSource, testArrangement, measurementMethod);
            // The name always comes from nameof on a property of this class, so GetProperty finds
            // it.
            return (List<ResultEnabled>)typeof(ApplicationSettings).GetProperty(name).GetValue(this);
        }

        private void SetResultEnabledList(StandardFamily standardFamily, StandardPart standardPart,
            SoundSource soundSource, TestArrangement testArrangement, MeasurementMethod measurementMethod,
            List<ResultEnabled> resultEnabledList)
        {
            var name = ResultEnabledListName(standardFamily, standardPart, soundSource, testArrangement, measurementMethod);
            // Replaces only the one slot's reference; every other result list keeps its value.
            typeof(ApplicationSettings).GetProperty(name).SetValue(this, resultEnabledList);
        }

        /// <summary>
        /// Copies only Group and Nickname into new entries; a null mapping gives null.
        /// </summary>
        private static Mapping Clone(Mapping mapping)
        {
            if (mapping == null) return null;
            return new Mapping { List = mapping.List.Select(x => new GroupNickname(x.Group, x.Nickname)).ToList() };
        }
    }
}

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// Family of standards a project is rated by. Persisted as int (Settings.StandardFamily,
    /// default 0), so the values must stay stable.
    /// </summary>
    public enum StandardFamily
    {
        /// <summary>Generic rating (ISO 717 family), the default.</summary>
        BauSchG_DIN_4109 = 0,
        SIA_2020 = 1,
        DIN_4109 = 2,
        ASTM = 3,
        EN_ISO_10140 = 4,
        BB93 = 5,
        NEN_5077_2016 = 6,
        EN_ISO_ASTM_16283 = 7,
        EN_ISO_17497_1 = 8,
        EN_ISO_140_5 = 9,
        EN16042 = 10,
        EN12354 = 11,
        FinnishTairisaTilaSiistaKorjaus = 12,
        TairisaTilaSiistaKorjaus = 13,
        FinnishTilavaatimukset = 14,
        Tilavaatimukset = 15,
        Svenska = 16,
        Schallschutzklassen_DIN_EN_717_1_Micro = 17
    }

    /// <summary>
    /// Part of the standard. Persisted as int (Settings.StandardPart, default 1 = Airborne); the
    /// numbers follow the parts 1 to 3.
    /// </summary>
    public enum StandardPart
    {
        Airborne = 1,
        Impact = 2,
        Facade = 3,
        HeightSoundInsulation = 4,
        Reflexion = 5
    }

    /// <summary>Sound source. Persisted as int (default 0).</summary>
    public enum SoundSource
    {
        Everything = 0,
        DHammerRubberball = 1,
        Lab = 2,
        Airborne = 3
    }

    /// <summary>Test arrangement. Persisted as int (default 0).</summary>
    public enum TestArrangement
    {
        Standard = 0,
        TechnicalElement = 1
    }

    /// <summary>Measurement method. Persisted as int (default 0).</summary>
    public enum MeasurementMethod
    {
        LabShort = 0,
        FieldLong = 1,
        SurfaceMethod = 2
    }

    /// <summary>Level kind of an imported or measured spectrum.</summary>
    public enum ImportLevel
    {
        Unknown = 0,
        Off,
        Fast,
        Interpolated,
        TRANSMISSION,
        LEVEL,
        Normal,
        NoData,
        LowerLimit,
        UpperLimit
    }

    /// <summary>Evaluation range of the reverberation time.</summary>
    public enum Rt60Method
    {
        RtGraph_T20 = 0,
        RtGraph_T30 = 1
    }

    /// <summary>Input range of the meter; ToString() is sent to the meter.</summary>
    public enum InputRange
    {
        LOW = 0,
        MID,
        HIGH
    }

    /// <summary>Room a meter stands in.</summary>
    public enum Room
    {
        None = 0,
        Source,
        Receiving,
        Both
    }

    /// <summary>
    /// Measurement and result groups. The declaration order is the order of the mapping export.
    /// </summary>
    public enum Group
    {
        BackgroundAirborneSourceRoom = 0,
        CornerAirborneSourceRoom,
        BackgroundAirborneReceivingRoom,
        CornerAirborneReceivingRoom,
        NoiseDevice,
        CornerNoiseDevice,
        Rt60,
        Airborne,
        Impact,
        Facade,
        Airborne_12247,
        Impact_12247,
        Facade_12354,
        Uilities,
        Doors,
        Shading,
        SpecialImport,
        ApparentSoundReductionIndex,
        ApparentSoundReductionIndexOctave,
        yBGroup,
        Impact_12247Result,
        ClassCheck,
        Standard_12354Check,
        Facade_12354Check,
        FacadeClassCheck
    }

    /// <summary>The three views of the main window.</summary>
    public enum MainView
    {
        Measurements = 0,
        Calculations,
        Results
    }
}

namespace VisuPressPlugins
{
    using System.Runtime.Serialization;
    using System.ComponentModel;

    /// <summary>
    /// A menu type which one uses to integrate this menu
    /// </summary>
    [DataContract]
    public enum MenuIntegrationType
    {
        /// <summary>
        /// Value equals NoMenu Integration
        /// </summary>
        [Description("NoMenuIntegration")]
        [EnumMember]
        NoMenuIntegration = 0,

        /// <summary>
        /// Value equals NavigationMainMenu Integration
        /// </summary>
        [Description("NavigationMainMenu")]
        [EnumMember]
        NavigationMainMenu = 1,

        /// <summary>
        /// Value equals NavigationMasterDataSubMenu Integration
        /// </summary>
        [Description("NavigationMasterDataSubMenu")]
        [EnumMember]
        NavigationMasterDataSubMenu = 2,

        /// <summary>
        /// Value equals PageCommandMenu 
        /// </summary>
        [Description("PageCommandMenu")]
        [EnumMember]
        PageCommandMenu = 3,

        /// <summary>
        /// Value equals VisualisationCommandMenu 
        /// </summary>
        [Description("VisualisationCommandMenu")]
        [EnumMember]
        VisualisationCommandMenu = 4,

        /// <summary>
        /// Value equals RemarkCommandMenu 
        /// </summary>
        [Description("RemarkCommandMenu")]
        [EnumMember]
        RemarkCommandMenu = 5,

        /// <summary>
        /// Value equals AnalyseCommandMenu 
        /// </summary>
        [Description("AnalyseCommandMenu")]
        [EnumMember]
        AnalyseCommandMenu = 6,
    }




    /// <summary>
    /// Known type of view types.
    /// </summary>
    [DataContract]
    public enum VisualizationMode
    {
        /// <summary>
        /// Tells that the View ist live.
        /// </summary>
        [EnumMember]
        [Description("Live")]
        Live = 0,

        /// <summary>
        /// Tells that the View displayes a recording.
        /// </summary>
        [EnumMember]
        [Description("Play")]
        Play = 1,

        /// <summary>
        /// Tells that a Recording is in process.
        /// </summary>
        [EnumMember]
        [Description("Record")]
        Record = 2,

        /// <summary>
        /// results if no mode is set
        /// </summary>
        [EnumMember]
        [Description("None")]
        None = 3,
    }

    /// <summary>
    /// Known types of visualizations
    /// </summary>
    [DataContract]
    public enum VisualizationImageType
    {
        /// <summary>
        /// A normal visualization
        /// </summary>
        [EnumMember]
        [Description("Normal")]
        Normal = 0,

        /// <summary>
        /// a Visualization with visible Max Value Marker
        /// </summary>
        [EnumMember]
        [Description("WithMaxMarker")]
        WithMaxMarker = 1,

        /// <summary>
        /// A Visualization with history Masspoints
        /// </summary>
        [EnumMember]
        [Description("WithMasspointHistory")]
        WithMasspointHistory = 2,

        /// <summary>
        /// A butterfly diagramm
        /// </summary>
        [EnumMember]
        [Description("WithButterflyDiagramm")]
        WithButterflyDiagramm = 3
    }

    /// <summary>
    /// Frame types in Statistics.
    /// </summary>
    [DataContract]
    public enum StatisticFrameType
    {
        /// <summary>
        /// Zero is the default value of an unset field of this type, so a frame type that was never
        /// assigned reads as Unknown. Because the enum is a data contract and every member carries
        /// EnumMember, serialization writes the member name rather than the number. Renaming any
        /// member here therefore breaks data that was serialized with the old name.
        /// </summary>
        [EnumMember]
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// The frame that is currently selected. The Description text matches the member name, so
        /// code that reads the Description sees the same string as a call to ToString.
        /// </summary>
        [EnumMember]
        [Description("CurrentSelected")]
        CurrentSelected = 1,

        /// <summary>
        /// The frame of maximum pressure. The explicit numbers keep casts to and from int stable,
        /// so any new member should get a new number instead of reusing or shifting an existing
        /// one.
        /// </summary>
        [EnumMember]
        [Description("MaxPressure")]
        MaxPressure = 2,

        /// <summary>
        /// The frame of average pressure. Both the number and the name of this member form part of
        /// the contract that plugins share.
        /// </summary>
        [EnumMember]
        [Description("AveragePressure")]
        AveragePressure = 3,

        /// <summary>
        /// The frame of difference pressure, and the highest value in this enum. Code that tests
        /// for a valid range by comparing against this value has to be updated whenever a member is
        /// appended.
        /// </summary>
        [EnumMember]
        [Description("DifferencePressure")]
        DifferencePressure = 4
    }
}

namespace VisuPressPlugins
{
    using System.Runtime.Serialization;
    using System.ComponentModel;

    /// <summary>
    /// Enumeration for known VisuPressPage Types
    /// </summary>
    [DataContract]
    public enum VisuPressPageType
    {
        /// <summary>
        /// Invalid if no type is choosen.
        /// </summary>
        [Description("None")]
        [EnumMember]
        None = 0,

        /// <summary>
        /// Overview of masterdata, list of shoes or parts
        /// </summary>
        [Description("MasterDataOverview")]
        [EnumMember]
        MasterDataOverview = 1,

        /// <summary>
        /// Details of a shoe
        /// </summary>
        [Description("MasterDataDetails")]
        [EnumMember]
        MasterDataDetails = 2,

        /// <summary>
        /// The measurement View itself
        /// </summary>
        [EnumMember]
        [Description("Measurement")]
        Measurement = 3,

        /// <summary>
        /// the settings View
        /// </summary>
        [Description("Settings")]
        [EnumMember]
        Settings = 4,

        /// <summary>
        /// an View for history Informations like news etc.
        /// </summary>
        [Description("News")]
        [EnumMember]
        News = 5,
    }
}

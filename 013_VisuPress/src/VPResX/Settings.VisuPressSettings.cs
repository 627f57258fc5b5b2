namespace VPResX
{
    /// <summary>
    /// The settings as the master data collections read them.
    /// </summary>
    public sealed partial class Settings : VisuPress.IVisuPressSettings
    {
        /// <summary>
        /// Folders, file names and log level of this installation; not stored.
        /// </summary>
        public VisuPress.GeneralSettingsBase GeneralSettings { get; set; }
    }
}

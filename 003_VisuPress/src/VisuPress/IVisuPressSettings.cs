namespace VisuPress
{
    // VisuPress settings interface
    public interface IVisuPressSettings
    {
        /// <summary>
        /// Properties that cannot be serialized for the client are held in this settings object.
        /// </summary>
        GeneralSettingsBase GeneralSettings { get; set; }

        //
        // Following entries present a single property cannot be serialized for APINet client
        // all those properties are handled withing the GeneralSettingsBase derived object
        //
        string VisuPressMode { get; set; }
    }
}

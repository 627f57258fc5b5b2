/*
 * Serves the PlantaPress measurement page's localized strings. It uses one ResourceManager,
 * created on first use, and one static property per key, and each read is looked up again in
 * Culture.
 */
namespace VPResX
{
    /// <summary>
    /// Texts of the PlantaPress measurement page.
    /// </summary>
    public static class PlantaPressMeasurementPage
    {
        /// <summary>
        /// Null until ResourceManager is first read. The getter creates it then and keeps it for
        /// later reads.
        /// </summary>
        private static global::System.Resources.ResourceManager s_ResourceManager;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager reads the resource set whose name equals this class's full name in
                // this class's assembly. With a different name, the lookups find no resource set
                // and fail.
                if (s_ResourceManager == null)
                    s_ResourceManager = new global::System.Resources.ResourceManager("VPResX.PlantaPressMeasurementPage", typeof(PlantaPressMeasurementPage).Assembly);
                return s_ResourceManager;
            }
        }

        /// <summary>
        /// Null means the current UI culture. Setting it changes only this class's lookups, and no
        /// change notice is raised for the texts.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// The chart cutting keys and the compatibility keys below also exist in the seat-mat page
        /// class. Here they are read from this class's own resource set, so the same key can carry
        /// different text in the two classes.
        /// </summary>
        public static string ChartCutMarkerEndLabel => ResourceManager.GetString("ChartCutMarkerEndLabel", Culture);
        public static string ChartCutMarkerStartLabel => ResourceManager.GetString("ChartCutMarkerStartLabel", Culture);
        public static string ChartCuttingAreaLabel => ResourceManager.GetString("ChartCuttingAreaLabel", Culture);
        public static string ChartCuttingAreaTooltip => ResourceManager.GetString("ChartCuttingAreaTooltip", Culture);
        public static string ClientIsCompatible_Text => ResourceManager.GetString("ClientIsCompatible_Text", Culture);
        public static string ClientIsNotCompatible_Text => ResourceManager.GetString("ClientIsNotCompatible_Text", Culture);
        public static string ClientIsUnknown_Text => ResourceManager.GetString("ClientIsUnknown_Text", Culture);
        /// <summary>
        /// The key is used exactly as spelled. Renaming it here without renaming the resource entry
        /// makes the property return null.
        /// </summary>
        public static string CompatibilitiyCheckError_Text => ResourceManager.GetString("CompatibilitiyCheckError_Text", Culture);
        public static string MasterIsCompatible_Text => ResourceManager.GetString("MasterIsCompatible_Text", Culture);
        public static string MasterIsNotCompatible_Text => ResourceManager.GetString("MasterIsNotCompatible_Text", Culture);
        public static string MasterIsUnknown_Text => ResourceManager.GetString("MasterIsUnknown_Text", Culture);
        public static string SensorIsCompatible_Text => ResourceManager.GetString("SensorIsCompatible_Text", Culture);
        /// <summary>
        /// A separate message text beside SensorIsNotCompatible_Text. Both are looked up
        /// independently.
        /// </summary>
        public static string SensorIsNotCompatibleMessage_Text => ResourceManager.GetString("SensorIsNotCompatibleMessage_Text", Culture);
        public static string SensorIsNotCompatible_Text => ResourceManager.GetString("SensorIsNotCompatible_Text", Culture);
        public static string SensorIsUnknown_Text => ResourceManager.GetString("SensorIsUnknown_Text", Culture);
    }
}

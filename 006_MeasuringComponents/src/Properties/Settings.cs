namespace MeasuringComponents.Properties {
    
    /// <summary>
    /// The zone font colour is stored as text ("#AARRGGBB" or a colour name), so the settings
    /// class itself does not depend on WPF types.
    /// </summary>
    public sealed partial class Settings {
        
        public global::System.Windows.Media.Color ZonesFontColor {
            get {
                return (global::System.Windows.Media.Color)global::System.Windows.Media.ColorConverter.ConvertFromString(this.ZonesFontColorText);
            }
        }
    }
}

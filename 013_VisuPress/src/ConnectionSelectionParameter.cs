namespace VisuPress
{
    /// <summary>
    /// What a page hands to the connection selection: the kind of screen to show and the screen
    /// control that shows it.
    /// </summary>
    public class ConnectionSelectionParameter<TScreen>
    {
        public ConnectionScreenType ScreenType { get; set; }
        public TScreen Screen { get; set; }
    }
}

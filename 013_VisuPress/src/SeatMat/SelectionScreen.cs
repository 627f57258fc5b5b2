namespace VisuPress.SeatMat
{
    /// <summary>
    /// Lists the records on the seat mat; the user downloads or removes the selected ones. The
    /// screen is the PlantaPress one (same list, sort order and events).
    /// </summary>
    public class SelectionScreen : PlantaPress.SelectionScreen
    {
        public SelectionScreen() : this(null) { }

        public SelectionScreen(string name) : base(name) { }
    }
}

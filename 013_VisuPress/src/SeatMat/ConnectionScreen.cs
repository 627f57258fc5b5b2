namespace VisuPress.SeatMat
{
    /// <summary>
    /// Shows how far the seat mat is connected. The screen is the PlantaPress one (the connection
    /// manager writes into the same ConnectionScreenCtrl, the business logic sets the same flags);
    /// the mat is client 0, so the second client's battery flag stays empty.
    /// </summary>
    public class ConnectionScreen : PlantaPress.ConnectionScreen
    {
        public ConnectionScreen() : this(null) { }

        public ConnectionScreen(string name) : base(name) { }
    }
}

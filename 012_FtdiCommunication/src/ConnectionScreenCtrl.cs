using System.Windows.Media;

namespace FtdiCommunication
{
    /// <summary>
    /// State of the connection screen: the text shown to the user and its colour.
    /// Devices are shown by key (see CommunicationBase.CLIENTKEY/SENSORKEY).
    /// </summary>
    public class ConnectionScreenCtrl
    {
        public string Description { get; set; } = "";
        public Brush DescriptionColor { get; set; }
    }
}

using System.Windows.Media;

using FtdiCommunication.MatrixSensor.Pressure;

namespace FtdiCommunication
{
    /// <summary>
    /// A connection session: a labelled, coloured device set.
    /// </summary>
    public class SessionInfo<TMatrixDeviceSetInfo> where TMatrixDeviceSetInfo : MatrixDeviceSetInfo, new()
    {
        public string SessionId { get; set; }
        public string SessionLabel { get; set; } = "";
        public Color SessionColor { get; set; }
        public TMatrixDeviceSetInfo DeviceSetInfo { get; set; } = new TMatrixDeviceSetInfo();
    }

    /// <summary>
    /// The active session as handed to callers that do not know the device set type.
    /// </summary>
    public class SessionInfoCommunicationContainer
    {
        public string SessionId { get; set; }
        public string SessionLabel { get; set; } = "";
        public Color SessionColor { get; set; }
        public MatrixDeviceSetInfo DeviceSetInfo { get; set; }
    }
}

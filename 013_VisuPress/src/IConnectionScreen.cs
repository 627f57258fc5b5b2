using FtdiCommunication;
using FtdiCommunication.MatrixSensor;

namespace VisuPress
{
    /// <summary>
    /// A screen that shows how the devices get connected.
    /// </summary>
    public interface IConnectionScreen
    {
        ConnectionScreenCtrl ConnectionScreenCtrl { get; }

        void NotifyConnectionStageChanged(ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors);
    }
}

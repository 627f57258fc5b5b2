using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;

namespace VisuPress
{
    /// <summary>
    /// The connection managers: one for each ConnectionManagerType; the measurement page shown works
    /// through the current one.
    /// </summary>
    public partial class VisuPressApp
    {
        public IMatrixConnectionManager[] ArrayConnectionManager { get; private set; }

        public ConnectionManagerType CurrentConnectionManagerType { get; private set; } = ConnectionManagerType.Setup;

        public IMatrixConnectionManager CurrentConnectionManager => ArrayConnectionManager[(int)CurrentConnectionManagerType];

        public bool IsChangingConnectionManager { get; private set; }

        public MatrixConnectionManager<MatrixDeviceSetInfo> Setup_ConnectionManager => (MatrixConnectionManager<MatrixDeviceSetInfo>)ArrayConnectionManager[(int)ConnectionManagerType.Setup];

        public MatrixConnectionManager<DeviceSetInfo_PlantaPress> PlantaPress_ConnectionManager => (MatrixConnectionManager<DeviceSetInfo_PlantaPress>)ArrayConnectionManager[(int)ConnectionManagerType.PlantaPress];

        public MatrixConnectionManager<DeviceSetInfo_SeatMat> SeatMat_ConnectionManager => (MatrixConnectionManager<DeviceSetInfo_SeatMat>)ArrayConnectionManager[(int)ConnectionManagerType.SeatMat];

        /// <summary>
        /// Makes the manager of connectionManagerType the current one; the one current before stops
        /// reading.
        /// </summary>
        public async Task<bool> SetCurrentConnectionManagerIndex(ConnectionManagerType connectionManagerType)
        {
            if (connectionManagerType == CurrentConnectionManagerType)
            {
                return true;
            }
            IsChangingConnectionManager = true;
            try
            {
                IMatrixConnectionManager previousConnectionManager = CurrentConnectionManager;
                if (previousConnectionManager != null)
                {
                    await previousConnectionManager.Measure.StopDataReading();
                }
                CurrentConnectionManagerType = connectionManagerType;
                return CurrentConnectionManager != null;
            }
            finally
            {
                IsChangingConnectionManager = false;
            }
        }

        #region Connection sessions
        /// <summary>
        /// Index of the current manager's active session, -1 for none.
        /// </summary>
        public int ActiveConnectionSessionIndex
        {
            get
            {
                switch (CurrentConnectionManagerType)
                {
                    case ConnectionManagerType.PlantaPress: return PlantaPress_ConnectionManager.CurrentActiveSessionIndex;
                    case ConnectionManagerType.SeatMat: return SeatMat_ConnectionManager.CurrentActiveSessionIndex;
                    default: return Setup_ConnectionManager.CurrentActiveSessionIndex;
                }
            }
        }

        public string ActiveConnectionSessionId
        {
            get
            {
                switch (CurrentConnectionManagerType)
                {
                    case ConnectionManagerType.PlantaPress: return PlantaPress_ConnectionManager.CurrentActiveSessionId;
                    case ConnectionManagerType.SeatMat: return SeatMat_ConnectionManager.CurrentActiveSessionId;
                    default: return Setup_ConnectionManager.CurrentActiveSessionId;
                }
            }
        }

        public Task<bool> RemoveSession<TMatrixDeviceSetInfo>(string sessionId) where TMatrixDeviceSetInfo : MatrixDeviceSetInfo, new()
        {
            return ((IConnectionSession<TMatrixDeviceSetInfo>)CurrentConnectionManager).RemoveSession(sessionId);
        }

        /// <summary>
        /// With connection sessions enabled, the device set just connected becomes the session of
        /// the current customer; false when that failed.
        /// </summary>
        public async Task<bool> HandleSession<TMatrixDeviceSetInfo>() where TMatrixDeviceSetInfo : MatrixDeviceSetInfo, new()
        {
            if (!VPResX.Settings.Default.ConnectionSessionEnabled || CurrentMasterData == null)
            {
                return true;
            }
            return await ((IConnectionSession<TMatrixDeviceSetInfo>)CurrentConnectionManager).SetSessionActive(CurrentMasterData.Id.ToString(), CurrentMasterData.MasterDataShortDisplayString);
        }
        #endregion
    }
}

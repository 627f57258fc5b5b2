/*
 * Keeps one matrix connection manager per ConnectionManagerType in an array indexed by the enum's
 * integer value, and every "current" accessor reads that array through
 * CurrentConnectionManagerType. Switching managers stops data reading on the old one before the
 * type changes, with IsChangingConnectionManager raised while this happens. Four dictionaries
 * keyed by client index collect what each client supports for recording, and each is folded into
 * one "allowed" flag. The session members pick the typed manager that matches the current type,
 * and HandleSession binds the current customer to the session of the device set just connected.
 */
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// Null until OnStartup assigns the result of VisuPressStart.CreateConnectionManagers, so
        /// any "current" accessor used before that throws.
        /// </summary>
        public IMatrixConnectionManager[] ArrayConnectionManager { get; private set; }

        public ConnectionManagerType CurrentConnectionManagerType { get; private set; } = ConnectionManagerType.Setup;

        /// <summary>
        /// The enum value is used as the array index directly. This works because
        /// CreateConnectionManagers sizes the array by the count of enum values and stores each
        /// manager at its type's integer.
        /// </summary>
        public IMatrixConnectionManager CurrentConnectionManager => ArrayConnectionManager[(int)CurrentConnectionManagerType];

        /// <summary>
        /// Raised by SetCurrentConnectionManagerIndex while the old manager stops reading. Its
        /// setter is public, so other code can also change it.
        /// </summary>
        public bool IsChangingConnectionManager { get; set; }

        /// <summary>
        /// These hard casts depend on the generic type CreateConnectionManagers put into each slot.
        /// A mismatch throws InvalidCastException when the property is read.
        /// </summary>
        public MatrixConnectionManager<MatrixDeviceSetInfo> Setup_ConnectionManager => (MatrixConnectionManager<MatrixDeviceSetInfo>)ArrayConnectionManager[(int)ConnectionManagerType.Setup];

        public MatrixConnectionManager<DeviceSetInfo_PlantaPress> PlantaPress_ConnectionManager => (MatrixConnectionManager<DeviceSetInfo_PlantaPress>)ArrayConnectionManager[(int)ConnectionManagerType.PlantaPress];

        public MatrixConnectionManager<DeviceSetInfo_SeatMat> SeatMat_ConnectionManager => (MatrixConnectionManager<DeviceSetInfo_SeatMat>)ArrayConnectionManager[(int)ConnectionManagerType.SeatMat];

        /// <summary>
        /// Makes the manager of connectionManagerType the current one; the one current before stops
        /// reading.
        /// </summary>
        public async Task<bool> SetCurrentConnectionManagerIndex(ConnectionManagerType connectionManagerType)
        {
            // If the type is already current, true comes back and nothing is stopped, so that
            // manager keeps reading.
            if (connectionManagerType == CurrentConnectionManagerType)
            {
                return true;
            }
            // The flag goes up before the first await, so code that runs while StopDataReading is
            // pending sees that a switch is in progress. The finally block lowers it even when the
            // stop throws.
            IsChangingConnectionManager = true;
            try
            {
                IMatrixConnectionManager previousConnectionManager = CurrentConnectionManager;
                if (previousConnectionManager != null)
                {
                    // Reading on the old manager has ended before the new one becomes current. If
                    // the stop throws, the type stays unchanged and the exception reaches the
                    // caller.
                    await previousConnectionManager.Measure.StopDataReading();
                }
                CurrentConnectionManagerType = connectionManagerType;
                // False only when the new type's slot in the array is null.
                return CurrentConnectionManager != null;
            }
            finally
            {
                IsChangingConnectionManager = false;
            }
        }

        #region Recording features of the connected devices
        /// <summary>
        /// Keyed by client index, and the setters use the indexer, so checking a client again
        /// overwrites its entry and each client counts once.
        /// </summary>
        private readonly Dictionary<int, bool> m_PlantaPress_MultiFileRecordingSupported = new Dictionary<int, bool>();
        private readonly Dictionary<int, bool> m_PlantaPress_TimerRecordingSupported = new Dictionary<int, bool>();
        private readonly Dictionary<int, bool> m_SeatMat_MultiFileRecordingSupported = new Dictionary<int, bool>();
        private readonly Dictionary<int, bool> m_SeatMat_TimerRecordingSupported = new Dictionary<int, bool>();

        /// <summary>
        /// Whether the client at clientIdx supports recording several files; set when its firmware
        /// is checked.
        /// </summary>
        public void PlantaPress_SetMultiFileRecordingSupported(int clientIdx, bool isSupported) => m_PlantaPress_MultiFileRecordingSupported[clientIdx] = isSupported;
        public void PlantaPress_SetTimerRecordingSupported(int clientIdx, bool isSupported) => m_PlantaPress_TimerRecordingSupported[clientIdx] = isSupported;
        public void SeatMat_SetMultiFileRecordingSupported(int clientIdx, bool isSupported) => m_SeatMat_MultiFileRecordingSupported[clientIdx] = isSupported;
        public void SeatMat_SetTimerRecordingSupported(int clientIdx, bool isSupported) => m_SeatMat_TimerRecordingSupported[clientIdx] = isSupported;

        /// <summary>
        /// True when every client checked supports it.
        /// </summary>
        public bool PlantaPress_MultiFileRecordingAllowed => m_PlantaPress_MultiFileRecordingSupported.Count > 0 && m_PlantaPress_MultiFileRecordingSupported.Values.All(isSupported => isSupported);
        public bool PlantaPress_TimerRecordingAllowed => m_PlantaPress_TimerRecordingSupported.Count > 0 && m_PlantaPress_TimerRecordingSupported.Values.All(isSupported => isSupported);
        public bool SeatMat_MultiFileRecordingAllowed => m_SeatMat_MultiFileRecordingSupported.Count > 0 && m_SeatMat_MultiFileRecordingSupported.Values.All(isSupported => isSupported);
        public bool SeatMat_TimerRecordingAllowed => m_SeatMat_TimerRecordingSupported.Count > 0 && m_SeatMat_TimerRecordingSupported.Values.All(isSupported => isSupported);
        #endregion

        #region Connection sessions
        /// <summary>
        /// Index of the current manager's active session, -1 for none.
        /// </summary>
        public int ActiveConnectionSessionIndex
        {
            get
            {
                // Setup and any other value fall through to the default branch.
                switch (CurrentConnectionManagerType)
                {
                    case ConnectionManagerType.PlantaPress: return PlantaPress_ConnectionManager.Sessions.CurrentActiveSessionIndex;
                    case ConnectionManagerType.SeatMat: return SeatMat_ConnectionManager.Sessions.CurrentActiveSessionIndex;
                    default: return Setup_ConnectionManager.Sessions.CurrentActiveSessionIndex;
                }
            }
        }

        public string ActiveConnectionSessionId
        {
            get
            {
                switch (CurrentConnectionManagerType)
                {
                    case ConnectionManagerType.PlantaPress: return PlantaPress_ConnectionManager.Sessions.CurrentActiveSessionId;
                    case ConnectionManagerType.SeatMat: return SeatMat_ConnectionManager.Sessions.CurrentActiveSessionId;
                    default: return Setup_ConnectionManager.Sessions.CurrentActiveSessionId;
                }
            }
        }

        /// <summary>
        /// TMatrixDeviceSetInfo must match the current manager's generic type, or the cast throws.
        /// </summary>
        public Task<bool> RemoveSession<TMatrixDeviceSetInfo>(string sessionId) where TMatrixDeviceSetInfo : MatrixDeviceSetInfo, new()
        {
            return ((MatrixConnectionManager<TMatrixDeviceSetInfo>)CurrentConnectionManager).Sessions.RemoveSession(sessionId);
        }

        /// <summary>
        /// With connection sessions enabled, the device set just connected becomes the session of
        /// the current customer; false when that failed.
        /// </summary>
        public async Task<bool> HandleSession<TMatrixDeviceSetInfo>() where TMatrixDeviceSetInfo : MatrixDeviceSetInfo, new()
        {
            // With sessions switched off or no customer selected there is nothing to bind, so this
            // counts as success.
            if (!VPResX.Settings.Default.ConnectionSessionEnabled || CurrentMasterData == null)
            {
                return true;
            }
            // The customer's Id, turned into a string, becomes the session id, and its short
            // display string is handed over with it.
            return await ((MatrixConnectionManager<TMatrixDeviceSetInfo>)CurrentConnectionManager).Sessions.SetSessionActive(CurrentMasterData.Id.ToString(), CurrentMasterData.MasterDataShortDisplayString);
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

using FtdiCommunication.MatrixSensor.Pressure;

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>
    /// Connection sessions of a connection manager (MatrixConnectionManager.Sessions): a labelled,
    /// coloured device set per session id (e.g. a patient). A session that becomes active keeps the
    /// device set connected then, so it can be connected again later.
    /// </summary>
    public class MatrixConnectionSessions<TMatrixDeviceSetInfo> : IConnectionSession<TMatrixDeviceSetInfo>
        where TMatrixDeviceSetInfo : MatrixDeviceSetInfo, new()
    {
        private readonly List<SessionInfo<TMatrixDeviceSetInfo>> m_sessions = new List<SessionInfo<TMatrixDeviceSetInfo>>();
        private readonly Func<MatrixDeviceSetInfo> m_connectedDeviceSet;
        private SessionInfo<TMatrixDeviceSetInfo> m_activeSession;

        public MatrixConnectionSessions(Func<MatrixDeviceSetInfo> connectedDeviceSet)
        {
            m_connectedDeviceSet = connectedDeviceSet;
        }

        public bool ExistSession(string sessionId)
        {
            return GetSession(sessionId) != null;
        }

        public SessionInfo<TMatrixDeviceSetInfo> GetSession(string sessionId)
        {
            lock (m_sessions) { return m_sessions.FirstOrDefault(s => s.SessionId == sessionId); }
        }

        public Task<bool> RemoveSession(string sessionId)
        {
            SessionInfo<TMatrixDeviceSetInfo> session = GetSession(sessionId);
            if (session == null)
                return Task.FromResult(false);
            lock (m_sessions) { m_sessions.Remove(session); }
            if (m_activeSession == session)
                m_activeSession = null;
            return Task.FromResult(true);
        }

        /// <summary>Makes the session (a new one for an unknown id) active; it keeps the connected device set.</summary>
        public Task<bool> SetSessionActive(string sessionId, string sessionLabel = "", Color? sessionColor = null)
        {
            SessionInfo<TMatrixDeviceSetInfo> session = GetSession(sessionId);
            if (session == null)
            {
                session = new SessionInfo<TMatrixDeviceSetInfo> { SessionId = sessionId };
                lock (m_sessions) { m_sessions.Add(session); }
            }
            session.SessionLabel = sessionLabel ?? "";
            if (sessionColor.HasValue)
                session.SessionColor = sessionColor.Value;
            TMatrixDeviceSetInfo connected = m_connectedDeviceSet() as TMatrixDeviceSetInfo;
            if (connected != null)
                session.DeviceSetInfo = connected;
            m_activeSession = session;
            return Task.FromResult(true);
        }

        public Task<SessionInfoCommunicationContainer> GetActiveSession()
        {
            SessionInfo<TMatrixDeviceSetInfo> session = m_activeSession;
            return Task.FromResult(session == null ? null : new SessionInfoCommunicationContainer
            {
                SessionId = session.SessionId, SessionLabel = session.SessionLabel, SessionColor = session.SessionColor, DeviceSetInfo = session.DeviceSetInfo
            });
        }

        public string CurrentActiveSessionId { get { return m_activeSession == null ? null : m_activeSession.SessionId; } }
        public string CurrentActiveSessionLabel { get { return m_activeSession == null ? null : m_activeSession.SessionLabel; } }
        public Color CurrentActiveSessionColor { get { return m_activeSession == null ? Colors.Transparent : m_activeSession.SessionColor; } }
        public SolidColorBrush CurrentActiveSessionColorBrush { get { return new SolidColorBrush(CurrentActiveSessionColor); } }

        public int CurrentActiveSessionIndex
        {
            get { lock (m_sessions) { return m_sessions.IndexOf(m_activeSession); } }
        }
    }

    /// <summary>
    /// A connection manager that is its own IConnectionSession (as the PlantaPress page casts its
    /// manager to restore a session); the sessions are those of Sessions. A type of its own, as the
    /// interface names WPF colours, which MatrixConnectionManager itself does without.
    /// </summary>
    public class MatrixConnectionManagerWithSessions<TMatrixDeviceSetInfo> : MatrixConnectionManager<TMatrixDeviceSetInfo>, IConnectionSession<TMatrixDeviceSetInfo>
        where TMatrixDeviceSetInfo : MatrixDeviceSetInfo, new()
    {
        public bool ExistSession(string sessionId) { return Sessions.ExistSession(sessionId); }
        public Task<bool> RemoveSession(string sessionId) { return Sessions.RemoveSession(sessionId); }
        public Task<bool> SetSessionActive(string sessionId, string sessionLabel = "", Color? sessionColor = null) { return Sessions.SetSessionActive(sessionId, sessionLabel, sessionColor); }
        public Task<SessionInfoCommunicationContainer> GetActiveSession() { return Sessions.GetActiveSession(); }
        public SessionInfo<TMatrixDeviceSetInfo> GetSession(string sessionId) { return Sessions.GetSession(sessionId); }
        public string CurrentActiveSessionId { get { return Sessions.CurrentActiveSessionId; } }
        public string CurrentActiveSessionLabel { get { return Sessions.CurrentActiveSessionLabel; } }
        public Color CurrentActiveSessionColor { get { return Sessions.CurrentActiveSessionColor; } }
        public SolidColorBrush CurrentActiveSessionColorBrush { get { return Sessions.CurrentActiveSessionColorBrush; } }
        public int CurrentActiveSessionIndex { get { return Sessions.CurrentActiveSessionIndex; } }
    }
}

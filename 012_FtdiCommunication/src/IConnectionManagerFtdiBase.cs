namespace FtdiCommunication
{
    /// <summary>
    /// Connection state shared by all FTDI connection managers: cancellation, per-connection
    /// signal strength (RSSI) and battery state (SOCI), and disturbed connections.
    /// </summary>
    public interface IConnectionManagerFtdiBase
    {
        /// <summary>Cancels all pending connection operations; true when cancellation was requested.</summary>
        bool CancelConnectionOperations();
        bool AreCancelConnectionOperationsRequested { get; }

        /// <summary>RSSI of the connection, 127 when unknown.</summary>
        sbyte GetRSSI(int nSensorConnectionIndex);
        /// <summary>Battery state of the connection, 255 when unknown.</summary>
        byte GetSOCI(int nSensorConnectionIndex);
        void ResetConnectionStateInfos();

        /// <summary>True when a reading connection has lost its client or sensor.</summary>
        bool IsAtLeastOneConnectionDisturbed { get; }
        bool IsConnectionDisturbed(int nSensorConnectionIndex);
    }
}

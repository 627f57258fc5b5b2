namespace MeasuringComponents
{
    /// <summary>
    /// Represents an event handler for receiving new visible data from Pressure Sensor/Moto/SeatMat/Cattle.
    /// </summary>
    public delegate void NewVizDataReceivedEvent(int sensorPositionId, byte[] imageDataArray, int imageArrayWidth, int imageArrayHeight);

    /// <summary>
    /// Represents an event handler for receiving new zone statistics.
    /// </summary>
    public delegate void NewZoneStatisticDataReceivedEvent(int visIdx, string zoneId, float maxPressure, float minPressure, float avgPressure, int pressureArea, double currentZoneMM2AreaOfPressure, double currentZonePercOfTotalAvgPressure);
}

using System;

using DorroRix.CoreTypes;

namespace MeasuringComponents.Pressure.MatrixSensor
{
  public interface IRecordInfo
  {
    /// <summary>
    /// The property has the same name as its type, DorroRixSensorType.
    /// </summary>
    DorroRixSensorType DorroRixSensorType { get; }
    double Version { get; }
  }
}

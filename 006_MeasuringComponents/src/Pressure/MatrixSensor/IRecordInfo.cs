using System;

using VisuPress.CoreTypes;

namespace MeasuringComponents.Pressure.MatrixSensor
{
  public interface IRecordInfo
  {
    /// <summary>
    /// The property has the same name as its type, VisuPressSensorType.
    /// </summary>
    VisuPressSensorType VisuPressSensorType { get; }
    double Version { get; }
  }
}

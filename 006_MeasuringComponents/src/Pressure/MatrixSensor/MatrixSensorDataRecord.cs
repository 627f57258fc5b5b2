using System.Threading.Tasks;

namespace MeasuringComponents.Pressure.MatrixSensor
{
  /// <summary>
  /// Loads record data from json file.
  /// </summary>
  internal delegate Task<T> LoadRecordDataAsyncDelegate<T>(string loadFrom) where T : MatrixSensorDataRecordBase, new();

  /// <summary>
  /// Saves record data from json file.
  /// </summary>
  internal delegate Task<bool> SaveRecordDataAsyncDelegate<T>(MatrixSensorDataRecordBase recordToSave, string saveTo, bool doOverwrite = true) where T : MatrixSensorDataRecordBase, new();

  /// <summary>
  /// Deletes record data from json file.
  /// </summary>
  internal delegate Task<bool> DeleteRecordDataAsyncDelegate(string deleteFrom);
}

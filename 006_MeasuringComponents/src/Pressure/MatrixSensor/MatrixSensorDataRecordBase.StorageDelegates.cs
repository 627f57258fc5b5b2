/*
 * Exposes saving, loading and deleting of records as static async delegates that forward to shared
 * helpers, with the generic helpers closed over this type.
 */
namespace MeasuringComponents.Pressure.MatrixSensor
{
    using System;
    using System.ComponentModel;
    using System.IO.Compression;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;

    using FtdiCommunication.MatrixSensor.Pressure;

    using VisuPress;
    using VisuPress.CoreTypes;

    public partial class MatrixSensorDataRecordBase : INotifyPropertyChanged, ILastModified
    {
        /// <summary>
        /// Not readonly, so internal code can replace it; the default passes the record, path and
        /// overwrite flag straight through.
        /// </summary>
        internal static SaveRecordDataAsyncDelegate<MatrixSensorDataRecordBase> SaveRecordAsync = async (rec, path, overwrite) => { return await SaveRecordDataAsync<MatrixSensorDataRecordBase>(rec, path, overwrite); };
        /// <summary>
        /// The loaded record comes back typed as this base class.
        /// </summary>
        internal static LoadRecordDataAsyncDelegate<MatrixSensorDataRecordBase> LoadRecordAsync = async (path) => { return await LoadRecordDataAsync<MatrixSensorDataRecordBase>(path); };
        /// <summary>
        /// The helper is not generic, so only the path is passed.
        /// </summary>
        internal static DeleteRecordDataAsyncDelegate DeleteRecordAsync = async (path) => { return await DeleteRecordDataAsync(path); };
    }
}

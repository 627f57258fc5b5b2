using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using VisuPress.Logging;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// The CSV export of the current record (ExportCsvRecordData): the files of each mat with
    /// their statistic files (006's record exporter); and the copy of the record as a record file.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        /// <summary>
        /// The sensor values of each mat (raw, and tared when a tara is set) with their statistic
        /// as the CSV options choose, the record info and the IMU values; one file per mat (see
        /// GetSpecificExportDataFileNames). True when they are written.
        /// </summary>
        private async Task<bool> ExportPlantarDataAsync(string fileName)
        {
            if (CurrentDataRecord == null)
                return false;
            var settings = CsvOptionsCtrl.CSVSettings;
            return await CurrentDataRecord.ExportDataCSVExt(fileName, true, IsTaraSet,
                settings.StatisticValues_Raw_CheckBoxIsChecked, settings.StatisticValues_Tared_CheckBoxIsChecked && IsTaraSet,
                true, CsvOptionsCtrl.UseIMU, null, m_bUseAbsoluteTimeStamps, ";");
        }

        /// <summary>
        /// Saves a copy of the current record as a record file where the user chooses; true when
        /// it is saved or the user cancels.
        /// </summary>
        private async Task<bool> StartRecExport()
        {
            if (CurrentDataRecord == null)
                return false;
            string extension = GeneralSettings.GetVisuPressRecordDataFileExtension();
            var dialog = new Microsoft.Win32.SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Title = GetPageStringResource("SaveExportRecDialogTitle"),
                Filter = string.Format(GetPageStringResource("SaveExportRecDialogFilter"), extension),
                FileName = Helpers.RegexUtil.RgxFilterInvalidFileName.Replace(CurrentDataRecord.GetRecordInfoString() ?? "", ""),
                DefaultExt = extension
            };
            if (dialog.ShowDialog() != true)
                return true;
            try
            {
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_SavingRecord"));
                return await MatrixSensorDataRecordBase.SaveRecordDataAsync<SeatMatDataRecord>(CurrentDataRecord, Path.ChangeExtension(dialog.FileName, extension), true);
            }
            finally
            {
                await HideWaitScreenAsync();
            }
        }
    }
}

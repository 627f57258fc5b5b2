/*
 * Loads a record into the measurement page by showing a loading message, clearing the stopping
 * flag and filling in a missing description. It then initializes the record list and, on success,
 * switches the record data app bar button on. If the list fails to initialize or an exception
 * occurs, an error dialog is shown and false is returned. The wait screen is hidden on every path,
 * and a benchmark times the whole run.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressBaseComponents;
using System;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Cursors = System.Windows.Input.Cursors;
using System.Windows.Controls;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase
    {
        #region Record data

        /// <summary>
        /// Starts the record data loading process.
        /// </summary>
        /// <returns>Returns true, if the record list was successfully initialized.</returns>
        private async Task<Boolean> StartLoadRecordData(UInt64 recordIDToLoad, Boolean selectAndExpandRecordInList, Boolean loadRecordFromFile, Boolean openFileDialog)
        {
            // The benchmark is stopped in the finally block, so the timing covers both success and
            // failure.
            Benchmark benchmark = new Benchmark("StartLoadRecordData");
            // This stays false unless InitRecordList reports success, and the catch block forces
            // it back to false.
            Boolean result = false;

            try
            {
                await ChangeWaitScreenMessageAsync(GetPageStringResource("WaitScreenMsg_LoadingRecord"));

                this.m_IsRecordStopping = false;

                // Eventuell muss der Langtext noch übernommen werden.
                if ((this.CurrentDataRecord.RecordDescription == null) || (this.CurrentDataRecord.RecordDescription == ""))
                {
                    // A null or empty description is replaced by the record's info string before
                    // the record list is initialized.
                    this.CurrentDataRecord.RecordDescription = this.CurrentDataRecord.GetRecordInfoString();
                }

                //Initialisiert die Record Liste.
                Boolean initResult = await this.InitRecordList(false);
                // Only a true init result toggles the record data button on and makes the method
                // return true.
                if (initResult)
                {
                    await ToggleAppBarButton(this.RecordDataButton, AppPageBase.ToggleStatus.On);
                    result = true;
                }
                else
                {
                    await new ErrorMessageDialog(GetPageStringResource("InitRecordListFailedDialogText"),
                                                 GetPageStringResource("InitRecordListFailedDialogTitle")).ShowAsync();
                    await HideWaitScreenAsync();
                    result = false;
                }
            }
            catch (Exception e)
            {
                // The exception path logs first and uses the play view dialog texts, not the
                // record list texts.
                await Logger.LogExceptionAsync("Could not read record data!", e);

                await new ErrorMessageDialog(GetPageStringResource("InitPlayViewFailedDialogText"),
                                             GetPageStringResource("InitPlayViewFailedDialogTitle")).ShowAsync();
                await HideWaitScreenAsync();
                result = false;
            }
            finally
            {
                benchmark.Stop(true);

                // This runs on every path, including after an exception.
                await HideWaitScreenAsync();
            }

            return result;
        }
        #endregion

    }
}

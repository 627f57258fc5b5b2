/*
 * Starts loading the current data record on the measurement page while a wait screen shows a
 * loading message. It fills in a missing record description, then initialises the record list. If
 * that fails, it shows an error dialog and returns false. If it succeeds, it turns on the record
 * data app bar button. A benchmark times the whole run.
 */
using System;
using System.Threading.Tasks;
using Helpers;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase,
                                        ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin,
                                        ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin,
                                        ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Returns true only when InitRecordList succeeds and the button toggle completes without
        /// throwing. A failed init or any exception gives false.
        /// </summary>
        private async Task<bool> StartUserReadDataAsync()
        {
            Benchmark loadBenchmark = new Benchmark("StartLoadRecordData");

            try
            {
                await ChangeWaitScreenMessageAsync(GetPageStringResource("WaitScreenMsg_LoadingRecord"));
                m_IsRecordStopping = false;

                // A null or empty description is replaced by the record's info string before the
                // record list is built.
                if (CurrentDataRecord.RecordDescription == null || CurrentDataRecord.RecordDescription == "")
                    CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();

                bool initSuccesful = await InitRecordList(false, null);

                if (!initSuccesful)
                {
                    ErrorMessageDialog dialog = new ErrorMessageDialog(GetPageStringResource("InitRecordListFailedDialogText"), GetPageStringResource("InitRecordListFailedDialogTitle"));
                    await dialog.ShowAsync();
                    await HideWaitScreenAsync(false);
                    return false;
                }

                // activate record data button
                await this.ToggleAppBarButton(RecordDataButton, AppPageBase.ToggleStatus.On);
                return initSuccesful;
            }
            catch (Exception loadException)
            {
                // Any exception from the awaited steps lands here, including one thrown while
                // changing the message. It is logged and the play-view failure dialog is shown.
                await Logger.LogExceptionAsync("Could not read record data!", loadException);
                ErrorMessageDialog dialog = new ErrorMessageDialog(GetPageStringResource("InitPlayViewFailedDialogText"), GetPageStringResource("InitPlayViewFailedDialogTitle"));
                await dialog.ShowAsync();
                await HideWaitScreenAsync(false);
                return false;
            }
            finally
            {
                // The finally block runs on every path, including the early returns, so the
                // benchmark is always stopped and the wait screen hidden. On the failure and
                // exception paths, the wait screen is therefore hidden twice.
                loadBenchmark.Stop(true);

                // Hide wait screen
                await HideWaitScreenAsync(false);
            }
        }
    }
}

using System;
using System.Windows;
using VisuPress.Logging;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Click handlers of the view (Measurement.xaml) that hand on to the page's jobs.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region Start view
        private void StartLiveViewButton_Click(object sender, RoutedEventArgs e)
        {
            StartLiveViewButton_ClickAsync();
        }

        private async void RefreshConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations();
                await StartConnectionView(true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RefreshConnectionButton_Click() failed!", ex);
            }
        }

        /// <summary>Downloads the records selected in the list of the mat's records.</summary>
        private void DownloadDevRecordButton_Click(object sender, RoutedEventArgs e)
        {
            StartViewBtn_ClickAsync();
        }

        /// <summary>Removes the records selected in the list of the mat's records from the mat.</summary>
        private async void RemoveDevRecordButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (!SeatMat_IsAsyncStartViewBtnClickFinished)
                    return;
                SeatMat_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                await SelectionFinishedForDownload(SelectedDevRecordItems, FileSelectionResultType.RemoveAndReload);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveDevRecordButton_Click() failed!", ex);
            }
            finally
            {
                SeatMat_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        private async void RefreshDevRecordListButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await LoadDevRecordList();
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RefreshDevRecordListButton_Click() failed!", ex);
            }
        }
        #endregion

        #region Command bar
        /// <summary>The record button's option: opens or closes the record time flyout.</summary>
        private void RecordButtonOption_Click(object sender, RoutedEventArgs e)
        {
            IsRecordButtonOptionClicked = true;
            RecordDataButton_Click(sender, e);
        }

        private void MasspointsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowMasspointsOnVisualizer = !ShowMasspointsOnVisualizer;
        }

        private void LiveCopButton_Click(object sender, RoutedEventArgs e)
        {
            ShowLiveCop = !ShowLiveCop;
            ToggleLiveCopButton();
        }

        /// <summary>Switches the mode in which a click on the mat sets a reference marker.</summary>
        private void SetReferenceMarkerModeButton_Click(object sender, RoutedEventArgs e)
        {
            IsSetFlagMode = !IsSetFlagMode;
        }
        #endregion
    }
}

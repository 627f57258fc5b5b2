using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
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

        /// <summary>Opens the record double-clicked in the list of the master data's records.</summary>
        private async void DBRecordListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DBRecordListView.SelectedItem is MeasuringComponents.RecordInfo recordInfo)
                await RecordSelectionFinished(recordInfo, RecordSelectionScreenAction.Open);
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

        /// <summary>Turns the mat's view by a quarter.</summary>
        private void RotateButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_arrVisCtrls == null)
                return;
            foreach (var visCtrl in m_arrVisCtrls.Where(c => c != null))
                visCtrl.RotationAngle = (visCtrl.RotationAngle + 90) % 360;
        }

        /// <summary>Switches the mode in which a click on the mat sets a reference marker.</summary>
        private void SetReferenceMarkerModeButton_Click(object sender, RoutedEventArgs e)
        {
            IsSetFlagMode = !IsSetFlagMode;
        }

        /// <summary>Sets a live marker at this moment of the live view or the running record.</summary>
        private async void AddLiveMarkerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_LiveMarkerList.Insert(0, new LiveMarkerItem(string.Format(GetPageStringResource("LiveMarkerLabelFormat"), m_LiveMarkerList.Count + 1), "") { IsMarker = true });
                UpdateLiveMarkerListVisibility();
                DateTime? recordStartUtc = ConnectionManager.Record.CurrentRecordTimeStampUtc;
                if (IsRecordModeRunning && recordStartUtc.HasValue)
                    await SaveLiveMarkerList(recordStartUtc);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("AddLiveMarkerButton_Click() failed!", ex);
            }
        }
        #endregion

        #region Mat view
        /// <summary>
        /// In the reference marker mode a click on the mat of the played record sets a reference
        /// marker at the shown frame; the record is saved with it.
        /// </summary>
        private async void VisCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsSetFlagMode || !IsPlayModeRunning || CurrentDataRecord == null || m_arrFramesTimeKeyLine.Length == 0)
                return;
            try
            {
                TimeSpan timeOffset = m_arrFramesTimeKeyLine[CurrentFrame];
                int referenceMarkerCount = CurrentDataRecord.RemarkList.Count(r => r.MarkerType == MarkerType.ReferenceMarker);
                CurrentDataRecord.RemarkList.Add(new RemarkItem(string.Format(GetPageStringResource("ReferenceMarkerLabelFormat"), referenceMarkerCount + 1), "")
                {
                    IsMarker = true,
                    MarkerType = MarkerType.ReferenceMarker,
                    CreationDateTime = CurrentDataRecord.TimeStamp.ToUniversalTime() + timeOffset,
                    TimeOffset = timeOffset,
                    Tag = new ReferenceMarkerData()
                    {
                        ReferenceMarkerType = CurrentDeviceSetInfo.GetHorizontalPosition(0) == FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Right ? ReferenceMarkerType.Type1 : ReferenceMarkerType.Type0,
                        SensorValue = Device0OverallMaxPressure,
                        SensorValueUnit = PressureUnitText
                    }
                });
                await LoadRemarkListFromCurrentDataRecord();
                await SwitchFlagMarkerVisibility();
                if (!VisuPressApp.UseDataBaseServer)
                    await SaveCurrentRecordDataAsync(null, true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("VisCanvas_MouseLeftButtonUp() failed!", ex);
            }
        }
        #endregion
    }
}

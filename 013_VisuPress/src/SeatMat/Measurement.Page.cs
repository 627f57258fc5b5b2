/*
 * Draws each mat stream's frame onto its visualization control and keeps the views around it in
 * step: mass point trails, the first stream's statistic, the scale, the max-line charts and the
 * markers. Frames come from m_arrLiveFrames in live mode, or from m_arrClientsFrameSensorValueLine
 * at CurrentFrame while a record is played (GetRecordFrame). Each stream index is mapped by
 * GetVisualizationPos to a visualizer slot and coloured between ScaleStartValue and MAXSCALE.
 * InitVisualizationView must have put visualizers into VizViewSingleton first, because
 * RefreshCompleteVisDev skips every slot without one. Scale changes, CoP toggling and
 * reinitialisation all end in RefreshCompleteVisDev.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Direct2D.Controls.Charts;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// The page's views: visualisation and charts, scale, command bar and markers.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region Page
        /// <summary>
        /// Redraws from the frames already kept (live or played), so the image comes back without
        /// waiting for new data.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // A minimized window draws nothing; the views are redrawn when it comes back.
            if (VisuPressApp.MainWindow.WindowState != WindowState.Minimized)
                RefreshCompleteVisDev();
        }

        /// <summary>
        /// Live data of the mats is handled while the page is loaded.
        /// </summary>
        private void SubscribeAllDataProcessingEventHandler()
        {
            // Removing first keeps the handlers from being attached twice when the page subscribes
            // again, so each pressure or IMU frame is handled once.
            UnsubscribeAllDataProcessingEventHandler();
            ConnectionManager.Measure.OnNewPressureData += ConnectionManager_OnNewPressureData;
            ConnectionManager.Measure.OnNewIMUData += ConnectionManager_OnNewIMUData;
        }

        private void UnsubscribeAllDataProcessingEventHandler()
        {
            // Removing a handler that is not attached does nothing in C#, so this can be called at
            // any time, also before any subscription.
            ConnectionManager.Measure.OnNewPressureData -= ConnectionManager_OnNewPressureData;
            ConnectionManager.Measure.OnNewIMUData -= ConnectionManager_OnNewIMUData;
        }

        private void DisableStartViewButtons()
        {
            // The close button is switched through a page property, the other four buttons
            // directly on their controls.
            CmdCloseLiveViewButton_IsEnabled = false;
            RemoveRecordButton.IsEnabled = false;
            DownloadRecordButton.IsEnabled = false;
            StartLiveViewButton.IsEnabled = false;
            RefreshDevRecordListButton.IsEnabled = false;
        }

        /// <summary>
        /// Marks a command bar button as the one to use next.
        /// </summary>
        private void HighlightingButton(Button button, Brush borderBrush, double borderThickness, SolidColorBrush background, SolidColorBrush foreground)
        {
            // Returns early only when highlighting is off and the start view is in use; with
            // highlighting off but no start view the button is still styled.
            if (!UseHighlightning && UseMeasurementStartView)
                return;
            button.BorderBrush = borderBrush;
            button.BorderThickness = new Thickness(borderThickness);
            button.Background = background;
            button.Foreground = foreground;
        }

        private void DehighlightingButton(Button button)
        {
            // ClearValue removes the local values set by HighlightingButton or ToggleAppBarButton,
            // so the button falls back to its style.
            button.ClearValue(Control.BorderBrushProperty);
            button.ClearValue(Control.BorderThicknessProperty);
            button.ClearValue(Control.BackgroundProperty);
            button.ClearValue(Control.ForegroundProperty);
        }

        private void DeinitializeCommandBar()
        {
            BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
            BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;
            RecordButtonOption_Flyout.IsOpen = false;
            ScanRateOption_Flyout.IsOpen = false;
            DehighlightingButton(DownloadRecordDataButton);
            DehighlightingButton(LiveViewButton);
            DehighlightingButton(HistoryViewButton);
        }

        /// <summary>
        /// Shows on a command bar button what its mode does now.
        /// </summary>
        private Task ToggleAppBarButton(Button button, Talmevio.AppConstructionKit.AppPage.AppPageBase.ToggleStatus status)
        {
            // Runs on the UI thread through the dispatcher, so it can be called from data threads;
            // the returned task completes once the button has been changed.
            return Dispatcher.InvokeAsync(() =>
            {
                button.Tag = status;
                // Stop and Off take the button back to its style; every other status gets the
                // pressed background resource.
                if (status == Talmevio.AppConstructionKit.AppPage.AppPageBase.ToggleStatus.Stop || status == Talmevio.AppConstructionKit.AppPage.AppPageBase.ToggleStatus.Off)
                    DehighlightingButton(button);
                else
                    button.Background = FindResource("CmdBarBtnDownBackground") as Brush;
            }).Task;
        }
        #endregion

        #region Visualisation
        /// <summary>
        /// Creates the visualizers of the device set that is shown: the loaded record's in play
        /// mode, the connected mats' otherwise.
        /// </summary>
        private async Task<bool> InitVisualizationView()
        {
            // Read once so the whole loop works on the same device set.
            var deviceSetInfo = CurrentDeviceSetInfo;
            if (VizViewSingleton == null || deviceSetInfo == null)
                return false;

            bool bRes = true;
            // Bounded by both counts: with 3 sensor connections and 2 visualizer slots only
            // streams 0 and 1 get visualizers.
            for (int streamIdx = 0; streamIdx < deviceSetInfo.SensorConnectionCount && streamIdx < VizViewSingleton.VisualizationCount; streamIdx++)
            {
                // An undefined stream keeps whatever visualizer its slot already has.
                if (!deviceSetInfo.IsSensorDataDefined(streamIdx))
                    continue;
                int visIdx = (int)deviceSetInfo.GetVisualizationPos(streamIdx);
                // A slot is rebuilt unless it is initialized and already holds equal sensor data;
                // ForceReInit rebuilds every defined slot.
                if (!ForceReInit && VizViewSingleton.IsVisualizerInitialized(visIdx)
                    && VizViewSingleton.GetVisualizer(visIdx).SensorDataInfos == deviceSetInfo.GetSensorDataByIndex(streamIdx))
                    continue;
                var visualizer = new SensorVisualizationBase(visIdx, null, m_nSupport);
                // One failed initialization makes the result false, but the loop goes on and the
                // visualizer is stored all the same.
                bRes &= await visualizer.Initalize(deviceSetInfo.GetSensorDataByIndex(streamIdx));
                VizViewSingleton.SetVisualizer(visIdx, visualizer);
            }
            // One new presenter per sensor connection on every call, also for streams skipped
            // above.
            framePresenters = Enumerable.Range(0, deviceSetInfo.SensorConnectionCount).Select(i => new SensorFramePresenter()).ToArray();
            return bRes;
        }

        private async Task ReInitVisualisation()
        {
            // Visualizers first, then the statistic is zeroed, so the redraw already uses the new
            // visualizers.
            await InitVisualizationView();
            ResetCompleteStatisticNow();
            RefreshCompleteVisDev();
        }

        private async Task ResetCompleteVisualization()
        {
            // An empty array makes RefreshCompleteVisDev draw nothing in live mode until new
            // frames arrive.
            m_arrLiveFrames = new float[0][];
            if (m_arrVisCtrls != null)
                foreach (var ctrl in m_arrVisCtrls.Where(c => c != null))
                    ctrl.ResetVisualization(Colors.White);
            ClearCopCtrlsMassPoints();
            ResetCompleteStatisticNow();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Draws the frames that are shown now: the live frames, or the current frame of the
        /// record while it is played.
        /// </summary>
        private void RefreshCompleteVisDev()
        {
            if (m_arrVisCtrls == null || VizViewSingleton == null)
                return;
            // Played records show the frame at CurrentFrame; otherwise the last live frames are
            // drawn.
            float[][] frames = IsPlayModeRunning ? GetRecordFrame(CurrentFrame) : m_arrLiveFrames;
            var deviceSetInfo = CurrentDeviceSetInfo;
            if (frames == null || deviceSetInfo == null)
                return;
            // Stream index and visualizer slot can differ: stream 0 placed at position 1 is drawn
            // into m_arrVisCtrls[1].
            for (int streamIdx = 0; streamIdx < frames.Length; streamIdx++)
            {
                if (frames[streamIdx] == null || !deviceSetInfo.IsSensorDataDefined(streamIdx))
                    continue;
                int visIdx = (int)deviceSetInfo.GetVisualizationPos(streamIdx);
                // Skips slots that have no control or no initialized visualizer, so a half-built
                // view draws only what it can.
                if (visIdx >= m_arrVisCtrls.Length || m_arrVisCtrls[visIdx] == null || !VizViewSingleton.IsVisualizerInitialized(visIdx))
                    continue;
                // Tared values feed the image and the statistic; the mass point gets the raw frame
                // and tares it itself.
                float[] values = ShowTara ? TaraValues(deviceSetInfo, streamIdx, frames[streamIdx]) : frames[streamIdx];
                // A one-stream analyse frame per stream, coloured between ScaleStartValue and
                // MAXSCALE; a null image leaves the old picture while mass points and the update
                // still run.
                var image = new MatrixSensorsAnalyseFrame(new float[][] { values }, ScaleStartValue, MAXSCALE)
                    .GetSensorBitmapImage(0, visIdx, ref VizViewSingleton, ScaleStartValue, MAXSCALE);
                if (image != null)
                    m_arrVisCtrls[visIdx].ShowImage(image);
                ShowMassPointsOnVisualization(visIdx, deviceSetInfo.GetSensorDataByIndex(streamIdx)?.SensorThresholdParameters, frames[streamIdx]);
                m_arrVisCtrls[visIdx].UpdateContent();
                // Only stream 0 feeds the Device0 statistic, with the same tared or raw values
                // that were drawn.
                if (streamIdx == 0)
                    UpdateDevice0Statistic(values);
            }
        }

        /// <summary>
        /// The mass point of the shown frame on the mat's view: its trail over the last
        /// MaxMasspointsOnVisualizerDefinedByTime milliseconds (mass points), or the point alone
        /// (centre of pressure); tared when the tara is shown.
        /// </summary>
        private void ShowMassPointsOnVisualization(int visIdx, SensorThresholdParameters thresholds, float[] values)
        {
            var visCtrl = m_arrVisCtrls[visIdx];
            // The control draws mass points when either the trail or the CoP is switched on.
            visCtrl.ShowMasspoints = ShowMasspointsOnVisualizer || ShowLiveCop;
            // Nothing is drawn for a slot whose trail cache or timestamp array is not set up.
            if (!visCtrl.ShowMasspoints || m_arrMassPointsOnVisCache == null || visIdx >= m_arrMassPointsOnVisCache.Length || m_arrVisMasspointTimestamps[visIdx] == null)
                return;
            // The point is tared only when the tara is shown and thresholds exist.
            Point? point = VizViewSingleton.GetVisualizer(visIdx).FastCalculateCurrentMasspoint(values, thresholds, ShowTara && thresholds != null);
            List<Point2F> trail = m_arrMassPointsOnVisCache[visIdx].ToList();
            if (point.HasValue)
            {
                // In play mode the time is the record start plus the frame's offset, so the
                // trail's time window follows the record and not the wall clock.
                DateTime timeStamp = IsPlayModeRunning ? CurrentDataRecord.TimeStamp + m_arrFramesTimeKeyLine[CurrentFrame] : DateTime.Now;
                // The timestamps are updated by ref and the returned trail is limited by time; the
                // cache changes only when a point was found.
                trail = HandleMasspointsByTime(ref m_arrVisMasspointTimestamps[visIdx], trail, timeStamp, MassPoint(point), MaxMasspointsOnVisualizerDefinedByTime);
                m_arrMassPointsOnVisCache[visIdx] = trail.ToArray();
            }
            // Trail mode shows the whole trail; CoP alone shows the newest point, or an empty list
            // when none was found.
            visCtrl.MasspointHistory = ShowMasspointsOnVisualizer ? trail : point.HasValue ? new List<Point2F>() { MassPoint(point) } : new List<Point2F>();
        }

        private static float[] TaraValues(MatrixDeviceSetInfo deviceSetInfo, int streamIdx, float[] values)
        {
            var thresholds = deviceSetInfo.GetSensorDataByIndex(streamIdx)?.SensorThresholdParameters;
            // Without thresholds the frame is returned untared.
            return thresholds == null ? values : thresholds.TaraSensorValues(values);
        }

        /// <summary>
        /// The frame of each stream of the current record at the given index.
        /// </summary>
        private float[][] GetRecordFrame(int frameIndex)
        {
            // Null when no record is loaded; callers then draw or show nothing.
            if (m_arrClientsFrameSensorValueLine == null)
                return null;
            // A stream gets null when its line is missing or the index is outside it: index 10 on
            // a line of 8 frames yields null, and callers skip that stream.
            return m_arrClientsFrameSensorValueLine
                .Select(line => line != null && frameIndex >= 0 && frameIndex < line.Length ? line[frameIndex] : null).ToArray();
        }

        private void UpdateDevice0Statistic(float[] values)
        {
            // With no sensor data the area is 0.
            var statistic = new FrameStatistic(values, null, CurrentDeviceSetInfo?.GetSensorDataByIndex(0)?.SensorSurfaceAreaInMM2 ?? 0);
            Device0OverallMaxPressure = statistic.MaxPressure;
            Device0OverallMinPressure = statistic.MinPressure;
            Device0OverallAvgPressure = statistic.AvgPressure;
            Device0OverallAvgPressureArea = statistic.PercPressureArea;
            // mm² divided by 100 gives cm²: 2500 mm² becomes 25 cm².
            Device0OverallAvgPressureAreaCM2 = statistic.PressureAreaMM2 / 100.0;
        }

        private void SetCompleteVisDevVisible()
        {
            if (m_arrVisCtrlsCanvas != null)
                foreach (var canvas in m_arrVisCtrlsCanvas)
                    canvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// With false only the shown values are zeroed and the selected analyse frames are kept.
        /// </summary>
        private void ResetCompleteStatisticNow(bool resetAnalyseFrames = true)
        {
            Device0OverallMaxPressure = 0;
            Device0OverallMinPressure = 0;
            Device0OverallAvgPressure = 0;
            Device0OverallAvgPressureArea = 0;
            Device0OverallAvgPressureAreaCM2 = 0;
            if (resetAnalyseFrames)
            {
                m_Analyse_CurrentlySelectedFrameRaw = null;
                m_Analyse_CurrentlySelectedFrameTared = null;
            }
        }

        /// <summary>
        /// Shows on the CoP button and on the mat whether the centre of pressure is shown: the
        /// seat mat has no second sensor for a centre of pressure between two sensors, so it is
        /// the mat's own, drawn on the mat view (RefreshCompleteVisDev).
        /// </summary>
        private void ToggleLiveCopButton()
        {
            // Stores the state in LiveCopWasActive before the button and the view are updated.
            LiveCopWasActive = ShowLiveCop;
            // Off sets a transparent background instead of clearing it.
            LiveCopButton.Background = ShowLiveCop ? (Brush)FindResource("CmdBarBtnDownBackground") : new SolidColorBrush(Colors.Transparent);
            NotifyPropertyChanged(nameof(IsCopSelected));
            RefreshCompleteVisDev();
        }

        private void UnsubscribeTooltipsToImageEvents()
        {
            if (m_arrVisCtrlsCanvas != null)
                foreach (var canvas in m_arrVisCtrlsCanvas)
                    canvas.MouseMove -= VisCanvas_MouseMove;
        }

        private void SubscribeTooltipsToImageEvents()
        {
            // Removing first keeps one MouseMove handler per canvas however often this runs.
            UnsubscribeTooltipsToImageEvents();
            if (m_arrVisCtrlsCanvas != null)
                foreach (var canvas in m_arrVisCtrlsCanvas)
                    canvas.MouseMove += VisCanvas_MouseMove;
        }

        /// <summary>
        /// The tooltip of the visualisation shows the pressure under the mouse pointer.
        /// </summary>
        private void VisCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var canvas = (FrameworkElement)sender;
            // The canvas's position in the canvas array selects the visualizer.
            int visIdx = Array.IndexOf(m_arrVisCtrlsCanvas, sender);
            // Values come from the record's current frame, so with no record lines loaded no
            // tooltip is set.
            float[][] frames = GetRecordFrame(CurrentFrame);
            if (visIdx < 0 || frames == null || visIdx >= frames.Length || frames[visIdx] == null || !VizViewSingleton.IsVisualizerInitialized(visIdx))
                return;
            var visualizer = VizViewSingleton.GetVisualizer(visIdx);
            Point pos = e.GetPosition(canvas);
            // Canvas units to image pixels: x 100 on a 400-wide canvas with a 64-pixel-wide image
            // gives pixel 16; Math.Max(1, …) avoids dividing by zero before layout.
            var pixel = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2U(
                (uint)(pos.X * visualizer.VisualizationImageSize.Width / Math.Max(1, canvas.ActualWidth)),
                (uint)(pos.Y * visualizer.VisualizationImageSize.Height / Math.Max(1, canvas.ActualHeight)));
            // One decimal followed by the pressure unit.
            canvas.ToolTip = string.Format("{0:0.0} {1}", visualizer.ReturnSensorValueFromPixel(pixel, frames[visIdx], ScaleStartValue, MAXSCALE), PressureUnitText);
        }

        /// <summary>
        /// Takes the highlighting off a row (or all rows) of the statistic view of a
        /// visualization; the page has the view of the first mat (0).
        /// </summary>
        private void ResetStatisticViewRowHighlighting(StatisticViewRow row, int visIdx)
        {
            // Only visualization 0 has statistic rows on this page.
            if (visIdx != 0)
                return;
            TextBlock[] rows = { Device0MaxPressureRow, Device0MinPressureRow, Device0AvgPressureRow, Device0AreaRow };
            // All clears the four rows; any other value is used as an index into this array, so
            // the enum's order must match it.
            foreach (TextBlock rowText in row == StatisticViewRow.All ? rows : new[] { rows[(int)row] })
                rowText.ClearValue(TextBlock.BackgroundProperty);
        }

        /// <summary>
        /// The flag markers are shown while a played record is paused: a flag at the maximum of
        /// each reference marker's frame.
        /// </summary>
        private async Task SwitchFlagMarkerVisibility()
        {
            // Derived each time: no play mode gives None, otherwise Play or Pause from IsPlaying.
            CurrentPlayMode = IsPlayModeRunning ? (IsPlaying ? PlayMode.Play : PlayMode.Pause) : PlayMode.None;
            // Cleared on every call, so the flags vanish as soon as the record plays or play mode
            // ends.
            FlagMarkerCanvas.Children.Clear();
            var deviceSetInfo = CurrentDeviceSetInfo;
            if (CurrentPlayMode != PlayMode.Pause || deviceSetInfo == null)
                return;
            // Flags are only placed on the first stream's visualizer.
            int visIdx = (int)deviceSetInfo.GetVisualizationPos(0);
            if (!VizViewSingleton.IsVisualizerInitialized(visIdx))
                return;
            var imageSize = VizViewSingleton.GetVisualizer(visIdx).VisualizationImageSize;
            // A null result is taken as no markers.
            ReferenceMarkerItem[] markers = await GetReferenceMarker(null) ?? new ReferenceMarkerItem[0];
            for (int i = 0; i < markers.Length; i++)
            {
                // Markers outside the record are skipped, but i still counts, so each flag number
                // stays the marker's position in the list.
                if (markers[i].FrameIndex < 0 || markers[i].FrameIndex >= CurrentDataRecord.FrameCount)
                    continue;
                Point max = SensorFramePresenter.MaximumPosition(0, visIdx, VizViewSingleton, CurrentDataRecord, markers[i].FrameIndex);
                var flag = new FlagMarker() { Flag = i, Width = 24, Height = 24 };
                // Image pixels to canvas units; the top is moved up by the flag's height so its
                // lower edge sits on the maximum.
                Canvas.SetLeft(flag, max.X * FlagMarkerCanvas.ActualWidth / Math.Max(1, imageSize.Width));
                Canvas.SetTop(flag, max.Y * FlagMarkerCanvas.ActualHeight / Math.Max(1, imageSize.Height) - flag.Height);
                FlagMarkerCanvas.Children.Add(flag);
            }
        }
        #endregion

        #region Scale
        private void CallScaleChangedWithoutWaiting()
        {
            // The task is discarded, so the caller does not wait for the redraw.
            _ = ScaleChanged(false);
        }

        /// <summary>
        /// The current record takes the scale, and the views are drawn with it.
        /// </summary>
        private async Task ScaleChanged(bool storeAsDefault)
        {
            if (CurrentDataRecord != null)
            {
                // The record keeps the Nm scale fields; the defaults below come from MINSCALE and
                // MAXSCALE.
                CurrentDataRecord.MinNmScale = m_MinNmScale;
                CurrentDataRecord.MaxNmScale = m_MaxNmScale;
            }
            if (storeAsDefault)
            {
                VPResX.Settings.Default.VisuPressMinScale = MINSCALE;
                VPResX.Settings.Default.VisuPressMaxScale = MAXSCALE;
            }
            // The redraw runs on the UI thread and is awaited before ScaleStartValue is announced.
            await Dispatcher.InvokeAsync(RefreshCompleteVisDev);
            NotifyPropertyChanged(nameof(ScaleStartValue));
        }

        /// <summary>
        /// Automatic scale: the maximum follows the highest value of the shown frames.
        /// </summary>
        private void AutoMaxButton_Click(object sender, RoutedEventArgs e)
        {
            float[][] frames = IsPlayModeRunning ? GetRecordFrame(CurrentFrame) : m_arrLiveFrames;
            float max = SeatMatScale.AutoMaximum(frames, MINSCALE);
            // Only a maximum above MINSCALE is taken, so the scale never inverts: with MINSCALE 5
            // a result of 3 leaves MAXSCALE unchanged.
            if (max > MINSCALE)
                MAXSCALE = max;
        }

        /// <summary>
        /// Automatic scale: the minimum follows the lowest value of the shown frames.
        /// </summary>
        private void AutoMinButton_Click(object sender, RoutedEventArgs e)
        {
            float[][] frames = IsPlayModeRunning ? GetRecordFrame(CurrentFrame) : m_arrLiveFrames;
            float min = SeatMatScale.AutoMinimum(frames);
            // Only a minimum below MAXSCALE is taken, for the same reason.
            if (min < MAXSCALE)
                MINSCALE = min;
        }
        #endregion

        #region Charts
        private void InitializeGaitProfileChart(int startFrame, int frameCount)
        {
            if (GaitProfileChartCtrl == null || CurrentDataRecord == null)
                return;
            float[][] maxLine = new float[m_arrClientsFrameSensorValueLine.Length][];
            // Each stream's window is cut down to one maximum per frame, empty frames counting 0:
            // start 100 and count 50 give the maxima of frames 100 to 149.
            for (int s = 0; s < maxLine.Length; s++)
                maxLine[s] = m_arrClientsFrameSensorValueLine[s]?.Skip(startFrame).Take(frameCount).Select(f => f == null || f.Length == 0 ? 0 : f.Max()).ToArray() ?? new float[0];
            // the seat mat is one stream: its maximum line is the chart's first (left) line
            GaitProfileChartCtrl.CurrentChartData_LeftValues = maxLine.Length > 0 ? maxLine[0] : new float[0];
            // The preview is cleared here and calculated again on the next rendered frame.
            GaitProfileChartCtrl.StartRender();
            // the preview of this record is calculated on the next rendered frame (CompositionTarget_Rendering)
            ChartPreviewCtrl?.ClearPreview();
            // The window size is kept before the markers are placed.
            m_ChartItemsSize = frameCount;
            UpdateGeneralMarkerInCharts();
            UpdateGeneralMarkerAreasInCharts();
        }

        private void SetGaitProfilePreview(int chartItemsSize)
        {
            if (ChartPreviewCtrl == null)
                return;
            // The preview covers the whole record, not only the chart's window; its size is at
            // least 1.
            float[][] maxLine = m_arrClientsFrameSensorValueLine.Select(line => line?.Select(f => f == null || f.Length == 0 ? 0 : f.Max()).ToArray() ?? new float[0]).ToArray();
            ChartPreviewCtrl.CalculatePreview(maxLine, Math.Max(1, chartItemsSize));
        }

        /// <summary>The markers of the record and the cutting markers in both charts.</summary>
        private void UpdateGeneralMarkerInCharts()
        {
            // Both charts share the remark list but each has its own cutting markers.
            GaitProfileChartCtrl?.SetMarkerPoints(GetChartMarkerPoints(RemarkList, m_dictCuttingChartMarkers));
            ChartPreviewCtrl?.SetMarkerPoints(GetChartMarkerPoints(RemarkList, m_dictCuttingPreviewChartMarkers));
        }

        private void UpdateGeneralMarkerAreasInCharts()
        {
            // Each chart gets the areas of its own dictionary.
            GaitProfileChartCtrl?.SetMarkerAreas(m_dictCuttingChartMarkerAreas.Values.ToList());
            ChartPreviewCtrl?.SetMarkerAreas(m_dictCuttingPreviewChartMarkerAreas.Values.ToList());
        }
        #endregion

        #region Markers
        private void SetLiveMarkerControlElementsToDefaults()
        {
            m_LiveMarkerList.Clear();
        }

        private void UpdateLiveMarkerListVisibility()
        {
            // Both visibility updates only announce LiveMarkerList again.
            NotifyPropertyChanged(nameof(LiveMarkerList));
        }

        private void UpdateLiveMarkerHintVisibility()
        {
            NotifyPropertyChanged(nameof(LiveMarkerList));
        }

        /// <summary>
        /// The live markers set while recording are kept as remarks of the recorded record: the
        /// ones set on the page, or else the ones saved for the record's start.
        /// </summary>
        private async Task RestoreLiveMarker()
        {
            if (CurrentDataRecord == null)
                return;
            // Saved markers are looked up only when none were set on the page, by the record's
            // original start (or its start) in UTC.
            if (m_LiveMarkerList.Count == 0)
                await AddSavedLiveMarkers((CurrentDataRecord.OriginalTimeStamp ?? CurrentDataRecord.TimeStamp).ToUniversalTime());
            if (m_LiveMarkerList.Count > 0)
            {
                // Markers whose Id is already a remark of the record are not added again.
                CurrentDataRecord.RemarkList.AddRange(m_LiveMarkerList.Where(marker => !CurrentDataRecord.RemarkList.Exists(it => it.Id == marker.Id)));
                // A copy is stored, so clearing the page's list next leaves the record's markers
                // intact.
                CurrentDataRecord.LiveMarkerList = new List<LiveMarkerItem>(m_LiveMarkerList);
                m_LiveMarkerList.Clear();
            }
        }

        /// <summary>The remarks and markers of the current record in the remark list and the charts.</summary>
        private Task LoadRemarkListFromCurrentDataRecord()
        {
            // A new list, so adding or removing remarks on the page does not change the record's
            // list.
            RemarkList = CurrentDataRecord?.RemarkList == null ? new List<RemarkItem>() : new List<RemarkItem>(CurrentDataRecord.RemarkList);
            UpdateGeneralMarkerInCharts();
            return Task.CompletedTask;
        }

        #endregion
    }
}

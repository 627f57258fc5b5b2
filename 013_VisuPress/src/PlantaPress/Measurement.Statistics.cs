/*
 * Serves the measurement page's device record list and the data that plugins ask for: the current
 * record, master data, statistics, reference markers and rendered images. List handlers keep
 * SelectedDevRecordItems in step with the ListView and give Ctrl+A a select/clear toggle.
 * OnFileListInfoUpdatedHandler completes a pending waiter only for the expected device address
 * pair. Statistic requests read per-stream analysis frames from cached arrays indexed by stream
 * (current frame, average, maximum, each raw and tared), and the current-frame arrays are filled
 * lazily from m_arrClientsFrameSensorValueLine. Results are placed by visualization position
 * rather than stream index, and every failure is logged and returns null or false instead of
 * throwing.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MasterDataComponents;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressBaseComponents;
using VisuPressPlugins;
using FtdiCommunication;
using System.Windows.Markup;
using MeasuringComponents.Pressure.MatrixSensor;
using FtdiCommunication.MatrixSensor;
using System.Windows.Controls.Primitives;
using MeasuringComponents;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, Talmevio.AppConstructionKit.AppPage.ITranslation, Talmevio.AppConstructionKit.AppPage.ILoadFiles
    {
        #region DataRecord

        /// <summary>
        /// Rebuilds SelectedDevRecordItems from the ListView's current selection, keeping the
        /// selection order. Only PlantaPressDeviceFile and SeatMatDeviceFile items are copied; any
        /// other item type is skipped without notice.
        /// </summary>
        public void DevRecordListUpdateSelection()
        {
            // Clearing first makes the list an exact mirror of the selection, so items that were
            // deselected since the last call drop out.
            SelectedDevRecordItems.Clear();
            foreach (var item in DevRecordListView.SelectedItems)
            {

                // Each branch adds the item under its own concrete type, so consumers of
                // SelectedDevRecordItems see only these two kinds of file.
                if (item is PlantaPressDeviceFile)
                {
                    SelectedDevRecordItems.Add(item as PlantaPressDeviceFile);
                }
                else if (item is SeatMatDeviceFile)
                {
                    SelectedDevRecordItems.Add(item as SeatMatDeviceFile);
                }
            }
        }

        /// <summary>
        /// A click on the headline grid moves keyboard focus to the first row, so list keys such as
        /// Ctrl+A reach the list right away.
        /// </summary>
        private void DevHeadlineGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // ContainerFromIndex returns null when the list is empty or row 0 has no generated
            // container yet, as can happen under virtualization. In that case the click does
            // nothing.
            if ((DevRecordListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem) != null)
            {
                (DevRecordListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem).Focus();
            }
        }

        /// <summary>
        /// True only when SelectedItems exists and holds at least one item. The Ctrl+A toggle uses
        /// it to pick its direction.
        /// </summary>
        bool IsAnyDevRecordSelected
        {
            get
            {
                if (DevRecordListView.SelectedItems == null) { return false; }
                if (DevRecordListView.SelectedItems.Count == 0) { return false; }

                return true;
            }
        }

        /// <summary>
        /// Ctrl+A works as a toggle. With any selection it clears everything, and with none it
        /// selects every row. For example, with 3 of 10 rows selected, the first press leaves 0
        /// selected and a second press selects all 10. Exceptions are caught and logged here
        /// because an async void handler has no caller that could observe them.
        /// </summary>
        private async void DevRecordListView_KeyDownAsync(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Control+A == Alle Elemente auswählen
                if (e.Key == Key.A)
                {
                    // The Ctrl state is read from the keyboard at the moment A arrives, so either
                    // Ctrl key counts and a plain A press is ignored.
                    if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        if (IsAnyDevRecordSelected)
                        {
                            // Setting SelectedItem to null clears the whole multi-selection, not
                            // just the single current item.
                            DevRecordListView.SelectedItem = null;
                        }
                        else
                        {
                            DevRecordListView.SelectAll();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("DevRecordListView_KeyDownAsync() failed!", ex);
            }
        }

        /// <summary>
        /// Completes the pending file-list waiter with (clientDevAddr, !isError), but only when
        /// both addresses equal the expected pair. The file path itself is checked but never passed
        /// on. A null path is logged and returns at once, so a waiting caller is not completed by
        /// that event.
        /// </summary>
        private async Task OnFileListInfoUpdatedHandler(ushort masterDevAddr, ushort clientDevAddr, string updatedFileListInfoFilePath, bool isError)
        {
            if (updatedFileListInfoFilePath == null)
            {
                await Logger.LogErrorAsync(string.Format("OnFileListInfoUpdatedHandler({0},{1},updatedFileListInfoFilePath): argument updatedFileListInfoFilePath is null!",
                    masterDevAddr, clientDevAddr));
                return;
            }

            try
            {
                // The field is read once into a local, so the null check and the completion act on
                // the same waiter even if the field is replaced meanwhile.
                var waiter = m_FileListInfoUpdatedWaiter;
                if (waiter != null && masterDevAddr == m_ExpectedMasterDevAddr && clientDevAddr == m_ExpectedClientDevAddr)
                {
                    // expected device info
                    (ushort updateClientDeviceAddress, bool isUpdateOk) result = (clientDevAddr, !isError);
                    // The tuple element names document the meaning for the awaiting side. Success
                    // is the inverse of isError.
                    waiter.TrySetResult(result);
                    return;
                }
                // Events with no waiter, or from any other address pair, are only logged as info
                // and otherwise ignored.
                await Logger.LogInfoAsync("FileListInfoUpdated von nicht erwartetem Gerät: " + string.Format("{0},{1}", masterDevAddr, clientDevAddr));
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("OnFileListInfoUpdatedHandler() failed!", ex);
            }
        }

        #endregion DataRecord

        #region ISupportRecordDataOperation

        /// <summary>
        /// Explicit interface member that lets plugins read the page's current data record without
        /// it being public on the page.
        /// </summary>
        MatrixSensorDataRecordBase ISupportRecordDataOperationPlugin.CurrentRecordData
        {
            get
            {
                return this.CurrentDataRecord;
            }
        }

        #endregion ISupportRecordDataOperation

        #region ISupportMasterDataOperationPlugin

        /// <summary>
        /// Explicit interface member that exposes the page's current patient master data to
        /// plugins.
        /// </summary>
        MasterDataComponents.HumanPatientData ISupportMasterDataOperationPlugin.CurrentMasterData
        {
            get
            {
                return CurrentMasterData;
            }
        }

        #endregion ISupportMasterDataOperationPlugin

        /// <summary>
        /// Builds and caches analysis frames for CurrentFrame, one raw and one tared per sensor
        /// connection. A stream is built only when its sensor is defined, its value line exists and
        /// its cache entry is still null. An entry that is already set is reused until it is set
        /// back to null. Returns false when there is no record or an exception occurs, and true
        /// otherwise, even if nothing new was built.
        /// </summary>
        private async Task<bool> CalculateCurrentSelectionStatistic()
        {
            if (CurrentDataRecord == null) { return false; }

            try
            {
                int fixedVisIndex = 0;
                // Visualizations per stream, using integer division. For example, 2 visualizations
                // and 2 connections give 1, and 2 visualizations with 1 connection give 2. A
                // connection count of 0 throws here and ends in the catch, which returns false.
                int visCount = (int)(VizViewSingleton.VisualizationCount / CurrentDataRecord.DeviceSetInfo.SensorConnectionCount);
                if (m_Analyse_CurrentlySelectedFrameRaw == null)
                {
                    // The cache array is created once, sized to the connection count at that
                    // moment. Later calls only fill its empty slots.
                    m_Analyse_CurrentlySelectedFrameRaw = new MatrixSensorsAnalyseFrame[CurrentDataRecord.DeviceSetInfo.SensorConnectionCount];
                }
                if (m_Analyse_CurrentlySelectedFrameRaw != null && m_Analyse_CurrentlySelectedFrameRaw.Length > 0)
                {
                    for (int i = 0; i < CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; i++)
                    {
                        if (CurrentDeviceSetInfo.IsSensorDataDefined(i) && m_Analyse_CurrentlySelectedFrameRaw[i] == null && m_arrClientsFrameSensorValueLine[i] != null)
                        {
                            // m_arrClientsFrameSensorValueLine is indexed by stream first and then
                            // by frame, so this picks the stream's values at CurrentFrame.
                            float[] activeFrameSensorValues = m_arrClientsFrameSensorValueLine[i][CurrentFrame];
                            // Every visualization slot starts as an empty array, and only slot 0
                            // (fixedVisIndex) receives the frame. GetStatisticFrames therefore
                            // reads slot 0.
                            float[][] singleVizSensorFrameValues = ArrayHelper.CreateAndInitArray<float[]>(visCount, new float[0]);
                            singleVizSensorFrameValues[fixedVisIndex] = activeFrameSensorValues;
                            // The analysis frame carries the record's MinNmScale and MaxNmScale as
                            // its value range.
                            m_Analyse_CurrentlySelectedFrameRaw[i] = new MatrixSensorsAnalyseFrame(singleVizSensorFrameValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                        }
                    }
                }
                if (m_Analyse_CurrentlySelectedFrameTared == null)
                {
                    m_Analyse_CurrentlySelectedFrameTared = new MatrixSensorsAnalyseFrame[CurrentDataRecord.DeviceSetInfo.SensorConnectionCount];
                }
                if (m_Analyse_CurrentlySelectedFrameTared != null && m_Analyse_CurrentlySelectedFrameTared.Length > 0)
                {
                    for (int i = 0; i < CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; i++)
                    {
                        if (CurrentDeviceSetInfo.IsSensorDataDefined(i) && m_Analyse_CurrentlySelectedFrameTared[i] == null && m_arrClientsFrameSensorValueLine[i] != null)
                        {
                            // The frame and the record's tara thresholds both go through
                            // FilterNegativeValues. A fresh SensorThresholdParameters, sized to
                            // the tara vector and holding only that vector, then tares the frame.
                            // The record's own threshold object is left untouched.
                            float[] activeFrameSensorValues = ArrayHelper.FilterNegativeValues(m_arrClientsFrameSensorValueLine[i][CurrentFrame]);
                            float[] thresholdTaraValue = ArrayHelper.FilterNegativeValues(CurrentDataRecord.SensorThresholdParameters[i].TaraThresholds);
                            SensorThresholdParameters variableThreshold = new SensorThresholdParameters((uint)thresholdTaraValue.Length);
                            variableThreshold.SetTaraThresholds(thresholdTaraValue, false);
                            float[] activeFrameSensorValuesTared = variableThreshold.TaraSensorValues(activeFrameSensorValues);
                            float[][] singleVizSensorFrameValues = ArrayHelper.CreateAndInitArray<float[]>(visCount, new float[0]);
                            singleVizSensorFrameValues[fixedVisIndex] = activeFrameSensorValuesTared;
                            m_Analyse_CurrentlySelectedFrameTared[i] = new MatrixSensorsAnalyseFrame(singleVizSensorFrameValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Error: CalculateCurrentSelectionStatistic() failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Gibt Statistikdaten für einen bestimmten Frame oder für alle Frames aus.<br/>
        /// Die <see cref="FrameStatistic"/> Objekte sind nach der Sichtflächenposition indiziert.<br/>
        /// 0 = links<br/>
        /// 1 = rechts<br/>
        /// </summary>
        /// <param name="sender">Plugin.</param>
        /// <param name="statisticFrameType"><see cref="StatisticFrameType"/>.</param>
        /// <param name="useTaredValues">TRUE verwendet tarierte Messwerte.</param>
        /// <returns>Statistikdaten.</returns>
        public async Task<FrameStatistic[]> GetStatisticFrames(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues)
        {

            // The stream count comes from the record, while visualizerCount divides the
            // visualization total by it. For example, 2 visualizations over 2 streams gives 1 per
            // stream.
            int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
            int visualizerCount = VizViewSingleton.VisualizationCount / streamCount;
            // The result is sized by visualization count and indexed by visualization position (0
            // = left, 1 = right), not by stream. Slots with no defined sensor keep the value given
            // by CreateAndInitArray.
            FrameStatistic[] sensorStatistic = ArrayHelper.CreateAndInitArray<FrameStatistic>(VizViewSingleton.VisualizationCount);
            HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, HorizontalPosition.None);
            int streamVisIndex = 0;

            // Only the current-frame type builds its cache on demand. The average and maximum
            // arrays are only read here and must already be filled.
            if (statisticFrameType == StatisticFrameType.CurrentSelected)
            {
                await CalculateCurrentSelectionStatistic();
            }

            try
            {
                // Undefined sensors are skipped, so their result slots stay at their initial
                // value.
                for (int streamIdx = 0; streamIdx < streamCount; streamIdx++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        // posVis is indexed by stream even though it is sized by visualization
                        // count. It records each stream's configured side.
                        posVis[streamIdx] = CurrentDeviceSetInfo.GetHorizontalPosition(streamIdx);

                        // Surface area and cell multiplier mask come from the visualizer at the
                        // stream's side, so each statistic uses the geometry it is displayed with.
                        uint vArea = VizViewSingleton.GetVisualizer((int)posVis[streamIdx]).VisualizationSurfaceAreaInMM2;
                        float[] cellMultiplierMask = VizViewSingleton.GetVisualizer((int)posVis[streamIdx]).SensorCellMultiplierMask;

                        // Variable berechnet sich auf den Arraytyp HorizontalPosition: BC.Left = 0; BC.Right = 1; BC.Undefined = -1;
                        int visPosIdx = (int)posVis[streamIdx];

                        // All three cases follow one pattern. The raw or tared array is chosen by
                        // useTaredValues, then checked for null, emptiness, stream range and a
                        // null entry. The statistic is taken from visualization slot 0 using the
                        // stream's threshold parameters from DeviceSetInfo. A failed check leaves
                        // the slot unchanged.
                        switch (statisticFrameType)
                        {
                            case StatisticFrameType.CurrentSelected:

                                if (useTaredValues)
                                {
                                    if (m_Analyse_CurrentlySelectedFrameTared != null && m_Analyse_CurrentlySelectedFrameTared.Length > 0 && streamIdx < m_Analyse_CurrentlySelectedFrameTared.Length)
                                    {
                                        if (m_Analyse_CurrentlySelectedFrameTared[streamIdx] != null)
                                        {
                                            sensorStatistic[visPosIdx] = m_Analyse_CurrentlySelectedFrameTared[streamIdx].GetSensorFrameStatistic(
                                            streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, vArea, cellMultiplierMask);
                                        }
                                    }
                                }
                                else
                                {
                                    if (m_Analyse_CurrentlySelectedFrameRaw != null && m_Analyse_CurrentlySelectedFrameRaw.Length > 0 && streamIdx < m_Analyse_CurrentlySelectedFrameRaw.Length)
                                    {
                                        if (m_Analyse_CurrentlySelectedFrameRaw[streamIdx] != null)
                                        {
                                            sensorStatistic[visPosIdx] = m_Analyse_CurrentlySelectedFrameRaw[streamIdx].GetSensorFrameStatistic(
                                            streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, vArea, cellMultiplierMask);
                                        }
                                    }
                                }
                                break;
                            case StatisticFrameType.AveragePressure:
                                if (useTaredValues)
                                {
                                    if (m_Analyse_AvgPressureFrameTared != null && m_Analyse_AvgPressureFrameTared.Length > 0 && streamIdx < m_Analyse_AvgPressureFrameTared.Length)
                                    {
                                        if (m_Analyse_AvgPressureFrameTared[streamIdx] != null)
                                        {
                                            sensorStatistic[visPosIdx] = m_Analyse_AvgPressureFrameTared[streamIdx].GetSensorFrameStatistic(
                                            streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, vArea, cellMultiplierMask);
                                        }
                                    }
                                }
                                else
                                {
                                    if (m_Analyse_AvgPressureFrameRaw != null && m_Analyse_AvgPressureFrameRaw.Length > 0 && streamIdx < m_Analyse_AvgPressureFrameRaw.Length)
                                    {
                                        if (m_Analyse_AvgPressureFrameRaw[streamIdx] != null)
                                        {
                                            sensorStatistic[visPosIdx] = m_Analyse_AvgPressureFrameRaw[streamIdx].GetSensorFrameStatistic(
                                            streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, vArea, cellMultiplierMask);
                                        }
                                    }
                                }
                                break;
                            case StatisticFrameType.MaxPressure:
                                if (useTaredValues)
                                {
                                    if (m_Analyse_MaxPressureFrameTared != null && m_Analyse_MaxPressureFrameTared.Length > 0 && streamIdx < m_Analyse_MaxPressureFrameTared.Length)
                                    {
                                        if (m_Analyse_MaxPressureFrameTared[streamIdx] != null)
                                        {
                                            sensorStatistic[visPosIdx] = m_Analyse_MaxPressureFrameTared[streamIdx].GetSensorFrameStatistic(
                                            streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, vArea, cellMultiplierMask);
                                        }
                                    }
                                }
                                else
                                {
                                    if (m_Analyse_MaxPressureFrameRaw != null && m_Analyse_MaxPressureFrameRaw.Length > 0 && streamIdx < m_Analyse_MaxPressureFrameRaw.Length)
                                    {
                                        if (m_Analyse_MaxPressureFrameRaw[streamIdx] != null)
                                        {
                                            sensorStatistic[visPosIdx] = m_Analyse_MaxPressureFrameRaw[streamIdx].GetSensorFrameStatistic(
                                            streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, vArea, cellMultiplierMask);
                                        }
                                    }
                                }
                                break;
                            // Any other frame type adds nothing, so the method returns the initial
                            // array.
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetStatisticFrames() failed!", ex);
                // Callers get null on failure, which differs from an array with unfilled slots.
                return null;
            }
            return sensorStatistic;
        }

        /// <summary>
        /// Number of sensor connections in the current record, or 0 when there is no record or no
        /// device set info.
        /// </summary>
        public int SensorCount
        {
            get
            {
                if (CurrentDataRecord == null) { return 0; }
                if (CurrentDataRecord.DeviceSetInfo == null) { return 0; }
                return (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
            }
        }

        /// <summary>
        /// Returns one ReferenceMarkerItem per remark that is a marker of type ReferenceMarker, in
        /// list order, each with its frame index resolved. When nothing matches, the result is an
        /// empty array. Null means there is no record, no remark list, or an exception occurred.
        /// </summary>
        public async Task<ReferenceMarkerItem[]> GetReferenceMarker(IVisuPressPlugin sender)
        {
            try
            {
                if (CurrentDataRecord == null) { return null; }
                if (CurrentDataRecord.RemarkList == null) { return null; }

                var arrMarkerReference = CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker && it.MarkerType == MarkerType.ReferenceMarker);
                if (arrMarkerReference != null)
                {
                    ReferenceMarkerItem[] result = new ReferenceMarkerItem[arrMarkerReference.Count];
                    for (int i = 0; i < arrMarkerReference.Count; i++)
                    {
                        // The resolved index becomes the item's FrameIndex.
                        // GetStatisticFramesForReferenceMarker rejects negative values, so such a
                        // marker yields no statistic there.
                        int counter = GetFrameIndexFromMarker(arrMarkerReference[i]);
                        result[i] = new ReferenceMarkerItem(arrMarkerReference[i]) { FrameIndex = counter };
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetReferenceMarker(): failed unexpected!", ex);
            }

            return null;
        }

        /// <summary>
        /// Computes a single FrameStatistic directly from the marker's frame, without using the
        /// cached analysis arrays. The marker type selects a side, and the first stream on that
        /// side supplies the frame. Returns null for a missing record or marker, a negative frame
        /// index, no matching stream, an undefined sensor, or an exception.
        /// </summary>
        public async Task<FrameStatistic> GetStatisticFramesForReferenceMarker(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            FrameStatistic resFrameStatistic = null;
            try
            {
                if (CurrentDataRecord == null) { return null; }
                if (referenceMarker == null) { return null; }
                if (referenceMarker.FrameIndex < 0) { return null; }

                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition visPos = HorizontalPosition.None;

                // Ermittle den Sensorpositionzielort.
                if (referenceMarker.ReferenceMarkerType == ReferenceMarkerType.Type0)
                {
                    // Type0 maps to Left and Type1 to Right. Any other type keeps None, and then
                    // only a stream configured as None can match.
                    visPos = HorizontalPosition.Left;
                }
                else if (referenceMarker.ReferenceMarkerType == ReferenceMarkerType.Type1)
                {
                    visPos = HorizontalPosition.Right;
                }

                int markerFrameIndex = referenceMarker.FrameIndex;
                // Ermittle den Sensor, der zu einer Oberflächenposition passt.
                int streamIdx = -1;
                // The first stream on the wanted side wins. If two streams share a side, the later
                // one is never used.
                for (int i = 0; i < streamCount; i++)
                {
                    if (CurrentDeviceSetInfo.GetHorizontalPosition(i) == visPos)
                    {
                        streamIdx = i;
                        break;
                    }
                }

                if (streamIdx >= 0 && streamIdx < streamCount && CurrentDeviceSetInfo.IsSensorDataDefined(streamIdx))
                {
                    uint vArea = VizViewSingleton.GetVisualizer((int)visPos).VisualizationSurfaceAreaInMM2;
                    float[] cellMultiplierMask = VizViewSingleton.GetVisualizer((int)visPos).SensorCellMultiplierMask;
                    // The front-cell start index is passed to the FrameStatistic constructor here.
                    // The cached path in GetStatisticFrames does not use it.
                    int frontCellsStartIndex = VizViewSingleton.GetVisualizer((int)visPos).FrontCellsStartIndex;
                    // Hole den Frame für die Differenzberechnung
                    float[] activeSensorFrame = ArrayHelper.FilterNegativeValues(m_arrClientsFrameSensorValueLine[streamIdx][markerFrameIndex]);
                    // Richtiger Taravektor (Ein TaraVektor ist für einen Sensor (N-Frames))
                    float[] thresholdTaraValue = ArrayHelper.FilterNegativeValues(CurrentDataRecord.SensorThresholdParameters[streamIdx].TaraThresholds);
                    // Sensorschwelle
                    SensorThresholdParameters sensorThreshold = new SensorThresholdParameters((uint)thresholdTaraValue.Length);
                    // As in the tared current-frame cache, the threshold object holds only the
                    // record's filtered tara vector for this stream.
                    sensorThreshold.SetTaraThresholds(thresholdTaraValue, false);

                    // Both branches build the statistic with the same threshold object, area, mask
                    // and front-cell index. The only difference is whether the frame is tared
                    // first.
                    if (useTaredValues)
                    {
                        activeSensorFrame = sensorThreshold.TaraSensorValues(activeSensorFrame);
                        resFrameStatistic = new FrameStatistic(activeSensorFrame, sensorThreshold, vArea, cellMultiplierMask, frontCellsStartIndex);
                    }
                    else
                    {
                        resFrameStatistic = new FrameStatistic(activeSensorFrame, sensorThreshold, vArea, cellMultiplierMask, frontCellsStartIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetStatisticFramesForReferenceMarker(): failed unexpected!", ex);
            }

            return resFrameStatistic;
        }

        /// <summary>
        /// Rotates a point about the centre of a width × height area using the standard 2D rotation
        /// matrix. Example: width 100, height 50, point (100, 25) and 90°. The offset from the
        /// centre (50, 25) is (50, 0), which rotates to (0, 50), so the result is (50, 75). In
        /// screen coordinates with y pointing down, a positive angle turns the point clockwise.
        /// </summary>
        private Point RotateAroundCenter(Point pt, double width, double height, double angleDegrees)
        {
            var angleRad = angleDegrees * Math.PI / 180.0;

            var cx = width / 2.0;
            var cy = height / 2.0;

            var tx = pt.X - cx;
            var ty = pt.Y - cy;

            var cos = Math.Cos(angleRad);
            var sin = Math.Sin(angleRad);

            var rx = tx * cos - ty * sin;
            var ry = tx * sin + ty * cos;

            return new Point(cx + rx, cy + ry);
        }

        /// <summary>
        /// Maps a fixed set of angles through a lookup: -90→0, 0→-90, 90→180, 180→-270, 360→-90,
        /// 270→0. Any other value, such as 45, is returned unchanged. The comparison is exact on
        /// doubles, so 89.9 is not treated as 90.
        /// </summary>
        private double MapRotationAngle(double rotationAngle)
        {
            if (rotationAngle == -90) { return 0; }
            if (rotationAngle == 0) { return -90; }
            if (rotationAngle == 90) { return 180; }
            if (rotationAngle == 180) { return -270; }
            if (rotationAngle == 360) { return -90; }
            if (rotationAngle == 270) { return 0; }

            return rotationAngle;
        }

        /// <summary>
        /// Renders one heatmap per stream from the caller's values, overlays that side's mass-point
        /// history and rotates the image by its visualizer's angle. Returns null when there is no
        /// record or visualization view, or when an exception occurs.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistory(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            if (CurrentDataRecord == null) { return null; }
            if (VizViewSingleton == null) { return null; }

            int streamCount = sensorValues.Length;
            MatrixSensorsAnalyseFrame analyseFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
            HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, HorizontalPosition.None);

            BitmapSource[] img_sensor = ArrayHelper.CreateAndInitArray<BitmapSource>(streamCount);
            // The side table is fixed to Left and Right, so stream 0 fills the left slot and
            // stream 1 the right slot. A third stream indexes past this two-element array, which
            // throws and returns null.
            posVis = new HorizontalPosition[] { HorizontalPosition.Left, HorizontalPosition.Right };

            try
            {
                int streamVisIndex = 0;

                for (int streamIdx = 0; streamIdx < streamCount; streamIdx++)
                {
                    if (analyseFrame != null && analyseFrame.SensorValues != null && analyseFrame.SensorValues[streamIdx] != null)
                    {
                        int visPosIdx = (int)posVis[streamIdx];

                        // The mass-point history is chosen by the stream's configured side (Right
                        // → 1, otherwise 0). The image slot, by contrast, follows the stream order
                        // from the fixed table.
                        int streamIdxMasspoint = 0;
                        if (HorizontalPosition.Right == CurrentDeviceSetInfo.GetHorizontalPosition(streamIdx))
                        {
                            streamIdxMasspoint = 1;
                        }

                        List<Point2F> massPoint = new List<Point2F>();
                        if (useTaredValues)
                        {
                            // Mass points are stored per side and then per visualization slot.
                            // Slot 0 is used, matching streamVisIndex.
                            massPoint = m_arrAnalyseSensorMassPointsTared[streamIdxMasspoint][streamVisIndex].ToList();
                        }
                        else
                        {
                            massPoint = m_arrAnalyseSensorMassPointsRaw[streamIdxMasspoint][streamVisIndex].ToList();
                        }
                        // The image is drawn against the MINSCALE and MAXSCALE constants, while
                        // the analysis frame itself was built with the record's MinNmScale and
                        // MaxNmScale.
                        img_sensor[visPosIdx] = await analyseFrame.GetSensorBitmapImageWithMasspointHistoryAsync(streamIdx, visPosIdx, VizViewSingleton, massPoint, System.Windows.Media.Colors.Black, 1, 4, System.Windows.Media.Colors.Black, MINSCALE, MAXSCALE);

                        if (CurrentDataRecord.DeviceSetInfo != null)
                        {
                            // The rotation angle comes from the visualizer at the image slot.
                            // TransformedBitmap wraps the rendered bitmap, which replaces the
                            // slot's entry.
                            var rotate = new RotateTransform(VizViewSingleton.GetVisualizer(visPosIdx).RotationAngle);
                            img_sensor[visPosIdx] = new TransformedBitmap(img_sensor[visPosIdx], rotate);
                        }
                    }
                }

                return img_sensor;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationImagesWithMasspointHistory() failed!", ex);
            }
            return null;
        }

        /// <summary>
        /// Draws one centre-of-pressure diagram over streams 0 and 1, so it needs the values and
        /// the device set to describe at least two streams. The values are reordered so the left
        /// sensor comes first, and swapVis tells the drawing call whether that happened. Returns
        /// null on an exception.
        /// </summary>
        public async Task<BitmapSource> GetVisualizationCopImage(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            BitmapSource imageCopDiagram = null;
            try
            {
                bool swapVis = false;

                int streamIdx1 = 0;
                int streamIdx2 = 1;

                HorizontalPosition sensorPos1 = CurrentDeviceSetInfo.GetHorizontalPosition(streamIdx1);
                HorizontalPosition sensorPos2 = CurrentDeviceSetInfo.GetHorizontalPosition(streamIdx2);
                int visPosIdx1 = (int)sensorPos1;
                int visPosIdx2 = (int)sensorPos2;

                MatrixSensorsAnalyseFrame analyseFrame = null;

                // No swap is needed when stream 0 is Left or None and stream 1 is Right or None.
                // For example, Left/Right and None/None both take this branch.
                if (sensorPos1 == HorizontalPosition.Left || sensorPos1 == HorizontalPosition.None)
                {
                    if (sensorPos2 == HorizontalPosition.Right || sensorPos2 == HorizontalPosition.None)
                    {
                        swapVis = false;
                        analyseFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                    }
                }

                // A swap happens when stream 1 is Left or None and stream 0 is Right or None. For
                // example, Right/Left swaps. Left/Left matches neither branch and falls through
                // unchanged.
                if (analyseFrame == null && (sensorPos2 == HorizontalPosition.Left || sensorPos2 == HorizontalPosition.None))
                {
                    if (sensorPos1 == HorizontalPosition.Right || sensorPos1 == HorizontalPosition.None)
                    {
                        swapVis = true;
                        // The swap writes into new arrays, so the caller's sensorValues are not
                        // reordered. A null input stream leaves its swapped slot null.
                        float[][] tSensorValues = new float[sensorValues.Length][];

                        if (sensorValues != null && sensorValues[streamIdx2] != null)
                        {
                            tSensorValues[streamIdx1] = new float[sensorValues[streamIdx2].Length];
                            sensorValues[streamIdx2].CopyTo(tSensorValues[streamIdx1], 0);
                        }
                        if (sensorValues != null && sensorValues[streamIdx1] != null)
                        {
                            tSensorValues[streamIdx2] = new float[sensorValues[streamIdx1].Length];
                            sensorValues[streamIdx1].CopyTo(tSensorValues[streamIdx2], 0);
                        }
                        analyseFrame = new MatrixSensorsAnalyseFrame(tSensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                    }
                }

                if (analyseFrame == null)
                {
                    // Layouts that match neither branch use the values in their original order
                    // with swapVis false.
                    analyseFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                }

                if (analyseFrame != null)
                {
                    if (useTaredValues)
                    {
                        // The diagram uses the combined all-sensor mass-point history, tared or
                        // raw. The slot indices are still taken from the original stream
                        // positions.
                        imageCopDiagram = await analyseFrame.GetBitmapImageWithCopDiagramAsync(streamIdx1, visPosIdx1, streamIdx2, visPosIdx2, VizViewSingleton, m_arrAnalyseAllSensorsMassPointsTared.ToList(), System.Windows.Media.Colors.DarkViolet, 2.5f, 0f, System.Windows.Media.Colors.DarkViolet, MINSCALE, MAXSCALE, swapVis);
                    }
                    else
                    {
                        imageCopDiagram = await analyseFrame.GetBitmapImageWithCopDiagramAsync(streamIdx1, visPosIdx1, streamIdx2, visPosIdx2, VizViewSingleton, m_arrAnalyseAllSensorsMassPointsRaw.ToList(), System.Windows.Media.Colors.DarkViolet, 2.5f, 0f, System.Windows.Media.Colors.DarkViolet, MINSCALE, MAXSCALE, swapVis);
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationCopImage() failed!", ex);
                return null;
            }
            return imageCopDiagram;
        }

        /// <summary>
        /// Renders a heatmap colour scale of the requested size, labelled with labelCount values,
        /// over the page's m_MinNmScale to m_MaxNmScale range. Returns null on failure.
        /// </summary>
        public async Task<BitmapSource> GetVisualizationScaleImage(VisuPressPlugins.IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4)
        {
            BitmapSource scaleImage = null;

            try
            {
                scaleImage = GenerateHeatmapScaleImage(width, height, m_MinNmScale, m_MaxNmScale, labelCount);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationScaleImage() failed!", ex);
                return null;
            }

            return scaleImage;
        }
    }
}

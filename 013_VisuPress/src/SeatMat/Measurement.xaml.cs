/*
 * Serves a seat pressure mat recording to plugins through the statistic, visualization, master
 * data and record data interfaces of the Measurement page. Sensor data flows from
 * CurrentDataRecord and the per-frame rows in m_arrClientsFrameSensorValueLine into
 * MatrixSensorsAnalyseFrame objects, FrameStatistic results and heatmap bitmaps. VizViewSingleton
 * supplies, for each horizontal position, the visualizer whose surface area, cell mask, rotation
 * and border are applied. Results are mostly arranged by visualizer position, found through
 * CurrentDeviceSetInfo.GetHorizontalPosition, rather than by sensor stream index. Statistics for
 * the selected frame are built on demand into cached raw and tared arrays, while the average and
 * maximum arrays are only read here. Most public methods log exceptions through Logger and return
 * null instead of throwing.
 */
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using Point2F = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F;
using Newtonsoft.Json;
using Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Timers;
using System.ComponentModel.Composition;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Visualizes real-time data of the seat pressure mat
    /// </summary>
    public partial class Measurement : SeatMatPageBase,
        ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin,
        ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin,
        ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region event handlers

        /// <summary>
        /// Subscribes the connection to all events reported by the master and by clients 1 and 2,
        /// then opens a debugger window for this page. The subscriptions run on every click, before
        /// the window check, so repeated clicks subscribe again. Being async void, a caller cannot
        /// await it, so every failure is caught and logged inside.
        /// </summary>
        private async void HardwareLoggingConsoleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each event list is fetched and then passed straight back to its own subscribe
                // call, so the page subscribes to every event the device reports.
                var masterEvents = await CurrentConnectionManager.Connection.Master.GetEvents();
                await CurrentConnectionManager.Connection.Master.SubscribeEvents(masterEvents);
                var clientsEvents = await CurrentConnectionManager.Connection.Clients.GetEvents(1);
                await CurrentConnectionManager.Connection.Clients.SubscribeEvents(1, clientsEvents);
                var clientsEvents2 = await CurrentConnectionManager.Connection.Clients.GetEvents(2);
                await CurrentConnectionManager.Connection.Clients.SubscribeEvents(2, clientsEvents2);
                // A new DebuggerWindow is created when none is stored or when the stored one
                // reports IsActive as false; otherwise the existing reference is kept.
                if (m_loggerWindow == null || m_loggerWindow.IsActive == false)
                {
                    m_loggerWindow = new DebuggerWindow(this);
                }
            }
            catch (Exception ex)
            {
                // Errors from any of the six connection calls or from the window constructor end
                // here; the rest of the sequence is skipped.
                await Logger.LogExceptionAsync("HardwareLoggingConsoleButton_Click() failed!", ex);
            }
        }

        #endregion event handlers

        #region ISupportRecordDataOperationPlugin members

        /// <summary>
        /// Explicit interface implementation, reachable only through an
        /// ISupportRecordDataOperationPlugin reference; it hands out the page's CurrentDataRecord.
        /// </summary>
        MatrixSensorDataRecordBase ISupportRecordDataOperationPlugin.CurrentRecordData { get { return CurrentDataRecord; } }

        #endregion ISupportRecordDataOperationPlugin members

        #region ISupportMasterDataPlugin members

        /// <summary>
        /// Explicit implementation that exposes the page's CurrentMasterData to master data
        /// plugins.
        /// </summary>
        HumanPatientData ISupportMasterDataOperationPlugin.CurrentMasterData { get { return this.CurrentMasterData; } }

        /// <summary>
        /// Calculates the file statistic for the current frame index
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CalculateCurrentSelectionStatistic()
        {
            // Builds, for the frame at CurrentFrame, one raw and one tared
            // MatrixSensorsAnalyseFrame per sensor connection and caches them in
            // m_Analyse_CurrentlySelectedFrameRaw and m_Analyse_CurrentlySelectedFrameTared.
            // GetStatisticFrames calls it before reading those caches. Returns false when there is
            // no record or an exception occurs, true otherwise.
            if (CurrentDataRecord == null)
            {
                return false;
            }
            try
            {
                // Stays 0 throughout, so only the first slot of each analyse frame holds data;
                // GetStatisticFrames reads that same slot by passing streamVisIndex 0.
                int currentAnalyseFrameIndex = 0;
                // Number of frame slots per sensor, as an integer quotient. Example: 4
                // visualizations and 2 sensor connections give 2 slots, of which only slot 0 is
                // filled below.
                int analyseFrameCount = (int)(VizViewSingleton.VisualizationCount / CurrentDataRecord.DeviceSetInfo.SensorConnectionCount);
                #region Raw pressure values

                if (m_Analyse_CurrentlySelectedFrameRaw == null)
                {
                    // Allocated once with one entry per sensor connection; later calls reuse this
                    // array and its entries.
                    m_Analyse_CurrentlySelectedFrameRaw = new MatrixSensorsAnalyseFrame[(int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount];
                }
                if (m_Analyse_CurrentlySelectedFrameRaw != null && m_Analyse_CurrentlySelectedFrameRaw.Length > 0)
                {
                    for (int s_idx = 0; s_idx < CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; s_idx++)
                    {
                        // Only sensors defined in CurrentDeviceSetInfo whose cache entry is still
                        // null are built, so an entry that already exists is reused as it is, even
                        // if CurrentFrame has changed since.
                        if (CurrentDeviceSetInfo.IsSensorDataDefined(s_idx) && m_Analyse_CurrentlySelectedFrameRaw[s_idx] == null)
                        {
                            // A sensor without recorded rows is skipped and its entry stays null,
                            // which GetStatisticFrames treats as no statistic for that position.
                            if (m_arrClientsFrameSensorValueLine[s_idx] != null)
                            {
                                // The value rows are indexed first by sensor and then by frame;
                                // this picks the cell values of the selected frame.
                                float[] sensorPressureValues = m_arrClientsFrameSensorValueLine[s_idx][CurrentFrame];

                                // Every slot starts as an empty array, so the analyse frame always
                                // holds analyseFrameCount rows even though only one carries
                                // values.
                                float[][] frameSensorValues = ArrayHelper.CreateAndInitArray<float[]>(analyseFrameCount, new float[] { });
                                frameSensorValues[currentAnalyseFrameIndex] = sensorPressureValues;
                                // The record's MinNmScale and MaxNmScale set the value range of
                                // the analyse frame.
                                m_Analyse_CurrentlySelectedFrameRaw[s_idx] = new MatrixSensorsAnalyseFrame(frameSensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                            }
                        }
                    }
                }
                #endregion Raw pressure values

                #region Tared values

                if (m_Analyse_CurrentlySelectedFrameTared == null)
                {
                    // Sized like the raw cache, one entry per sensor connection, and likewise
                    // allocated only once.
                    m_Analyse_CurrentlySelectedFrameTared = new MatrixSensorsAnalyseFrame[(int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount];
                }
                if (m_Analyse_CurrentlySelectedFrameTared != null && m_Analyse_CurrentlySelectedFrameTared.Length > 0)
                {
                    for (int s_idx = 0; s_idx < CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; s_idx++)
                    {
                        // Same rule as the raw pass: defined sensors only, and existing entries
                        // are not rebuilt.
                        if (CurrentDeviceSetInfo.IsSensorDataDefined(s_idx) && m_Analyse_CurrentlySelectedFrameTared[s_idx] == null)
                        {
                            if (m_arrClientsFrameSensorValueLine[s_idx] != null)
                            {
                                // Both the frame values and the record's tara thresholds pass
                                // through ArrayHelper.FilterNegativeValues before taring.
                                float[] sensorPressureValues = ArrayHelper.FilterNegativeValues(m_arrClientsFrameSensorValueLine[s_idx][CurrentFrame]);
                                float[] sensorTaraValues = ArrayHelper.FilterNegativeValues(CurrentDataRecord.SensorThresholdParameters[s_idx].TaraThresholds);
                                // A fresh SensorThresholdParameters sized to the filtered tara
                                // array is built and filled, so taring uses these filtered
                                // thresholds rather than the record's parameter object directly.
                                SensorThresholdParameters sensorThresholdParams = new SensorThresholdParameters((uint)sensorTaraValues.Length);
                                sensorThresholdParams.SetTaraThresholds(sensorTaraValues, false);
                                // TaraSensorValues applies the thresholds to the filtered frame
                                // values to produce the tared row stored below.
                                float[] sensorPressureValuesTared = sensorThresholdParams.TaraSensorValues(sensorPressureValues);

                                float[][] frameSensorValues = ArrayHelper.CreateAndInitArray<float[]>(analyseFrameCount, new float[] { });
                                frameSensorValues[currentAnalyseFrameIndex] = sensorPressureValuesTared;
                                m_Analyse_CurrentlySelectedFrameTared[s_idx] = new MatrixSensorsAnalyseFrame(frameSensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                            }
                        }
                    }
                }

                #endregion Tared values
                // Returns true even when no sensor was built, for example when every sensor is
                // undefined or has no rows.
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in either pass is logged and reported as false; entries built before
                // the failure stay in the caches.
                await Logger.LogExceptionAsync("Error: CalculateCurrentSelectionStatistic() failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Generates the file statistic for the selected frame type 
        /// </summary>
        /// <param name="sender">IVistPressPlugin object of the sender</param>
        /// <param name="statisticFrameType">Calculation of the file statistic depends on this enum type value</param>
        /// <param name="useTaredValues">If true uses sensorthreshold values for correction otherwise the raw pressure values</param>
        /// <returns>Returns the FileStatistic object</returns>
        public async Task<FrameStatistic[]> GetStatisticFrames(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues)
        {
            // Returns one FrameStatistic per visualizer position for the chosen frame type, taken
            // from the raw or tared cache. Positions without a cached analyse frame stay null. On
            // an exception the whole result becomes null rather than a partial array.
            int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;

            // The result is indexed by visualizer position, not by stream, so its length is
            // VisualizationCount.
            FrameStatistic[] sensorStatistic = ArrayHelper.CreateAndInitArray<FrameStatistic>(VizViewSingleton.VisualizationCount, null);
            // Indexed by stream below, so the sensor connection count must not exceed
            // VisualizationCount.
            HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);

            // Stays 0 and is passed as the slot to evaluate, matching the single filled slot
            // written by CalculateCurrentSelectionStatistic.
            int streamVisIndex = 0;

            // Only the selected-frame caches are refreshed; the average and maximum caches are
            // read as they are. The boolean result is ignored, so a failed calculation simply
            // leaves null entries.
            if (statisticFrameType == StatisticFrameType.CurrentSelected)
                await CalculateCurrentSelectionStatistic();


            try
            {
                #region file statistic for each sensor

                for (int streamIdx = 0; streamIdx < streamCount; streamIdx++)
                {
                    // Undefined sensors leave their position slot null in the result.
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        posVis[streamIdx] = CurrentDeviceSetInfo.GetHorizontalPosition(streamIdx);
                        // Surface area and cell multiplier mask come from the visualizer at the
                        // sensor's position and scale the statistic for that position.
                        uint visArea = VizViewSingleton.GetVisualizer((int)posVis[streamIdx]).VisualizationSurfaceAreaInMM2;
                        float[] multiplierMask = VizViewSingleton.GetVisualizer((int)posVis[streamIdx]).SensorCellMultiplierMask;
                        int visPosIdx = (int)posVis[streamIdx];
                        // Each case picks the raw or tared cache for its frame type; the length,
                        // bounds and null checks leave the slot null instead of throwing when a
                        // cache is missing or shorter than the stream count.
                        switch (statisticFrameType)
                        {
                            case StatisticFrameType.CurrentSelected:
                                if (useTaredValues)
                                {
                                    if (m_Analyse_CurrentlySelectedFrameTared != null && m_Analyse_CurrentlySelectedFrameTared.Length > 0 && streamIdx < m_Analyse_CurrentlySelectedFrameTared.Length && m_Analyse_CurrentlySelectedFrameTared[streamIdx] != null)
                                    {
                                        // Threshold parameters come from the device set info's
                                        // sensor data for this stream, and false is passed for the
                                        // same flag in every case.
                                        sensorStatistic[visPosIdx] = m_Analyse_CurrentlySelectedFrameTared[streamIdx].GetSensorFrameStatistic(streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, visArea, multiplierMask);
                                    }
                                }
                                else
                                {
                                    if (m_Analyse_CurrentlySelectedFrameRaw != null && m_Analyse_CurrentlySelectedFrameRaw.Length > 0 && streamIdx < m_Analyse_CurrentlySelectedFrameRaw.Length && m_Analyse_CurrentlySelectedFrameRaw[streamIdx] != null)
                                    {
                                        sensorStatistic[visPosIdx] = m_Analyse_CurrentlySelectedFrameRaw[streamIdx].GetSensorFrameStatistic(streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, visArea, multiplierMask);
                                    }
                                }
                                break;
                            // Reads the average-pressure cache, which is not built in this method.
                            case StatisticFrameType.AveragePressure:
                                if (useTaredValues)
                                {
                                    if (m_Analyse_AvgPressureFrameTared != null && m_Analyse_AvgPressureFrameTared.Length > 0 && streamIdx < m_Analyse_AvgPressureFrameTared.Length && m_Analyse_AvgPressureFrameTared[streamIdx] != null)
                                    {
                                        sensorStatistic[visPosIdx] = m_Analyse_AvgPressureFrameTared[streamIdx].GetSensorFrameStatistic(streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, visArea, multiplierMask);
                                    }
                                }
                                else
                                {
                                    if (m_Analyse_AvgPressureFrameRaw != null && m_Analyse_AvgPressureFrameRaw.Length > 0 && streamIdx < m_Analyse_AvgPressureFrameRaw.Length && m_Analyse_AvgPressureFrameRaw[streamIdx] != null)
                                    {
                                        sensorStatistic[visPosIdx] = m_Analyse_AvgPressureFrameRaw[streamIdx].GetSensorFrameStatistic(streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, visArea, multiplierMask);
                                    }
                                }
                                break;
                            // Reads the maximum-pressure cache, which is likewise not built in
                            // this method.
                            case StatisticFrameType.MaxPressure:
                                if (useTaredValues)
                                {
                                    if (m_Analyse_MaxPressureFrameTared != null && m_Analyse_MaxPressureFrameTared.Length > 0 && streamIdx < m_Analyse_MaxPressureFrameTared.Length && m_Analyse_MaxPressureFrameTared[streamIdx] != null)
                                    {
                                        sensorStatistic[visPosIdx] = m_Analyse_MaxPressureFrameTared[streamIdx].GetSensorFrameStatistic(streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, visArea, multiplierMask);
                                    }
                                }
                                else
                                {
                                    if (m_Analyse_MaxPressureFrameRaw != null && m_Analyse_MaxPressureFrameRaw.Length > 0 && streamIdx < m_Analyse_MaxPressureFrameRaw.Length && m_Analyse_MaxPressureFrameRaw[streamIdx] != null)
                                    {
                                        sensorStatistic[visPosIdx] = m_Analyse_MaxPressureFrameRaw[streamIdx].GetSensorFrameStatistic(streamVisIndex, visPosIdx, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorThresholdParameters, false, visArea, multiplierMask);
                                    }
                                }
                                break;
                        }
                    }
                }
                #endregion file statistic for each sensor
            }
            catch (Exception ex)
            {
                // Any exception discards the partly filled array and returns null to the plugin.
                await Logger.LogExceptionAsync("GetStatisticFrames() failed!", ex);
                return null;
            }

            return sensorStatistic;
        }

        /// <summary>
        /// Reports 0 sensors while no record or no device set info is loaded, so callers can query
        /// it at any time.
        /// </summary>
        public int SensorCount { get { if (CurrentDataRecord == null) { return 0; } if (CurrentDataRecord.DeviceSetInfo == null) { return 0; } return (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; } }

        #endregion ISupportMasterDataPlugin members

        #region ISupportDataVisualizationPlugin members

        /// <summary>
        /// Returns all the postions to the reference markers
        /// </summary>
        /// <remarks>
        /// In the dataRecord we save no frameIndex only a Seconds position
        /// this position must converted in a frameIndex	
        /// with this frameIndex the reference marker are shown in the graphs and on the heatmap
        /// </remarks>
        /// <param name="sender">IVistPressPlugin object of the sender</param>
        /// <returns></returns>
        public async Task<ReferenceMarkerItem[]> GetReferenceMarker(IVisuPressPlugin sender)
        {
            // Collects the record's remarks that are markers of type ReferenceMarker and wraps
            // each in a ReferenceMarkerItem whose FrameIndex comes from GetFrameIndexFromMarker,
            // converting the stored seconds position into a frame. Returns null when no record or
            // remark list exists or on error.
            try
            {
                if (CurrentDataRecord == null)
                {
                    return null;
                }
                if (CurrentDataRecord.RemarkList == null)
                {
                    return null;
                }
                // Both conditions must hold; a remark with IsMarker set but another MarkerType is
                // not included.
                List<RemarkItem> markerlist = CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker == true && it.MarkerType == MarkerType.ReferenceMarker);
                // List.FindAll returns an empty list rather than null, so with no matching remark
                // the method returns an empty array, not null.
                if (markerlist != null)
                {
                    ReferenceMarkerItem[] markerResult = new ReferenceMarkerItem[markerlist.Count];

                    for (int itemCount = 0; itemCount < markerlist.Count; itemCount++)
                    {
                        // Results keep the order of the remark list, one item per matching remark.
                        int frame = GetFrameIndexFromMarker(markerlist[itemCount]);
                        markerResult[itemCount] = new ReferenceMarkerItem(markerlist[itemCount]) { FrameIndex = frame };
                    }
                    return markerResult;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetReferenceMarker(): failed unexpected!", ex);
            }
            return null;
        }

        /// <summary>
        /// Calculates the framestatistic for a given referenceMarker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="referenceMarker"></param>
        /// <param name="useTaredValues"></param>
        /// <returns></returns>
        public async Task<FrameStatistic> GetStatisticFramesForReferenceMarker(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            // Computes a FrameStatistic for the frame a reference marker points to, using the
            // sensor whose horizontal position matches the marker type. Returns null when no
            // record or marker is given, the frame index is negative, no sensor matches, or an
            // error occurs.
            FrameStatistic resFrameStatistic = null;
            try
            {
                if (CurrentDataRecord == null)
                {
                    return null;
                }
                if (referenceMarker == null)
                {
                    return null;
                }
                // A negative FrameIndex marks a marker without a frame position, so no statistic
                // is possible.
                if (referenceMarker.FrameIndex < 0)
                {
                    return null;
                }
                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition marker_pos = HorizontalPosition.None;
                // Type0 maps to the left sensor and Type1 to the right; any other type stays None
                // and only matches a sensor whose position is None.
                if (referenceMarker.ReferenceMarkerType == ReferenceMarkerType.Type0)
                {
                    marker_pos = HorizontalPosition.Left;
                }
                else if (referenceMarker.ReferenceMarkerType == ReferenceMarkerType.Type1)
                {
                    marker_pos = HorizontalPosition.Right;
                }
                int frameIndex = referenceMarker.FrameIndex;
                // -1 means no sensor found; the range check below then skips the calculation.
                int streamIndex = -1;
                // The first stream with the wanted position wins if several share it.
                for (int i = 0; i < streamCount; i++)
                {
                    if (CurrentDeviceSetInfo.GetHorizontalPosition(i) == marker_pos)
                    {
                        streamIndex = i;
                        break;
                    }
                }
                // The stream must also be defined in the device set; otherwise the result stays
                // null.
                if (streamIndex >= 0 && streamIndex < streamCount && CurrentDeviceSetInfo.IsSensorDataDefined(streamIndex))
                {
                    uint visArea = VizViewSingleton.GetVisualizer((int)marker_pos).VisualizationSurfaceAreaInMM2;
                    float[] multiplierMask = VizViewSingleton.GetVisualizer((int)marker_pos).SensorCellMultiplierMask;
                    // The visualizer's FrontCellsStartIndex is passed to FrameStatistic as the
                    // number of cells in the sensor front.
                    int numberOfCellsInSensorFront = VizViewSingleton.GetVisualizer((int)marker_pos).FrontCellsStartIndex;
                    // The frame index has no upper bound check here; an index beyond the recorded
                    // frames throws, is logged below, and the method returns null.
                    float[] sensorPressureValues = ArrayHelper.FilterNegativeValues(m_arrClientsFrameSensorValueLine[streamIndex][frameIndex]);
                    float[] sensorTaraValues = ArrayHelper.FilterNegativeValues(CurrentDataRecord.SensorThresholdParameters[streamIndex].TaraThresholds);
                    // As in CalculateCurrentSelectionStatistic, a fresh parameter object is filled
                    // with the filtered tara thresholds and used in both branches.
                    SensorThresholdParameters sensorThresholdParams = new SensorThresholdParameters((uint)sensorTaraValues.Length);
                    sensorThresholdParams.SetTaraThresholds(sensorTaraValues, false);
                    // The two branches differ only in whether the values are tared before the
                    // statistic is built; the same threshold object is passed either way.
                    if (useTaredValues)
                    {
                        sensorPressureValues = sensorThresholdParams.TaraSensorValues(sensorPressureValues);

                        resFrameStatistic = new FrameStatistic(sensorPressureValues, sensorThresholdParams, visArea, multiplierMask, numberOfCellsInSensorFront);
                    }
                    else
                    {
                        resFrameStatistic = new FrameStatistic(sensorPressureValues, sensorThresholdParams, visArea, multiplierMask, numberOfCellsInSensorFront);
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetStatisticFramesForReferenceMarker(): failed unexpected!", ex);
            }
            // Still null unless a matching defined sensor was found and no exception occurred.
            return resFrameStatistic;
        }

        /// <summary>
        /// Generate the four/six little visualization images of the visualization of the seat/back pressure mat
        /// </summary>
        /// <param name="sender">IVistPressPlugin object of the sender</param>
        /// <param name="sensorValues">Input sensor pressure values from all sensors of the current file frame</param>
        /// <param name="bWithMaxMarker"></param>
        /// <returns>Returns the visualization images of the seat/back pressure mat</returns>
        public async Task<BitmapSource[]> GetVisualizationImages(IVisuPressPlugin sender, float[][] sensorValues, bool bWithMaxMarker = false)
        {
            // Renders one heatmap image per input stream through the stream's frame presenter and
            // places it at the stream's visualizer position. Returns null when no record or
            // visualizer is available, or when rendering fails.
            if (CurrentDataRecord == null)
            {
                return null;
            }
            if (VizViewSingleton == null)
            {
                return null;
            }
            // The stream count comes from the outer length of the input, not from the device set
            // info.
            int streamCount = sensorValues.Length;
            int analyseFrameCount = (int)(VizViewSingleton.VisualizationCount / streamCount);
            MatrixSensorsAnalyseFrame analyseFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
            HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);
            // The array length equals the stream count but is indexed by position, so each
            // position cast to int must be below the stream count.
            BitmapSource[] img_sensor = ArrayHelper.CreateAndInitArray<BitmapSource>(streamCount, null);
            try
            {
                for (int streamIdx = 0; streamIdx < streamCount; streamIdx++)
                {
                    posVis[streamIdx] = CurrentDeviceSetInfo.GetHorizontalPosition(streamIdx);
                    // framePresenters is indexed by stream while the image lands at the position
                    // slot; the max-pressure marker is drawn only when bWithMaxMarker is true.
                    img_sensor[(int)posVis[streamIdx]] = framePresenters[streamIdx].CreateFrame(
                               streamIdx, (int)posVis[streamIdx], VizViewSingleton,
                               CurrentDataRecord, sensorValues[streamIdx], showMaxPressureMarker: bWithMaxMarker);
                }
            }
            catch (Exception ex)
            {
                // One failing stream discards all images, including those already rendered.
                await Logger.LogExceptionAsync("GetVisualizationImages() failed!", ex);
                return null;
            }

            return img_sensor;
        }

        /// <summary>
        /// Rotates a point about the centre of a width by height area. Example: point (10, 0) in a
        /// 10 by 10 area at 90 degrees; the centre is (5, 5), the offset (5, -5) becomes (5, 5), so
        /// the result is about (10, 10).
        /// </summary>
        private Point RotateAroundCenter(Point pt, double width, double height, double angleDegrees)
        {
            // Convert rotation angle from degrees to radians
            double angleRadians = angleDegrees * (Math.PI / 180.0);

            // Compute the center of the original image
            double cx = width / 2d;
            double cy = height / 2d;

            // Translate the point so that the rotation occurs about the origin.
            double x = pt.X - cx;
            double y = pt.Y - cy;

            // Apply the rotation formula:
            // x' = cos(angle)*x - sin(angle)*y
            // y' = sin(angle)*x + cos(angle)*y
            double cosA = Math.Cos(angleRadians);
            // Floating point cosine of 90 degrees is not exactly zero, so results for right angles
            // are close to, but not exactly, whole numbers.
            double sinA = Math.Sin(angleRadians);
            double rotatedX = x * cosA - y * sinA;
            double rotatedY = x * sinA + y * cosA;

            // Translate the point back into the original coordinate system.
            return new Point(cx + rotatedX, cy + rotatedY);
        }

        /// <summary>
        /// Maps a visualizer rotation angle to another angle by exact comparison: -90 gives 0, 0 or
        /// 360 gives -90, 90 gives 180, 180 gives -270, 270 gives 0. Any other value, such as 45 or
        /// 89.9, is returned unchanged. Note that -90 and 270 both map to 0.
        /// </summary>
        private double MapRotationAngle(double rotationAngle)
        {
            if (rotationAngle == -90)
            {
                return 0;
            }
            else if (rotationAngle == 0d || rotationAngle == 360)
            {
                return -90;
            }
            else if (rotationAngle == 90)
            {
                return 180;
            }
            else if (rotationAngle == 180)
            {
                return -270;
            }
            else if (rotationAngle == 270)
            {
                return 0;
            }
            return rotationAngle;
        }

        /// <summary>
        /// Generate the four/six little visualization images of the visualization of the seat/back pressure mat
        /// </summary>
        /// <param name="sender">IVistPressPlugin object of the sender</param>
        /// <param name="sensorValues">Input sensor pressure values from all sensors of the current file frame</param>
        /// <returns>Returns the visualization images of the seat/back pressure mat</returns>
        public async Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarker(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
        {
            // Same flow as GetVisualizationImages, but each presenter call also receives the
            // reference markers and is awaited, so the streams are rendered one after another. The
            // same position-indexing rule applies: each position cast to int must be below the
            // stream count.
            if (CurrentDataRecord == null)
            {
                return null;
            }
            if (VizViewSingleton == null)
            {
                return null;
            }
            int streamCount = sensorValues.Length;
            int analyseFrameCount = (int)(VizViewSingleton.VisualizationCount / streamCount);
            MatrixSensorsAnalyseFrame analyseFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
            HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);
            BitmapSource[] img_sensor = ArrayHelper.CreateAndInitArray<BitmapSource>(streamCount, null);
            try
            {
                for (int streamIdx = 0; streamIdx < streamCount; streamIdx++)
                {
                    posVis[streamIdx] = CurrentDeviceSetInfo.GetHorizontalPosition(streamIdx);
                    // Awaiting inside the loop means an exception from any stream ends the loop
                    // and returns null through the catch.
                    img_sensor[(int)posVis[streamIdx]] = await framePresenters[streamIdx].CreateFrameWithReferenceMarker(
                               streamIdx, (int)posVis[streamIdx], VizViewSingleton,
                               CurrentDataRecord, sensorValues[streamIdx], referenceMarkers);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationImages() failed!", ex);
                return null;
            }

            return img_sensor;
        }

        /// <summary>
        /// Generate four/six little visualization images of the visualization of the seat/back pressure mat
        /// with a history of the traces of the mass point movements
        /// </summary>
        /// <param name="sender">IVistPressPlugin object of the sender</param>
        /// <param name="sensorValues">Input sensor pressure values from all sensors of the current file frame</param>
        /// <param name="useTaredValues">If true uses the analyse frame history to tare the sensor threshold values otherwise use the raw values</param>
        /// <returns></returns>
        public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistory(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            // Renders each stream's heatmap with a trace of its stored mass point history, raw or
            // tared, and rotates the result by the visualizer's rotation angle. Returns null when
            // no record or visualizer is available, or on error.
            if (CurrentDataRecord == null)
            {
                return null;
            }
            if (VizViewSingleton == null)
            {
                return null;
            }
            int streamCount = sensorValues.Length;
            MatrixSensorsAnalyseFrame analyseFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
            HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);
            BitmapSource[] img_sensor = ArrayHelper.CreateAndInitArray<BitmapSource>(streamCount, null);
            // Replaces the position array with a fixed pair, so stream 0 always goes to the Left
            // slot and stream 1 to the Right slot regardless of the device set. A third stream
            // would index past this pair and end in the catch.
            posVis = new HorizontalPosition[] { HorizontalPosition.Left, HorizontalPosition.Right };
            try
            {
                // Stays 0, so the first history entry of the selected side is always used.
                int streamVisIndex = 0;
                for (int streamIdx = 0; streamIdx < streamCount; streamIdx++)
                {
                    // Streams with no values in the analyse frame are skipped and keep a null
                    // image.
                    if (analyseFrame != null && analyseFrame.SensorValues != null && analyseFrame.SensorValues[streamIdx] != null)
                    {
                        int visPosIdx = (int)posVis[streamIdx];
                        int mPoints_Idx = 0;
                        // The history side is chosen from the device set position: index 1 for
                        // Right, 0 for anything else. It can therefore differ from the image slot
                        // chosen above by stream index.
                        if (HorizontalPosition.Right == CurrentDeviceSetInfo.GetHorizontalPosition(streamIdx))
                        {
                            mPoints_Idx = 1;
                        }
                        List<Point2F> traceList = new List<Point2F>();
                        if (useTaredValues == true)
                        {
                            // ToList copies the stored points into a new list, so drawing cannot
                            // change the history arrays.
                            traceList = m_arrAnalyseSensorMassPointsTared[mPoints_Idx][streamVisIndex].ToList();
                        }
                        else
                        {
                            traceList = m_arrAnalyseSensorMassPointsRaw[mPoints_Idx][streamVisIndex].ToList();
                        }

                        // This call uses the MINSCALE and MAXSCALE constants for the colour range,
                        // not the record's MinNmScale and MaxNmScale used to build the analyse
                        // frame.
                        img_sensor[visPosIdx] = await analyseFrame.GetSensorBitmapImageWithMasspointHistoryAsync(streamIdx, visPosIdx, VizViewSingleton, traceList, Colors.Black, 1f, 4f, Colors.Black, MINSCALE, MAXSCALE, false);
                        // The rotation is applied only while the record has device set info;
                        // otherwise the image stays unrotated.
                        if (CurrentDataRecord.DeviceSetInfo != null)
                        {
                            var translation = new RotateTransform(VizViewSingleton.GetVisualizer(visPosIdx).RotationAngle);
                            // A TransformedBitmap with a 90 or 270 degree rotation swaps the
                            // image's width and height.
                            img_sensor[visPosIdx] = new TransformedBitmap(img_sensor[visPosIdx], translation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationImagesWithMasspointHistory() failed!", ex);
                return null;
            }

            return img_sensor;
        }

        /// <summary>
        /// Generate the Center of Pressure visualization image based on the two seat/back sensor images
        /// with a history of the traces of the mass point movements
        /// </summary>
        /// <param name="sender">IVistPressPlugin object of the sender</param>
        /// <param name="sensorValues">Input sensor pressure values from all sensors of the current file frame</param>
        /// <param name="useTaredValues">If true uses the analyse frame history to tare the sensor threshold values otherwise use the raw values</param>
        /// <returns></returns>
        public async Task<BitmapSource> GetVisualizationCopImage(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            return null;
        }

        /// <summary>
        /// Generates a heatmap scale image for the matching color of the heatmap
        /// </summary>
        /// <param name="sender">IVistPressPlugin object of the sender</param>
        /// <param name="width">Width of the scale image</param>
        /// <param name="height">Height of the scale image</param>
        /// <param name="labelCount"></param>
        /// <returns>Returns a new texture image</returns>
        public async Task<BitmapSource> GetVisualizationScaleImage(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4)
        {
            // Delegates to GenerateHeatmapScaleImage with the page's m_MinNmScale and
            // m_MaxNmScale; any exception is logged and turned into null.
            BitmapSource resScaleImage = null;
            try
            {
                resScaleImage = GenerateHeatmapScaleImage(width, height, m_MinNmScale, m_MaxNmScale, labelCount);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationScaleImage() failed!", ex);
                return null;
            }

            return resScaleImage;
        }

        /// <summary>
        /// Draws a horizontal heatmap colour scale with value labels into a bitmap of the requested
        /// size. The height is split into thirds: labels in the top band, the rounded heatmap in
        /// the middle band, the bottom band left white. Returns null without a visualizer, for a
        /// zero size, or when the heatmap buffer cannot be converted.
        /// </summary>
        public BitmapSource GenerateHeatmapScaleImage(uint width, uint height, double minScaleValue, double maxScalevalue, uint labelCount = 4)
        {
            if (VizViewSingleton == null)
            {
                return null;
            }
            // Width and height are unsigned, so these checks only reject zero.
            if (width <= 0)
            {
                return null;
            }
            if (height <= 0)
            {
                return null;
            }
            double padding = 50;
            // height / 3 is integer division on uint before conversion to double; a height of 100
            // gives 33, not 33.33.
            double heatMapHeight = height / 3;
            // A padding of 50 on each side is taken from the width, so widths of 100 or less leave
            // no room for the heatmap.
            double heatMapWidth = width - 2 * padding;
            double labelTextHeight = height / 3;

            // The red share is maxScalevalue as a percentage of MAXSCALE; a maxScalevalue equal to
            // half of MAXSCALE gives 50.
            double redMaxLimit = (maxScalevalue * 100) / MAXSCALE;
            // The share is set on the shared VizViewSingleton before the buffer is generated, so
            // the generated colours reflect it.
            VizViewSingleton.SetNewRedGradientShare(redMaxLimit);
            byte[] heatmap_colors = VizViewSingleton.GenerateHeatMapImageBuffer((uint)heatMapWidth, (uint)heatMapHeight);
            BitmapSource heatmap_image = ImageUtil.BytesToImage(heatmap_colors, (int)heatMapWidth, (int)heatMapHeight);

            double yValTextVertPos;
            double sensorScaleXValuesPos;

            // Within the label band, 40 percent is held back and the other 60 percent becomes the
            // font size; labels start at 15 percent of the band from the top. Example: height 90
            // gives a band of 30, font size 18 and label top 4.5.
            int embeddedTextHeight = (int)(0.4 * labelTextHeight);
            yValTextVertPos = labelTextHeight - embeddedTextHeight;
            sensorScaleXValuesPos = 0.15 * labelTextHeight;

            Typeface font1 = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Regular, FontStretches.Normal);
            // When the byte buffer could not be turned into an image, no scale is drawn and null
            // is returned.
            if (heatmap_image != null)
            {
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    //draw a white background for the rendering visual => unused space around rounded heatmap will also be white
                    drawingContext.DrawRectangle(new SolidColorBrush(Colors.White), null, new Rect(0, 0, width, height));

                    //draw the heatmap centered within the outer rectangle (there is a unused gap on left and right site of the heatmap)
                    double radius = heatMapHeight / 2.0;
                    // The heatmap rectangle starts at y = heatMapHeight, which places it in the
                    // middle third below the labels.
                    drawingContext.DrawRoundedRectangle(
                        new ImageBrush(heatmap_image),
                        new Pen(new SolidColorBrush(Colors.Gray), 2.0),  // Gray outline (2px thick)
                        new Rect(padding, heatMapHeight, heatMapWidth, heatMapHeight),
                        radius, // <-- radiusX (half height = fully rounded ends)
                        radius); // <-- radiusY

                    // The heatmap width is split into labelCount + 1 columns. Example: width 300
                    // and 4 labels give columns of 60, with inner labels at x = 110, 170, 230 and
                    // 290 after the 50 padding.
                    double columnWidth = heatMapWidth / (labelCount + 1);

                    SolidColorBrush brushText = new SolidColorBrush(Colors.Gray) { };
                    // Every label uses the MINSCALE and MAXSCALE constants, so the label values do
                    // not depend on the min and max parameters of this method; maxScalevalue only
                    // affects the red share.
                    FormattedText x_label_text_min = new FormattedText(String.Format("{0:0.0}", MINSCALE), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, font1, yValTextVertPos, brushText, VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);
                    drawingContext.DrawText(x_label_text_min, new Point(padding, sensorScaleXValuesPos));

                    // Each inner label shows i * pressureStep without adding MINSCALE, so the
                    // labels equal the true positions on the range only when MINSCALE is 0.
                    double pressureStep = (double)(MAXSCALE - MINSCALE) / (float)(labelCount + 1);
                    for (int i = 1; i < (labelCount + 1); i++)
                    {
                        double xLabelPos = padding + i * columnWidth;
                        FormattedText x_label_text = new FormattedText(String.Format("{0:0.0}", i * pressureStep), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, font1, yValTextVertPos, brushText, VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);
                        drawingContext.DrawText(x_label_text, new Point(xLabelPos, sensorScaleXValuesPos));
                    }
                    FormattedText x_label_text_max = new FormattedText(String.Format("{0:0.0}", MAXSCALE), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, font1, yValTextVertPos, brushText, VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);
                    // The maximum label is right-aligned by subtracting its measured width from
                    // the right padding edge.
                    drawingContext.DrawText(x_label_text_max, new Point(width - padding - x_label_text_max.Width, sensorScaleXValuesPos));
                }
                // The drawing is rendered at the full requested size using ImageUtil's default DPI
                // and pixel format.
                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)width, (int)height, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat);
                bitmap.Render(drawingVisual);
                return bitmap;
            }
            return null;
        }

        /// <summary>
        /// Generate the two little border images of the visualization of the seat/back pressure mat
        /// </summary>
        /// <param name="sender">IVistPressPlugin object of the sender</param>
        /// <returns>Returns the border images of the seat/back pressure mat</returns>
        public async Task<BitmapSource[]> GetVisualizationBorderImage(IVisuPressPlugin sender)
        {
            // Builds the border image of every defined sensor from its visualizer, using the
            // visualizer's border colour, image effect and all zones, then rotates it like the
            // heatmaps. The array is indexed by visualizer position; positions without a defined
            // sensor stay null. Returns null without a record or visualizer, or on error.
            if (CurrentDataRecord == null)
            {
                return null;
            }
            if (VizViewSingleton == null)
            {
                return null;
            }
            // Unlike the heatmap methods, this array has VisualizationCount entries, so positions
            // up to the visualizer count fit.
            BitmapSource[] img_border = ArrayHelper.CreateAndInitArray<BitmapSource>(VizViewSingleton.VisualizationCount, null);
            try
            {
                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);
                for (int streamIdx = 0; streamIdx < streamCount; streamIdx++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(streamIdx))
                    {
                        posVis[streamIdx] = CurrentDeviceSetInfo.GetHorizontalPosition(streamIdx);
                        img_border[(int)posVis[streamIdx]] = VizViewSingleton.GetVisualizer((int)posVis[streamIdx]).ReturnBorderBitmapSource(VizViewSingleton.GetVisualizer((int)posVis[streamIdx]).BorderColor, VizViewSingleton.GetVisualizer((int)posVis[streamIdx]).BorderImageEffect, ZoneDraw.All);
                        // Rotation is applied only while the record has device set info, matching
                        // GetVisualizationImagesWithMasspointHistory.
                        if (CurrentDataRecord.DeviceSetInfo != null)
                        {
                            var translation = new RotateTransform(VizViewSingleton.GetVisualizer((int)posVis[streamIdx]).RotationAngle);
                            img_border[(int)posVis[streamIdx]] = new TransformedBitmap(img_border[(int)posVis[streamIdx]], translation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationBorderImage() failed!", ex);
                return null;
            }

            return img_border;
        }

        /// <summary>
        /// Reports 0 visualizations while VizViewSingleton is not set, so plugins can query it
        /// before the view exists.
        /// </summary>
        public int VisualizationCount { get { if (VizViewSingleton == null) { return 0; } return VizViewSingleton.VisualizationCount; } }

        #endregion ISupportDataVisualizationPlugin members

        #region ISupportDataVisualization2Plugin members

        public string[] PressureUnitsText
        {
            get
            {
                // Hands out the array from PressureUnitTextDevice without copying it.
                return PressureUnitTextDevice;
            }
        }

        #endregion ISupportDataVisualization2Plugin members
    }
}

/*
 * Supports the seat-mat measurement page: command-bar button behaviour for the charts, a bounded
 * list of mass points, visualisation rebuilds when interpolation or sensor-position display
 * changes, cutting a frame range out of the current record into a saved child record, and
 * preparing the device record download list. Cutting state lives in the start and end frame
 * fields, where -1 means unset. Each frame setter calls UpdateCuttingMarkers, which rewrites the
 * main and preview marker dictionaries and then pushes them to the charts. Visualisation changes
 * follow one order: set ForceReInit, await ReInitVisualisation, clear ForceReInit, then rescale on
 * the dispatcher after a short delay.
 */
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using Microsoft.Win32;
using MeasuringComponents;
using MeasuringComponents.Pressure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Direct2D.Controls.Charts;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress;
using VisuPress.Logging;
using VisuPressPlugins;
using VPResX;
using Newtonsoft.Json.Linq;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Resources;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Ink;
using MeasuringComponents.Pressure.MatrixSensor;
using FtdiCommunication;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin, IVisuPressPage, ITranslation, ILoadFiles
    {
        #region Chart Anzeigeeinstellungen

        /// <summary>
        /// Handles two call paths. When sender is a button, it toggles ShowTara, pushes the overall
        /// statistics, and sends the button name and new state to the comparison side. When sender
        /// is null and args are present, it applies the state carried in e.Handled and pushes the
        /// statistics without notifying back. A null sender with null args does nothing.
        /// </summary>
        private async void SwitchTaraButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                // The cast assumes the sender is a Button; any other type throws
                // InvalidCastException inside this async void handler.
                Button btn = (Button)sender;
                if (ShowTara == true)
                {
                    await SetShowTaraAsync(false);
                }
                else
                {
                    await SetShowTaraAsync(true);
                }
                if (CurrentDataRecord != null)
                {
                    // The statistics are read only after SetShowTaraAsync has completed, so they
                    // reflect the new tara state. The device index and two other slots are sent as
                    // 0, the cm² area is multiplied by 100, and the frame count is cast to ulong.
                    await this.VisuPressApp.ProxySend_NotifyNewOverallStatisticData(0, Device0OverallMaxPressure, Device0OverallMinPressure, Device0OverallAvgPressure, 0, 0, Device0OverallAvgPressureArea, Device0OverallAvgPressureAreaCM2 * 100, (ulong)CurrentDataRecord.FrameCount);
                }
                // ShowTara is read after the toggle, so the receiver gets the new state rather
                // than the previous one.
                await this.VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision(btn.Name, ShowTara);
            }
            else
            {
                if (sender == null && e != null)
                {
                    bool Handled = e.Handled;//Tara Zustand steht in e.Handled, da er von ComparisionMaster gesetzt wird
                    await SetShowTaraAsync(Handled);
                    if (CurrentDataRecord != null)
                    {
                        // Same statistics push as in the button path, but it is skipped when no
                        // record is loaded.
                        await this.VisuPressApp.ProxySend_NotifyNewOverallStatisticData(0, Device0OverallMaxPressure, Device0OverallMinPressure, Device0OverallAvgPressure, 0, 0, Device0OverallAvgPressureArea, Device0OverallAvgPressureAreaCM2 * 100, (ulong)CurrentDataRecord.FrameCount);
                    }
                    //Kein Notify to MasterControl notwendig, da dies von dort aus gerufen wird
                }

            }
        }

        /// <summary>
        /// RotateButton is excluded so that hovering never replaces its permanent highlight; every
        /// other sender gets the hover brush and must be a Button.
        /// </summary>
        void VisualizationCommandBarButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender == RotateButton)
            {
                return;
            }
            Button btn = (Button)sender;
            btn.Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
        }

        /// <summary>
        /// Restores the background after hover according to each toggle's state: Masspoints,
        /// SwitchTara and SetReferenceMarkerMode get the pressed brush when their flag is true and
        /// transparent otherwise. RotateButton is left as it is. Any other button keeps the hover
        /// brush, because no branch resets it.
        /// </summary>
        void VisualizationCommandBarButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender == MasspointsButton)
            {
                Button btn = (Button)sender;
                if (ShowMasspointsOnVisualizer == true)
                {
                    btn.Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    btn.Background = new SolidColorBrush(Colors.Transparent);
                }
            }
            else
            {
                if (sender == RotateButton)
                {
                    //Rotate soll dauerhaft leuchten!
                }
                else
                {
                    if (sender == SwitchTaraButton)
                    {
                        Button btn = (Button)sender;
                        if (ShowTara == true)
                        {
                            btn.Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                        }
                        else
                        {
                            btn.Background = new SolidColorBrush(Colors.Transparent);
                        }
                    }
                    else
                    {
                        if (sender == SetReferenceMarkerModeButton)
                        {
                            Button btn = (Button)sender;
                            if (IsSetFlagMode == true)
                            {
                                btn.Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                            }
                            else
                            {
                                btn.Background = new SolidColorBrush(Colors.Transparent);
                            }
                        }
                    }
                }
            }
        }

        #region Masspoints Handling

        /// <summary>
        /// Appends the current timestamp and mass point to two parallel lists and trims the oldest
        /// entry once the point count exceeds the threshold. The lists are changed in place and the
        /// same point list is returned. Example with a threshold of 3 and three stored points: a
        /// fourth call raises the count to 4, which is greater than 3, so index 0 is removed from
        /// both lists and 3 remain. Only one entry is removed per call, so lists that are already
        /// longer than a lowered threshold shrink by one per call.
        /// </summary>
        private List<Point2F> HandleMasspointsByCount(ref List<DateTime> lstTimestamps, List<Point2F> lstMasspoints, DateTime currTimestamp, Point2F currMassPoint, int thresholdShowMasspointCount)
        {
            try
            {
                // The lock serialises changes to the shared lists between callers that use the
                // same lock object.
                lock (AsyncLockMasspointHandling)
                {
                    if (lstTimestamps.Count > 0)
                    {
                        // A call is skipped as a duplicate only when both the last timestamp and
                        // the last point equal the current ones. The same timestamp with a
                        // different point is still appended.
                        if (lstTimestamps.Last() == currTimestamp)
                        {
                            if (lstMasspoints.Count > 0)
                            {
                                if (lstMasspoints.Last() == currMassPoint)
                                {
                                    return lstMasspoints;
                                }
                            }
                        }
                    }
                    lstTimestamps.Add(currTimestamp);
                    lstMasspoints.Add(currMassPoint);
                    // The threshold is checked against the point list only; the timestamp list is
                    // trimmed alongside it to keep both lists aligned by index.
                    if (lstMasspoints.Count > thresholdShowMasspointCount)
                    {
                        if (lstTimestamps.Count > 0)
                        {
                            lstTimestamps.RemoveAt(0);
                        }
                        if (lstMasspoints.Count > 0)
                        {
                            lstMasspoints.RemoveAt(0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception the error is logged and the lists are returned in whatever state
                // they reached.
                Logger.LogException("HandleMasspointsByTime(...) failed!", e);
            }
            return lstMasspoints;
        }


        #endregion

        #endregion Chart Anzeigeeinstellungen

        #region Sensor Interpolation handling

        /// <summary>
        /// Raises change notification so that bound controls can show or hide the interpolation
        /// switch.
        /// </summary>
        public bool ShowInterpolationSwitch
        {
            get { return m_bShowInterpolationSwitch; }
            set { m_bShowInterpolationSwitch = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Computed from the current variant and has no setter, so the click handler raises its
        /// change notification explicitly.
        /// </summary>
        public string InterpolationModeButtonLabel
        {
            get { return CurrentSensorInterpolationVariant.Stringified(); }
        }

        /// <summary>
        /// Cycles the interpolation variant by its numeric value. A value above 3 after
        /// incrementing wraps to 2, so once the value reaches 2 it alternates 2, 3, 2. Example: 3
        /// becomes 4, which is greater than 3, so the result is 2. The value 1 becomes 2.
        /// </summary>
        private async void InterpolationModeButton_Click(object sender, RoutedEventArgs e)
        {
            int iSensorInterpolationVariant = (int)CurrentSensorInterpolationVariant;
            if (iSensorInterpolationVariant + 1 > 3)
            {
                iSensorInterpolationVariant = 2;
            }
            else
            {
                iSensorInterpolationVariant++;
            }
            CurrentSensorInterpolationVariant = (SensorInterpolationVariant)iSensorInterpolationVariant;
            ForceReInit = true;
            // Writes the new variant to the MeasuringComponents settings object so that it is
            // available as the stored setting.
            MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant = (int)CurrentSensorInterpolationVariant;
            // ForceReInit stays true for the whole rebuild and is cleared only after
            // ReInitVisualisation has completed.
            await ReInitVisualisation();
            ForceReInit = false;
            // Waits 200 ms on a worker thread, then runs ScaleChanged(false) on the UI dispatcher
            // at Render priority and awaits the task it returns, so the click handler continues
            // only after the rescale.
            await Task.Run(async () =>
            {
                await Task.Delay(200);
                await this.Dispatcher.Invoke(async () =>
                {
                    await ScaleChanged(false);
                }, DispatcherPriority.Render);
            });
            // Raised last, so the label updates after the rebuild and the rescale.
            NotifyPropertyChanged("InterpolationModeButtonLabel");
        }

        /// <summary>
        /// A string view of m_nSupport for binding. Input that does not parse as an int is ignored:
        /// the field and notification stay untouched, because Buffer is used only when TryParse
        /// succeeds.
        /// </summary>
        public string NSupport
        {
            get { return m_nSupport.ToString(); }
            set
            {
                int Buffer = m_nSupport;
                if (int.TryParse(value, out Buffer))
                {
                    m_nSupport = Buffer;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool ShowSensorPositions
        {
            get { return m_bShowSensorPositions; }
            set { m_bShowSensorPositions = value; NotifyPropertyChanged(); }
        }


        /// <summary>
        /// Toggles sensor-position display, writes the on/off text into the clicked button, then
        /// runs the same forced rebuild and delayed rescale sequence as the interpolation button.
        /// </summary>
        private async void SetNSupportButton_Click(object sender, RoutedEventArgs e)
        {
            ForceReInit = true;
            ShowSensorPositions = !m_bShowSensorPositions;
            if (ShowSensorPositions == true)
            {
                ((Button)sender).Content = "POS an";
            }
            else
            {
                ((Button)sender).Content = "POS aus";
            }
            await ReInitVisualisation();
            ForceReInit = false;
            await Task.Run(async () =>
            {
                await Task.Delay(200);
                await this.Dispatcher.Invoke(async () =>
                {
                    await ScaleChanged(false);
                }, DispatcherPriority.Render);
            });
        }
        #endregion


        #region Cutting

        /// <summary>
        /// Main and preview dictionaries are cleared together so that both charts always show the
        /// same marker set.
        /// </summary>
        private void ClearCuttingMarkerDictionary()
        {
            m_dictCuttingChartMarkers.Clear();
            m_dictCuttingPreviewChartMarkers.Clear();
        }
        private void ClearCuttingMarkerAreasDictionary()
        {
            m_dictCuttingChartMarkerAreas.Clear();
            m_dictCuttingPreviewChartMarkerAreas.Clear();
        }

        /// <summary>
        /// Clears all cutting markers and areas, then sets both frames to -1 through their setters,
        /// each of which rebuilds the markers. It pushes the empty result to the charts and
        /// refreshes the cutting panel visibility binding.
        /// </summary>
        private void ResetCutting()
        {
            ClearCuttingMarkerDictionary();
            ClearCuttingMarkerAreasDictionary();
            CuttingStartFrame = -1;
            CuttingEndFrame = -1;
            UpdateGeneralMarkerInCharts();
            UpdateGeneralMarkerAreasInCharts();
            NotifyPropertyChanged("CmdBarCuttingPanelVisibility");
        }

        /// <summary>
        /// Rebuilds cutting markers from the frame fields. Key C0 holds the start marker and C1 the
        /// end marker, each added to the main chart at font size 16 and the preview chart at size
        /// 10. The area C0-C1 is added only when both frames are set and is removed when either
        /// frame is unset. The charts are refreshed at the end in every case.
        /// </summary>
        private void UpdateCuttingMarkers()
        {
            // The marker test uses >= 0, while IsCuttingStartFrameSet tests != -1. A start frame
            // of -1 removes C0 together with the shared C0-C1 area.
            if (m_nCuttingStartFrame >= 0)
            {
                MarkerPoint markerCutStart = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDDA",
                    ToolTip = VPResX.SeatMatMeasurementPage.ChartCutMarkerStartLabel,
                    Index = m_nCuttingStartFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerStartColor")).Color,
                    Thickness = 2,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 16
                };
                this.m_dictCuttingChartMarkers["C0"] = markerCutStart;

                MarkerPoint markerCutStart_P = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDDA",
                    ToolTip = VPResX.SeatMatMeasurementPage.ChartCutMarkerStartLabel,
                    Index = m_nCuttingStartFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerStartColor")).Color,
                    Thickness = 2,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 10
                };
                this.m_dictCuttingPreviewChartMarkers["C0"] = markerCutStart_P;
            }
            else
            {
                if (m_dictCuttingChartMarkers.ContainsKey("C0"))
                {
                    this.m_dictCuttingChartMarkers.Remove("C0");
                }
                if (m_dictCuttingPreviewChartMarkers.ContainsKey("C0"))
                {
                    this.m_dictCuttingPreviewChartMarkers.Remove("C0");
                }
                if (m_dictCuttingChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    this.m_dictCuttingChartMarkerAreas.Remove("C0-C1");
                }

                if (m_dictCuttingPreviewChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    this.m_dictCuttingPreviewChartMarkerAreas.Remove("C0-C1");
                }
            }

            if (m_nCuttingEndFrame >= 0)
            {
                MarkerPoint markerCutEnd = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDD9",
                    ToolTip = VPResX.SeatMatMeasurementPage.ChartCutMarkerEndLabel,
                    Index = m_nCuttingEndFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerEndColor")).Color,
                    Thickness = 2,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 16
                };
                this.m_dictCuttingChartMarkers["C1"] = markerCutEnd;

                MarkerPoint markerCutEnd_P = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDD9",
                    ToolTip = VPResX.SeatMatMeasurementPage.ChartCutMarkerEndLabel,
                    Index = m_nCuttingEndFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerEndColor")).Color,
                    Thickness = 2,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 10
                };
                this.m_dictCuttingPreviewChartMarkers["C1"] = markerCutEnd_P;

                // Checked only inside the end-frame branch, so the area needs both frames set.
                // Example: start 40 and end 90 give an area from index 40 to index 90.
                if (CanCut == true)
                {
                    MarkerArea markerArea = new MarkerArea()
                    {
                        DoRender = true,
                        Label = VPResX.SeatMatMeasurementPage.ChartCuttingAreaLabel,
                        ToolTip = VPResX.SeatMatMeasurementPage.ChartCuttingAreaTooltip,
                        StartIndex = m_nCuttingStartFrame,
                        EndIndex = m_nCuttingEndFrame,
                        Color = ((SolidColorBrush)FindResource("GaitProfileChart.CuttingAreaColor")).Color,
                        FontFamily = "Arial",
                        FontSize = 16
                    };
                    this.m_dictCuttingChartMarkerAreas["C0-C1"] = markerArea;
                    // The same MarkerArea instance is stored in both dictionaries, so a change to
                    // it shows in both charts.
                    this.m_dictCuttingPreviewChartMarkerAreas["C0-C1"] = markerArea;
                }
            }
            else
            {
                if (m_dictCuttingChartMarkers.ContainsKey("C1"))
                {
                    this.m_dictCuttingChartMarkers.Remove("C1");
                }
                if (m_dictCuttingPreviewChartMarkers.ContainsKey("C1"))
                {
                    this.m_dictCuttingPreviewChartMarkers.Remove("C1");
                }
                if (m_dictCuttingChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    this.m_dictCuttingChartMarkerAreas.Remove("C0-C1");
                }

                if (m_dictCuttingPreviewChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    this.m_dictCuttingPreviewChartMarkerAreas.Remove("C0-C1");
                }
            }

            UpdateGeneralMarkerInCharts();
            UpdateGeneralMarkerAreasInCharts();
        }

        /// <summary>
        /// True only when neither frame equals -1. It gates both the area drawing and child
        /// creation.
        /// </summary>
        public bool CanCut
        {
            get { return this.IsCuttingStartFrameSet == true && this.IsCuttingEndFrameSet == true; }
        }
        public bool IsCuttingStartFrameSet
        {
            get { return CuttingStartFrame != -1; }
        }
        public bool IsCuttingEndFrameSet
        {
            get { return CuttingEndFrame != -1; }
        }

        public string CuttingButton_StartMarkerStatusSymbol
        {
            get
            {
                if (IsCuttingStartFrameSet == true)
                {
                    return "\uE77A"; //Close
                }
                else
                {
                    return "\uE840"; //Pencil
                }
            }
        }

        public string CuttingButton_EndMarkerStatusSymbol
        {
            get
            {
                if (IsCuttingEndFrameSet == true)
                {
                    return "\uE77A"; //Close
                }
                else
                {
                    return "\uE840"; //Pencil
                }
            }
        }

        /// <summary>
        /// Each assignment, even of an unchanged value, rebuilds the chart markers before notifying
        /// the frame, its status symbol and CanCut.
        /// </summary>
        public int CuttingStartFrame
        {
            get { return m_nCuttingStartFrame; }
            set
            {
                m_nCuttingStartFrame = value;
                UpdateCuttingMarkers();
                NotifyPropertyChanged();
                NotifyPropertyChanged("CuttingButton_StartMarkerStatusSymbol");
                NotifyPropertyChanged("CanCut");
            }
        }
        public int CuttingEndFrame
        {
            get { return m_nCuttingEndFrame; }
            set
            {
                m_nCuttingEndFrame = value;
                UpdateCuttingMarkers();
                NotifyPropertyChanged();
                NotifyPropertyChanged("CuttingButton_EndMarkerStatusSymbol");
                NotifyPropertyChanged("CanCut");
            }
        }

        /// <summary>
        /// Toggles the start marker. If it is already set it is cleared; otherwise it takes the
        /// current frame. If an end frame exists and lies before the new start, the two are swapped
        /// so that start is never after end. Example: end 80 with the current frame 120 gives start
        /// 80 and end 120. Each assignment redraws, so both frames briefly equal 80 during the
        /// swap.
        /// </summary>
        private void CuttingButton_SetStartMarker_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsCuttingStartFrameSet == true)
            {
                this.CuttingStartFrame = -1;
            }
            else
            {
                this.CuttingStartFrame = this.CurrentFrame;

                //ggf. AUTOMATISCHER Tausch
                if (this.CuttingEndFrame >= 0)
                {
                    if (this.CuttingStartFrame > this.CuttingEndFrame)
                    {
                        int iFrameBuffer = this.CuttingStartFrame;
                        this.CuttingStartFrame = this.CuttingEndFrame;
                        this.CuttingEndFrame = iFrameBuffer;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the start handler. Example: start 100 with the current frame 30 gives end 30,
        /// which is less than 100, so the swap leaves start 30 and end 100.
        /// </summary>
        private void CuttingButton_SetEndMarker_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsCuttingEndFrameSet == true)
            {
                this.CuttingEndFrame = -1;
            }
            else
            {
                this.CuttingEndFrame = this.CurrentFrame;

                //ggf. AUTOMATISCHER Tausch
                if (this.CuttingStartFrame >= 0)
                {
                    if (this.CuttingStartFrame > this.CuttingEndFrame)
                    {
                        int iFrameBuffer = this.CuttingStartFrame;
                        this.CuttingStartFrame = this.CuttingEndFrame;
                        this.CuttingEndFrame = iFrameBuffer;
                    }
                }
            }
        }

        /// <summary>
        /// Zeigt den Fortschritt beim Erzeugen des Child Records in der Wartemeldung an
        /// </summary>
        public async Task ShowCreateChildRecordDataPercent(int percentLoaded)
        {
            // Passed as the progress callback to ExtractChildRecordData; the percent is placed
            // into the localised wait message.
            await ChangeWaitScreenMessageAsync(String.Format(GetPageStringResource("WaitScreenMsg_CreateChildRecord"), percentLoaded));
        }

        /// <summary>
        /// The new child record is automatically saved in the appropriate folder.
        /// After saving the new child record, the record list is updated immediately.
        /// Optionally the new child record is immediately loaded too.
        /// </summary>
        private async void CuttingButton_CreateNewChild_Click(object sender, RoutedEventArgs e)
        {
            bool bRes = false;
            if (CanCut == true)
            {
                try
                {
                    await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMsg_CreateChildRecord"), 0));

                    SeatMatDataRecord newChildRecordData = await MatrixSensorDataRecordBase.ExtractChildRecordData(CurrentDataRecord, CuttingStartFrame, CuttingEndFrame, ShowCreateChildRecordDataPercent);
                    if (newChildRecordData != null)
                    {
                        // Both null and empty descriptions are replaced by the record's info
                        // string before saving.
                        if ((newChildRecordData.RecordDescription == null) || (newChildRecordData.RecordDescription == ""))
                        {
                            newChildRecordData.RecordDescription = newChildRecordData.GetRecordInfoString();
                        }
                        bRes = await SaveChildRecordDataAsync(newChildRecordData);
                    }
                    // Runs even when extraction returned null or saving failed, so the cut range
                    // is always discarded after an attempt.
                    ResetCutting();
                    if (bRes == true)// when saving child record was successfull
                    {
                        if (VPResX.Settings.Default.DontShowAgain_SwitchToNewChildRecord == false)
                        {
                            MessageDialogEx SwitchToNewChildRecordDialog = new MessageDialogEx(
                                GetPageStringResource("SwitchToNewChildRecordDialogText"),
                                GetPageStringResource("SwitchToNewChildRecordDialogTitle"),
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question,
                                MessageBoxResult.Yes,
                                GetPageStringResource("DontShowAgain_SwitchToNewChildRecordText"),
                                false);

                            // The record list is refreshed only after the user answers, so it
                            // already contains the saved child when a switch is requested.
                            MessageBoxResult msgBxRes = await SwitchToNewChildRecordDialog.ShowAsync(false);
                            await InitRecordList();
                            if (msgBxRes == MessageBoxResult.Yes)//Switch to the new child Record
                            {
                                // The child is loaded only when a save path was recorded. Choosing
                                // Yes resets the don't-show-again flag to false and ignores the
                                // checkbox.
                                if (newChildRecordData.LastSavedAsPath != "")
                                {
                                    bRes = await LoadRecordFileAsync(newChildRecordData.LastSavedAsPath);
                                    VPResX.Settings.Default.DontShowAgain_SwitchToNewChildRecord = false;
                                }
                            }
                            else
                            {
                                // Choosing No stores the checkbox state and stays on the parent
                                // record, whose remark list is reloaded.
                                VPResX.Settings.Default.DontShowAgain_SwitchToNewChildRecord = SwitchToNewChildRecordDialog.CheckboxChecked;
                                await LoadRemarkListFromCurrentDataRecord();
                            }
                        }
                        else
                        {
                            await InitRecordList();
                            await LoadRemarkListFromCurrentDataRecord();
                        }
                    }
                }
                catch (Exception x)
                {
                    await Logger.LogExceptionAsync("CuttingButton_CreateNewChild_Click(...) failed!", x);
                }
                finally
                {
                    await HideWaitScreenAsync();
                }
            }
        }

        /// <summary>
        /// Saves the child record data by calling SaveRecordFileAsync(...)
        /// </summary>
        private async Task<bool> SaveChildRecordDataAsync(SeatMatDataRecord childRecordData)
        {
            bool bRes = false;

            if (CurrentMasterData == null)
            {
                return false;
            }
            if (childRecordData == null)
            {
                return false;
            }

            if (this.VisuPressApp.UseDataBaseServer)
            {
                if (this.VisuPressApp.IsDataBaseServerFound)
                {
                    string accountNo = CurrentMasterData.AccountNumber;
                    string parentRecordId = childRecordData.ParentRecordId;
                    string childRecordId = childRecordData.RecordId;

                    bRes = await SaveRecordFileAsync(childRecordData, accountNo + "/" + parentRecordId + "/" + childRecordId, true);
                }
            }
            else
            {
                string fileName = RecordInfo.CreateRecordFilename(childRecordData.OriginalTimeStamp.Value.AsLocalTime());
                bRes = await SaveRecordFileAsync(childRecordData, fileName, false);
            }
            return bRes;

        }
        /// <summary>
        /// Collapsed while a child record is loaded or while comparison mode is starting or
        /// running. Visible otherwise, including when no record is loaded.
        /// </summary>
        public Visibility CmdBarCuttingPanelVisibility
        {
            get
            {
                if (CurrentDataRecord != null)
                {
                    if (this.CurrentDataRecord.IsChildRecord == true)
                    {
                        return Visibility.Collapsed;
                    }
                }
                if (this.VisuPressApp.IsComparisionModeRunning == true || this.VisuPressApp.IsComparisionModeStarting == true)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        #endregion Cutting

        /// <summary>
        /// Returns false without a connection manager. The extended file-list initialiser is chosen
        /// when the device supports file list info; both variants share the same completion
        /// callback.
        /// </summary>
        private async Task<bool> StartLoadRecordDataSelection()
        {
            if (ConnectionManager == null)
            {
                return false;
            }
            if (ConnectionManager.Files.IsFileListInfoSupported == true)//new sample file list uses extended infos
            {
                return await ShowDownloadSelection(InitDownloadRecordDataSelection2, SelectionFinishedForDownload);
            }
            else
            {
                return await ShowDownloadSelection(InitDownloadRecordDataSelection, SelectionFinishedForDownload);
            }
        }

        /// <summary>
        /// Returns null without a connection manager. Otherwise it reads the device record folder,
        /// warns about large lists, optionally appends hardware log files, and returns the combined
        /// list as an object for the selection dialog.
        /// </summary>
        private async Task<object> InitDownloadRecordDataSelection()
        {
            if (ConnectionManager == null)
            {
                return null;
            }

            // A new token source is created on each call and stored in the field, replacing any
            // previous one; its token is passed to the file-list read.
            m_ReadDeviceFileListCancellationTokenSource = new CancellationTokenSource();
            List<DeviceFileInfo> lstResultFiles = await GetDeviceFileList(ConnectionManager.Record.RecordsFolderOnDevice, DevRecordListWaitScreen, m_ReadDeviceFileListCancellationTokenSource.Token);
            // The comparison is inclusive. Example: a limit of 500 and exactly 500 files shows the
            // notice unless it was suppressed, and the checkbox then updates the suppression
            // setting.
            if (lstResultFiles.Count >= VPResX.Settings.Default.TooMuchRecordsLimit && !VPResX.Settings.Default.DontShowAgain_TooMuchRecords)
            {
                MessageDialogEx TooMuchRecordsQuestion = new MessageDialogEx(
                                String.Format(GetPageStringResource("TooMuchRecordsQuestionText"), lstResultFiles.Count),
                                GetPageStringResource("TooMuchRecordsQuestionTitle"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk,
                                MessageBoxResult.OK,
                                GetPageStringResource("DontShowAgainInformationText"),
                                false);
                await TooMuchRecordsQuestion.ShowAsync(false);
                VPResX.Settings.Default.DontShowAgain_TooMuchRecords = TooMuchRecordsQuestion.CheckboxChecked;
            }
            if (VPResX.Settings.Default.ShowHardwareLogFiles == true)
            {
                // The folder and extension both come from settings; the log files are added to the
                // same list as the records.
                lstResultFiles.AddRange(await GetDeviceSystemFileList(VPResX.Settings.Default.HardwareLogFilesFolder, VPResX.Settings.Default.HardwareLogFilesExtension, DevRecordListWaitScreen));
            }
            // Sorting happens after the log files are appended, so records and logs are
            // interleaved, newest UTC timestamp first.
            return lstResultFiles.OrderByDescending(x => x.TimestampUTC).ToList();
        }

    }
}

/*
 * Extends the measurement page with data it hands to plugins and with a workflow for cutting a
 * recording into a child record. Per-sensor arrays such as serial numbers, sensor types and border
 * images have one slot per visualizer and are indexed by each sensor's HorizontalPosition, not by
 * its connection index. The cut range lives in two frame fields that use -1 for "not set". Each
 * change to those fields rebuilds the start, end and area markers in paired dictionaries, one for
 * the main chart and one for the preview chart, and then pushes them to the charts. Creating a
 * child record extracts the frames, saves the result, and then clears the cut. The last part lists
 * device recordings for download, newest first.
 */
using Direct2D.Controls.Charts;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress;
using VisuPressPlugins;
using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.CoreTypes;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Builds a color-scale legend. The top third of the image holds evenly spaced numeric
        /// labels, the middle third holds the heat-map gradient as a pill-shaped bar with 50 units
        /// of margin on each side, and the bottom third stays white. Returns null when there is no
        /// visualizer, when either size is zero, or when the gradient buffer cannot be turned into
        /// an image. The labels are taken from MINSCALE and MAXSCALE, not from the min and max
        /// arguments.
        /// </summary>
        public BitmapSource GenerateHeatmapScaleImage(uint width, uint height, double minScaleValue, double maxScalevalue, uint labelCount = 4)
        {
            if (VizViewSingleton == null) { return null; }
            if (width <= 0) { return null; }
            if (height <= 0) { return null; }

            double side = 50;
            // height is a uint, so height / 3 is integer division before the widening. For
            // example, height 100 gives a bar height and label-row height of 33, not 33.33.
            double imageHeight = height / 3;
            double imageWidth = width - (side * 2);
            double textColumnHeight = height / 3;

            // Expresses the requested maximum as a percentage of MAXSCALE, which is the unit
            // SetNewRedGradientShare takes. A maximum equal to half of MAXSCALE gives 50.
            double _max = maxScalevalue * 100F / MAXSCALE;

            // The gradient share must be set before the buffer is generated, so the generated
            // image reflects the new red portion.
            VizViewSingleton.SetNewRedGradientShare(_max);
            byte[] imageData = VizViewSingleton.GenerateHeatMapImageBuffer((uint)imageWidth, (uint)imageHeight);

            // The font takes 60% of the label row, with the remainder truncated. For a row of 33:
            // (int)(0.4 * 33) = 13, so the font height is 20.
            double fontHeight = textColumnHeight - (int)((0.4) * textColumnHeight);
            Typeface labelfont = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Regular, FontStretches.Normal);

            BitmapSource bitmapSourceTemp = ImageUtil.BytesToImage(imageData, (int)imageWidth, (int)imageHeight, ImageUtil.DefaultPixelformat, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI,0, null);
            if (bitmapSourceTemp != null)
            {
                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.DrawRectangle(new SolidColorBrush(Colors.White), null, new Rect(0, 0, width, height));
                    // A corner radius of half the bar height rounds both ends fully. The bar is
                    // placed at y = imageHeight, which puts it in the middle third.
                    double radius = imageHeight / 2;
                    drawingContext.DrawRoundedRectangle(new ImageBrush(bitmapSourceTemp),
                                                        new Pen(new SolidColorBrush(Colors.Gray), 2),
                                                        new Rect(side, imageHeight, imageWidth, imageHeight),
                                                        radius, radius);

                    // Worked example with width 400 and the default of 4 labels: the bar is 300
                    // wide and the spacing is 300 / 5 = 60. The minimum label goes at x = 50, the
                    // inner labels at 110, 170, 230 and 290, and the maximum label is
                    // right-aligned to end at 350.
                    double trennwert = imageWidth / (labelCount + 1);
                    // Offsets the labels by 15% of the row height from the top edge. A row of 33
                    // gives 4.95.
                    double markiere2Position = (0.15 * textColumnHeight);
                    double differenzTrennwert = (MAXSCALE - MINSCALE) / (labelCount + 1);
                    SolidColorBrush textBrush = new SolidColorBrush(Colors.Gray);
                    FormattedText formattedText = new FormattedText(
                                                            string.Format("{0:0.0}", MINSCALE),
                                                            System.Globalization.CultureInfo.InvariantCulture,
                                                            FlowDirection.LeftToRight,
                                                            labelfont,
                                                            fontHeight,
                                                            textBrush, VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);

                    // The minimum label is left-aligned with the start of the bar.
                    drawingContext.DrawText(formattedText, new Point(side, markiere2Position));

                    // Draws labelCount inner labels. Label i sits i spacings along the bar and
                    // shows MINSCALE plus i value steps.
                    for (int i = 1; i < (labelCount + 1); i++)
                    {
                        double xPosition = side + (i * trennwert);
                        textBrush = textBrush = new SolidColorBrush(Colors.Gray);
                        formattedText = new FormattedText(
                                                            string.Format("{0:0.0}", MINSCALE + (i * differenzTrennwert)),
                                                            System.Globalization.CultureInfo.InvariantCulture,
                                                            FlowDirection.LeftToRight,
                                                            labelfont,
                                                            fontHeight,
                                                            textBrush, VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);
                        drawingContext.DrawText(formattedText, new Point(xPosition, markiere2Position));
                    }

                    textBrush = textBrush = new SolidColorBrush(Colors.Gray);
                    formattedText = new FormattedText(
                                                            string.Format("{0:0.0}", MAXSCALE),
                                                            System.Globalization.CultureInfo.InvariantCulture,
                                                            FlowDirection.LeftToRight,
                                                            labelfont,
                                                            fontHeight,
                                                            textBrush, VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);
                    // The maximum label is shifted left by its own measured width so that its
                    // right edge meets the end of the bar.
                    drawingContext.DrawText(formattedText, new Point(width - side - formattedText.Width, markiere2Position));
                }

                // Rasterizes the drawing at the full requested size, so the returned bitmap does
                // not depend on the visual tree.
                RenderTargetBitmap bmp = new RenderTargetBitmap((int)width, (int)height, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat);
                bmp.Render(drawingVisual);
                return bmp;
            }
            return null;
        }

        /// <summary>
        /// Returns one border image per visualizer slot, each rotated by that visualizer's
        /// RotationAngle. Slots with no defined sensor stay null. If any step throws, the exception
        /// is logged and the whole result becomes null instead of a partial array.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationBorderImage(IVisuPressPlugin sender)
        {
            if (CurrentDataRecord == null) { return null; }
            if (VizViewSingleton == null) { return null; }

            // The result is indexed by horizontal position, so the array is sized by
            // VisualizationCount rather than by the sensor count.
            BitmapSource[] imgBorder = ArrayHelper.CreateAndInitArray<BitmapSource>(VizViewSingleton.VisualizationCount, null);
            try
            {
                int max = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] v_htzPosition = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);
                for (int i = 0; i < max; i++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        v_htzPosition[i] = CurrentDeviceSetInfo.GetHorizontalPosition(i);
                        // The border is fetched with the visualizer's own color and effect and
                        // with no zones drawn. The loop index i selects the sensor, while its
                        // position selects both the visualizer and the result slot.
                        imgBorder[(int)v_htzPosition[i]] = VizViewSingleton.GetVisualizer((int)v_htzPosition[i]).ReturnBorderBitmapSource(VizViewSingleton.GetVisualizer((int)v_htzPosition[i]).BorderColor, VizViewSingleton.GetVisualizer((int)v_htzPosition[i]).BorderImageEffect, MeasuringComponents.ZoneDraw.None);
                        if (CurrentDataRecord.DeviceSetInfo != null)
                        {
                            RotateTransform rotateTform = new RotateTransform(VizViewSingleton.GetVisualizer((int)v_htzPosition[i]).RotationAngle);                            
                            // TransformedBitmap wraps the unrotated bitmap and overwrites it in
                            // the same slot, so the caller receives only the rotated image.
                            imgBorder[(int)v_htzPosition[i]] = new TransformedBitmap(imgBorder[(int)v_htzPosition[i]], rotateTform);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("GetVisualizationBorderImage() failed!", e);
                return null;
            }
            return imgBorder;
        }

        public int VisualizationCount
        {
            get
            {
                if (VizViewSingleton == null)
                {
                    return 0;
                }

                return VizViewSingleton.VisualizationCount;
            }
        }

        public string[] PressureUnitsText
        {
            get { return PressureUnitTextDevice; }
        }

        /// <summary>
        /// Every slot starts as "unknown" and is overwritten only for positions that have a defined
        /// sensor. Without a record or device set info, the loop runs zero times and every slot
        /// stays "unknown". SensorTypeText and SensorSizeText below follow the same pattern.
        /// </summary>
        public override string[] SerialNumberText
        {
            get
            {
                string[] retArray = ArrayHelper.CreateAndInitArray<string>(VizViewSingleton.VisualizationCount, "unknown");
                int max = ((CurrentDataRecord != null) && (CurrentDataRecord.DeviceSetInfo != null)) ? (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount : 0;
                HorizontalPosition[] v_htzPosition = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);
                for (int i = 0; i < max; i++)
                {
                    if ((CurrentDataRecord != null) && (CurrentDataRecord.DeviceSetInfo != null) && CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(i))
                    {
                        v_htzPosition[i] = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(i);
                        retArray[(int)v_htzPosition[i]] = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).SensorSerialNumber;
                    }
                }
                return retArray;
            }
        }

        public override string[] SensorTypeText
        {
            get
            {
                string[] retArray = ArrayHelper.CreateAndInitArray<string>(VizViewSingleton.VisualizationCount, "unknown");
                int max = ((CurrentDataRecord != null) && (CurrentDataRecord.DeviceSetInfo != null)) ? (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount : 0;
                HorizontalPosition[] v_htzPosition = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);
                for (int i = 0; i < max; i++)
                {
                    if ((CurrentDataRecord != null) && (CurrentDataRecord.DeviceSetInfo != null) && CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(i))
                    {
                        v_htzPosition[i] = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(i);
                        // The stored numeric type id is cast to VisuPressSensorType, and
                        // Stringified renders it as display text.
                        retArray[(int)v_htzPosition[i]] = ((VisuPressSensorType)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).SensorTypeId).Stringified();
                    }
                }
                return retArray;
            }
        }

        public override string[] SensorSizeText
        {
            get
            {
                string[] retArray = ArrayHelper.CreateAndInitArray<string>(VizViewSingleton.VisualizationCount, "unknown");
                int max = ((CurrentDataRecord != null) && (CurrentDataRecord.DeviceSetInfo != null)) ? (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount : 0;
                HorizontalPosition[] v_htzPosition = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);
                for (int i = 0; i < max; i++)
                {
                    if ((CurrentDataRecord != null) && (CurrentDataRecord.DeviceSetInfo != null) && CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(i))
                    {
                        v_htzPosition[i] = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(i);
                        // The size text comes from the sensor's variant id, read as a
                        // PlantaPressVariants value.
                        retArray[(int)v_htzPosition[i]] = ((PlantaPressVariants)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).SensorVariantId).Stringified();
                    }
                }
                return retArray;
            }
        }

        /// <summary>
        /// Index 0 is the left-side chart color and index 1 the right-side one. FindResource throws
        /// if either brush key is missing from the resources.
        /// </summary>
        public Color[] DataVisualizationColor
        {
            get
            {
                return new Color[] { ((SolidColorBrush)FindResource("GaitProfileChart.LeftDataColor")).Color, ((SolidColorBrush)FindResource("GaitProfileChart.RightDataColor")).Color };
            }
        }

        public float ScaleMinimum
        {
            get
            {
                return m_MinNmScale;
            }
        }

        public float ScaleMaximum
        {
            get
            {
                return m_MaxNmScale;
            }
        }

        #region ISupportDataVisualization2Plugin
        public bool IsTaraSelected
        {
            get { return ShowTara; }
        }

        public bool IsScpSelected
        {
            get { return ShowMasspointsOnVisualizer; }
        }

        public bool IsCopSelected
        {
            get { return ShowLiveCop; }
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is reachable only through an
        /// ISupportDataVisualization2Plugin reference and exposes the page's CurrentFrame.
        /// </summary>
        int ISupportDataVisualization2Plugin.CurrentFrameIndex
        {
            get { return CurrentFrame; }
        }
        #endregion

        public StatisticFrameType CurrentShownVisualization
        {
            get { return m_CurrentShownVisualization; }
            set
            {
                // Raises the change notification after the field is set, so bound listeners read
                // the new value.
                m_CurrentShownVisualization = value;
                NotifyPropertyChanged("CurrentShownVisualization");
            }
        }

        #region ISupportPageMenuIntegrationPlugin

        public StackPanel PageCommandMenuElement
        {
            get { return PageCommandMenuPanel; }
        }

        public StackPanel VisualisationCommandMenuElement
        {
            get { return VisualizationCommandMenuPanel; }
        }

        public StackPanel LiveMarkerCommandMenuElement
        {
            get { return LiveMarkerCommandMenuPanel; }
        }

        public StackPanel RemarkCommandMenuElement
        {
            get { return RemarkCommandMenuPanel; }
        }

        public StackPanel AnalyseCommandMenuElement
        {
            get { return AnalyseCommandMenuPanel; }
        }
        #endregion

        #region Cutting

        /// <summary>
        /// Clears the point markers in both the main and preview dictionaries. The charts are not
        /// refreshed here.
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
        /// Returns cutting to its initial state. The property setters rebuild the markers, which at
        /// that point only removes entries. The charts are then refreshed, and the panel visibility
        /// is re-announced because it depends on the current record.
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
        /// Rebuilds the cutting markers from the two frame fields. The start is stored under "C0",
        /// the end under "C1", and the shaded range under "C0-C1". Each marker is created twice: at
        /// font size 16 for the main chart and at 10 for the preview chart. An unset frame
        /// (negative) removes its marker and always removes the range as well. Both chart sets are
        /// refreshed at the end.
        /// </summary>
        private void UpdateCuttingMarkers()
        {
            if (m_nCuttingStartFrame >= 0)
            {
                MarkerPoint cutStart = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDDA",
                    ToolTip = VPResX.PlantaPressMeasurementPage.ChartCutMarkerStartLabel,
                    Index = m_nCuttingStartFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerStartColor")).Color,
                    Thickness = 2f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 16
                };
                // Assigning by key replaces any earlier start marker, so repeated calls never
                // duplicate it.
                m_dictCuttingChartMarkers["C0"] = cutStart;

                MarkerPoint cutStart_small = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDDA",
                    ToolTip = VPResX.PlantaPressMeasurementPage.ChartCutMarkerStartLabel,
                    Index = m_nCuttingStartFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerStartColor")).Color,
                    Thickness = 2f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 10
                };
                m_dictCuttingPreviewChartMarkers["C0"] = cutStart_small;
            }
            else
            {
                // An unset start invalidates the range, so the range is removed together with the
                // start marker.
                if (m_dictCuttingChartMarkers.ContainsKey("C0"))
                {
                    m_dictCuttingChartMarkers.Remove("C0");
                }
                if (m_dictCuttingPreviewChartMarkers.ContainsKey("C0"))
                {
                    m_dictCuttingPreviewChartMarkers.Remove("C0");
                }
                if (m_dictCuttingChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingChartMarkerAreas.Remove("C0-C1");
                }
                if (m_dictCuttingPreviewChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingPreviewChartMarkerAreas.Remove("C0-C1");
                }
            }

            if (m_nCuttingEndFrame >= 0)
            {
                MarkerPoint cutEnd = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDD9",
                    ToolTip = VPResX.PlantaPressMeasurementPage.ChartCutMarkerEndLabel,
                    Index = m_nCuttingEndFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerEndColor")).Color,
                    Thickness = 2f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 16
                };
                m_dictCuttingChartMarkers["C1"] = cutEnd;


                MarkerPoint cutEnd_small = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDD9",
                    ToolTip = VPResX.PlantaPressMeasurementPage.ChartCutMarkerEndLabel,
                    Index = m_nCuttingEndFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerEndColor")).Color,
                    Thickness = 2f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 10
                };
                m_dictCuttingPreviewChartMarkers["C1"] = cutEnd_small;

                // The range is added only in the end-frame branch and only when both frames are
                // set. This covers the case where the start is set last, because the end branch
                // runs after the start branch.
                if (CanCut)
                {
                    MarkerArea cutArea = new MarkerArea()
                    {
                        DoRender = true,
                        Label = VPResX.PlantaPressMeasurementPage.ChartCuttingAreaLabel,
                        ToolTip = VPResX.PlantaPressMeasurementPage.ChartCuttingAreaTooltip,
                        StartIndex = m_nCuttingStartFrame,
                        EndIndex = m_nCuttingEndFrame,
                        Color = ((SolidColorBrush)FindResource("GaitProfileChart.CuttingAreaColor")).Color,
                        FontFamily = "Arial",
                        FontSize = 16
                    };

                    // The same MarkerArea instance goes into both dictionaries, so the preview
                    // range uses the main chart's font size of 16.
                    m_dictCuttingChartMarkerAreas["C0-C1"] = cutArea;
                    m_dictCuttingPreviewChartMarkerAreas["C0-C1"] = cutArea;
                }
            }
            else
            {
                if (m_dictCuttingChartMarkers.ContainsKey("C1"))
                {
                    m_dictCuttingChartMarkers.Remove("C1");
                }
                if (m_dictCuttingPreviewChartMarkers.ContainsKey("C1"))
                {
                    m_dictCuttingPreviewChartMarkers.Remove("C1");
                }
                if (m_dictCuttingChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingChartMarkerAreas.Remove("C0-C1");
                }
                if (m_dictCuttingPreviewChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingPreviewChartMarkerAreas.Remove("C0-C1");
                }
            }

            UpdateGeneralMarkerInCharts();
            UpdateGeneralMarkerAreasInCharts();
        }

        /// <summary>
        /// Cutting needs both frames. Their order is kept by the click handlers, which swap them
        /// when needed.
        /// </summary>
        public bool CanCut
        {
            get { return (IsCuttingStartFrameSet && IsCuttingEndFrameSet); }
        }

        /// <summary>
        /// -1 is the "unset" value for both frames.
        /// </summary>
        public bool IsCuttingStartFrameSet
        {
            get { return (CuttingStartFrame != -1); }
        }

        public bool IsCuttingEndFrameSet
        {
            get { return (CuttingEndFrame != -1); }
        }

        public string CuttingButton_StartMarkerStatusSymbol
        {
            get { return (IsCuttingStartFrameSet ? "\uE77A" : "\uE840"); }
        }

        public string CuttingButton_EndMarkerStatusSymbol
        {
            get { return (IsCuttingEndFrameSet ? "\uE77A" : "\uE840"); }
        }

        /// <summary>
        /// The setter rebuilds the markers first, then raises notifications for the frame, the
        /// button symbol and CanCut, which all depend on this field.
        /// </summary>
        public int CuttingStartFrame
        {
            get { return m_nCuttingStartFrame; }
            set
            {
                m_nCuttingStartFrame = value;
                UpdateCuttingMarkers();
                NotifyPropertyChanged("CuttingStartFrame");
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
                NotifyPropertyChanged("CuttingEndFrame");
                NotifyPropertyChanged("CuttingButton_EndMarkerStatusSymbol");
                NotifyPropertyChanged("CanCut");
            }
        }


        /// <summary>
        /// Toggles the start marker. If it is already set, the click clears it. Otherwise the click
        /// sets it to the current frame.
        /// </summary>
        private void CuttingButton_SetStartMarker_Click(object sender, RoutedEventArgs e)
        {
            if (IsCuttingStartFrameSet)
            {
                CuttingStartFrame = -1;
                return;
            }

            CuttingStartFrame = CurrentFrame;

            // Keeps start at or before end. For example, with end at 120 and a new start at 200,
            // the swap gives start 120 and end 200. Each assignment in the swap rebuilds the
            // markers. Equal frames are left as they are.
            if ((CuttingEndFrame >= 0) && (CuttingStartFrame > CuttingEndFrame))
            {
                // swap start end
                int tmp = CuttingStartFrame;
                CuttingStartFrame = CuttingEndFrame;
                CuttingEndFrame = tmp;
            }
        }

        /// <summary>
        /// Mirrors the start handler for the end marker. It toggles on click and swaps when the new
        /// end lies before the start.
        /// </summary>
        private void CuttingButton_SetEndMarker_Click(object sender, RoutedEventArgs e)
        {
            if (IsCuttingEndFrameSet)
            {
                CuttingEndFrame = -1;
                return;
            }

            CuttingEndFrame = CurrentFrame;

            if ((CuttingStartFrame >= 0) && (CuttingStartFrame > CuttingEndFrame))
            {
                // swap start end
                int tmp = CuttingStartFrame;
                CuttingStartFrame = CuttingEndFrame;
                CuttingEndFrame = tmp;
            }
        }

        /// <summary>
        /// Passed to the extraction as its progress callback. It rewrites the wait-screen text with
        /// the given percentage.
        /// </summary>
        public async Task ShowCreateChildRecordDataPercent(int percentLoaded)
        {
            await ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMsg_CreateChildRecord"), percentLoaded));
        }

        /// <summary>
        /// Runs only when both frames are set. It extracts the frame range into a new child record,
        /// fills in a default description, saves it, and then clears the cut. After a successful
        /// save it offers to open the child, unless the user has turned that question off. Errors
        /// are logged, and the wait screen is hidden in every case.
        /// </summary>
        private async void CuttingButton_CreateNewChild_Click(object sender, RoutedEventArgs e)
        {
            bool bRes = false;
            if (CanCut)
            {
                try
                {
                    await ShowWaitScreenAsync(string.Format(GetPageStringResource("WaitScreenMsg_CreateChildRecord"), 0));
                    // The current record and both frame indices go to the extraction, and progress
                    // is reported through ShowCreateChildRecordDataPercent.
                    PlantaPressDataRecord newChildRecordData = await MatrixSensorDataRecordBase.ExtractChildRecordData<PlantaPressDataRecord>(CurrentDataRecord, CuttingStartFrame, CuttingEndFrame, ShowCreateChildRecordDataPercent);
                    if (newChildRecordData != null)
                    {
                        // A null or empty description is replaced by the record's generated info
                        // string before saving.
                        if ((newChildRecordData.RecordDescription == null) || (newChildRecordData.RecordDescription == ""))
                        {
                            newChildRecordData.RecordDescription = newChildRecordData.GetRecordInfoString();
                        }


                        bRes = await SaveChildRecordDataAsync(newChildRecordData);
                    }
                    // The cut is cleared whenever extraction returns, including when it returns
                    // null or the save fails. If an exception is thrown earlier, this line is
                    // skipped and the markers remain.
                    ResetCutting();
                    if (bRes)
                    {
                        if (!VPResX.Settings.Default.DontShowAgain_SwitchToNewChildRecord)
                        {
                            MessageDialogEx SwitchToNewChildRecordDialog = new MessageDialogEx(GetPageStringResource("SwitchToNewChildRecordDialogText"),
                                                                                                GetPageStringResource("SwitchToNewChildRecordDialogTitle"),
                                                                                                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes,
                                                                                                GetPageStringResource("DontShowAgain_SwitchToNewChildRecordText"));

                            MessageBoxResult msgBxRes = await SwitchToNewChildRecordDialog.ShowAsync();

                            // The record list is refreshed before either answer is acted on, so
                            // the new child is already listed.
                            await InitRecordList(false);
                            if (msgBxRes == MessageBoxResult.Yes)
                            {
                              
                                // The child is opened only if the save left a non-empty path.
                                // Answering Yes also resets the don't-show flag to false, whatever
                                // the checkbox says.
                                if (newChildRecordData.LastSavedAsPath != "")
                                {
                                    bRes = await LoadRecordFileAsync(newChildRecordData.LastSavedAsPath);
                                    VPResX.Settings.Default.DontShowAgain_SwitchToNewChildRecord = false;
                                }
                            }
                            else
                            {
                                // Only a No answer stores the checkbox state. The current record
                                // stays open, and its remark list is reloaded.
                                VPResX.Settings.Default.DontShowAgain_SwitchToNewChildRecord = SwitchToNewChildRecordDialog.CheckboxChecked;
                                await LoadRemarkListFromCurrentDataRecord();
                            }
                        }
                        else
                        {
                            await InitRecordList(false);
                            await LoadRemarkListFromCurrentDataRecord();
                        }
                    }
                 }
                catch(Exception ex)
                {
                    await VisuPress.Logging.Logger.LogExceptionAsync("CuttingButton_CreateNewChild_Click(...) failed!", ex);
                }
                finally
                {
                    // Runs after success, failure or a logged exception alike, so the wait screen
                    // never stays open.
                    await HideWaitScreenAsync();
                }

            }


        }

        /// <summary>
        /// Chooses the storage target. With a database server, the child is saved only if the
        /// server was found, under an account/parent/record path. Otherwise it is saved as a local
        /// file whose name comes from its timestamp. Returns false without saving when there is no
        /// master data or no record, or when a server is configured but not found.
        /// </summary>
        private async Task<bool> SaveChildRecordDataAsync(PlantaPressDataRecord childRecordData)
        {
            bool bRes = false;
            if (CurrentMasterData == null) { return false; }
            if (childRecordData == null) { return false; }
            if (VisuPressApp.UseDataBaseServer)
            {
                if (VisuPressApp.IsDataBaseServerFound)
                {
                    // Example layout: account number, then parent record id, then child record id,
                    // joined by "/". This groups children under their parent.
                    string filePath = CurrentMasterData.AccountNumber + "/" + childRecordData.ParentRecordId + "/" + childRecordData.RecordId;
                    bRes = await SaveRecordFileAsync(childRecordData, filePath, true);
                }
            }
            else
            {
                // OriginalTimeStamp must have a value. Reading .Value on an empty nullable throws,
                // and that exception propagates to the caller.
                string filePath = RecordInfo.CreateRecordFilename(childRecordData.OriginalTimeStamp.Value.AsLocalTime());
                bRes = await SaveRecordFileAsync(childRecordData, filePath, false);
            }
            return bRes;
        }

        /// <summary>
        /// The cutting panel is hidden for child records, so a child is not cut again, and while
        /// comparison mode is starting or running.
        /// </summary>
        public Visibility CmdBarCuttingPanelVisibility
        {
            get
            {
                if ((CurrentDataRecord != null) && CurrentDataRecord.IsChildRecord)
                {
                    return Visibility.Collapsed;
                }

                if (VisuPressApp.IsComparisionModeRunning || VisuPressApp.IsComparisionModeStarting)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        #endregion

        #region .mat-file loading

        /// <summary>
        /// Picks the list builder according to whether the device connection supports file-list
        /// info. Both branches share the same completion handler. Returns false when there is no
        /// connection.
        /// </summary>
        private async Task<bool> StartLoadRecordDataSelection()
        {
            if (ConnectionManager == null) { return false; }
            if (ConnectionManager.Files.IsFileListInfoSupported)
            {
                return await ShowDownloadSelection(InitDownloadRecordDataSelection2, SelectionFinishedForDownload);
            }
            else
            {
                return await ShowDownloadSelection(InitDownloadRecordDataSelection, SelectionFinishedForDownload);
            }

        }

        /// <summary>
        /// Reads the recording files from the device's records folder. It warns once when the count
        /// reaches the configured limit, optionally appends hardware log files, and returns the
        /// combined list sorted newest first as an object for the selection dialog.
        /// </summary>
        private async Task<object> InitDownloadRecordDataSelection()
        {
            if (ConnectionManager == null) { return null; }
            // A new cancellation source replaces the one in the field, and the device file-list
            // read observes its token.
            m_ReadDeviceFileListCancellationTokenSource = new CancellationTokenSource();
            List<FtdiCommunication.DeviceFileInfo> lstResultFiles = await GetDeviceFileList(ConnectionManager.Record.RecordsFolderOnDevice, DevRecordListWaitScreen, m_ReadDeviceFileListCancellationTokenSource.Token);
            // The limit is checked before any log files are appended, so they do not count toward
            // it. The dialog only informs the user. Its checkbox is saved as the don't-show
            // setting.
            if (lstResultFiles.Count >= VPResX.Settings.Default.TooMuchRecordsLimit && !VPResX.Settings.Default.DontShowAgain_TooMuchRecords)
            {
                MessageDialogEx TooMuchRecordsQuestion = new MessageDialogEx(string.Format(GetPageStringResource("TooMuchRecordsQuestionText"), lstResultFiles.Count),
                                                                             GetPageStringResource("TooMuchRecordsQuestionTitle"), MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 
                                                                             GetPageStringResource("DontShowAgainInformationText"));
                await TooMuchRecordsQuestion.ShowAsync();
                VPResX.Settings.Default.DontShowAgain_TooMuchRecords = TooMuchRecordsQuestion.CheckboxChecked;
            }

            if (VPResX.Settings.Default.ShowHardwareLogFiles)
            {
                // Log files come from a folder and extension set in the settings and are merged
                // into the same list as the recordings.
                lstResultFiles.AddRange(await GetDeviceSystemFileList(VPResX.Settings.Default.HardwareLogFilesFolder, VPResX.Settings.Default.HardwareLogFilesExtension, DevRecordListWaitScreen));
            }

            // Sorting by the UTC timestamp puts the newest entries first, with log files
            // interleaved among recordings by time.
            return lstResultFiles.OrderByDescending(x => x.TimestampUTC).ToList();
        }
        #endregion
    }
}

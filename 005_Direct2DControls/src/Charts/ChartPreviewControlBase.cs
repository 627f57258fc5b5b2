/*
 * Abstract base for a Direct2D preview strip that draws a chart's complete data set at once and
 * overlays a translucent window over the range currently being viewed, plus a vertical line at the
 * current frame. Subclasses fill the preview through CalculatePreview and report readiness through
 * IsCompleteDataPreviewCalculated. SetCurrentDataIndex maps the frame and window indices onto the
 * preview, keeps the window inside the data, drops the cached render and marks the control dirty.
 * RenderPreviewWindow turns those indices into pixels and stores the drag bounds that
 * IsMouseOverDragArea tests, so hit testing always reflects the most recent render.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using PathGeometry = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.PathGeometry;
using SolidColorBrush = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.SolidColorBrush;

namespace Direct2D.Controls.Charts
{
    public abstract class ChartPreviewControlBase : ChartControlBase
    {
        // positions and dimensions of the drag area when the window is in preview mode
        private float DragAreaYMin;
        private float DragAreaYMax;
        private float DragAreaXMin;
        private float DragAreaXMax;

        /// <summary>
        /// Each "Used" colour holds what is actually drawn, while its partner holds the configured
        /// value; ClearPreview copies the configured colours back into the used ones.
        /// </summary>
        private Color m_colUsedCurrentDataLineColor    = Colors.Yellow;
        private Color m_colCurrentDataLineColor        = Colors.Yellow;
        private Color m_colUsedCurrentBorderColor      = Colors.Gray;
        private Color m_colCurrentBorderColor          = Colors.Gray;

        private int m_DataStrokeThickness               = 1;
        private int m_WindowBorderThickness             = 1;
        private int m_CurrentDataLineThickness          = 3;

        private bool m_bShowBorder                      = true;
        private bool m_bShowCompleteData                = true;
        private bool m_bShowPreviewWindow               = true;

        // the width of the time window shown in the preview
        private int m_PreviewWindowDataSize             = 0;

        // the index to the current data
        private int m_CurrentDataIndex                  = 0;
        // the start/end index of the preview window
        private int m_StartIndexPreviewWindow           = 0;
        private int m_EndIndexPreviewWindow             = 0;

        private int m_CompressionLevel                  = 0;

        // size of the current data complete chart
        private int m_CompleteChartDataSize             = 0;

        /// <summary>
        /// Cached rendering of the data, released by the UseCacheRenderData setter when caching is
        /// switched off.
        /// </summary>
        private D2DBitmap m_bmRenderData                = null;
        private bool m_bUseCacheRenderData              = false;

        /// <summary>
        /// Bitmap of the window's background and border, built once by RenderPreviewWindow and
        /// reused until OnUnexpectedFreeRessources clears it.
        /// </summary>
        private D2DBitmap m_bmpPreviewWindow            = null;

        /// <summary>
        /// Legends are zeroed because the strip has no axis labels. The drag bounds start from the
        /// margin only until the first RenderPreviewWindow call replaces them.
        /// </summary>
        public ChartPreviewControlBase(Direct2DControl chartCanvas):
            base(chartCanvas)
        {
            YLegendWidth = 0; // no legend on preview
            XLegendHeight = 0; // no legend on preview

            DragAreaYMin = 0 + Margin;
            DragAreaYMax = 0 - Margin;
            DragAreaXMin = Margin;
            DragAreaXMax = -Margin;

            UsedCurrentDataLineColor = CurrentDataLineColor;
            UsedCurrentBorderColor   = CurrentBorderColor;

            ShowMarker = false;
        }

        public abstract bool IsCompleteDataPreviewCalculated
        {
            get;
        }

        protected abstract void ClearPreviewCompleteData();

        protected abstract void ResetDataColors();

        /// <summary>
        /// Inclusive rectangle test against the bounds stored by the last RenderPreviewWindow call,
        /// so a point exactly on an edge counts as inside.
        /// </summary>
        public override bool IsMouseOverDragArea( Point posPointer )
        {
            if ((posPointer.X >= DragAreaXMin) &&
               (posPointer.X <= DragAreaXMax) &&
               (posPointer.Y >= DragAreaYMin) &&
               (posPointer.Y <= DragAreaYMax))
                return true;

            return false;
        }

        protected Color UsedCurrentDataLineColor
        {
            get { return m_colUsedCurrentDataLineColor; }
            set { m_colUsedCurrentDataLineColor = value; }
        }

        public Color CurrentDataLineColor
        {
            get { return m_colCurrentDataLineColor; }
            set
            {
                m_colCurrentDataLineColor = value;
                NotifyPropertyChanged("CurrentDataLineColor");
            }
        }

        protected Color UsedCurrentBorderColor
        {
            get { return m_colUsedCurrentBorderColor; }
            set { m_colUsedCurrentBorderColor = value; }
        }

        public Color CurrentBorderColor
        {
            get { return m_colCurrentBorderColor; }
            set
            {
                m_colCurrentBorderColor = value;
                NotifyPropertyChanged("CurrentBorderColor");
            }
        }

        public abstract void CalculatePreview(float[][] completeDataValues, int previewWindowDataSize);

        public int DataStrokeThickness
        {
            get { return m_DataStrokeThickness; }
            set
            {
                m_DataStrokeThickness = value;
                NotifyPropertyChanged("DataStrokeThickness");
            }
        }

        public int WindowBorderThickness
        {
            get { return m_WindowBorderThickness; }
            set
            {
                m_WindowBorderThickness = value;
                NotifyPropertyChanged("WindowBorderThickness");
            }
        }

        public int CurrentDataLineThickness
        {
            get { return m_CurrentDataLineThickness; }
            set
            {
                m_CurrentDataLineThickness = value;
                NotifyPropertyChanged("CurrentDataLineThickness");
            }
        }

        protected int PreviewWindowDataSize
        {
            get { return m_PreviewWindowDataSize; }
            set { m_PreviewWindowDataSize = value; }
        }

        /// <summary>
        /// With the getters shown here, this and CompleteChartDataSize both return
        /// m_CompleteChartDataSize.
        /// </summary>
        protected override int CurrentChartDataSize
        {
            get { return m_CompleteChartDataSize; }
        }

        protected int CurrentDataIndex
        {
            get { return m_CurrentDataIndex; }
            set { m_CurrentDataIndex = value; }
        }

        protected int StartIndexPreviewWindow
        {
            get { return m_StartIndexPreviewWindow; }
            set { m_StartIndexPreviewWindow = value; }
        }

        protected int EndIndexPreviewWindow
        {
            get { return m_EndIndexPreviewWindow; }
            set { m_EndIndexPreviewWindow = value; }
        }

        protected override int CurrentChartDataStartIndex
        {
            get { return 0; }
        }

        /// <summary>
        /// The preview always spans the whole data set, from index 0 to the last element.
        /// </summary>
        protected override int CurrentChartDataEndIndex
        {
            get { return CompleteChartDataSize - 1; }
        }

        protected int CompressionLevel
        {
            get { return m_CompressionLevel; }
            set { m_CompressionLevel = value; }
        }

        protected override int CompleteChartDataSize
        {
            get { return m_CompleteChartDataSize; }
            set { m_CompleteChartDataSize = value; }

        }

        /// <summary>
        /// Returns false, changing nothing, when no preview has been calculated or frameIndex lies
        /// outside 0 to CompleteChartDataSize - 1. Otherwise the window is moved back inside the
        /// data while keeping its width: with 100 elements, d=-5 and e=45 become 0 to 50, and d=80
        /// and e=120 become 59 to 99.
        /// </summary>
        public bool SetCurrentDataIndex(int frameIndex, int startIndexPreviewWindow, int endIndexPreviewWindow)
        {
            if (!IsCompleteDataPreviewCalculated)
                return false;

            if (frameIndex >= CompleteChartDataSize)
                return false;
            if (frameIndex < 0)
                return false;

            int d = this.TransformDataIndexToPreviewIndex( startIndexPreviewWindow);
            int e = this.TransformDataIndexToPreviewIndex( endIndexPreviewWindow);


            StartIndexPreviewWindow = d;
            EndIndexPreviewWindow = e;

            // Clamp the start first; if the end then overshoots, the block below slides the window
            // back from the last index.
            if (StartIndexPreviewWindow < 0)
            {
                StartIndexPreviewWindow = 0;
                EndIndexPreviewWindow = Math.Abs(e - d);
            }
            if (EndIndexPreviewWindow >= CurrentChartDataSize)
            {
                EndIndexPreviewWindow = CurrentChartDataSize  - 1;
                StartIndexPreviewWindow = EndIndexPreviewWindow - Math.Abs(e - d);
            }

            // Caching is switched off so the next render reflects the new marker and window
            // positions.
            CurrentDataIndex = TransformDataIndexToPreviewIndex(frameIndex);

            this.UseCacheRenderData = false;
            IsDirty = true;

            return true;
        }

        protected bool ShowBorder
        {
            get { return m_bShowBorder; }
            set { m_bShowBorder = value; }
        }

        protected bool ShowCompleteData
        {
            get { return m_bShowCompleteData; }
            set { m_bShowCompleteData = value; }
        }

        public virtual bool ShowPreviewWindow
        {
            get { return m_bShowPreviewWindow; }
            set
            {
                m_bShowPreviewWindow = value;
                NotifyPropertyChanged("ShowPreviewWindow");
            }
        }

        protected D2DBitmap BitmapRenderData
        {
            get { return m_bmRenderData; }
            set { m_bmRenderData = value; }
        }


        /// <summary>
        /// Dropping the window bitmap makes the next RenderPreviewWindow call rebuild it on the
        /// current RenderTarget before rendering restarts.
        /// </summary>
        protected override void OnUnexpectedFreeRessources()
        {
            m_bmpPreviewWindow = null;
            StartRender();
        }


        /// <summary>
        /// The cached bitmap is dropped only on a change from true to false; setting true does not
        /// build it, and repeated false leaves it null.
        /// </summary>
        protected bool UseCacheRenderData
        {
            get { return m_bUseCacheRenderData; }
            set
            {
                if (m_bUseCacheRenderData && !value) // reset cache, only when switching from "use" to "not use"
                {
                    BitmapRenderData = null;
                }
                m_bUseCacheRenderData = value;
            }
        }

        /// <summary>
        /// Calls the subclass hooks first, then resets the size to zero, the used colours to their
        /// configured values and the drag colour to DragNotPossibleColor, drops the cache and
        /// requests a redraw.
        /// </summary>
        public void ClearPreview()
        {
            ClearPreviewCompleteData();
            ResetDataColors();
            
            CompressionLevel = 0;
            m_CompleteChartDataSize = 0;

            UsedDragAreaColor = DragNotPossibleColor;
            UsedBackgroundColor = BackgroundColor;

            UsedCurrentDataLineColor = CurrentDataLineColor;
            UsedCurrentBorderColor = CurrentBorderColor;

            UseCacheRenderData = false;

           IsDirty = true;
        }

        #region calculation of render positions

        /// <summary>
        /// Scales an index from the complete data onto the preview by size ratio, multiplying
        /// before dividing to keep integer precision; the long parameter keeps the product from
        /// overflowing int. Before a preview exists the index passes through unchanged.
        /// </summary>
        protected int TransformDataIndexToPreviewIndex(long dataIndex)
        {
            if (IsCompleteDataPreviewCalculated)
                return (int)( CurrentChartDataSize * dataIndex / CompleteChartDataSize );

            return (int)dataIndex;
        }

        #endregion

        #region render

        /// <summary>
        /// Outlines the data area on the main DrawingSession, from (Margin, Margin) to (Margin +
        /// RenderAreaWidth + BorderWith, Margin + RenderAreaHeight + BorderWith); the brush is
        /// created and disposed for each call.
        /// </summary>
        protected void RenderBorder(Color borderColor, float thickness)
        {
            double canvasWidth  = CanvasControl.ActualWidth;
            double canvasHeight = CanvasControl.ActualHeight;

            float xLeft = 0;
            float yTop = 0 + Margin;

            float yBottom = yTop + RenderAreaHeight + BorderWith;
            float xRight = xLeft + Margin + RenderAreaWidth + BorderWith;

            RectF rectCachedBorder = new RectF(xLeft + Margin, yTop, xRight, yBottom);

            SolidColorBrush brush = CreateD2DSolidColorBrush( borderColor );
            DrawingSession.DrawRectangle(rectCachedBorder, brush, thickness);
            DisposeD2DSolidColorBrush(ref brush);
        }


        /// <summary>
        /// Same rectangle as the overload above, but drawn onto the given compatible render target
        /// instead of the main DrawingSession.
        /// </summary>
        protected void RenderBorder(ref BitmapRenderTarget tmpDrawingSession, Color borderColor, float thickness)
        {
            double canvasWidth = CanvasControl.ActualWidth;
            double canvasHeight = CanvasControl.ActualHeight;

            float xLeft = 0;
            float yTop = 0 + Margin;

            float yBottom = yTop + RenderAreaHeight + BorderWith;
            float xRight = xLeft + Margin + RenderAreaWidth + BorderWith;

            RectF rectCachedBorder = new RectF(xLeft + Margin, yTop, xRight, yBottom);

            SolidColorBrush brush = CreateD2DSolidColorBrush(borderColor);
            tmpDrawingSession.DrawRectangle(rectCachedBorder, brush, thickness);
            DisposeD2DSolidColorBrush(ref brush);
        }


       
        /// <summary>
        /// Any change forces ShowCompleteData on, turns caching off and marks the control dirty.
        /// Turning the marker off also closes and removes an existing tooltip.
        /// </summary>
        public override bool ShowMarker
        {
            get { return m_bShowMarker; }
            set
            {
                m_bShowMarker = value;
                 ShowCompleteData = true;

                if (m_bShowMarker)
                {
                    CanvasControl.IsEnabled = true;
                } 
                else 
                {
                    CanvasControl.IsEnabled = true;

                    if (CanvasControl.ToolTip != null)
                    {
                        (CanvasControl.ToolTip as ToolTip).IsOpen = false;
                        CanvasControl.ToolTip = null;
                    }
                }

                UseCacheRenderData = false;
                IsDirty = true;
            }
        }


        protected void RenderPreviewWindow(Color backgroundColor, Color borderColor, float thicknessWindow, float thicknessCurrentDataLine, Color colorCurrentDataLine, int startIndex, int endIndex)
        {
            double canvasWidth  = CanvasControl.ActualWidth;
            double canvasHeight = CanvasControl.ActualHeight;

            float xLeft = 0;
            float yBottom = 0;
            float yTop = yBottom + Margin + BorderWith;
            float height = RenderAreaHeight;
            float xRight = xLeft + Margin + BorderWith;
            float width = RenderAreaWidth;

            float xMarker = xRight + (float)((float)(CurrentDataIndex * RenderAreaWidth) / (CurrentChartDataSize - 1));

            // At the first and last index the line is shifted by half its thickness so it stays
            // inside the area; thickness 3 gives a 1.5 px shift.
            if (this.CurrentDataIndex == 0)
            {
                xMarker += thicknessCurrentDataLine / 2;
            }

            if (this.CurrentDataIndex == CurrentChartDataSize - 1)
            {
                xMarker -= thicknessCurrentDataLine / 2;
            }

            // These bounds are stored for IsMouseOverDragArea as well as used for drawing.
            DragAreaYMin = yBottom + Margin + 1;
            DragAreaYMax = DragAreaYMin + RenderAreaHeight;
            DragAreaXMin = xRight + (float)((float)(startIndex * RenderAreaWidth) / (CurrentChartDataSize - 1));
            DragAreaXMax = xRight + (float)((float)(endIndex * RenderAreaWidth) / (CurrentChartDataSize - 1));

            float dragAreaWidth  = DragAreaXMax - DragAreaXMin;
            float dragAreaHeight = DragAreaYMax - DragAreaYMin;

            // A window narrower than the marker line is widened to the line's thickness so it
            // remains visible and grabbable.
            if (dragAreaWidth < thicknessCurrentDataLine)
                dragAreaWidth = thicknessCurrentDataLine;
            
            if (dragAreaWidth > 0)
            {
                RectF rectCachedBorder = new RectF(0, 0, dragAreaWidth, dragAreaHeight);
                SizeF dimBmp = new SizeF(dragAreaWidth, dragAreaHeight);

                // The bitmap is built at the current window size only when none is cached;
                // afterwards DrawBitmap scales the cached one into the destination rectangle.
                if (m_bmpPreviewWindow == null)
                {
                    BitmapRenderTarget tmpDrawingSession = RenderTarget.CreateCompatibleRenderTarget(CompatibleRenderTargetOptions.None, dimBmp);

                    tmpDrawingSession.BeginDraw();

                    SolidColorBrush brushBackground = CreateD2DSolidColorBrush(backgroundColor);
                    tmpDrawingSession.FillRectangle(rectCachedBorder, brushBackground);
                    DisposeD2DSolidColorBrush(ref brushBackground);

                    SolidColorBrush brushBorder = CreateD2DSolidColorBrush(borderColor);
                    tmpDrawingSession.DrawRectangle(rectCachedBorder, brushBorder, thicknessWindow);
                    DisposeD2DSolidColorBrush(ref brushBorder);

                    tmpDrawingSession.EndDraw();

                    // The bitmap is taken before the temporary target is disposed so the cached
                    // image stays available for later frames.
                    m_bmpPreviewWindow = tmpDrawingSession.Bitmap;
                    tmpDrawingSession.Dispose();
                }

                RectF rectCachedWindow = new RectF(DragAreaXMin, DragAreaYMin, DragAreaXMin + dragAreaWidth, DragAreaYMin + dragAreaHeight);
                // Opacity 0.4 lets the data underneath show through the window.
                DrawingSession.DrawBitmap(m_bmpPreviewWindow, 0.4f, BitmapInterpolationMode.Linear, rectCachedWindow);
            }

            SolidColorBrush brush = CreateD2DSolidColorBrush( colorCurrentDataLine );
            DrawingSession.DrawLine(new Point2F(xMarker, DragAreaYMin + 1), new Point2F(xMarker, DragAreaYMax - 1), brush, thicknessCurrentDataLine);
            DisposeD2DSolidColorBrush(ref brush);
        }

 
        /// <summary>
        /// Draws one series as an open polyline whose values are read as percentages: a value of
        /// 100 lands on yTop and 0 on yTop + RenderAreaHeight, so with a height of 100 a value of
        /// 25 lands at yTop + 75. An empty array draws nothing.
        /// </summary>
        protected void RenderPreviewWindowDataAsYValues(Color color, float thickness, float[] data)
        {
            if (data.Length == 0)
                return;

            double canvasWidth  = CanvasControl.ActualWidth;
            double canvasHeight = CanvasControl.ActualHeight;

            float xLeft = 0;
            float yBottom = 0;
            float yTop = yBottom + Margin + BorderWith;
            float height = RenderAreaHeight;
            float xRight = xLeft + Margin + BorderWith;
            float width = RenderAreaWidth;

            using (PathGeometry polyLinePathBackground = Factory.CreatePathGeometry())
            {
                // Points are spaced evenly so the first sample sits on the left edge and the last
                // one on the right edge, at RenderAreaWidth.
                float x = xRight + (float)((float)(0 * RenderAreaWidth) / (data.Length - 1));
                float y = yTop  + ((float)RenderAreaHeight - (float)((data[0] * RenderAreaHeight) / 100));

                using (GeometrySink polylineSinkBackground = polyLinePathBackground.Open())
                {
                    // A hollow figure ended as open strokes only the line, with no fill and no
                    // closing segment back to the start.
                    polylineSinkBackground.BeginFigure(new Point2F(x, y), FigureBegin.Hollow);

                    for (int t = 1; t < data.Length; t++)
                    {
                        x = xRight + (float)((float)(t * RenderAreaWidth) / (data.Length - 1));
                        y = yTop  + ((float)RenderAreaHeight - (float)((data[t] * RenderAreaHeight) / 100));

                        polylineSinkBackground.AddLine(new Point2F(x, y));
                    }

                    polylineSinkBackground.EndFigure(FigureEnd.Open);
                    // The sink is closed before drawing; the geometry is only finished once Close
                    // has run.
                    polylineSinkBackground.Close();
                }

                // The brush is created per call and disposed right after drawing, like the other
                // render helpers here.
                SolidColorBrush brush = CreateD2DSolidColorBrush( color );

                DrawingSession.DrawGeometry(polyLinePathBackground, brush, thickness);

                DisposeD2DSolidColorBrush(ref brush);
            }
        }
        #endregion
    }
}

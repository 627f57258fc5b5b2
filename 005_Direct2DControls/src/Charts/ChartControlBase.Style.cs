/*
 * Holds the chart's style and layout state and draws the parts shared by all charts. The drag
 * flags IsDragPossible and IsDragging restyle through the ChangeStyleFor methods, which swap
 * UsedDragAreaColor and raise PropertyChanged. RenderAreaWidth and RenderAreaHeight derive the
 * plot area from the canvas size minus margins, borders and legend sizes. RenderDataAsYValues,
 * RenderXAxes and RenderYAxes all place geometry from the same left edge, Margin + YLegendWidth +
 * BorderWith. SetYAxisLabels and RenderYAxes both resize YLegendWidth from the measured maximum Y
 * label, which shifts every x position computed afterwards.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;

namespace Direct2D.Controls.Charts
{
    public partial class ChartControlBase
    {
        //Variablen
        private System.Windows.Media.Color m_colDragNotPossibleColor = System.Windows.Media.Colors.LightGray;
        private System.Windows.Media.Color m_colDragPossibleColor = System.Windows.Media.Colors.Gray;
        private System.Windows.Media.Color m_colDraggingColor = System.Windows.Media.Colors.DarkGray;
        private System.Windows.Media.Color m_colUsedDragAreaColor = System.Windows.Media.Colors.LightGray;
        private System.Windows.Media.Color m_colBackgroundColor = System.Windows.Media.Colors.White;
        private System.Windows.Media.Color m_colUsedBackgroundColor = System.Windows.Media.Colors.Gray;
        /// <summary>
        /// This border thickness in pixels is subtracted twice in each dimension of the render
        /// area, once for each side.
        /// </summary>
        private int m_BorderWith = 1;
        private string m_strFontFamily = "Arial";
        private float m_strFontSize = 10f;
        /// <summary>
        /// This starting width of the Y legend is overwritten by SetYAxisLabels and RenderYAxes
        /// with the measured width of the maximum Y label.
        /// </summary>
        private float m_YLegendWidth = 35;
        private bool m_bShowAxes = true;
        /// <summary>
        /// SetXAxisLabels and SetYAxisLabels compare new labels against these stored values. The
        /// axis renderers measure the stored maximum labels, while the texts they draw come in as
        /// parameters.
        /// </summary>
        private string m_strAxisXLabel_Min = "";
        private string m_strAxisXLabel_Mid = "";
        private string m_strAxisXLabel_Max = "";
        private string m_AxisYLabel_Min = "";
        private string m_AxisYLabel_Mid = "";
        private string m_AxisYLabel_Max = "";

        /// <summary>
        /// Setting one of the three drag colours does not restyle at once. The new colour takes
        /// effect at the next ChangeStyleFor call, for example on the next pointer move.
        /// </summary>
        public System.Windows.Media.Color DragNotPossibleColor
        {
            get { return m_colDragNotPossibleColor; }
            set { m_colDragNotPossibleColor = value; }
        }
        public System.Windows.Media.Color DragPossibleColor
        {
            get { return m_colDragPossibleColor; }
            set { m_colDragPossibleColor = value; }
        }
        public System.Windows.Media.Color DraggingColor
        {
            get { return m_colDraggingColor; }
            set { m_colDraggingColor = value; }
        }
        /// <summary>
        /// This is the current drag-area colour, chosen by whichever ChangeStyleFor method ran
        /// last. It starts as LightGray, the same as DragNotPossibleColor.
        /// </summary>
        protected System.Windows.Media.Color UsedDragAreaColor
        {
            get { return m_colUsedDragAreaColor; }
            set { m_colUsedDragAreaColor = value; }
        }

        /// <summary>
        /// Gibt an, ob ein Drag geplant wurde oder nicht
        /// </summary>
        public bool IsDragPossible
        {
            get { return m_DragPossible; }
            // Every assignment restyles and notifies, even when the value is unchanged. A true
            // value picks the drag-possible colour even while IsDragging is true, so
            // OnPointerPressed must set this before IsDragging to end on the dragging colour.
            protected set
            {
                m_DragPossible = value;
                if (m_DragPossible)
                    ChangeStyleForDragPossible();
                else
                    ChangeStyleForDragNotPossible();

                // CallerMemberName makes the property name IsDragPossible here. Listeners also get
                // an earlier event from the ChangeStyleFor method just called, named after that
                // method.
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Gibt an, ob aktuell gedraggt wird oder nicht
        /// </summary>
        public bool IsDragging
        {
            get { return m_IsDragging; }
            protected set
            {
                // Clearing the flag falls back to the drag-possible or not-possible colour, based
                // on the current IsDragPossible. This setter raises no PropertyChanged of its own,
                // only the one from the chosen ChangeStyleFor method.
                m_IsDragging = value;
                if (m_IsDragging)
                    ChangeStyleForDragging();
                else if (IsDragPossible)
                    ChangeStyleForDragPossible();
                else
                    ChangeStyleForDragNotPossible();
            }
        }
        public bool IsPreDragging
        {
            get { return m_IsPreDragging; }
            protected set
            {
                m_IsPreDragging = value;
                //Nicht ändern, da Eigenschaft nur für spezielle Logik interessant ist
            }
        }

        /// <summary>
        /// Overrides can extend the restyling. The base version only swaps UsedDragAreaColor and
        /// raises PropertyChanged, and CallerMemberName fills in this method's own name as the
        /// property name.
        /// </summary>
        protected virtual void ChangeStyleForDragPossible()
        {
            this.UsedDragAreaColor = DragPossibleColor;
            NotifyPropertyChanged();
        }
        protected virtual void ChangeStyleForDragging()
        {
            this.UsedDragAreaColor = DraggingColor;
            NotifyPropertyChanged();
        }
        protected virtual void ChangeStyleForDragNotPossible()
        {
            this.UsedDragAreaColor = DragNotPossibleColor;
            NotifyPropertyChanged();
        }

        //Allgemeine Style-Eigenschaften

        public System.Windows.Media.Color BackgroundColor
        {
            get { return m_colBackgroundColor; }
            set { m_colBackgroundColor = value; }
        }

        protected System.Windows.Media.Color UsedBackgroundColor
        {
            get { return m_colUsedBackgroundColor; }
            set { m_colUsedBackgroundColor = value; }
        }

        /// <summary>
        /// This only reports the flag toggled by StartRender and StopRender.
        /// </summary>
        public bool IsRendering
        { get { return m_Rendering; } }

        /// <summary>
        /// The margin surrounds the whole chart and is subtracted twice per dimension of the render
        /// area. Changing it does not mark the scene dirty.
        /// </summary>
        public float Margin
        {
            get { return m_Margin; }
            set { m_Margin = value; }
        }

        #region "Helper"

        /// <summary>
        /// Gibt an, ob ein Renderthread existiert, der mit dem Rendern auf Anfrage fertig ist und auf
        /// das Rendern wartet
        /// </summary>
        public bool IsReadyToRender
        {
            get
            {
                // This stays false until a RenderTarget exists. The target's pixel size must then
                // equal the canvas ActualWidth and ActualHeight truncated to whole pixels, so
                // after a resize it stays false until the target matches the new size. For
                // example, a canvas 300.6 wide matches a target 300 pixels wide.
                if (RenderTarget == null)
                    return false;

                //Überprüfung spart unnötige Fehler
                if ((uint)this.CanvasControl.ActualWidth != this.DrawingSession.PixelSize.Width)
                    return false;
                if ((uint)this.CanvasControl.ActualHeight != this.DrawingSession.PixelSize.Height)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Marks the scene dirty so the next frame redraws, and always returns true.
        /// OnUnexpectedFreeRessources calls it to resume rendering.
        /// </summary>
        public bool StartRender()
        {
            m_Rendering = true;
            IsDirty = true; //Update dirty!
            return m_Rendering;
        }

        /// <summary>
        /// Only clears the flag without marking anything dirty, and always returns false.
        /// </summary>
        public bool StopRender()
        {
            m_Rendering = false;
            return m_Rendering;
        }
        #endregion

        public int BorderWith
        {
            get { return m_BorderWith; }
            set { m_BorderWith = value; }
        }

        /// <summary>
        /// Gibt die Breite des Renderbereiches ohne den Bereichen OuterArea zurück
        /// </summary>
        public float RenderAreaWidth
        {
            //BorderWidth für links und rechts addieren, wenn dies benötigt wird
            get { return (float)m_CanvasControl.ActualWidth - (2 * Margin) - (2 * BorderWith) - YLegendWidth; }
        }
        /// <summary>
        /// Gibt die Höhe des Renderbereiches ohne den Bereichen OuterArea zurück
        /// </summary>
        public float RenderAreaHeight
        {
            //BorderWidth für oben und unten addieren, wenn dies benötigt wird
            get { return (float)m_CanvasControl.ActualHeight - (2 * Margin) - (2 * BorderWith) - XLegendHeight; }
        }

        ///<summary>
        /// Verwendete Schriftart im Chart
        ///</summary>
        public string FontFamily
        {
            get { return m_strFontFamily; }
            // Font changes raise PropertyChanged but do not mark the scene dirty. The label
            // measuring in this file uses a fixed 10-point Arial, not these values.
            set
            {
                m_strFontFamily = value;
                NotifyPropertyChanged();
            }
        }
        ///<summary>
        /// Verwendete Schrifgroesse im Chart
        ///</summary>
        public float FontSize
        {
            get { return m_strFontSize; }
            set
            {
                m_strFontSize = value;
                NotifyPropertyChanged();
            }
        }

        ///<summary>
        /// Breite der Y-Achse in Pixel
        ///</summary>
        public float YLegendWidth
        {
            get
            {
                return m_YLegendWidth;
            }
            // Setting this moves the left edge of the plot, because both renderingAreaLeftX and
            // RenderAreaWidth depend on it. With canvas width 400, Margin 5, BorderWith 1 and
            // YLegendWidth 35, the plot is 400 - 10 - 2 - 35 = 353 pixels wide and starts at x 5 +
            // 35 + 1 = 41.
            set
            {
                m_YLegendWidth = value;
            }
        }

        ///<summary>
        /// Höhe der Legende auf der Y-Achse in Pixel
        ///</summary>
        public float YLegendHeight
        {
            get
            {
                // The Y legend spans exactly the plot height, so this follows every change to
                // canvas height, margin, border or XLegendHeight.
                return RenderAreaHeight;
            }
        }

        ///<summary>
        /// Breite der Legende auf der X-Achse in Pixel
        ///</summary>
        public float XLegendWidth
        {
            get
            {
                // The X legend spans exactly the plot width, so it narrows whenever YLegendWidth
                // grows.
                return RenderAreaWidth;
            }
        }
        ///<summary>
        /// Höhe der Legende auf der X-Achse in Pixel
        ///</summary>
        public float XLegendHeight
        {
            get
            {
                return m_XLegendHeight;
            }
            // This height is reserved below the plot and starts at 0. It reduces RenderAreaHeight
            // and sets how far the X axis line sits above the bottom margin.
            set
            {
                m_XLegendHeight = value;
            }
        }

        ///<summary>
        /// Gibt an, ob die Achsenbeschriftungen und Achsen angezeigt werden
        ///</summary>
        public bool ShowAxes
        {
            // Setting this does not mark the scene dirty, so the change only shows once something
            // else triggers a redraw.
            get { return m_bShowAxes; }
            set { m_bShowAxes = value; }
        }


        ///<summary>
        /// Setzt die Beschriftung der X-Achse
        ///</summary>
        /// <param name="minLabel">Beschriftung des kleinsten Achsenwertes</param>
        /// <param name="midLabel">Beschriftung des mittleren Achsenwertes</param>
        /// <param name="maxLabel">Beschriftung des größten Achsenwertes</param>
        public void SetXAxisLabels(string minLabel, string midLabel, string maxLabel)
        {
            // IsDirty is OR-ed, so a call with unchanged labels keeps a pending dirty flag.
            bool isDirty = false;
            // Each label is compared by string value and replaced only when it differs. Passing
            // the same three labels again changes nothing and adds no dirty flag.
            if (minLabel != AxisXLabel_Min)
            {
                AxisXLabel_Min = minLabel;
                isDirty = true;
            }
            if (midLabel != AxisXLabel_Mid)
            {
                AxisXLabel_Mid = midLabel;
                isDirty = true;
            }
            if (maxLabel != AxisXLabel_Max)
            {
                AxisXLabel_Max = maxLabel;
                isDirty = true;
            }
            this.IsDirty |= isDirty;
        }
        ///<summary>
        /// Beschriftung der X-Achse kleinster Wert
        ///</summary>
        protected string AxisXLabel_Min
        {
            get { return m_strAxisXLabel_Min; }
            set { m_strAxisXLabel_Min = value; }
        }
        ///<summary>
        /// Beschriftung der X-Achse mittlerer Wert
        ///</summary>
        protected string AxisXLabel_Mid
        {
            get { return m_strAxisXLabel_Mid; }
            set { m_strAxisXLabel_Mid = value; }
        }
        ///<summary>
        /// Beschriftung der X-Achse größter Wert
        ///</summary>
        protected string AxisXLabel_Max
        {
            get { return m_strAxisXLabel_Max; }
            set { m_strAxisXLabel_Max = value; }
        }


        ///<summary>
        /// Setzt die Beschriftung der Y-Achse
        ///</summary>
        /// <param name="minLabel">Beschriftung des kleinsten Achsenwertes</param>
        /// <param name="midLabel">Beschriftung des mittleren Achsenwertes</param>
        /// <param name="maxLabel">Beschriftung des größten Achsenwertes</param>
        public void SetYAxisLabels(string minLabel, string midLabel, string maxLabel)
        {
            bool isDirty = false;
            if (minLabel != AxisYLabel_Min)
            {
                AxisYLabel_Min = minLabel;
                isDirty = true;
            }
            if (midLabel != AxisYLabel_Mid)
            {
                AxisYLabel_Mid = midLabel;
                isDirty = true;
            }
            if (maxLabel != AxisYLabel_Max)
            {
                AxisYLabel_Max = maxLabel;
                isDirty = true;
            }
            // YLegendWidth is recalculated on every call, even when the labels are unchanged, from
            // the maximum label measured at 10-point Arial. A longer maximum label therefore
            // widens the legend and narrows the plot.
            Size textSize = Helpers.Extensions.StringExt.MeasureString(AxisYLabel_Max, 10d, "Arial");
            this.YLegendWidth = (float)textSize.Width;
            this.IsDirty |= isDirty;
        }
        ///<summary>
        /// Beschriftung der Y-Achse kleinster Wert
        ///</summary>
        protected string AxisYLabel_Min
        {
            get { return m_AxisYLabel_Min; }
            set { m_AxisYLabel_Min = value; }
        }
        ///<summary>
        /// Beschriftung der Y-Achse mittlerer Wert
        ///</summary>
        protected string AxisYLabel_Mid
        {
            get { return m_AxisYLabel_Mid; }
            set { m_AxisYLabel_Mid = value; }
        }
        ///<summary>
        /// Beschriftung der Y-Achse größter Wert
        ///</summary>
        protected string AxisYLabel_Max
        {
            get { return m_AxisYLabel_Max; }
            set { m_AxisYLabel_Max = value; }
        }

    }

    #region Chart Elements
    public partial class ChartControlBase
    {
        /// <summary>
        /// Draws data[startIndex..endIndex] as one open polyline. Values are percentages: y = top +
        /// height - value * height / 100, so 0 lands on the bottom edge and 100 on the top. The x
        /// positions spread the whole array over RenderAreaWidth, not just the slice: with 101
        /// points and width 500, index 50 sits 50 * 500 / 100 = 250 pixels right of the left edge.
        /// </summary>
        protected virtual void RenderDataAsYValues(System.Windows.Media.Color color, float thickness, float[] data, int startIndex, int endIndex)
        {
            // An empty array, an index outside the array or an end before the start draws nothing;
            // indices are not clamped.
            if (data.Length == 0)
                return;
            if (startIndex > (data.Length - 1))
                return;
            if (startIndex < 0)
                return;
            if (endIndex > (data.Length - 1))
                return;
            if (endIndex < 0)
                return;
            if (endIndex < startIndex)
                return;

            float chartWidth = (float)m_CanvasControl.ActualWidth;
            float chartHeight = (float)m_CanvasControl.ActualHeight;
            float renderingAreaStartX = 0f; //"Ränder und Benennungen"
            float renderingAreaStartY = 0f + Margin + BorderWith; //"Ränder und Benennungen"
            float renderingAreaHeight = RenderAreaHeight;
            float renderingAreaEndX = renderingAreaStartX + Margin + YLegendWidth + BorderWith;
            float renderingAreaWidth = RenderAreaWidth;
            //Normalisiere Chart Daten on the fly

            using (var geometry = Factory.CreatePathGeometry())
            {
                // The first point is placed from data[startIndex] whatever its sign; the
                // negative-value check applies only to later points.
                float x = renderingAreaEndX + ((startIndex * renderingAreaWidth) / (data.Length - 1));
                float y = renderingAreaStartY + (renderingAreaHeight - ((data[startIndex] * renderingAreaHeight) / 100));
                using (var sink = geometry.Open())
                {
                    sink.BeginFigure(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(x, y), FigureBegin.Hollow);
                    // The loop covers only the inner points, and the end point is added after it.
                    // When startIndex equals endIndex, the figure is a single zero-length line.
                    for (int i = startIndex + 1; i < endIndex; i++)
                    {
                        x = renderingAreaEndX + ((i * renderingAreaWidth) / (data.Length - 1));
                        y = renderingAreaStartY + (renderingAreaHeight - ((data[i] * renderingAreaHeight) / 100));
                        // Negative values are left out, so a straight segment bridges the gap. For
                        // example, values 10, -1, 30 draw one segment from 10 straight to 30.
                        if (!(data[i] < 0))
                            sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(x, y));
                    }
                    x = renderingAreaEndX + ((endIndex * renderingAreaWidth) / (data.Length - 1));
                    y = renderingAreaStartY + (renderingAreaHeight - ((data[endIndex] * renderingAreaHeight) / 100));
                    if (data[endIndex] >= 0)
                        sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(x, y));
                    sink.EndFigure(FigureEnd.Open);
                    sink.Close();
                }
                SolidColorBrush brush = CreateD2DSolidColorBrush(color);
                // FromColor takes only R, G and B, so transparency is applied here through the
                // brush opacity from color.A. The list overload does not set it and draws with the
                // brush's default opacity.
                brush.Opacity = color.A / 255f;
                DrawingSession.DrawGeometry(geometry, brush, thickness);

                //Allokierten Brush wieder freigeben
                DisposeD2DSolidColorBrush(ref brush);
            }
        }
        /// <summary>
        /// Uses the same layout as the array version, but draws on the given bitmap target instead
        /// of DrawingSession, keeps negative values, and uses data.Count for the x spread.
        /// </summary>
        protected virtual void RenderDataAsYValues(ref BitmapRenderTarget tmpDrawingSession, System.Windows.Media.Color color, float thickness, List<float> data, int startIndex, int endIndex)
        {
            if (data.Count == 0)
                return;
            if (startIndex > (data.Count - 1))
                return;
            if (startIndex < 0)
                return;
            if (endIndex > (data.Count - 1))
                return;
            if (endIndex < 0)
                return;
            if (endIndex < startIndex)
                return;

            float chartWidth = (float)m_CanvasControl.ActualWidth;
            float chartHeight = (float)m_CanvasControl.ActualHeight;
            float renderingAreaStartX = 0f; //"Ränder und Benennungen"
            float renderingAreaStartY = 0f + Margin + BorderWith; //"Ränder und Benennungen"
            float renderingAreaHeight = RenderAreaHeight;
            float renderingAreaEndX = renderingAreaStartX + Margin + YLegendWidth + BorderWith;
            float renderingAreaWidth = RenderAreaWidth;
            //Normalisiere Chart Daten on the fly

            using (var geometry = Factory.CreatePathGeometry())
            {
                float x = renderingAreaEndX + ((startIndex * renderingAreaWidth) / (data.Count - 1));
                float y = renderingAreaStartY + (renderingAreaHeight - ((data[startIndex] * renderingAreaHeight) / 100));
                using (var sink = geometry.Open())
                {
                    sink.BeginFigure(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(x, y), FigureBegin.Hollow);
                    for (int i = startIndex + 1; i < endIndex; i++)
                    {
                        x = renderingAreaEndX + ((i * renderingAreaWidth) / (data.Count - 1));
                        y = renderingAreaStartY + (renderingAreaHeight - ((data[i] * renderingAreaHeight) / 100));
                        sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(x, y));
                    }
                    x = renderingAreaEndX + ((endIndex * renderingAreaWidth) / (data.Count - 1));
                    y = renderingAreaStartY + (renderingAreaHeight - ((data[endIndex] * renderingAreaHeight) / 100));
                    sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(x, y));
                    sink.EndFigure(FigureEnd.Open);
                    sink.Close();
                }
                SolidColorBrush brush = CreateD2DSolidColorBrush(color);
                tmpDrawingSession.DrawGeometry(geometry, brush, thickness);

                //Allokierten Brush wieder freigeben
                DisposeD2DSolidColorBrush(ref brush);
            }
        }

        /// <summary>
        /// Draws the X axis along the bottom of the plot with long ticks at both ends and a short
        /// one in the middle, then the three labels in gray just below the line.
        /// </summary>
        protected virtual void RenderXAxes(string minXLabel, string midXLabel, string maxXLabel, TextFormat legendTextFormat)
        {
            float chartWidth = (float)CanvasControl.ActualWidth;
            float chartHeight = (float)CanvasControl.ActualHeight;
            float renderingAreaStartX = 0f; //"Ränder und Benennungen"
            float renderingAreaRightX = chartWidth - Margin - BorderWith;
            // The line sits XLegendHeight above the bottom margin, with BorderWith added rather
            // than subtracted. This differs from the bottom edge used in RenderYAxes.
            float renderingAreaBottomY = chartHeight - Margin - XLegendHeight + BorderWith;
            float renderingAreaLeftX = renderingAreaStartX + Margin + YLegendWidth + BorderWith;
            float renderingAreaMidX = renderingAreaLeftX + ((renderingAreaRightX - renderingAreaLeftX) / 2);

            // Only the stored maximum X label is measured, at 10-point Arial, and its width and
            // height size all three label boxes. Each box starts at its tick and ends textWidth
            // past the right axis end, so the min label box spans the whole axis.
            Size textSize = Helpers.Extensions.StringExt.MeasureString(AxisXLabel_Max, 10d, "Arial");
            var textHeight = (float)textSize.Height;
            var textWidth = (float)textSize.Width;

            float textStartY = renderingAreaBottomY + textHeight;
            float textEndX = renderingAreaRightX;
            Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF textRect0 = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF(renderingAreaRightX, textStartY - textHeight, textEndX + textWidth, textStartY);

            Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF textRect1 = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF(renderingAreaMidX, textStartY - textHeight, textEndX + textWidth, textStartY);

            Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF textRect2 = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF(renderingAreaLeftX, textStartY - textHeight, textEndX + textWidth, textStartY);

            using (var geometry = Factory.CreatePathGeometry())
            {
                using (var sink = geometry.Open())
                {

                    sink.BeginFigure(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX, renderingAreaBottomY), FigureBegin.Hollow);
                    sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaRightX, renderingAreaBottomY));
                    sink.EndFigure(FigureEnd.Open);

                    //Linien auf der X-Achse
                    //Rechts
                    sink.BeginFigure(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaRightX, renderingAreaBottomY - 5), FigureBegin.Hollow);
                    sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaRightX, renderingAreaBottomY + 5));
                    sink.EndFigure(FigureEnd.Open);

                    //Mitte
                    sink.BeginFigure(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaMidX, renderingAreaBottomY - 3), FigureBegin.Hollow);
                    sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaMidX, renderingAreaBottomY + 3));
                    sink.EndFigure(FigureEnd.Open);

                    //Links
                    sink.BeginFigure(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX, renderingAreaBottomY - 5), FigureBegin.Hollow);
                    sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX, renderingAreaBottomY + 5));
                    sink.EndFigure(FigureEnd.Open);

                    sink.Close();
                }
                SolidColorBrush brush = CreateD2DSolidColorBrush(System.Windows.Media.Colors.Gray);
                // The axis line and its ticks share one geometry, drawn in a single call with
                // stroke width 2.
                this.DrawingSession.DrawGeometry(geometry, brush, 2);
                //Allokierten Brush wieder freigeben
                DisposeD2DSolidColorBrush(ref brush);
            }

            SolidColorBrush brush4Labels = CreateD2DSolidColorBrush(System.Windows.Media.Colors.Gray);
            var options = DrawTextOptions.Clip;
            // DrawTextOptions.Clip cuts each label at the edge of its box.
            this.DrawingSession.DrawText(maxXLabel, legendTextFormat,
                               textRect0,
                               brush4Labels,
                               options);

            this.DrawingSession.DrawText(midXLabel, legendTextFormat,
                               textRect1,
                               brush4Labels,
                               options);

            this.DrawingSession.DrawText(minXLabel, legendTextFormat,
                               textRect2,
                               brush4Labels,
                               options);

            //Allokierten Brush wieder freigeben
            DisposeD2DSolidColorBrush(ref brush4Labels);
        }

        /// <summary>
        /// Draws the Y axis at the plot's left edge with long ticks at top and bottom and a short
        /// one in the middle, then the three labels in black to its left.
        /// </summary>
        protected virtual void RenderYAxes(string minYLabel, string midYLabel, string maxYLabel, TextFormat legendTextFormat)
        {
            float chartWidth = (float)CanvasControl.ActualWidth;
            float chartHeight = (float)CanvasControl.ActualHeight;
            float renderingAreaStartX = 0f; //"Ränder und Benennungen"
            float renderingAreaStartY = 0f; //"Ränder und Benennungen"

            Size textSize = Helpers.Extensions.StringExt.MeasureString(AxisYLabel_Max, 10d, "Arial");
            var textHeight = (float)textSize.Height;
            var textWidth = (float)textSize.Width;
            // Assigning YLegendWidth while drawing moves the left edge of the plot. The axis here
            // uses the new width, and so does every later RenderAreaWidth read and data x
            // position.
            YLegendWidth = textWidth;
            float renderingAreaLeftX = renderingAreaStartX + Margin + YLegendWidth + BorderWith;
            float renderingAreaTopY = renderingAreaStartY + Margin + BorderWith;
            // The bottom edge lies XLegendHeight plus BorderWith above the bottom margin, so the
            // axis line ends just above the X legend area.
            float renderingAreaBottomY = chartHeight - Margin - XLegendHeight - BorderWith;
            float renderingAreaMidY = renderingAreaTopY + ((renderingAreaBottomY - renderingAreaTopY) / 2);

            float textStartX = renderingAreaStartX + Margin;
            float textEndX = textStartX + YLegendWidth;
            // The max label is aligned to the top tick, the mid label is centred on the middle
            // tick, and the min label ends at the bottom tick. Each box is YLegendWidth wide and
            // starts at Margin, so it fills the legend column.
            Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF textRect0 = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF(textStartX, renderingAreaTopY, (textStartX + YLegendWidth), (renderingAreaTopY + textHeight));
            Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF textRect1 = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF(textStartX, renderingAreaMidY - (textHeight / 2), (textStartX + YLegendWidth), (renderingAreaMidY + (textHeight / 2)));
            Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF textRect2 = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF(textStartX, renderingAreaBottomY - textHeight, (textStartX + YLegendWidth), renderingAreaBottomY);

            using (var geometry = Factory.CreatePathGeometry())
            {
                using (var sink = geometry.Open())
                {
                    sink.BeginFigure(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX, renderingAreaTopY), FigureBegin.Hollow);
                    sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX, renderingAreaBottomY));
                    sink.EndFigure(FigureEnd.Open);

                    //Linien auf der Y-Achse
                    //Oben
                    sink.BeginFigure(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX - 5, renderingAreaTopY), FigureBegin.Hollow);
                    sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX + 5, renderingAreaTopY));
                    sink.EndFigure(FigureEnd.Open);

                    //Mitte
                    sink.BeginFigure(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX - 3, renderingAreaMidY), FigureBegin.Hollow);
                    sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX + 3, renderingAreaMidY));
                    sink.EndFigure(FigureEnd.Open);

                    //Unten
                    sink.BeginFigure(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX - 5, renderingAreaBottomY), FigureBegin.Hollow);
                    sink.AddLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(renderingAreaLeftX + 5, renderingAreaBottomY));
                    sink.EndFigure(FigureEnd.Open);

                    sink.Close();
                }
                SolidColorBrush brush = CreateD2DSolidColorBrush(System.Windows.Media.Colors.Gray);
                this.DrawingSession.DrawGeometry(geometry, brush, 2f);
                //Allokierten Brush wieder freigeben
                DisposeD2DSolidColorBrush(ref brush);
            }

            // One brush serves all three labels and is released only after the last DrawText call.
            SolidColorBrush brush4Txt = CreateD2DSolidColorBrush(System.Windows.Media.Colors.Black);
            var options = DrawTextOptions.Clip;
            this.DrawingSession.DrawText(maxYLabel, legendTextFormat,
                               textRect0,
                               brush4Txt,
                               options);

            this.DrawingSession.DrawText(midYLabel, legendTextFormat,
                               textRect1,
                               brush4Txt,
                               options);

            this.DrawingSession.DrawText(minYLabel, legendTextFormat,
                               textRect2,
                               brush4Txt,
                               options);

            //Allokierten Brush wieder freigeben
            DisposeD2DSolidColorBrush(ref brush4Txt);
        }

        #endregion
    }
}

/*
 * Draws two sensor series, a left and a right float array, as Y-value lines on a Direct2D chart,
 * with optional percent-scaled Y axis labels, and recolors an attached drag shape as the pointer
 * moves. Assigning either array raises IsDirty only when null is given or the contents differ.
 * OnRender snapshots the color properties and draws both arrays between a BeginDraw/EndDraw pair.
 * The pointer handlers set IsDragPossible on enter and IsDragging on press. OnPointerMove reads
 * these flags to pick one of three fill colors for the drag shape. The chart's size and index
 * range follow the left array alone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;
using VisuPress.Logging;

namespace Direct2D.Controls.Charts
{
    //============================
    // Chart control for two sensors
    //============================
    public class ChartControl2Sensors : ChartControlBase
    {
        /// <summary>
        /// The shape recolored by the ChangeStyle methods; it may stay null, in which case those
        /// methods return without doing anything.
        /// </summary>
        Shape m_DragElement;

        public Color LeftDataColor
        {
            set
            {
                // The setter only stores the color; OnRender copies it into UsedLeftDataColor at
                // the start of each frame, so a change shows on the next render.
                m_colLeftDataColor = value;
                NotifyPropertyChanged("LeftDataColor");
            }
            get
            {
                return m_colLeftDataColor;
            }
        }
        public Color RightDataColor
        {
            set
            {
                m_colRightDataColor = value;
                NotifyPropertyChanged("RightDataColor");
            }
            get
            {
                return m_colRightDataColor;
            }
        }
        public Color CurrentDataLineColor
        {
            set
            {
                // Unlike the two data colors, this setter raises no property-changed notification.
                m_colCurrentDataLineColor = value;
            }
            get
            {
                return m_colCurrentDataLineColor;
            }
        }

        public float[] CurrentChartData_LeftValues
        {
            get
            {
                return m_CurrentChartData_LeftValues;
            }
            set
            {
                bool bDirtyNeeded = false;
                // Null is normalized to an empty array and always counts as a change, so the chart
                // is marked dirty even when it was already empty.
                if (value == null)
                {
                    m_CurrentChartData_LeftValues = new float[0];
                    bDirtyNeeded = true;
                }
                else
                {
                    // The arrays are compared element by element; e.g. old {1,2} and new {1,2}
                    // leave bDirtyNeeded false, while {1,3} or {1,2,3} set it. The caller's array
                    // is stored by reference, so changing it in place and assigning it again
                    // compares it with itself and sets no flag.
                    if (value.Length != m_CurrentChartData_LeftValues.Length ||
                        !m_CurrentChartData_LeftValues.SequenceEqual(value))
                    {
                        bDirtyNeeded = true;
                    }
                    m_CurrentChartData_LeftValues = value;
                }
                // Unchanged data keeps a dirty flag set earlier, e.g. by the right values.
                IsDirty |= bDirtyNeeded;
            }
        }
        public float[] CurrentChartData_RightValues
        {
            get
            {
                return m_CurrentChartData_RightValues;
            }
            set
            {
                bool bDirtyNeeded = false;
                if (value == null)
                {
                    m_CurrentChartData_RightValues = new float[0];
                    bDirtyNeeded = true;
                }
                else
                {
                    if (value.Length != m_CurrentChartData_RightValues.Length ||
                        !m_CurrentChartData_RightValues.SequenceEqual(value))
                    {
                        bDirtyNeeded = true;
                    }
                    m_CurrentChartData_RightValues = value;
                }
                // As for the left values, unchanged data keeps a pending dirty flag.
                IsDirty |= bDirtyNeeded;
            }
        }
        Color m_colLeftDataColor = Colors.Red;
        /// <summary>
        /// The Used fields hold the colors captured for the frame being drawn, so every draw call
        /// in one render reads the same snapshot.
        /// </summary>
        Color UsedLeftDataColor = Colors.Red;

        Color m_colRightDataColor = Colors.Blue;
        Color UsedRightDataColor = Colors.Blue;

        Color UsedCurrentDataLineColor = Colors.Yellow;
        Color m_colCurrentDataLineColor = Colors.Yellow;

        float m_DataStrokeThickness = 2.0f;

        float[] m_CurrentChartData_LeftValues = new float[0];
        float[] m_CurrentChartData_RightValues = new float[0];

        public ChartControl2Sensors(Direct2DControl chartCanvas)
            : base(chartCanvas)
        {
            // The X labels are left empty and the Y labels show a 0 to 100 percent scale, which
            // OnRender draws through RenderYAxes.
            AxisXLabel_Min = "";
            AxisXLabel_Mid = "";
            AxisXLabel_Max = "";

            AxisYLabel_Min = "0%";
            AxisYLabel_Mid = "50%";
            AxisYLabel_Max = "100%";
        }

        public Shape DragElement
        {
            set
            {
                m_DragElement = value;
                NotifyPropertyChanged("DragElement");
            }
            get
            {
                return m_DragElement;
            }
        }
        public bool ShowData
        {
            get
            {
                return m_bShowData;
            }
            set
            {
                m_bShowData = value;
            }
        }
        bool m_bShowData = true;

        /// <summary>
        /// Every pointer position counts as drag area. As a result, entering always allows a drag
        /// unless one is running, and OnPointerMove never picks the not-possible style.
        /// </summary>
        public override bool IsMouseOverDragArea(Point posPointer)
        {
            return true;
        }
        public override void OnPointerPressed(object sender, MouseButtonEventArgs e)
        {
            // A drag can start only after OnPointerEntered has set IsDragPossible.
            if (IsDragPossible)
            {
                IsDragging = true;
            }
        }
        public override void OnPointerReleased(object sender, MouseButtonEventArgs e)
        {
            IsDragging = false;
            Point posPointer = e.GetPosition(CanvasControl);
            if (IsDragging)
            {
                IsDragging = false;
            }
        }
        public override void OnPointerEntered(object sender, MouseEventArgs e)
        {
            Point pointerPoint = e.GetPosition(CanvasControl);
            if (IsMouseOverDragArea(pointerPoint) && !IsDragging)
            {
                IsDragPossible = true;
            }

        }
        public override void OnPointerExited(object sender, MouseEventArgs e)
        {
            Point pointerPoint = e.GetPosition(CanvasControl);

            // Leaving the canvas while a drag is running keeps IsDragPossible unchanged.
            if (IsMouseOverDragArea(pointerPoint) && !IsDragging)
            {
                IsDragPossible = false; 
            }
        }

        public override void OnPointerMove(object sender, MouseEventArgs e)
        {
            Point pointerPoint = e.GetPosition(CanvasControl);

            // Only moves reported by the drag shape, its parent or the canvas update the style;
            // the null check guards the access to DragElement.Parent.
            if ((DragElement != null && sender.Equals(DragElement.Parent)) ||
                sender.Equals(DragElement) ||
                sender.Equals(CanvasControl))
            {
                if (IsDragging)
                {
                    ChangeStyleForDragging();
                }
                else
                {
                    if (IsMouseOverDragArea(pointerPoint))
                        ChangeStyleForDragPossible();
                    else
                        ChangeStyleForDragNotPossible();
                }
            }
        }
        protected override void ChangeStyleForDragPossible()
        {
            if (DragElement == null)
                return;

            DragElement.Fill = new SolidColorBrush(DragPossibleColor);
            NotifyPropertyChanged("ChangeStyleForDragPossible");
        }
        protected override void ChangeStyleForDragging()
        {
            if (DragElement == null)
                return;

            DragElement.Fill = new SolidColorBrush(DraggingColor);
            NotifyPropertyChanged("ChangeStyleForDragging");
        }
        protected override void ChangeStyleForDragNotPossible()
        {
            if (DragElement == null)
                return;

            DragElement.Fill = new SolidColorBrush(DragNotPossibleColor);
            NotifyPropertyChanged("ChangeStyleForDragNotPossible");
        }
        /// <summary>
        /// Size and index range come from the left array only; an empty left array gives size 0 and
        /// end index -1.
        /// </summary>
        protected override int CurrentChartDataSize
        {
            get { return m_CurrentChartData_LeftValues.Length; }
        }

        protected override int CurrentChartDataStartIndex
        {
            get { return 0; }
        }

        protected override int CurrentChartDataEndIndex
        {
            get { return m_CurrentChartData_LeftValues.Length - 1; }
        }

        protected override int CompleteChartDataSize
        {
            get
            {
                return m_CurrentChartData_LeftValues.Length;
            }
            set
            {
            }
        }

        protected override void OnRender()
        {
            try
            {
                if (IsReadyToRender == false)
                    return;

                // EndDraw sits in a finally, so each BeginDraw is matched even when drawing
                // throws; the outer catch then logs the exception instead of passing it to the
                // caller.
                RenderTarget.BeginDraw();
                try {

                UsedDragAreaColor = DragNotPossibleColor;
                UsedBackgroundColor = BackgroundColor;
                UsedLeftDataColor = LeftDataColor;
                UsedRightDataColor = RightDataColor;
                UsedCurrentDataLineColor = CurrentDataLineColor;

                // When IsRendering is false, the frame still begins and ends, but nothing is
                // cleared or drawn.
                if (IsRendering)
                {
                    RenderTarget.AntiAliasMode = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.AntiAliasMode.PerPrimitive;
                    RenderTarget.TextAntiAliasMode = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.TextAntiAliasMode.GrayScale;

                    // Clear draw context
                    if (UsedBackgroundColor == Colors.Transparent)
                    {
                        // A transparent background uses the parameterless Clear instead of
                        // clearing to a color.
                        RenderTarget.Clear();
                    }
                    else
                    {
                        RenderTarget.Clear(ChartControlBase.FromColor(UsedBackgroundColor));
                    }

                    if (ShowAxes)
                    {
                        // The text format is created and disposed on every frame; labels are drawn
                        // only when the Y legend area has a positive width and height.
                        TextFormat tft_Scale = CreateD2DTextFormat(FontFamily, FontSize);

                        if (YLegendHeight > 0 && YLegendWidth > 0)
                        {
                            RenderYAxes(AxisYLabel_Min, AxisYLabel_Mid, AxisYLabel_Max, tft_Scale);
                        }
                        DisposeD2DTextFormat(ref tft_Scale);
                    }
                    if (ShowData)
                    {
                        // Both series share one stroke thickness, and each spans its own full
                        // array, so the two arrays may differ in length.
                        RenderDataAsYValues(UsedLeftDataColor, m_DataStrokeThickness, CurrentChartData_LeftValues, 0, CurrentChartData_LeftValues.Length - 1);
                        RenderDataAsYValues(UsedRightDataColor, m_DataStrokeThickness, CurrentChartData_RightValues, 0, CurrentChartData_RightValues.Length - 1);
                    }
                }
                }
                finally {
                    RenderTarget.EndDraw();
                }

            }
            catch (Exception ex)
            {
                Logger.LogException("OnRender() failed!", ex);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using PathGeometry = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.PathGeometry;
using SolidColorBrush = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.SolidColorBrush;

namespace Direct2D.Controls.PressureVisualization
{
    /// <summary>
    /// Basic visualization panel for a pressure sensor.
    /// </summary>
    public class D2DVisualizationCtrlSensor : D2DVisualizationCtrlBase
    {
        /// <summary>
        /// Color for the masspoint.
        /// </summary>
        protected Color m_MasspointColor = Colors.Black;

        /// <summary>
        /// Radius of the masspoint.
        /// </summary>
        protected float m_MasspointRadius = 2.0f;

        /// <summary>
        /// Color for lines connecting the masspoints.
        /// </summary>
        protected Color m_MasspointConnectionColor = Colors.Black;

        /// <summary>
        /// Thickness of the lines connecting the masspoints.
        /// </summary>
        protected float m_MasspointConnectionThickness = 2.0f;

        /// <summary>
        /// Should the masspoints be shown?
        /// </summary>
        protected bool m_bShowMasspoints = true;

        /// <summary>
        /// Should the history of previous masspoints be used for visualization?
        /// </summary>
        protected bool m_bVisualizeHistoricProgress = true;

        /// <summary>
        /// Should masspoints be connected (via lines) for display?
        /// </summary>
        bool m_bConnectMasspoints = true;

        /// <summary>
        /// List of masspoints.
        /// </summary>
        List<Point2F> m_lstMasspointHistory = new List<Point2F>();

        /// <summary>
        /// Visualization panel for a pressure sensor.
        /// </summary>
        /// <param name="visCanvas">Control element that should be used for visualization.</param>
        public D2DVisualizationCtrlSensor(Direct2DControl visCanvas)
            : base(visCanvas)
        {
        }
        /// <summary>
        /// Color for the masspoint.
        /// </summary>
        public Color MasspointColor
        {
            get { return m_MasspointColor; }
            set { m_MasspointColor = value; NotifyPropertyChanged("MasspointColor"); IsDirty = true; }
        }
        /// <summary>
        /// Radius of the masspoint.
        /// </summary>
        public float MasspointRadius
        {
            get { return m_MasspointRadius; }
            set { m_MasspointRadius = value; NotifyPropertyChanged("MasspointRadius"); IsDirty = true; }
        }
        /// <summary>
        /// Color for lines connecting the masspoints.
        /// </summary>
        public Color MasspointConnectionColor
        {
            get { return m_MasspointConnectionColor; }
            set { m_MasspointConnectionColor = value; NotifyPropertyChanged("MasspointConnectionColor"); IsDirty = true; }
        }
        /// <summary>
        /// Thickness of the lines connecting the masspoints.
        /// </summary>
        public float MasspointConnectionThickness
        {
            get { return m_MasspointConnectionThickness; }
            set { m_MasspointConnectionThickness = value; NotifyPropertyChanged("MasspointConnectionThickness"); IsDirty = true; }
        }
        /// <summary>
        /// Should the masspoints be shown?
        /// </summary>
        public bool ShowMasspoints
        {
            get { return m_bShowMasspoints; }
            set { m_bShowMasspoints = value; NotifyPropertyChanged("ShowMasspoints"); IsDirty = true; }
        }
        /// <summary>
        /// Should the history of previous masspoints be used for visualization?
        /// </summary>
        public bool VisualizeHistoricProgress
        {
            get { return m_bVisualizeHistoricProgress; }
            set { m_bVisualizeHistoricProgress = value; NotifyPropertyChanged("VisualizeHistoricProgress"); IsDirty = true; }
        }
        /// <summary>
        /// Should masspoints be connected (via lines) for display?
        /// </summary>
        public bool ConnectMasspoints
        {
            get { return m_bConnectMasspoints; }
            set { m_bConnectMasspoints = value; NotifyPropertyChanged("ConnectMasspoints"); IsDirty = true; }
        }
        /// <summary>
        /// List of masspoints.
        /// </summary>
        public List<Point2F> MasspointHistory
        {
            get { return m_lstMasspointHistory; }
            // The list is replaced under the render lock so a frame never sees a half-swapped
            // reference; the getter takes no lock, and edits to the existing list are not covered
            // by it.
            set { lock (m_RenderLock) { m_lstMasspointHistory = value; } NotifyPropertyChanged("MasspointHistory"); IsDirty = true; }
        }
        /// <summary>
        /// Render the sensor's masspoints with the given style settings.
        /// </summary>
        /// <param name="lineColor">Color of the lines.</param>
        /// <param name="lineThickness">Thickness of the lines.</param>
        /// <param name="maxPointRadius">Max. radius of a point.</param>
        protected virtual void RenderMasspointsSegmented(Color lineColor, float lineThickness, float maxPointRadius)
        {
            if (MasspointHistory == null)
                return;
            if (MasspointHistory.Count == 0)
                return;

            List<Point2F> lstSegment = new List<Point2F>();

            foreach (Point2F pt in MasspointHistory)
            {
                // A point with both coordinates negative is a separator: it ends the current run,
                // so no line is drawn across the gap. A point with only one negative coordinate is
                // still drawn.
                if (pt.X < 0.0f && pt.Y < 0.0f)
                {
                    // Consecutive separators, or one at the start, produce an empty run, which is
                    // skipped rather than rendered.
                    if (lstSegment.Count > 0)
                    {
                        RenderMasspoints(lstSegment, lineColor, lineThickness, maxPointRadius);
                        lstSegment.Clear();
                    }
                }
                else
                {
                    lstSegment.Add(pt);
                }
            }

            // The final run has no separator after it, so it is flushed here. Example: [A, B, sep,
            // C] renders [A, B] and then [C].
            if (lstSegment.Count > 0)
            {
                RenderMasspoints(lstSegment, lineColor, lineThickness, maxPointRadius);
                lstSegment.Clear();
            }
        }
        /// <summary>
        /// Render the sensor's masspoints with the given style settings.
        /// </summary>
        /// <param name="lineColor">Color of the lines.</param>
        /// <param name="lineThickness">Thickness of the lines.</param>
        /// <param name="maxPointRadius">Max. radius of a point.</param>
        protected virtual void RenderMasspoints(Color lineColor, float lineThickness, float maxPointRadius)
        {
            if (MasspointHistory == null)
                return;
            if (MasspointHistory.Count == 0)
                return;

            // Without any separator the whole history is one run; with one or more, the segmented
            // path splits it into runs.
            int iIndex = MasspointHistory.FindIndex(item => item.X < 0.0f && item.Y < 0.0f);
            if (iIndex == -1)
            {
                List<Point2F> lstPoints = new List<Point2F>(MasspointHistory);
                // With no separator found there is nothing to remove, so this copy equals the
                // history.
                lstPoints.RemoveAll(item => item.X < 0.0f && item.Y < 0.0f);
                if (lstPoints.Count == 0)
                    return;
                RenderMasspoints(lstPoints, lineColor, lineThickness, maxPointRadius);
            }
            else
            {
                RenderMasspointsSegmented(lineColor, lineThickness, maxPointRadius);
            }
        }
        /// <summary>
        /// Render the sensor's masspoints with the given style settings.
        /// </summary>
        /// <param name="lstMasspoints">List of mapspoints that shold be rendered.</param>
        /// <param name="lineColor">Color of the lines.</param>
        /// <param name="lineThickness">Thickness of the lines.</param>
        /// <param name="maxPointRadius">Max. radius of a point.</param>
        protected virtual void RenderMasspoints(List<Point2F> lstMasspoints, Color lineColor, float lineThickness, float maxPointRadius)
        {
            if (lstMasspoints.Count == 0)
                return;
            // A single point has nothing to connect to, so the path is only built for two or more
            // points.
            if (ConnectMasspoints && lstMasspoints.Count > 1)
            {
                using (PathGeometry pathGeometry1 = Factory.CreatePathGeometry())
                {
                    using (GeometrySink geometrySink = pathGeometry1.Open())
                    {
                        // The path starts at the newest point, the last in the list, and runs back
                        // to the oldest.
                        Point2F spt = ConvertPixelCoordinate(lstMasspoints[lstMasspoints.Count - 1]);
                        geometrySink.BeginFigure(spt, FigureBegin.Filled);

                        for (int i = lstMasspoints.Count - 2; i >= 0; i--)
                        {
                            geometrySink.AddLine(ConvertPixelCoordinate(lstMasspoints[i]));
                        }
                        geometrySink.EndFigure(FigureEnd.Open);
                        geometrySink.Close();
                    }
                    SolidColorBrush sccb_Line = CreateD2DSolidColorBrush(lineColor);
                    DrawingSession.DrawGeometry(pathGeometry1, sccb_Line, lineThickness);
                    DisposeD2DSolidColorBrush(ref sccb_Line);
                }
            }

            // A lone point is drawn at full radius, because the fade fraction below would divide
            // by zero when the count is 1.
            if (lstMasspoints.Count == 1)
            {
                Color colPoint = MasspointColor;
                float fHistoricFactor = 1.0f;
                SolidColorBrush sccb_Point = CreateD2DSolidColorBrush(colPoint);
                Ellipse ell_Point = new Ellipse(ConvertPixelCoordinate(lstMasspoints[0]), maxPointRadius * fHistoricFactor, maxPointRadius * fHistoricFactor);
                DrawingSession.FillEllipse(ell_Point, sccb_Point);
                DisposeD2DSolidColorBrush(ref sccb_Point);
            }
            else
            {
                for (int i = lstMasspoints.Count - 1; i >= 0; i--)
                {
                    Color colPoint = MasspointColor;
                    // With history fading off, every point is drawn at half the radius.
                    float fHistoricFactor = 0.5f;
                    float fRadius = maxPointRadius;
                    if (VisualizeHistoricProgress)
                    {
                        // The fade grows with list position, from 0 for the oldest to 1 for the
                        // newest. For 5 points, index 2 gives 0.5, so the radius is maxPointRadius
                        // * 0.75 * 0.5. The oldest point gets radius 0.
                        fHistoricFactor = (float)i / (float)(lstMasspoints.Count - 1);
                        // Only the newest point keeps the full radius; every older point is drawn
                        // at three quarters of it before fading.
                        if (i < lstMasspoints.Count - 1)
                            fRadius = fRadius * 0.75f;
                    }
                    SolidColorBrush sccb_Point = CreateD2DSolidColorBrush(colPoint);
                    Ellipse ell_Point = new Ellipse(ConvertPixelCoordinate(lstMasspoints[i]), fRadius * fHistoricFactor, fRadius * fHistoricFactor);
                    DrawingSession.FillEllipse(ell_Point, sccb_Point);
                    DisposeD2DSolidColorBrush(ref sccb_Point);
                }
            }
        }
        /// <summary>
        /// Render the sensor's masspoints with the given style settings.
        /// </summary>
        /// <param name="lstMasspoints">List of mapspoints that shold be rendered.</param>
        /// <param name="startIndex">Start index.</param>
        /// <param name="lineColor">Color of the lines.</param>
        /// <param name="lineThickness">Thickness of the lines.</param>
        /// <param name="maxPointRadius">Max. radius of a point.</param>
        protected virtual int DrawMasspointLine(List<Point2F> lstMasspoints, int startIndex, Color lineColor, float lineThickness, float maxPointRadius)
        {
            if (lstMasspoints.Count == 0)
                return 0;

            // A start index on the last element yields 0, the same value returned for an empty
            // list.
            if (lstMasspoints.Count - 1 == startIndex)
                return 0;

            int iNextIndex = startIndex;

            if (ConnectMasspoints && lstMasspoints.Count > 1)
            {
                int iSttIndexOffset = 1;
                Point2F startPoint = ConvertPixelCoordinate(lstMasspoints[startIndex]);
                /* Get next valid start point last some n-dummy points after the given start index */
                for (int i = startIndex; i >= 0; i--)
                {
                    startPoint = ConvertPixelCoordinate(lstMasspoints[i]);
                    if (startPoint.X >= 0.0f && startPoint.Y >= 0.0f)
                    {
                        break;
                    }
                    else
                    {
                        iSttIndexOffset++;
                    }
                }
                // The returned index is the one the loop below stopped at. If the loop does not
                // run, this start-minus-offset value is returned, which can be negative.
                iNextIndex = (startIndex - iSttIndexOffset);

                using (PathGeometry pathGeometry1 = Factory.CreatePathGeometry())
                {
                    using (GeometrySink geometrySink = pathGeometry1.Open())
                    {
                        geometrySink.BeginFigure(startPoint, FigureBegin.Filled);

                        for (int i = startIndex - iSttIndexOffset; i >= 0; i--)
                        {
                            iNextIndex = i;
                            Point2F nextPoint = ConvertPixelCoordinate(lstMasspoints[i]);
                            if (nextPoint.X < 0.0f || nextPoint.Y < 0.0f)
                            {
                                break;
                            }
                            else
                            {
                                geometrySink.AddLine(nextPoint);
                            }
                        }

                        geometrySink.EndFigure(FigureEnd.Open);
                        geometrySink.Close();
                    }
                    SolidColorBrush sccb_Line = CreateD2DSolidColorBrush(lineColor);
                    DrawingSession.DrawGeometry(pathGeometry1, sccb_Line, lineThickness);
                    DisposeD2DSolidColorBrush(ref sccb_Line);
                }
            }

            return iNextIndex;
        }
        /// <summary>
        /// Rotation angle that should be used for rendering.
        /// </summary>
        protected float m_RotationAngle;
        /// <summary>
        /// Angle that is used for rendering the data in the canvas.
        /// </summary>
        public float RotationAngle
        {
            get { return m_RotationAngle; }
            set { m_RotationAngle = value; SetDirtyAndRedraw(); NotifyPropertyChanged("RotationAngle"); }
        }
        /// <summary>
        /// Rendering the sensor image and the masspoints.
        /// </summary>
        protected override void OnRenderContent()
        {
            try
            {
                // The rotation is set before this frame's drawing, so it applies to what is drawn
                // below; a zero angle restores the identity transform.
                if (RotationAngle != 0.0f)
                {
                    // The rotation centre is the middle of the drawing surface.
                    Point2F rotPoint = new Point2F((DrawingSession.Size.Width / 2), (DrawingSession.Size.Height / 2));
                    // Matrix3x2F.Rotation takes its angle in degrees.
                    DrawingSession.Transform = Matrix3x2F.Rotation(RotationAngle, rotPoint);
                }
                else
                {
                    DrawingSession.Transform = Matrix3x2F.Identity;
                }

                //Rendering the colored Image
                uint stride = (uint)RenderSize.Width * 4;

                D2DBitmap bitmap1 = DrawingSession.CreateBitmap(RenderSize, RenderBitmapSource, stride, BitmapProperties);

                DrawingSession.DrawBitmap(bitmap1, 1.0f, BitmapInterpolationMode, new RectF(0, 0, (float)DrawingSession.Size.Width, (float)DrawingSession.Size.Height), new RectF(0, 0, (float)RenderSize.Width, (float)RenderSize.Height));
                bitmap1.Dispose();

                if (ShowMasspoints)
                    RenderMasspoints(MasspointConnectionColor, MasspointConnectionThickness, MasspointRadius);
            }
            catch (Exception)
            {
            }
        }
    }
}

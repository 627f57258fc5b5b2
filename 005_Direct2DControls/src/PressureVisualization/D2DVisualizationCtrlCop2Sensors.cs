/*
 * Draws a coordinate system and the inherited masspoint graphics as a D2DVisualizationCtrlSensor
 * that also keeps a left and a right sensor control and an offset between them. Unlike the base
 * scene, it is ready as soon as the render target matches the control size, without any image
 * bytes. Each pass clears the target and, only when ShowMasspoints is on, draws the coordinate
 * system if enabled and then the masspoints. The coordinate system is drawn once as lines and
 * ellipses, copied into a bitmap, and blitted on later passes. Every style setter and
 * UpdateContent drop that cache, so the next pass rebuilds it.
 */
namespace Direct2D.Controls.PressureVisualization {
    #region using

    using System;
    using System.Xml.Serialization;
    using System.Windows;
    using System.Windows.Media;
    using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
    using SolidColorBrush = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.SolidColorBrush;
    using VisuPress.Logging;

    #endregion using
    public class D2DVisualizationCtrlCop2Sensors : D2DVisualizationCtrlSensor {
        #region fields
        // constructor param
        private double m_LeftToRightOffset = 130;
        private D2DVisualizationCtrlSensor m_LeftSensorCtrl;
        private D2DVisualizationCtrlSensor m_RightSensorCtrl;
        /// <summary>
        /// Own storage for the render size, separate from the base class's private fields; the
        /// RenderWidth and RenderHeight overrides read and write only these.
        /// </summary>
        private int m_RenderWidth;
        private int m_RenderHeight;

        private System.Windows.Media.Color m_CoordinateAxisColor = Colors.LightGray;
        private float m_CoordinateAxisThickness = 1.0f;
        private System.Windows.Media.Color m_ScaleColor = Colors.LightGray;
        /// <summary>
        /// Defaults to 0, and RenderCoordinateSystem draws tick marks only for a thickness above 0,
        /// so ticks stay hidden until this is set.
        /// </summary>
        private float m_ScaleThickness;
        private float m_ScaleSize = 10.0f;
        private int m_ScaleDistance = 50;
        private System.Windows.Media.Color m_CirclesColor =  Colors.LightGray;
        private float m_CirclesThickness = 1.0f;
        private bool m_bShowCoordinateSystem = false;

        /// <summary>
        /// Cleared by every style setter and by UpdateContent. RenderCoordinateSystem sets it again
        /// after rebuilding CoordinateSystemCache.
        /// </summary>
        private bool IsCoordinateSystemCached = false;
        private D2DBitmap CoordinateSystemCache;

        #endregion fields

        #region constructor
        public D2DVisualizationCtrlCop2Sensors ( Direct2DControl visCanvas, D2DVisualizationCtrlSensor leftSensorCtrl, D2DVisualizationCtrlSensor rightSensorCtrl, double leftToRightOffset) : base( visCanvas) {
            // Goes through the property, so the offset is written under m_RenderLock and the scene
            // is marked dirty. The base constructor has already created that lock.
            this.LeftToRightOffset = leftToRightOffset;
            this.m_LeftSensorCtrl = leftSensorCtrl;
            this.m_RightSensorCtrl = rightSensorCtrl;

            // Transparent makes OnRender clear with Clear() instead of a color.
            this.m_BackgroundColor = System.Windows.Media.Colors.Transparent; // DEFAULT

            // sensor visualization
            this.m_MasspointColor = System.Windows.Media.Colors.Purple;                // overwritten
            this.m_MasspointConnectionColor = System.Windows.Media.Colors.Purple; // overwritten
            this.m_MasspointConnectionThickness = 2.0f;
            this.m_MasspointRadius = 2.0f;
            this.m_bShowMasspoints = false; // overwritten
            this.m_bVisualizeHistoricProgress = false; // overwritten
        }
        #endregion constructor

        #region properties
        /// <summary>
        /// Drops the base requirement for image bytes: a render target whose pixel size matches the
        /// control's truncated size is enough.
        /// </summary>
        public override Boolean IsReadyToRender {
            get {
                if( RenderTarget == null ) { return false; }
                if( ( uint )CanvasControl.ActualWidth == this.DrawingSession.PixelSize.Width && ( uint )CanvasControl.ActualHeight == this.DrawingSession.PixelSize.Height ) {
                    return true;
                }
                return false;
            }
        }
        public override int RenderWidth {
            set { m_RenderWidth = value; this.NotifyPropertyChanged( "RenderWidth" ); }
            get { return m_RenderWidth; }
        }
        public override int RenderHeight {
            set { m_RenderHeight = value; this.NotifyPropertyChanged( "RenderHeight" ); }
            get { return m_RenderHeight; }
        }

        public override SizeU RenderSize {
            get { return new SizeU() { Width = ( uint )this.RenderWidth, Height = ( uint )this.RenderHeight }; }
        }
        public double LeftToRightOffset {
            get { return m_LeftToRightOffset;}
            // Written under m_RenderLock so it cannot change during an OnRender pass. It marks the
            // scene dirty but raises no PropertyChanged.
            set { lock( this.m_RenderLock ) { m_LeftToRightOffset = value; this.IsDirty = true; } }
        }

        public Boolean ShowCoordinateSystem {
            get { return m_bShowCoordinateSystem; }
            // Does not clear the cache, so turning this off and on again reuses the last built
            // coordinate system.
            set { m_bShowCoordinateSystem = value; this.NotifyPropertyChanged("ShowCoordinateSystem"); this.IsDirty = true; }
        }

        /// <summary>
        /// The color of the coordinate axis.
        /// </summary>
        public System.Windows.Media.Color CoordinateAxisColor {
            get { return m_CoordinateAxisColor; }
            // This setter, like the other style setters below, clears IsCoordinateSystemCached so
            // the next pass redraws the lines instead of blitting the old bitmap.
            set { m_CoordinateAxisColor = value; NotifyPropertyChanged( "CoordinateAxisColor" ); this.IsCoordinateSystemCached = false; this.IsDirty = true; }
        }

        /// <summary>
        /// The thickness of the coordinate axis.
        /// </summary>
        public float CoordinateAxisThickness {
            get { return m_CoordinateAxisThickness; }
            set { m_CoordinateAxisThickness = value; NotifyPropertyChanged( "CoordinateAxisThickness" ); this.IsCoordinateSystemCached = false; this.IsDirty = true; }
        }

        /// <summary>
        /// The color of the scale.
        /// </summary>
        public System.Windows.Media.Color ScaleColor {
            get { return m_ScaleColor; }
            set { m_ScaleColor = value; NotifyPropertyChanged( "ScaleColor" ); this.IsCoordinateSystemCached = false; this.IsDirty = true; }
        }

        /// <summary>
        /// The thickness of the scale.
        /// </summary>
        public float ScaleThickness {
            get { return m_ScaleThickness; }
            set { m_ScaleThickness = value; NotifyPropertyChanged( "ScaleThickness" ); this.IsCoordinateSystemCached = false; this.IsDirty = true; }
        }

        /// <summary>
        /// The size of the scale (along the y axis).
        /// </summary>
        public float ScaleSize {
            get { return m_ScaleSize; }
            set { m_ScaleSize = value; NotifyPropertyChanged( "ScaleSize" ); this.IsCoordinateSystemCached = false; this.IsDirty = true; }
        }

        /// <summary>
        /// The distance from scale to scale.
        /// </summary>
        public int ScaleDistance {
            get { return m_ScaleDistance; }
            set { m_ScaleDistance = value; NotifyPropertyChanged( "ScaleDistance" ); this.IsCoordinateSystemCached = false; this.IsDirty = true; }
        }

        /// <summary>
        /// The color of the level circles.
        /// </summary>
        public System.Windows.Media.Color CirclesColor {
            get { return m_CirclesColor; }
            set { m_CirclesColor = value; NotifyPropertyChanged( "CirclesColor" ); this.IsCoordinateSystemCached = false; this.IsDirty = true; }
        }

        /// <summary>
        /// The thickness of the level circles.
        /// </summary>
        public float CirclesThickness {
            get { return m_CirclesThickness; }
            set { m_CirclesThickness = value; NotifyPropertyChanged( "CirclesThickness" ); this.IsCoordinateSystemCached = false; this.IsDirty = true; }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Renders level circles and scales for every axis, first x scale, then y scale.
        /// </summary>
        /// <param name="lineColorAxis">
        /// What color to use for the lines.
        /// </param>
        /// <param name="lineThicknessAxis">
        /// How thick the lines will be.
        /// </param>
        /// <param name="lineColorScale">
        /// What color to use for the scales.
        /// </param>
        /// <param name="lineThicknessScale">
        /// How thick the scales will be.
        /// </param>
        /// <param name="scaleSize">
        /// How long the scale lines will be.
        /// </param>
        /// <param name="scaleDistance">
        /// How far a scale line will be from one to another.
        /// </param>
        /// <param name="lineColorCircles">
        /// What color to use for the level circles.
        /// </param>
        /// <param name="lineThicknessCircles">
        /// How thick the level circles will be.
        /// </param>
        protected virtual void RenderCoordinateSystem ( System.Windows.Media.Color lineColorAxis, Single lineThicknessAxis, System.Windows.Media.Color lineColorScale, Single lineThicknessScale, Int32 scaleDistance, Single scaleSize, System.Windows.Media.Color lineColorCircles, Single lineThicknessCircles ) {
            // Rebuild path: draw everything as vectors, then copy the target into
            // CoordinateSystemCache. The else branch only blits that bitmap.
            if( !this.IsCoordinateSystemCached ) {
                SolidColorBrush d2dLineBrushAxis = CreateD2DSolidColorBrush( lineColorAxis );
                SolidColorBrush d2dLineBrushScale = CreateD2DSolidColorBrush( lineColorScale );
                SolidColorBrush d2dLineBrushCircles = CreateD2DSolidColorBrush( lineColorCircles );

                // Axes run through the middle of the render area in image pixels. For 400 x 300
                // the x axis lies at y 150 and the y axis at x 200, crossing at ptCenter (200,
                // 150). Points are mapped to the canvas when drawn.
                Point2F xStart = new Point2F( 0, this.RenderHeight / 2.0f );
                Point2F xEnd = new Point2F( this.RenderWidth, this.RenderHeight / 2.0f );
                Point2F yStart = new Point2F( this.RenderWidth / 2.0f, 0 );
                Point2F yEnd = new Point2F( this.RenderWidth / 2.0f, this.RenderHeight );

                // Ticks extend half of scaleSize to each side of the axis, so the default 10 spans
                // from 5 below to 5 above it.
                Single fScaleLength = scaleSize / 2.0f; // set the length of the scale line

                Point2F ptCenter = new Point2F( yStart.X, xStart.Y ); // = center

                // draw level circles
                if( lineThicknessCircles > 0 ) {
                    // isXSize is true when the width gives the smaller half-extent, and radii then
                    // use the canvas-to-render width ratio; otherwise they use the height ratio.
                    // One ratio serves both radii, so the rings stay round.
                    bool isXSize = true;
                    if( RenderHeight / 2 < RenderWidth / 2 ) isXSize = false;
                    // Integer division counts the whole rings that fit. For 400 x 300 with
                    // scaleDistance 50, min(150, 200) / 50 gives 3 rings. On a canvas 600 high,
                    // the height ratio 2 makes the radii 100, 200 and 300.
                    var maxRadius = Math.Min( RenderHeight / 2, RenderWidth / 2 ) / scaleDistance;

                    for( var radiusScale = 1; radiusScale <= maxRadius; radiusScale++ ) {
                        var scaledRenderSize = radiusScale * scaleDistance * CanvasSize.Width / RenderSize.Width;
                        if( !isXSize ) scaledRenderSize = radiusScale * scaleDistance * CanvasSize.Height / RenderSize.Height;

                        DrawingSession.DrawEllipse( new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Ellipse( ConvertPixelCoordinate( ptCenter ), scaledRenderSize, scaledRenderSize ), d2dLineBrushCircles, lineThicknessCircles );
                    }
                }

                // draw xy coordinate system
                if( lineThicknessAxis > 0 ) {
                    DrawingSession.DrawLine( ConvertPixelCoordinate( xStart ), ConvertPixelCoordinate( xEnd ), d2dLineBrushAxis, lineThicknessAxis );
                    DrawingSession.DrawLine( ConvertPixelCoordinate( yStart ), ConvertPixelCoordinate( yEnd ), d2dLineBrushAxis, lineThicknessAxis );
                }

                // draw x scale bars
                if( lineThicknessScale > 0 && scaleDistance > 0 ) {
                    // Each axis gets two loops that both start at the centre and step out by
                    // scaleDistance. For width 400 and step 50, the left loop gives 200, 150, 100,
                    // 50 and the right loop 200, 250, 300, 350, so the centre tick is drawn twice.
                    for( var xValue = ( int )ptCenter.X; xValue > 0; xValue -= scaleDistance ) {
                        var xLeftPoint = new Point2F( xValue, ( xEnd.Y ) - fScaleLength );
                        var xRightPoint = new Point2F( xValue, ( xEnd.Y ) + fScaleLength );
                        DrawingSession.DrawLine( ConvertPixelCoordinate( xLeftPoint ), ConvertPixelCoordinate( xRightPoint ), d2dLineBrushScale, lineThicknessScale );
                    }
                    for( var xValue = ( int )ptCenter.X; xValue < RenderWidth; xValue += scaleDistance ) {
                        var xLeftPoint = new Point2F( xValue, ( xEnd.Y ) - fScaleLength );
                        var xRightPoint = new Point2F( xValue, ( xEnd.Y ) + fScaleLength );
                        DrawingSession.DrawLine( ConvertPixelCoordinate( xLeftPoint ), ConvertPixelCoordinate( xRightPoint ), d2dLineBrushScale, lineThicknessScale );
                    }

                    // draw y scale bars
                    for( var yValue = ( int )ptCenter.Y; yValue > 0; yValue -= scaleDistance ) {
                        var yLeftPoint = new Point2F( ( yEnd.X ) - fScaleLength, yValue );
                        var yRightPoint = new Point2F( ( yEnd.X ) + fScaleLength, yValue );
                        DrawingSession.DrawLine( ConvertPixelCoordinate( yLeftPoint ), ConvertPixelCoordinate( yRightPoint ), d2dLineBrushScale, lineThicknessScale );
                    }
                    for( var yValue = ( int )ptCenter.Y; yValue < RenderHeight; yValue += scaleDistance ) {
                        var yLeftPoint = new Point2F( ( yEnd.X ) - fScaleLength, yValue );
                        var yRightPoint = new Point2F( ( yEnd.X ) + fScaleLength, yValue );
                        DrawingSession.DrawLine( ConvertPixelCoordinate( yLeftPoint ), ConvertPixelCoordinate( yRightPoint ), d2dLineBrushScale, lineThicknessScale );
                    }
                }

                // The brushes live only for this rebuild; blitting the cache later needs none of
                // them.
                DisposeD2DSolidColorBrush( ref d2dLineBrushAxis );
                DisposeD2DSolidColorBrush( ref d2dLineBrushScale );
                DisposeD2DSolidColorBrush( ref d2dLineBrushCircles );

                // The previous cache is released before a new one with the target's current pixel
                // size is made.
                if( CoordinateSystemCache != null ) { CoordinateSystemCache.Dispose(); }
                CoordinateSystemCache = DrawingSession.CreateBitmap( DrawingSession.PixelSize, BitmapProperties );
                // Copies the whole target as drawn so far in this pass. OnRenderContent clears
                // just before this call and draws masspoints only afterwards, so the cache holds
                // the coordinate system alone.
                CoordinateSystemCache.CopyFromRenderTarget( DrawingSession, new Point2U( 0, 0 ), new RectU( 0, 0, DrawingSession.PixelSize.Width, DrawingSession.PixelSize.Height ) );

                DrawingSession.DrawBitmap( CoordinateSystemCache, 1.0f, BitmapInterpolationMode, new RectF( 0.0f, 0.0f, DrawingSession.PixelSize.Width, DrawingSession.PixelSize.Height ), new RectF( 0.0f, 0.0f, CoordinateSystemCache.PixelSize.Width, CoordinateSystemCache.PixelSize.Height ) );
                this.IsCoordinateSystemCached = true;
            }
            else {
                // Cached path: one bitmap draw replaces all the line and ellipse calls. If the
                // target has been resized since the cache was made, the bitmap is stretched to the
                // target's pixel rectangle.
                DrawingSession.DrawBitmap( CoordinateSystemCache, 1.0f, BitmapInterpolationMode, new RectF( 0.0f, 0.0f, DrawingSession.PixelSize.Width, DrawingSession.PixelSize.Height ), new RectF( 0.0f, 0.0f, CoordinateSystemCache.PixelSize.Width, CoordinateSystemCache.PixelSize.Height ) );
            }
        }
        /// <summary>
        /// Drops the coordinate-system cache before asking for a redraw, so the next pass rebuilds
        /// it with current sizes. Errors are logged as in the base.
        /// </summary>
        public override void UpdateContent () {
            try {
                this.IsCoordinateSystemCached = false;
                SetDirtyAndRedraw();
            }
            catch( Exception ex ) {
                Logger.LogException( "Fail to render!", ex );
            }
        }
        protected override void OnRenderContent () {
            // Exceptions from any step are swallowed here without logging, so they never reach
            // OnRender's handler, and EndDraw and the redraw rate still run.
            try {
                // Clears again inside the content hook, erasing OnRender's background clear and
                // anything an OnPreRender override drew. With ShowMasspoints off, the pass ends
                // with just this clear.
                DrawingSession.Clear();
                if( ShowMasspoints ) {
                    // The coordinate system is drawn only inside the masspoint branch, so
                    // ShowCoordinateSystem has no visible effect while ShowMasspoints is false.
                    if( ShowCoordinateSystem ) {
                        this.RenderCoordinateSystem( CoordinateAxisColor, CoordinateAxisThickness, ScaleColor, ScaleThickness, ScaleDistance, ScaleSize, CirclesColor, CirclesThickness );
                    }
                    // draw masspoint-connection-line
                    this.RenderMasspoints( MasspointConnectionColor, MasspointConnectionThickness, MasspointRadius );
                } // END masspoint rendering
            }
            catch( Exception ) { }
        }
        #endregion methods
    }
}

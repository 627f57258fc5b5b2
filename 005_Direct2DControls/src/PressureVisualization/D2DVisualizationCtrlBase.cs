/*
 * Provides the abstract base for Direct2D scenes hosted in a Direct2DControl. The constructor
 * attaches the scene to the control, and OnRender draws each frame by clearing to BackgroundColor
 * and then calling the OnPreRender, OnRenderContent and OnPostRender hooks that derived classes
 * supply. Image data arrives as a raw byte array through ShowImage or RenderBitmapSource, which
 * records its size, counts updates and marks the scene dirty. ShowImage swaps that array under
 * m_RenderLock, the same lock OnRender holds while drawing. StartRender and StopRender gate only
 * the content hook, and ResetVisualization requests one pass that clears without calling any hook.
 */
namespace Direct2D.Controls.PressureVisualization {
    #region using

    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
    using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;
    using SolidColorBrush = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.SolidColorBrush;
    using Helpers;
    using VisuPress.Logging;

    #endregion using

    /// <summary>
    /// Base class that subclasses Scene.
    /// The D2DVisualizationCtrlBase is a class to use for adding functionality to the Direct2DControl.
    /// Please see the remarks for more explanation on how to implement that.
    /// <remarks>
    /// Uses interface INotifyPropertyChanged.
    /// <para>
    /// Requires:
    /// <code>
    /// protected abstract void OnRenderContent ();
    /// </code>
    /// </para>
    /// </remarks>
    /// </summary>
    public abstract class D2DVisualizationCtrlBase : Scene, INotifyPropertyChanged {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name when it is omitted,
        /// though the setters here pass it explicitly. The null-conditional invoke makes the call a
        /// no-op when nobody has subscribed.
        /// </summary>
        protected void NotifyPropertyChanged ([ CallerMemberName ] String propertyName = null) {
            this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
        #endregion INotifyPropertyChanged

        /// <summary>
        /// Keeps data changes out of a frame being drawn. OnRender holds it for the whole
        /// BeginDraw/EndDraw pass, ShowImage holds it while replacing the byte array, and derived
        /// setters such as LeftToRightOffset take it too.
        /// </summary>
        protected object m_RenderLock = new object();
        private Direct2DControl m_CanvasControl;
        protected System.Windows.Media.Color m_BackgroundColor = System.Windows.Media.Colors.White;
        private DWriteFactory m_WriteFactory;
        /// <summary>
        /// Set by StartRender and cleared by StopRender. OnRender calls OnRenderContent only while
        /// it is true, but still clears the background and runs the pre and post hooks.
        /// </summary>
        private bool m_Rendering;
        /// <summary>
        /// One-shot flag set by ResetVisualization: the next OnRender only clears, skips all three
        /// hooks, and then resets it to false.
        /// </summary>
        protected bool DoClearOnly = false;
        /// <summary>
        /// Raw pixel bytes of the image to show, sized by m_ImageArrayWidth and m_ImageArrayHeight.
        /// The base IsReadyToRender refuses to draw while it is null or empty.
        /// </summary>
        private byte[] m_RenderBitmapSource = null;
        private int m_ImageArrayWidth = 0;
        private int m_ImageArrayHeight = 0;
        private BitmapProperties m_BitmapProperties;
        private BitmapInterpolationMode m_BitmapInterpolationMode = BitmapInterpolationMode.Linear;
        private int m_RenderCounter = 0;
        /// <summary>
        /// m_RateRendering is fed on each image update and m_RateRedrawing on each completed
        /// OnRender pass, so they measure data arrival and drawing separately.
        /// </summary>
        private CalculateFPS m_RateRendering = new CalculateFPS();
        private CalculateFPS m_RateRedrawing = new CalculateFPS();
        #region Properties
        protected Direct2DControl CanvasControl {
            get { return m_CanvasControl; }
        }
        protected RenderTarget DrawingSession {
            get { return this.RenderTarget; }
        }
        protected DWriteFactory TextFactory {
            get { return m_WriteFactory; }
        }
        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="D2DVisualizationCtrlBase"/> class.
        /// </summary>
        public D2DVisualizationCtrlBase (Direct2DControl visCanvas) {
            this.m_WriteFactory = DWriteFactory.CreateFactory();
            m_CanvasControl = visCanvas;
            // Registers the scene before DrawingSession is read below. DrawingSession returns
            // RenderTarget, which must be non-null at this point for PixelFormat to be read.
            m_CanvasControl.Scene = this;
            m_BitmapProperties.DpiX = ( float )ImageUtil.DefaultDPI;
            m_BitmapProperties.DpiY = ( float )ImageUtil.DefaultDPI;
            m_BitmapProperties.PixelFormat = DrawingSession.PixelFormat;
            // Tells WPF to scale the hosting control's output with nearest neighbour sampling, so
            // pixels stay blocky instead of blended when stretched.
            System.Windows.Media.RenderOptions.SetBitmapScalingMode( CanvasControl, BitmapScalingMode.NearestNeighbor );
        }
        #region Destructor
        ~D2DVisualizationCtrlBase () { }
        protected override void OnUnexpectedFreeRessources () {
            // StartRender re-enables content drawing and also sets IsDirty, so content comes back
            // even if rendering had been stopped before the resources were lost.
            this.StartRender(); // force fully redraw
        }
        #endregion Destructor
        protected override void OnCreateResources () {
            // Failures while creating resources are logged and swallowed rather than passed to the
            // caller.
            try {
                base.OnCreateResources();
            }
            catch( Exception ex ) {
                Logger.LogException( "OnCreateResources() failed!",ex );
            }
        }
        protected override void OnFreeResources () {
            // Same log-and-continue handling as OnCreateResources.
            try {
                base.OnFreeResources();
            }
            catch( Exception ex ) {
                Logger.LogException( "OnFreeResources() failed!", ex );
            }
        }
        protected override void Dispose ( bool disposing ) {
            // The DirectWrite factory is released only on explicit disposal, not on the finalizer
            // path; base.Dispose runs in both cases.
            if( disposing && this.m_WriteFactory != null ) {
                this.m_WriteFactory.Dispose();
            }
            base.Dispose( disposing );
        }
        #region Methods
        /// <summary>
        /// Redraw request for outside callers, with errors from SetDirtyAndRedraw logged instead of
        /// thrown. The two-sensor view overrides it to drop its cached drawing first.
        /// </summary>
        public virtual void UpdateContent () {
            try {
                SetDirtyAndRedraw();
            }
            catch( Exception ex ) {
                Logger.LogException( "Fail to render!", ex );
            }
        }

        /// <summary>
        /// The brush is created from the current RenderTarget and belongs to the caller, who
        /// releases it with DisposeD2DSolidColorBrush.
        /// </summary>
        protected SolidColorBrush CreateD2DSolidColorBrush ( System.Windows.Media.Color color ) {
            return this.RenderTarget.CreateSolidColorBrush( FromColor( color ) );
        }
        /// <summary>
        /// Takes the brush by reference so the caller's variable is set to null; a second call on
        /// the same variable does nothing.
        /// </summary>
        protected void DisposeD2DSolidColorBrush ( ref SolidColorBrush d2dBrush ) {
            if( d2dBrush != null ) {
                d2dBrush.Dispose(); d2dBrush = null;
            }
        }

        /// <summary>
        /// The int size is handed to DirectWrite as a float. The caller owns the returned format
        /// and frees it with DisposeD2DTextFormat.
        /// </summary>
        protected TextFormat CreateD2DTextFormat ( String fontFamilyName,int fontSize ) {
            TextFormat textFormat = this.m_WriteFactory.CreateTextFormat( fontFamilyName, ( float )fontSize );
            return textFormat;
        }
        protected void DisposeD2DTextFormat ( ref TextFormat textFormat ) {
            if( textFormat != null ) {
                textFormat.Dispose(); textFormat = null;
            }
        }

        /// <summary>
        /// Maps each 0–255 channel to 0–1, for example R 255 becomes 1.0 and 128 about 0.502. The
        /// WPF alpha channel is not passed on.
        /// </summary>
        protected static ColorF FromColor ( System.Windows.Media.Color col ) { return new ColorF( ( float )col.R / 255.0f, ( float )col.G / 255.0f, ( float )col.B / 255.0f ); }
        /// <summary>
        /// Reverse of FromColor: each 0–1 channel is multiplied by 255 and truncated, so 0.5 gives
        /// 127. FromRgb makes the result fully opaque.
        /// </summary>
        protected static System.Windows.Media.Color ToColor ( ColorF d2dCol ) { return System.Windows.Media.Color.FromRgb( ( byte )( d2dCol.Red * 255.0f ), ( byte )( d2dCol.Green * 255.0f ), ( byte )( d2dCol.Blue * 255.0f ) ); }
        #endregion Methods
        #region Properties
        public System.Windows.Media.Color BackgroundColor {
            get { return m_BackgroundColor; }
            // Transparent is treated specially by OnRender, which then calls Clear() without a
            // color instead of clearing to this value.
            set { m_BackgroundColor = value; this.NotifyPropertyChanged("BackgroundColor"); this.IsDirty = true; }
        }
        public bool IsRendering {
            get { return this.m_Rendering; }
        }

        public virtual bool IsReadyToRender {
            get {
                if( RenderTarget == null ) { return false; }
                // The control's WPF size is cast to uint, so 300.7 compares as 300. Drawing waits
                // until the target's pixel size matches the control and a non-empty image has been
                // supplied.
                if( ( uint )CanvasControl.ActualWidth == this.DrawingSession.PixelSize.Width && ( uint )CanvasControl.ActualHeight == this.DrawingSession.PixelSize.Height && RenderBitmapSource != null ) {
                    return (RenderBitmapSource.Length>0);
                }
                return false;
            }
        }

        /// <summary>
        /// Always returns true. Besides enabling OnRenderContent, it marks the scene dirty.
        /// </summary>
        public bool StartRender () {
            m_Rendering = true;
            this.IsDirty = true;
            return m_Rendering;
        }
        /// <summary>
        /// Always returns false. It does not mark the scene dirty, so the last drawn frame stays
        /// until another pass happens.
        /// </summary>
        public bool StopRender () {
            m_Rendering = false; return m_Rendering;
        }

        public void ResetVisualization (System.Windows.Media.Color resetColor) {
            this.DoClearOnly = true;
            this.IsDirty = true;
        }
        /// <summary>
        /// OnPreRender. Override or implement in derived class, to do required things before 'OnRenderContent'.
        /// <remarks>
        /// OnPreRender is called after the background has been cleared and before OnRenderContent().
        /// </remarks>
        /// </summary>
        protected virtual void OnPreRender () {}
        /// <summary>
        /// OnPostRender. Override or implement in derived class, to do required things after 'OnRenderContent'.
        /// <remarks>
        /// OnPostRender is called after OnRenderContent()!
        /// </remarks>
        /// </summary>
        protected virtual void OnPostRender () {}
        /// <summary>
        /// OnRenderContent. Override or implement in derived class.
        /// <remarks>
        /// Called from OnRender while rendering is started, when the scene is dirty.
        /// </remarks>
        /// </summary>
        protected abstract void OnRenderContent ();
        public byte[] RenderBitmapSource {
            get { return m_RenderBitmapSource; }
            // Each assignment updates RenderRate, increments RenderCounter and marks the scene
            // dirty. The array reference is stored as is, so later changes by the caller are seen
            // by the next draw.
            set { m_RenderBitmapSource = value; this.RenderRate.Calculate(); ++this.RenderCounter; this.IsDirty = true; }
        }
        public virtual int RenderWidth {
            get { return m_ImageArrayWidth; }
            set { m_ImageArrayWidth = value; this.NotifyPropertyChanged( "RenderWidth" ); }
        }
        public virtual int RenderHeight {
            get { return m_ImageArrayHeight; }
            set { m_ImageArrayHeight = value; this.NotifyPropertyChanged( "RenderHeight" ); }
        }
        public virtual SizeU RenderSize {
            get { return new SizeU() { Width = ( uint )this.RenderWidth, Height = ( uint )this.RenderHeight }; }
        }
        public virtual SizeF CanvasSize {
            get { return new SizeF() { Width = ( float )CanvasControl.ActualWidth, Height = ( float )CanvasControl.ActualHeight }; }
        }
        public virtual SizeF DrawingSessionSize {
            get { return this.DrawingSession.Size; }
        }
        /// <summary>
        /// Scales a point from image pixel space to canvas space per axis. With RenderWidth 100 and
        /// a canvas 400 wide, x 25 becomes 100.
        /// </summary>
        public Point2F ConvertPixelCoordinate ( Point2F ptIn ) {
            float fX = ptIn.X * this.CanvasSize.Width / ( float )this.RenderSize.Width;
            float fY = ptIn.Y * this.CanvasSize.Height / ( float )this.RenderSize.Height;
            return new Point2F( fX, fY );
        }
        public BitmapProperties BitmapProperties {
            get { return m_BitmapProperties; }
            set { m_BitmapProperties = value; this.NotifyPropertyChanged("BitmapProperties"); }
        }
        public BitmapInterpolationMode BitmapInterpolationMode {
            get { return m_BitmapInterpolationMode; }
            set { m_BitmapInterpolationMode = value; this.NotifyPropertyChanged( "BitmapInterpolationMode" ); }
        }
        /// <summary>
        /// Width and height are published first and outside the lock. Only the conversion and array
        /// swap run under m_RenderLock, so OnRender sees either the old array or the new one.
        /// </summary>
        public void ShowImage (BitmapSource imageSource) {
            this.RenderWidth = imageSource.PixelWidth;
            this.RenderHeight = imageSource.PixelHeight;
            lock ( this.m_RenderLock ) {
                this.RenderBitmapSource = new WriteableBitmap( imageSource ).ToByteArray();
            }
        }

        public int RenderCounter {
            get { return m_RenderCounter; }
            set { m_RenderCounter = value; }
        }
        public CalculateFPS RenderRate {
            get { return this.m_RateRendering; }
        }
        public CalculateFPS RedrawRate {
            get { return this.m_RateRedrawing; }
        }
        #endregion Properties

        /// <summary>
        /// Draws one frame under the render lock. Pre/post hooks always run unless this is a
        /// clear-only pass. Content is drawn only while rendering is started. Any exception is
        /// logged.
        /// </summary>
        protected override void OnRender () {
            try {
                // Returning here skips BeginDraw, so nothing is drawn and RedrawRate is not
                // updated.
                if( !IsReadyToRender ) { return; }
                lock ( this.m_RenderLock ) {
                    this.DrawingSession.BeginDraw();
                    try {
                    // Geometry is antialiased per primitive, while text is drawn aliased.
                    this.DrawingSession.AntiAliasMode = AntiAliasMode.PerPrimitive;
                    this.DrawingSession.TextAntiAliasMode = TextAntiAliasMode.Aliased;
                    if( this.BackgroundColor == System.Windows.Media.Colors.Transparent ) {
                        this.DrawingSession.Clear();
                    }
                    else {
                        this.DrawingSession.Clear( FromColor( BackgroundColor ) );
                    }
                    // The pre and post hooks run even while rendering is stopped; only
                    // OnRenderContent depends on IsRendering.
                    if( !this.DoClearOnly ) {
                        this.OnPreRender();
                        if( this.IsRendering ) {
                            this.OnRenderContent();
                        }
                        this.OnPostRender();
                    }
                    if( DoClearOnly ) {
                        DoClearOnly = false;
                    }
                    }
                    finally {
                        // EndDraw sits in finally so every BeginDraw is paired even when a hook
                        // throws. Such an exception then skips the rate update and is logged
                        // below.
                        this.DrawingSession.EndDraw();
                    }
                    // Only passes that complete without an exception are counted in the redraw rate.
                    this.RedrawRate.Calculate();
                }
            }
            catch( Exception ex ) {
                Logger.LogException( "OnRender() failed!", ex );
            }
        }
        /// <summary>
        /// Euclidean distance computed in double, so (0,0) to (3,4) gives 5.
        /// </summary>
        protected double CalcDistance ( Point2F point1, Point2F point2 ) {
            double fXDist = ( double )point2.X - ( double )point1.X;
            double fYDist = ( double )point2.Y - ( double )point1.Y;
            return Math.Sqrt( fXDist * fXDist + fYDist * fYDist );
        }
    }
}

// Stand-in for the Direct2D render targets and bitmaps of Microsoft.WindowsAPICodePack.DirectX.Direct2D1
// (RenderTarget, BitmapRenderTarget, D2DBitmap). Sizes and settings are kept; drawing calls draw nothing.
using System;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;

namespace Microsoft.WindowsAPICodePack.DirectX.Direct2D1
{
    /// <summary>
    /// Drawing surface of a given pixel size. All drawing calls are accepted and discarded.
    /// </summary>
    public class RenderTarget : IDisposable
    {
        private readonly SizeU m_PixelSize;

        internal RenderTarget(SizeU pixelSize)
        {
            m_PixelSize = pixelSize;
        }

        #region Properties
        /// <summary>Size in pixels.</summary>
        public SizeU PixelSize
        {
            get { return m_PixelSize; }
        }

        /// <summary>Size in device-independent pixels (96 DPI, so equal to the pixel size).</summary>
        public SizeF Size
        {
            get { return new SizeF(m_PixelSize.Width, m_PixelSize.Height); }
        }

        public PixelFormat PixelFormat { get; private set; }
        public Matrix3x2F Transform { get; set; }
        public AntiAliasMode AntiAliasMode { get; set; }
        public TextAntiAliasMode TextAntiAliasMode { get; set; }
        #endregion Properties

        #region Frame
        /// <summary>
        /// Frame calls do nothing in this stub, unlike Direct2D, which begins, ends and clears a
        /// frame with them.
        /// </summary>
        public void BeginDraw() { }
        public void EndDraw() { }
        public void Clear() { }
        public void Clear(ColorF clearColor) { }
        #endregion Frame

        #region Drawing
        /// <summary>
        /// Drawing calls have empty bodies in this stub; Direct2D draws onto the target.
        /// </summary>
        public void DrawLine(Point2F point0, Point2F point1, SolidColorBrush brush, float strokeWidth) { }
        public void DrawText(string text, TextFormat textFormat, RectF layoutRect, SolidColorBrush defaultForegroundBrush, DrawTextOptions options) { }
        public void DrawGeometry(PathGeometry geometry, SolidColorBrush brush, float strokeWidth) { }
        public void DrawBitmap(D2DBitmap bitmap, float opacity, BitmapInterpolationMode interpolationMode, RectF destinationRectangle) { }
        public void DrawBitmap(D2DBitmap bitmap, float opacity, BitmapInterpolationMode interpolationMode, RectF destinationRectangle, RectF sourceRectangle) { }
        public void DrawRectangle(RectF rect, SolidColorBrush brush, float strokeWidth) { }
        public void DrawEllipse(Ellipse ellipse, SolidColorBrush brush, float strokeWidth) { }
        public void FillRectangle(RectF rect, SolidColorBrush brush) { }
        public void FillEllipse(Ellipse ellipse, SolidColorBrush brush) { }
        public void FillRoundedRectangle(RoundedRect roundedRect, SolidColorBrush brush) { }
        #endregion Drawing

        #region Resources
        public SolidColorBrush CreateSolidColorBrush(ColorF color)
        {
            // The colour is ignored here; a Direct2D brush paints that colour.
            return new SolidColorBrush();
        }

        public D2DBitmap CreateBitmap(SizeU size, BitmapProperties bitmapProperties)
        {
            return new D2DBitmap(size);
        }

        public D2DBitmap CreateBitmap(SizeU size, byte[] srcData, uint pitch, BitmapProperties bitmapProperties)
        {
            // srcData and pitch are ignored here; Direct2D fills the new bitmap with those pixels.
            return new D2DBitmap(size);
        }

        public BitmapRenderTarget CreateCompatibleRenderTarget(CompatibleRenderTargetOptions options, SizeF size)
        {
            return new BitmapRenderTarget(new SizeU((uint)size.Width, (uint)size.Height));
        }
        #endregion Resources

        public void Dispose() { }
    }

    /// <summary>
    /// Render target that draws into a bitmap of its own size.
    /// </summary>
    public class BitmapRenderTarget : RenderTarget
    {
        private readonly D2DBitmap m_Bitmap;

        internal BitmapRenderTarget(SizeU pixelSize)
            : base(pixelSize)
        {
            m_Bitmap = new D2DBitmap(pixelSize);
        }

        public D2DBitmap Bitmap
        {
            get { return m_Bitmap; }
        }
    }

    /// <summary>
    /// Bitmap living on a render target; only its pixel size is kept.
    /// </summary>
    public class D2DBitmap : IDisposable
    {
        private readonly SizeU m_PixelSize;

        internal D2DBitmap(SizeU pixelSize)
        {
            m_PixelSize = pixelSize;
        }

        public SizeU PixelSize
        {
            get { return m_PixelSize; }
        }

        /// <summary>
        /// Copies nothing in this stub; Direct2D copies srcRect of the render target into this
        /// bitmap at destPoint.
        /// </summary>
        public void CopyFromRenderTarget(RenderTarget renderTarget, Point2U destPoint, RectU srcRect) { }

        public void Dispose() { }
    }
}

// Stand-in for the Direct2D factory and device resources of Microsoft.WindowsAPICodePack.DirectX.Direct2D1
// (D2DFactory, SolidColorBrush, PathGeometry, GeometrySink). Figures are accepted and discarded.
using System;

namespace Microsoft.WindowsAPICodePack.DirectX.Direct2D1
{
    /// <summary>
    /// Factory for device-independent resources such as geometries.
    /// </summary>
    public class D2DFactory
    {
        internal D2DFactory() { }

        public PathGeometry CreatePathGeometry()
        {
            return new PathGeometry();
        }
    }

    /// <summary>
    /// Brush of one colour.
    /// </summary>
    public class SolidColorBrush : IDisposable
    {
        private float m_Opacity = 1f;

        internal SolidColorBrush() { }

        public float Opacity
        {
            get { return m_Opacity; }
            set { m_Opacity = value; }
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Geometry built from figures written through a <see cref="GeometrySink"/>.
    /// </summary>
    public class PathGeometry : IDisposable
    {
        internal PathGeometry() { }

        public GeometrySink Open()
        {
            return new GeometrySink();
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Writer for the figures of a <see cref="PathGeometry"/>.
    /// </summary>
    public class GeometrySink : IDisposable
    {
        internal GeometrySink() { }

        public void BeginFigure(Point2F startPoint, FigureBegin figureBegin) { }
        public void AddLine(Point2F point) { }
        public void EndFigure(FigureEnd figureEnd) { }
        public void Close() { }
        public void Dispose() { }
    }
}

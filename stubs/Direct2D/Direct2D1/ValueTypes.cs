// Stand-in for the Direct2D value types of Microsoft.WindowsAPICodePack.DirectX.Direct2D1
// (points, sizes, rectangles, colours, matrix, bitmap properties). They only hold their values.
using System;

namespace Microsoft.WindowsAPICodePack.DirectX.Direct2D1
{
    #region Points and sizes
    /// <summary>Point with float coordinates.</summary>
    public struct Point2F
    {
        public Point2F(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }

        public static bool operator ==(Point2F a, Point2F b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2F a, Point2F b) => !(a == b);
        public override bool Equals(object obj) => obj is Point2F p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() << 1);
    }

    /// <summary>Point with unsigned integer coordinates (pixels).</summary>
    public struct Point2U
    {
        public Point2U(uint x, uint y)
        {
            X = x;
            Y = y;
        }

        public uint X { get; set; }
        public uint Y { get; set; }
    }

    /// <summary>Size in float units (device-independent pixels).</summary>
    public struct SizeF
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }
        public float Height { get; set; }
    }

    /// <summary>Size in whole pixels.</summary>
    public struct SizeU
    {
        public SizeU(uint width, uint height)
        {
            Width = width;
            Height = height;
        }

        public uint Width { get; set; }
        public uint Height { get; set; }
    }
    #endregion Points and sizes

    #region Rectangles and shapes
    /// <summary>Rectangle given by its four edges, in float units.</summary>
    public struct RectF
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }

    /// <summary>Rectangle given by its four edges, in whole pixels.</summary>
    public struct RectU
    {
        public RectU(uint left, uint top, uint right, uint bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public uint Left { get; set; }
        public uint Top { get; set; }
        public uint Right { get; set; }
        public uint Bottom { get; set; }
    }

    /// <summary>Rectangle with rounded corners.</summary>
    public struct RoundedRect
    {
        public RoundedRect(RectF rect, float radiusX, float radiusY)
        {
            Rect = rect;
            RadiusX = radiusX;
            RadiusY = radiusY;
        }

        public RectF Rect { get; set; }
        public float RadiusX { get; set; }
        public float RadiusY { get; set; }
    }

    /// <summary>Ellipse given by its centre and radii.</summary>
    public struct Ellipse
    {
        public Ellipse(Point2F point, float radiusX, float radiusY)
        {
            Point = point;
            RadiusX = radiusX;
            RadiusY = radiusY;
        }

        public Point2F Point { get; set; }
        public float RadiusX { get; set; }
        public float RadiusY { get; set; }
    }
    #endregion Rectangles and shapes

    #region Colour, matrix, bitmap properties
    /// <summary>Opaque colour with float channels from 0 to 1.</summary>
    public struct ColorF
    {
        public ColorF(float red, float green, float blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }
    }

    /// <summary>3x2 affine transform matrix.</summary>
    public struct Matrix3x2F
    {
        public float M11 { get; set; }
        public float M12 { get; set; }
        public float M21 { get; set; }
        public float M22 { get; set; }
        public float M31 { get; set; }
        public float M32 { get; set; }

        /// <summary>The transform that leaves every point in place.</summary>
        public static Matrix3x2F Identity
        {
            get { return new Matrix3x2F() { M11 = 1, M22 = 1 }; }
        }

        /// <summary>
        /// Rotation by <paramref name="angle"/> degrees (clockwise on screen) around <paramref name="center"/>.
        /// </summary>
        public static Matrix3x2F Rotation(float angle, Point2F center)
        {
            double rad = angle * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad);
            float sin = (float)Math.Sin(rad);
            return new Matrix3x2F()
            {
                M11 = cos,
                M12 = sin,
                M21 = -sin,
                M22 = cos,
                M31 = center.X - (center.X * cos) + (center.Y * sin),
                M32 = center.Y - (center.X * sin) - (center.Y * cos)
            };
        }
    }

    /// <summary>Pixel format of a render target or bitmap. The stand-in has only one format.</summary>
    public struct PixelFormat
    {
    }

    /// <summary>Resolution and pixel format of a bitmap.</summary>
    public struct BitmapProperties
    {
        public PixelFormat PixelFormat { get; set; }
        public float DpiX { get; set; }
        public float DpiY { get; set; }
    }
    #endregion Colour, matrix, bitmap properties
}

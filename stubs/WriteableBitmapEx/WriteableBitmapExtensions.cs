// Stand-in for the WriteableBitmapEx library (System.Windows.Media.Imaging.WriteableBitmapExtensions):
// GetPixel, Clear and Blit with BlendMode.Mask for 32-bit BGRA bitmaps (Bgra32, Pbgra32, Bgr32).
// Pixels are read with CopyPixels and written with WritePixels. Included as source by the parts that
// call it (ToByteArray is in WriteableBitmapExtensions.ToByteArray.cs), so the class is internal.
using System;

namespace System.Windows.Media.Imaging
{
    internal static partial class WriteableBitmapExtensions
    {
        #region BlendMode
        /// <summary>
        /// How Blit combines the source with the destination.
        /// </summary>
        public enum BlendMode
        {
            /// <summary>
            /// The destination keeps its pixels, weighted by the alpha of the source
            /// (transparent source pixels clear the destination, opaque ones keep it).
            /// </summary>
            Mask,
        }
        #endregion

        #region Helpers
        private static void Check32Bpp(BitmapSource bmp)
        {
            if (bmp.Format.BitsPerPixel != 32)
            {
                throw new NotSupportedException("Only 32 bit BGRA pixel formats are supported, not " + bmp.Format + ".");
            }
        }

        private static bool IsPremultiplied(BitmapSource bmp)
        {
            return bmp.Format == PixelFormats.Pbgra32;
        }

        private static byte[] ReadPixels(BitmapSource bmp)
        {
            Check32Bpp(bmp);
            byte[] pixels = new byte[bmp.PixelWidth * bmp.PixelHeight * 4];
            bmp.CopyPixels(pixels, bmp.PixelWidth * 4, 0);
            return pixels;
        }

        private static void WritePixels(WriteableBitmap bmp, byte[] pixels)
        {
            bmp.WritePixels(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight), pixels, bmp.PixelWidth * 4, 0);
        }
        #endregion

        #region Extensions
        /// <summary>
        /// Colour of the pixel at x/y (not premultiplied).
        /// </summary>
        public static Color GetPixel(this WriteableBitmap bmp, int x, int y)
        {
            Check32Bpp(bmp);
            byte[] px = new byte[4];
            bmp.CopyPixels(new Int32Rect(x, y, 1, 1), px, 4, 0);

            byte a = bmp.Format == PixelFormats.Bgr32 ? (byte)255 : px[3];
            byte r = px[2];
            byte g = px[1];
            byte b = px[0];
            if (IsPremultiplied(bmp) && a != 0 && a != 255)
            {
                r = (byte)Math.Min(255, r * 255 / a);
                g = (byte)Math.Min(255, g * 255 / a);
                b = (byte)Math.Min(255, b * 255 / a);
            }
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Fills the whole bitmap with one colour.
        /// </summary>
        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            Check32Bpp(bmp);
            byte a = color.A;
            byte r = color.R;
            byte g = color.G;
            byte b = color.B;
            if (IsPremultiplied(bmp))
            {
                r = (byte)(r * a / 255);
                g = (byte)(g * a / 255);
                b = (byte)(b * a / 255);
            }

            byte[] pixels = new byte[bmp.PixelWidth * bmp.PixelHeight * 4];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = b;
                pixels[i + 1] = g;
                pixels[i + 2] = r;
                pixels[i + 3] = a;
            }
            WritePixels(bmp, pixels);
        }

        /// <summary>
        /// Copies sourceRect of source onto the bitmap with its top left corner at destPosition,
        /// combined by blendMode; color tints the source (white leaves it unchanged). Parts outside
        /// either bitmap are skipped.
        /// </summary>
        public static void Blit(this WriteableBitmap bmp, Point destPosition, WriteableBitmap source, Rect sourceRect, Color color, BlendMode blendMode)
        {
            byte[] dest = ReadPixels(bmp);
            byte[] src = ReadPixels(source);
            int destWidth = bmp.PixelWidth;
            int destHeight = bmp.PixelHeight;
            int srcWidth = source.PixelWidth;
            int srcHeight = source.PixelHeight;

            int dx0 = (int)destPosition.X;
            int dy0 = (int)destPosition.Y;
            int sx0 = (int)sourceRect.X;
            int sy0 = (int)sourceRect.Y;
            int w = (int)sourceRect.Width;
            int h = (int)sourceRect.Height;

            for (int y = 0; y < h; y++)
            {
                int sy = sy0 + y;
                int dy = dy0 + y;
                if (sy < 0 || sy >= srcHeight || dy < 0 || dy >= destHeight)
                {
                    continue;
                }
                for (int x = 0; x < w; x++)
                {
                    int sx = sx0 + x;
                    int dx = dx0 + x;
                    if (sx < 0 || sx >= srcWidth || dx < 0 || dx >= destWidth)
                    {
                        continue;
                    }

                    int srcAlpha = source.Format == PixelFormats.Bgr32 ? 255 : src[(sy * srcWidth + sx) * 4 + 3];
                    srcAlpha = srcAlpha * color.A / 255;

                    int di = (dy * destWidth + dx) * 4;
                    if (blendMode == BlendMode.Mask)
                    {
                        for (int c = 0; c < 4; c++)
                        {
                            dest[di + c] = (byte)(dest[di + c] * srcAlpha / 255);
                        }
                    }
                }
            }
            WritePixels(bmp, dest);
        }
        #endregion
    }
}

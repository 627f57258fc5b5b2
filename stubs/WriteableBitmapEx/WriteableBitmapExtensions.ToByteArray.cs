// Stand-in for WriteableBitmapEx (WriteableBitmapExtensions.ToByteArray), which is not served.
// Included as source by the parts that call it, so the class is internal to each of them.
namespace System.Windows.Media.Imaging
{
    internal static partial class WriteableBitmapExtensions
    {
        /// <summary>
        /// Copies the pixels of the bitmap into a new array, row by row without padding.
        /// </summary>
        public static byte[] ToByteArray(this WriteableBitmap bmp)
        {
            int stride = bmp.PixelWidth * ((bmp.Format.BitsPerPixel + 7) / 8);
            byte[] pixels = new byte[stride * bmp.PixelHeight];
            bmp.CopyPixels(pixels, stride, 0);
            return pixels;
        }
    }
}

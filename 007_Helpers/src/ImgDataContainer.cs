/*
 * Stores a bitmap in a data-contract-serializable form. The constructor keeps the pixel bytes
 * produced by ImageUtil together with the pixel size and DPI, and AsBitmapSource rebuilds a
 * BitmapSource from those same five values.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;

namespace Helpers
{
    [DataContract]
    public class ImgDataContainer
    {
        [DataMember]
        public int Width { get; set; } = 0;
        [DataMember]
        public int Height { get; set; } = 0;
        [DataMember]
        public double DpiX { get; set; } = 96;
        [DataMember]
        public double DpiY { get; set; } = 96;

        public ImgDataContainer(BitmapSource bmpSrc)
        {
            this.ImageBytes = ImageUtil.ImageToBytes(bmpSrc);
            Width = bmpSrc.PixelWidth;
            Height = bmpSrc.PixelHeight;
            DpiX = bmpSrc.DpiX;
            DpiY = bmpSrc.DpiY;
        }

        public BitmapSource AsBitmapSource()
        {
            // The pixel format is always ImageUtil.DefaultPixelformat, because the format of the
            // bitmap given to the constructor is not stored.
            return ImageUtil.BytesToImage(ImageBytes, Width, Height, ImageUtil.DefaultPixelformat, DpiX, DpiY);
        }
        [DataMember]
        public Byte[] ImageBytes { get; set; }
    }
}

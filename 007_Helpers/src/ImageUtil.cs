/*
 * Converts WPF bitmaps between pixel buffers, encoded images, pack and file URIs and data-URI
 * Base64 strings, and edits them by compositing, drawing text, recolouring and scaling. Rendering
 * methods build a DrawingVisual and rasterise it into a RenderTargetBitmap in the Pbgra32 default
 * format. Pixel methods copy a BitmapSource into a byte array, loop over it and rebuild a bitmap
 * through BytesToImage. ConvertToBgra32 normalises inputs so that the 4-byte BGRA loops see one
 * known layout. GetBase64FromImage is the shared encoder behind the Base64 helpers and picks its
 * codec by container-format GUID. No state is kept between calls.
 */
using System;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using VisuPress.Logging;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Reflection;

using System.IO;

namespace Helpers
{
    public static class ImageUtil
    {
        /// <summary>
        /// Used as the DPI of rendered outputs such as AddCenteredTextToImage; at 96 DPI one
        /// device-independent unit equals one pixel.
        /// </summary>
        public static double DefaultDPI { get { return 96; } }
        /// <summary>
        /// Pbgra32 (premultiplied BGRA) is the pixel format RenderTargetBitmap supports, so every
        /// render target here uses it.
        /// </summary>
        public static PixelFormat DefaultPixelformat { get { return Pbgra32; } }

        public static PixelFormat Rgb24 { get { return PixelFormats.Rgb24; } }
        public static PixelFormat Pbgra32 { get { return PixelFormats.Pbgra32; } }
        public static PixelFormat Bgra32 { get { return PixelFormats.Bgra32; } }
        public static PixelFormat Bgr32 { get { return PixelFormats.Bgr32; } }
        public static PixelFormat Bgr24 { get { return PixelFormats.Bgr24; } }

        /// <summary>
        /// Each read creates a throwaway encoder just to read its container-format GUID;
        /// GetBase64FromImage and GetBase64SourceFromImageResource compare against these values to
        /// pick an encoder.
        /// </summary>
        public static Guid BmpEncoderId => new BmpBitmapEncoder().CodecInfo.ContainerFormat;
        public static Guid JpegEncoderId => new JpegBitmapEncoder().CodecInfo.ContainerFormat;
        public static Guid PngEncoderId => new PngBitmapEncoder().CodecInfo.ContainerFormat;

        /// <summary>
        /// Flattens transparency by painting a solid background rectangle and then the bitmap over
        /// it, so partly transparent pixels blend toward background. Null input yields null.
        /// </summary>
        public static BitmapSource AlphaToColor(BitmapSource inputBitmap, Color background)
        {
            if (inputBitmap != null)
            {
                DrawingVisual drawingVisual = new DrawingVisual();
                Rect myRect = new Rect(0, 0, inputBitmap.Width, inputBitmap.Height);
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    // The background must be drawn first, because a DrawingContext paints in call
                    // order and later drawings cover earlier ones.
                    drawingContext.DrawRectangle(new SolidColorBrush(background), null, myRect);
                    drawingContext.DrawImage(inputBitmap, myRect);
                }
                // The target size is in pixels. Together with the source DPI, it maps the
                // DIP-sized rectangle onto the same pixel grid.
                RenderTargetBitmap bmp = new RenderTargetBitmap(inputBitmap.PixelWidth, inputBitmap.PixelHeight, (inputBitmap as BitmapSource).DpiX, (inputBitmap as BitmapSource).DpiY, DefaultPixelformat);
                bmp.Render(drawingVisual);
                return bmp;
            }
            return null;
        }
        /// <summary>
        /// Returns the raw pixel rows of bitmap in its own format, without a row gap, or null for
        /// null input.
        /// </summary>
        public static byte[] ImageToBytes(BitmapSource bitmap)
        {
            int width;
            int height;
            byte[] imageBytes;

            if (bitmap == null) return null;
            width = bitmap.PixelWidth;
            height = bitmap.PixelHeight;
            imageBytes = new byte[height * (width * ((DefaultPixelformat.BitsPerPixel + 7) / 8))];
            try
            {
                // Bytes are rounded up per pixel, not per row: Bgr24 at width 10 gives 10 * 3 = 30
                // bytes, and a 1 bpp image gets 1 byte per pixel, a stride wider than the packed
                // row, which CopyPixels accepts.
                int strideLocal = width * ((bitmap.Format.BitsPerPixel + 7) / 8);

                imageBytes = new byte[height * strideLocal];
                bitmap.CopyPixels(imageBytes, strideLocal, 0);
                return imageBytes;
            }
            catch (Exception ex)
            {
                // After logging, the method returns a zero-filled buffer rather than null.
                Logger.LogException("ImageToBytes(...) failed!", ex);
            }
            return imageBytes;
        }
        /// <summary>
        /// Loads an image from an absolute file path. OnLoad decodes the whole file during EndInit
        /// so the file is not held open afterwards, and IgnoreImageCache makes a repeated path read
        /// the current file content instead of a cached image.
        /// </summary>
        public static ImageSource GetImageSourceFromLocalFile(string strFilename)
        {
            try
            {
                var oImg = new BitmapImage();
                oImg.BeginInit();
                oImg.CacheOption = BitmapCacheOption.OnLoad;
                oImg.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                // A relative path throws UriFormatException here; it is logged and null is
                // returned.
                oImg.UriSource = new Uri(strFilename, UriKind.Absolute);
                oImg.EndInit();
                return oImg;
            }
            catch (Exception ex)
            {
                Logger.LogException("GetImageSourceFromLocalFile(...) failed!", ex);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<ImageSource> GetImageSourceFromResourceAsync(string strResourceFilename, string assemblyName = null)
        {
            try
            {
                // Without an explicit name, the assembly name comes from the application resource
                // keyed "AssemblyName". A missing or non-string resource returns null, unlike the
                // exception path, which returns an empty BitmapImage.
                if (assemblyName == null)
                {
                    var resObj = Application.Current.TryFindResource("AssemblyName");
                    if (resObj == null) { return null; }
                    if (resObj.GetType() != typeof(string)) { return null; }
                    assemblyName = (string)resObj;
                }

                string resourceFolder = "Resources/";
                // A name that already holds a slash is taken as a path relative to the assembly
                // root; a bare file name is looked up under Resources/.
                if (strResourceFilename.Contains("/"))
                {
                    resourceFolder = "";
                }

                // Spaces are escaped as %20 so the pack URI parses; no other characters are
                // escaped.
                if (assemblyName.Contains(" "))
                {
                    assemblyName = assemblyName.Replace(" ", "%20");
                }

                if (resourceFolder.Contains(" "))
                {
                    resourceFolder = resourceFolder.Replace(" ", "%20");

                }

                if (strResourceFilename.Contains(" "))
                {
                    strResourceFilename = strResourceFilename.Replace(" ", "%20");
                }

                string resourceFilepath = $"pack://application:,,,/{assemblyName};component/{resourceFolder}{strResourceFilename}";
                return new BitmapImage(new Uri(resourceFilepath, UriKind.Absolute));
            }
            catch (Exception ex)
            {
                // This is the method's only await, so the successful path returns an already
                // completed task.
                await Logger.LogExceptionAsync("GetImageSourceFromResourceAsync(...) failed!", ex);
            }
            return new BitmapImage();
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame so Assembly.GetCallingAssembly
        /// reports the assembly that called it; if it were inlined, the caller's caller could be
        /// reported instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImageSource GetImageSourceFromResource(string strResourceFilename, string assemblyName = null)
        {
            if (assemblyName == null)
            {
                assemblyName = Assembly.GetCallingAssembly().GetName().Name;
            }

            // Builds the URI the same way as GetImageSourceFromResourceAsync, but without a try,
            // so lookup or URI errors propagate to the caller.
            string resourceFolder = "Resources/";
            if (strResourceFilename.Contains("/"))
            {
                resourceFolder = "";
            }

            if (assemblyName.Contains(" "))
            {
                assemblyName = assemblyName.Replace(" ", "%20");
            }

            if (resourceFolder.Contains(" "))
            {
                resourceFolder = resourceFolder.Replace(" ", "%20");

            }

            if (strResourceFilename.Contains(" "))
            {
                strResourceFilename = strResourceFilename.Replace(" ", "%20");
            }

            string resourceFilepath = $"pack://application:,,,/{assemblyName};component/{resourceFolder}{strResourceFilename}";
            return new BitmapImage(new Uri(resourceFilepath, UriKind.Absolute));
        } 

        /// <summary>
        /// A stride of 0 means tightly packed rows. Bits are rounded up to bytes for the whole row:
        /// 10 pixels at 1 bpp gives (10 + 7) / 8 = 2 bytes. The palette parameter is passed on
        /// to BitmapSource.Create.
        /// </summary>
        public static BitmapSource BytesToImage(
            byte[] imageDataArray,
            int width,
            int height,
            PixelFormat pixelFormat,
            double dpiX = 96,
            double dpiY = 96,
            int stride = 0,
            BitmapPalette palette = null
        )
        {
            if (stride == 0)
            {
                // Example: width 100 in Bgr24 gives (100 * 24 + 7) / 8 = 300 bytes per row.
                stride = (width * pixelFormat.BitsPerPixel + 7) / 8;
            }
            return BitmapSource.Create(width, height, dpiX, dpiY, pixelFormat, palette, imageDataArray, stride);
        }

        /// <summary>
        /// BytesToImage with the default pixel format (Pbgra32) and 96 DPI.
        /// </summary>
        public static BitmapSource BytesToImage(byte[] imageDataArray, int width, int height)
        {
            return BytesToImage(imageDataArray, width, height, DefaultPixelformat);
        }

        /// <summary>
        /// Like BytesToImage, but the bitmap is created on a thread-pool thread and built with a
        /// null palette.
        /// </summary>
        public static async Task<BitmapSource> BytesToImageAsync(
            byte[] imageDataArray,
            int width,
            int height,
            PixelFormat pixelFormat,
            double dpiX = 96,
            double dpiY = 96,
            int stride = 0,
            BitmapPalette palette = null
        )
        {
            if (stride == 0)
            {
                stride = (width * pixelFormat.BitsPerPixel + 7) / 8;
            }
            var result = await Task.Run(() =>
            {
                var bitmap = BitmapSource.Create(width, height, dpiX, dpiY, pixelFormat, null, imageDataArray, stride);
                // Freezing lets the thread that awaits the result use the bitmap; an unfrozen one
                // stays bound to the worker thread that created it.
                bitmap.Freeze();
                return bitmap;
            });
            return result;
        }

        /// <summary>
        /// Decodes bare Base64 image data. A "data:...;base64," header like the one
        /// GetBase64FromImage writes is not stripped and makes FromBase64String throw, which is
        /// logged and yields null; null and empty input also give null.
        /// </summary>
        public static BitmapImage Base64StringToBitmap(string base64String)
        {
            if (base64String is null || base64String == "") { return null; }
            try
            {
                BitmapImage bmpImage = new BitmapImage();
                byte[] binaryData = System.Convert.FromBase64String(base64String);
                using (MemoryStream ms = new MemoryStream(binaryData))
                {
                    bmpImage.BeginInit();
                    bmpImage.StreamSource = ms;
                    // OnLoad decodes the stream during EndInit, which is why the MemoryStream can
                    // be disposed at the end of the using block; Freeze lets other threads use the
                    // result.
                    bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                    bmpImage.EndInit();
                    bmpImage.Freeze();
                }
                return bmpImage;
            }
            catch (Exception ex)
            {
                Logger.LogException("Base64StringToBitmap(...) failed!", ex);
            }
            return null;
        }

        /// <summary>
        /// Picks the encoder from the file extension (.jpg or .jpeg, .png, .bmp, in any letter
        /// case) and returns null for any other extension or for a null or empty name. It then
        /// loads the resource through GetImageSourceFromResourceAsync and re-encodes it into a data
        /// URI string.
        /// </summary>
        public static async Task<string> GetBase64SourceFromImageResource(string strResourceFilename, string assemblyName)
        {
            if (strResourceFilename is null || strResourceFilename == "") { return null; }
            Guid bitmapEncoderGUID = Guid.Empty;

            if (".jpg" == Path.GetExtension(strResourceFilename).ToLower() ||
               ".jpeg" == Path.GetExtension(strResourceFilename).ToLower())
            {
                bitmapEncoderGUID = ImageUtil.JpegEncoderId;
            }
            else if (".png" == Path.GetExtension(strResourceFilename).ToLower())
            {
                bitmapEncoderGUID = ImageUtil.PngEncoderId;
            }

            else if (".bmp" == Path.GetExtension(strResourceFilename).ToLower())
            {
                bitmapEncoderGUID = ImageUtil.BmpEncoderId;
            }
            else { return null; }

            return ImageUtil.GetBase64FromImage((BitmapSource)await ImageUtil.GetImageSourceFromResourceAsync(strResourceFilename, assemblyName), bitmapEncoderGUID, 1);
        }

        /// <summary>
        /// Reads the file's bytes as they are, without decoding, and prefixes a data URI header
        /// chosen by extension. Any other extension gets no header, only the Base64 text. A null
        /// path returns an empty string, while a missing file lets File.ReadAllBytes throw.
        /// </summary>
        public static string GetBase64FromInstalledImage(string strImageFilepath)
        {
            if (strImageFilepath is null) { return ""; }
            byte[] imageByteArray = System.IO.File.ReadAllBytes(strImageFilepath);
            string base64String = "";
            if (".jpg" == Path.GetExtension(strImageFilepath).ToLower() ||
               ".jpeg" == Path.GetExtension(strImageFilepath).ToLower())
            {
                base64String = "data:image/jpg;base64,";
            }
            else if (".png" == Path.GetExtension(strImageFilepath).ToLower())
            {
                base64String = "data:image/png;base64,";
            }
            else if (".bmp" == Path.GetExtension(strImageFilepath).ToLower())
            {
                base64String = "data:image/bmp;base64,";
            }
            base64String += System.Convert.ToBase64String(imageByteArray);

            return base64String;
        }
        /// <summary>
        /// Encodes the bitmap as a single frame with the encoder whose container GUID matches
        /// bitmapEncoderGUID. It returns a data URI, that is "data:image/png;base64," or the jpg or
        /// bmp header followed by the encoded bytes. An unknown GUID returns an empty string before
        /// any encoding.
        /// </summary>
        public static string GetBase64FromImage(BitmapSource bitmapImage, Guid bitmapEncoderGUID, double imgQuality = 1)
        {
            string base64String = "";
            BitmapEncoder encoder = null;

            if (ImageUtil.JpegEncoderId.Equals(bitmapEncoderGUID))
            {
                encoder = new JpegBitmapEncoder();
                base64String = "data:image/jpg;base64,";
            }
            else if (ImageUtil.PngEncoderId.Equals(bitmapEncoderGUID))
            {
                encoder = new PngBitmapEncoder();
                base64String = "data:image/png;base64,";

            }
            else if (ImageUtil.BmpEncoderId.Equals(bitmapEncoderGUID))
            {
                encoder = new BmpBitmapEncoder();
                base64String = "data:image/bmp;base64,";
            }
            else
            {
                return "";
            }

            byte[] imageByteArray = null;

            using (var memoryStream = new System.IO.MemoryStream())
            {
                // BitmapFrame.Create wraps the source with no thumbnail, metadata or color
                // contexts, which is the frame form encoder.Frames takes.
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage,null,null,null));
                encoder.Save(memoryStream);
                memoryStream.Position = 0;
                imageByteArray = memoryStream.ToArray();
            }


            base64String += System.Convert.ToBase64String(imageByteArray);
            return base64String;
        }

        /// <summary>
        /// Renders a UI element's visual content to a bitmap and returns it as a data URI through
        /// GetBase64FromImage.
        /// </summary>
        public static string GetBase64ImageFromGridContent(UIElement grid, Guid bitmapEncoderGUID, double imgQuality = 1)
        {
            Rect size = VisualTreeHelper.GetDescendantBounds(grid);

            int scaling = 1;

            // Width and height add the bounds' offset, so the bitmap spans from the element origin
            // to the far edge of its content: bounds at X = 10 with Width = 100 give 110 pixels.
            // Rounding is away from zero, so 110.5 becomes 111.
            double widthValidated = (size.Width + size.X) * scaling;
            double heightValidated = (size.Height + size.Y) * scaling;


            // 6 * 16 = 96 DPI, so one DIP maps to one pixel.
            RenderTargetBitmap bmp = new RenderTargetBitmap(
                 (int)Math.Round(widthValidated, MidpointRounding.AwayFromZero),
                 (int)Math.Round(heightValidated, MidpointRounding.AwayFromZero),
                 6 * 16,
                 6 * 16,
                 ImageUtil.DefaultPixelformat);
            DrawingVisual dv = new DrawingVisual();

            using (DrawingContext dc = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(grid);
                // The brush paints the element into a rectangle at the origin sized like its
                // content bounds.
                dc.DrawRectangle(vb, null, new Rect(new Point(), size.Size));
            }
            bmp.Render(dv);
            // Freezing hands the encoder an unchangeable copy of the rendered bitmap.
            return GetBase64FromImage(bmp.GetAsFrozen() as BitmapSource, bitmapEncoderGUID, imgQuality);
        }

        /// <summary>
        /// Draws text onto a copy of the bitmap, centred and then shifted by the offsets, and
        /// returns a new 96 DPI Pbgra32 bitmap. A null bitmap or null text returns the input
        /// unchanged, and a null typeface defaults to Verdana.
        /// </summary>
        public static BitmapSource AddCenteredTextToImage(BitmapSource inputBitmap, string text,
            double xCenteredOffset, double yCenteredOffset,
            double emSize, Color textColor, Typeface typeFace = null)
        {
            if (inputBitmap == null) { return inputBitmap; }
            if (text == null) { return inputBitmap; }

            if (typeFace == null) typeFace = new Typeface("Verdana");
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(inputBitmap, new Rect(0, 0, inputBitmap.PixelWidth, inputBitmap.PixelHeight));

                // PixelsPerDip comes from the DPI of a new TextBlock, which is created here only
                // to query display scaling for the text layout.
                FormattedText formattedText = new FormattedText(
                    text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeFace,
                    emSize,
                    new SolidColorBrush(textColor),
                    VisualTreeHelper.GetDpi(new System.Windows.Controls.TextBlock()).PixelsPerDip);
                formattedText.TextAlignment = System.Windows.TextAlignment.Left;
                double txtWidth = formattedText.Width / 2;
                // Centring uses the pixel size, which matches the 96 DPI canvas.
                double bmpWidth = inputBitmap.PixelWidth / 2.0;


                double txtHeigt = formattedText.Height / 2;
                double bmpHeigt = inputBitmap.PixelHeight / 2.0;


                // Example: a 200 x 100 bitmap with 60 x 20 text and no offsets puts the text's
                // top-left corner at (100 - 30, 50 - 10) = (70, 40).
                Point p = new Point(bmpWidth - txtWidth + xCenteredOffset, bmpHeigt - txtHeigt + yCenteredOffset);
                drawingContext.DrawText(formattedText, p);
            }

            RenderTargetBitmap bmp = new RenderTargetBitmap(inputBitmap.PixelWidth, inputBitmap.PixelHeight, DefaultDPI, DefaultDPI, DefaultPixelformat);
            bmp.Render(drawingVisual);
            return bmp;
        }
        /// <summary>
        /// Every pixel that is not fully transparent gets newColor's RGB scaled by its own alpha, which it keeps.
        /// colorToChange is used only for the early return when it equals newColor. The loop
        /// assumes 4 bytes per pixel, and the output is labelled as Pbgra32.
        /// </summary>
        public static BitmapSource ChangeColorInTransparentImage(BitmapSource inputBitmap, Color colorToChange, Color newColor)
        {
            if (inputBitmap == null) { return inputBitmap; }
            if (colorToChange == newColor) { return inputBitmap; }
            int width = inputBitmap.PixelWidth;
            int height = inputBitmap.PixelHeight;
            int strideLocal = width * ((inputBitmap.Format.BitsPerPixel + 7) / 8);
            byte[] pixels = new byte[height * strideLocal];
            inputBitmap.CopyPixels(pixels, strideLocal, 0);
            for (int x = 0; x < pixels.Length / 4; x++)
            {
                var cB = pixels[x * 4];
                var cG = pixels[x * 4 + 1];
                var cR = pixels[x * 4 + 2];
                var cA = pixels[x * 4 + 3];

                if (cA != 0)
                {
                    // Channels are stored premultiplied: newColor R = 255 at alpha 128 gives 255 *
                    // 128 / 255 = 128.
                    cR = (byte)(newColor.R * cA / 255);
                    cG = (byte)(newColor.G * cA / 255);
                    cB = (byte)(newColor.B * cA / 255);

                    pixels[x * 4] = cB;
                    pixels[x * 4 + 1] = cG;
                    pixels[x * 4 + 2] = cR;
                    pixels[x * 4 + 3] = cA;
                }
            }

            // Reuses the source stride and DPI, so the output keeps the source's size and
            // resolution.
            BitmapSource outputBitmap = BytesToImage(pixels, inputBitmap.PixelWidth, inputBitmap.PixelHeight, ImageUtil.DefaultPixelformat, inputBitmap.DpiX, inputBitmap.DpiY, strideLocal);
            return outputBitmap;
        }


        /// <summary>
        /// Replaces only pixels whose B, G, R and A all match colorToChange exactly, and writes all
        /// four channels of newColor. The pixels are read and written as straight-alpha Bgra32.
        /// </summary>
        public static BitmapSource ChangeColorInImage(BitmapSource inputBitmap, Color colorToChange, Color newColor)
        {
            if (inputBitmap == null) { return inputBitmap; }
            if (colorToChange == newColor) { return inputBitmap; }
            // Converting to Bgra32 first makes the 4-byte loop valid for any input format and
            // keeps the comparison in straight, not premultiplied, alpha.
            inputBitmap = ConvertToBgra32(inputBitmap);
            int width = inputBitmap.PixelWidth;
            int height = inputBitmap.PixelHeight;
            int strideLocal = width * ((inputBitmap.Format.BitsPerPixel + 7) / 8);
            byte[] pixels = new byte[height * strideLocal];
            inputBitmap.CopyPixels(pixels, strideLocal, 0);
            for (int x = 0; x < pixels.Length / 4; x++)
            {
                var cB = pixels[x * 4];
                var cG = pixels[x * 4 + 1];
                var cR = pixels[x * 4 + 2];
                var cA = pixels[x * 4 + 3];
                // Example: with colorToChange set to opaque white, a pixel of B 255, G 255, R 255,
                // A 254 does not match and stays as it is.
                if (cR == colorToChange.R &&
                    cG == colorToChange.G &&
                    cB == colorToChange.B &&
                    cA == colorToChange.A)
                {
                    cR = newColor.R;
                    cG = newColor.G;
                    cB = newColor.B;
                    cA = newColor.A;
                    pixels[x * 4] = cB;
                    pixels[x * 4 + 1] = cG;
                    pixels[x * 4 + 2] = cR;
                    pixels[x * 4 + 3] = cA;
                }
            }

            BitmapSource outputBitmap = BytesToImage(pixels, inputBitmap.PixelWidth, inputBitmap.PixelHeight, ImageUtil.Bgra32, inputBitmap.DpiX, inputBitmap.DpiY, strideLocal);
            return outputBitmap;
        }

        /// <summary>
        /// Copies the bitmap's pixels into a new System.Drawing bitmap laid out as 32 bpp
        /// premultiplied ARGB. The bytes are copied as they are, with no format conversion, so the
        /// source's own byte layout lands in that buffer. The caller owns the returned Bitmap and
        /// disposes it.
        /// </summary>
        public static System.Drawing.Bitmap GetBitmap(BitmapSource source)
        {
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(
              source.PixelWidth,
              source.PixelHeight,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(
              new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size),
              System.Drawing.Imaging.ImageLockMode.WriteOnly,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the whole source. The buffer size and stride are taken from
            // the locked GDI+ buffer, and UnlockBits must follow before the Bitmap is used.
            source.CopyPixels(
              Int32Rect.Empty,
              data.Scan0,
              data.Height * data.Stride,
              data.Stride);
            bmp.UnlockBits(data);
            return bmp;
        }

        /// <summary>
        /// Alpha-composites sourceBitmap onto a straight-alpha BGRA32 byte buffer at (destinationX,
        /// destinationY) and clips it to the buffer, changing the buffer in place. Invalid buffer
        /// arguments throw, while a null source does nothing.
        /// </summary>
        public static void BlendBitmapBgraOntoBuffer(
            byte[] destinationPixels,
            int destinationWidth,
            int destinationHeight,
            BitmapSource sourceBitmap,
            int destinationX,
            int destinationY)
        {
            if (destinationPixels == null)
                throw new ArgumentNullException(nameof(destinationPixels));

            if (destinationWidth <= 0)
                throw new ArgumentOutOfRangeException(nameof(destinationWidth));

            if (destinationHeight <= 0)
                throw new ArgumentOutOfRangeException(nameof(destinationHeight));

            // The buffer must hold at least width * height * 4 bytes with no row gap; a longer
            // buffer is allowed and its tail is not touched.
            int expectedLength = destinationWidth * destinationHeight * 4;
            if (destinationPixels.Length < expectedLength)
            {
                throw new ArgumentException(
                    "Der Zielpuffer ist kleiner als die angegebene BGRA32-Bitmapgröße.",
                    nameof(destinationPixels));
            }

            if (sourceBitmap == null)
                return;

            BitmapSource bgra32Source = ConvertToBgra32(sourceBitmap);

            int sourceWidth = bgra32Source.PixelWidth;
            int sourceHeight = bgra32Source.PixelHeight;
            int sourceStride = sourceWidth * 4;

            byte[] sourcePixels = new byte[sourceStride * sourceHeight];
            bgra32Source.CopyPixels(sourcePixels, sourceStride, 0);

            // Clipping example: destinationX = -3, sourceWidth = 10 and destinationWidth = 5 give
            // startX = 3 and endX = min(10, 8) = 8, so source columns 3 to 7 land on destination
            // columns 0 to 4.
            int startX = Math.Max(0, -destinationX);
            int startY = Math.Max(0, -destinationY);
            int endX = Math.Min(sourceWidth, destinationWidth - destinationX);
            int endY = Math.Min(sourceHeight, destinationHeight - destinationY);

            // A source placed wholly outside the buffer yields an empty range and returns.
            if (startX >= endX || startY >= endY)
                return;

            for (int sy = startY; sy < endY; sy++)
            {
                int dy = destinationY + sy;

                for (int sx = startX; sx < endX; sx++)
                {
                    int dx = destinationX + sx;

                    int sourceIndex = (sy * sourceWidth + sx) * 4;
                    int sa = sourcePixels[sourceIndex + 3];

                    if (sa == 0)
                        continue;

                    int destIndex = (dy * destinationWidth + dx) * 4;

                    // Fully opaque pixels are copied directly, skipping the blend arithmetic.
                    if (sa == 255)
                    {
                        destinationPixels[destIndex + 0] = sourcePixels[sourceIndex + 0];
                        destinationPixels[destIndex + 1] = sourcePixels[sourceIndex + 1];
                        destinationPixels[destIndex + 2] = sourcePixels[sourceIndex + 2];
                        destinationPixels[destIndex + 3] = 255;
                        continue;
                    }

                    // Straight-alpha over blend per channel: source B 200 at alpha 128 over
                    // destination B 100 gives (200 * 128 + 100 * 127) / 255 = 150. The destination
                    // alpha is not read and is set to 255, so the result counts as opaque.
                    int invertedAlpha = 255 - sa;

                    destinationPixels[destIndex + 0] =
                        (byte)((sourcePixels[sourceIndex + 0] * sa +
                                destinationPixels[destIndex + 0] * invertedAlpha) / 255);

                    destinationPixels[destIndex + 1] =
                        (byte)((sourcePixels[sourceIndex + 1] * sa +
                                destinationPixels[destIndex + 1] * invertedAlpha) / 255);

                    destinationPixels[destIndex + 2] =
                        (byte)((sourcePixels[sourceIndex + 2] * sa +
                                destinationPixels[destIndex + 2] * invertedAlpha) / 255);

                    destinationPixels[destIndex + 3] = 255;
                }
            }
        }

        /// <summary>
        /// Only the converted result is frozen; a Bgra32 input is returned as the same object,
        /// frozen or not.
        /// </summary>
        public static BitmapSource ConvertToBgra32(BitmapSource source)
        {
            if (source == null)
                return null;

            if (source.Format == PixelFormats.Bgra32)
                return source;

            FormatConvertedBitmap bgraSource = new FormatConvertedBitmap(
                source,
                PixelFormats.Bgra32,
                null,
                0);

            bgraSource.Freeze();
            return bgraSource;
        }

        /// <summary>
        /// Returns a BGRA32 copy of any bitmap with stride width * 4, or null for null input; this
        /// is the layout the Upscale, Downsample and Blend methods expect.
        /// </summary>
        public static byte[] CopyPixelsBgra32(BitmapSource source)
        {
            if (source == null)
                return null;

            BitmapSource bgra32Source = ConvertToBgra32(source);

            int stride = bgra32Source.PixelWidth * 4;
            byte[] pixels = new byte[stride * bgra32Source.PixelHeight];

            bgra32Source.CopyPixels(pixels, stride, 0);

            return pixels;
        }

        /// <summary>
        /// Nearest-neighbour upscale of a BGRA buffer with no row gap: each source pixel becomes a
        /// scale x scale block, so a 2 x 1 image at scale 3 becomes 6 x 3. A scale of 0 yields an
        /// empty array.
        /// </summary>
        public static byte[] UpscaleBgraNearest(
            byte[] sourcePixels,
            int sourceWidth,
            int sourceHeight,
            int scale)
        {
            int targetWidth = sourceWidth * scale;
            int targetHeight = sourceHeight * scale;

            byte[] targetPixels = new byte[targetWidth * targetHeight * 4];

            for (int y = 0; y < sourceHeight; y++)
            {
                for (int x = 0; x < sourceWidth; x++)
                {
                    int sourceIndex = (y * sourceWidth + x) * 4;

                    int baseTargetX = x * scale;
                    int baseTargetY = y * scale;

                    for (int py = 0; py < scale; py++)
                    {
                        for (int px = 0; px < scale; px++)
                        {
                            int targetX = baseTargetX + px;
                            int targetY = baseTargetY + py;

                            int targetIndex =
                                (targetY * targetWidth + targetX) * 4;

                            targetPixels[targetIndex + 0] = sourcePixels[sourceIndex + 0];
                            targetPixels[targetIndex + 1] = sourcePixels[sourceIndex + 1];
                            targetPixels[targetIndex + 2] = sourcePixels[sourceIndex + 2];
                            targetPixels[targetIndex + 3] = sourcePixels[sourceIndex + 3];
                        }
                    }
                }
            }

            return targetPixels;
        }

        /// <summary>
        /// Box-filter downscale: each target pixel is the truncated average of a scale x scale
        /// source block, for all four channels alike. Sizes are divided with truncation, so width 5
        /// at scale 2 gives 2 and the last source column is ignored; scale 0 throws
        /// DivideByZeroException.
        /// </summary>
        public static byte[] DownsampleBgra(
            byte[] sourcePixels,
            int sourceWidth,
            int sourceHeight,
            int scale)
        {
            int targetWidth = sourceWidth / scale;
            int targetHeight = sourceHeight / scale;

            byte[] targetPixels = new byte[targetWidth * targetHeight * 4];

            int pixelsPerBlock = scale * scale;

            for (int targetY = 0; targetY < targetHeight; targetY++)
            {
                int baseSourceY = targetY * scale;

                for (int targetX = 0; targetX < targetWidth; targetX++)
                {
                    int baseSourceX = targetX * scale;

                    int sumB = 0;
                    int sumG = 0;
                    int sumR = 0;
                    int sumA = 0;

                    for (int py = 0; py < scale; py++)
                    {
                        for (int px = 0; px < scale; px++)
                        {
                            int sourceIndex =
                                ((baseSourceY + py) * sourceWidth +
                                 (baseSourceX + px)) * 4;

                            sumB += sourcePixels[sourceIndex + 0];
                            sumG += sourcePixels[sourceIndex + 1];
                            sumR += sourcePixels[sourceIndex + 2];
                            sumA += sourcePixels[sourceIndex + 3];
                        }
                    }

                    int targetIndex =
                        (targetY * targetWidth + targetX) * 4;

                    // Example with scale 2: B values 10, 20, 30 and 41 sum to 101, and 101 / 4 =
                    // 25.
                    targetPixels[targetIndex + 0] = (byte)(sumB / pixelsPerBlock);
                    targetPixels[targetIndex + 1] = (byte)(sumG / pixelsPerBlock);
                    targetPixels[targetIndex + 2] = (byte)(sumR / pixelsPerBlock);
                    targetPixels[targetIndex + 3] = (byte)(sumA / pixelsPerBlock);
                }
            }

            return targetPixels;
        }
    }
}

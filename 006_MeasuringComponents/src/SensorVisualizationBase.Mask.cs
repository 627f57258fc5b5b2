/*
 * Builds the sensor's mask and border images and keeps the active mask matrix in step with an
 * optional scale-and-offset shape transformation. SetTransformedMaskMatrix renders the base mask
 * as a transparent shape and scales and shifts it with ReturnBorderBitmapSource_DynSize. It then
 * reads back which pixels stayed transparent into CurrentMaskMatrix, derives a scaled surface
 * area, and zeroes the multiplier of sensor cells that fell outside. ResetShapeTransformation and
 * UnsetTransformedMaskMatrix return to MaskMatrix. Zone and border images are cached in
 * m_zoneImagesCache and m_borderImageCache, which the mask-changing methods here set to null
 * (along with MaskAsImage) so ReturnBorderBitmapSource rebuilds them on its next call.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using VisuPress.Logging;
using System.Windows.Interop;
using Helpers;
using static Helpers.ImageUtil;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Newtonsoft.Json;
using System.Windows.Media.Effects;
using System.Linq;
using MatrixSensor = MeasuringComponents.Pressure.MatrixSensor;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
#nullable enable

namespace MeasuringComponents
{
    public partial class SensorVisualizationBase : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// display the sensorcell positions on the BorderImage
        /// </summary>
        public bool ShowCellPositions
        {
            get 
            {
                return m_bShowCellPositions; 
            }
            set
            {
                m_bShowCellPositions = value;
                // Only when initialised is the cached border image dropped and BorderImage
                // rebuilt, so the new flag shows at once; before that the flag is just stored and
                // used by the first build. Zone images stay cached because they are always drawn
                // without cell positions.
                if (IsInitialized)
                {
                    m_borderImageCache = null;
                    BorderImage.Value = ReturnBorderBitmapSource(m_BorderColor, m_BorderImageEffect, ZoneDraw.SelectedOnly) as BitmapSource;
                }
                NotifyPropertyChanged("ShowCellPositions");
            }
        }

        #region MaskAsImage
        /// <summary>
        /// Base mask picture built by ReturnBorderBitmapSource_DynSize: mask pixels are
        /// transparent, everything else is opaque white. Setting it to null makes that method
        /// rebuild it from GeneralMaskPixels on its next call.
        /// </summary>
        public BitmapSource? MaskAsImage
        {
            get
            {
                return m_MaskAsImage;
            }
            set
            {
                m_MaskAsImage = value;
                NotifyPropertyChanged("MaskAsImage");
            }
        }
        #endregion
        #endregion

        #region METHODS

        /// <summary>
        /// Returns the pixelcolor in dependence of the current RotationAngle
        /// When the image is mirrored, the colors will fail!
        /// </summary>
        /// <param name="pixels"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public Color GetPixelColorWithRotation(byte[] pixels, int x, int y)
        {
            // Coordinates outside XDim by YDim give a fully transparent colour instead of an
            // exception.
            if ((x < 0) || (y < 0) || (x >= XDim) || (y >= YDim)) return Color.FromArgb(0, 0, 0, 0);

            var newX = x;
            var newY = y;

            // C# % keeps the sign of the left operand, so -90 reaches the 270 branch while -180 or
            // -270 reach the throw. Each branch maps the requested pixel back to its place in the
            // unrotated buffer; at 90 with XDim 10, (2,3) reads from (3,7).
            var dblAngle = RotationAngle % 360;
            if (dblAngle == 0) { newX = x; newY = y; }
            else if (dblAngle == 90) { newX = y; newY = (int)XDim - 1 - x; }
            else if (dblAngle == 180) { newX = (int)XDim - 1 - x; newY = (int)YDim - 1 - y; }
            else if (dblAngle == 270 || dblAngle == -90) { newX = (int)YDim - 1 - y; newY = x; }
            else throw new ArgumentException("Only 90°-Steps allowed!");


            // The buffer is row-major with XDim pixels per row and 4 bytes per pixel, so (3,7)
            // with XDim 10 gives offset (7*10+3)*4 = 292. The check returns transparent for any
            // offset whose four bytes would not fit in the buffer.
            var offSet = (int)(newY * XDim + newX) * 4;
            if ((offSet + 3) > (pixels.Length - 1) || offSet < 0)
            {
                Logger.LogError("GetPixelColorWithRotation(...) failed! Try to get pixelcolor from out of bound!");
                return Color.FromArgb(0, 0, 0, 0);
            }
            // Bytes are stored B, G, R, A and are reordered here for Color.FromArgb.
            var b = pixels[offSet];
            var g = pixels[offSet+1];
            var r = pixels[offSet+2];
            var alpha = pixels[offSet + 3];

            return Color.FromArgb(alpha, r, g, b);
        }

        /// <summary>
        /// Corrects the position of a visualization pixel according the settings of XAxisMirrored and / or YAxisMirrored
        /// </summary>
        /// <param name="bMirrorX"></param>
        /// <param name="bMirrorY"></param>
        /// <param name="orgPixel"></param>
        public Point2F CorrectPixelOrientation(bool bMirrorX, bool bMirrorY, Point2F orgPixel)
        {
            // Works on a new point, and each axis flips independently; with XDim 64, mirroring X
            // turns 10 into 53.
            Point2F result = new Point2F(orgPixel.X, orgPixel.Y);

            if (bMirrorX)
            {
                result.X = (XDim - 1u) - orgPixel.X;
            }
            if (bMirrorY)
            {
                result.Y = (YDim - 1u) - orgPixel.Y;
            }

            return result;
        }

        #region MaskMatrixScaleTransform
        /// <summary>
        /// Scale and derived area of the active shape transformation. ReturnBorderBitmapSource
        /// treats null like the default (no scaling), while ReturnBorderBitmapSourceForCsvExport
        /// reads its ScaleTransform directly and so needs it set.
        /// </summary>
        public MatrixSensor.ScaleTransformValues? MaskMatrixScaleTransform
        {
            get
            {
                return m_MaskMatrixScaleTransform;
            }
            protected set
            {
                m_MaskMatrixScaleTransform = value;
            }
        }
        #endregion
        /// <summary>
        /// Restores the untransformed state: default transform values, a multiplier of 1 for all
        /// NDim cells, then the original mask and images via UnsetTransformedMaskMatrix.
        /// </summary>
        public async Task<bool> ResetShapeTransformation()
        {
            MaskMatrixScaleTransform = new MatrixSensor.ScaleTransformValues();
            // NDim sets the length here, whereas SetTransformedMaskMatrix keeps whatever length
            // the array already has.
            SensorCellMultiplierMask = ArrayHelper.CreateAndInitArray<float>((int)NDim, 1);
            return await UnsetTransformedMaskMatrix();
        }

        /// <summary>
        /// Switches back to MaskMatrix and rebuilds BorderImage without a scale transform, with
        /// opaque white outside and transparent inside. Unlike ResetShapeTransformation, it leaves
        /// MaskMatrixScaleTransform and SensorCellMultiplierMask as they are. Failures are logged
        /// and swallowed, so the result is true in every case.
        /// </summary>
        public async Task<bool> UnsetTransformedMaskMatrix()
        {
            try
            {
                // CurrentMaskMatrix now refers to the MaskMatrix array itself;
                // SetTransformedMaskMatrix later assigns a new array rather than writing into this
                // one.
                CurrentMaskMatrix = MaskMatrix;
                MaskAsImage        = null;

                m_zoneImagesCache = null;
                m_borderImageCache = null;

                byte[] resultImageBytes = new byte[ImageByteSize];
                BorderImage.Value = BytesToImage(ReturnBorderImageArray(VisualizationImageSize, resultImageBytes, CurrentMaskMatrix, BorderColor, Color.FromArgb(255, 255, 255, 255), Color.FromArgb(0, 0, 0, 0), null,ShowCellPositions), (int)XDim, (int)YDim, DefaultPixelformat, 96, 96, 0) as BitmapSource;
                NotifyPropertyChanged("BorderImage");
            }
            catch (Exception ex)
            {

                await Logger.LogExceptionAsync("UnsetTransformedMaskMatrix() failed!", ex);
            }
            return true;
        }
        public async Task<bool> SetTransformedMaskMatrix(ScaleTransform scaleTransform)
        {
            // Null or the identity transform (scale 1, centre 0, 0) returns false and changes
            // nothing; going back to the original shape is done by UnsetTransformedMaskMatrix
            // instead.
            if (scaleTransform == null)
                return false;
            if (scaleTransform.ScaleX == 1 && scaleTransform.ScaleY == 1 && scaleTransform.CenterX == 0 && scaleTransform.CenterY == 0)
                return false;

            //assume that MaskAsImage is a binarized image containing only (255,255,255,255) and (0,0,0,0)
            Color white = Color.FromArgb(255, 255, 255, 255);
            // Transparent marks inside pixels and white the rest; the pixel test below compares
            // against innerColor, so these values must match what ReturnBorderBitmapSource_DynSize
            // writes.
            Color innerColor = Color.FromArgb(0, 0, 0, 0);
            BitmapSource? maskAsImage = await ReturnBorderBitmapSource_DynSize(Colors.Black, innerColor, white, scaleTransform);
            WriteableBitmap wMaskAsImage = new WriteableBitmap(maskAsImage);

            #region init and fill current mask based on transformation
            // Starts from an all-false XDim by YDim matrix; only pixels of the base mask are
            // tested, so the transformed shape can never gain pixels outside GeneralMaskPixels.
            CurrentMaskMatrix = Helpers.JaggedArray.CreateJaggedArray<bool[][]>(new uint[] { XDim, YDim });
            //iterate over mask pixels and fill current Mask...
            long maskPixelCount = 0;
            for (int i = 0; i < GeneralMaskPixels.Count; i++)
            {
                int X = GeneralMaskPixels.X(i);
                int Y = GeneralMaskPixels.Y(i);
                var pixel = wMaskAsImage.GetPixel(X, Y);
                if (pixel.A == innerColor.A && pixel.R == innerColor.R && pixel.G == innerColor.G && pixel.B == innerColor.B)
                {
                    CurrentMaskMatrix[X][Y] = true;
                    maskPixelCount++;
                }
            }
            // The area scales with the share of base-shape pixels still inside. A long is divided
            // by an int, so the division is integral before the result becomes a double: 5000 mm²
            // with 600 of 1000 pixels gives 3000, and 5001 with 333 of 1000 gives 1665.
            // PixelCoordinatesList must not be empty.
            double transformedVisualizationArea = ((long)m_origVisualizationSurfaceAreaInMM2 * maskPixelCount) / PixelCoordinatesList.Count;
            MaskMatrixScaleTransform = new MatrixSensor.ScaleTransformValues(scaleTransform, transformedVisualizationArea);
            #endregion

            // init SensorCellMultiplierMask and override based on known withdrawedness of image
            SensorCellMultiplierMask = ArrayHelper.CreateAndInitArray<float>(SensorCellMultiplierMask.Length, 1);
            ResetSensorCellsAreInsideCurrentShapeForForStatistics();

            #region reset image caches
            // Dropping MaskAsImage and both caches makes later ReturnBorderBitmapSource_DynSize
            // and ReturnBorderBitmapSource calls rebuild from the new CurrentMaskMatrix;
            // BorderImage itself is rebuilt here with the same scale transform.
            MaskAsImage = null;

            m_zoneImagesCache = null;
            m_borderImageCache = null;

            byte[] resultImageBytes = new byte[ImageByteSize];
            BorderImage.Value = BytesToImage(ReturnBorderImageArray(VisualizationImageSize, resultImageBytes, CurrentMaskMatrix, BorderColor, Color.FromArgb(255, 255, 255, 255), Color.FromArgb(0, 0, 0, 0), null, ShowCellPositions,false,scaleTransform), (int)XDim, (int)YDim, DefaultPixelformat, 96, 96, 0) as BitmapSource;
            NotifyPropertyChanged("BorderImage");
            #endregion

            return true;
        }
        /// <summary>
        /// Gets the state of a certain cell whether the cell is inside the dynamic mask or not
        /// </summary>
        /// <param name="cellIdx"></param>
        /// <returns></returns>
        public bool CheckSensorCellIsInsideCurrentShape(int cellIdx)
        {
            // Sensor coordinates are truncated to whole pixels before the lookup;
            // CurrentMaskMatrix must be set and cellIdx within SensorCoordinatesList.
            Point2F pixel = SensorCoordinatesList[cellIdx];
            if (!CurrentMaskMatrix![(int)pixel.X][(int)pixel.Y])
                return false;
            return true;
        }
        /// <summary>
        /// Writes zeros and sets UseSensorCellMultiplierForStatistics only when a cell lies
        /// outside; it never restores multipliers to 1 or clears the flag, so callers reset
        /// SensorCellMultiplierMask beforehand, as SetTransformedMaskMatrix does.
        /// </summary>
        public void ResetSensorCellsAreInsideCurrentShapeForForStatistics()
        {
            for (int idx = 0; idx < SensorCoordinatesList.Count; idx++)
            {
                if (!CheckSensorCellIsInsideCurrentShape(idx))
                {
                    SensorCellMultiplierMask[idx] = 0;
                    UseSensorCellMultiplierForStatistics = true;
                }
            }
        }

        #region MASK IMAGE
        /// <summary>
        /// Draws the base mask scaled by ScaleX and ScaleY about the origin, with its top-left
        /// placed at (CenterX, CenterY), on an XDim by YDim canvas cleared to outerColor. CenterX
        /// and CenterY act as an offset, not as the centre of the scaling, and are truncated:
        /// ScaleX 0.5 with CenterX 10.7 halves the width and starts the shape at x 10. On an
        /// exception it logs and returns null or the partly built bitmap.
        /// </summary>
        public async Task<BitmapSource?> ReturnBorderBitmapSource_DynSize(Color borderColor, Color innerColor, Color outerColor, ScaleTransform scaleTransform, Effect? bitmapEffect = null)
        {
            WriteableBitmap? newMaskAsImage = null;
            try
            {
                // 255 in every byte is opaque white, the colour of everything that is not mask.
                byte[] emptyResultImageBytes = ArrayHelper.CreateAndInitArray<byte>(ImageByteSize, 255);

                var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
                // MaskAsImage is built once and reused until something sets it to null.
                if (MaskAsImage == null)
                {
                    Color emptyPixelColor = Color.FromArgb(0, 0, 0, 0);
                    Parallel.For(0, GeneralMaskPixels.Count, options, pxIdx =>
                    {
                        int lx = GeneralMaskPixels.X(pxIdx);
                        int ly = GeneralMaskPixels.Y(pxIdx);

                        SetPixel(new Point(lx, ly), emptyPixelColor, new SizeU(XDim, YDim), ref emptyResultImageBytes);
                    });

                    MaskAsImage = BytesToImage(emptyResultImageBytes, (int)XDim, (int)YDim, DefaultPixelformat, 96, 96) as BitmapSource;
                }

                #region Transform MaskAsImge
                // The centre is forced to (0, 0) here; positioning happens in the Blit below.
                TransformedBitmap transormGeneralMask = new TransformedBitmap(MaskAsImage, new ScaleTransform(scaleTransform.ScaleX, scaleTransform.ScaleY, 0, 0));
                WriteableBitmap transformedGeneralMask = new WriteableBitmap(transormGeneralMask);
                #endregion
                #region renderBackGroundAndFineAdjustment
                newMaskAsImage = new WriteableBitmap((int)XDim, (int)YDim, MaskAsImage.DpiX, MaskAsImage.DpiY, DefaultPixelformat, null);
                int cx = (int)scaleTransform.CenterX;
                int cy = (int)scaleTransform.CenterY;

                // Clearing to outerColor first means everything outside the blitted area keeps
                // that colour.
                newMaskAsImage.Clear(outerColor);

                // The scaled mask is combined onto the canvas with the WriteableBitmapEx Mask
                // blend mode, starting at (cx, cy) and covering the scaled image's full size.
                newMaskAsImage.Blit(new Point(cx, cy), transformedGeneralMask, new Rect(0, 0, transformedGeneralMask.PixelWidth, transformedGeneralMask.PixelHeight), Colors.White, WriteableBitmapExtensions.BlendMode.Mask);



                #endregion
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ReturnBorderBitmapSource_DynSize(...) failed!", ex);
            }

            return newMaskAsImage;
        }
        /// <summary>
        /// Produces the displayed border image: it lazily fills the zone and border caches, renders
        /// the border through an optional effect, then layers it over the zones. The result has the
        /// cached border's pixel size at DefaultDPI and is null only when no border image could be
        /// made.
        /// </summary>
        public BitmapSource? ReturnBorderBitmapSource(Color color, Effect? bitmapEffect = null, ZoneDraw eZoneDrawing = ZoneDraw.SelectedOnly)
        {
            byte[] resultImageBytes = new byte[ImageByteSize];
      
            // Zone images are built once per cache reset, one per entry in m_dictZonesMaskList,
            // with ZoneBorderColor and no cell positions.
            if (m_zoneImagesCache == null && m_dictZonesMaskList.Count > 0)
            {
                m_zoneImagesCache = new BitmapSource[m_dictZonesMaskList.Count];
                int zoneIdx = 0;
                foreach (var pair in m_dictZonesMaskList)
                {
                    byte[] resultImageBytesZoneMask = new byte[ImageByteSize];

                    #region create ZoneMask
                    m_zoneImagesCache[zoneIdx] = BytesToImage(ReturnBorderImageArray(VisualizationImageSize, resultImageBytesZoneMask, pair.Value, ZoneBorderColor, null, null, null, false, true), (int)XDim, (int)YDim, DefaultPixelformat, 96, 96, 0) as BitmapSource;
                    zoneIdx++;
                    
                    #endregion
                }

            }
           

            // A missing or default transform draws the border unscaled; otherwise the stored
            // ScaleTransform is passed on so the border matches the shape set by
            // SetTransformedMaskMatrix.
            if (m_borderImageCache == null )
            {
                bool noScale = true;
                if (MaskMatrixScaleTransform != null)
                    noScale = MaskMatrixScaleTransform.IsDefault;
                if (noScale)
                    m_borderImageCache = BytesToImage(ReturnBorderImageArray(VisualizationImageSize, resultImageBytes, CurrentMaskMatrix, BorderColor, Color.FromArgb(255, 255, 255, 255), Color.FromArgb(0, 0, 0, 0), null,ShowCellPositions), (int)XDim, (int)YDim, DefaultPixelformat, 96, 96, 0) as BitmapSource;
                else
                    m_borderImageCache = BytesToImage(ReturnBorderImageArray(VisualizationImageSize, resultImageBytes, CurrentMaskMatrix, BorderColor, Color.FromArgb(255, 255, 255, 255), Color.FromArgb(0, 0, 0, 0), null, ShowCellPositions, false, MaskMatrixScaleTransform.ScaleTransform), (int)XDim, (int)YDim, DefaultPixelformat, 96, 96, 0) as BitmapSource;
            }
            if (m_borderImageCache != null)
            {
                #region Blur Border Image if demanded
                // A WPF Effect only applies to a rendered element, so a Rectangle filled with the
                // cached image is measured, arranged and rendered; without an effect this just
                // copies the image into a RenderTargetBitmap.
                var rect = new System.Windows.Shapes.Rectangle();
                rect.Fill = new ImageBrush(m_borderImageCache);
                if (bitmapEffect != null)
                    rect.Effect = bitmapEffect;
                Size size = new Size(m_borderImageCache.PixelWidth, m_borderImageCache.PixelHeight);
                rect.Measure(size);
                rect.Arrange(new Rect(size));
                var rtb = new RenderTargetBitmap(m_borderImageCache.PixelWidth, m_borderImageCache.PixelHeight, DefaultDPI, DefaultDPI, DefaultPixelformat);
                rtb.Render(rect);

                #endregion


                var dv = new DrawingVisual();
                

                // Zones are drawn first so the border lies on top of them.
                using (var dc = dv.RenderOpen())
                {
                
                //draw Zones behind border image
                    if (eZoneDrawing != ZoneDraw.None)
                    {
                        if (m_zoneImagesCache != null)
                        {
                            if (m_zoneImagesCache.Length > 0)
                            {
                                int idx = 0;
                                // Zones are paired with cached images by position, so
                                // m_dictDisplayedZones must enumerate in the same order as
                                // m_dictZonesMaskList and hold no more entries than the cache. Its
                                // bool value selects a zone for SelectedOnly, while All draws
                                // every zone.
                                foreach(var pair in m_dictDisplayedZones)
                                {
                                    if(m_zoneImagesCache[idx] != null)
                                    {
                                        if((pair.Value && eZoneDrawing == ZoneDraw.SelectedOnly) || eZoneDrawing == ZoneDraw.All)
                                            dc.DrawImage(m_zoneImagesCache[idx], new Rect(0, 0, m_zoneImagesCache[idx].PixelWidth, m_zoneImagesCache[idx].PixelHeight));
                                        idx ++;
                                    }
                                }
                            }
                        }
                    }
                
                    //draw BorderImage on Top
                    dc.DrawImage(rtb, new Rect(0, 0, rtb.PixelWidth, rtb.PixelHeight));
                }


                // The layered drawing is flattened into a second bitmap of the same size.
                var rtb2 = new RenderTargetBitmap(rtb.PixelWidth, rtb.PixelHeight, DefaultDPI, DefaultDPI, DefaultPixelformat);
                rtb2.Render(dv);



                return rtb2;
            }

            return null;
        }
        /// <summary>
        /// Builds a fresh, uncached image for export: light gray outside, white inside, optional
        /// sensor cell indices, and zones drawn over the border, the reverse of
        /// ReturnBorderBitmapSource. Zone outlines use BorderColor rather than ZoneBorderColor.
        /// MaskMatrixScaleTransform must be non-null because its ScaleTransform is read without a
        /// check.
        /// </summary>
        public BitmapSource? ReturnBorderBitmapSourceForCsvExport(bool bWithSensorCellIndieces = false, ZoneDraw eZoneDrawing = ZoneDraw.None)
        {
            Color borderColor = BorderColor;
            byte[] resultImageBytes = new byte[ImageByteSize];
            // eff stays null, so the effect step only copies the image.
            Effect? eff = null;
            BitmapSource[]? zoneImages = null;
            BitmapSource? borderImage = null;

            // zoneImages and borderImage are locals that start null, so both are always built anew
            // and the display caches are never touched.
            if (zoneImages == null && m_dictZonesMaskList.Count > 0)
            {
                zoneImages = new BitmapSource[m_dictZonesMaskList.Count];
                int zoneIdx = 0;
                foreach (var pair in m_dictZonesMaskList)
                {
                    byte[] resultImageBytesZoneMask = new byte[ImageByteSize];

                    #region create ZoneMask
                    zoneImages[zoneIdx] = BytesToImage(ReturnBorderImageArray(VisualizationImageSize, resultImageBytesZoneMask, pair.Value, borderColor, null, null, null,false, true, MaskMatrixScaleTransform.ScaleTransform), (int)XDim, (int)YDim, DefaultPixelformat, 96, 96, 0) as BitmapSource;
                    zoneIdx++;
                    #endregion
                }

            }
            if (borderImage == null)
            {
                    borderImage = BytesToImage(ReturnBorderImageArray(VisualizationImageSize, resultImageBytes, CurrentMaskMatrix, BorderColor, Colors.LightGray, Colors.White, null, bWithSensorCellIndieces, false, MaskMatrixScaleTransform.ScaleTransform), (int)XDim, (int)YDim, DefaultPixelformat, 96, 96, 0) as BitmapSource;
            }
            if (borderImage != null)
            {
                #region Create Bitmap borderImage and apply Blurr on it if demanded
                var rect = new System.Windows.Shapes.Rectangle();
                rect.Fill = new ImageBrush(borderImage);
                if (eff != null)
                    rect.Effect = eff;
                Size size = new Size(borderImage.PixelWidth, borderImage.PixelHeight);
                rect.Measure(size);
                rect.Arrange(new Rect(size));
                var rtb = new RenderTargetBitmap(borderImage.PixelWidth, borderImage.PixelHeight, DefaultDPI, DefaultDPI, DefaultPixelformat);
                rtb.Render(rect);
                #endregion


                var dv = new DrawingVisual();
                using (var dc = dv.RenderOpen())
                {
                    //draw BorderImage
                    dc.DrawImage(rtb, new Rect(0, 0, rtb.PixelWidth, rtb.PixelHeight));
                    #region draw zone images
                    if (eZoneDrawing != ZoneDraw.None)
                    {
                        if (zoneImages != null)
                        {
                            if (zoneImages.Length > 0)
                            {
                                int idx = 0;
                                // Same positional pairing with m_dictDisplayedZones as in
                                // ReturnBorderBitmapSource.
                                foreach (var pair in m_dictDisplayedZones)
                                {
                                    if (zoneImages[idx] != null)
                                    {
                                        if ((pair.Value && eZoneDrawing == ZoneDraw.SelectedOnly) || eZoneDrawing == ZoneDraw.All)
                                            dc.DrawImage(zoneImages[idx], new Rect(0, 0, zoneImages[idx].PixelWidth, zoneImages[idx].PixelHeight));
                                        idx++;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }

                var rtb2 = new RenderTargetBitmap(rtb.PixelWidth, rtb.PixelHeight, DefaultDPI, DefaultDPI, DefaultPixelformat);
                rtb2.Render(dv);



                return rtb2;
            }

            return null;
        }

        /// <summary>
        /// Chooses how the border is drawn from CurrentSensorInterpolationVariant. For
        /// RegularBicubic and KoehlerLine the border comes from the interpolation contour and
        /// sensor coordinate lists with 3f passed along, and borderMaskMatrix only feeds the zone
        /// layer when forZone is set. Any other variant draws directly from borderMaskMatrix, and
        /// forZone and scaleTransform are then not passed on.
        /// </summary>
        public byte[] ReturnBorderImageArray(SizeU resultMatrixSize, byte[] resultMatrix, bool[][] borderMaskMatrix, Color borderColor, Color? outerColor = null, Color? innerColor = null, Point? originPos = null, bool showCellPositions = false, bool forZone = false,ScaleTransform? scaleTransform = null)
        {
            if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
            {
                byte[]? zoneArr = null;
                if (forZone)
                {
                    // The zone drawing is written into resultMatrix and handed to the contour
                    // drawing as zoneArr.
                    zoneArr = ReturnZoneBorderImageArrayFromMaskMatrix(resultMatrixSize, resultMatrix, borderMaskMatrix, borderColor, outerColor, innerColor, originPos);
                }

                return ReturnBorderImageArrayFromContourPoints(m_lstContour_Interpolation, m_lstSensorCoords_Interpolation, resultMatrixSize, scaleTransform, 3f, borderColor, outerColor, innerColor, zoneArr, showCellPositions);
            }
            else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
            {
                byte[]? zoneArr = null;
                if (forZone)
                {
                    zoneArr = ReturnZoneBorderImageArrayFromMaskMatrix(resultMatrixSize, resultMatrix, borderMaskMatrix, borderColor, outerColor, innerColor, originPos);
                }

                return ReturnBorderImageArrayFromContourPoints(m_lstContour_Interpolation, m_lstSensorCoords_Interpolation, resultMatrixSize, scaleTransform, 3f, borderColor, outerColor, innerColor, zoneArr, showCellPositions);
            }


            return ReturnBorderImageArrayFromMaskMatrix(resultMatrixSize, resultMatrix, borderMaskMatrix, borderColor, outerColor, innerColor, originPos, showCellPositions);

        }

        /// <summary>
        /// public Method. Calculate Borderimage as Byte Array based on current Mask matrix and zones
        /// </summary>
        /// <param name="resultMatrixSize">nof xDim and YDim</param>
        /// <param name="resultMatrix">Empty byte array that will contain the bordermatrix. It is given from calling method for better memory managment</param>
        /// <param name="borderMaskMatrix">The Mask as boolean / bitfield matrix. True indicates mask area, false indicates non mask area</param>
        /// <param name="borderColor">Mask border color</param>
        /// <param name="outerColor">Color of the masked area outside the borders</param>
        /// <param name="innerColor">Color of the masked area inside the borders</param>
        /// <param name="originPos"></param>
        /// <returns></returns>
        public byte[] ReturnZoneBorderImageArrayFromMaskMatrix(SizeU resultMatrixSize, byte[] resultMatrix, bool[][] borderMaskMatrix, Color borderColor, Color? outerColor = null, Color? innerColor = null, Point? originPos = null)
        {
            // Null or empty inputs give null; missing colours default to fully transparent and a
            // missing origin to (0, 0).
            if (resultMatrix == null) return null;
            if (borderMaskMatrix == null) return null;
            if (borderMaskMatrix.Length == 0) return null;
            if (!originPos.HasValue) originPos = new Point(0, 0);
            if (!outerColor.HasValue) outerColor = Color.FromArgb(0, 0, 0, 0);
            if (!innerColor.HasValue) innerColor = Color.FromArgb(0, 0, 0, 0);

            Color pixelColor = Color.FromArgb(0, 0, 0, 0);
            // The matrix is indexed [x][y], and the height comes from the first column, so every
            // column must be at least that long.
            int dimX = (int)borderMaskMatrix.Length;
            int dimY = (int)borderMaskMatrix[0].Length;
            for (int x = 0; x < dimX; x++)
            {
                for (int y = 0; y < dimY; y++)
                {
                    //pixel position in result matrix
                    Point resultPixel = new Point(x, y);
                    bool bResultPixelChanged = false;
                    pixelColor = (outerColor.HasValue) ? outerColor.Value : Color.FromArgb(0, 0, 0, 0);
                    if (borderMaskMatrix[x][y]) //innerColorPixel
                    {
                        // A mask pixel on the image edge becomes border and is moved one pixel
                        // inward; the tests run left, top, right, bottom, so the corner (0, 0)
                        // moves to (1, 0). Elsewhere a mask pixel is border when any of its eight
                        // neighbours lies outside the mask.
                        pixelColor = (innerColor.HasValue) ? innerColor.Value : Color.FromArgb(0, 0, 0, 0);
                        //border cases
                        if (x - 1 < 0) { bResultPixelChanged = true; pixelColor = borderColor; resultPixel.X = x + 1; }
                        else if (y - 1 < 0) { bResultPixelChanged = true; pixelColor = borderColor; resultPixel.Y = y + 1; }
                        else if (x + 1 >= dimX) { bResultPixelChanged = true; pixelColor = borderColor; resultPixel.X = x - 1; }
                        else if (y + 1 >= dimY) { bResultPixelChanged = true; pixelColor = borderColor; resultPixel.Y = y - 1; }

                        else if ((!borderMaskMatrix[x - 1][y] || !borderMaskMatrix[x][y - 1] || !borderMaskMatrix[x - 1][y - 1] ||
                                  !borderMaskMatrix[x - 1][y + 1] || !borderMaskMatrix[x + 1][y] || !borderMaskMatrix[x][y + 1] ||
                                  !borderMaskMatrix[x + 1][y - 1] || !borderMaskMatrix[x + 1][y + 1]))
                        { bResultPixelChanged = true; pixelColor = borderColor; }
                        else { bResultPixelChanged = false; pixelColor = innerColor.Value; }
                    }
                    else
                    {
                        // A pixel outside the mask becomes border when its left, upper or
                        // upper-left neighbour is in the mask, and the colour is then drawn on
                        // that neighbour rather than on this pixel. Pixels in the first row or
                        // column are never tested this way.
                        pixelColor = (outerColor.HasValue) ? outerColor.Value : Color.FromArgb(0, 0, 0, 0);
                        if ((x - 1 >= 0) && (y - 1 >= 0))
                        {
                            if (borderMaskMatrix[x - 1][y]) { bResultPixelChanged = true; pixelColor = borderColor; resultPixel.X = x - 1; }
                            else if (borderMaskMatrix[x][y - 1]) { bResultPixelChanged = true; pixelColor = borderColor; resultPixel.Y = y - 1; }
                            else if (borderMaskMatrix[x - 1][y - 1]) { bResultPixelChanged = true; pixelColor = borderColor; resultPixel.X = x - 1; resultPixel.Y = y - 1; }
                        }
                    }

                    // Every output pixel is shifted by originPos before it is written.
                    resultPixel = new Point(originPos.Value.X + resultPixel.X, originPos.Value.Y + resultPixel.Y);

                    // Border pixels are appended to BorderPoints and drawn with
                    // SetAntiAliasedBorderPixels. Other pixels take the per-channel maximum with
                    // what is already there, so they never lower a value: transparent (0,0,0,0)
                    // over an existing (255,200,10,10) leaves it unchanged.
                    if (bResultPixelChanged)//borderColorPixel
                    {
                        BorderPoints.Add(resultPixel);
                        SetAntiAliasedBorderPixels(resultPixel, pixelColor, resultMatrixSize, ref resultMatrix);
                    }
                    else
                    {
                        Color c = GetPixel(resultPixel, resultMatrixSize, ref resultMatrix);
                        Color newColor = Color.FromArgb((byte)Math.Max(pixelColor.A, c.A), (byte)Math.Max(pixelColor.R, c.R), (byte)Math.Max(pixelColor.G, c.G), (byte)Math.Max(pixelColor.B, c.B));
                        SetPixel(resultPixel, newColor, resultMatrixSize, ref resultMatrix);
                    }
                }
            }

            return resultMatrix;
        }
        #endregion
        #endregion METHODS
    }
}

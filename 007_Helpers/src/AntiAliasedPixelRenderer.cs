/*
 * Rasterizes anti-aliased lines and filled circles into BGRA32 byte buffers in one of two ways: by
 * blending a color straight into the pixels, or by building a one-byte-per-pixel coverage mask
 * that CompositeCoverageMask blends in a single pass. A thick line is drawn as 2*radius+1 parallel
 * one-pixel Wu lines, shifted along the line's unit normal, and a line of near-zero length becomes
 * a dot. The direct path sends each pixel through BlendPixelCoverage and BlendPixel. The mask path
 * uses PlotCoverage, which keeps the per-pixel maximum, so overlapping strokes do not build up.
 * Both buffers are row-major with index y*width+x, and the pixel buffer stores four bytes B, G, R,
 * A per pixel.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Helpers
{
    /// <summary>
    /// Enthält anti-aliasierende Rasterroutinen für BGRA32-Backbuffer.
    /// </summary>
    public static class AntiAliasedPixelRenderer
    {
        /// <summary>
        /// The radius is a half-thickness in whole pixels, so radius 2 draws five parallel lines at
        /// offsets -2 to 2. Each line is blended on its own, so a pixel hit by several offset lines
        /// is blended several times.
        /// </summary>
        public static void DrawLine(
            byte[] pixels,
            int width,
            int height,
            Point from,
            Point to,
            Color color,
            int radius)
        {
            if (radius <= 0)
            {
                DrawAntiAliasedLine(pixels, width, height, from.X, from.Y, to.X, to.Y, color);
                return;
            }

            double dx = to.X - from.X;
            double dy = to.Y - from.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);

            // Endpoints closer than 0.0001 have no usable direction for a normal, so a dot with
            // the stroke radius is drawn instead.
            if (length < 0.0001)
            {
                DrawAntiAliasedCircle(pixels, width, height, from.X, from.Y, radius, color);
                return;
            }

            // Rotating (dx, dy) by 90 degrees and dividing by the length gives a unit normal. For
            // example, from (0,0) to (10,0) the normal is (0,1), so each offset shifts the copy by
            // one row.
            double normalX = -dy / length;
            double normalY = dx / length;

            for (int offset = -radius; offset <= radius; offset++)
            {
                DrawAntiAliasedLine(
                    pixels,
                    width,
                    height,
                    from.X + normalX * offset,
                    from.Y + normalY * offset,
                    to.X + normalX * offset,
                    to.Y + normalY * offset,
                    color);
            }
        }

        /// <summary>
        /// Draws a one-pixel line with Wu's algorithm. It steps one column at a time along the
        /// major axis and splits full coverage between the two pixels that straddle the exact line
        /// position.
        /// </summary>
        public static void DrawAntiAliasedLine(
            byte[] pixels,
            int width,
            int height,
            double x0,
            double y0,
            double x1,
            double y1,
            Color color)
        {
            // Steep lines are transposed, so the loop always steps along x with a gradient between
            // -1 and 1. PlotWuPixel swaps the coordinates back before writing.
            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

            if (steep)
            {
                Swap(ref x0, ref y0);
                Swap(ref x1, ref y1);
            }

            // Orders the endpoints left to right, because the column loop only counts upward.
            if (x0 > x1)
            {
                Swap(ref x0, ref x1);
                Swap(ref y0, ref y1);
            }

            double dx = x1 - x0;
            double dy = y1 - y0;
            const double eps = 0.0001;

            // After the transpose |dx| >= |dy|, so a tiny dx means both endpoints nearly coincide.
            // A half-pixel dot is drawn at the first point, with the transpose undone for its
            // coordinates.
            if (Math.Abs(dx) < eps)
            {
                DrawAntiAliasedCircle(
                    pixels,
                    width,
                    height,
                    steep ? y0 : x0,
                    steep ? x0 : y0,
                    0.5,
                    color);
                return;
            }

            double gradient = dy / dx;

            // The first endpoint is snapped to its nearest column, and y is moved along the line
            // to that column. xGap weights how much of that column the line covers: x0 = 2.3 gives
            // xEnd 2 and xGap 1 - frac(2.8) = 0.2.
            double xEnd = Math.Round(x0);
            double yEnd = y0 + gradient * (xEnd - x0);
            double xGap = ReverseFractionalPart(x0 + 0.5);

            int xPixel0 = (int)xEnd;
            int yPixel0 = (int)Math.Floor(yEnd);

            // With yEnd = 5.25, row 5 receives 0.75*xGap and row 6 receives 0.25*xGap.
            PlotWuPixel(
                pixels,
                width,
                height,
                steep,
                xPixel0,
                yPixel0,
                ReverseFractionalPart(yEnd) * xGap,
                color);

            PlotWuPixel(
                pixels,
                width,
                height,
                steep,
                xPixel0,
                yPixel0 + 1,
                FractionalPart(yEnd) * xGap,
                color);

            // This is the exact y at the first interior column. It advances by gradient in each
            // loop step.
            double intersectionY = yEnd + gradient;

            xEnd = Math.Round(x1);
            yEnd = y1 + gradient * (xEnd - x1);
            // At the far end the line stops inside the column, so the forward fractional part is
            // used instead of its complement.
            xGap = FractionalPart(x1 + 0.5);

            int xPixel1 = (int)xEnd;
            int yPixel1 = (int)Math.Floor(yEnd);

            PlotWuPixel(
                pixels,
                width,
                height,
                steep,
                xPixel1,
                yPixel1,
                ReverseFractionalPart(yEnd) * xGap,
                color);

            PlotWuPixel(
                pixels,
                width,
                height,
                steep,
                xPixel1,
                yPixel1 + 1,
                FractionalPart(yEnd) * xGap,
                color);

            // Only columns strictly between the two endpoint columns are visited. When the
            // endpoints are in the same or adjacent columns, only the endpoint pixels are drawn.
            for (int x = xPixel0 + 1; x < xPixel1; x++)
            {
                int y = (int)Math.Floor(intersectionY);

                // The floor row receives 1 - frac and the row below receives frac. With
                // intersectionY 7.3, row 7 gets 0.7 and row 8 gets 0.3.
                PlotWuPixel(
                    pixels,
                    width,
                    height,
                    steep,
                    x,
                    y,
                    ReverseFractionalPart(intersectionY),
                    color);

                PlotWuPixel(
                    pixels,
                    width,
                    height,
                    steep,
                    x,
                    y + 1,
                    FractionalPart(intersectionY),
                    color);

                intersectionY += gradient;
            }
        }

        /// <summary>
        /// Fills a disc with a soft edge by testing every pixel in a bounding box that is widened
        /// by one pixel and clamped to the buffer. If the disc lies fully outside, min exceeds max
        /// and the loops do not run.
        /// </summary>
        public static void DrawAntiAliasedCircle(
            byte[] pixels,
            int width,
            int height,
            double centerX,
            double centerY,
            double radius,
            Color color)
        {
            // A zero or negative radius fully covers the single pixel nearest the center.
            if (radius <= 0.0)
            {
                BlendPixelCoverage(
                    pixels,
                    width,
                    height,
                    (int)Math.Round(centerX),
                    (int)Math.Round(centerY),
                    color,
                    1.0);
                return;
            }

            int minX = Math.Max(0, (int)Math.Floor(centerX - radius - 1.0));
            int maxX = Math.Min(width - 1, (int)Math.Ceiling(centerX + radius + 1.0));

            int minY = Math.Max(0, (int)Math.Floor(centerY - radius - 1.0));
            int maxY = Math.Min(height - 1, (int)Math.Ceiling(centerY + radius + 1.0));

            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    // Distances are measured from pixel centers, hence the +0.5 on each axis.
                    double dx = x + 0.5 - centerX;
                    double dy = y + 0.5 - centerY;
                    double distance = Math.Sqrt(dx * dx + dy * dy);

                    // Außenrand des Kreises anti-aliasieren.
                    double coverage = Clamp01(radius + 0.5 - distance);

                    // The coverage is a linear ramp across a one-pixel band: with radius 2,
                    // distance 2.2 gives 0.3, and distance 2.5 or more gives nothing.
                    if (coverage > 0.0)
                    {
                        BlendPixelCoverage(pixels, width, height, x, y, color, coverage);
                    }
                }
            }
        }

        /// <summary>
        /// Every direct-path write passes through here. The bounds test rejects off-buffer pixels,
        /// and the coverage scales the color's own alpha: A = 200 and coverage 0.3 give alpha 60.
        /// </summary>
        public static void BlendPixelCoverage(
            byte[] pixels,
            int width,
            int height,
            int x,
            int y,
            Color color,
            double coverage)
        {
            if (x < 0 || x >= width || y < 0 || y >= height)
                return;

            coverage = Clamp01(coverage);

            int alpha = (int)Math.Round(color.A * coverage);

            // A rounded alpha of zero would leave the pixel unchanged, so the write is skipped.
            if (alpha <= 0)
                return;

            BlendPixel(pixels, width, x, y, color, alpha);
        }

        /// <summary>
        /// Undoes the steep-line transpose: the algorithm's (x, y) is the buffer's (y, x) when
        /// steep.
        /// </summary>
        private static void PlotWuPixel(
            byte[] pixels,
            int width,
            int height,
            bool steep,
            int x,
            int y,
            double coverage,
            Color color)
        {
            double clampedCoverage = Clamp01(coverage);

            if (steep)
            {
                BlendPixelCoverage(pixels, width, height, y, x, color, clampedCoverage);
            }
            else
            {
                BlendPixelCoverage(pixels, width, height, x, y, color, clampedCoverage);
            }
        }

        /// <summary>
        /// Zeichnet eine anti-aliasierte Grauwert-Coverage-Maske. Mehrere Abschnitte werden dabei als Union (Maximum) zusammengesetzt.
        /// </summary>
        public static void DrawLineCoverage(
            byte[] coverage,
            int width,
            int height,
            Point from,
            Point to,
            int radius)
        {
            // PlotCoverage only compares x and y against width and height, so the mask must hold
            // at least width*height bytes before any write.
            if (coverage == null) throw new ArgumentNullException(nameof(coverage));
            if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
            if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));
            if (coverage.Length < width * height)
            {
                throw new ArgumentException(
                    "Die Coverage-Maske ist kleiner als width * height.",
                    nameof(coverage));
            }

            // These branches mirror DrawLine: a hairline for a radius of 0 or less, a dot when the
            // line has no length, and otherwise offset copies along the unit normal.
            if (radius <= 0)
            {
                DrawAntiAliasedLineCoverage(
                    coverage,
                    width,
                    height,
                    from.X,
                    from.Y,
                    to.X,
                    to.Y);
                return;
            }

            double dx = to.X - from.X;
            double dy = to.Y - from.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);

            if (length < 0.0001)
            {
                DrawCircleCoverage(coverage, width, height, from.X, from.Y, radius);
                return;
            }

            double normalX = -dy / length;
            double normalY = dx / length;

            // PlotCoverage keeps the maximum, so pixels shared by neighbouring offset lines take
            // their strongest coverage instead of adding up.
            for (int offset = -radius; offset <= radius; offset++)
            {
                DrawAntiAliasedLineCoverage(
                    coverage,
                    width,
                    height,
                    from.X + normalX * offset,
                    from.Y + normalY * offset,
                    to.X + normalX * offset,
                    to.Y + normalY * offset);
            }
        }

        /// <summary>
        /// Composites a precomputed grayscale coverage mask using a single fixed color.
        /// </summary>
        public static void CompositeCoverageMask(
            byte[] destinationPixels,
            byte[] coverage,
            int width,
            int height,
            Color color)
        {
            if (destinationPixels == null) throw new ArgumentNullException(nameof(destinationPixels));
            if (coverage == null) throw new ArgumentNullException(nameof(coverage));
            // The pixel buffer needs 4 bytes per pixel and the mask needs 1, which is why the two
            // length checks differ.
            if (destinationPixels.Length < width * height * 4)
                throw new ArgumentException("Der Zielpuffer ist kleiner als die angegebene BGRA32-Größe.", nameof(destinationPixels));
            if (coverage.Length < width * height)
                throw new ArgumentException("Die Coverage-Maske ist kleiner als width * height.", nameof(coverage));

            int pixelCount = width * height;

            for (int index = 0; index < pixelCount; index++)
            {
                int maskValue = coverage[index];

                if (maskValue == 0)
                    continue;

                // Integer scaling of the color alpha by the mask byte: A = 255 with mask 128 gives
                // 128, while A = 100 with mask 2 gives 0 and is skipped.
                int alpha = (color.A * maskValue) / 255;
                if (alpha == 0)
                    continue;

                // Turns the linear mask index back into coordinates for BlendPixel, since both
                // buffers share the same row-major layout.
                int x = index % width;
                int y = index / width;
                BlendPixel(destinationPixels, width, x, y, color, alpha);
            }
        }

        /// <summary>
        /// Works like DrawAntiAliasedLine, but writes coverage bytes to the mask instead of
        /// blending colors.
        /// </summary>
        private static void DrawAntiAliasedLineCoverage(
            byte[] coverage,
            int width,
            int height,
            double x0,
            double y0,
            double x1,
            double y1)
        {
            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

            if (steep)
            {
                Swap(ref x0, ref y0);
                Swap(ref x1, ref y1);
            }

            if (x0 > x1)
            {
                Swap(ref x0, ref x1);
                Swap(ref y0, ref y1);
            }

            double dx = x1 - x0;
            double dy = y1 - y0;
            const double eps = 0.0001;

            if (Math.Abs(dx) < eps)
            {
                // The degenerate case marks one fully covered pixel rather than a dot. steep is
                // passed along so that PlotCoverage undoes the transpose.
                PlotCoverage(coverage, width, height, steep, (int)Math.Round(x0), (int)Math.Round(y0), 1.0);
                return;
            }

            double gradient = dy / dx;

            double xEnd = Math.Round(x0);
            double yEnd = y0 + gradient * (xEnd - x0);
            double xGap = ReverseFractionalPart(x0 + 0.5);

            int xPixel0 = (int)xEnd;
            int yPixel0 = (int)Math.Floor(yEnd);

            PlotCoverage(coverage, width, height, steep, xPixel0, yPixel0, ReverseFractionalPart(yEnd) * xGap);
            PlotCoverage(coverage, width, height, steep, xPixel0, yPixel0 + 1, FractionalPart(yEnd) * xGap);

            double intersectionY = yEnd + gradient;

            xEnd = Math.Round(x1);
            yEnd = y1 + gradient * (xEnd - x1);
            xGap = FractionalPart(x1 + 0.5);

            int xPixel1 = (int)xEnd;
            int yPixel1 = (int)Math.Floor(yEnd);

            PlotCoverage(coverage, width, height, steep, xPixel1, yPixel1, ReverseFractionalPart(yEnd) * xGap);
            PlotCoverage(coverage, width, height, steep, xPixel1, yPixel1 + 1, FractionalPart(yEnd) * xGap);

            for (int x = xPixel0 + 1; x < xPixel1; x++)
            {
                int y = (int)Math.Floor(intersectionY);
                PlotCoverage(coverage, width, height, steep, x, y, ReverseFractionalPart(intersectionY));
                PlotCoverage(coverage, width, height, steep, x, y + 1, FractionalPart(intersectionY));
                intersectionY += gradient;
            }
        }

        /// <summary>
        /// Same edge ramp as DrawAntiAliasedCircle. It is only reached from DrawLineCoverage with a
        /// radius of 1 or more, so it has no zero-radius branch.
        /// </summary>
        private static void DrawCircleCoverage(
            byte[] coverage,
            int width,
            int height,
            double centerX,
            double centerY,
            double radius)
        {
            int minX = Math.Max(0, (int)Math.Floor(centerX - radius - 1.0));
            int maxX = Math.Min(width - 1, (int)Math.Ceiling(centerX + radius + 1.0));
            int minY = Math.Max(0, (int)Math.Floor(centerY - radius - 1.0));
            int maxY = Math.Min(height - 1, (int)Math.Ceiling(centerY + radius + 1.0));

            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    double dx = x + 0.5 - centerX;
                    double dy = y + 0.5 - centerY;
                    double distance = Math.Sqrt(dx * dx + dy * dy);
                    double pixelCoverage = Clamp01(radius + 0.5 - distance);

                    if (pixelCoverage <= 0.0)
                        continue;

                    PlotCoverage(coverage, width, height, false, x, y, pixelCoverage);
                }
            }
        }

        private static void PlotCoverage(
            byte[] coverage,
            int width,
            int height,
            bool steep,
            int x,
            int y,
            double pixelCoverage)
        {
            int px = steep ? y : x;
            int py = steep ? x : y;

            if (px < 0 || px >= width || py < 0 || py >= height)
                return;

            // Coverage is mapped from 0..1 to 0..255 with rounding: 0.3 becomes 77.
            byte encoded = (byte)Math.Round(Clamp01(pixelCoverage) * 255.0);
            int index = py * width + px;

            // Only a higher value replaces the stored one, which makes repeated strokes a union
            // rather than a sum.
            if (encoded > coverage[index])
            {
                coverage[index] = encoded;
            }
        }

        /// <summary>
        /// Performs no bounds check, so callers must pass coordinates inside the buffer. The
        /// destination alpha byte is always set to 255, which treats the buffer as opaque.
        /// </summary>
        private static void BlendPixel(
            byte[] pixels,
            int width,
            int x,
            int y,
            Color color,
            int alpha)
        {
            int index = (y * width + x) * 4;

            if (alpha >= 255)
            {
                pixels[index] = color.B;
                pixels[index + 1] = color.G;
                pixels[index + 2] = color.R;
                pixels[index + 3] = 255;
                return;
            }

            int inverseAlpha = 255 - alpha;

            // Integer linear blend: with B = 200, alpha 128 and a black destination, the result is
            // 25600 / 255 = 100.
            pixels[index] = (byte)((color.B * alpha + pixels[index] * inverseAlpha) / 255);
            pixels[index + 1] = (byte)((color.G * alpha + pixels[index + 1] * inverseAlpha) / 255);
            pixels[index + 2] = (byte)((color.R * alpha + pixels[index + 2] * inverseAlpha) / 255);
            pixels[index + 3] = 255;
        }

        /// <summary>
        /// Uses Floor, so negative values give a positive fraction: -0.25 gives 0.75.
        /// </summary>
        private static double FractionalPart(double value)
        {
            return value - Math.Floor(value);
        }

        private static double ReverseFractionalPart(double value)
        {
            return 1.0 - FractionalPart(value);
        }

        private static double Clamp01(double value)
        {
            if (value < 0.0)
                return 0.0;

            if (value > 1.0)
                return 1.0;

            return value;
        }

        private static void Swap(ref double left, ref double right)
        {
            double temp = left;
            left = right;
            right = temp;
        }
    }
}

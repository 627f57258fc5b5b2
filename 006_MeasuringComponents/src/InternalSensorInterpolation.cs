using System;

namespace MeasuringComponents
{
    /// <summary>
    /// Static helpers that upscale a sensor grid stored column by column (index = x * height + y)
    /// into a larger grid of the same layout.
    /// </summary>
    class InternalSensorInterpolation
    {
        // Function to perform cubic interpolation between four points
        public static float CubicInterpolate(float v0, float v1, float v2, float v3, float fraction)
        {
            // Catmull-Rom style cubic through v1 and v2, with v0 and v3 shaping the slopes. For v
            // = 0, 1, 2, 3 the coefficients are a = 0, b = 0, c = 1, d = 1, so fraction 0.5 gives
            // 1.5.
            float a = (-0.5f * v0) + (1.5f * v1) - (1.5f * v2) + (0.5f * v3);
            float b = v0 - (2.5f * v1) + (2.0f * v2) - (0.5f * v3);
            float c = (-0.5f * v0) + (0.5f * v2);
            float d = v1;
            // At fraction 0 the result is exactly v1 and at 1 exactly v2. Between them it can
            // overshoot, so a sharp step between cells can yield values below zero or above both
            // neighbours.
            return a * fraction * fraction * fraction + b * fraction * fraction + c * fraction + d;
        }

        // Function to perform bicubic interpolation using 4x4 points
        public static float BicubicInterpolate(float[,] p, float x, float y)
        {
            // Interpolate rows first
            float[] rows = new float[4];
            // The first index of p is the x offset, as filled by the callers, so each row holds
            // four y neighbours. It is interpolated along y first, and the four results are then
            // blended along x.
            for (int i = 0; i < 4; i++)
            {
                rows[i] = CubicInterpolate(p[i, 0], p[i, 1], p[i, 2], p[i, 3], y); // vertical interpolation
            }
            // Interpolate the row results (horizontal interpolation)
            return CubicInterpolate(rows[0], rows[1], rows[2], rows[3], x);
        }

        // Function to perform bicubic interpolation on known points and fill a new data array
        public static void BicubicInterpolatePressureDataToSize(
            float[] knownPressureData,            // Input known pressure values (e.g., 12x12)
            int originalWidth, int originalHeight,  // Original dimensions (12x12)
            ref float[] interpolatedData,         // Output interpolated pressure data
            int newWidth, int newHeight)          // New dimensions for the interpolated grid
        {
            // Loop through each pixel in the new image
            for (int x = 0; x < newWidth; x++)
            {
                for (int y = 0; y < newHeight; y++)
                {
                    // Calculate the exact point (x, y) in floating point coordinates within the original array
                    float floatX = (float)x / (newWidth - 1) * (float)(originalWidth - 1);
                    float floatY = (float)y / (newHeight - 1) * (float)(originalHeight - 1);

                    // Get the integer part of the coordinates, this defines the "base" pixel
                    int ix = (int)Math.Floor(floatX);
                    // Math.Floor, not a cast, so the base cell is the lower neighbour even for
                    // negative coordinates.
                    int iy = (int)Math.Floor(floatY);

                    // Get the fractional part (distance between known points)
                    float fx = floatX - ix;
                    float fy = floatY - iy;

                    // Extract the 4x4 neighborhood around the point for bicubic interpolation
                    float[,] pressurePoints = new float[4, 4];
                    // Offsets -1..2 take one cell before and two after the base cell, which
                    // surrounds the segment between ix and ix + 1.
                    for (int i = -1; i <= 2; ++i)
                    {
                        for (int j = -1; j <= 2; ++j)
                        {
                            // Clamp the indices to avoid out-of-bounds issues
                            int tmpX = Clamp(ix + i, 0, originalWidth - 1);
                            int tmpY = Clamp(iy + j, 0, originalHeight - 1);
                            // knownPressureData must be stored column by column and hold at least
                            // originalWidth * originalHeight values.
                            var inpIndex = From2DColumnByColumn(tmpX, tmpY, originalHeight);
                            pressurePoints[i + 1, j + 1] = knownPressureData[inpIndex]; // Access the known pressure data
                        }
                    }

                    // Interpolate the value at the fractional coordinates (fx, fy)
                    var outIndex = From2DColumnByColumn(x, y, newHeight);
                    // interpolatedData must already be allocated with newWidth * newHeight
                    // entries. It is written in place and never resized.
                    interpolatedData[outIndex] = BicubicInterpolate(pressurePoints, fx, fy);
                }
            }
        }

        // Function to perform bicubic interpolation on known points and fill a new data array
        public static void BicubicInterpolatePressureDataToSize2(
            float[] knownPressureData,            // Input known pressure values (e.g., 12x12)
            int originalWidth, int originalHeight,  // Original dimensions (12x12)
            float startX, float startY, float endX, float endY, float columnSpacing, float rowSpacing, // Additional parameters for positioning

            ref float[] interpolatedData, // Output interpolated pressure data
            int newWidth, int newHeight, // New dimensions for the interpolated grid
            ref int[] supportPointsPositions // All positions of support points in filled array
            )          
        {
            // round start and end offsets to whole elements
            var sx = (int)Math.Round(startX);
            // The margins are rounded to whole output cells. For newWidth 120, startX 9.6 and endX
            // 10.4, both round to 10, leaving nw = 100 interior columns.
            var sy = (int)Math.Round(startY);
            var ex = (int)Math.Round(endX);
            var ey = (int)Math.Round(endY);

            // calculate the size of the new array
            var nw = newWidth - (sx + ex);
            var nh = newHeight - (sy + ey);

            // if supportPointsPositions is null, create it
            if (supportPointsPositions == null)
            {
                // create the support points positions
                supportPointsPositions = new int[knownPressureData.Length * 2];
                int nIndex = 0;
                // loop through each support point and calculate the position in the new array
                for (int x = 0; x < originalWidth; x++)
                {
                    for (int y = 0; y < originalHeight; y++)
                    {
                        // calculate the position of the support point in the original array
                        float origX = x * columnSpacing;
                        float origY = y * rowSpacing;
                        // calculate the position of the support point in the new array
                        int newX = (int)Math.Round(origX * (nw - 1) / ((originalWidth - 1) * columnSpacing));
                        int newY = (int)Math.Round(origY * (nh - 1) / ((originalHeight - 1) * rowSpacing));

                        // set the support point position in the new array
                        supportPointsPositions[nIndex] = Clamp(sx + newX, 0, newWidth - 1);
                        supportPointsPositions[nIndex + 1] = Clamp(sy + newY, 0, newHeight - 1);

                        // increment the index for the next support point
                        nIndex += 2;
                    }
                }
            }

            // interpolate over all other array elements
            for (int x = sx; x < (newWidth - ex); x++)
            {
                // Only cells inside the rounded margins are written. Margin cells keep whatever
                // interpolatedData already held.
                for (int y = sy; y < (newHeight - ey); y++)
                {
                    // Calculate the tmporary exact point (x, y) in floating point coordinates within the original array 
                    // to be able to calculate the interpolation points in the original knownPressureData array
                    float tmpFloatX = x * columnSpacing * (originalWidth-1)/(nw-1);
                    float tmpFloatY = y * rowSpacing * (originalHeight-1)/(nh-1);

                    // Dividing by the spacing converts to sensor units, and the half-spacing shift
                    // moves the origin by half a cell. tmpFloatX = 1.5 * columnSpacing gives
                    // floatX = 1.0.
                    float floatX = (tmpFloatX - columnSpacing / 2) / columnSpacing;
                    float floatY = (tmpFloatY - rowSpacing / 2) / rowSpacing;

                    // Get the integer part of the coordinates, this defines the "base" pixel
                    int ix = (int)Math.Floor(floatX);
                    // Floor keeps negative positions correct. floatX = -0.5 gives ix = -1 and fx =
                    // 0.5, and the clamp below then falls back to the edge cells.
                    int iy = (int)Math.Floor(floatY);
                    // Get the fractional part (distance between known points)
                    float fx = floatX - ix;
                    float fy = floatY - iy;

                    // Extract the 4x4 neighborhood around the point for bicubic interpolation
                    float[,] pressurePoints = new float[4, 4];
                    for (int i = -1; i <= 2; ++i)
                    {
                        for (int j = -1; j <= 2; ++j)
                        {
                            // Clamp the indices to avoid out-of-bounds issues
                            int tmpX = Clamp(ix + i, 0, originalWidth - 1);
                            int tmpY = Clamp(iy + j, 0, originalHeight - 1);
                            var inpIndex = From2DColumnByColumn(tmpX, tmpY, originalHeight);
                            pressurePoints[i + 1, j + 1] = knownPressureData[inpIndex]; // Access the known pressure data
                        }
                    }

                    // Interpolate the value at the fractional coordinates (fx, fy)
                    var outIndex = From2DColumnByColumn(x, y, newHeight);

                    interpolatedData[outIndex] = BicubicInterpolate(pressurePoints, fx, fy);
                }
            }
        }

        // Function to perform bicubic interpolation on known points and fill a new data array
        public static void BicubicInterpolatePressureDataToSize3(
            float[] knownPressureData,            // Input known pressure values (e.g., 12x12)
            float[] sensorPositions,            // Sensor positions in float coordinates
            int originalWidth, int originalHeight,  // Original dimensions (12x12)
            ref float[] interpolatedData,         // Output interpolated pressure data
            int newWidth, int newHeight)          // New dimensions for the interpolated grid
        {
            // Loop through each pixel in the new image
            for (int x = 0; x < newWidth; x++)
            {
                for (int y = 0; y < newHeight; y++)
                {
                    // Calculate the exact point (x, y) in floating point coordinates within the original array
                    float floatX = (float)x / (newWidth - 1) * (originalWidth - 1);
                    float floatY = (float)y / (newHeight - 1) * (originalHeight - 1);

                    // calculate nearest sensor position
                    int nearestSensorIndex = 0;
                    // calculate the distance to the nearest sensor position
                    float distanceToNearestSensor = float.MaxValue;
                    // Linear search over every sensor for each output cell, costing newWidth *
                    // newHeight * originalWidth * originalHeight distance checks. sensorPositions
                    // holds x,y pairs and needs at least 2 * originalWidth * originalHeight
                    // entries.
                    for (int i = 0; i < originalWidth * originalHeight; i++)
                    {
                        float sensorX = sensorPositions[i * 2];
                        float sensorY = sensorPositions[i * 2 + 1];
                        float dist = (float)Math.Sqrt(Math.Pow(floatX - sensorX, 2) +
                                                      Math.Pow(floatY - sensorY, 2));
                        // Strictly less-than, so on equal distances the sensor with the lower
                        // index wins.
                        if (dist < distanceToNearestSensor)
                        {
                            distanceToNearestSensor = dist;
                            nearestSensorIndex = i;
                        }
                    }

                    // calculate the integer coordinates of the sensor position
                    int ix = nearestSensorIndex % originalWidth;
                    int iy = nearestSensorIndex / originalWidth;

                    // calculate the subpixel offsets
                    float fx = floatX - sensorPositions[nearestSensorIndex * 2];
                    float fy = floatY - sensorPositions[nearestSensorIndex * 2 + 1];
                    // keep the fractions in [0, 1) by stepping back to the lower neighbour
                    if (fx < 0) { ix -= 1; fx += 1; }
                    if (fy < 0) { iy -= 1; fy += 1; }

                    // Extract the 4x4 neighborhood around the point for bicubic interpolation
                    float[,] pressurePoints = new float[4, 4];
                    for (int i = -1; i <= 2; ++i)
                    {
                        for (int j = -1; j <= 2; ++j)
                        {
                            // Clamp the indices to avoid out-of-bounds issues
                            int tmpX = Clamp(ix + i, 0, originalWidth - 1);
                            int tmpY = Clamp(iy + j, 0, originalHeight - 1);
                            var inpIndex = From2DColumnByColumn(tmpX, tmpY, originalHeight);
                            pressurePoints[i + 1, j + 1] = knownPressureData[inpIndex]; // Access the known pressure data
                        }
                    }

                    // Interpolate the value at the fractional coordinates (fx, fy)
                    var outIndex = From2DColumnByColumn(x, y, newHeight);
                    interpolatedData[outIndex] = BicubicInterpolate(pressurePoints, fx, fy);
                }
            }
        }

        // Helper function to convert float coordinates to pixel coordinates
        public static (int, int) ConvertToPixelCoordinates(
            float floatX, float floatY,
            float maxWidth, float maxHeight,
            int pixelWidth, int pixelHeight)
        {
            // Upscale the float coordinates to the pixel grid
            int ix = (int)(floatX / maxWidth * pixelWidth); // Horizontal pixel position
            int iy = (int)(floatY / maxHeight * pixelHeight); // Vertical pixel position

            // Ensure the pixel coordinates stay within bounds
            int clampedX = Clamp(ix, 0, pixelWidth - 1);
            iy = Clamp(iy, 0, pixelHeight - 1);

            return (clampedX, iy);
        }

        // Helper function to clamp value between min and max bounds
        public static T Clamp<T>(T val, T min, T max) where T : IComparable<T>
        {
            // Assumes min <= max.
            if (val.CompareTo(min) < 0)
                return min;
            if (val.CompareTo(max) > 0)
                return max;
            return val;
        }

        public static long From2DColumnByColumn(int x, int y, int ydim)
        {
            // The product is computed in int and only then widened to long.
            return (x * ydim) + y;
        }
    }
}

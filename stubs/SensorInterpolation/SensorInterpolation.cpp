// Stand-in for the native SensorInterpolation.dll behind MeasuringComponents.ExternalSensorInterpolation.
// The five entry points of the original, in a plain form: the interpolation fills every output pixel
// from the given cell values by inverse distance weighting of the nSupport nearest cells (default 3);
// the bicubic entry point fills a grid from a regular grid of cell values (Catmull-Rom).
// Build: g++ -O2 -shared -fPIC -o libSensorInterpolation.so SensorInterpolation.cpp
#include <cmath>
#include <cstdlib>
#include <vector>
#include <algorithm>
#include <cstring>
#include <string>

#if defined(_WIN32)
#define SI_EXPORT extern "C" __declspec(dllexport)
#else
#define SI_EXPORT extern "C" __attribute__((visibility("default")))
#endif

namespace
{
    struct SensorInterpolation
    {
        std::vector<double> cellX;
        std::vector<double> cellY;
        double minX = 0.0;
        double minY = 0.0;
        double width = 0.0;    // extent of the contour in sensor units
        double height = 0.0;
        int pixelWidth = 0;
        int pixelHeight = 0;
        int support = 3;
    };

    // Builds the instance from x/y pairs; the contour gives the area that the output covers.
    SensorInterpolation* Create(const double* contour, int contourLength, const double* positions, int positionsLength,
                                int pixelHeight, int* pixelWidth, int support)
    {
        *pixelWidth = 0;
        if (contour == nullptr || positions == nullptr || contourLength < 6 || positionsLength < 2 ||
            (contourLength % 2) != 0 || (positionsLength % 2) != 0 || pixelHeight <= 0)
        {
            return nullptr;
        }

        double minX = contour[0], maxX = contour[0], minY = contour[1], maxY = contour[1];
        for (int i = 0; i < contourLength; i += 2)
        {
            minX = std::min(minX, contour[i]);
            maxX = std::max(maxX, contour[i]);
            minY = std::min(minY, contour[i + 1]);
            maxY = std::max(maxY, contour[i + 1]);
        }
        if (maxX - minX <= 0.0 || maxY - minY <= 0.0)
        {
            return nullptr;
        }

        SensorInterpolation* si = new SensorInterpolation();
        si->minX = minX;
        si->minY = minY;
        si->width = maxX - minX;
        si->height = maxY - minY;
        si->pixelHeight = pixelHeight;
        si->pixelWidth = (int)(pixelHeight * si->width / si->height);
        si->support = support > 0 ? support : 3;
        for (int i = 0; i < positionsLength; i += 2)
        {
            si->cellX.push_back(positions[i]);
            si->cellY.push_back(positions[i + 1]);
        }
        *pixelWidth = si->pixelWidth;
        return si;
    }

    // Reads all numbers of a text like "[1.5, 2, -3e1]".
    std::vector<double> ParseNumbers(const char* text, int length)
    {
        std::vector<double> values;
        if (text == nullptr)
        {
            return values;
        }
        std::string s(text, strnlen(text, (size_t)std::max(0, length)));
        const char* p = s.c_str();
        while (*p != '\0')
        {
            if ((*p >= '0' && *p <= '9') || *p == '-' || *p == '+' || *p == '.')
            {
                char* end = nullptr;
                double v = std::strtod(p, &end);
                if (end != p)
                {
                    values.push_back(v);
                    p = end;
                    continue;
                }
            }
            ++p;
        }
        return values;
    }

    float CubicInterpolate(float v0, float v1, float v2, float v3, float t)
    {
        float a = -0.5f * v0 + 1.5f * v1 - 1.5f * v2 + 0.5f * v3;
        float b = v0 - 2.5f * v1 + 2.0f * v2 - 0.5f * v3;
        float c = -0.5f * v0 + 0.5f * v2;
        return a * t * t * t + b * t * t + c * t + v1;
    }

    int Clamp(int v, int lo, int hi)
    {
        return v < lo ? lo : (v > hi ? hi : v);
    }
}

SI_EXPORT void* CreateSensorInterpolation(const float* contour, int contourLength, const float* positions, int positionsLength,
                                          int pixelHeightOfInterpolatedOutput, int* pixelWidthOfInterpolatedOutput, int nSupport)
{
    std::vector<double> c(contour, contour + std::max(0, contourLength));
    std::vector<double> p(positions, positions + std::max(0, positionsLength));
    return Create(c.data(), contourLength, p.data(), positionsLength, pixelHeightOfInterpolatedOutput, pixelWidthOfInterpolatedOutput, nSupport);
}

SI_EXPORT void* CreateSensorInterpolation2(const char* strJsonContour, int bufferSizeContour, const char* strJsonPositions, int bufferSizePositions,
                                           int pixelHeightOfInterpolatedOutput, int* pixelWidthOfInterpolatedOutput)
{
    std::vector<double> c = ParseNumbers(strJsonContour, bufferSizeContour);
    std::vector<double> p = ParseNumbers(strJsonPositions, bufferSizePositions);
    return Create(c.data(), (int)c.size(), p.data(), (int)p.size(), pixelHeightOfInterpolatedOutput, pixelWidthOfInterpolatedOutput, 3);
}

SI_EXPORT void DisposeSensorInterpolation(void* handle)
{
    delete static_cast<SensorInterpolation*>(handle);
}

// Output is column by column (index = x * height + y); pixel row y runs along the contour's Y axis.
SI_EXPORT int InterpolateSensorValues(void* handle, const float* cellValues, int cellValuesLength, float* pixelValues, int pixelValuesLength)
{
    SensorInterpolation* si = static_cast<SensorInterpolation*>(handle);
    if (si == nullptr || cellValues == nullptr || pixelValues == nullptr ||
        cellValuesLength != (int)si->cellX.size() || pixelValuesLength != si->pixelWidth * si->pixelHeight)
    {
        return 0;
    }

    int cellCount = cellValuesLength;
    int support = std::min(si->support, cellCount);
    std::vector<std::pair<double, int>> nearest((size_t)cellCount);
    for (int x = 0; x < si->pixelWidth; x++)
    {
        double sx = si->minX + (x + 0.5) * si->width / si->pixelWidth;
        for (int y = 0; y < si->pixelHeight; y++)
        {
            double sy = si->minY + (y + 0.5) * si->height / si->pixelHeight;
            for (int i = 0; i < cellCount; i++)
            {
                double dx = si->cellX[i] - sx;
                double dy = si->cellY[i] - sy;
                nearest[i] = std::make_pair(dx * dx + dy * dy, i);
            }
            std::partial_sort(nearest.begin(), nearest.begin() + support, nearest.end());

            double weightSum = 0.0;
            double valueSum = 0.0;
            float value = 0.0f;
            bool exact = false;
            for (int k = 0; k < support; k++)
            {
                if (nearest[k].first < 1e-12)
                {
                    value = cellValues[nearest[k].second];
                    exact = true;
                    break;
                }
                double w = 1.0 / nearest[k].first;
                weightSum += w;
                valueSum += w * cellValues[nearest[k].second];
            }
            if (!exact && weightSum > 0.0)
            {
                value = (float)(valueSum / weightSum);
            }
            pixelValues[(long)x * si->pixelHeight + y] = value;
        }
    }
    return 1;
}

// Grid in and out column by column; the rows/columns inside the rounded start/end offsets are filled.
SI_EXPORT void BicubicInterpolatePressureDataToSize(const float* knownPressureData, int originalWidth, int originalHeight,
                                                    float startX, float startY, float endX, float endY, float columnSpacing, float rowSpacing,
                                                    float* interpolatedData, int newWidth, int newHeight)
{
    if (knownPressureData == nullptr || interpolatedData == nullptr || originalWidth < 2 || originalHeight < 2)
    {
        return;
    }
    int sx = (int)std::lround(startX);
    int sy = (int)std::lround(startY);
    int ex = (int)std::lround(endX);
    int ey = (int)std::lround(endY);
    int nw = newWidth - (sx + ex);
    int nh = newHeight - (sy + ey);
    if (nw < 2 || nh < 2)
    {
        return;
    }

    for (int x = sx; x < newWidth - ex; x++)
    {
        for (int y = sy; y < newHeight - ey; y++)
        {
            float fxAll = (float)x * (originalWidth - 1) / (nw - 1);
            float fyAll = (float)y * (originalHeight - 1) / (nh - 1);
            float floatX = fxAll - 0.5f;
            float floatY = fyAll - 0.5f;
            int ix = (int)std::floor(floatX);
            int iy = (int)std::floor(floatY);
            float fx = floatX - ix;
            float fy = floatY - iy;

            float cols[4];
            for (int i = -1; i <= 2; i++)
            {
                int cx = Clamp(ix + i, 0, originalWidth - 1);
                float p[4];
                for (int j = -1; j <= 2; j++)
                {
                    int cy = Clamp(iy + j, 0, originalHeight - 1);
                    p[j + 1] = knownPressureData[cx * originalHeight + cy];
                }
                cols[i + 1] = CubicInterpolate(p[0], p[1], p[2], p[3], fy);
            }
            interpolatedData[x * newHeight + y] = CubicInterpolate(cols[0], cols[1], cols[2], cols[3], fx);
        }
    }
}

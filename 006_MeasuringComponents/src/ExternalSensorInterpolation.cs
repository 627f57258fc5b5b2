using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MeasuringComponents
{
    /// <summary>
    /// Provides interoperability with the external native library `SensorInterpolation.dll` that implements
    /// sensor interpolation functions using a C++ DLL.
    /// This class contains P/Invoke declarations for creating and disposing interpolation contexts and for
    /// performing interpolation of sensor cell values.
    /// </summary>
    public static class ExternalSensorInterpolation
    {
        /// <summary>
        /// Overloaded interface: Creates a CppSensorInterpolation instance.
        /// </summary>
        /// <param name="strJsonContour">Json serialized list of doubles (contour): x coordinate of point0, y coordinate of point0, x coordinate of point3, ...</param>
        /// <param name="bufferSizeContour">Number of characters in strJsonContour pointed to (length of string).</param>
        /// <param name="strJsonPositions">Json serialized list of doubles (positions): x coordinate of point0, y coordinate of point0, x coordinate of point3, ...</param>
        /// <param name="bufferSizePositions">Number of characters in strJsonPositions pointed to (length of string).</param>
        /// <param name="pixelHeightOfInterpolatedOutput">Height that is used to calculate the width of the interpolated output. The interpolation uses the (positions) bounding box's aspect ratio in order to calculate the width in pixels from the input pixel height.</param>
        /// <param name="pixelWidthOfInterpolatedOutput">On return, contains the calculated width in pixels of the interpolated output.</param>
        /// <returns>On return, an IntPtr to the internal interpolation data structure (or IntPtr.Zero on error).</returns>
        [DllImport("SensorInterpolation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateSensorInterpolation2(StringBuilder strJsonContour, int bufferSizeContour, StringBuilder strJsonPositions, int bufferSizePositions, int pixelHeightOfInterpolatedOutput, out int pixelWidthOfInterpolatedOutput);

        /// <summary>
        /// Interface method: Creates a CppSensorInterpolation instance.
        /// </summary>
        /// <param name="pArrXYPointsOfSensorContour">Pointer to an array of doubles (contour): x coordinate of point0, y coordinate of point0, x coordinate of point3, ...</param>
        /// <param name="nArrXYPointsOfSensorContourLength">Number of elements in double array pointed to (length of array) (must be even).</param>
        /// <param name="pArrXYPointsOfSensorPositions">Pointer to an array of doubles (positions): x coordinate of point0, y coordinate of point0, x coordinate of point3, ...</param>
        /// <param name="nArrXYPointsOfSensorPositionsLength">Number of elements in double array pointed to (length of array) (must be even).</param>
        /// <param name="pixelHeightOfInterpolatedOutput">Height that is used to calculate the width of the interpolated output. The interpolation uses the (positions) bounding box's aspect ratio in order to calculate the width in pixels from the input pixel height.</param>
        /// <param name="pixelWidthOfInterpolatedOutput">On return, contains the calculated width in pixels of the interpolated output.</param>
        /// <param name="nSupport">Controls the robustness and accuracy of the interpolation, and should generally be left as 3.</param>
        /// <returns>On return, an IntPtr to the internal interpolation data structure (or IntPtr.Zero on error).</returns>
        [DllImport("SensorInterpolation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateSensorInterpolation(IntPtr pArrXYPointsOfSensorContour, int nArrXYPointsOfSensorContourLength, IntPtr pArrXYPointsOfSensorPositions, int nArrXYPointsOfSensorPositionsLength, int pixelHeightOfInterpolatedOutput, out int pixelWidthOfInterpolatedOutput, int nSupport);

        /// <summary>
        /// DisposeSensorInterpolation:  Destroys a CppSensorInterpolation instance.
        /// </summary>
        /// <param name="pHandleSensorInterpolation">IntPtr from CreateSensorInterpolation.</param>
        [DllImport("SensorInterpolation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DisposeSensorInterpolation(IntPtr pHandleSensorInterpolation);

        /// <summary>
        /// InterpolateSensorValues:  Interpolates pixel values from sensor cell pressures.
        /// </summary>
        /// <param name="pHandleSensorInterpolation">IntPtr from CreateSensorInterpolation.</param>
        /// <param name="arrSensorCellValues">Array of raw sensor cell values.</param>
        /// <param name="nArrSensorCellValuesLength">Must be equal to the sensor's columns multiplied by rows.</param>
        /// <param name="arrInterpolatedPixelValues">OUT: array containing the interpolated pixel values.</param>
        /// <param name="nArrInterpolatedPixelValuesLength">Must be equal to the calculated width multiplued by the height used as an input to Create().</param>
        [DllImport("SensorInterpolation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool InterpolateSensorValues(IntPtr pHandleSensorInterpolation, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R4, SizeParamIndex = 2), In]float[] arrSensorCellValues, int nArrSensorCellValuesLength, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R4, SizeParamIndex = 4), Out, In]float[] arrInterpolatedPixelValues, int nArrInterpolatedPixelValuesLength);

        /// <summary>
        /// BicubicInterpolatePressureDataToSize:  Performs Bicubic Interpolation.
        /// </summary>
        [DllImport("SensorInterpolation.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void BicubicInterpolatePressureDataToSize(float[] knownPressureData, int originalWidth, int originalHeight, float startX, float startY, float endX, float endY, float columnSpacing, float rowSpacing, float[] interpolatedData, int newWidth, int newHeight);
    }
}

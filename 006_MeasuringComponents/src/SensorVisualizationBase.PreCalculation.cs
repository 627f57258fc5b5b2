#define SAVE_CENTER_INDICES // saves index of coordinate that is used as exact sensor center

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using VisuPress.Logging;
using Helpers;
using System.ComponentModel;
using Newtonsoft.Json;
using FtdiCommunication.MatrixSensor;

namespace MeasuringComponents
{
    public partial class SensorVisualizationBase : INotifyPropertyChanged
    {
        #region Methods
        #region remodeling MeasurementVisualization-Class
        /// <summary>
        /// Creates the x/y matrix.
        /// internal coordinates start left/top at 0/0
        /// </summary>
        /// <returns><c>true</c>, if x y matrix was created, <c>false</c> otherwise.</returns>
        [CLSCompliantAttribute(false)]
        protected virtual bool CreateXYMatrix(ushort[] pixelCoordinatesArray, float[] equalizedGridArray)
        {
            try
            {
#if SAVE_CENTER_INDICES
                var xFullIndicesList = new List<int>();
                var yFullIndicesList = new List<int>();
#endif
                var contourCoordinatesList = new List<Point2F>();
                var contourValuesList = new List<Point2F>();
                for (int j = 0; j < pixelCoordinatesArray.Length - PixelN; j++)
                {
                    // Storing pixel values in list like x: pixel, y: pixel
                    PixelCoordinatesList.Add(new Point2F(pixelCoordinatesArray[j], pixelCoordinatesArray[j + PixelN]));

                    // Correct pixel index value
                    var correctedPixelPoint = CorrectPixelOrientation(m_bMirrorInXDirection,
                                                                      m_bMirrorInYDirection,
                                                                      new Point2F(pixelCoordinatesArray[j], pixelCoordinatesArray[j + PixelN])
                                                                      );
                    MaskMatrix[(int)(correctedPixelPoint.X)][(int)(correctedPixelPoint.Y)] = true;
#if SAVE_CENTER_INDICES
                    xFullIndicesList.Add((int)(correctedPixelPoint.X));
                    yFullIndicesList.Add((int)(correctedPixelPoint.Y));
#endif
                    // Storing pixel coordinates in XYList
                    var p = new Point2F(equalizedGridArray[j], equalizedGridArray[j + PixelN]);
                    XYList.Add(p);
                    if (p.X > .96 && p.Y > .96)
                    {
                        contourValuesList.Add(p);
                        contourCoordinatesList.Add(correctedPixelPoint);
                    }

                    // Storing pixel coordinates squared coords in XY2List
                    XY2List.Add(new Point2F(p.X * p.X, p.Y * p.Y));
                    // Storing pixel coordinates cubed coords in XY3List
                    XY3List.Add(new Point2F(p.X * p.X * p.X, p.Y * p.Y * p.Y));
                }
#if SAVE_CENTER_INDICES
                GeneralMaskPixels = new CoordinateArray(xFullIndicesList, yFullIndicesList);
#endif

                // if Individual Sensor Coordinate File is not used
                if (SensorCoordinatesList?.Count == 0)
                {
                    m_lstSensorCoords_MonotonBicubicInterpolation = new List<Point2F>();
                    m_lstSensorCoordsValues = new List<Point2F>();
                    CalculateSensorValuePixelCoordinates(contourCoordinatesList, contourValuesList);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("CreateXYMatrix(...) failed!", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Create virtual sensir matrix using info read from file
        /// </summary>
        /// <returns>true if no problem occured</returns>
        /// <param name="virtSensorsArray">virtual sensors array.</param>
        [CLSCompliantAttribute(false)]
        protected virtual bool CreateVirtualSensorMatrix(float[] virtSensorsArray)
        {
            try
            {
                VirtualSensorsWeight = Helpers.JaggedArray.CreateJaggedArray<float[][]>(NVirtDim, 2);
                VirtualSensorsIndices = Helpers.JaggedArray.CreateJaggedArray<int[][]>(NVirtDim, 3);

                if (NVirtDim == 0 || virtSensorsArray.Length == 0)
                {
                    return true;
                }

                for (var y = 0; y < 4; y++)
                {
                    for (var x = 0; x < NVirtDim; x++)
                    {
                        // value in array is sorted in y order
                        int ind = (int)(ArrayIndex.From2D(x, y, NVirtDim));
                        if (y < 3)
                        {
                            // Sensor directly above, left and top left of depicted virtual sensor
                            VirtualSensorsIndices[x][y] = (int)(virtSensorsArray[ind]);
                        }
                        else
                        {
                            // Calculation of weight of a virtual sensor is based on the difference between value and average value at sensor indices in virtualSensorsIndices
                            // Therefore, only one value is stored and the second is calculated
                            // new_Value[n] = (1-Weight) * Index[n][0] + (Weight) * Index[n][1] 
                            VirtualSensorsWeight[x][0] = virtSensorsArray[ind];
                            VirtualSensorsWeight[x][1] = 1 - VirtualSensorsWeight[x][0];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("CreateVirtualSensorMatrix(...) failed!", e);
                return false;
            }
            return true;
        }
        #endregion
        #region remodeling: from MeasurementVisualization -Class
        public List<Point2F> SensorCoordinatesList
        {
            get
            {
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
                {
                    return m_lstSensorCoords_Interpolation;
                }
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
                {
                    return m_lstSensorCoords_Interpolation;
                }
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
                {
                    return m_lstSensorCoords_MonotonBicubicInterpolation;
                }
                return new List<Point2F>();
            }
        }

        public List<Point2F> SensorContourPointList
        {
            get
            {
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
                {
                    return m_lstContour_Interpolation;
                }
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
                {
                    return m_lstContour_Interpolation;
                }
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
                {
                    return new List<Point2F>();
                }
                return null;
            }
        }

        public List<Point2F> RealSensorCoordinatesList
        {
            get
            {
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
                {
                    if (m_lstRealSensorCoords_LineInterpolation != null && m_lstRealSensorCoords_LineInterpolation.Count != 0)
                    {
                        return m_lstRealSensorCoords_LineInterpolation;
                    }
                    else if (ContourAndTaxelFileSupported)
                    {
                        m_lstRealSensorCoords_LineInterpolation = ReadRealSensorCoordListFromResGCodeJsonFile(TaxelPositionsFilename);
                    }
                    else if (ContourAndTaxelSensorPropertySupported && SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter != null)
                    {
                        m_lstRealSensorCoords_LineInterpolation = SensorDataInfos
                                                                  .DeviceParameters
                                                                  .Sensor
                                                                  .GenericRenderParameter
                                                                  .TaxelPointListUnscaled
                                                                  .Select(it => new Point2F(it.X, it.Y))
                                                                  .ToList();

                    }
                    return m_lstRealSensorCoords_LineInterpolation;
                }
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
                {
                    if (m_lstRealSensorCoords_LineInterpolation != null && m_lstRealSensorCoords_LineInterpolation.Count != 0)
                    {
                        return m_lstRealSensorCoords_LineInterpolation;
                    }
                    else if (ContourAndTaxelFileSupported)
                    {
                        m_lstRealSensorCoords_LineInterpolation = ReadRealSensorCoordListFromResGCodeJsonFile(TaxelPositionsFilename);
                    }
                    else if (ContourAndTaxelSensorPropertySupported && SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter != null)
                    {
                        m_lstRealSensorCoords_LineInterpolation = SensorDataInfos
                                                                  .DeviceParameters
                                                                  .Sensor
                                                                  .GenericRenderParameter
                                                                  .TaxelPointListUnscaled
                                                                  .Select(it => new Point2F(it.X, it.Y))
                                                                  .ToList();

                    }
                    return m_lstRealSensorCoords_LineInterpolation;
                }
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
                {
                    return new List<Point2F>();
                }
                return null;
            }
        }

        public List<Point2F> RealSensorContourPointList
        {
            get
            {
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
                {
                    if (m_lstRealContourCoords_LineInterpolation != null && m_lstRealContourCoords_LineInterpolation.Count != 0)
                    {
                        return m_lstRealContourCoords_LineInterpolation;
                    }
                    else if (ContourAndTaxelFileSupported)
                    {
                        m_lstRealContourCoords_LineInterpolation = ReadRealContourListFromResGCodeJsonFile(ContourFilename);
                    }
                    else if (ContourAndTaxelSensorPropertySupported && SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter != null)
                    {
                        m_lstRealContourCoords_LineInterpolation = SensorDataInfos
                                                                   .DeviceParameters
                                                                   .Sensor
                                                                   .GenericRenderParameter
                                                                   .ContourPointListUnscaled
                                                                   .Select(it => new Point2F(it.X, it.Y))
                                                                   .ToList();

                    }
                    return m_lstRealContourCoords_LineInterpolation;
                }
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
                {
                    if (m_lstRealContourCoords_LineInterpolation != null && m_lstRealContourCoords_LineInterpolation.Count != 0)
                    {
                        return m_lstRealContourCoords_LineInterpolation;
                    }
                    else if (ContourAndTaxelFileSupported)
                    {
                        m_lstRealContourCoords_LineInterpolation = ReadRealContourListFromResGCodeJsonFile(ContourFilename);
                    }
                    else if (ContourAndTaxelSensorPropertySupported && SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter != null)
                    {
                        m_lstRealContourCoords_LineInterpolation = SensorDataInfos
                                                                   .DeviceParameters
                                                                   .Sensor
                                                                   .GenericRenderParameter
                                                                   .ContourPointListUnscaled
                                                                   .Select(it => new Point2F(it.X, it.Y))
                                                                   .ToList();

                    }
                    return m_lstRealContourCoords_LineInterpolation;
                }
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
                {
                    return new List<Point2F>();
                }
                return null;
            }
        }

        /// <summary>
        /// Creates the sensor coordinates list.
        /// used to read sensor coordinates which differ from a regular grid
        /// </summary>
        /// <returns><c>true</c>, if sensor coordinates list was created, <c>false</c> otherwise.</returns>
        /// <param name="sensorCoordinatesArray">Sensor coordinates array.</param>
        [CLSCompliantAttribute(false)]
        protected virtual bool CreateSensorCoordinatesList(float[] sensorCoordinatesArray)
        {
            try
            {
                if (sensorCoordinatesArray != null && sensorCoordinatesArray.Length == 3 * NDim)
                {
                    m_lstSensorCoords_MonotonBicubicInterpolation = new List<Point2F>(new Point2F[(int)NDim]);
                    for (var i = 0; i < NDim; i++)
                    {
                        var sensorIndex = (int)(sensorCoordinatesArray[i]);
                        if (sensorIndex < 0 || sensorIndex >= NDim)
                        {
                            throw new Exception("Unexpected sensor index!");
                        }

                        var lastPixelPoint = new Point2F(sensorCoordinatesArray[i + NDim], sensorCoordinatesArray[i + 2 * NDim]);
                        m_lstSensorCoords_MonotonBicubicInterpolation[sensorIndex] = CorrectPixelOrientation(m_bMirrorInXDirection,
                                                                                                   m_bMirrorInYDirection,
                                                                                                   lastPixelPoint);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogException("CreateSensorCoordinatesList(...) failed!", e);
            }
            return false;
        }

        /// <summary>
        /// Sets value to sensors coordinate values.
        /// </summary>
        /// <param name="candidatesCoords">Candidates coordinates.</param>
        /// <param name="candidatesVals">Candidates vals.</param>
        private void CalculateSensorValuePixelCoordinates(List<Point2F> candidatesCoords, List<Point2F> candidatesVals)
        {
            if (candidatesCoords.Count <= 0)
                return;

            var partitionedCandidateCoordinates = new List<List<Point2F>>();
            var partitionedCandidateValues = new List<List<Point2F>>();

            var conditionAchived = false;
            while(!conditionAchived)
            {
                // take first element as reference
                var referencePoint = candidatesCoords[0];
                var lstZW = new List<Point2F>();
                var lstZW2 = new List<Point2F>();
                var usedIndices = new List<int>();

                // check every element in the list
                for (int i = 0; i < candidatesCoords.Count; i++)
                {
                    Point2F point = candidatesCoords[i];
                    Point2F val = candidatesVals[i];

                    if (SensorVisualizationBase.IsInRangeOf(referencePoint, candidatesCoords[i], 10, SensorVisualizationBase.PointInRangeMatchOptions.Circle)
                        && !lstZW.Contains(point))
                    {
                        lstZW.Add(point);
                        lstZW2.Add(val);
                        usedIndices.Add(i);
                    }
                }
                partitionedCandidateCoordinates.Add(lstZW);

                // remove already used partition
                foreach (var item in lstZW)
                {
                    candidatesCoords.Remove(item);
                }

                // add used candidates values for later subsitution of pInList
                partitionedCandidateValues.Add(lstZW2);

                // remove already used partition
                for (int k = usedIndices.Count - 1; k >= 0; k--)
                {
                    candidatesVals.RemoveAt(usedIndices[k]);
                }

                //if list is empty abort loop
                if (candidatesCoords.Count == 0)
                {
                    conditionAchived = true;
                }
            }

            // determine representative sensor pixel of each area
            for(int l = 0; l < partitionedCandidateCoordinates.Count; l++)
            {
                var partition = partitionedCandidateCoordinates[l];
                var partitionValue = partitionedCandidateValues[l];
                int smallestIndex = 0;
                for (int i = 0; i < partition.Count; i++)
                {
                    if(partitionValue[smallestIndex].X < partitionValue[i].X)
                    {
                        if(partitionValue[smallestIndex].Y < partitionValue[i].Y)
                        {
                            smallestIndex = i;
                        }
                    }
                }
                m_lstSensorCoords_MonotonBicubicInterpolation.Add(partition[smallestIndex]);
                m_lstSensorCoordsValues.Add(partitionValue[smallestIndex]);
            }
        }

        /// <summary>
        /// Creates the quadrangle matrix.
        /// </summary>
        /// <returns><c>true</c>, if x y matrix was created, <c>false</c> otherwise.</returns>
        [CLSCompliantAttribute(false)]
        protected virtual bool CreateQuadrangleMatrix(uint[] quadrangleArray)
        {
            try
            {
                // Determine Quads for each centered Pixel
                // Starting at middle of first quadrangle (pixel A)
                QuadToSensorIndexMatrix = JaggedArray.CreateJaggedArray<uint[][]>((uint)QuadN, (uint)QuadrangleYDim);

                for (int i = 0; i < QuadN * 2; i++)
                {
                    if (i < QuadN)
                    {
                        QuadrangleStartList.Add(quadrangleArray[i]);
                    }
                    else
                    {
                        QuadrangleEndList.Add(quadrangleArray[i]);
                    }
                }
                for (var i = 0; i < QuadN; i++)
                {
                    for (var j = 0; j < QuadrangleYDim; j++)
                    {
                        // value in array is sorted in j order
                        long ind = ArrayIndex.From2D(i, j + 2, (uint)QuadN);
                        QuadToSensorIndexMatrix[i][j] = quadrangleArray[ind];


                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("PrepareQuadrangleMatrix(...) failed!", e);
                return false;
            }
            return true;
        }

        #endregion
        #region Virtual methods in MeasurementVisualization -Class

        /// <summary>
        /// Reads the sensors coordinates array.
        /// </summary>
        /// <returns>The sensors coordinates array.</returns>
        /// <param name="strFilename">String filename.</param>
        [CLSCompliantAttribute(false)]
        protected virtual float[] ReadSensorsCoordinatesArray(string strFilename)
        {
            return ReadFloatEqualizedGrid(strFilename);
        }

        /// <summary>
        /// Writes the sensors coordinates.
        /// </summary>
        /// <returns><c>true</c>, if sensors coordinates was written, <c>false</c> otherwise.</returns>
        /// <param name="strFilename">String filename.</param>
        /// <param name="lstCoordsToSave">Location/ pixel coordinates to save.</param>
        protected virtual bool WriteSensorsCoordinates(string strFilename, List<Point2U> lstCoordsToSave)
        {
            DateTime t0 = DateTime.Now;
            if (strFilename == null || strFilename.Length == 0)
            {
                return false;
            }

            try
            {
                System.Uri imageUri = new Uri(strFilename);

                using (BinaryWriter writer = new BinaryWriter(File.Open(strFilename, FileMode.Create)))
                {
                    for (var n = 0; n < lstCoordsToSave.Count; n++)
                    {
                        writer.Write((float)n);// Index k
                    }
                    for (var n = 0; n < lstCoordsToSave.Count; n++)
                    {
                        writer.Write((float)lstCoordsToSave[n].X);
                    }
                    for (var n = 0; n < lstCoordsToSave.Count; n++)
                    {
                        writer.Write((float)lstCoordsToSave[n].Y);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException("WriteSensorsCoordinates(...) failed!", e);
            }
            return false;
        }


        /// <summary>
        /// return read array from file containing virtual sensor informations
        /// 12 float values of each sensor are stored
        /// [0-2]: indices of most common sensor sensor value
        /// [3]: dithering fraction
        /// [4-7]: indices of sensor value below to determine the pixel slope
        /// [8]: distribution factor
        /// [9-11]: indices of sensor value left to determine the pixel slope
        /// </summary>
        /// <returns>The virtual sensors array.</returns>
        /// <param name="strFilename">String filename.</param>
        [CLSCompliantAttribute(false)]
        protected virtual float[] ReadVirtualSensorsArray(string strFilename)
        {
            return ReadFloatEqualizedGrid(strFilename);
        }


        /// <summary>
        /// Reads the equalized grid array.
        /// </summary>
        /// <returns>array containing float values</returns>
        /// <param name="strFilename">String filename.</param>
        [CLSCompliantAttribute(false)]
        protected virtual float[] ReadFloatEqualizedGrid(string strFilename)
        {
            DateTime t0 = DateTime.Now;
            float[] returnArray = null;

            if (strFilename == null || strFilename.Length == 0)
            {
                return new float[0];
            }

            try
            {
                System.Uri src = new Uri(FileAndFolderHelper.GetAssemblyResourceFilePath(strFilename));
                System.Windows.Resources.StreamResourceInfo resource = Application.GetResourceStream(src);
                using (BinaryReader br = new BinaryReader(resource.Stream))
                {
                    var size = br.BaseStream.Length / 4;
                    returnArray = new float[size];

                    // reads binary file static sized to float
                    try
                    {
                        br.BaseStream.Position = 0;

                        for (long i = 0; i < size; i++)
                        {
                            returnArray[i] = br.ReadSingle();
                        }
                    }
                    catch (EndOfStreamException e)
                    {
                        Logger.LogException("ReadFloatEqualizedGrid(...) failed! unexpected end of file !", e);
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(string.Format("ReadFloatEqualizedGrid(...) failed! Can not load resource file '{0}' !", strFilename), e);
                return null;
            }

            var diffInMilliSec = (DateTime.Now - t0).TotalMilliseconds;

            return returnArray;
        }


        /// <summary>
        /// Reads the quadrangle list.
        /// </summary>
        /// <returns>array containing unsigned int values</returns>
        /// <param name="strFilename">String filename.</param>
        [CLSCompliantAttribute(false)]
        protected virtual uint[] ReadQuadrangleList(string strFilename)
        {
            DateTime t0 = DateTime.Now;
            uint[] returnArray = null;

            if (strFilename == null || strFilename.Length == 0)
            {
                return new uint[0];
            }

            try
            {
                System.Uri src = new Uri(FileAndFolderHelper.GetAssemblyResourceFilePath(strFilename));
                System.Windows.Resources.StreamResourceInfo resource = Application.GetResourceStream(src);
                using (BinaryReader br = new BinaryReader(resource.Stream))
                {
                    var size = br.BaseStream.Length / 4;
                    returnArray = new uint[size];

                    // reads binary file static sized to uint
                    try
                    {
                        br.BaseStream.Position = 0;

                        for (long i = 0; i < size; i++)
                        {
                            returnArray[i] = br.ReadUInt32();
                        }
                    }
                    catch (EndOfStreamException e)
                    {
                        Logger.LogException("ReadQuadrangleList(...) failed! unexpected end of file !", e);
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(string.Format("ReadQuadrangleList(...) failed! Can not load resource file '{0}' !", strFilename), e);
                return null;
            }

            var diffInMilliSec = (DateTime.Now - t0).TotalMilliseconds;

            return returnArray;
        }


        /// <summary>
        /// Reads the pixel coordinates array.
        /// </summary>
        /// <returns>array containing unsigned short values</returns>
        /// <param name="strFilename">String filename.</param>
        [CLSCompliantAttribute(false)]
        protected virtual ushort[] ReadPixelCoordinatesArray(string strFilename)
        {
            DateTime t0 = DateTime.Now;
            ushort[] returnArray = null;

            if (strFilename == null || strFilename.Length == 0)
            {
                return new ushort[0];
            }

            try
            {
                System.Uri src = new Uri(FileAndFolderHelper.GetAssemblyResourceFilePath(strFilename));
                System.Windows.Resources.StreamResourceInfo resource = Application.GetResourceStream(src);
                using (BinaryReader br = new BinaryReader(resource.Stream))
                {
                    var size = br.BaseStream.Length / 2;
                    returnArray = new ushort[size];

                    // reads binary file static sized to ushort
                    try
                    {
                        br.BaseStream.Position = 0;

                        for (long i = 0; i < size; i++)
                        {
                            returnArray[i] = br.ReadUInt16();
                        }
                    }
                    catch (EndOfStreamException e)
                    {
                        Logger.LogException("ReadPixelCoordinatesArray(...) failed! unexpected end of file !", e);
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(string.Format("ReadPixelCoordinatesArray(...) failed! Can not load resource file '{0}' !", strFilename), e);
                return null;
            }

            var diffInMilliSec = (DateTime.Now - t0).TotalMilliseconds;
            return returnArray;
        }

        #endregion
        #region Retrieving values from matrix
        public float SensorValueOnPixel(Point2U pixel, float minScale, float maxScale) //virtPixel Matrix
        {
            if ((pixel.X >= XDim) || (pixel.Y >= YDim))
            {
                return 0.0f;
            }
            if (m_CurrentCompletePixelSensorValueMatrix == null)
            {
                return 0.0f;
            }

            if (RotationAngle == 0)//If no rotation is required just use simple sensorvalue array
            {
                return m_CurrentCompletePixelSensorValueMatrix[(int)pixel.X][(int)pixel.Y];
            }
            else
            {
                return RotatedJaggedArray(ref m_CurrentCompletePixelSensorValueMatrix)[(int)pixel.X][(int)pixel.Y];
            }
        }

        /// <summary>
        /// Generates new jaged array which is the matrix of sensorvalues with determined rotation
        /// </summary>
        /// <returns>The new jaggedArray</returns>
        private float[][] RotatedJaggedArray(ref float[][] input)
        {
            var d = RotationAngle % 360;
            switch (d)
            {
                case 90:
                case -270:
                    int length_1 = (int)input.Length;
                    int length_2_1 = (int)input[0].Length;
                    float[][] returnValue1 = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)length_2_1, (uint)length_1);
                    for (int i = 0; i < length_1; i++)
                    {
                        for (int j = 0; j < length_2_1; j++)
                        {
                            returnValue1[j][length_1 - 1 - i] = input[i][j];
                        }
                    }
                    return returnValue1;
                case 180:
                case -180:
                    int length_2 = (int)input.Length;
                    int length_2_2 = (int)input[0].Length;
                    float[][] returnValue2 = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)length_2, (uint)length_2_2);
                    for (int i = 0; i < length_2; i++)
                    {
                        for (int j = 0; j < length_2_2; j++)
                        {
                            returnValue2[length_2 - 1 - i][length_2_2 - 1 - j] = input[i][j];
                        }
                    }
                    return returnValue2;
                case 270:
                case -90:
                    int length_3 = (int)input.Length;
                    int length_2_3 = (int)input[0].Length;
                    float[][] returnValue3 = Helpers.JaggedArray.CreateJaggedArray<float[][]>((uint)length_2_3, (uint)length_3);
                    for (int i = 0; i < length_3; i++)
                    {
                        for (int j = 0; j < length_2_3; j++)
                        {
                            returnValue3[length_2_3 - 1 - j][i] = input[i][j];
                        }
                    }
                    return returnValue3;
                case 0:
                    int length_0 = (int)XDim;
                    float[][] returnValue = Helpers.JaggedArray.CreateJaggedArray<float[][]>(XDim, YDim);
                    for (int i = 0; i < length_0; i++)
                    {
                        input[i].CopyTo(returnValue[i], 0);
                    }
                    return returnValue;
                default:
                    throw new ArgumentException("Only 90°-Steps allowed!");
            }
        }

        #endregion
        #endregion
    }
}

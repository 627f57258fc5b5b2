/*
 * Sets up a native Koehler-line interpolation for the sensor on a background task. It takes
 * contour and taxel point arrays from JSON files or from the device's generic render parameters,
 * pins them and asks the native side for a handle and a render width at a fixed height. On success
 * it resizes XDim, YDim and NDim, sets the mirror flags and then builds a mask matrix from the
 * scaled contour. Missing filenames, empty arrays, a zero handle or a zero width make it return
 * false.
 */
using System;
using System.ComponentModel;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System.Linq;
using System.Threading.Tasks;
using VisuPress.Logging;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using FtdiCommunication.MatrixSensor.Pressure;

namespace MeasuringComponents
{
    public partial class SensorVisualizationBase : INotifyPropertyChanged
    {
        /// <summary>Indicates the enumeration which holds the differen options to check points be within the pressure matrix.</summary>
        [DataContractAttribute()]
        public enum PointInRangeMatchOptions
        {
            /// <summary> x and y coordinates need to be matching the sensorcell values.</summary>
            [EnumMember(), DescriptionAttribute("Sqare")]
            Sqare,
            /// <summary> The center coordinate is sufficient to be within the pressure matrix.</summary>
            [EnumMember(), DescriptionAttribute("Circle")]
            Circle
        }

        protected async Task<bool> Initialize_KoehlerLineInterpolation()
        {
            // renderWidth is set only through the native call's out parameter; renderHeight comes
            // from the current YDim, so YDim must hold the target height before this runs.
            int renderWidth = 0;
            int renderHeight = (int)YDim;
            bool initialized = false;
            try
            {
                initialized = await Task.Run(() =>
                {
                    float[] contourPoints = new float[0];
                    // The field is reset first so that the non-empty check further down cannot
                    // pick up arrays from an earlier call when neither source supplies data.
                    m_arrXYSensorCellPositions = new float[0];
                    if (ContourAndTaxelFileSupported)
                    {
                        // A null filename ends the task with false, so mask creation is skipped.
                        if (ContourFilename == null)
                            return false;
                        contourPoints = ReadContourPointArrayFromResGCodeJsonFile(ContourFilename);
                        if (TaxelPositionsFilename == null)
                            return false;
                        m_arrXYSensorCellPositions = ReadSensorcellPointArrayFromResGCodeJsonFile(TaxelPositionsFilename);
                        if (contourPoints.Length != 0 && m_arrXYSensorCellPositions.Length != 0)
                        {
                            m_lstSensorCoords_Interpolation = ReadScaledSensorCoordListFromResGCodeJsonFile(TaxelPositionsFilename, renderHeight);
                            m_lstContour_Interpolation = ReadScaledContourListFromResGCodeJsonFile(ContourFilename, renderHeight);
                        }
                    }
                    else if (ContourAndTaxelSensorPropertySupported && SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter != null)
                    {
                        IGenericRenderParameters renderParameters = (IGenericRenderParameters)SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter;
                        // The arrays are copied, so the buffers pinned and handed to native code
                        // below are separate from the render-parameter arrays.
                        contourPoints = new float[renderParameters.ContourPointArray.Length];
                        renderParameters.ContourPointArray.CopyTo(contourPoints, 0);
                        m_arrXYSensorCellPositions = new float[renderParameters.TaxelPointArray.Length];
                        renderParameters.TaxelPointArray.CopyTo(m_arrXYSensorCellPositions, 0);
                        m_lstSensorCoords_Interpolation = renderParameters.TaxelPointListScaled.Select(it => new Point2F(it.X, it.Y)).ToList();
                        m_lstContour_Interpolation = renderParameters.ContourPointListScaled.Select(it => new Point2F(it.X, it.Y)).ToList();
                    }

                    if (contourPoints.Length != 0 && m_arrXYSensorCellPositions.Length != 0)
                    {
                        unsafe
                        {
                            // fixed pins both arrays so the garbage collector cannot move them
                            // while their addresses are passed as IntPtr. The lengths passed are
                            // float counts, not point counts.
                            fixed (float* contour = contourPoints, cells = m_arrXYSensorCellPositions)
                            {
                                KoehlerLineInterpolationHandle = ExternalSensorInterpolation.CreateSensorInterpolation((IntPtr)contour, contourPoints.Length, (IntPtr)cells, m_arrXYSensorCellPositions.Length, renderHeight, out renderWidth, NSupport);
                            }
                        }
                    }

                    // Both conditions must hold. A valid handle with a returned width of 0 still
                    // fails.
                    if (KoehlerLineInterpolationHandle != IntPtr.Zero && renderWidth > 0)
                    {
                        XDim = (uint)renderWidth;
                        YDim = (uint)renderHeight;
                        // NDim becomes the number of scaled taxel points, not the raw float count.
                        NDim = (uint)m_lstSensorCoords_Interpolation.Count;
                        KoehlerLineMirrorX = false;
                        // Y is always mirrored. X is mirrored only for sensor types 2 or 8 at
                        // position 0.
                        KoehlerLineMirrorY = true;
                        if ((SensorDataInfos.SensorTypeId == 2 || SensorDataInfos.SensorTypeId == 8) && SensorPositionId == 0)
                        {
                            KoehlerLineMirrorX = true;
                        }
                        return true;
                    }
                    return false;
                });

                if (initialized)
                {
                    // The mask is built after the task finishes, and its result becomes the
                    // method's final result.
                    initialized = CreateMaskMatrix(m_lstContour_Interpolation, renderWidth, renderHeight);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown, and the method still returns the
                // current value of initialized.
                await Logger.LogExceptionAsync("Initialize_KoehlerLineInterpolation(...) failed!", ex);
            }
            return initialized;
        }
    }
}

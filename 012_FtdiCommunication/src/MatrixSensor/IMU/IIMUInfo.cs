/*
 * Exposes the IMU versions an implementation reports as supported.
 */
namespace FtdiCommunication.MatrixSensor.IMU
{
    public interface IIMUInfo
    {
        string[] IMUSupportedVersion { get; }
    }
}

/*
 * Decodes and encodes a client's IMU frame, which is a run of 4-byte floats in the link's byte
 * order. The vectors are laid out in the order of the request bits, and the temperature comes
 * last. The raw-data constructor and GetRawDataAsByteArray walk the same RequestedVectors
 * sequence, so reading and writing agree on the layout whenever they share a request.
 * GetIMURawDataByteLength gives the frame size for a request, and the live-frame delivery uses it
 * to split the IMU bytes off the end of a pressure frame. IMUValues allocates every vector up
 * front, so vectors that were not requested stay zero instead of null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using VisuPress.CoreTypes;
using VisuPress.DataTransfer;

namespace FtdiCommunication.MatrixSensor.IMU
{
    /// <summary>
    /// A vector of IMU values; ToString gives the components separated by ';' (one CSV column each).
    /// </summary>
    public class IMUVector
    {
        /// <summary>
        /// Allocated once with a fixed length; Read and Write fill it in place.
        /// </summary>
        public float[] Values { get; private set; }

        public IMUVector(int length)
        {
            Values = new float[length];
        }

        /// <summary>
        /// X, Y and Z cover only the first three components, so the fourth quaternion component is
        /// reachable only through Values.
        /// </summary>
        public float X { get { return Values[0]; } }
        public float Y { get { return Values[1]; } }
        public float Z { get { return Values[2]; } }

        /// <summary>
        /// Each component uses the same format and provider, e.g. {1, 2.5, -3} with "G" and the
        /// invariant culture gives "1;2.5;-3".
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Join(";", Values.Select(v => v.ToString(format, formatProvider)));
        }

        public override string ToString()
        {
            // Uses the current culture, so the decimal separator depends on the machine.
            return ToString("G", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// The IMU values of one frame; only the requested ones are filled.
    /// </summary>
    public class IMUValues
    {
        /// <summary>
        /// These lengths (3, and 4 for the quaternion) must match the counts in
        /// GetIMURawDataByteLength, or the decoder and the frame size disagree.
        /// </summary>
        public IMUVector Acceleration { get; } = new IMUVector(3);
        public IMUVector MagneticFieldStrength { get; } = new IMUVector(3);
        public IMUVector AngularRate { get; } = new IMUVector(3);
        public IMUVector EulerAngles { get; } = new IMUVector(3);
        public IMUVector Quaternion { get; } = new IMUVector(4);
        public IMUVector LinearAcceleration { get; } = new IMUVector(3);
        public IMUVector GravityVector { get; } = new IMUVector(3);
        public float Temperature { get; set; }
    }

    /// <summary>
    /// One IMU frame of a client, decoded from the raw float values the client sends in the link's
    /// byte order and in the order of the IMUDataRequest bits.
    /// </summary>
    public class MatrixIMUData
    {
        public IMUDataRequest Request { get; private set; }
        public IMUValues Data { get; } = new IMUValues();

        public MatrixIMUData()
        {
            Request = new IMUDataRequest();
        }

        /// <summary>
        /// A null request becomes an empty one, so nothing is read and Data stays zero. rawData
        /// must hold at least GetIMURawDataByteLength(request) bytes, or ReadFloat throws
        /// IndexOutOfRangeException. With Acceleration plus Temperature, bytes 0 to 11 are the
        /// acceleration and bytes 12 to 15 the temperature.
        /// </summary>
        public MatrixIMUData(byte[] rawData, IMUDataRequest request)
        {
            Request = request ?? new IMUDataRequest();
            int offset = 0;
            // Each Read returns the offset just past its vector, which is where the next one
            // starts.
            foreach (IMUVector vector in RequestedVectors())
                offset = Read(rawData, offset, vector);
            // The temperature is read at the offset left after all the vectors.
            if (Request.Temperature) Data.Temperature = ReadFloat(rawData, offset);
        }

        /// <summary>
        /// The requested vectors in the order of the raw frame; the temperature follows them.
        /// </summary>
        private IEnumerable<IMUVector> RequestedVectors()
        {
            // This order defines the wire layout for both decoding and encoding; reordering it
            // shifts every value that follows.
            if (Request.Acceleration) yield return Data.Acceleration;
            if (Request.MagneticFieldStrength) yield return Data.MagneticFieldStrength;
            if (Request.AngularRate) yield return Data.AngularRate;
            if (Request.EulerAngles) yield return Data.EulerAngles;
            if (Request.Quaternion) yield return Data.Quaternion;
            if (Request.LinearAcceleration) yield return Data.LinearAcceleration;
            if (Request.GravityVector) yield return Data.GravityVector;
        }

        /// <summary>
        /// Advances 4 bytes per component, e.g. a quaternion starting at 12 ends at 28.
        /// </summary>
        private static int Read(byte[] rawData, int offset, IMUVector vector)
        {
            for (int i = 0; i < vector.Values.Length; i++, offset += 4)
                vector.Values[i] = ReadFloat(rawData, offset);
            return offset;
        }

        /// <summary>
        /// Mirrors Read exactly, so encoded frames decode back to the same values.
        /// </summary>
        private static int Write(byte[] rawData, int offset, IMUVector vector)
        {
            for (int i = 0; i < vector.Values.Length; i++, offset += 4)
                Buffer.BlockCopy(FloatBytes(vector.Values[i]), 0, rawData, offset, 4);
            return offset;
        }

        private static float ReadFloat(byte[] rawData, int offset)
        {
            // The four bytes are copied so the conversion starts at index 0. The same byte-order
            // flag is used in FloatBytes.
            return TransferData.ConvertBytesTo<float>(new[] { rawData[offset], rawData[offset + 1], rawData[offset + 2], rawData[offset + 3] }, 0, BaseConstants.CommunicationIsBigEndian);
        }

        private static byte[] FloatBytes(float value)
        {
            return TransferData.ConvertToBytesFrom<float>(value, BaseConstants.CommunicationIsBigEndian);
        }

        /// <summary>
        /// The frame as raw bytes in the layout the (byte[], IMUDataRequest) constructor reads;
        /// GetIMURawDataByteLength(Request) long.
        /// </summary>
        public byte[] GetRawDataAsByteArray()
        {
            // The buffer is sized exactly for the request, which is the space the writes below
            // fill.
            byte[] rawData = new byte[GetIMURawDataByteLength(Request)];
            int offset = 0;
            foreach (IMUVector vector in RequestedVectors())
                offset = Write(rawData, offset, vector);
            if (Request.Temperature) Buffer.BlockCopy(FloatBytes(Data.Temperature), 0, rawData, offset, 4);
            return rawData;
        }

        /// <summary>
        /// Bytes of one raw frame for the request: 4 per float value.
        /// </summary>
        public static int GetIMURawDataByteLength(IMUDataRequest request)
        {
            // A null request counts as zero IMU bytes, so a frame decoded without a request is
            // treated as all cell data.
            if (request == null)
                return 0;
            int floats = 0;
            if (request.Acceleration) floats += 3;
            if (request.MagneticFieldStrength) floats += 3;
            if (request.AngularRate) floats += 3;
            if (request.EulerAngles) floats += 3;
            if (request.Quaternion) floats += 4;
            if (request.LinearAcceleration) floats += 3;
            if (request.GravityVector) floats += 3;
            if (request.Temperature) floats += 1;
            // For example, Acceleration, Quaternion and Temperature give 3+4+1 = 8 floats, which
            // is 32 bytes; all eight bits give 23 floats, which is 92 bytes.
            return floats * 4;
        }

        #region Flat values (seat mat IMU control)

        public long TimeStamp { get; set; }
        public string SensorId { get; set; } = "";
        /// <summary>
        /// These read straight from the vectors and are zero when that value was not requested.
        /// </summary>
        public float LinAccX { get { return Data.LinearAcceleration.Values[0]; } }
        public float LinAccY { get { return Data.LinearAcceleration.Values[1]; } }
        public float LinAccZ { get { return Data.LinearAcceleration.Values[2]; } }
        public float AngVelX { get { return Data.AngularRate.Values[0]; } }
        public float AngVelY { get { return Data.AngularRate.Values[1]; } }
        public float AngVelZ { get { return Data.AngularRate.Values[2]; } }
        public float TempData { get { return Data.Temperature; } }
        /// <summary>Magnitude of the acceleration in g.</summary>
        public float GForceData
        {
            get
            {
                float[] a = Data.Acceleration.Values;
                // Divides by standard gravity, so (0, 0, 9.80665) gives 1.0.
                return (float)(Math.Sqrt(a[0] * a[0] + a[1] * a[1] + a[2] * a[2]) / 9.80665);
            }
        }

        #endregion
    }
}

namespace FtdiCommunication.MatrixSensor.IMU
{
    /// <summary>
    /// Which IMU values a client sends with each frame; one bit per value in the request byte,
    /// in the order the values follow each other in the raw frame.
    /// </summary>
    public class IMUDataRequest
    {
        public bool Acceleration { get; set; }
        public bool MagneticFieldStrength { get; set; }
        public bool AngularRate { get; set; }
        public bool EulerAngles { get; set; }
        public bool Quaternion { get; set; }
        public bool LinearAcceleration { get; set; }
        public bool GravityVector { get; set; }
        public bool Temperature { get; set; }

        public IMUDataRequest()
        {
        }

        public IMUDataRequest(byte bitMask)
        {
            Acceleration = (bitMask & 0x01) != 0;
            MagneticFieldStrength = (bitMask & 0x02) != 0;
            AngularRate = (bitMask & 0x04) != 0;
            EulerAngles = (bitMask & 0x08) != 0;
            Quaternion = (bitMask & 0x10) != 0;
            LinearAcceleration = (bitMask & 0x20) != 0;
            GravityVector = (bitMask & 0x40) != 0;
            Temperature = (bitMask & 0x80) != 0;
        }

        public byte GetAsBitMaskByte()
        {
            byte mask = 0;
            if (Acceleration) mask |= 0x01;
            if (MagneticFieldStrength) mask |= 0x02;
            if (AngularRate) mask |= 0x04;
            if (EulerAngles) mask |= 0x08;
            if (Quaternion) mask |= 0x10;
            if (LinearAcceleration) mask |= 0x20;
            if (GravityVector) mask |= 0x40;
            if (Temperature) mask |= 0x80;
            return mask;
        }
    }
}

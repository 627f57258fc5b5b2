using System;
using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Data class definition of a single Reference point in a normalized coordinate
    /// system. The coordinates of this class have the following meaning:
    /// 
    /// X = the time axis of the diagram
    /// Y = the pressure axis of a respective measurement channel
    /// 
    /// </summary>
    [DataContract(Name = "ReferencePoint")]
    public class ReferencePoint
    {
        [DataMember(Name = "X")]
        public float X { get; set; }

        [DataMember(Name = "Y")]
        public float Y { get; set; }

        public ReferencePoint() {}

        public ReferencePoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Up to two decimals in the current culture, e.g. (1.5, 2); the decimal separator may
        /// vary.
        /// </summary>
        public override string ToString()
        {
            return String.Format("({0:0.##}, {1:0.##})", X, Y);
        }

        #region Operator overloads...

        public static ReferencePoint operator +(ReferencePoint a, ReferencePoint b) {
            return new ReferencePoint(a.X + b.X, a.Y + b.Y);
        }

        public static ReferencePoint operator -(ReferencePoint a, ReferencePoint b) {
            return new ReferencePoint(a.X - b.X, a.Y - b.Y);
        }

        public static ReferencePoint operator *(ReferencePoint a, float factor) {
            return new ReferencePoint(a.X * factor, a.Y * factor);
        }

        public static ReferencePoint operator /(ReferencePoint a, float divisor) {
            return new ReferencePoint(a.X / divisor, a.Y / divisor);
        }

        public override bool Equals(object obj)
        {
            if (obj is ReferencePoint) {
                ReferencePoint point = (ReferencePoint)obj;
                // Exact float comparison: values differing only by rounding are unequal, and NaN
                // never equals itself.
                return (X == point.X && Y == point.Y);
            }

            return false;
        }

        /// <summary>
        /// Built from the same X and Y as Equals, so equal points hash alike; a point moved inside
        /// a hash set is lost.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + X.GetHashCode();
            hash = hash * 23 + Y.GetHashCode();
            return hash;
        }

        #endregion
    }

}

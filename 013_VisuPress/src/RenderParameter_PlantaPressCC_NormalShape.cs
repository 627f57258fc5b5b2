/*
 * Left and right normal-shape render parameters for the PlantaPress CC device, taking all
 * behaviour from the matching V30 normal-shape types. Each Clone goes through the copy
 * constructor, which hands the source to base, so a clone keeps the exact CC subclass.
 */
using FtdiCommunication.MatrixSensor.Pressure.PlantaPress;

namespace VisuPress
{
    public class RenderParameter_PlantaPressCC_NormalShapeV10_Left : RenderParameter_PlantaPress_NormalShapeV30_Left
    {
        #region CTOR
        public RenderParameter_PlantaPressCC_NormalShapeV10_Left() : base() { }
        /// <summary>
        /// The source must already be this left CC type; base(other) does the copying.
        /// </summary>
        public RenderParameter_PlantaPressCC_NormalShapeV10_Left(RenderParameter_PlantaPressCC_NormalShapeV10_Left other) : base(other) { }
        #endregion

        #region Public METHODS
        public override object Clone()
        {
            return new RenderParameter_PlantaPressCC_NormalShapeV10_Left(this);
        }
        #endregion
    }

    public class RenderParameter_PlantaPressCC_NormalShapeV10_Right : RenderParameter_PlantaPress_NormalShapeV30_Right
    {
        #region CTOR
        public RenderParameter_PlantaPressCC_NormalShapeV10_Right() : base() { }
        /// <summary>
        /// As on the left side, the copying is left to the base copy constructor of the V30 right
        /// type.
        /// </summary>
        public RenderParameter_PlantaPressCC_NormalShapeV10_Right(RenderParameter_PlantaPressCC_NormalShapeV10_Right other) : base(other) { }
        #endregion

        #region Public METHODS
        public override object Clone()
        {
            return new RenderParameter_PlantaPressCC_NormalShapeV10_Right(this);
        }
        #endregion
    }
}

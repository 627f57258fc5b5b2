/*
 * Left and right wide-shape render parameters for the PlantaPress CC device, built entirely on the
 * V30 wide-shape types. Clone calls the copy constructor, which passes the source to base for
 * copying, so a clone stays of the exact CC class.
 */
using FtdiCommunication.MatrixSensor.Pressure.PlantaPress;

namespace VisuPress
{
    public class RenderParameter_PlantaPressCC_WideShapeV10_Left : RenderParameter_PlantaPress_WideShapeV30_Left
    {
        #region CTOR
        public RenderParameter_PlantaPressCC_WideShapeV10_Left() : base() { }
        /// <summary>
        /// Only a left CC wide-shape source is accepted here; the base constructor does the
        /// copying.
        /// </summary>
        public RenderParameter_PlantaPressCC_WideShapeV10_Left(RenderParameter_PlantaPressCC_WideShapeV10_Left other) : base(other) { }
        #endregion

        #region Public METHODS
        public override object Clone()
        {
            return new RenderParameter_PlantaPressCC_WideShapeV10_Left(this);
        }
        #endregion
    }

    public class RenderParameter_PlantaPressCC_WideShapeV10_Right : RenderParameter_PlantaPress_WideShapeV30_Right
    {
        #region CTOR
        public RenderParameter_PlantaPressCC_WideShapeV10_Right() : base() { }
        /// <summary>
        /// The right variant copies the same way, through the V30 right base constructor.
        /// </summary>
        public RenderParameter_PlantaPressCC_WideShapeV10_Right(RenderParameter_PlantaPressCC_WideShapeV10_Right other) : base(other) { }
        #endregion

        #region Public METHODS
        public override object Clone()
        {
            return new RenderParameter_PlantaPressCC_WideShapeV10_Right(this);
        }
        #endregion
    }
}

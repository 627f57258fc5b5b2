using FtdiCommunication.MatrixSensor.Pressure.PlantaPress;

namespace VisuPress
{
    /// <summary>
    /// Left stump-shape PlantaPressCC render settings, derived from the V30 stump base.
    /// </summary>
    public class RenderParameter_PlantaPressCC_StumpShapeV10_Left : RenderParameter_PlantaPress_StumpShapeV30_Left
    {
        #region CTOR
        public RenderParameter_PlantaPressCC_StumpShapeV10_Left() : base() { }
        /// <summary>
        /// The source is passed to base here, so this constructor copies the source's values.
        /// </summary>
        public RenderParameter_PlantaPressCC_StumpShapeV10_Left(RenderParameter_PlantaPressCC_StumpShapeV10_Left other) : base(other) { }
        #endregion

        #region Public METHODS
        public override object Clone()
        {
            return new RenderParameter_PlantaPressCC_StumpShapeV10_Left(this);
        }
        #endregion
    }

    /// <summary>
    /// Right stump-shape counterpart. It is the type that
    /// DeviceParameter_PlantaPressCC_StumpShapeV10_Right casts to when copying.
    /// </summary>
    public class RenderParameter_PlantaPressCC_StumpShapeV10_Right : RenderParameter_PlantaPress_StumpShapeV30_Right
    {
        #region CTOR
        public RenderParameter_PlantaPressCC_StumpShapeV10_Right() : base() { }
        /// <summary>
        /// Like the left variant, the source is handed to base, so the result carries the source's
        /// values.
        /// </summary>
        public RenderParameter_PlantaPressCC_StumpShapeV10_Right(RenderParameter_PlantaPressCC_StumpShapeV10_Right other) : base(other) { }
        #endregion

        #region Public METHODS
        public override object Clone()
        {
            return new RenderParameter_PlantaPressCC_StumpShapeV10_Right(this);
        }
        #endregion
    }
}

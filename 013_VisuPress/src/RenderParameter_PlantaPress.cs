/*
 * Builds the render parameters for the PlantaPress insole variants. The abstract base takes a
 * shape name and a side, derives the contour and cell position file names from them, and sets the
 * cell count, render size and variant string. Each concrete class fixes one shape and side, and it
 * implements Clone through a copy constructor of its own type, so a clone keeps the concrete type.
 * The V21 normal left class reuses the V30 normal left settings unchanged.
 */
using System.Windows;

namespace FtdiCommunication.MatrixSensor.Pressure.PlantaPress
{
    /// <summary>
    /// Render settings of a PlantaPress insole: contour and cell position files of its shape and
    /// side (resources "PlantaPress_&lt;Shape&gt;_&lt;Side&gt;_Contour.json" and "..._TaxelPositions.json"),
    /// its cell count and render size.
    /// </summary>
    public abstract class RenderParameter_PlantaPress : MatrixSensorRenderParametersBase
    {
        /// <summary>
        /// The same 324 is used as both the physical and the virtual cell count.
        /// </summary>
        public const uint PLANTAPRESS_CELLCOUNT = 324;

        protected RenderParameter_PlantaPress(string shape, bool isRight)
        {
            // For example, shape "WideShape" with isRight false gives
            // "PlantaPress_WideShape_Left_Contour.json" and
            // "PlantaPress_WideShape_Left_TaxelPositions.json".
            string side = isRight ? "Right" : "Left";
            ContourFile = "PlantaPress_" + shape + "_" + side + "_Contour.json";
            TaxelPositionsFile = "PlantaPress_" + shape + "_" + side + "_TaxelPositions.json";
            SensorCellCount = PLANTAPRESS_CELLCOUNT;
            VirtualSensorCellCount = PLANTAPRESS_CELLCOUNT;
            // Width 200 and height 400 for every shape and side.
            VisualizationRenderSize = new Size(200, 400);
            // The variant string is the shape alone, so the left and right classes of one shape
            // carry the same string.
            SensorVariantString = shape;
        }

        /// <summary>
        /// The copy constructor leaves copying to the base and does not run the file name setup
        /// again.
        /// </summary>
        protected RenderParameter_PlantaPress(RenderParameter_PlantaPress other) : base(other) { }
    }

    public class RenderParameter_PlantaPress_NormalShapeV30_Left : RenderParameter_PlantaPress
    {
        /// <summary>
        /// isRight false selects the Left files of the NormalShape resources.
        /// </summary>
        public RenderParameter_PlantaPress_NormalShapeV30_Left() : base("NormalShape", false) { }
        public RenderParameter_PlantaPress_NormalShapeV30_Left(RenderParameter_PlantaPress_NormalShapeV30_Left other) : base(other) { }
        /// <summary>
        /// Clone goes through this type's copy constructor, so the clone has the same concrete
        /// type.
        /// </summary>
        public override object Clone() { return new RenderParameter_PlantaPress_NormalShapeV30_Left(this); }
    }

    public class RenderParameter_PlantaPress_NormalShapeV30_Right : RenderParameter_PlantaPress
    {
        public RenderParameter_PlantaPress_NormalShapeV30_Right() : base("NormalShape", true) { }
        public RenderParameter_PlantaPress_NormalShapeV30_Right(RenderParameter_PlantaPress_NormalShapeV30_Right other) : base(other) { }
        public override object Clone() { return new RenderParameter_PlantaPress_NormalShapeV30_Right(this); }
    }

    public class RenderParameter_PlantaPress_WideShapeV30_Left : RenderParameter_PlantaPress
    {
        /// <summary>
        /// WideShape shares the 324 cells and the 200 by 400 size; only the file names and variant
        /// string differ.
        /// </summary>
        public RenderParameter_PlantaPress_WideShapeV30_Left() : base("WideShape", false) { }
        public RenderParameter_PlantaPress_WideShapeV30_Left(RenderParameter_PlantaPress_WideShapeV30_Left other) : base(other) { }
        public override object Clone() { return new RenderParameter_PlantaPress_WideShapeV30_Left(this); }
    }

    public class RenderParameter_PlantaPress_WideShapeV30_Right : RenderParameter_PlantaPress
    {
        public RenderParameter_PlantaPress_WideShapeV30_Right() : base("WideShape", true) { }
        public RenderParameter_PlantaPress_WideShapeV30_Right(RenderParameter_PlantaPress_WideShapeV30_Right other) : base(other) { }
        public override object Clone() { return new RenderParameter_PlantaPress_WideShapeV30_Right(this); }
    }

    public class RenderParameter_PlantaPress_StumpShapeV30_Left : RenderParameter_PlantaPress
    {
        /// <summary>
        /// StumpShape likewise changes only the file names and variant string.
        /// </summary>
        public RenderParameter_PlantaPress_StumpShapeV30_Left() : base("StumpShape", false) { }
        public RenderParameter_PlantaPress_StumpShapeV30_Left(RenderParameter_PlantaPress_StumpShapeV30_Left other) : base(other) { }
        public override object Clone() { return new RenderParameter_PlantaPress_StumpShapeV30_Left(this); }
    }

    public class RenderParameter_PlantaPress_StumpShapeV30_Right : RenderParameter_PlantaPress
    {
        public RenderParameter_PlantaPress_StumpShapeV30_Right() : base("StumpShape", true) { }
        public RenderParameter_PlantaPress_StumpShapeV30_Right(RenderParameter_PlantaPress_StumpShapeV30_Right other) : base(other) { }
        public override object Clone() { return new RenderParameter_PlantaPress_StumpShapeV30_Right(this); }
    }

    /// <summary>
    /// The 2v1 insole has the same cell layout as the normal 3v0 shape.
    /// </summary>
    public class RenderParameter_PlantaPress_NormalShapeV21_Left : RenderParameter_PlantaPress_NormalShapeV30_Left
    {
        /// <summary>
        /// Runs the V30 normal left constructor, so the files are the NormalShape left ones and the
        /// variant string is "NormalShape".
        /// </summary>
        public RenderParameter_PlantaPress_NormalShapeV21_Left() : base() { }
        public RenderParameter_PlantaPress_NormalShapeV21_Left(RenderParameter_PlantaPress_NormalShapeV21_Left other) : base(other) { }
        /// <summary>
        /// This class has its own Clone override, so a clone stays V21 rather than becoming its V30
        /// base type.
        /// </summary>
        public override object Clone() { return new RenderParameter_PlantaPress_NormalShapeV21_Left(this); }
    }
}

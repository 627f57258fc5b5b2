
/*
 * Device parameter classes for PlantaPress insoles, where each concrete class fixes the render
 * parameter its sensor part starts with. A concrete class's parameterless constructor creates a
 * new render parameter object and hands it to the protected base constructor, which builds fresh
 * Master, Client and Sensor parts around it. The copy constructors and Clone run the other way:
 * they build new part objects from an existing instance, so a clone never holds the same Master,
 * Client or Sensor object as its source. Because every Clone calls its own class's copy
 * constructor, a copy keeps the concrete type that tells the insole's shape, side and hardware
 * version.
 */
namespace FtdiCommunication.MatrixSensor.Pressure.PlantaPress
{
    /// <summary>
    /// Parameters of the USB master (hub) of a PlantaPress set.
    /// </summary>
    public class MasterParameterBase
    {
        /// <summary>
        /// Used by the render-parameter constructor of DeviceParameter_PlantaPress for each newly
        /// built device parameter.
        /// </summary>
        public MasterParameterBase() { }
        public MasterParameterBase(MasterParameterBase other) { }
    }

    /// <summary>
    /// Parameters of an insole client of a PlantaPress set.
    /// </summary>
    public class ClientParameterBase
    {
        /// <summary>
        /// Used by the render-parameter constructor of DeviceParameter_PlantaPress, next to the
        /// master part.
        /// </summary>
        public ClientParameterBase() { }
        public ClientParameterBase(ClientParameterBase other) { }
    }

    /// <summary>
    /// Sensor part of the PlantaPress device parameters.
    /// </summary>
    public class SensorParameterBase_PlantaPress : SensorParameterBase
    {
        public SensorParameterBase_PlantaPress() : base() { }
        /// <summary>
        /// Takes the base type so the copy constructor of DeviceParameter_PlantaPress can pass
        /// other.Sensor without a cast.
        /// </summary>
        public SensorParameterBase_PlantaPress(SensorParameterBase other) : base(other) { }
    }

    /// <summary>
    /// Device parameters of one supported PlantaPress insole (shape, side and hardware version):
    /// the render parameter of its shape and side.
    /// </summary>
    public abstract class DeviceParameter_PlantaPress : MatrixSensorDeviceParametersBase
    {
        /// <summary>
        /// Creates all three parts fresh, so no two device parameters built this way share a part
        /// object. renderParameter may be null, as the generic closed cell classes pass it.
        /// </summary>
        protected DeviceParameter_PlantaPress(MatrixSensorRenderParametersBase renderParameter)
        {
            Master = new MasterParameterBase();
            Client = new ClientParameterBase();
            // The object initializer sets RenderParameter after the sensor's parameterless
            // constructor has run, so that constructor never sees it.
            Sensor = new SensorParameterBase_PlantaPress() { RenderParameter = renderParameter };
        }

        /// <summary>
        /// Each part is rebuilt through its own copy constructor. Changing the clone's Master,
        /// Client or Sensor object therefore leaves the source's part objects alone.
        /// </summary>
        protected DeviceParameter_PlantaPress(DeviceParameter_PlantaPress other)
        {
            Master = new MasterParameterBase(other.Master);
            Client = new ClientParameterBase(other.Client);
            Sensor = new SensorParameterBase_PlantaPress(other.Sensor);
        }

        public MasterParameterBase Master { get; set; }
        public ClientParameterBase Client { get; set; }
    }

    /// <summary>
    /// Every concrete class below follows the same three-member pattern: its parameterless
    /// constructor picks the render parameter, its copy constructor only forwards to the base, and
    /// Clone returns a new instance of the same class.
    /// </summary>
    public class DeviceParameter_PlantaPress_NormalShapeV20_Left : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the normal shape V30 left render parameter.
        /// </summary>
        public DeviceParameter_PlantaPress_NormalShapeV20_Left() : base(new RenderParameter_PlantaPress_NormalShapeV30_Left()) { }
        public DeviceParameter_PlantaPress_NormalShapeV20_Left(DeviceParameter_PlantaPress_NormalShapeV20_Left other) : base(other) { }
        /// <summary>
        /// Returns object, so callers cast the result back, and it keeps the runtime type
        /// DeviceParameter_PlantaPress_NormalShapeV20_Left.
        /// </summary>
        public override object Clone() { return new DeviceParameter_PlantaPress_NormalShapeV20_Left(this); }
    }

    public class DeviceParameter_PlantaPress_NormalShapeV20_Right : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the normal shape V30 right render parameter.
        /// </summary>
        public DeviceParameter_PlantaPress_NormalShapeV20_Right() : base(new RenderParameter_PlantaPress_NormalShapeV30_Right()) { }
        public DeviceParameter_PlantaPress_NormalShapeV20_Right(DeviceParameter_PlantaPress_NormalShapeV20_Right other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_NormalShapeV20_Right(this); }
    }

    public class DeviceParameter_PlantaPress_WideShapeV20_Left : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the wide shape V30 left render parameter.
        /// </summary>
        public DeviceParameter_PlantaPress_WideShapeV20_Left() : base(new RenderParameter_PlantaPress_WideShapeV30_Left()) { }
        public DeviceParameter_PlantaPress_WideShapeV20_Left(DeviceParameter_PlantaPress_WideShapeV20_Left other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_WideShapeV20_Left(this); }
    }

    public class DeviceParameter_PlantaPress_WideShapeV20_Right : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the wide shape V30 right render parameter.
        /// </summary>
        public DeviceParameter_PlantaPress_WideShapeV20_Right() : base(new RenderParameter_PlantaPress_WideShapeV30_Right()) { }
        public DeviceParameter_PlantaPress_WideShapeV20_Right(DeviceParameter_PlantaPress_WideShapeV20_Right other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_WideShapeV20_Right(this); }
    }

    public class DeviceParameter_PlantaPress_NormalShapeV21_Left : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the normal shape V21 left render parameter, the only V21 render parameter
        /// passed in this file.
        /// </summary>
        public DeviceParameter_PlantaPress_NormalShapeV21_Left() : base(new RenderParameter_PlantaPress_NormalShapeV21_Left()) { }
        public DeviceParameter_PlantaPress_NormalShapeV21_Left(DeviceParameter_PlantaPress_NormalShapeV21_Left other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_NormalShapeV21_Left(this); }
    }

    public class DeviceParameter_PlantaPress_NormalShapeV21_Right : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the normal shape V30 right render parameter.
        /// </summary>
        public DeviceParameter_PlantaPress_NormalShapeV21_Right() : base(new RenderParameter_PlantaPress_NormalShapeV30_Right()) { }
        public DeviceParameter_PlantaPress_NormalShapeV21_Right(DeviceParameter_PlantaPress_NormalShapeV21_Right other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_NormalShapeV21_Right(this); }
    }

    public class DeviceParameter_PlantaPress_WideShapeV21_Left : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the wide shape V30 left render parameter.
        /// </summary>
        public DeviceParameter_PlantaPress_WideShapeV21_Left() : base(new RenderParameter_PlantaPress_WideShapeV30_Left()) { }
        public DeviceParameter_PlantaPress_WideShapeV21_Left(DeviceParameter_PlantaPress_WideShapeV21_Left other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_WideShapeV21_Left(this); }
    }

    public class DeviceParameter_PlantaPress_WideShapeV21_Right : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the wide shape V30 right render parameter.
        /// </summary>
        public DeviceParameter_PlantaPress_WideShapeV21_Right() : base(new RenderParameter_PlantaPress_WideShapeV30_Right()) { }
        public DeviceParameter_PlantaPress_WideShapeV21_Right(DeviceParameter_PlantaPress_WideShapeV21_Right other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_WideShapeV21_Right(this); }
    }

    public class DeviceParameter_PlantaPress_NormalShapeV30_Left : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the normal shape V30 left render parameter.
        /// </summary>
        public DeviceParameter_PlantaPress_NormalShapeV30_Left() : base(new RenderParameter_PlantaPress_NormalShapeV30_Left()) { }
        public DeviceParameter_PlantaPress_NormalShapeV30_Left(DeviceParameter_PlantaPress_NormalShapeV30_Left other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_NormalShapeV30_Left(this); }
    }

    public class DeviceParameter_PlantaPress_NormalShapeV30_Right : DeviceParameter_PlantaPress
    {
        public DeviceParameter_PlantaPress_NormalShapeV30_Right() : base(new RenderParameter_PlantaPress_NormalShapeV30_Right()) { }
        public DeviceParameter_PlantaPress_NormalShapeV30_Right(DeviceParameter_PlantaPress_NormalShapeV30_Right other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_NormalShapeV30_Right(this); }
    }

    public class DeviceParameter_PlantaPress_WideShapeV30_Left : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the wide shape V30 left render parameter.
        /// </summary>
        public DeviceParameter_PlantaPress_WideShapeV30_Left() : base(new RenderParameter_PlantaPress_WideShapeV30_Left()) { }
        public DeviceParameter_PlantaPress_WideShapeV30_Left(DeviceParameter_PlantaPress_WideShapeV30_Left other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_WideShapeV30_Left(this); }
    }

    public class DeviceParameter_PlantaPress_WideShapeV30_Right : DeviceParameter_PlantaPress
    {
        public DeviceParameter_PlantaPress_WideShapeV30_Right() : base(new RenderParameter_PlantaPress_WideShapeV30_Right()) { }
        public DeviceParameter_PlantaPress_WideShapeV30_Right(DeviceParameter_PlantaPress_WideShapeV30_Right other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_WideShapeV30_Right(this); }
    }

    public class DeviceParameter_PlantaPress_StumpShapeV30_Left : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the stump shape V30 left render parameter; the stump shape appears only in
        /// V30 here.
        /// </summary>
        public DeviceParameter_PlantaPress_StumpShapeV30_Left() : base(new RenderParameter_PlantaPress_StumpShapeV30_Left()) { }
        public DeviceParameter_PlantaPress_StumpShapeV30_Left(DeviceParameter_PlantaPress_StumpShapeV30_Left other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_StumpShapeV30_Left(this); }
    }

    public class DeviceParameter_PlantaPress_StumpShapeV30_Right : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the stump shape V30 right render parameter.
        /// </summary>
        public DeviceParameter_PlantaPress_StumpShapeV30_Right() : base(new RenderParameter_PlantaPress_StumpShapeV30_Right()) { }
        public DeviceParameter_PlantaPress_StumpShapeV30_Right(DeviceParameter_PlantaPress_StumpShapeV30_Right other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPress_StumpShapeV30_Right(this); }
    }

    /// <summary>
    /// The older Bluetooth insoles: every supported one starts with the normal shape.
    /// </summary>
    public class DeviceParameter_PlantaPressBT_NormalShape_Left : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the normal shape V30 left render parameter, the same one the V30 USB insole
        /// uses.
        /// </summary>
        public DeviceParameter_PlantaPressBT_NormalShape_Left() : base(new RenderParameter_PlantaPress_NormalShapeV30_Left()) { }
        public DeviceParameter_PlantaPressBT_NormalShape_Left(DeviceParameter_PlantaPressBT_NormalShape_Left other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPressBT_NormalShape_Left(this); }
    }

    public class DeviceParameter_PlantaPressBT_NormalShape_Right : DeviceParameter_PlantaPress
    {
        public DeviceParameter_PlantaPressBT_NormalShape_Right() : base(new RenderParameter_PlantaPress_NormalShapeV30_Right()) { }
        public DeviceParameter_PlantaPressBT_NormalShape_Right(DeviceParameter_PlantaPressBT_NormalShape_Right other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPressBT_NormalShape_Right(this); }
    }

    public class DeviceParameter_PlantaPressBT_WideShape_Left : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Starts with the wide shape V30 left render parameter.
        /// </summary>
        public DeviceParameter_PlantaPressBT_WideShape_Left() : base(new RenderParameter_PlantaPress_WideShapeV30_Left()) { }
        public DeviceParameter_PlantaPressBT_WideShape_Left(DeviceParameter_PlantaPressBT_WideShape_Left other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPressBT_WideShape_Left(this); }
    }

    public class DeviceParameter_PlantaPressBT_WideShape_Right : DeviceParameter_PlantaPress
    {
        public DeviceParameter_PlantaPressBT_WideShape_Right() : base(new RenderParameter_PlantaPress_WideShapeV30_Right()) { }
        public DeviceParameter_PlantaPressBT_WideShape_Right(DeviceParameter_PlantaPressBT_WideShape_Right other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPressBT_WideShape_Right(this); }
    }

    /// <summary>
    /// A closed cell foam insole that describes its contour and cell positions itself: the render
    /// parameter is built from its properties (SensorParameterBase.GenericRenderParameter).
    /// </summary>
    public class DeviceParameter_PlantaPressCC_Generic_Left : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// The cast is needed because a bare null would match both protected base constructors, the
        /// render-parameter one and the copy one, and would not compile. The cast selects the
        /// render-parameter constructor, so the sensor starts with a null RenderParameter.
        /// </summary>
        public DeviceParameter_PlantaPressCC_Generic_Left() : base((MatrixSensorRenderParametersBase)null) { }
        public DeviceParameter_PlantaPressCC_Generic_Left(DeviceParameter_PlantaPressCC_Generic_Left other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPressCC_Generic_Left(this); }
    }

    public class DeviceParameter_PlantaPressCC_Generic_Right : DeviceParameter_PlantaPress
    {
        /// <summary>
        /// Same cast as on the left side, which selects the render-parameter constructor with a
        /// null render parameter.
        /// </summary>
        public DeviceParameter_PlantaPressCC_Generic_Right() : base((MatrixSensorRenderParametersBase)null) { }
        public DeviceParameter_PlantaPressCC_Generic_Right(DeviceParameter_PlantaPressCC_Generic_Right other) : base(other) { }
        public override object Clone() { return new DeviceParameter_PlantaPressCC_Generic_Right(this); }
    }
}

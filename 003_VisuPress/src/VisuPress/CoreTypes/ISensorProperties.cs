/*
 * Contract to store and read back one frameset's sensor properties, kept as raw byte arrays keyed
 * by ushort.
 */
using System.Collections.Generic;

namespace VisuPress.CoreTypes
{
    public interface ISensorProperties
    {
        bool SetCompleteSensorProperties(int sensorFramesetIndex, Dictionary<ushort, byte[]> sensorProperties, bool bSensorDataFound);

        Dictionary<ushort, byte[]> GetCompleteSensorProperties(int sensorFramesetIndex);
    }
}

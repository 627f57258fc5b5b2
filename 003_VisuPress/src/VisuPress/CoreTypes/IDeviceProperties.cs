/*
 * Contract to store and read back one frameset's device properties, kept as raw byte arrays keyed
 * by ushort.
 */
using System.Collections.Generic;

namespace VisuPress.CoreTypes
{
    public interface IDeviceProperties
    {
        bool SetCompleteDeviceProperties(int sensorFramesetIndex, Dictionary<ushort, byte[]> sensorProperties, bool bSensorDataFound);
        
        Dictionary<ushort, byte[]> GetCompleteDeviceProperties(int sensorFramesetIndex);
    }
}

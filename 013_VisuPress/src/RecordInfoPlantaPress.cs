/*
 * Record metadata for a PlantaPress recording. It behaves like RecordInfo, except that every
 * constructor stamps RecordInfoTypeId with the PlantaPress sensor type string, so records of
 * different sensor types can be told apart.
 */
using FtdiCommunication.MatrixSensor.Pressure.PlantaPress;
using FtdiCommunication.MatrixSensor.Pressure.SeatMat;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using static FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo;

namespace VisuPress
{
    public class RecordInfoPlantaPress : MeasuringComponents.RecordInfo
    {
        #region CTOR
        public RecordInfoPlantaPress() : base()
        {
            // The default constructor itself sets the current format version, clears the file and
            // text fields, and leaves IsInitialized false.
            m_Version = RecordInfo.FORMATVERSION;
            RecordInfoTypeId = VisuPressSensorType.PlantaPress.Stringified();
            RecordFile = null;
            RecordDateTimeLabel = "";
            MasterDataDisplayString = "";
            RemarksShortString = "";
            IsInitialized = false;
        }
        public RecordInfoPlantaPress(string recordFilePathname, string masterDataFullDisplayString = "", string remarksShortString = "") : base(recordFilePathname, masterDataFullDisplayString, remarksShortString)
        {
            RecordInfoTypeId = VisuPressSensorType.PlantaPress.Stringified();
        }
        /// <summary>
        /// Whatever type id base takes from other is replaced afterwards, so any RecordInfo turns
        /// into a PlantaPress one here.
        /// </summary>
        public RecordInfoPlantaPress(RecordInfo other) : base(other)
        {
            RecordInfoTypeId = VisuPressSensorType.PlantaPress.Stringified();
        }

        #endregion
    }
}

/*
 * SeatMat counterpart of the PlantaPress record info. Each constructor sets RecordInfoTypeId to
 * the SeatMat type string. The default constructor also sets the current format version and blank
 * fields with IsInitialized false.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers.Extensions;
using MeasuringComponents;
using VisuPress.CoreTypes;

namespace VisuPress
{
    public class RecordInfoSeatMat : MeasuringComponents.RecordInfo
    {
        #region CTOR
        public RecordInfoSeatMat() : base()
        {
            m_Version = RecordInfo.FORMATVERSION;
            RecordInfoTypeId = VisuPressSensorType.SeatMat.Stringified();
            RecordFile = null;
            RecordDateTimeLabel = "";
            MasterDataDisplayString = "";
            RemarksShortString = "";
            IsInitialized = false;
        }
        public RecordInfoSeatMat(string recordFilePathname, string masterDataFullDisplayString = "", string remarksShortString = "") : base(recordFilePathname, masterDataFullDisplayString, remarksShortString)
        {
            RecordInfoTypeId = VisuPressSensorType.SeatMat.Stringified();
        }
        /// <summary>
        /// The type id is overwritten after base copying, so the result carries the SeatMat id even
        /// if other held another type.
        /// </summary>
        public RecordInfoSeatMat(RecordInfo other) : base(other)
        {
            RecordInfoTypeId = VisuPressSensorType.SeatMat.Stringified();
        }

        #endregion
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MeasuringComponents;
using VisuPress.CoreTypes;
using VisuPress.Extensions;

namespace VisuPress
{
    /// <summary>
    /// The record lists of the measurement pages (WPF-free): the stored records of a master data,
    /// child records included, and those of one sensor type as RecordInfo, which
    /// RecordInfo.SortParentsWithChildren orders for the record selection.
    /// </summary>
    public static class RecordLists
    {
        /// <summary>
        /// The infos of the records in the master data's folder as CreateRecordInfoList reads them
        /// (writing the info file of a record that has none), each parent followed by the child
        /// records of its subfolder. The master data's HasRecords answers from this reading.
        /// </summary>
        public static async Task<List<RecordInfoCore>> ReadLocalRecordInfosAsync(HumanPatientDataCore masterData, bool forceFullReadMetaInfo = false)
        {
            await masterData.CreateRecordInfoList(forceFullReadMetaInfo);
            masterData.RecordFiles = masterData.RecordInfoList.Select(r => r.RecordFile).ToList();
            var infos = new List<RecordInfoCore>();
            foreach (RecordInfoCore parent in masterData.RecordInfoList)
            {
                infos.Add(parent);
                if (parent.HasChildRecords && await masterData.CreateChildRecordsInfoList(parent, forceFullReadMetaInfo))
                    infos.AddRange(parent.ChildRecordsInfoList);
            }
            return infos;
        }

        /// <summary>The records of the sensor type among the infos.</summary>
        public static async Task<List<RecordInfo>> OfSensorTypeAsync(IEnumerable<RecordInfoCore> infos, VisuPressSensorType sensorType)
        {
            var records = new List<RecordInfo>();
            foreach (RecordInfoCore info in infos.Where(r => r.RecordInfoTypeId == sensorType.Stringified()))
                records.Add(await RecordInfo.FromCore(info));
            return records;
        }
    }
}

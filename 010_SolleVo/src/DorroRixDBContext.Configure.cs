using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;
using VisuPress.CoreTypes;
using VisuPress.Models.MasterData.Human;

namespace SolleVo
{
    public partial class HumanPatientDataModelConfiguration
    {
        /// <summary>
        /// The shoe size codes are stored as their text, the remark list as JSON.
        /// </summary>
        public void Configure(EntityTypeBuilder<HumanPatientDataModel> builder)
        {
            builder.Property(e => e.ShoeSizeCodes).HasConversion(
                v => v.ShoeSizeCodesText,
                v => new ShoeSizeCodes(v));

            builder.Property(e => e.RemarkList).HasConversion(
                v => JsonConvert.SerializeObject(v),
                v => JsonConvert.DeserializeObject<List<RemarkItemCore>>(v));
        }
    }

    public partial class RecordInfoCoreConfiguration
    {
        /// <summary>
        /// Child records are rows of their own that point to their parent by ParentRecordId, so
        /// the in-memory child list is not stored. The remark list is stored as JSON.
        /// </summary>
        public void Configure(EntityTypeBuilder<RecordInfoCore> builder)
        {
            builder.Ignore(e => e.ChildRecordsInfoList);

            builder.Property(e => e.RemarkList).HasConversion(
                v => JsonConvert.SerializeObject(v),
                v => JsonConvert.DeserializeObject<List<RemarkItemCore>>(v));
        }
    }
}

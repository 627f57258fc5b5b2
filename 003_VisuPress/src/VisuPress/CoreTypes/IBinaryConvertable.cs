/*
 * Lets a record expose its byte order and a per-member converter table.
 */
using VisuPress.DataTransfer;

namespace VisuPress.CoreTypes
{
    public interface IBinaryConvertable
    {
        Endianess DataRecordEndianess { get; set; }

        ConverterTableItem[] DataMemberConverterTable { get; }
    }
}

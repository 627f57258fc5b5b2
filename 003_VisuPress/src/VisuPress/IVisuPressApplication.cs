using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VisuPress
{
    /// <summary>
    /// Holds the assembly name of the running application and the database jobs it carries out for
    /// its pages.
    /// </summary>
    public interface IVisuPressApplication
    {
        string VisuPressAssemblyName {get; set;}

        /// <summary>
        /// Adds the records of the given master data (all when masterDataIds is null) to the export
        /// file.
        /// </summary>
        Task<bool> ExportRecordDataFromWebAPIAsync(string exportFilePath, List<Guid> masterDataIds, PercentProgressCallbackEx percentProgressed);

        /// <summary>
        /// Stores the records held in the import file in the database.
        /// </summary>
        Task<bool> ImportRecordsDataToWebAPIAsync(string importFilePath, bool overwriteExisting, PercentProgressCallbackEx percentProgressed);

        /// <summary>
        /// Gives the database's free space back after deleting.
        /// </summary>
        Task<bool> CleanUpDataBase();
    }
}

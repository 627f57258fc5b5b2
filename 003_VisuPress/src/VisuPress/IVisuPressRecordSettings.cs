namespace VisuPress
{
    public interface IVisuPressRecordSettings
    {
        /// <summary>
        /// Returns extension of the recorddata as string i.e ".recordData.gz"
        /// </summary>
        /// <returns></returns>
        string GetVisuPressRecordDataFileExtension();

        /// <summary>
        /// Returns extension of the recordinfo file as string i.e. ".recordInfo.tmp"
        /// Mainly used for fast access via http transfer api
        /// </summary>
        /// <returns></returns>
        string GetVisuPressRecordDataTmpInfoFileExtension();

        /// <summary>
        /// Returns the folder where records are kept on this machine.
        /// </summary>
        string GetVisuPressLocalRecordsFolder();
    }
}

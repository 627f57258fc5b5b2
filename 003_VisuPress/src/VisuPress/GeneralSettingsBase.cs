using System.ComponentModel;
using VisuPress.Logging;

namespace VisuPress
{
    /// <summary>
    /// Settings that cannot be serialized for a client: the program's folders, file names and
    /// log level. Each program derives its own class and answers them from its stored settings.
    /// </summary>
    public abstract class GeneralSettingsBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract LogLevel DefinedLogLevel { get; set; }

        /// <summary>
        /// Reads a value of the settings of the current VisuPress mode, defaultValue when it has none.
        /// </summary>
        protected abstract string GetVisuPressModeSpecificSetting(string key, string defaultValue = "");

        public abstract string GetVisuPressDocumentFolder();
        public abstract string GetVisuPressDatabaseFilename();
        public abstract string GetVisuPressDatabaseFolder();
        public abstract string GetVisuPressMasterDataFilename();
        public abstract string GetVisuPressMasterDataFileExtension();
        public abstract string GetVisuPressRecordDataFileExtension();
        public abstract string GetVisuPressArchivDataFileExtension();
        public abstract string GetVisuPressRecordDataTmpInfoFileExtension();
        public abstract string GetVisuPressMasterDataImageFilename();
        public abstract string GetVisuPressLiveMarkerFolder();
    }
}

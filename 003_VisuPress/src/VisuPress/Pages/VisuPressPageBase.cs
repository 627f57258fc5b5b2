using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// Base of every VisuPress page: change notification, the page's own texts, the wait screen of
    /// the main window and the database jobs that the running application (IVisuPressApplication)
    /// carries out. Members that need the application's own types are held by the pages of the
    /// application.
    /// </summary>
    public class VisuPressPageBase : Page, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Page texts
        /// <summary>
        /// The resources that hold this page's texts.
        /// </summary>
        protected virtual ResourceManager PageResourceManager => null;

        /// <summary>
        /// The page text stored under resourceKey in the current UI culture, null when the page has
        /// none.
        /// </summary>
        public string GetPageStringResource(string resourceKey)
        {
            return PageResourceManager?.GetString(resourceKey, CultureInfo.CurrentUICulture);
        }
        #endregion

        public virtual VisuPressPageType VisuPressPageType { get; protected set; } = VisuPressPageType.None;

        #region Wait screen
        /// <summary>
        /// The main window of the running application; read on the UI thread, so it may be asked
        /// from any thread.
        /// </summary>
        public IWaitScreenHost TackMainWindow => Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow) as IWaitScreenHost;

        public Task ShowWaitScreenAsync(string message, int minimumDisplayTime = 0)
        {
            return TackMainWindow.ShowWaitScreenAsync(message, minimumDisplayTime);
        }

        public Task ChangeWaitScreenMessageAsync(string message, int minimumDisplayTime = 0)
        {
            return TackMainWindow.ChangeWaitScreenMessageAsync(message, minimumDisplayTime);
        }

        public Task HideWaitScreenAsync(bool ignoreMinimumDisplayTime = false)
        {
            return TackMainWindow.HideWaitScreenAsync(ignoreMinimumDisplayTime);
        }

        protected virtual Task ShowExportDatabasePercent(int percentLoaded)
        {
            return ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMessageExportDatabase"), percentLoaded));
        }

        protected virtual Task ShowImportDatabasePercent(int percentLoaded)
        {
            return ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMessageImportDatabase"), percentLoaded));
        }

        protected virtual Task ShowDeleteDatabasePercent(int percentDeleted)
        {
            return ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMessageDeleteFromDatabase"), percentDeleted));
        }

        protected virtual Task ShowImportDatabasePercentExtended(string message, int percentProgressed)
        {
            return ChangeWaitScreenMessageAsync(message + string.Format(" ({0}%)", percentProgressed));
        }
        #endregion

        #region Database jobs of the application
        protected static IVisuPressApplication VisuPressApplication => (IVisuPressApplication)Application.Current;

        /// <summary>
        /// Adds the records of all master data in the export file to it.
        /// </summary>
        public Task<bool> ExportRecordDataFromWebAPIAsync(string exportFilePath, PercentProgressCallbackEx percentProgressed = null)
        {
            return VisuPressApplication.ExportRecordDataFromWebAPIAsync(exportFilePath, null, percentProgressed);
        }

        /// <summary>
        /// Adds the records of the given master data to the export file.
        /// </summary>
        public Task<bool> ExportRecordDataFromWebAPIAsync(string exportFilePath, List<Guid> masterDataIds, PercentProgressCallbackEx percentProgressed = null)
        {
            return VisuPressApplication.ExportRecordDataFromWebAPIAsync(exportFilePath, masterDataIds, percentProgressed);
        }

        public Task<bool> ImportRecordsDataToWebAPIAsync(string importFilePath, bool overwriteExisting, PercentProgressCallbackEx percentProgressed = null)
        {
            return VisuPressApplication.ImportRecordsDataToWebAPIAsync(importFilePath, overwriteExisting, percentProgressed);
        }

        public Task<bool> CleanUpDataBase()
        {
            return VisuPressApplication.CleanUpDataBase();
        }
        #endregion
    }
}

/*
 * Backs the settings page's bindings and button handlers. The page is its own binding source, and
 * its texts come from the page's string resources. The typed server address goes through a bound
 * property whose setter also resets the input colour and raises change notices for both. A check
 * turns the typed text into a scheme-and-authority address, or rejects it with a logged warning.
 * The firmware button runs three steps in order: a file pick, a device update with progress
 * reports, then a result dialog. The export and import buttons hand over to other members of the
 * page.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using FtdiCommunication;
using Microsoft.Win32;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// The settings page's view: the database server's address and its check, the firmware update,
    /// the customers' export and the old database's import.
    /// </summary>
    public partial class Settings
    {
        private readonly object AsyncServerCheckBtnLock = new object();
        private bool IsAsyncDataBaseServerCheckButtoClickFinished = true;
        /// <summary>
        /// Starts from the saved server address, so the input shows the current setting until the
        /// user types something else.
        /// </summary>
        private string m_strNewDataBaseServerAdressToCheck = VPResX.Settings.Default.DataBaseServerAddress;
        /// <summary>
        /// Read only through HostAddressInputColorBrush. The input repaints only when that
        /// property's change notice is raised, so any code that changes this field must raise it
        /// too.
        /// </summary>
        private Color m_HostAddressInputColorBrushColor = Colors.Black;
        /// <summary>
        /// The progress lambda reads this field at each report, not once when the update starts.
        /// Each report therefore shows whatever state is current at that moment.
        /// </summary>
        private UpdateState m_CurrentUpdateState;
        private string m_strUpdateFilepathName = "";

        public Settings()
        {
            VisuPressPageType = VisuPressPageType.Settings;
            // Set before InitializeComponent, so the bindings created by the markup resolve
            // against this instance from the start.
            DataContext = this;
            InitializeComponent();
        }

        public string TranslationResourceName => "SettingsPage";

        #region View texts
        /// <summary>
        /// Each text is looked up under its own property name through nameof. Renaming one of these
        /// properties therefore changes the resource key it reads.
        /// </summary>
        public string DataBaseServerAddress_Label => GetPageStringResource(nameof(DataBaseServerAddress_Label));
        public string DataBaseServerCheckButton_Content => GetPageStringResource(nameof(DataBaseServerCheckButton_Content));
        public string FirmwareUpdateButton_Content => GetPageStringResource(nameof(FirmwareUpdateButton_Content));
        public string ExportPatientDataButton_Content => GetPageStringResource(nameof(ExportPatientDataButton_Content));
        public string ImportOldDatabaseButton_Content => GetPageStringResource(nameof(ImportOldDatabaseButton_Content));
        #endregion

        #region Database server
        /// <summary>
        /// The address typed in; a change shows it in the normal colour again.
        /// </summary>
        public string NewDataBaseServerAdressToCheck
        {
            get { return m_strNewDataBaseServerAdressToCheck; }
            set
            {
                m_strNewDataBaseServerAdressToCheck = value;
                m_HostAddressInputColorBrushColor = Colors.Black;
                // Notifies the brush as well, because it is computed from the colour field and has
                // no setter of its own to raise the notice.
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(HostAddressInputColorBrush));
            }
        }

        /// <summary>
        /// Builds a new brush on every read; nothing caches it between reads.
        /// </summary>
        public SolidColorBrush HostAddressInputColorBrush => new SolidColorBrush(m_HostAddressInputColorBrushColor);

        /// <summary>
        /// An absolute http or https address is the address to check; the settings take it once
        /// the check found a server there.
        /// </summary>
        private async Task<bool> AnalyseNewDataBaseServerAdress(string newDataBaseServerAdress)
        {
            // The input is trimmed before parsing, and null input stays null and fails the parse.
            // Relative addresses are rejected, and so are absolute ones with any scheme other than
            // http or https, such as ftp.
            if (!Uri.TryCreate(newDataBaseServerAdress?.Trim(), UriKind.Absolute, out Uri serverUri)
                || (serverUri.Scheme != Uri.UriSchemeHttp && serverUri.Scheme != Uri.UriSchemeHttps))
            {
                await Logger.LogWarnAsync("AnalyseNewDataBaseServerAdress(): '" + newDataBaseServerAdress + "' is no server address.");
                return false;
            }
            // GetLeftPart(Authority) drops the path, query, fragment and trailing slash. For
            // example, an https input with port 8443 and the path /api is stored as the https host
            // with port 8443 only. The assignment goes through the property, so the view and the
            // brush update.
            NewDataBaseServerAdressToCheck = serverUri.GetLeftPart(UriPartial.Authority);
            return true;
        }
        #endregion

        #region Buttons
        /// <summary>
        /// Updates the connected devices' firmware from the update file the user picks; each stage
        /// goes through UpdateFirmware.
        /// </summary>
        private async void FirmwareUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog updateFileDialog = new OpenFileDialog() { Title = GetPageStringResource("FirmwareUpdateFileDialogTitle") };
            // ShowDialog returns a nullable bool. Anything but true, including a dialog that was
            // closed, ends the handler with nothing stored.
            if (updateFileDialog.ShowDialog() != true)
            {
                return;
            }
            m_strUpdateFilepathName = updateFileDialog.FileName;
            try
            {
                // Also passes the page's text lookup, so the update can show this page's texts.
                // The returned count is compared with zero: above zero shows the success dialog,
                // while zero or below shows the error dialog.
                int nUpdated = await ConnectionManager.DeviceSetup.Update.FirmwareUpdate(m_strUpdateFilepathName, UpdateFirmware,
                    percentDone => ShowImportDatabasePercentExtended(percentDone, m_CurrentUpdateState), GetPageStringResource);
                // The wait screen is hidden on both the normal path and the exception path, and
                // always before any dialog is shown.
                await HideWaitScreenAsync();
                if (nUpdated > 0)
                {
                    await new MessageDialog(GetPageStringResource("FirmwareUpdateSucceededDialogText"), GetPageStringResource("FirmwareUpdateSucceededDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Information).ShowAsync();
                }
                else
                {
                    await new ErrorMessageDialog(GetPageStringResource("FirmwareUpdateFailedDialogText"), GetPageStringResource("FirmwareUpdateFailedDialogTitle")).ShowAsync();
                }
            }
            catch (Exception ex)
            {
                // A thrown update is only logged and the wait screen hidden; no dialog is shown on
                // this path.
                await Logger.LogExceptionAsync("FirmwareUpdateButton_Click() failed!", ex);
                await HideWaitScreenAsync();
            }
        }

        private async void ExportPatientDataButton_Click(object sender, RoutedEventArgs e)
        {
            // A false result is only logged here, at info level.
            if (!await ExportPatientData())
            {
                await Logger.LogInfoAsync("ExportPatientData(): no export written.");
            }
        }

        private void ImportOldDatabaseButton_Click(object sender, RoutedEventArgs e)
        {
            ImportOldDatabase();
        }
        #endregion
    }
}

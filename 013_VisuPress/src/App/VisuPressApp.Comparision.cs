using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using ComparisionIpc = Helpers.LocalIpcHub<VisuPress.IIpcComparisionService, VisuPress.IIpcCallback, VisuPress.LocalIpcHub>;

namespace VisuPress
{
    /// <summary>
    /// Comparison mode: the instance that compares two records starts a second instance that shows
    /// the older (reference) one; each hosts its LocalIpcHub on a named pipe and connects to the
    /// other's through 007's Helpers.LocalIpcHub. The second instance is started with the reference
    /// record's file and "/comparision &lt;session&gt;".
    /// </summary>
    public partial class VisuPressApp
    {
        public const string ComparisionArgument = "/comparision";

        private LocalIpcHub m_ComparisionHub;
        private ComparisionIpc m_ComparisionIpc;
        private string m_ComparisionSessionId;

        public bool IsComparisionModeRunning { get; private set; }

        public bool IsComparisionModeStarting { get; set; }

        public VisuPressComparisionInstanceType ThisInstanceComparisionType { get; private set; } = VisuPressComparisionInstanceType.None;

        public RecordInfoCore ThisInstanceReferenceRecordingInfo { get; private set; }

        public RecordInfoCore ComparisionCurrentRecording { get; private set; }

        public Guid ComparisionMasterDataId { get; private set; } = Guid.Empty;

        /// <summary>
        /// What this instance offers the other one while comparing; its pages answer through it.
        /// It lasts as long as the application, the pipes only as long as a comparison.
        /// </summary>
        public LocalIpcHub ComparisionHub => m_ComparisionHub;

        /// <summary>
        /// The other instance's service once it answered, null else.
        /// </summary>
        private IIpcComparisionService ComparisionPartner
        {
            get
            {
                ComparisionIpc ipc = m_ComparisionIpc;
                return (ipc != null && ipc.IsReadytoSend()) ? ipc.Proxy : null;
            }
        }

        /// <summary>
        /// The reference instance's data while comparing, null else.
        /// </summary>
        public IIpcVisuPressCompareDataOperations ComparisionReference => ComparisionPartner;

        /// <summary>
        /// Started as the reference instance: links to the instance that started it and takes the
        /// reference record and the customer from it.
        /// </summary>
        private void InitializeComparisionMode(string[] args)
        {
            m_ComparisionHub = new LocalIpcHub(this);
            int argumentIndex = Array.IndexOf(args, ComparisionArgument);
            if (argumentIndex < 0 || argumentIndex + 1 >= args.Length)
            {
                return;
            }
            m_ComparisionSessionId = args[argumentIndex + 1];
            ThisInstanceComparisionType = VisuPressComparisionInstanceType.ReferenceRecording;
            m_ComparisionIpc = new ComparisionIpc(LocalIpcHub.GetPipeName(m_ComparisionSessionId, VisuPressComparisionInstanceType.ReferenceRecording), true, m_ComparisionHub);
            if (ConnectComparisionPartner(m_ComparisionIpc, VisuPressComparisionInstanceType.CurrentRecording).GetAwaiter().GetResult())
            {
                ThisInstanceReferenceRecordingInfo = m_ComparisionIpc.Proxy.GetReferenceRecording();
                ComparisionMasterDataId = m_ComparisionIpc.Proxy.GetMasterDataId();
                m_ReferenceScreenIndex = m_ComparisionIpc.Proxy.GetReferenceScreenIndex();
                IsComparisionModeRunning = true;
            }
        }
        private int m_ReferenceScreenIndex = 0;

        /// <summary>
        /// Connects to the other instance's service; true when it answers.
        /// </summary>
        private async Task<bool> ConnectComparisionPartner(ComparisionIpc ipc, VisuPressComparisionInstanceType otherRole)
        {
            try
            {
                ipc.Connect(LocalIpcHub.GetPipeName(m_ComparisionSessionId, otherRole), m_ComparisionHub);
                // The reference instance pings while its start blocks the UI thread, so the
                // answer must not wait for that thread.
                return await ipc.Proxy.Ping().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ConnectComparisionPartner(...) failed!", ex).ConfigureAwait(false);
                return false;
            }
        }

        /// <summary>
        /// The reference instance offers its service once it has started: it is asked each second,
        /// for at most 30 s, while this comparison runs.
        /// </summary>
        private async Task ConnectComparisionReference(ComparisionIpc ipc)
        {
            for (int attempt = 0; attempt < 30 && ipc == m_ComparisionIpc; attempt++)
            {
                if (await ConnectComparisionPartner(ipc, VisuPressComparisionInstanceType.ReferenceRecording))
                {
                    return;
                }
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Compares the current record, shown here, with the reference record, shown by a second
        /// instance that this starts and then connects to.
        /// </summary>
        public void StartComparision(Guid masterDataId, RecordInfoCore currentRecording, RecordInfoCore referenceRecording)
        {
            try
            {
                EndComparision(false);
                m_ComparisionSessionId = Guid.NewGuid().ToString("N");
                ComparisionMasterDataId = masterDataId;
                ComparisionCurrentRecording = currentRecording;
                ThisInstanceReferenceRecordingInfo = referenceRecording;
                ThisInstanceComparisionType = VisuPressComparisionInstanceType.CurrentRecording;
                m_ComparisionIpc = new ComparisionIpc(LocalIpcHub.GetPipeName(m_ComparisionSessionId, VisuPressComparisionInstanceType.CurrentRecording), true, m_ComparisionHub);

                // a local record by its own file (a child record lies in its parent's folder); a record of the database server by its id
                string referenceRecordFile = !UseDataBaseServer ? referenceRecording.RecordFile : Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), masterDataId.ToString(),
                    referenceRecording.Id + GeneralSettings.GetVisuPressRecordDataFileExtension());
                Process.Start(new ProcessStartInfo(Assembly_Location, "\"" + referenceRecordFile + "\" " + ComparisionArgument + " " + m_ComparisionSessionId));
                IsComparisionModeRunning = true;
                _ = ConnectComparisionReference(m_ComparisionIpc);
            }
            catch (Exception ex)
            {
                Logger.LogException("StartComparision(...) failed!", ex);
                EndComparision(false);
            }
            finally
            {
                IsComparisionModeStarting = false;
            }
        }

        private static string Assembly_Location => System.Reflection.Assembly.GetEntryAssembly().Location;

        /// <summary>
        /// Ends comparison mode here; the reference instance closes itself.
        /// </summary>
        public void EndComparision(bool notifyOtherInstance)
        {
            if (m_ComparisionIpc == null)
            {
                return;
            }
            m_ComparisionIpc.Abort();
            m_ComparisionIpc = null;
            IsComparisionModeRunning = false;
            if (ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
            {
                MainWindowBusinessLogic?.Close();
            }
            ThisInstanceComparisionType = VisuPressComparisionInstanceType.None;
        }

        /// <summary>
        /// Tells the other instance that the comparison is over, and ends it here.
        /// </summary>
        public async Task ProxySend_NotifyFinishComparision()
        {
            IIpcComparisionService partner = ComparisionPartner;
            if (partner != null)
            {
                try
                {
                    await partner.NotifyFinishComparision();
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("ProxySend_NotifyFinishComparision() failed!", ex);
                }
            }
            EndComparision(false);
        }

        public async Task ProxySend_NotifyNewOverallStatisticData(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            IIpcComparisionService partner = ComparisionPartner;
            if (partner != null)
            {
                await partner.NotifyNewOverallStatisticData(visIdx, maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
            }
        }

        public async Task<bool> ProxySend_NotifyPressVisCmdMenuButtonForComparision(string btnName, bool newState)
        {
            IIpcComparisionService partner = ComparisionPartner;
            if (partner == null)
            {
                return false;
            }
            return await partner.NotifyPressVisCmdMenuButtonForComparision(btnName, newState);
        }

        #region Reference window
        /// <summary>
        /// The screen the reference instance shows on: one the main window does not cover, the
        /// first when there is only one.
        /// </summary>
        public int GetReferenceScreenIndex()
        {
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            System.Windows.Forms.Screen mainScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(MainWindow).Handle);
            int otherIndex = Array.FindIndex(screens, screen => !screen.Equals(mainScreen));
            return Math.Max(otherIndex, 0);
        }

        /// <summary>
        /// Puts the reference instance's window onto its screen, maximized.
        /// </summary>
        public void MoveToReferenceScreen()
        {
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            System.Drawing.Rectangle area = screens[Math.Min(m_ReferenceScreenIndex, screens.Length - 1)].WorkingArea;
            MainWindow.WindowState = WindowState.Normal;
            MainWindow.Left = area.Left;
            MainWindow.Top = area.Top;
            MainWindow.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// The reference instance only shows its record: the main menu's entries can't be chosen.
        /// </summary>
        public void HideReferenceMeasurementStartMenu()
        {
            MainWindowBusinessLogic.NavigationMenu.MainMenu.IsEnabled = false;
        }

        /// <summary>
        /// The reference instance only shows its record: the customer's page entries can't be chosen.
        /// </summary>
        public void HideReferenceMeasurementPageCmdBar()
        {
            MainWindowBusinessLogic.NavigationMenu.SubMenu.IsEnabled = false;
        }
        #endregion
    }
}

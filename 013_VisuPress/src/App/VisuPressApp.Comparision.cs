using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress
{
    /// <summary>
    /// Comparison mode: the instance that compares two records starts a second instance that shows
    /// the older (reference) one; both talk through LocalIpcHub. The second instance is started
    /// with the reference record's file and "/comparision &lt;session&gt;".
    /// </summary>
    public partial class VisuPressApp
    {
        public const string ComparisionArgument = "/comparision";

        private LocalIpcHub m_ComparisionHub;
        private string m_ComparisionSessionId;

        public bool IsComparisionModeRunning { get; private set; }

        public bool IsComparisionModeStarting { get; set; }

        public VisuPressComparisionInstanceType ThisInstanceComparisionType { get; private set; } = VisuPressComparisionInstanceType.None;

        public RecordInfoCore ThisInstanceReferenceRecordingInfo { get; private set; }

        public RecordInfoCore ComparisionCurrentRecording { get; private set; }

        public Guid ComparisionMasterDataId { get; private set; } = Guid.Empty;

        /// <summary>
        /// The link to the other instance while comparing.
        /// </summary>
        public LocalIpcHub ComparisionHub => m_ComparisionHub;

        /// <summary>
        /// The reference instance's data while comparing, null else.
        /// </summary>
        public IIpcVisuPressCompareDataOperations ComparisionReference => m_ComparisionHub?.Proxy;

        /// <summary>
        /// Started as the reference instance: links to the instance that started it and takes the
        /// reference record and the customer from it.
        /// </summary>
        private void InitializeComparisionMode(string[] args)
        {
            int argumentIndex = Array.IndexOf(args, ComparisionArgument);
            if (argumentIndex < 0 || argumentIndex + 1 >= args.Length)
            {
                return;
            }
            m_ComparisionSessionId = args[argumentIndex + 1];
            ThisInstanceComparisionType = VisuPressComparisionInstanceType.ReferenceRecording;
            m_ComparisionHub = new LocalIpcHub(this);
            m_ComparisionHub.Open(m_ComparisionSessionId, VisuPressComparisionInstanceType.ReferenceRecording);
            if (m_ComparisionHub.Connect(m_ComparisionSessionId, VisuPressComparisionInstanceType.CurrentRecording).GetAwaiter().GetResult())
            {
                ThisInstanceReferenceRecordingInfo = m_ComparisionHub.Proxy.GetReferenceRecording();
                ComparisionMasterDataId = m_ComparisionHub.Proxy.GetMasterDataId();
                m_ReferenceScreenIndex = m_ComparisionHub.Proxy.GetReferenceScreenIndex();
                IsComparisionModeRunning = true;
            }
        }
        private int m_ReferenceScreenIndex = 0;

        /// <summary>
        /// Compares the current record, shown here, with the reference record, shown by a second
        /// instance that this starts.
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
                m_ComparisionHub = new LocalIpcHub(this);
                m_ComparisionHub.Open(m_ComparisionSessionId, VisuPressComparisionInstanceType.CurrentRecording);

                string referenceRecordFile = Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), masterDataId.ToString(),
                    Path.GetFileNameWithoutExtension(referenceRecording.RecordFile ?? referenceRecording.Id) + GeneralSettings.GetVisuPressRecordDataFileExtension());
                Process.Start(new ProcessStartInfo(Assembly_Location, "\"" + referenceRecordFile + "\" " + ComparisionArgument + " " + m_ComparisionSessionId));
                IsComparisionModeRunning = true;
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
            if (m_ComparisionHub == null)
            {
                return;
            }
            m_ComparisionHub.Dispose();
            m_ComparisionHub = null;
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
            if (m_ComparisionHub?.Proxy != null)
            {
                try
                {
                    await m_ComparisionHub.Proxy.NotifyFinishComparision();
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
            if (m_ComparisionHub?.Proxy != null)
            {
                await m_ComparisionHub.Proxy.NotifyNewOverallStatisticData(visIdx, maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
            }
        }

        public async Task<bool> ProxySend_NotifyPressVisCmdMenuButtonForComparision(string btnName, bool newState)
        {
            if (m_ComparisionHub?.Proxy == null)
            {
                return false;
            }
            return await m_ComparisionHub.Proxy.NotifyPressVisCmdMenuButtonForComparision(btnName, newState);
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

/*
 * Gives the application's pages shortcuts to state held on the application object: master data,
 * settings, the connection manager and the visualization and master-data modes. A resource manager
 * is built lazily for translated pages. Both mode setters raise change notification, and the
 * visualization mode setter also refreshes the plug-in buttons. Wait screens of the main window
 * are handed to its window; wait screens inside a page share a ManualResetEvent, so a hide blocks
 * until the last show has met its minimum display time.
 */
using System;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using FtdiCommunication.MatrixSensor;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// Base of the VisuPress pages that work with the application's own objects: the application,
    /// the main window's business logic, the master data, the connection managers, the main window's
    /// wait screen with a cancel button and the wait screens inside a page.
    /// </summary>
    public abstract partial class VisuPressAppPage : VisuPressPageBase
    {
        private ResourceManager m_PageResourceManager;
        private VisualizationMode m_CurrentVisualizationMode;
        private MasterDataMode m_CurrentMasterDataMode;

        /// <summary>
        /// The resources VPResX.&lt;TranslationResourceName&gt; of a translated page.
        /// </summary>
        protected override ResourceManager PageResourceManager
        {
            get
            {
                // The manager is built on first access and only for pages that implement
                // ITranslation; other pages get null on every access. The resources are looked up
                // in the application's assembly.
                if (m_PageResourceManager == null && this is ITranslation translation)
                {
                    m_PageResourceManager = new ResourceManager("VPResX." + translation.TranslationResourceName, typeof(VisuPressApp).Assembly);
                }
                return m_PageResourceManager;
            }
        }

        #region Application objects
        /// <summary>
        /// The cast throws if the running application is not a VisuPressApp.
        /// </summary>
        public VisuPressApp VisuPressApp => (VisuPressApp)Application.Current;

        public VisuPressMainWindowBusinessLogic VisuPressMainWindow => VisuPressApp.MainWindowBusinessLogic;

        public HumanPatientDataCollection CurrentMasterDataCollection
        {
            // The application's collection is cast to the human-patient type, and the cast throws
            // if another type is stored there.
            get { return (HumanPatientDataCollection)VisuPressApp.CurrentMasterDataCollection; }
            set { VisuPressApp.CurrentMasterDataCollection = value; }
        }

        public HumanPatientData CurrentMasterData
        {
            get { return (HumanPatientData)VisuPressApp.CurrentMasterData; }
            set { VisuPressApp.CurrentMasterData = value; }
        }

        public GeneralSettings GeneralSettings
        {
            get { return VisuPressApp.GeneralSettings; }
            set { VisuPressApp.GeneralSettings = value; }
        }

        public virtual VisualizationMode CurrentVisualizationMode
        {
            get { return m_CurrentVisualizationMode; }
            set
            {
                m_CurrentVisualizationMode = value;
                NotifyPropertyChanged();
                // Plug-in buttons follow the new mode at once; before AddPluginButtons has run,
                // this does nothing.
                UpdatePluginButtons();
            }
        }

        public MasterDataMode CurrentMasterDataMode
        {
            get { return m_CurrentMasterDataMode; }
            set
            {
                m_CurrentMasterDataMode = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The connection manager the page works with: the current one.
        /// </summary>
        public virtual IMatrixConnectionManager ConnectionManager => VisuPressApp.CurrentConnectionManager;

        /// <summary>
        /// Unlike ConnectionManager, this is not virtual, so it always gives the application's
        /// current manager even when a page overrides ConnectionManager.
        /// </summary>
        public IMatrixConnectionManager CurrentConnectionManager => VisuPressApp.CurrentConnectionManager;

        public bool IsChangingConnectionManager
        {
            get { return VisuPressApp.IsChangingConnectionManager; }
            set { VisuPressApp.IsChangingConnectionManager = value; }
        }
        #endregion

        #region Wait screens
        /// <summary>
        /// Shows the main window's wait screen; abortHandler gives it a cancel button.
        /// </summary>
        public Task ShowWaitScreenAsync(string message, int minimumDisplayTime, NotifyWaitScreenAbort abortHandler)
        {
            return VisuPressMainWindow.TackMainWindow.ShowWaitScreenAsync(message, minimumDisplayTime, abortHandler);
        }

        public Task ChangeWaitScreenMessageAsync(string message, int minimumDisplayTime, NotifyWaitScreenAbort abortHandler)
        {
            return VisuPressMainWindow.TackMainWindow.ChangeWaitScreenMessageAsync(message, minimumDisplayTime, abortHandler);
        }

        /// <summary>
        /// Set while no page wait screen is within its minimum display time.
        /// </summary>
        protected ManualResetEvent WaitforFinishShowingElementWaitScreen = new ManualResetEvent(true);
        private readonly object m_HideElementWaitScreenLock = new object();
        /// <summary>
        /// This is set while a hide is in progress; a second call during that time returns at once
        /// and leaves its own control unchanged.
        /// </summary>
        private bool IsHideElementWaitScreenAlreadyInProcess = false;

        /// <summary>
        /// Shows a wait screen inside the page; a hide waits until it has been shown for
        /// minimumDisplayTime milliseconds.
        /// </summary>
        public async Task ShowElementWaitScreen(WaitScreenCtrl waitScreenCtrl, string message, int minimumDisplayTime = 0)
        {
            // The event is reset before the screen shows, so a hide that comes right after waits
            // out the delay.
            WaitforFinishShowingElementWaitScreen.Reset();
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                waitScreenCtrl.Message = message;
                waitScreenCtrl.IsActive = true;
                waitScreenCtrl.Visibility = Visibility.Visible;
            }, DispatcherPriority.DataBind);
            // A negative minimum counts as 0, and the event is set on a continuation after the
            // delay. Example: with 1500 ms, a hide started 200 ms after the show waits about 1300
            // ms more.
            _ = Task.Delay(Math.Max(minimumDisplayTime, 0)).ContinueWith(delay => WaitforFinishShowingElementWaitScreen.Set());
        }

        public async Task ChangeElementWaitScreenMessage(WaitScreenCtrl waitScreenCtrl, string message, int minimumDisplayTime = 0)
        {
            await Application.Current.Dispatcher.InvokeAsync(() => waitScreenCtrl.Message = message, DispatcherPriority.DataBind);
        }



        public void HideElementWaitScreen(WaitScreenCtrl waitScreenCtrl, bool ignoreMinimumDisplayTime = false)
        {
            if (IsHideElementWaitScreenAlreadyInProcess == true)
                return;

            lock (m_HideElementWaitScreenLock)
            {
                IsHideElementWaitScreenAlreadyInProcess = true;
            }

            try
            {
                // WaitOne blocks the calling thread until the show's minimum time has passed;
                // passing ignoreMinimumDisplayTime hides at once.
                if (ignoreMinimumDisplayTime == false)
                    WaitforFinishShowingElementWaitScreen.WaitOne();

                // Invoke runs the hiding synchronously on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // With a null control there is nothing to hide, but the wait above has still
                    // taken place.
                    if (waitScreenCtrl != null)
                    {
                        waitScreenCtrl.Visibility = Visibility.Collapsed;
                        waitScreenCtrl.IsActive = false;
                        waitScreenCtrl.Message = "";
                    }
                }, DispatcherPriority.DataBind);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown.
                Logger.LogException("HideWaitScreen() failed!", ex);
            }
            finally
            {
                // The flag is cleared in finally, so a failed hide does not make every later hide
                // return early.
                IsHideElementWaitScreenAlreadyInProcess = false;
            }
        }


        #endregion
    }
}

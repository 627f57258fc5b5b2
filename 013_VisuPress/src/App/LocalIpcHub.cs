/*
 * Exposes this instance's comparison state and data to the other instance, mostly by delegating:
 * handshake calls read fields of the VisuPressApp, while data, image and GUI calls invoke the
 * event that a page has registered. When no page has subscribed, each call falls back to a default
 * (null, 0, false or an already completed task), so the other side gets an answer instead of an
 * exception. WCF creates one hub instance and may run calls concurrently on its own threads, so
 * any call that touches windows is marshalled through the application's Dispatcher.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Helpers;
using MeasuringComponents;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// The service side of the comparison mode's link between the two VisuPress instances on this
    /// machine: what an instance offers the other as IIpcComparisionService (and as the callback of
    /// its own channel). 007's Helpers.LocalIpcHub hosts it on a named pipe of the session and its
    /// role and connects to the other instance's (VisuPressApp.Comparision). Requests for the
    /// instance's own data go to the handlers its pages register; the handshake is answered from
    /// the application's comparison state.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LocalIpcHub : IIpcComparisionService, IIpcCallback
    {
        /// <summary>
        /// Set once in the constructor; every handshake answer is read live from it, so a call
        /// always reflects the application's current comparison state.
        /// </summary>
        private readonly VisuPressApp m_VisuPressApp;

        public LocalIpcHub(VisuPressApp visuPressApp)
        {
            m_VisuPressApp = visuPressApp;
        }

        /// <summary>
        /// The pipe an instance of the given role offers its service at
        /// (net.pipe://localhost/&lt;pipe&gt;).
        /// </summary>
        public static string GetPipeName(string sessionId, VisuPressComparisionInstanceType role)
        {
            // For example, session "ab12" and role CurrentRecording give
            // "VisuPress/ab12/CurrentRecording"; the enum member's name is appended, so the two
            // roles of one session get distinct pipes.
            return "VisuPress/" + sessionId + "/" + role;
        }

        #region Handlers of the pages
        /// <summary>
        /// These events act as single-answer handlers: if several delegates are attached, Invoke
        /// returns only the last one's result, so a page should register at most one handler per
        /// request.
        /// </summary>
        public event NotifyComparisionFinished OnNotifyFinishComparision;
        public event NotifyExampleOperationFinished OnExampleOperationFinished;
        public event NotifyReferenceRecordDescriptionAnDateRequest OnRecordDescriptionAndDateRequest;
        public event NotifyReferenceSensorCountRequest OnSensorCountRequest;
        public event NotifyTextFromReference OnPressureUnitsTextRequest;
        public event NotifyTextFromReference OnSerialNumberTextRequest;
        public event NotifyTextFromReference OnSensorTypeTextRequest;
        public event NotifyTextFromReference OnSensorSizeTextRequest;
        public event NotifyScaleLimitFromReference OnScaleMinimumRequest;
        public event NotifyScaleLimitFromReference OnScaleMaximumRequest;
        public event NotifyIsTaraSelectedInReference OnIsTaraSelectedRequest;
        public event NotifyReferenceMarkerFromReferenceRequest OnReferenceMarkerRequest;
        public event NotifyStatisticFramesFromReferenceRequest OnStatisticFramesRequest;
        public event NotifyStatisticFramesForReferenceMarkerFromReferenceRequest OnStatisticFramesForReferenceMarkerRequest;
        public event NotifyVisualizationImagesFromReference OnVisualizationImagesRequest;
        public event NotifyVisualizationImagesWithReferenceMarkerFromReference OnVisualizationImagesWithReferenceMarkerRequest;
        public event NotifyVisualizationImagesWithMasspointHistory OnVisualizationImagesWithMasspointHistoryRequest;
        public event NotifyVisualizationCopImage OnVisualizationCopImageRequest;
        public event NotifyVisualizationScaleImage OnVisualizationScaleImageRequest;
        public event NotifyVisualizationBorderImage OnVisualizationBorderImageRequest;
        public event NotifyToolbarButtonPressed OnAnalyseToolbarButtonPressed;
        public event NotifyToolbarButtonSwitchPressed OnVisCmdMenuButtonPressed;
        public event NotifyNewScaleLimitsReceived OnNewScaleLimits;
        public event NotifyNewStatisticDataReceived OnNewCurrentStatisticData;
        public event NotifyNewStatisticDataReceived OnNewOverallStatisticData;
        public event NotifyReferenceMarkerItemsReceived OnReferenceMarkerItems;
        public event NotifyChangeGuiIsEnabledStatus OnChangeIsGuiEnabledStatus;
        #endregion

        #region IIpcVisuPressHandshakeInformation
        /// <summary>
        /// Starting counts as started, so a partner that asks while StartComparision is still
        /// running already sees comparison mode.
        /// </summary>
        public bool IsComparisionModeStarted() => m_VisuPressApp.IsComparisionModeRunning || m_VisuPressApp.IsComparisionModeStarting;
        public VisuPressComparisionInstanceType GetComparisionInstanceType() => m_VisuPressApp.ThisInstanceComparisionType;
        public RecordInfoCore GetCurrentRecording() => m_VisuPressApp.ComparisionCurrentRecording;
        public RecordInfoCore GetReferenceRecording() => m_VisuPressApp.ThisInstanceReferenceRecordingInfo;
        public Guid GetMasterDataId() => m_VisuPressApp.ComparisionMasterDataId;
        /// <summary>
        /// Reading the screen needs the main window's handle, which belongs to the UI thread; a
        /// call arriving on a service thread is therefore run through Dispatcher.Invoke and blocks
        /// until the UI thread has run it.
        /// </summary>
        public int GetReferenceScreenIndex() => m_VisuPressApp.Dispatcher.Invoke(() => m_VisuPressApp.GetReferenceScreenIndex());

        public async Task<bool> NotifyFinishComparision()
        {
            // With no handler this counts as success; otherwise the page's answer becomes the
            // result, though the comparison below is ended either way.
            bool bResult = (OnNotifyFinishComparision == null) || await OnNotifyFinishComparision();
            // Runs on the UI thread and only after the handler has finished; in the reference
            // instance EndComparision also closes the main window.
            await m_VisuPressApp.Dispatcher.InvokeAsync(() => m_VisuPressApp.EndComparision(false));
            return bResult;
        }
        #endregion

        #region IIpcVisuPressCompareDataOperations
        /// <summary>
        /// Without a handler the text requests return null; callers must treat null as "no data
        /// from the reference".
        /// </summary>
        public string GetRecordDescriptionAndDateFromReference() => OnRecordDescriptionAndDateRequest?.Invoke();
        /// <summary>
        /// A missing handler is reported as a sensor count of 0.
        /// </summary>
        public int GetSensorCountFromReference() => OnSensorCountRequest?.Invoke() ?? 0;
        public string[] GetPressureUnitsTextFromReference() => OnPressureUnitsTextRequest?.Invoke();
        public string[] GetSerialNumberTextFromReference() => OnSerialNumberTextRequest?.Invoke();
        public string[] GetSensorTypeTextFromReference() => OnSensorTypeTextRequest?.Invoke();
        public string[] GetSensorSizeTextFromReference() => OnSensorSizeTextRequest?.Invoke();
        public float? GetScaleMinimumFromReference() => OnScaleMinimumRequest?.Invoke();
        public float? GetScaleMaximumFromReference() => OnScaleMaximumRequest?.Invoke();
        public bool? GetIsTaraSelectedInReference() => OnIsTaraSelectedRequest?.Invoke();
        /// <summary>
        /// For the asynchronous requests, a missing handler is replaced by an already completed
        /// task holding null, so an awaiting caller always gets a Task to await.
        /// </summary>
        public Task<ReferenceMarkerItem[]> GetReferenceMarkerFromReference() => OnReferenceMarkerRequest?.Invoke() ?? Task.FromResult<ReferenceMarkerItem[]>(null);
        public Task<FrameStatistic[]> GetStatisticFramesFromReference(StatisticFrameType statisticFrameType, bool useTaredValues) => OnStatisticFramesRequest?.Invoke(statisticFrameType, useTaredValues) ?? Task.FromResult<FrameStatistic[]>(null);
        public Task<FrameStatistic> GetStatisticFramesForReferenceMarkerFromReference(ReferenceMarkerItem referenceMarker, bool useTaredValues) => OnStatisticFramesForReferenceMarkerRequest?.Invoke(referenceMarker, useTaredValues) ?? Task.FromResult<FrameStatistic>(null);
        public Task<ImgDataContainer[]> GetVisualizationImagesFromReference(float[][] sensorValues, bool withMaxMarker = false) => OnVisualizationImagesRequest?.Invoke(sensorValues, withMaxMarker) ?? Task.FromResult<ImgDataContainer[]>(null);
        public Task<ImgDataContainer[]> GetVisualizationImagesWithReferenceMarkerFromReference(float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers) => OnVisualizationImagesWithReferenceMarkerRequest?.Invoke(sensorValues, referenceMarkers) ?? Task.FromResult<ImgDataContainer[]>(null);
        public Task<ImgDataContainer[]> GetVisualizationImagesWithMasspointHistoryFromReference(float[][] sensorValues, bool useTaredValues) => OnVisualizationImagesWithMasspointHistoryRequest?.Invoke(sensorValues, useTaredValues) ?? Task.FromResult<ImgDataContainer[]>(null);
        public Task<ImgDataContainer> GetVisualizationCopImageFromReference(float[][] sensorValues, bool useTaredValues) => OnVisualizationCopImageRequest?.Invoke(sensorValues, useTaredValues) ?? Task.FromResult<ImgDataContainer>(null);
        /// <summary>
        /// The label count defaults to 4 when the caller omits it, and the value is passed to the
        /// handler unchanged.
        /// </summary>
        public Task<ImgDataContainer> GetVisualizationScaleImageFromReference(uint width, uint height, uint labelCount = 4u) => OnVisualizationScaleImageRequest?.Invoke(width, height, labelCount) ?? Task.FromResult<ImgDataContainer>(null);
        public Task<ImgDataContainer[]> GetVisualizationBorderImageFromReference() => OnVisualizationBorderImageRequest?.Invoke() ?? Task.FromResult<ImgDataContainer[]>(null);
        #endregion

        #region IIpcVisuPressGuiOperations
        /// <summary>
        /// Without a handler, the button is reported as not handled (false), and the caller gets
        /// the answer at once.
        /// </summary>
        public Task<bool> NotifyPressAnalyseToolbarButton(string btnName) => OnAnalyseToolbarButtonPressed?.Invoke(btnName) ?? Task.FromResult(false);
        public Task<bool> NotifyPressVisCmdMenuButtonForComparision(string btnName, bool newState) => OnVisCmdMenuButtonPressed?.Invoke(btnName, newState) ?? Task.FromResult(false);
        /// <summary>
        /// Notifications without a handler complete at once, so the sending instance never waits on
        /// a page that is not shown.
        /// </summary>
        public Task NotifyNewScaleLimits(float newMinScale, float newMaxScale) => OnNewScaleLimits?.Invoke(newMinScale, newMaxScale) ?? Task.CompletedTask;
        public Task NotifyNewCurrentStatisticData(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
            => OnNewCurrentStatisticData?.Invoke(visIdx, maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter) ?? Task.CompletedTask;
        public Task NotifyNewOverallStatisticData(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
            => OnNewOverallStatisticData?.Invoke(visIdx, maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter) ?? Task.CompletedTask;
        public Task NotifyReferenceMarkerItems(ReferenceMarkerItem[] arrReferenceMarker, ReferenceMarkerItem activeReferenceMarker, bool doWink) => OnReferenceMarkerItems?.Invoke(arrReferenceMarker, activeReferenceMarker, doWink) ?? Task.CompletedTask;
        public Task ChangeIsGuiEnabledStatus(bool isEnabled) => OnChangeIsGuiEnabledStatus?.Invoke(isEnabled) ?? Task.CompletedTask;
        #endregion

        #region IIpcComparisionService and IIpcCallback
        /// <summary>
        /// Both the service call and the callback's OnServerMessage end here; messages from the
        /// other instance are only logged, with a "Comparison: " prefix.
        /// </summary>
        public void NotifyClient(string message)
        {
            Logger.LogInfo("Comparison: " + message);
        }

        /// <summary>
        /// Completes at once without touching the UI thread; ConnectComparisionPartner takes a true
        /// answer as proof that the partner is reachable.
        /// </summary>
        public Task<bool> Ping() => Task.FromResult(true);

        /// <summary>
        /// The callback members are implemented explicitly, so they stay off the class's public
        /// surface; this one raises the page's event, if any.
        /// </summary>
        void IIpcCallback.OnExampleOperationFinished() => OnExampleOperationFinished?.Invoke();

        void IIpcCallback.OnServerMessage(string message) => NotifyClient(message);

        /// <summary>
        /// Returns its argument unchanged, which gives the other side a round trip over the
        /// callback channel.
        /// </summary>
        string IIpcCallback.Echo(string value) => value;
        #endregion
    }
}

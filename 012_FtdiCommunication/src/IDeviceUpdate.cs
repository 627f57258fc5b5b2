/*
 * Declares the stages a firmware update reports, the awaitable callback that receives each stage
 * with a success flag and optional result text, and the interface through which a caller starts an
 * update from a package file and reads which update operation is current. The update call takes
 * the file path and three callbacks, so stage changes, percent progress and page string lookups
 * flow back to the caller while the returned task is pending.
 */
namespace FtdiCommunication
{
    using global::Helpers;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Xaml;
    using VisuPress;
    using VisuPress.DataTransfer;

    /// <summary>
    /// Stages come in start, in-progress and finish triples for extraction, processing, master
    /// check, client check and the update operation itself; DataContract and EnumMember let the
    /// values be serialized by name.
    /// </summary>
    [DataContract]
    public enum UpdateState
    {
        [EnumMember, Description("StartExtractUpdatePackage")]
        StartExtractUpdatePackage,
        [EnumMember, Description("ExtractingUpdatePackage")]
        ExtractingUpdatePackage,
        [EnumMember, Description("FinishExtractUpdatePackage")]
        FinishExtractUpdatePackage,
        [EnumMember, Description("StartProcessUpdatePackage")]
        StartProcessUpdatePackage,
        [EnumMember, Description("ProcessingUpdatePackage")]
        ProcessingUpdatePackage,
        [EnumMember, Description("FinishProcessUpdatePackage")]
        FinishProcessUpdatePackage,
        [EnumMember, Description("StartMasterDeviceCheck")]
        StartMasterDeviceCheck,
        [EnumMember, Description("CheckingMasterDevice")]
        CheckingMasterDevice,
        [EnumMember, Description("FinishMasterDeviceCheck")]
        FinishMasterDeviceCheck,
        [EnumMember, Description("StartClientDeviceCheck")]
        StartClientDeviceCheck,
        [EnumMember, Description("CheckingClientDevice")]
        CheckingClientDevice,
        [EnumMember, Description("FinishClientDeviceCheck")]
        FinishClientDeviceCheck,
        [EnumMember, Description("StartUpdateOperation")]
        StartUpdateOperation,
        [EnumMember, Description("RunningUpdateOperation")]
        RunningUpdateOperation,
        [EnumMember, Description("FinishUpdateOperation")]
        FinishUpdateOperation,

    }

    /// <summary>
    /// Returns Task&lt;bool&gt;, so the updater can await each handler; a stage reported without
    /// detail gets successState true and result null.
    /// </summary>
    public delegate Task<bool> UpdateStateChanged(
      UpdateState eUpdateState,
      bool successState = true,
      string result = null);

    namespace MatrixSensor
    {
        public interface IDeviceUpdate
        {
            int CurrentUpdateOperationIndex { get; }
            List<UpdateOperation> UpdateOperations { get; }
            Task<int> FirmwareUpdate(
                string updateFilepathName,
                UpdateStateChanged updateStateChangedCallback,
                PercentProgressCallback percentProgressCallback,
                GetPageStringResourceDelegate getStringResouceHandler);
        }
    }
}

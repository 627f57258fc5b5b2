/*
 * Applies a firmware update package. FirmwareUpdate reads every zip entry into memory, parses the
 * operations list into UpdateOperations, waits until a receiver and every addressed client are
 * connected, then transfers each image in Order. Each stage is announced through the state
 * callback at its start and end, and a false answer at any of these points stops the update.
 * ConnectUpdateReceiver opens and handshakes a receiver only when none is in use, and
 * ReadUpdateOperations rejects the whole list on any malformed line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

using VisuPress;
using VisuPress.Logging;

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>
    /// The firmware update. An update package is a zip archive with the firmware images and the
    /// list "UpdateOperations.csv": one operation a line,
    /// "Index;Order;BinaryFile;Address;TargetId;Version;AfterFinishDelayInMs;More", where BinaryFile
    /// names the image in the archive, Address 0 is the hub and TargetId is "Comm" or "uC".
    /// </summary>
    public partial class MatrixConnectionManager<TMatrixDeviceSetInfo>
    {
        public const string UPDATE_OPERATIONS_FILE = "UpdateOperations.csv";

        public List<UpdateOperation> UpdateOperations { get; private set; } = new List<UpdateOperation>();
        /// <summary>
        /// -1 until an operation runs; afterwards, the index in UpdateOperations of the last
        /// operation started.
        /// </summary>
        public int CurrentUpdateOperationIndex { get; private set; } = -1;

        /// <summary>
        /// Runs the package's operations in their order; every stage is reported, and a false
        /// answer of the callback aborts.
        /// </summary>
        /// <returns>The number of operations done, -1 when the update did not get to them.</returns>
        public async Task<int> FirmwareUpdate(string updateFilepathName, UpdateStateChanged updateStateChangedCallback, PercentProgressCallback percentProgressCallback,
            GetPageStringResourceDelegate getStringResouceHandler)
        {
            // A missing callback counts as consent at every stage, so the update then runs without
            // prompts.
            Func<UpdateState, bool, string, Task<bool>> report = async (state, success, result) =>
                updateStateChangedCallback == null || await updateStateChangedCallback(state, success, result);
            // Cleared on each call so a previous package's operations are not reused.
            UpdateOperations = new List<UpdateOperation>();
            CurrentUpdateOperationIndex = -1;

            Dictionary<string, byte[]> images = null;
            if (!await report(UpdateState.StartExtractUpdatePackage, true, updateFilepathName))
                return -1;
            try
            {
                // Entries are read fully into memory, keyed by their full path in the archive.
                using (ZipArchive archive = ZipFile.OpenRead(updateFilepathName))
                {
                    images = new Dictionary<string, byte[]>();
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        using (Stream input = entry.Open())
                        using (MemoryStream output = new MemoryStream())
                        {
                            await input.CopyToAsync(output);
                            images[entry.FullName] = output.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("FirmwareUpdate(): extracting " + updateFilepathName + " failed!", ex);
            }
            // Continues only when the callback agrees and images holds the entries read.
            if (!await report(UpdateState.FinishExtractUpdatePackage, images != null, null) || images == null)
                return -1;

            if (!await report(UpdateState.StartProcessUpdatePackage, true, null))
                return -1;
            bool bValid = ReadUpdateOperations(images);
            // Lists every operation parsed before any invalid line, even when the list is
            // rejected.
            string info = string.Join(Environment.NewLine, UpdateOperations.Select(o => o.GetInfoString(getStringResouceHandler)));
            if (!await report(UpdateState.FinishProcessUpdatePackage, bValid, info) || !bValid)
                return -1;

            // Until a receiver is connected, the user is asked to connect one; the answer decides
            // whether to look again.
            if (!await report(UpdateState.StartMasterDeviceCheck, true, null))
                return -1;
            // Keeps looking while no receiver connects; a false answer from the callback ends with
            // -1.
            while (!await ConnectUpdateReceiver())
            {
                if (!await report(UpdateState.FinishMasterDeviceCheck, false, null))
                    return -1;
            }
            if (!await report(UpdateState.FinishMasterDeviceCheck, true, PnpDeviceId))
                return -1;

            // So too for the clients the operations are for.
            if (!await report(UpdateState.StartClientDeviceCheck, true, null))
                return -1;
            string missingClients;
            // Collects the distinct addresses of non-hub operations whose client is not connected,
            // such as '2,3'; an empty string ends the loop.
            while ((missingClients = string.Join(",", UpdateOperations.Where(o => o.Address != 0 && !IsCompatibleClientConnected(ClientIndexFromAddress((ushort)o.Address)))
                .Select(o => o.Address).Distinct())) != "")
            {
                if (!await report(UpdateState.FinishClientDeviceCheck, false, "No client found with address: " + missingClients))
                    return -1;
            }
            if (!await report(UpdateState.FinishClientDeviceCheck, true, null))
                return -1;

            // The running and finished operation are reported by their index in UpdateOperations.
            if (!await report(UpdateState.StartUpdateOperation, true, null))
                return -1;
            int nDone = 0;
            // Runs in ascending Order; OrderBy is stable, so equal orders keep their listed
            // sequence, while reports use the listed index.
            foreach (UpdateOperation operation in UpdateOperations.OrderBy(o => o.Order).ToList())
            {
                CurrentUpdateOperationIndex = UpdateOperations.IndexOf(operation);
                operation.State = UpdateOperation.OperationState.Processing;
                if (!await report(UpdateState.RunningUpdateOperation, true, CurrentUpdateOperationIndex.ToString()))
                {
                    operation.State = UpdateOperation.OperationState.Canceled;
                    break;
                }
                ushort devAddr = (ushort)operation.Address;
                // ReadUpdateOperations has already checked that BinaryFile names an entry in the
                // archive.
                bool bOk = await Communication.StartUpdateTransfer(PnpDeviceId, devAddr, operation.OperationalInfoString)
                    && await Communication.HandleUpdateTransfer(PnpDeviceId, devAddr, images[operation.BinaryFile]);
                operation.State = bOk ? UpdateOperation.OperationState.Done : UpdateOperation.OperationState.Failed;
                // The first failed or cancelled operation stops the rest, which keep their state.
                if (!bOk)
                    break;
                nDone++;
                if (percentProgressCallback != null)
                    await percentProgressCallback(nDone * 100 / UpdateOperations.Count);
                // Waits the operation's AfterFinishDelay before the next operation starts.
                await Task.Delay(operation.AfterFinishDelay);
            }
            // Reports success only when every operation was done; the callback's answer is ignored
            // here.
            await report(UpdateState.FinishUpdateOperation, nDone == UpdateOperations.Count, CurrentUpdateOperationIndex.ToString());
            return nDone;
        }

        /// <summary>
        /// The receiver in use, else the only one connected, opened and handshaken with its clients
        /// (at the start the current manager has none).
        /// </summary>
        private async Task<bool> ConnectUpdateReceiver()
        {
            // A receiver already in use is kept as is, without a new handshake.
            if (IsCurrentUSBMasterSet)
                return true;
            List<FTDI_USBDeviceInfo> receivers = GetFTDIUSBDevices();
            // With no receiver or several connected, nothing is opened, and the caller asks the
            // user again.
            if (receivers.Count != 1 || !await SetCurrentUSBMaster(receivers[0]))
                return false;
            // A negative handshake result disposes the receiver and yields false.
            if (await HandleMasterHandshake(CancelAllOperationToken.Token) >= 0)
            {
                await HandleClientSensorHandshake(CancelAllOperationToken.Token);
                return true;
            }
            DisposeCurrentUSBMaster();
            return false;
        }

        private bool ReadUpdateOperations(Dictionary<string, byte[]> images)
        {
            byte[] list;
            if (!images.TryGetValue(UPDATE_OPERATIONS_FILE, out list))
                return false;
            // Blank lines are skipped; every other line must parse as an operation, or the whole
            // list is rejected.
            foreach (string line in System.Text.Encoding.UTF8.GetString(list).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split(';');
                int index, order, address, delay;
                byte[] image;
                // Needs at least 8 fields, numeric Index, Order, Address and delay, and a
                // BinaryFile that is an entry of the archive; extra fields are ignored.
                if (fields.Length < 8 || !int.TryParse(fields[0], out index) || !int.TryParse(fields[1], out order) || !int.TryParse(fields[3], out address)
                    || !int.TryParse(fields[6], out delay) || !images.TryGetValue(fields[2], out image))
                    return false;
                UpdateOperation operation = new UpdateOperation(index, order, fields[2], image.Length, address, fields[4], fields[5], delay, fields[7]);
                if (!operation.IsInitialized)
                    return false;
                UpdateOperations.Add(operation);
            }
            // A list without any operation also counts as invalid.
            return UpdateOperations.Count > 0;
        }
    }
}

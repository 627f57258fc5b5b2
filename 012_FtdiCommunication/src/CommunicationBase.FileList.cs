/*
 * Both public methods send one request to a device through ConnectionManager.DoTransaction and
 * turn the reply into a plain result: a directory name at an index under a path, or whether the
 * device updated its file list information for a path. Each first checks the shared
 * CancelOperationTokenSource, then builds a payload, sends it with TRANSACT_OPTIONS_NONE and
 * checks the reply in a fixed order: present and valid, no communication error, correct response
 * type, then payload shape. Any failure is logged and returned as null or false, except
 * cancellation, which is logged and rethrown to the caller.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Threading.Tasks;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace FtdiCommunication
{
    public abstract partial class CommunicationBase
    {
        #region ####################################################### GetDirectoryNameByIndexAsync() ###################################
        /// <summary>
        /// Get directory name on path under the specified device.
        /// </summary>
        /// <param name="pnpDeviceId">The PNP device ID.</param>
        /// <param name="devAddr">The device address.</param>
        /// <param name="path">The path to get the directory name with index under it.</param>
        /// <param name="dirIndex">The directory index under path.</param>
        /// <returns>The directory name for succeed, null for failed.</returns>
        public async Task<string?> GetDirectoryNameByIndexAsync(string pnpDeviceId, ushort devAddr, string path, int dirIndex)
        {
            // Every failure path inside this block returns null, so a caller can only tell a
            // cancellation apart because that exception alone escapes.
            try
            {
                // Return when operation is canceled.
                if (CancelOperationTokenSource != null)
                {
                    // Checked before any data is built or sent, so a cancelled operation never
                    // reaches the device.
                    CancelOperationTokenSource.Token.ThrowIfCancellationRequested();
                }
                // Prepare path data.
                byte[] pathData = StringToByteArray(path);
                // Prepare directory index data.
                byte[] indexData = ConvertToBytesFrom<UInt16>((UInt16)dirIndex);

                // Combine index data and patch data.
                byte[] requestPayloadData = new byte[indexData.Length + pathData.Length];
                // The index comes first in the payload; for example, a 2-byte index and a 10-byte
                // path give a 12-byte payload with the index at bytes 0–1.
                Buffer.BlockCopy(indexData, 0, requestPayloadData, 0, indexData.Length);
                // The path fills the rest of the payload, starting directly after the index bytes.
                Buffer.BlockCopy(pathData, 0, requestPayloadData, indexData.Length, pathData.Length);

                TransactionResponse? rtnResponse = await ConnectionManager!.DoTransaction(pnpDeviceId,
                    new TransactionRequest(devAddr, CMD_GETDIRNAMEBYINDEX, MessageId, requestPayloadData), TRANSACT_OPTIONS_NONE);
                // A null or invalid response skips all checks below and ends at the warning after
                // this block.
                if ((rtnResponse != null) && rtnResponse.IsValid)
                {
                    // When file or folder access error...
                    if (rtnResponse.IsCommunicationError)
                    {
                        Logger.LogInfo("GetDirectoryNameByIndex() result is communication error!");
                        return null;
                    }
                    // When response type error...
                    if (!rtnResponse.IsCorrectResponse)
                    {
                        Logger.LogInfo("GetDirectoryNameByIndex() result is unexepected response!");
                        return null;
                    }
                    // A payload of zero or one byte is not taken as a name; it falls through to
                    // the "failed" warning and returns null.
                    if (rtnResponse.PayloadData != null && rtnResponse.PayloadData.Length > 1)
                    {
                        Logger.LogInfo("GetDirectoryNameByIndex() succeeded!");
                        return TransferData.ByteArrayToString(rtnResponse.PayloadData, true, CommunicationIsBigEndian);
                    }
                }
                Logger.LogWarn("GetDirectoryNameByIndex() failed!");
                return null;
            }
            catch (OperationCanceledException oce)
            {
                Logger.LogInfo("GetDirectoryNameByIndex() canceled!");
                // Rethrown so the caller sees the cancellation instead of a null that would look
                // like a failed lookup.
                throw oce;
            }
            catch (Exception ex)
            {
                // Logged only; control continues to the null return below.
                Logger.LogException("GetDirectoryNameByIndex() throws unexpected exception!", ex);
            }
            return null;
        }
        #endregion ################################################## End of GetDirectoryNameByIndexAsync() ################################

        #region ####################################################### UpdateFileListInfoAsync() ################################
        /// <summary>
        /// Update file list information.
        /// </summary>
        /// <param name="pnpDeviceId">The PNP device ID.</param>
        /// <param name="devAddr">The device address.</param>
        /// <param name="path">The path to update the file list information for.</param>
        /// <returns>True for succeed, false for failed.</returns>
        /// <exception cref="OperationCanceledException"></exception>
        public async Task<bool> UpdateFileListInfoAsync(string pnpDeviceId, ushort devAddr, string path)
        {
            // Same structure as the directory lookup, but the result is a single status byte
            // mapped to true or false.
            try
            {
                // Return when operation is canceled.
                if (CancelOperationTokenSource != null)
                {
                    CancelOperationTokenSource.Token.ThrowIfCancellationRequested();
                }
                // Prepare path data.
                byte[] pathData = StringToByteArray(path);
                // The payload is only the path bytes, with no index prefix.
                TransactionRequest request = new TransactionRequest(devAddr, CMD_UPDATEFILELISTINFO, MessageId, pathData);
                TransactionResponse? rtnResponse = await ConnectionManager.DoTransaction(pnpDeviceId, request, TRANSACT_OPTIONS_NONE);
                if ((rtnResponse != null) && (rtnResponse.IsValid))
                {
                    // When file or folder access error...
                    if (rtnResponse.IsCommunicationError)
                    {
                        Logger.LogInfo("UpdateFileListInfo() result is communication error!");
                        return false;
                    }
                    // When response type error...
                    if (!rtnResponse.IsCorrectResponse)
                    {
                        Logger.LogInfo("UpdateFileListInfo() result is unexepected response!");
                        return false;
                    }
                    // Exactly one status byte is expected; any other length counts as a failure
                    // below.
                    if (rtnResponse.PayloadData != null && rtnResponse.PayloadData.Length == 1)
                    {
                        // 0: OK, 1: Error
                        if (rtnResponse.PayloadData[0] == 0)
                        {
                            Logger.LogInfo("UpdateFileListInfo() succeeded!");
                            return true;
                        }
                        else
                        {
                            // Any non-zero status byte is logged with its value and reported as
                            // false, not only 1.
                            Logger.LogInfo("UpdateFileListInfo() result is error code " + rtnResponse.PayloadData[0].ToString() + "!");
                            return false;
                        }
                    }
                    // Reached for a missing payload or a length other than 1, for example a 2-byte
                    // payload.
                    Logger.LogInfo("UpdateFileListInfo() result is null or has unexpected length!");
                    return false;
                }
                // Reached when the transaction returned null or a response that failed IsValid.
                Logger.LogWarn("UpdateFileListInfo() failed!");
                return false;
            }
            catch (OperationCanceledException oce)
            {
                Logger.LogInfo("UpdateFileListInfo() canceled!");
                throw oce;
            }
            catch (Exception ex)
            {
                Logger.LogException("UpdateFileListInfo() throws unexpected exception!", ex);
            }
            // Reached only after an unexpected exception has been logged.
            return false;
        }
        #endregion ################################################## End of UpdateFileListInfoAsync() #############################
    }
}

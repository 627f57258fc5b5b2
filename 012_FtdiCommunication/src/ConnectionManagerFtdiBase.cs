/*
 * Part of the FTDI connection manager base. It reports FTDI driver and library versions, lists the
 * attached FTDI USB devices with their COM ports, and keeps per-connection RSSI, SOCI and
 * disturbance state in arrays indexed by sensor connection index. The rest is a set of events.
 * Each is backed by a private delegate field that its add and remove accessors update without a
 * lock through Interlocked.CompareExchange, and most are paired with an Is...Subscribed property
 * and a Notify... raiser. The raisers share one cancellation source, CancelAllOperationToken: once
 * it is cancelled they return early or stop between handlers, and CancelHandshakeOperations and
 * CancelConnectionOperations set it. The raisers that loop themselves run each handler on the
 * thread pool through Task.Run, await it before starting the next, and log handler exceptions
 * instead of passing them to the caller.
 */
using FTD2XX_NET;
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using TT_FTD2XX_NET;

namespace FtdiCommunication
{
    public abstract partial class ConnectionManagerFtdiBase : IConnectionManagerFtdiBase
    {
        #region Public properties and methods

        /// <summary>
        /// This information is written into the log file at least for support search scenarios.
        /// </summary>
        /// <returns>A string containing FTDI driver and API versions.</returns>
        public string GetFtdiInfo()
        {
            // Starts empty and grows by one line for each query that succeeds. The result is an
            // empty string, never null, when every query fails or the wrapper throws.
            string strFtdiInfo = "";
            try
            {
                // A new wrapper object is made on each call, and only driver-wide version queries
                // follow. No device is opened on this path.
                TT_FTD2XX_NET.TT_FTDI ftdi = new TT_FTD2XX_NET.TT_FTDI();
                UInt32 uiVersion = 0;
                // The version is written with uint.ToString, so it appears as a plain decimal
                // number with no field splitting; a value of 0x00021208, for example, is written
                // as 135688.
                FTDI.FT_STATUS ftStatus = ftdi.GetDriverVersion(ref uiVersion);
                if (ftStatus == FTDI.FT_STATUS.FT_OK)
                {
                    strFtdiInfo += "DriverVersion = " + uiVersion.ToString() + Environment.NewLine;
                }

                // Cleared so the library query starts from zero, as the driver query did.
                uiVersion = 0;
                ftStatus = ftdi.GetLibraryVersion(ref uiVersion);
                // The two lines are independent: a failed driver query does not stop the library
                // query from being tried and written.
                if (ftStatus == FTDI.FT_STATUS.FT_OK)
                {
                    strFtdiInfo += "LibraryVersion = " + uiVersion.ToString() + Environment.NewLine;
                }

                // New functions implemented in library version 1.2.0
                // -01 OK
                // -16 WRONG_DEVICE
                // -17 API_NOT_SUPPORTED
                try
                {
                    // Has its own try so that a throw from the FT4222 call drops only the FT4222
                    // lines. The driver and library lines already collected are kept and returned.
                    TT_FTD2XX_NET.TT_FTDI.FT4222_Version ft4222Version = new TT_FTD2XX_NET.TT_FTDI.FT4222_Version();
                    TT_FTD2XX_NET.TT_FTDI.FT4222_STATUS ft42STatus = ftdi.FT4222_GetVersion(ref ft4222Version);
                    // Three outcomes. OK adds the chip and DLL versions. FUNCTION_NOT_SUPPORTED
                    // adds two "not supported" lines and logs a warning. Any other status adds
                    // nothing to the string.
                    if (ft42STatus == TT_FTD2XX_NET.TT_FTDI.FT4222_STATUS.FT4222_OK)
                    {
                        strFtdiInfo += "FT4222 ChipVersion = " + ft4222Version.chipVersion.ToString() + Environment.NewLine;
                        strFtdiInfo += "FT4222 DLL Version = " + ft4222Version.dllVersion.ToString() + Environment.NewLine;
                    }
                    else if (ft42STatus == TT_FTD2XX_NET.TT_FTDI.FT4222_STATUS.FT4222_FUNCTION_NOT_SUPPORTED)
                    {
                        strFtdiInfo += "FT4222 ChipVersion = not supported" + Environment.NewLine;
                        strFtdiInfo += "FT4222 DLL Version = not supported" + Environment.NewLine;

                        // The warning goes only to the log; the method still returns normally with
                        // the lines gathered so far.
                        VisuPress.Logging.Logger.LogWarn("FT4222 API not supported by currently installed FTDI driver!");
                    }
                }
                catch (Exception)
                {
                    // MissingMethodException
                }
            }
            catch (Exception)
            {
            }
            // Reached on every path, including after a swallowed exception, with whatever lines
            // were collected before the failure.
            return strFtdiInfo;
        }

        /// <summary>
        /// Backed by the delegate field vi7JDeZbE2, which both NotifyForEventTransaction and
        /// OnEventTransactionWhileHandshake read to reach the subscribers.
        /// </summary>
        public event NotifyEventTransaction OnEventTransaction
        {
            // Lock-free subscribe. The accessor reads the field, builds a combined delegate and
            // publishes it only if the field still holds what was read. Suppose two threads add A
            // and B at once and both read null. One publishes A. The other's CompareExchange then
            // returns A instead of null, so that thread loops, reads A and publishes A+B, and
            // neither subscription is lost.
            add
            {
                NotifyEventTransaction value2;
                NotifyEventTransaction value3;
                do
                {
                    value2 = vi7JDeZbE2;
                    value3 = (NotifyEventTransaction)Delegate.Combine(value2, value);
                }
                while (Interlocked.CompareExchange(ref vi7JDeZbE2, value3, value2) != value2);

            }
            // Same retry loop with Delegate.Remove. Removing a handler that is not subscribed
            // leaves the list as it was. Removing the last one stores null, which the
            // Is...Subscribed property relies on.
            remove
            {
                NotifyEventTransaction value2;
                NotifyEventTransaction value3;
                do
                {
                    value2 = vi7JDeZbE2;
                    value3 = (NotifyEventTransaction)Delegate.Remove(value2, value);
                }
                while (Interlocked.CompareExchange(ref vi7JDeZbE2, value3, value2) != value2);
            }
        }

        /// <summary>
        /// True while at least one handler is attached, because the field returns to null once the
        /// last handler is removed.
        /// </summary>
        public bool IsNotifyEventTransactionSubscribed
        {
            get
            {
                return vi7JDeZbE2 != null;
            }
        }

        /// <summary>
        /// Raises OnEventTransaction by calling the subscribers one at a time. Each runs on a
        /// thread-pool thread through Task.Run and is awaited before the next starts, so a slow
        /// handler delays the rest. The returned task completes only after the loop has finished or
        /// stopped.
        /// </summary>
        protected virtual async Task NotifyForEventTransaction(TransactionEvent evtTransaction)
        {
            // Early exit: when cancellation has already been requested, no handler is called. A
            // null source lets the raise go ahead.
            if (CancelAllOperationToken != null)
            {
                if (CancelAllOperationToken.IsCancellationRequested)
                    return;
            }

            // Copying the field to a local fixes the subscriber set for this raise. A handler
            // added or removed while the loop runs only affects later raises, because the
            // accessors replace the delegate rather than change it.
            NotifyEventTransaction transaction = vi7JDeZbE2;
            if (transaction != null)
            {
                foreach (NotifyEventTransaction nd in transaction.GetInvocationList())
                {
                    try
                    {
                        // https://learn.microsoft.com/de-de/dotnet/csharp/asynchronous-programming/task-asynchronous-programming-model#a-hrefhow-to-cancel-a-task-and-its-childrena-most-robust-way-to-cancel-a-task-or-asynchronous-operation
                        try
                        {
                            // Checked again before every handler, so a cancel made during one
                            // handler leaves the later ones uncalled. The token passed to Task.Run
                            // only prevents a start that has not yet happened and does not
                            // interrupt a handler that is already running. A cancelled start
                            // surfaces as OperationCanceledException in the inner catch.
                            if (!CancelAllOperationToken.IsCancellationRequested)
                            {
                                // https://learn.microsoft.com/de-de/dotnet/csharp/asynchronous-programming/task-asynchronous-programming-model#a-hrefhow-to-cancel-a-task-that-doesnt-support-cancellationa-task-that-doesnt-support-cancellation
                                await Task.Run(() => nd(this, evtTransaction), CancelAllOperationToken.Token);
                            }
                            else
                            {
                                // OperationCanceledException
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            // Covers a handler that throws OperationCanceledException and a start
                            // cancelled by the token. Both are logged as warnings, and the loop
                            // moves on to the next handler.
                            VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the called delegate function! Exception: " + "\"" + ex.Message + "\"");
                        }
                        catch (Exception exc)
                        {
                            // Any other handler exception is logged and swallowed, so the next
                            // handler still runs and the caller's await does not fault.
                            VisuPress.Logging.Logger.LogException("In the called delegate function was an exception thrown! Exception: ", exc);
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        // The inner try catches every exception from the call. These outer
                        // handlers are reached only if code inside the inner catch blocks throws,
                        // such as a logging call.
                        VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the received event! Exception: " + "\"" + ex.Message + "\"");
                    }
                    catch (Exception exc)
                    {
                        VisuPress.Logging.Logger.LogException("In the received event was an exception thrown! Exception: ", exc);
                    }
                }
            }
        }

        #region OnFileListInfoUpdated

        /// <summary>
        /// Same lock-free subscribe and unsubscribe loop as OnEventTransaction, here over the field
        /// IUDJsyQVSt.
        /// </summary>
        public event FileListInfoUpdateEventHandler OnFileListInfoUpdated
        {
            add
            {
                FileListInfoUpdateEventHandler value2;
                FileListInfoUpdateEventHandler value3;
                do
                {
                    value2 = IUDJsyQVSt;
                    value3 = (FileListInfoUpdateEventHandler)Delegate.Combine(value2, value);
                }
                while (Interlocked.CompareExchange(ref IUDJsyQVSt, value3, value2) != value2);

            }
            remove
            {
                FileListInfoUpdateEventHandler value2;
                FileListInfoUpdateEventHandler value3;
                do
                {
                    value2 = IUDJsyQVSt;
                    value3 = (FileListInfoUpdateEventHandler)Delegate.Remove(value2, value);
                }
                while (Interlocked.CompareExchange(ref IUDJsyQVSt, value3, value2) != value2);
            }
        }

        /// <summary>
        /// Reads the same field the accessors update; null means no subscribers.
        /// </summary>
        public bool IsNotifyFileListInfoUpdatedSubscribed
        {
            get
            {
                return IUDJsyQVSt != null;
            }
        }

        /// <summary>
        /// Applies only the cancellation check. It then hands the whole dispatch to
        /// RaiseNotifyFileListInfoUpdated, with this instance as sender and all four values
        /// unchanged.
        /// </summary>
        public virtual async Task NotifyForFileListInfoUpdated(ushort masterDevAddr, ushort clientDevAddr, string updatedFileListInfoDilePath, bool isError = false)
        {
            // A null source means no cancellation has been set up, so the raise goes ahead; a
            // cancelled source skips the raise entirely.
            if (CancelAllOperationToken != null)
            {
                if (CancelAllOperationToken.IsCancellationRequested)
                    return;
            }

            // The dispatch, and how handler errors are treated, lie in
            // RaiseNotifyFileListInfoUpdated, and this method awaits it to completion.
            await RaiseNotifyFileListInfoUpdated(this, masterDevAddr, clientDevAddr, updatedFileListInfoDilePath, isError);
        }
        #endregion

        /// <summary>
        /// Same dispatch over the OnEventTransaction subscribers as NotifyForEventTransaction. The
        /// sender parameter is not forwarded: each handler receives this instance instead.
        /// </summary>
        protected async Task OnEventTransactionWhileHandshake(ConnectionManagerFtdiBase sender, TransactionEvent evtTransaction)
        {
            // Same early exit as the other raisers: a cancelled source means no subscriber is
            // called.
            if (CancelAllOperationToken != null)
            {
                if (CancelAllOperationToken.IsCancellationRequested)
                    return;
            }

            // Reads the same field as NotifyForEventTransaction, so transactions raised during a
            // handshake reach the same subscribers.
            NotifyEventTransaction transaction = vi7JDeZbE2;
            if (transaction != null)
            {
                foreach (NotifyEventTransaction nd in transaction.GetInvocationList())
                {
                    try
                    {
                        // https://learn.microsoft.com/de-de/dotnet/csharp/asynchronous-programming/task-asynchronous-programming-model#a-hrefhow-to-cancel-a-task-and-its-childrena-most-robust-way-to-cancel-a-task-or-asynchronous-operation
                        try
                        {
                            // Checked before each handler. A cancel arriving between two handlers
                            // ends the loop, and the later handlers are not called for this
                            // transaction.
                            if (!CancelAllOperationToken.IsCancellationRequested)
                            {
                                // https://learn.microsoft.com/de-de/dotnet/csharp/asynchronous-programming/task-asynchronous-programming-model#a-hrefhow-to-cancel-a-task-that-doesnt-support-cancellationa-task-that-doesnt-support-cancellation
                                await Task.Run(() => nd(this, evtTransaction), CancelAllOperationToken.Token);
                            }
                            else
                            {
                                // OperationCanceledException
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            // Logged as a warning, and the loop continues with the next
                            // subscriber.
                            VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the called delegate function! Exception: " + "\"" + ex.Message + "\"");
                        }
                        catch (Exception exc)
                        {
                            VisuPress.Logging.Logger.LogException("In the called delegate function was an exception thrown! Exception: ", exc);
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the received event! Exception: " + "\"" + ex.Message + "\"");
                    }
                    catch (Exception exc)
                    {
                        VisuPress.Logging.Logger.LogException("In the received event was an exception thrown! Exception: ", exc);
                    }
                }
            }
        }
        #region OnNewHandshakeState

        /// <summary>
        /// Lock-free event over U6IJKlo3tn, raised by NotifyForNewHandshakeState below.
        /// </summary>
        public event NotifyNewHandshakeState OnNewHandshakeState
        {
            add
            {
                NotifyNewHandshakeState value2;
                NotifyNewHandshakeState value3;
                do
                {
                    value2 = U6IJKlo3tn;
                    value3 = (NotifyNewHandshakeState)Delegate.Combine(value2, value);
                }
                while (Interlocked.CompareExchange(ref U6IJKlo3tn, value3, value2) != value2);

            }
            remove
            {
                NotifyNewHandshakeState value2;
                NotifyNewHandshakeState value3;
                do
                {
                    value2 = U6IJKlo3tn;
                    value3 = (NotifyNewHandshakeState)Delegate.Remove(value2, value);
                }
                while (Interlocked.CompareExchange(ref U6IJKlo3tn, value3, value2) != value2);
            }
        }

        /// <summary>
        /// True while U6IJKlo3tn holds at least one handler.
        /// </summary>
        public bool IsNotifyNewHandshakeStateSubscribed
        {
            get
            {
                return U6IJKlo3tn != null;
            }
        }

        /// <summary>
        /// Internal raiser for OnNewHandshakeState. The lambda captures the three arguments, so
        /// every handler sees the same deviceId, devType and handshakeState even though it runs
        /// later on the thread pool.
        /// </summary>
        internal virtual async Task NotifyForNewHandshakeState(int deviceId, DeviceType devType, HandshakeState handshakeState)
        {
            if (CancelAllOperationToken != null)
            {
                if (CancelAllOperationToken.IsCancellationRequested)
                    return;
            }

            // Snapshot of the subscribers, so changes made while handlers run do not alter this
            // raise.
            NotifyNewHandshakeState changed = U6IJKlo3tn;
            if (changed != null)
            {
                foreach (NotifyNewHandshakeState nd in changed.GetInvocationList())
                {
                    try
                    {
                        try
                        {
                            // Per-handler cancellation check. Once cancelled, the break skips the
                            // remaining handlers, and the method still returns a completed task.
                            if (!CancelAllOperationToken.IsCancellationRequested)
                            {
                                await Task.Run(() => nd(this, deviceId, devType, handshakeState), CancelAllOperationToken.Token);
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the called delegate function! Exception: " + "\"" + ex.Message + "\"");
                        }
                        catch (Exception exc)
                        {
                            // A failing handler is logged, and the next handler is still called
                            // with the same handshake state.
                            VisuPress.Logging.Logger.LogException("In the called delegate function was an exception thrown! Exception: ", exc);
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the received event! Exception: " + "\"" + ex.Message + "\"");
                    }
                    catch (Exception exc)
                    {
                        VisuPress.Logging.Logger.LogException("In the received event was an exception thrown! Exception: ", exc);
                    }
                }
            }

            // Task.Delay(0) returns an already completed task, so this await neither yields nor
            // waits.
            await Task.Delay(0);
            return;
        }

        #endregion

        #region OnNewHandshakeInfo

        /// <summary>
        /// Lock-free event over nOfJ287NNS, raised by NotifyForNewHandshakeInfo.
        /// </summary>
        public event HandshakeInfoEventHandler OnHandshakeInfo
        {
            add
            {
                HandshakeInfoEventHandler value2;
                HandshakeInfoEventHandler value3;
                do
                {
                    value2 = nOfJ287NNS;
                    value3 = (HandshakeInfoEventHandler)Delegate.Combine(value2, value);
                }
                while (Interlocked.CompareExchange(ref nOfJ287NNS, value3, value2) != value2);

            }
            remove
            {
                HandshakeInfoEventHandler value2;
                HandshakeInfoEventHandler value3;
                do
                {
                    value2 = nOfJ287NNS;
                    value3 = (HandshakeInfoEventHandler)Delegate.Remove(value2, value);
                }
                while (Interlocked.CompareExchange(ref nOfJ287NNS, value3, value2) != value2);
            }
        }

        /// <summary>
        /// True while nOfJ287NNS holds at least one handler.
        /// </summary>
        public bool IsNotifyNewHandshakeInfoSubscribed
        {
            get
            {
                return nOfJ287NNS != null;
            }
        }

        /// <summary>
        /// Raises OnHandshakeInfo and forwards all six values unchanged to each handler, one
        /// handler at a time.
        /// </summary>
        public virtual async Task NotifyForNewHandshakeInfo(DeviceType devType, int masterId, string clientKey, string sensorKey, bool bIsConnected, bool bIsCompatible)
        {
            if (CancelAllOperationToken != null)
            {
                if (CancelAllOperationToken.IsCancellationRequested)
                    return;
            }

            HandshakeInfoEventHandler ch = nOfJ287NNS;
            if (ch != null)
            {
                // Cast and ToArray turn the invocation list into a typed array up front, so the
                // foreach needs no per-element cast. The set of handlers is fixed for this raise,
                // as in the other raisers.
                HandshakeInfoEventHandler[] array = ch.GetInvocationList().Cast<HandshakeInfoEventHandler>().ToArray();
                foreach (HandshakeInfoEventHandler nd in array)
                {
                    try
                    {
                        try
                        {
                            // Same per-handler cancellation check: after a cancel, no further
                            // handler receives this handshake info.
                            if (!CancelAllOperationToken.IsCancellationRequested)
                            {
                                await Task.Run(() => nd(this, devType, masterId, clientKey, sensorKey, bIsConnected, bIsCompatible), CancelAllOperationToken.Token);
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the called delegate function! Exception: " + "\"" + ex.Message + "\"");
                        }
                        catch (Exception exc)
                        {
                            VisuPress.Logging.Logger.LogException("In the called delegate function was an exception thrown! Exception: ", exc);
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the received event! Exception: " + "\"" + ex.Message + "\"");
                    }
                    catch (Exception exc)
                    {
                        VisuPress.Logging.Logger.LogException("In the received event was an exception thrown! Exception: ", exc);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        ///  Shortcut to cancel all handshake operations from the UI thread (without using of the event OnNewHandshakeState)!
        /// Please note: The communication is already disconnected therefore the event OnNewHandshakeState is not raised anymore!
        /// </summary>
        protected virtual void CancelHandshakeOperations()
        {
            // Does nothing when there is no source. The guard skips a second Cancel. A cancelled
            // source stays cancelled, so from then on every raiser in this file calls no further
            // handlers until the field holds a new source.
            if (CancelAllOperationToken != null)
            {
                if (!CancelAllOperationToken.IsCancellationRequested)
                {
                    CancelAllOperationToken.Cancel();
                }
            }
        }

        /// <summary>
        /// <see cref="IConnectionManagerFtdiBase.CancelConnectionOperations"/>
        /// The cancellation is not thread safe!
        /// </summary>
        /// <returns>true for cancellation has been initiated</returns>
        public bool CancelConnectionOperations()
        {
            // Cancel sets the flag before it returns, so the value read next is true whenever
            // Cancel returns normally. Cancel also runs any callbacks registered on the token.
            CancelAllOperationToken.Cancel();
            return CancelAllOperationToken.IsCancellationRequested;
        }

        /// <summary>
        /// <see cref="IConnectionManagerFtdiBase.AreCancelConnectionOperationsRequested"/>
        /// </summary>
        public bool AreCancelConnectionOperationsRequested
        {
            get
            {
                // With no source, nothing can have been cancelled, so false is reported.
                if (CancelAllOperationToken == null)
                    return false;
                else
                    return CancelAllOperationToken.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Information about USB FTDI devices connected to a computer can be obtained with the FTD2XX_NET.FTDI.GetDeviceList by package FTD2XX_NET!
        /// </summary>
        /// <returns>List of FTDI_USBDeviceInfo</returns>
        public virtual List<FTDI_USBDeviceInfo> GetFTDIUSBDevices(string strIncludeFilterForDevDescription = null)
        {
            // Sample output from FTDI Sample application:
            //1 - Manufacturer = FTDI, Manufacturer ID = , Description = USB <-> Serial Cable, SerialNumber = FTALLRU2, Vid/Pid = 0403 / 6001, Handle flags 4458306, ExistingCOMPort = -1
            //2 - Manufacturer = FTDI, Manufacturer ID = , Description = Dual RS232-HS A, SerialNumber = FTALLRU2 B, Vid/Pid = 0403 / 6010, Handle flags 4458304, ExistingCOMPort = -1

            List<FTDI_USBDeviceInfo> _UsbPlugInDevices = new List<FTDI_USBDeviceInfo>();

            // Everything runs inside one try. An exception at any point, such as the native driver
            // library not being found, is logged, and the devices collected up to then are
            // returned.
            try
            {
                // Stays 0 if the count query fails; the method then returns an empty list.
                UInt32 numDevs = 0;
                FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;

                // Get the number of devices attached regardless of port. On connected VAIO I see FT4222 which supports 4 different means of communication.
                TT_FTDI ftdi = new TT_FTDI();
                // The count covers every FTDI interface the driver reports. A multi-interface chip
                // can show up as several entries, as the sample lines with the A and B suffixes
                // show.
                ftStatus = ftdi.GetNumberOfDevices(ref numDevs);
                // Any status other than FT_OK skips the enumeration, and the empty list is
                // returned.
                if (ftStatus == FTDI.FT_STATUS.FT_OK)
                {
                    // Zero devices skips the allocation and the device-list call.
                    if (numDevs > 0)
                    {
                        // Allocate storage for list based on numDevs
                        FTDI.FT_DEVICE_INFO_NODE[] allDevices = new FTDI.FT_DEVICE_INFO_NODE[numDevs];
                        // Populate our device list
                        ftStatus = ftdi.GetDeviceList(allDevices);
                        // The array size comes from the earlier count; if the list call fails,
                        // nothing is added.
                        if (ftStatus == FTDI.FT_STATUS.FT_OK)
                        {
                            // i serves both as the array index and as the index passed to
                            // OpenByIndex, so both refer to the same enumeration order.
                            for (uint i = 0; i < numDevs; i++)
                            {
                                FTDI.FT_DEVICE_INFO_NODE node = allDevices[i];
                                // An entry the list call left null is skipped instead of
                                // dereferenced.
                                if (node == null)
                                    continue; // Use the next array element!

                                string strFlags = string.Format("{0:x}", node.Flags);

                                // Bit 0 set - device is open.
                                bool bIsOpen = false;
                                // Only bit 0 matters here. Flags 0x3 has bit 0 set and marks the
                                // device open; flags 0x2 leaves it closed.
                                if ((node.Flags & 0x1) != 0)
                                    bIsOpen = true;

                                // vs. device FDD00 (0cf3/7040) on Dev Notebook in USB Hub!                              
                                if (node.Type == FTDI.FT_DEVICE.FT_DEVICE_UNKNOWN)
                                    continue;

                                // Device type FT_DEVICE_ 
                                // In Serial Number mode " A" will show under SerialNo
                                string strType = node.Type.ToString();
                                // Device vendor ID & product ID
                                // e.g. on FT4232H: FT_VID: 0x0403 FT_PID: 0x6011
                                string strDeviceId = string.Format("{0:X8}", node.ID);
                                // Location ID of the device
                                string strLocId = string.Format("{0:x}", node.LocId);
                                // Serial number of the device
                                string strSerNum = node.SerialNumber.ToString();
                                // Name e.g. "USB <-> Serial Cable" or "USB Serial Converter"
                                string strDesc = node.Description.ToString();

                                // Comp with defConst in class UsbDeviceInfo:
                                string strVID = strDeviceId.Substring(0, 4); // VID is the first 4 hex digits of DWORD value, e.g. "0403" for FTDI (see https://www.ftdichip.com/Support/SoftwareExamples/CodeExamples/VIDPID.htm)
                                // This split depends on the X8 format always giving eight hex
                                // digits with leading zeros. ID 0x04036001 becomes "04036001", so
                                // the VID is "0403" and the PID is "6001". A small ID such as
                                // 0x6001 becomes "00006001", giving VID "0000".
                                string strPID = strDeviceId.Substring(4);    // PID is the last 4 hex digits of DWORD value (see https://www.ftdichip.com/Support/SoftwareExamples/CodeExamples/VIDPID.htm)

                                // Stays empty for a device that is already open, and for one whose
                                // COM port query fails.
                                string strPortCom = ""; // e.g. "COM19"
                                if (bIsOpen == false)
                                {
                                    // Opens by the same index, reads the COM port and closes
                                    // again. A throw from GetCOMPort is swallowed, and the device
                                    // is still listed with the port string as it stands.
                                    ftStatus = ftdi.OpenByIndex(i);
                                    try
                                    {
                                        ftdi.GetCOMPort(ref strPortCom);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    ftdi.Close();
                                }
                                // The description, raw node, port and open flag go into the device
                                // info object. The filters below read its IsFT4222H0_Device and
                                // IsFT4222H0_SPI_Device properties.
                                FTDI_USBDeviceInfo ftdiUsbPnpDevice = new FTDI_USBDeviceInfo(strDesc, node, strPortCom, bIsOpen);
                                // VID String length must equal 4 chars e.g. "0403"
                                // PID String length must equal 4 chars e.g. "6001"
                                bool bAddDevice = true;
                                // Case-insensitive substring match through ToLower: the filter
                                // "serial" matches "USB <-> Serial Cable". A null filter keeps
                                // every device, and so does an empty filter, because IndexOf of an
                                // empty string returns 0.
                                if (strIncludeFilterForDevDescription != null)
                                    bAddDevice = strDesc.ToLower().IndexOf(strIncludeFilterForDevDescription.ToLower()) != -1;


                                // Exceptional case: Override all other filters!
                                // The somLabs FT4222H: ATTENTION The FTDI VID,PID are 0403 / 601c (!!!)
                                if (ftdiUsbPnpDevice.IsFT4222H0_Device)
                                {
                                    // Override all other filters ...
                                    bAddDevice = true;
                                }

                                bool bIsOnBlackList = false;

                                if (bAddDevice && bIsOnBlackList == false)
                                {
                                    // FT4222H devices bypass the description filter above, but
                                    // only the SPI variant is added. Any other FT4222H entry is
                                    // dropped even when its description matches the filter.
                                    if (ftdiUsbPnpDevice.IsFT4222H0_Device)
                                    {
                                        if (ftdiUsbPnpDevice.IsFT4222H0_SPI_Device)
                                            // FT4222H_0_SNG_ADAPTER ... SPI slave or slave interface config & operation.
                                            _UsbPlugInDevices.Add(ftdiUsbPnpDevice);
                                    }
                                    else
                                        _UsbPlugInDevices.Add(ftdiUsbPnpDevice);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // System.IO.FileNotFoundException: Das angegebene Datei wurde nicht gefunden.
                VisuPress.Logging.Logger.LogException("GetFTDIUSBDevices() failed!", ex);
            }

            // Never null: the list is empty when enumeration fails early or no device qualifies.
            return _UsbPlugInDevices;
        }

        /// <summary>
        /// On USB PnP events where the connection is closed and the USB device is removed from the computer then this method returns null!
        /// Using a tray icon context menu then on each mouse click on the context menu entry "connect" the underlying method is called.
        /// </summary>
        /// <param name="pnpDeviceId"></param>
        /// <returns></returns>
        public virtual FTDI_USBDeviceInfo GetPluggedUSBDevice(string pnpDeviceId)
        {
            // A null or empty id returns null at once, without enumerating devices.
            if (pnpDeviceId == null || pnpDeviceId == "")
                return null;

            FTDI_USBDeviceInfo ftdiUsbPnpDevice = null;

            try
            {
                // Enumerates again on every call with no description filter. Each closed device is
                // opened briefly to read its COM port, so each call repeats the full device scan.
                List<FTDI_USBDeviceInfo> ftdiUsbDevices = GetFTDIUSBDevices();
                if (ftdiUsbDevices != null)
                {
                    foreach (FTDI_USBDeviceInfo usbFtdiPnpDevice in ftdiUsbDevices)
                    {
                        // Exact, case-sensitive comparison with string.Equals; the first matching
                        // device wins.
                        if (usbFtdiPnpDevice.PnPDeviceId.Equals(pnpDeviceId))
                        {
                            ftdiUsbPnpDevice = usbFtdiPnpDevice;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("GetPluggedUSBDevice(...) fails unexpected!", ex);

            }
            // Null when no plugged device has this id, or when an exception was caught and logged
            // above.
            return ftdiUsbPnpDevice;
        }
        #endregion

        #region OnNewLiveDataResult
        /// <summary>
        /// Protected event over ve4JjcxoY2 with the same lock-free accessors, so only this class
        /// and derived classes can subscribe.
        /// </summary>
        protected event NotifyNewLiveData OnNewLiveData
        {
            add
            {
                NotifyNewLiveData value2;
                NotifyNewLiveData value3;
                do
                {
                    value2 = ve4JjcxoY2;
                    value3 = (NotifyNewLiveData)Delegate.Combine(value2, value);
                }
                while (Interlocked.CompareExchange(ref ve4JjcxoY2, value3, value2) != value2);

            }
            remove
            {
                NotifyNewLiveData value2;
                NotifyNewLiveData value3;
                do
                {
                    value2 = ve4JjcxoY2;
                    value3 = (NotifyNewLiveData)Delegate.Remove(value2, value);
                }
                while (Interlocked.CompareExchange(ref ve4JjcxoY2, value3, value2) != value2);
            }
        }

        /// <summary>
        /// Protected as well; true while ve4JjcxoY2 holds at least one handler.
        /// </summary>
        protected bool IsNotifyListeningLiveDataResultSubscribed
        {
            get
            {
                return ve4JjcxoY2 != null;
            }
        }
        #endregion

        #region NotifyEndStreamLiveData
        /// <summary>
        /// Lock-free event over xsyJSh9QHk, raised by NotifyForEndStreamLiveData.
        /// </summary>
        public event NotifyEndStreamLiveData OnEndStreamLiveData
        {
            add
            {
                NotifyEndStreamLiveData value2;
                NotifyEndStreamLiveData value3;
                do
                {
                    value2 = xsyJSh9QHk;
                    value3 = (NotifyEndStreamLiveData)Delegate.Combine(value2, value);
                }
                while (Interlocked.CompareExchange(ref xsyJSh9QHk, value3, value2) != value2);

            }
            remove
            {
                NotifyEndStreamLiveData value2;
                NotifyEndStreamLiveData value3;
                do
                {
                    value2 = xsyJSh9QHk;
                    value3 = (NotifyEndStreamLiveData)Delegate.Remove(value2, value);
                }
                while (Interlocked.CompareExchange(ref xsyJSh9QHk, value3, value2) != value2);
            }
        }

        public bool IsNotifyEndStreamLiveDataSubscribed
        {
            get
            {
                return xsyJSh9QHk != null;
            }
        }

        /// <summary>
        /// Raises OnEndStreamLiveData with the connection index and the success flag, calling
        /// handlers one after another.
        /// </summary>
        protected virtual async Task NotifyForEndStreamLiveData(int nSensorConnectionIndex, bool finishedSuccessful)
        {
            if (CancelAllOperationToken != null)
            {
                if (CancelAllOperationToken.IsCancellationRequested)
                    return;
            }

            NotifyEndStreamLiveData nEvent = xsyJSh9QHk;
            if (nEvent != null)
            {
                foreach (NotifyEndStreamLiveData nd in nEvent.GetInvocationList())
                {
                    try
                    {
                        try
                        {
                            // The source must be non-null and not cancelled. A null source ends
                            // the loop at the first handler without calling it.
                            if (CancelAllOperationToken != null && !CancelAllOperationToken.IsCancellationRequested)
                            {
                                await Task.Run(() => nd.Invoke(this, nSensorConnectionIndex, finishedSuccessful), CancelAllOperationToken.Token);
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the called delegate function! Exception: " + "\"" + ex.Message + "\"");
                        }
                        catch (Exception exc)
                        {
                            VisuPress.Logging.Logger.LogException("In the called delegate function was an exception thrown! Exception: ", exc);
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the received event! Exception: " + "\"" + ex.Message + "\"");
                    }
                    catch (Exception exc)
                    {
                        VisuPress.Logging.Logger.LogException("In the received event was an exception thrown! Exception: ", exc);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// <see cref="IConnectionManagerFtdiBase.GetRSSI"/>
        /// </summary>
        public sbyte GetRSSI(int nSensorConnectionIndex)
        {
            // An invalid index yields 0 rather than an exception.
            if (!IsValidConnectionIndex(nSensorConnectionIndex))
                return 0;

            // Returns the last stored reading. After ResetConnectionStateInfos this is 127 until
            // InternalUpdateConnectionStateInfos stores another value.
            return lsaJwbqQQI[nSensorConnectionIndex];
        }

        /// <summary>
        /// <see cref="IConnectionManagerFtdiBase.GetSOCI"/>
        /// </summary>
        public byte GetSOCI(int nSensorConnectionIndex)
        {
            // An invalid index yields 255, the same value that ResetConnectionStateInfos writes.
            if (!IsValidConnectionIndex(nSensorConnectionIndex))
                return 255;

            return aD5Jz1K4Bl[nSensorConnectionIndex];
        }

        /// <summary>
        /// <see cref="IConnectionManagerFtdiBase.ResetConnectionStateInfos"/>
        /// </summary>
        public void ResetConnectionStateInfos()
        {
            // Writes 127 and 255, the values InternalUpdateConnectionStateInfos treats as "no new
            // reading". After a reset, every connection reports the same state it had before any
            // update.
            for (int i = 0; i < R8NJq0s1Av; i++)
            {
                lsaJwbqQQI[i] = 127;
                aD5Jz1K4Bl[i] = 255;
            }
        }

        /// <summary>
        /// Stores new readings. Each argument left at its default is skipped, so one call can
        /// update only RSSI, only SOCI or only the buffer size.
        /// </summary>
        protected bool InternalUpdateConnectionStateInfos(int nSensorConnectionIndex, long inputBufferSize = -1, sbyte rssi = 127, byte soci = 255)
        {
            if (!IsValidConnectionIndex(nSensorConnectionIndex))
                return false;

            try
            {
                // The buffer size goes into a single field that is not per index, so the last call
                // for any connection wins. A value of 4096 is stored as 4096; the default -1
                // leaves the field as it was.
                if (inputBufferSize >= 0)
                {
                    // In an unchecked context the cast keeps the low 32 bits, so 4294967296 would
                    // be stored as 0.
                    e0LM8RaqZh = (uint)inputBufferSize;
                }

                // 127 marks "unchanged", so a reading of exactly 127 is not stored here. An rssi
                // of -60 is stored, and 127 is ignored.
                if (rssi != 127)
                {
                    lsaJwbqQQI[nSensorConnectionIndex] = rssi;
                }

                // 255 marks "unchanged" in the same way: a soci of 80 is stored, and 255 leaves
                // the previous value.
                if (soci != 255)
                {
                    aD5Jz1K4Bl[nSensorConnectionIndex] = soci;
                }
            }
            catch (Exception)
            {
            }

            // True for any valid index, even if one of the writes above threw and was swallowed;
            // false only for an invalid index.
            return true;
        }

        #region NotifyNewConnectionStateInfo

        /// <summary>
        /// Lock-free event over TgZM7T1Lfl, raised by NotifyForNewConnectionStateInfo.
        /// </summary>
        public event NotifyNewConnectionStateInfo OnNewConnectionStateInfo
        {
            add
            {
                NotifyNewConnectionStateInfo value2;
                NotifyNewConnectionStateInfo value3;
                do
                {
                    value2 = TgZM7T1Lfl;
                    value3 = (NotifyNewConnectionStateInfo)Delegate.Combine(value2, value);
                }
                while (Interlocked.CompareExchange(ref TgZM7T1Lfl, value3, value2) != value2);

            }
            remove
            {
                NotifyNewConnectionStateInfo value2;
                NotifyNewConnectionStateInfo value3;
                do
                {
                    value2 = TgZM7T1Lfl;
                    value3 = (NotifyNewConnectionStateInfo)Delegate.Remove(value2, value);
                }
                while (Interlocked.CompareExchange(ref TgZM7T1Lfl, value3, value2) != value2);
            }
        }

        public bool IsNotifyNewConnectionStateInfoSubscribed
        {
            get
            {
                return TgZM7T1Lfl != null;
            }
        }

        /// <summary>
        /// The defaults here are not the same as in InternalUpdateConnectionStateInfos: rssi
        /// defaults to -128, not 127. Every value, default or not, is passed to the handlers as is.
        /// </summary>
        protected virtual async Task NotifyForNewConnectionStateInfo(int nSensorConnectionIndex, long inputBufferSize = -1, sbyte rssi = -128, byte soci = 255)
        {
            if (CancelAllOperationToken != null)
            {
                if (CancelAllOperationToken.IsCancellationRequested)
                    return;
            }

            NotifyNewConnectionStateInfo nEvent = TgZM7T1Lfl;
            if (nEvent != null)
            {
                foreach (NotifyNewConnectionStateInfo nd in nEvent.GetInvocationList())
                {
                    try
                    {
                        try
                        {
                            // Requires a non-null, uncancelled source before each handler;
                            // otherwise the loop ends there.
                            if (CancelAllOperationToken != null && !CancelAllOperationToken.IsCancellationRequested)
                            {
                                await Task.Run(() => nd(this, nSensorConnectionIndex, inputBufferSize, rssi, soci), CancelAllOperationToken.Token);
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the called delegate function! Exception: " + "\"" + ex.Message + "\"");
                        }
                        catch (Exception exc)
                        {
                            VisuPress.Logging.Logger.LogException("In the called delegate function was an exception thrown! Exception: ", exc);
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the received event! Exception: " + "\"" + ex.Message + "\"");
                    }
                    catch (Exception exc)
                    {
                        VisuPress.Logging.Logger.LogException("In the received event was an exception thrown! Exception: ", exc);
                    }
                }
            }
        }

        #endregion

        #region OnDisturbedCommunication

        // An external event informs about a detected radio communication loss.
        public event NotifyDisturbedCommunication OnDisturbedCommunication
        {
            // Lock-free subscribe over JwtMrxZXB9; NotifyForDisturbedCommunication reads the same
            // field.
            add
            {
                NotifyDisturbedCommunication value2;
                NotifyDisturbedCommunication value3;
                do
                {
                    value2 = JwtMrxZXB9;
                    value3 = (NotifyDisturbedCommunication)Delegate.Combine(value2, value);
                }
                while (Interlocked.CompareExchange(ref JwtMrxZXB9, value3, value2) != value2);

            }
            remove
            {
                NotifyDisturbedCommunication value2;
                NotifyDisturbedCommunication value3;
                do
                {
                    value2 = JwtMrxZXB9;
                    value3 = (NotifyDisturbedCommunication)Delegate.Remove(value2, value);
                }
                while (Interlocked.CompareExchange(ref JwtMrxZXB9, value3, value2) != value2);
            }
        }

        /// <summary>
        /// True while JwtMrxZXB9 holds at least one handler.
        /// </summary>
        public bool IsNotifyDisturbedCommunicationSubscribed
        {
            get
            {
                return JwtMrxZXB9 != null;
            }
        }

        protected CommunicationInterruptionType[] CurrentCommunicationInterruptionType
        {
            get
            {
                // Returns the array object itself, not a copy, so writes through this property
                // change the stored per-connection states.
                return SFCMTO9Ge3;
            }
        }

        /// <summary>
        /// <see cref="IConnectionManagerFtdiBase.IsAtLeastOneConnectionDisturbed"/>
        /// </summary>
        public virtual bool IsAtLeastOneConnectionDisturbed
        {
            get
            {
                // Checks each index below ConnectionCount and skips invalid ones. A connection
                // only counts while IsReading is true. Example: if only index 1 is reading and it
                // is disturbed, the result is true; once index 1 stops reading, the result is
                // false even though its stored state is unchanged.
                for (int i = 0; i < (int)ConnectionCount; i++)
                {
                    if (!IsValidConnectionIndex(i))
                        continue;

                    if (IsReading(i))
                    {
                        if (SFCMTO9Ge3[i] != CommunicationInterruptionType.NoDisturbance)
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// <see cref="IConnectionManagerFtdiBase.IsConnectionDisturbed"/>
        /// <param name="nSensorConnectionIndex">The index matches the index used by StartStreaming, StopStreaming, Connect, Disconnect, ...</param>
        /// </summary>
        public bool IsConnectionDisturbed(int nSensorConnectionIndex)
        {
            // Same rule for one index: an invalid index or a connection that is not reading gives
            // false. Otherwise any state other than NoDisturbance gives true.
            if (!IsValidConnectionIndex(nSensorConnectionIndex))
                return false;

            if (!IsReading(nSensorConnectionIndex))
                return false;

            if (SFCMTO9Ge3[nSensorConnectionIndex] != CommunicationInterruptionType.NoDisturbance)
                return true;

            return false;
        }

        public virtual bool IsDisturbedStateChanged(int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType)
        {
            if (!IsValidConnectionIndex(nSensorConnectionIndex))
                return false;

            // Unlike IsConnectionDisturbed, the reading state is not consulted. The result only
            // reports whether the given type differs from the stored one, which separates a change
            // from a repeat of the same state.
            if (SFCMTO9Ge3[nSensorConnectionIndex] != eInterruptionType)
                return true;

            return false;
        }

        protected void InternalUpdateDisturbedStateInfo(int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType)
        {
            // An index below zero or past the end updates every connection instead of throwing.
            // With four entries, -1 or 4 sets all four, while 2 sets only entry 2. The bound here
            // is the array length, not IsValidConnectionIndex.
            if (nSensorConnectionIndex < 0 || SFCMTO9Ge3.Length - 1 < nSensorConnectionIndex)
            {
                for (int i = 0; i < SFCMTO9Ge3.Length; i++)
                {
                    SFCMTO9Ge3[i] = eInterruptionType;
                }
            }
            else
                SFCMTO9Ge3[nSensorConnectionIndex] = eInterruptionType;
        }

        /// <summary>
        /// Raises OnDisturbedCommunication with the index and interruption type as given; storing
        /// the state is left to InternalUpdateDisturbedStateInfo.
        /// </summary>
        protected virtual async Task NotifyForDisturbedCommunication(int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType)
        {
            if (CancelAllOperationToken != null)
            {
                if (CancelAllOperationToken.IsCancellationRequested)
                    return;
            }

            NotifyDisturbedCommunication nEvent = JwtMrxZXB9;
            if (nEvent != null)
            {
                foreach (NotifyDisturbedCommunication nd in nEvent.GetInvocationList())
                {
                    try
                    {
                        try
                        {
                            // A null or cancelled source ends the loop before the next handler.
                            if (CancelAllOperationToken != null && !CancelAllOperationToken.IsCancellationRequested)
                            {
                                await Task.Run(() => nd(this, nSensorConnectionIndex, eInterruptionType), CancelAllOperationToken.Token);
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the called delegate function! Exception: " + "\"" + ex.Message + "\"");
                        }
                        catch (Exception exc)
                        {
                            VisuPress.Logging.Logger.LogException("In the called delegate function was an exception thrown! Exception: ", exc);
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the received event! Exception: " + "\"" + ex.Message + "\"");
                    }
                    catch (Exception exc)
                    {
                        VisuPress.Logging.Logger.LogException("In the received event was an exception thrown! Exception: ", exc);
                    }
                }
            }
        }
        #endregion

        #region OnNewRecordData
        /// <summary>
        /// Lock-free event over mM7MJdwBVw, raised by NotifyForNewRecordSensorResult.
        /// </summary>
        public event NotifyNewRecordData OnNewRecordData
        {
            add
            {
                NotifyNewRecordData value2;
                NotifyNewRecordData value3;
                do
                {
                    value2 = mM7MJdwBVw;
                    value3 = (NotifyNewRecordData)Delegate.Combine(value2, value);
                }
                while (Interlocked.CompareExchange(ref mM7MJdwBVw, value3, value2) != value2);

            }
            remove
            {
                NotifyNewRecordData value2;
                NotifyNewRecordData value3;
                do
                {
                    value2 = mM7MJdwBVw;
                    value3 = (NotifyNewRecordData)Delegate.Remove(value2, value);
                }
                while (Interlocked.CompareExchange(ref mM7MJdwBVw, value3, value2) != value2);
            }
        }

        /// <summary>
        /// True while mM7MJdwBVw holds at least one handler.
        /// </summary>
        public bool IsNotifyNewRecordDataSubscribed
        {
            get
            {
                return mM7MJdwBVw != null;
            }
        }

        /// <summary>
        /// Every handler receives the same buffer array, not a copy, so a handler that changes it
        /// affects the handlers called after it.
        /// </summary>
        protected virtual async Task NotifyForNewRecordSensorResult(int nSensorConnectionIndex, byte[] buffer)
        {
            if (CancelAllOperationToken != null)
            {
                if (CancelAllOperationToken.IsCancellationRequested)
                    return;
            }

            NotifyNewRecordData evtHandler = mM7MJdwBVw;
            if (evtHandler != null)
            {
                foreach (NotifyNewRecordData nd in evtHandler.GetInvocationList())
                {
                    try
                    {
                        try
                        {
                            // Checked before each handler: a null or cancelled source stops
                            // delivery of this buffer to the remaining subscribers.
                            if (CancelAllOperationToken != null && !CancelAllOperationToken.IsCancellationRequested)
                            {
                                await Task.Run(() => nd.Invoke(this, nSensorConnectionIndex, buffer), CancelAllOperationToken.Token);
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the called delegate function! Exception: " + "\"" + ex.Message + "\"");
                        }
                        catch (Exception exc)
                        {
                            VisuPress.Logging.Logger.LogException("In the called delegate function was an exception thrown! Exception: ", exc);
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the received event! Exception: " + "\"" + ex.Message + "\"");
                    }
                    catch (Exception exc)
                    {
                        VisuPress.Logging.Logger.LogException("In the received event was an exception thrown! Exception: ", exc);
                    }
                }
            }
        }
        #endregion

        #region OnEndStreamRecordData
        /// <summary>
        /// Lock-free event over DACMMM0Ad3, raised by NotifyForEndStreamRecordData.
        /// </summary>
        public event NotifyEndStreamRecordData OnEndStreamRecordData
        {
            add
            {
                NotifyEndStreamRecordData value2;
                NotifyEndStreamRecordData value3;
                do
                {
                    value2 = DACMMM0Ad3;
                    value3 = (NotifyEndStreamRecordData)Delegate.Combine(value2, value);
                }
                while (Interlocked.CompareExchange(ref DACMMM0Ad3, value3, value2) != value2);

            }
            remove
            {
                NotifyEndStreamRecordData value2;
                NotifyEndStreamRecordData value3;
                do
                {
                    value2 = DACMMM0Ad3;
                    value3 = (NotifyEndStreamRecordData)Delegate.Remove(value2, value);
                }
                while (Interlocked.CompareExchange(ref DACMMM0Ad3, value3, value2) != value2);
            }
        }

        /// <summary>
        /// True while DACMMM0Ad3 holds at least one handler.
        /// </summary>
        public bool IsNotifyEndStreamRecordDataSubscribed
        {
            get
            {
                return DACMMM0Ad3 != null;
            }
        }
        /// <summary>
        /// Raises OnEndStreamRecordData, following the same sequence and cancellation rules as
        /// NotifyForEndStreamLiveData.
        /// </summary>
        protected virtual async Task NotifyForEndStreamRecordData(int nSensorConnectionIndex, bool finishedSuccessful)
        {
            if (CancelAllOperationToken != null)
            {
                if (CancelAllOperationToken.IsCancellationRequested)
                    return;
            }

            NotifyEndStreamRecordData nEvent = DACMMM0Ad3;
            if (nEvent != null)
            {
                foreach (NotifyEndStreamRecordData nd in nEvent.GetInvocationList())
                {
                    try
                    {
                        try
                        {
                            // A null or cancelled source ends the loop before the next handler is
                            // started.
                            if (CancelAllOperationToken != null && !CancelAllOperationToken.IsCancellationRequested)
                            {
                                await Task.Run(() => nd.Invoke(this, nSensorConnectionIndex, finishedSuccessful), CancelAllOperationToken.Token);
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the called delegate function! Exception: " + "\"" + ex.Message + "\"");
                        }
                        catch (Exception exc)
                        {
                            VisuPress.Logging.Logger.LogException("In the called delegate function was an exception thrown! Exception: ", exc);
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        VisuPress.Logging.Logger.LogWarn("OperationCanceledException occurred in the received event! Exception: " + "\"" + ex.Message + "\"");
                    }
                    catch (Exception exc)
                    {
                        VisuPress.Logging.Logger.LogException("In the received event was an exception thrown! Exception: ", exc);
                    }
                }
            }
        }
        #endregion

        #region OnEndFirmwareUpdateTransferData
        /// <summary>
        /// Same compare-and-swap loop as the other add accessors, placed in a private method that
        /// the event's add accessor calls.
        /// </summary>
        private void AddEndFirmwareUpdateTransferDataHandler(NotifyEndFirmwareUpdateTransferData value)
        {
            NotifyEndFirmwareUpdateTransferData value2;
            NotifyEndFirmwareUpdateTransferData value3;
            do
            {
                value2 = WKyMeVIRri;
                value3 = (NotifyEndFirmwareUpdateTransferData)Delegate.Combine(value2, value);
            }
            while (Interlocked.CompareExchange(ref WKyMeVIRri, value3, value2) != value2);
        }

        public event NotifyEndFirmwareUpdateTransferData OnEndFirmwareUpdateTransferData
        {
            add { AddEndFirmwareUpdateTransferDataHandler(value); }
            // Delegate.Remove is evaluated inside the CompareExchange argument, so it is computed
            // again from the freshly read value on each retry.
            remove
            {
                NotifyEndFirmwareUpdateTransferData value2;
                do
                {
                    value2 = WKyMeVIRri;
                }
                while (Interlocked.CompareExchange(ref WKyMeVIRri, (NotifyEndFirmwareUpdateTransferData)Delegate.Remove(value2, value), value2) != value2);
            }
        }

        /// <summary>Raised when a firmware image transfer to a device has ended (index -1: the hub).</summary>
        internal virtual async Task NotifyForEndFirmwareUpdateTransferData(int nSensorConnectionIndex, bool finishedSuccessful)
        {
            // With no subscribers or no cancellation source, nothing is raised. There is no
            // cancellation check before the snapshot; cancellation is tested per handler inside
            // the loop.
            NotifyEndFirmwareUpdateTransferData nEvent = WKyMeVIRri;
            if (nEvent == null || CancelAllOperationToken == null)
                return;
            foreach (NotifyEndFirmwareUpdateTransferData nd in nEvent.GetInvocationList())
            {
                try
                {
                    // A cancel seen before a handler ends the loop. A cancelled Task.Run start and
                    // any handler exception, OperationCanceledException included, fall into the
                    // single catch below; each is logged and the loop continues.
                    if (CancelAllOperationToken.IsCancellationRequested)
                        break;
                    await Task.Run(() => nd.Invoke(this, nSensorConnectionIndex, finishedSuccessful), CancelAllOperationToken.Token);
                }
                catch (Exception exc)
                {
                    // Logged with the exception, and the next handler is still called with the
                    // same index and success flag.
                    VisuPress.Logging.Logger.LogException("In the called delegate function was an exception thrown! Exception: ", exc);
                }
            }
        }
        #endregion
    }
}

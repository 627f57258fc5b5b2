/*
 * Forwards transaction events and file-list-update notices to subscribed handlers by posting the
 * calls onto the application dispatcher at normal priority. Transaction events of the hardware-log
 * kind are also written to the hardware log as the sender address plus the payload bytes rendered
 * as text, using the connection's byte order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using static VisuPress.CoreTypes.BaseConstants;
using Helpers;
using VisuPress.Logging;
namespace FtdiCommunication
{
    public abstract partial class ConnectionManagerFtdiBase : IConnectionManagerFtdiBase
    {
        #region TranscationEventHandling

        async Task RaiseEvtTransactionForUI (object sender, TransactionEvent evtTransaction)
        {
            await Helpers.CurrentAppDispatcher.InvokeAsync<Task>(async () =>
            {
                // The subscription flag is read when the posted call runs on the dispatcher
                // thread, not when it is queued.
                if (IsNotifyEventTransactionSubscribed)
                    await notifyEventTransaction?.Invoke(this, evtTransaction);
            }, DispatcherPriority.Normal);

            // Logging happens whether or not any handler is subscribed.
            if (CommunicationBase.EVT_HARDWARELOGMSG == evtTransaction.Event)
            {
                var hardwareLogMsg = $"from Addr: {evtTransaction.Address} Msg: ";
                hardwareLogMsg += TransferData.ByteArrayToString(evtTransaction.PayloadData, true, CommunicationIsBigEndian);
                await Logger.LogHardwareAsync(hardwareLogMsg);
            }
        }
        #endregion

        async Task RaiseNotifyFileListInfoUpdated(object sender, ushort masterDevAddr,
            ushort clientDevAddr, string updatedFileListInfoDilePath, bool isError)
        {
            await Helpers.CurrentAppDispatcher.InvokeAsync<Task>(async () =>
            {
                if (IsNotifyFileListInfoUpdatedSubscribed)
                    await notifyFileListInfoUpdated?.Invoke(masterDevAddr, clientDevAddr, updatedFileListInfoDilePath, isError);
            }, DispatcherPriority.Normal);
        }
    }
}

using System;
using System.Diagnostics;
using System.Threading;

namespace FtdiCommunication
{
    /// <summary>
    /// A command sent to the hub (address 0) or to a client. The reply is matched by message id; the
    /// named wait handle is signalled by the AsyncTransactionHandler when a reply with this id arrives.
    /// </summary>
    public class TransactionRequest : ITransaction
    {
        private static readonly int s_nProcessId = Process.GetCurrentProcess().Id;

        public ushort Address { get; private set; }
        public ushort Command { get; private set; }
        public ushort MessageId { get; private set; }
        public byte[] PayloadData { get; private set; }

        /// <summary>
        /// Manual-reset handle named after the message id (see EventWaitHandleName).
        /// </summary>
        public EventWaitHandle ResponseReceivedWaitEventHandle { get; private set; }

        public TransactionRequest(ushort addr, ushort cmd, ushort msgId, byte[] payload = null)
        {
            Address = addr;
            Command = cmd;
            MessageId = msgId;
            PayloadData = payload ?? new byte[0];
            ResponseReceivedWaitEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, GetEventWaitHandleName(msgId));
        }

        /// <summary>
        /// The name a request and its response share, so the handler can find the waiting request.
        /// </summary>
        public static string GetEventWaitHandleName(ushort msgId)
        {
            return "FtdiCommunication.Transaction." + s_nProcessId.ToString() + "." + msgId.ToString();
        }
    }
}

namespace FtdiCommunication
{
    /// <summary>
    /// A reply frame as received. It is a correct response when it answers its request's command
    /// with the request's message id; an error reply carries CMD_ERRORCODE and an error code payload.
    /// </summary>
    public class TransactionResponse : TransactionEvent
    {
        public TransactionResponse(byte[] byArrTransactionData, bool bCommunicationIsBigEndian = false, bool bUseCRC32Checksum = true)
            : base(byArrTransactionData, bCommunicationIsBigEndian, bUseCRC32Checksum)
        {
        }

        /// <summary>
        /// Set by the AsyncTransactionHandler when the response is handed to its request.
        /// </summary>
        public TransactionRequest Request { get; set; }

        public bool IsCorrectResponse
        {
            get
            {
                return IsValid && Request != null && IsResponseTransaction
                    && Command == Request.Command && MessageId == Request.MessageId && Address == Request.Address;
            }
        }

        public string EventWaitHandleName
        {
            get { return TransactionRequest.GetEventWaitHandleName(MessageId); }
        }
    }
}

using System;
using System.Linq;

using VisuPress.DataTransfer;


namespace FtdiCommunication
{
    /// <summary>
    /// General information of a transaction regardless if request/response/event.
    /// Used to create/decode transaction data.
    /// 
    /// Transaction is DATA that is exchanged between a communication client and server.
    /// A transaction CONTAINS one EVENT and the event describes what should happen with it on the server or client.
    /// 
    /// The general content of a transaction is:
    /// - Transaction token = 2 bytes
    /// - Address = 2 bytes, identifies source or destination
    /// - Command, Event, Error code = 2 bytes, describes what to do or what happened 
    /// - MessageId query/response = 2 bytes, identifies request, response, data stream chunk
    /// - RSSI and SOCI = 1 byte each
    /// - Status flags 1 and 2 = 1 byte each, describe peripheral and transaction type
    /// - Reserved bytes
    /// - DataLength = 2 bytes, length of DataByteArray
    /// - DataBytes[DataLength]
    /// - Checksum = 4bytes, CRC32, optional
    /// </summary>
    public class TransactionEvent : ITransaction
    {
        /// <summary>
        /// Defaults to little-endian. Changing it after construction does not rebuild the header
        /// helper, which keeps the endianness it was created with.
        /// </summary>
        private bool m_bCommunicationIsBigEndian = false;
        /// <summary>
        /// Most signaficant byte first
        /// Used by some microcontrollers and communication protocols
        /// </summary>
        public bool CommunicationIsBigEndian
        {
            get { return m_bCommunicationIsBigEndian; }
            set { m_bCommunicationIsBigEndian = value; }
        }

        /// <summary>
        /// Defaults to on. Both ends must agree, because the decoder strips the last 4 bytes as
        /// CRC32 when this is set.
        /// </summary>
        private bool m_bUseCRC32Checksum = true;
        public bool UseCRC32Checksum
        {
            get { return m_bUseCRC32Checksum; }
            set { m_bUseCRC32Checksum = value; }
        }

        /// <summary>
        /// Gets a readable description of the transaction: message id, event and address.
        /// </summary>
        public string Descriptor
        {
            get
            {
                string sEvtDescr = "UNKNOWN";
                // Known events are described as coming from the address. Unknown ones are shown as
                // going to it, with the raw event number beside the message id.
                if (CommunicationBase.EVT_DESCRIPTIONS.TryGetValue((int)this.Event, out sEvtDescr))
                {
                    return String.Format("#{1}: {0} from @{2}", sEvtDescr, this.MessageId, this.Address);
                }
                else
                {
                    return String.Format("#{1}(={3}): {0} to @{2}", "UNKNOWN", this.MessageId, this.Address, Event.ToString());
                }
            }
        }


        /// <summary>
        /// Replaced in the two constructors that take endianness. The one-argument byte constructor
        /// keeps this little-endian instance.
        /// </summary>
        private TransactionHeaderInfo m_transactionTokenInfo = new TransactionHeaderInfo(false);
        /// <summary>
        /// Gets the header bytes, construct from transaction information.
        /// Does NOT compute the checksum bytes.
        /// </summary>
        public byte[] Header
        {
            // Built anew on each read from the current address, event, message id and flags, so it
            // is not cached.
            get { return m_transactionTokenInfo.BuildTransactionHeader(this); }
        }

        public byte[] HeaderPattern
        {
            // The pattern depends only on address, event and message id, so a reply can be matched
            // to its request without the payload.
            get { return m_transactionTokenInfo.BuildTransactionAckPattern(this.Address, this.Event, this.MessageId); }
        }

        public bool IsHeaderPatternEqual(byte[] byArrToCheck)
        {
            return m_transactionTokenInfo.CheckAckPattern(this, byArrToCheck);
        }

        private byte[] m_byArrTransactionData;
        /// <summary>
        /// Gets the byte array that should be sended
        /// </summary>
        public byte[] Transaction
        {
            get { return m_byArrTransactionData; }
        }


        /// <summary>
        /// Gets the payload data byte array.
        /// Accessible for all usages.
        /// </summary>
        private byte[] m_byArrEventData = null;
        public byte[] PayloadData
        {
            get { return m_byArrEventData; }
        }
        /// <summary>
        /// Gets the block/node address byte value
        /// </summary>
        private ushort m_nAddr = 0;
        public ushort Address
        {
            get { return m_nAddr; }
        }

        public ushort Command
        {
            get { return this.Event; }
        }
        /// <summary>
        /// Gets the event value.
        /// </summary>
        private ushort m_nEvt = 0;
        public ushort Event
        {
            get { return m_nEvt; }
        }

        private ushort m_nMsgId = 0;
        /// <summary>
        /// Gets the unsigned short integer for derermine the request, asynchronous response, event.
        /// </summary>
        public ushort MessageId
        {
            get { return m_nMsgId; }
        }

        private sbyte m_sbRSSI = 0;
        /// <summary>
        /// Gets the RSSI of transmitting peer
        /// </summary>
        public sbyte RSSI
        {
            get { return m_sbRSSI; }
        }

        private byte m_btSOCI = 0xFF;
        /// <summary>
        /// Gets the SOCI state of transmitting peer
        /// </summary>
        public byte SOCI
        {
            get { return m_btSOCI; }
        }


        private byte m_btStatusFlags1 = 0x00;
        /// <summary>
        /// Gets the byte value for the stream status flag bits
        /// 0x01 -> Sensor connected and in working condition
        /// 0x02 -> Sensor validated
        /// 0x04 -> Event
        /// 0x08 -> Request
        /// 0x10 -> Response
        /// 0x20 -> Record stream active
        /// 0x40 -> Last stream message
        /// 0x80 -> Live stream active
        /// </summary>
        public byte StatusFlags1
        {
            get { return m_btStatusFlags1; }
        } 
        /// <summary>
        /// Gets true if peripheral/stream source is connected by the last check on server
        /// </summary>
        public bool SensorConnectedFlag
        {
            get { return TransferData.GetBitFromByte(StatusFlags1, 0); }
        }
        public bool SensorValidatedFlag
        {
            get { return TransferData.GetBitFromByte(StatusFlags1, 1); }
        }
        /// <summary>
        /// Gets true if a record stream send should arrive periodically
        /// </summary>
        public bool RecordStreamActiveFlag
        {
            get { return TransferData.GetBitFromByte(StatusFlags1, 5); }
        }
        public bool LastStreamMessageFlag
        {
            get { return TransferData.GetBitFromByte(StatusFlags1, 6); }
        }
        /// <summary>
        /// Gets true if a live stream send should arrive periodically
        /// </summary>
        public bool LiveStreamActiveFlag
        {
            get { return TransferData.GetBitFromByte(StatusFlags1, 7); }
        }

        private byte m_btStatusFlags2 = 0x00;
        /// <summary>
        /// Gets the status flags for OTA's or tasks
        /// </summary>
        public byte StatusFlags2
        {
            get { return m_btStatusFlags2; }
        }
        public bool ErrorFlag
        {
            get { return TransferData.GetBitFromByte(StatusFlags2, 0); }
        }

        private byte[] m_byArrReservedBytes = new byte[2];
        public byte[] ReservedBytes
        {
            get { return m_byArrReservedBytes; }
        }

        public bool IsEventTransaction
        {
            get { return TransferData.GetBitFromByte(StatusFlags1, 2); }
        }
        public bool IsRequestTransaction
        {
            get { return TransferData.GetBitFromByte(StatusFlags1, 3); }
        }
        public bool IsResponseTransaction
        {
            get { return TransferData.GetBitFromByte(StatusFlags1, 4); }
        }
        protected void SetEventTransactionFlag()
        {
            // Exactly one of the event, request and response bits is left set, so the type checks
            // never see two types at once.
            m_btStatusFlags1 = TransferData.SetBitInByte(StatusFlags1, 2, true);
            m_btStatusFlags1 = TransferData.SetBitInByte(StatusFlags1, 3, false);
            m_btStatusFlags1 = TransferData.SetBitInByte(StatusFlags1, 4, false);
        }
        private bool m_bCommunicationError = false;
        public bool IsCommunicationError
        {
            get { return m_bCommunicationError; }
        }

        private bool m_bCRC32Error = false;
        public bool IsCRC32Error
        {
            get { return m_bCRC32Error; }
        }

        private bool m_bValid = false;
        public bool IsValid
        {
            get { return m_bValid; }
        }


        /// <summary>
        /// Used to load transaction from raw byte array and access payload and infos transaction.
        /// </summary>
        /// <param name="byArrTransactionData"></param>
        public TransactionEvent(byte[] byArrTransactionData)
        {
            // Keeps the field defaults, so decoding expects little-endian order and a trailing
            // CRC32.
            m_bValid = Init(byArrTransactionData);
        }
        /// <summary>
        /// Used to load transaction from raw byte array with the given endianness and checksum usage.
        /// </summary>
        /// <param name="byArrTransactionData"></param>
        /// <param name="bCommunicationIsBigEndian"></param>
        /// <param name="bUseCRC32Checksum"></param>
        public TransactionEvent(byte[] byArrTransactionData, bool bCommunicationIsBigEndian = false, bool bUseCRC32Checksum = true)
        {
            m_bUseCRC32Checksum = bUseCRC32Checksum;
            m_bCommunicationIsBigEndian = bCommunicationIsBigEndian;
            m_transactionTokenInfo = new TransactionHeaderInfo(CommunicationIsBigEndian);

            // A null array leaves the object invalid but keeps the chosen endianness and checksum
            // mode.
            if (byArrTransactionData != null)
            {
                m_bValid = Init(byArrTransactionData);
            }
        }
        /// <summary>
        /// Used to create a transaction that can be send.
        /// </summary>
        /// <param name="addr"> Transaction Address/source</param>
        /// <param name="evt"> Transaction Command,Event,Error code, error code on response</param>
        /// <param name="msgId"> Transaction Message id  </param>
        /// <param name="byArrEventData"> Transaction Payload data  </param>
        /// <param name="bCommunicationIsBigEndian"></param>
        /// <param name="bUseCRC32Checksum"></param>
        public TransactionEvent(UInt16 addr, UInt16 evt, UInt16 msgId, byte[] byArrEventData = null, bool bCommunicationIsBigEndian = false, bool bUseCRC32Checksum = true)
        {
            m_bUseCRC32Checksum = bUseCRC32Checksum;
            m_bCommunicationIsBigEndian = bCommunicationIsBigEndian;
            m_transactionTokenInfo = new TransactionHeaderInfo(CommunicationIsBigEndian);


            m_nEvt = evt;
            m_nAddr = addr;
            m_nMsgId = msgId;
            // Flags must be set before the header is built, since the header is built from the
            // current flags.
            this.SetEventTransactionFlag();
            if (byArrEventData == null)
            {
                // A null payload becomes an empty array, so PayloadData is never null after this
                // constructor.
                byArrEventData = new byte[0];
            }
            m_byArrEventData = byArrEventData;

            byte[] byArr = null;
            if (this.PayloadData == null)
            {
                byArr = this.Header;
            }
            else
            {
                // Header plus payload. An empty payload gives a frame that is only the header.
                byArr = new byte[(this.m_transactionTokenInfo.HeaderByteLength + this.PayloadData.Length)];
                Buffer.BlockCopy(this.Header, 0, byArr, 0, this.Header.Length);
                Buffer.BlockCopy(this.PayloadData, 0, byArr, this.Header.Length, this.PayloadData.Length);
            }
            // CRC32 checksum
            if (UseCRC32Checksum)
            {
                byte[] tmp = new byte[byArr.Length + 4];
                System.Buffer.BlockCopy(byArr, 0, tmp, 0, byArr.Length);
                // The four extra bytes are filled with the CRC32 of everything before them. With a
                // 20-byte header and 3 payload bytes the frame is 27 bytes long.
                Force.Crc32.Crc32Algorithm.ComputeAndWriteToEnd(tmp);
                m_byArrTransactionData = tmp;
            }
            else
            {
                m_byArrTransactionData = byArr;
            }

        }

        /// <summary>
        /// Returns false, never throws, on null, short, bad-CRC, wrong-token or truncated input.
        /// The fields already read stay set.
        /// </summary>
        protected bool Init(byte[] byArrTransactionDataRaw)
        {
            try
            {
                if (byArrTransactionDataRaw == null)
                {
                    return false;
                }



                // Checksum
                byte[] byArr = null;
                if (UseCRC32Checksum)
                {
                    // A frame shorter than a checksum cannot be checked at all.
                    if (byArrTransactionDataRaw.Length < 4)
                    {
                        return false;
                    }
                    if (!Force.Crc32.Crc32Algorithm.IsValidWithCrcAtEnd(byArrTransactionDataRaw))
                    {
                        // Only this path marks a CRC error, so callers can tell corruption apart
                        // from a malformed frame.
                        m_bCRC32Error = true;
                        return false;
                    }
                    // The checksum is dropped from the stored data. Transaction then holds the
                    // header and payload without the CRC.
                    byArr = new byte[(byArrTransactionDataRaw.Length - 4)];
                    Buffer.BlockCopy(byArrTransactionDataRaw, 0, byArr, 0, byArr.Length);
                }
                else
                {
                    byArr = byArrTransactionDataRaw;
                }
                // Continue ...
                if (byArr.Length < m_transactionTokenInfo.HeaderByteLength ) // Header length 
                {
                    return false;
                }
                // < Start
                byte[] tokenFoundBytes = new byte[2] { byArr[this.m_transactionTokenInfo.TransactionTokenByteIndex], byArr[this.m_transactionTokenInfo.TransactionTokenByteIndex + 1] };
                // The first two bytes must match the fixed token. Anything else is taken as not
                // being a frame start.
                if (!m_transactionTokenInfo.TransactionToken.SequenceEqual(tokenFoundBytes))
                {
                    return false;
                }
                // Transaction
                m_nAddr = TransferData.ConvertBytesTo<UInt16>(byArr, this.m_transactionTokenInfo.HeaderAddrByteIndex, CommunicationIsBigEndian);
                m_nEvt = TransferData.ConvertBytesTo<UInt16>(byArr, this.m_transactionTokenInfo.HeaderCmdByteIndex, CommunicationIsBigEndian);
                m_nMsgId = TransferData.ConvertBytesTo<UInt16>(byArr, this.m_transactionTokenInfo.HeaderMsgIdByteIndex, CommunicationIsBigEndian);
                m_sbRSSI = (sbyte)byArr[this.m_transactionTokenInfo.HeaderRSSIByteIndex];
                m_btSOCI = byArr[this.m_transactionTokenInfo.HeaderSOCIByteIndex];
                m_btStatusFlags1 = byArr[this.m_transactionTokenInfo.HeaderStatusFlags1ByteIndex];
                m_btStatusFlags2 = byArr[this.m_transactionTokenInfo.HeaderStatusFlags2ByteIndex];
                // ReservedBytes
                m_byArrReservedBytes = new byte[this.m_transactionTokenInfo.HeaderResBytesLength];
                Buffer.BlockCopy(byArr, this.m_transactionTokenInfo.HeaderResBytesByteIndex, m_byArrReservedBytes, 0, this.m_transactionTokenInfo.HeaderResBytesLength);
                // Length Message data bytes
                int nDataLen = TransferData.ConvertBytesTo<UInt16>(byArr, this.m_transactionTokenInfo.HeaderLenByteIndex, CommunicationIsBigEndian);
                if (nDataLen > 0)
                {
                    // The declared length must fit in the bytes received. Extra bytes after the
                    // payload are accepted and kept in Transaction.
                    if (this.m_transactionTokenInfo.HeaderByteLength + nDataLen > byArr.Length)
                    {
                        return false;
                    }
                    m_byArrEventData = new byte[nDataLen];
                    Buffer.BlockCopy(byArr, this.m_transactionTokenInfo.HeaderByteLength, m_byArrEventData, 0, m_byArrEventData.Length);
                }
                else if (nDataLen == 0)
                {
                    m_byArrEventData = new byte[0];
                }
                // Communication error check by the ACK pattern
                if (this.m_transactionTokenInfo.CheckAckPattern(this.Address, CommunicationBase.CMD_ERRORCODE, this.MessageId, byArr))
                {
                    m_bCommunicationError = true;
                }
                else
                {
                    m_bCommunicationError = false;
                }

                m_byArrTransactionData = byArr;

                return true;
            }
            catch (Exception)
            {

            }
            // Reached only after an exception, for example an index outside a short array.
            return false;
        }

    }
}

using System;
using System.Linq;

using VisuPress.DataTransfer;

namespace FtdiCommunication
{
    /// <summary>
    /// Layout of the 20-byte transaction header and the helpers to build and check it:
    /// token(2) address(2) command(2) message id(2) RSSI(1) SOCI(1) status flags 1(1)
    /// status flags 2(1) reserved(6) data length(2). The payload and the optional CRC32 follow.
    /// Multi-byte values are written in the byte order given to the constructor; the token is fixed.
    /// </summary>
    public class TransactionHeaderInfo
    {
        private readonly bool m_bIsBigEndian;

        public TransactionHeaderInfo(bool bCommunicationIsBigEndian)
        {
            m_bIsBigEndian = bCommunicationIsBigEndian;
        }

        #region Layout

        /// <summary>
        /// Fixed start-of-frame marker.
        /// </summary>
        public byte[] TransactionToken { get; } = new byte[2] { 0xA5, 0x5A };

        public int TransactionTokenByteIndex { get { return 0; } }
        public int HeaderAddrByteIndex { get { return 2; } }
        public int HeaderCmdByteIndex { get { return 4; } }
        public int HeaderMsgIdByteIndex { get { return 6; } }
        public int HeaderRSSIByteIndex { get { return 8; } }
        public int HeaderSOCIByteIndex { get { return 9; } }
        public int HeaderStatusFlags1ByteIndex { get { return 10; } }
        public int HeaderStatusFlags2ByteIndex { get { return 11; } }
        public int HeaderResBytesByteIndex { get { return 12; } }
        public int HeaderResBytesLength { get { return 6; } }
        public int HeaderLenByteIndex { get { return 18; } }
        public int HeaderByteLength { get { return 20; } }

        /// <summary>
        /// The ACK pattern is the header up to and including the message id.
        /// </summary>
        public int AckPatternByteLength { get { return HeaderMsgIdByteIndex + 2; } }

        #endregion

        /// <summary>
        /// Builds the header of the given transaction from its current address, event, message id,
        /// RSSI, SOCI, flags, reserved bytes and payload length.
        /// </summary>
        public byte[] BuildTransactionHeader(TransactionEvent transaction)
        {
            byte[] header = new byte[HeaderByteLength];
            Buffer.BlockCopy(BuildTransactionAckPattern(transaction.Address, transaction.Event, transaction.MessageId), 0, header, 0, AckPatternByteLength);
            header[HeaderRSSIByteIndex] = unchecked((byte)transaction.RSSI);
            header[HeaderSOCIByteIndex] = transaction.SOCI;
            header[HeaderStatusFlags1ByteIndex] = transaction.StatusFlags1;
            header[HeaderStatusFlags2ByteIndex] = transaction.StatusFlags2;
            if (transaction.ReservedBytes != null)
            {
                Buffer.BlockCopy(transaction.ReservedBytes, 0, header, HeaderResBytesByteIndex, Math.Min(HeaderResBytesLength, transaction.ReservedBytes.Length));
            }
            ushort nLen = (ushort)(transaction.PayloadData == null ? 0 : transaction.PayloadData.Length);
            Buffer.BlockCopy(TransferData.ConvertToBytesFrom<ushort>(nLen, m_bIsBigEndian), 0, header, HeaderLenByteIndex, 2);
            return header;
        }

        /// <summary>
        /// Token, address, command and message id: enough to match a reply to its request.
        /// </summary>
        public byte[] BuildTransactionAckPattern(ushort addr, ushort cmd, ushort msgId)
        {
            byte[] pattern = new byte[AckPatternByteLength];
            Buffer.BlockCopy(TransactionToken, 0, pattern, TransactionTokenByteIndex, 2);
            Buffer.BlockCopy(TransferData.ConvertToBytesFrom<ushort>(addr, m_bIsBigEndian), 0, pattern, HeaderAddrByteIndex, 2);
            Buffer.BlockCopy(TransferData.ConvertToBytesFrom<ushort>(cmd, m_bIsBigEndian), 0, pattern, HeaderCmdByteIndex, 2);
            Buffer.BlockCopy(TransferData.ConvertToBytesFrom<ushort>(msgId, m_bIsBigEndian), 0, pattern, HeaderMsgIdByteIndex, 2);
            return pattern;
        }

        public bool CheckAckPattern(TransactionEvent transaction, byte[] byArrToCheck)
        {
            return CheckAckPattern(transaction.Address, transaction.Event, transaction.MessageId, byArrToCheck);
        }

        /// <summary>
        /// True when the given bytes start with the ACK pattern of address, command and message id.
        /// </summary>
        public bool CheckAckPattern(ushort addr, ushort cmd, ushort msgId, byte[] byArrToCheck)
        {
            if (byArrToCheck == null || byArrToCheck.Length < AckPatternByteLength)
                return false;
            byte[] pattern = BuildTransactionAckPattern(addr, cmd, msgId);
            return byArrToCheck.Take(AckPatternByteLength).SequenceEqual(pattern);
        }
    }
}

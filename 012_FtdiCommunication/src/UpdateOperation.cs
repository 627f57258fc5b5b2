using System;
using System.IO;
using VisuPress.DataTransfer;
using System.Diagnostics;
using Force.Crc32;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace FtdiCommunication
{
    /// <summary>
    /// Container for an update operation. A collection of these can be executed in a specified order.
    /// </summary>
    public class UpdateOperation
    {
        /// <summary>
        /// The Description texts are used for display, and EnumMember keeps the names stable in
        /// serialized data.
        /// </summary>
        [DataContract]
        public enum OperationState
        {
            [EnumMember]
            [Description("Waiting")]
            Waiting,
            [EnumMember]
            [Description("Processing")]
            Processing,
            [EnumMember]
            [Description("Done")]
            Done,
            [EnumMember]
            [Description("Failed")]
            Failed,
            [EnumMember]
            [Description("Canceled")]
            Canceled,
            [EnumMember]
            [Description("Avoided")]
            Avoided
        }

        private byte m_error = 0;
        /// <summary>
        /// The returned error code from the transaction
        /// </summary>
        public byte ErrorCode
        {
            get { return m_error; }
            set { m_error = value; }
        }

        private OperationState m_state = OperationState.Waiting;
        /// <summary>
        /// Operation states
        /// </summary>
        public OperationState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        // Members that get filled up after update parsing: PARSED

        private int m_index = -1;
        /// <summary>
        /// Id, unique for identifying UpdateOperations in logs
        /// </summary>
        public int Index
        {
            get { return m_index; }
            private set { m_index = value; }
        }

        private int m_order = -1;
        /// <summary>
        /// Update execution order
        /// </summary>
        public int Order
        {
            get { return m_order; }
            private set { m_order = value; }
        }

        private string m_binFile = null;
        /// <summary>
        /// Path to the binary file
        /// </summary>
        public string BinaryFile
        {
            get { return m_binFile; }
            private set { m_binFile = value; }
        }

        private long m_binSize = -1;
        /// <summary>
        /// Size of the binary file in bytes
        /// </summary>
        public long BinarySize
        {
            get { return m_binSize; }
            private set { m_binSize = value; }
        }

        private int m_address = -1;
        /// <summary>
        /// The target address for the update processing
        /// </summary>
        public int Address
        {
            get { return m_address; }
            set { m_address = value; }
        }


        private string m_targetId = null;
        /// <summary>
        /// The compatibility for this update operation
        /// </summary>
        public string TargetId
        {
            get { return m_targetId; }
            private set { m_targetId = value; }
        }

        private string m_version = null;
        /// <summary>
        /// The version for the binary
        /// </summary>
        public string Version
        {
            get { return m_version; }
            private set { m_version = value; }
        }

        private int m_AfterFinishDelay = -1;
        /// <summary>
        /// Milliseconds to wait after Finish request/response complete
        /// </summary>
        public int AfterFinishDelay
        {
            get { return m_AfterFinishDelay; }
            private set { m_AfterFinishDelay = value; }
        }

        private string m_more = null;
        /// <summary>
        /// Extra useful information that does not fit any other members
        /// E.g.: CRC32 of binary file
        /// Can be used for other Target ids to further select the binary file
        /// Can be used by the host to differenciate between different updates/shielded updates, checksum, encryption
        /// </summary>
        public string More
        {
            get { return m_more; }
            private set { m_more = value; }
        }

        // ---

        /// <summary>
        /// A helper for bad parsing and exception. Later checks this member with other members.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// Builds a readable description of the update operation.
        /// </summary>
        /// <returns></returns>
        public string GetInfoString(GetPageStringResourceDelegate getStringResouceHandler)
        {
            string sAddrStringForAddress = "Device";
            string sTargetStringForTargetId = "Component";
            bool bDefinedStringForAddress = false;
            bool bDefinedStringForTargetId = false;
            if (getStringResouceHandler != null)
            {
                // Looks for a resource key per address and per target. A null or empty result
                // falls back to the built-in text below.
                sAddrStringForAddress = getStringResouceHandler("UpdateInfoString_ADDRESS_" + Address.ToString());
                if (sAddrStringForAddress != null && sAddrStringForAddress != "")
                {
                    bDefinedStringForAddress = true;
                }
                sTargetStringForTargetId = getStringResouceHandler("UpdateInfoString_TARGET_" + TargetId);
                if (sTargetStringForTargetId != null && sTargetStringForTargetId != "")
                {
                    bDefinedStringForTargetId = true;
                }
            }
            if (!bDefinedStringForAddress)
            {
                // Master-slave devices
                if (Address == 0)
                {
                    sAddrStringForAddress = "Master Device";
                }
                else
                {
                    sAddrStringForAddress = "Client Device " + Address.ToString();
                }
            }
            if (!bDefinedStringForTargetId)
            {
                // Only the two known target ids get built-in names. Any other id with no resource
                // leaves the text as the handler returned it, or as "Component" when there is no
                // handler.
                if (TargetId == "Comm")
                {
                    sTargetStringForTargetId = "Communication";
                }
                else if (TargetId == "uC")
                {
                    sTargetStringForTargetId = "Microprocessor";
                }
            }
            return "(" + Index.ToString() + ") Update " + sAddrStringForAddress + ", " + sTargetStringForTargetId
                    + "," + Environment.NewLine + "Version: " + Version
                    + "," + Environment.NewLine + "(" + More + ")";
        }

        public string OperationalInfoString
        {
            get
            {
                if (IsInitialized)
                {
                    // Semicolon-separated key/value pairs for logging. An operation whose data
                    // failed validation gives an empty string.
                    return string.Format("Version;{0};Target;{1};FileSize;{2}", Version, TargetId, BinarySize.ToString());
                }
                return "";
            }
        }

        /// <summary>
        /// Non default constructor
        /// </summary>
        public UpdateOperation(int index, int order, string binFile, long binSize, int address, string targetId, string version, int afterFinishDelay, string more)
        {
            Index = index;
            Order = order;
            BinaryFile = binFile;
            BinarySize = binSize;
            Address = address;
            TargetId = targetId;
            Version = version;
            AfterFinishDelay = afterFinishDelay;
            More = more;
            // Checked once, here. Address and State have public setters and are not checked again
            // afterwards.
            IsInitialized = IsMemberDataValid();
        }

        /// <summary>
        /// Performs a semantic check and return ture if the operation has all member data in a valid range.
        /// </summary>
        private bool IsMemberDataValid()
        {
            // The Length >= 0 tests only add non-null checks, so an empty file path or version
            // passes. Only "Comm" and "uC" are accepted as targets, and the size must be positive.
            if (Index >= 0
                && Order >= 0
                && BinaryFile != null && BinaryFile.Length >= 0
                && BinarySize > 0
                && Address >= 0
                && TargetId != null && (TargetId == "Comm" || TargetId == "uC")
                && Version != null && Version.Length >= 0 && AfterFinishDelay >= 0
                && More != null
                )
            {
                return true;
            }
            return false;
        }

    }
}

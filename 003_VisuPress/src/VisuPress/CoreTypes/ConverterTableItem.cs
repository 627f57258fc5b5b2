using System;
using System.Linq;
using System.Text;



namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Serializes one field of the owning object into bytes.
    /// </summary>
    public delegate byte[] ToByteArray();
    /// <summary>
    /// Restores one field of the owning object from the bytes read.
    /// </summary>
    public delegate void ToObject(byte[] bytes);

    /// <summary>
    /// Binds a field name to a pair of conversion delegates. The CRC32 of the name is the id used
    /// to match stored bytes to this entry, so renaming an item makes records written under the old
    /// name unreadable for that field.
    /// </summary>
    public class ConverterTableItem
    {
        #region Private fields

        private string m_ItemName;
        private UInt32 m_ItemId;

        #endregion


        #region Constructors

        /// <summary>
        /// Constructor which takes a item name and the ToByteArray, ToObject delegates 
        /// as parameters and sets them.
        /// </summary>
        /// <param name="strItemName"></param>
        /// <param name="convertToByteArray"></param>
        /// <param name="convertToObject"></param>
        public ConverterTableItem(string strItemName, ToByteArray convertToByteArray, ToObject convertToObject)
        {
            ItemName = strItemName;
            // The id is a CRC32 of the ASCII bytes of the name. Any non-ASCII character in the
            // name is encoded as '?', so two names that differ only in such characters get the
            // same id.
            ItemId = Force.Crc32.Crc32Algorithm.Compute(StringToByteArray(ItemName));
            ConvertToByteArray = convertToByteArray;
            ConvertToObject = convertToObject;
        }

        #endregion

        #region Public properties

        public String ItemName
        {
            get { return m_ItemName; }
            // The id is computed once, in the constructor. Changing the name through this setter
            // does not recompute it.
            protected set { m_ItemName = value; }
        }

        public UInt32 ItemId
        {
            get { return m_ItemId; }
            protected set { m_ItemId = value; }
        }

        #endregion


        #region Private methods


        /// <summary>
        /// This method converts a string to a byte array (ASCII encoding).
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        private byte[] StringToByteArray(String strInput)
        {
            // This flag is always 0, so the reversal below never runs and the bytes keep their
            // string order.
            int TRANSFERDATALITTLEENDIAN = 0;
            byte[] bytReturn = new System.Text.ASCIIEncoding().GetBytes(strInput);
            if (TRANSFERDATALITTLEENDIAN != 0 && BitConverter.IsLittleEndian) { Array.Reverse(bytReturn); }
            return bytReturn;
        }
        #endregion




        
        #region Public fields

        /// <summary>
        /// Either delegate can be null. The "Id" entry has no writer, so it can only be read.
        /// </summary>
        public ToByteArray ConvertToByteArray;
        public ToObject ConvertToObject;

        #endregion
    }
}

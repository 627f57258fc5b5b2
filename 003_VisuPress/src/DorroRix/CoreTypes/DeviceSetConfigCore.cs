/*
 * Models one device set's configuration: a byte id, a GUID whose first 16 characters serve as
 * SSID, a label, an RGB colour, and a map from client number to client MAC address. Its property
 * setters and MAC add/remove methods raise PropertyChanged. New objects get a fresh GUID and
 * defaults from application settings in Init, and the copy constructor deep-copies the MAC map.
 * The whole state can be written to and read from a flat semicolon-separated name/value string,
 * while DataContract serialization covers only Version, Id and GUID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using VisuPress.DataTransfer;

namespace VisuPress.CoreTypes
{
    [DataContract(Name = "DeviceSetConfigCore")]
    public class DeviceSetConfigCore : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Init and copied by the copy constructor. A DataContract-deserialized object never
        /// runs Init, so it reports false.
        /// </summary>
        private bool m_bIsInitialized = false;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /* required property: Version
         */
        [DataMember(Name = "Version")]
        protected double m_Version = 0.0D;
        /* required property: m_id
         */
        [DataMember(Name = "Id")]
        protected byte m_id;
        /* required property: m_guid
         */
        [DataMember(Name = "GUID")]
        protected string m_guid;

        /// <summary>
        /// Red, Green and Blue are not data members, and OnDeserializing does not reset them, so
        /// after deserialization all three are zero.
        /// </summary>
        protected byte m_Red = 0;
        protected byte m_Blue = 0;

        /* optional properties:
         */
        private Dictionary<int, PhysicalAddress> m_dictClientMacAddressList = new Dictionary<int, PhysicalAddress>();
        protected string m_Label = "";
        protected byte m_Green = 128;

        public DeviceSetConfigCore()
        {
            Init();
        }
        public DeviceSetConfigCore(byte id)
        {
            Id = id;
            Init();
        }
        /// <summary>
        /// Gives a fresh GUID as 32 hex digits without dashes, takes Version and label from
        /// application settings and sets the colour to RGB 0,128,0. Fields are written directly, so
        /// no PropertyChanged events are raised. Id and the MAC map are left as they are.
        /// </summary>
        protected virtual void Init()
        {
            m_guid = GuidToSSIDString(Guid.NewGuid());
            m_Version = JalreVo.Properties.Settings.Default.DeviceSetConfigVersion;
            m_Label = JalreVo.Properties.Settings.Default.DeviceSetConfigDefaultLabel;
            m_Red = 0;
            m_Green = 128;
            m_Blue = 0;
            m_bIsInitialized = true;
        }
        /// <summary>
        /// DataContractSerializer runs no constructors or field initializers, so the label and MAC
        /// map, which are not data members, are set here to an empty string and an empty map before
        /// the members are read.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            m_Label = "";
            m_dictClientMacAddressList = new Dictionary<int, PhysicalAddress>();
        }
        public bool IsInitialized
        {
            get
            {
                return m_bIsInitialized;
            }
        }
        /// <summary>
        /// Each MAC address is rebuilt from its bytes, so the copy shares no PhysicalAddress with
        /// the source. IsInitialized is taken from the source rather than recomputed.
        /// </summary>
        public DeviceSetConfigCore(DeviceSetConfigCore other)                  // Copy Ctor
        {
            this.m_id = other.Id;
            this.m_guid = other.GUID;
            this.m_Version = other.Version;
            this.Label = other.Label;
            this.m_Red = other.Red;
            this.m_Green = other.Green;
            this.m_Blue = other.Blue;

            this.m_dictClientMacAddressList = new Dictionary<int, PhysicalAddress>();
            if (other.ClientMacAddresses != null && other.ClientMacAddresses.Count > 0)
            {
                foreach (KeyValuePair<int, PhysicalAddress> eachElement in other.ClientMacAddresses)
                {
                    this.m_dictClientMacAddressList.Add(eachElement.Key, new PhysicalAddress(eachElement.Value.GetAddressBytes()));
                }
            }
            this.m_bIsInitialized = other.IsInitialized;
        }

        /* for Report Generator
         */
        public DeviceSetConfigCore(string stringDictionary)
        {
            // Init supplies defaults for whatever the string omits, such as Version. IsInitialized
            // then reflects whether parsing succeeded, replacing the true that Init set.
            Init();
            m_bIsInitialized = SetFromStringDictionary(stringDictionary);
        }
        /// <summary>
        /// Produces the string that SetFromStringDictionary reads: name;value pairs for ID, SSID,
        /// TXT and RGB, then one MACn pair per client, with the trailing semicolon removed.
        /// Example: id 5, label "Left" and colour 0,128,0 give "ID;5;SSID;&lt;16
        /// chars&gt;;TXT;Left;RGB;008000". Client 1 with AA-BB-CC-DD-EE-FF adds
        /// ";MAC1;AA:BB:CC:DD:EE:FF".
        /// </summary>
        public string GetAsStringDictionary(string delimiter = ";")
        {
            int labelMaxLength = Label.Length;
            if (labelMaxLength > 32)
            {
                labelMaxLength = 32;
            }
            string strDictionary = "ID" + ";" + Id.ToString() + ";"
                                 + "SSID" + ";" + SSID + ";"
                                 + "TXT" + ";" + Label.Substring(0, labelMaxLength) + ";"        // allow max 32 chars, fill missing on decode
                                 + "RGB" + ";" + Red.ToString("X2") + Green.ToString("X2") + Blue.ToString("X2") + ";"
                                 + "";
            foreach (KeyValuePair<int, PhysicalAddress> eachElement in this.ClientMacAddresses)
            {
                string strMacField = "MAC" + eachElement.Key.ToString() + ";";
                string strMacAddr = "";
                // Clients holding null or the PhysicalAddress.None instance get no MACn entry, so
                // they are gone after a round trip through SetFromStringDictionary.
                if (eachElement.Value != null && eachElement.Value != PhysicalAddress.None)
                {
                    byte[] bytes = eachElement.Value.GetAddressBytes();
                    for (int idx = 0; idx < bytes.Length; ++idx)
                    {
                        // Bytes are written as two upper-case hex digits joined by colons;
                        // SetFromStringDictionary turns the colons back into dashes for parsing.
                        strMacAddr += bytes[idx].ToString("X2");
                        if (idx != bytes.Length - 1)
                        {
                            strMacAddr += ":";
                        }
                    }
                    strDictionary += strMacField + strMacAddr + ";";
                }
            }
            if (strDictionary.EndsWith(";"))
            {
                strDictionary = strDictionary.Remove(strDictionary.Length - 1, 1);
            }
            return strDictionary;
        }
        /// <summary>
        /// Returns true once the string was read, even if some entries were skipped. It returns
        /// false after calling Init for a null or empty string, or when an exception escapes. In
        /// that case, fields set before the failing entry keep their new values and the MAC map
        /// stays cleared.
        /// </summary>
        public bool SetFromStringDictionary(string stringDictionary)
        {
            try
            {
                if (stringDictionary == null || stringDictionary == "")
                {
                    Init();
                    return false;
                }
                // Empty entries are kept, so an empty value such as "TXT;;RGB" keeps every
                // later name/value pair in place.
                string[] strTokens = stringDictionary.Split(new string[] { ";" }, StringSplitOptions.None);
                if (strTokens == null || strTokens.Length == 0)
                {
                    Init();
                    return false;
                }
                // Existing clients are dropped before parsing. MAC entries are collected in
                // tempDict and merged only after all pairs were read.
                ClientMacAddresses.Clear();
                Dictionary<int, PhysicalAddress> tempDict = new Dictionary<int, PhysicalAddress>();
                // Tokens are read in pairs, with the name at an even index and the value after it.
                // A trailing name without a value is ignored, as are unknown names. Example:
                // "ID;3;TXT;;MAC0;" sets Id 3, an empty label and client 0 with
                // PhysicalAddress.None.
                for (int idxKey = 0; idxKey < strTokens.Length; idxKey += 2)
                {
                    int idxValue = idxKey + 1;
                    string stringName = strTokens[idxKey];
                    if (idxValue < strTokens.Length)
                    {
                        string stringValue = strTokens[idxValue];
                        switch (stringName)
                        {
                            case "ID":
                                // Convert.ToByte throws for text that is not a number from 0 to
                                // 255, which ends the whole call through the outer catch.
                                this.Id = Convert.ToByte(stringValue);
                                break;
                            case "SSID":
                                string subStr = stringValue;
                                // Only the first 16 characters are kept and stored as GUID, so the
                                // value read here equals the SSID that was written.
                                if (stringValue.Length > 16)
                                {
                                    subStr = stringValue.Substring(0, 16);
                                }
                                this.GUID = subStr;
                                break;
                            case "TXT":
                                this.Label = stringValue;
                                break;
                            case "RGB":
                                byte[] arrayRGB = TransferData.HexStringToByteArray(stringValue, false);
                                // Any result other than exactly three bytes leaves the colour
                                // unchanged.
                                if (arrayRGB.Length != 3)
                                {
                                    break;
                                }
                                this.Red = arrayRGB[0];
                                this.Green = arrayRGB[1];
                                this.Blue = arrayRGB[2];
                                break;
                            default:
                                if (stringName.IndexOf("MAC") == 0)
                                {
                                    try
                                    {
                                        int newId = -1;
                                        // The name must be "MAC" followed by a non-negative
                                        // integer, e.g. "MAC2". An empty value stores
                                        // PhysicalAddress.None, and colons become dashes before
                                        // PhysicalAddress.Parse.
                                        if (int.TryParse(stringName.Substring(3), out newId) && newId >= 0)
                                        {
                                            PhysicalAddress address = PhysicalAddress.None;
                                            if (stringValue != "")
                                            {
                                                stringValue = stringValue.ToUpper().Replace(":", "-");
                                                address = PhysicalAddress.Parse(stringValue);
                                            }
                                            // A repeated MAC number throws here and is logged by
                                            // the inner catch, so the first value wins and parsing
                                            // carries on.
                                            tempDict.Add(newId, address);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logging.Logger.LogException("SetFromStringDictionary(...): Exception while parsing MAC address: " + stringName + "=" + stringValue + "!", e);
                                    }
                                }
                                break;
                        }
                    }
                }
                // Clients are added in ascending number order, each raising a ClientMacAddresses
                // change.
                foreach (var eachElement in tempDict.OrderBy(i => i.Key))
                {
                    if (-1 == AddClientMacAddress(eachElement.Key, eachElement.Value))
                    {
                        Logging.Logger.LogError("SetFromStringDictionary(...): Error while adding MAC address: " + "MAC" + eachElement.Key.ToString() + "=" + eachElement.Value.ToString() + "!");
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logging.Logger.LogException("SetFromStringDictionary(...) failed!", e);
            }
            return false;
        }

        /* required properties:
         */
        public double Version
        {
            get
            {
                return m_Version;
            }
        }
        public byte Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
                NotifyPropertyChanged();
            }
        }
        /* SSID = after device initialization with SSID max. 16 chars, before device initialization: GUID containing "-"
         */
        public string GUID
        {
            get
            {
                return m_guid;
            }
            // Setting GUID also announces SSID, since SSID is derived from it.
            set
            {
                m_guid = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged("SSID");
            }
        }
        private string GuidToSSIDString(Guid guid)
        {
            return guid.ToString().Replace("{", "").Replace("}", "").Replace("-", "");
        }
        public string SSID
        {
            get
            {
                if (GUID.Length > 16)
                {
                    return GUID.Substring(0, 16);
                }
                return GUID;
            }
        }

        /// <summary>
        /// Returns the live map, so changes made directly on it raise no PropertyChanged event.
        /// </summary>
        public virtual Dictionary<int, PhysicalAddress> ClientMacAddresses
        {
            get
            {
                return m_dictClientMacAddressList;
            }
        }
        /// <summary>
        /// Inserts or replaces the address for a client number, storing PhysicalAddress.None for
        /// null. Returns the client number, or -1 if an exception was caught; the change event
        /// fires in both cases.
        /// </summary>
        public int AddClientMacAddress(int clientAddress, PhysicalAddress clientMacAddress)
        {
            try
            {
                if (clientMacAddress == null)
                {
                    clientMacAddress = PhysicalAddress.None;
                }
                if (ClientMacAddresses == null)
                {
                    m_dictClientMacAddressList = new Dictionary<int, PhysicalAddress>();
                }
                if (ClientMacAddresses.ContainsKey(clientAddress) == true)
                {
                    ClientMacAddresses[clientAddress] = clientMacAddress;
                }
                else
                {
                    ClientMacAddresses.Add(clientAddress, clientMacAddress);
                }
                return clientAddress;
            }
            catch (Exception e)
            {
                Logging.Logger.LogException("AddClientMacAddress(...) failed!", e);
            }
            finally
            {
                NotifyPropertyChanged("ClientMacAddresses");
            }
            return -1;
        }
        /// <summary>
        /// Removes only the first client whose address equals the given one by value, finding its
        /// key by position in the map. Returns true also when no client matches, and false for null
        /// or on an exception. A null argument returns before the try and raises no event.
        /// </summary>
        public bool RemoveClientMacAddress(PhysicalAddress clientMacAddress)
        {
            if (clientMacAddress == null)
            {
                return false;
            }
            try
            {
                int index = ClientMacAddresses.Values.ToList().IndexOf(clientMacAddress);
                if (index != -1)
                {
                    // ElementAt enumerates the map's pairs in the same order as Values, so the
                    // index found above points at the matching pair.
                    KeyValuePair<int, PhysicalAddress> eachElement = ClientMacAddresses.ElementAt(index);
                    return ClientMacAddresses.Remove(eachElement.Key);
                }
                return true;
            }
            catch (Exception e)
            {
                Logging.Logger.LogException("RemoveClientMacAddress(...) failed!", e);
            }
            finally
            {
                NotifyPropertyChanged("ClientMacAddresses");
            }
            return false;
        }
        /// <summary>
        /// Returns true when the client was removed or was already absent; the change event fires
        /// either way.
        /// </summary>
        public bool RemoveClientMacAddress(int clientAddress)
        {
            try
            {
                if (ClientMacAddresses.ContainsKey(clientAddress))
                {
                    return ClientMacAddresses.Remove(clientAddress);
                }
                return true;
            }
            catch (Exception e)
            {
                Logging.Logger.LogException("RemoveClientMacAddress(...) failed!", e);
            }
            finally
            {
                NotifyPropertyChanged("ClientMacAddresses");
            }
            return false;
        }
        public virtual string Label
        {
            get
            {
                return m_Label;
            }
            set
            {
                m_Label = value;
                NotifyPropertyChanged();
            }
        }
        public virtual byte Red
        {
            get
            {
                return m_Red;
            }
            set
            {
                m_Red = value;
                NotifyPropertyChanged();
            }
        }
        public virtual byte Green
        { get => m_Green;
            set
            {
                m_Green = value;
                NotifyPropertyChanged();
            }
        }
        public virtual byte Blue
        {
            get
            {
                return m_Blue;
            }
            set
            {
                m_Blue = value;
                NotifyPropertyChanged();
            }
        }
    }
}

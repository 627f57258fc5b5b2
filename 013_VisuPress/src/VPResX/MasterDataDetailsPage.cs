/*
 * Gives static, typed access to the customer details page's localized strings. One
 * ResourceManager, created on first use, reads the resource set embedded under this class's name.
 * Each property looks up one key in Culture every time it is read.
 */
namespace VPResX
{
    /// <summary>
    /// Texts of the customer details page.
    /// </summary>
    public static class MasterDataDetailsPage
    {
        /// <summary>
        /// Null until ResourceManager is first read. The getter creates it then and returns the
        /// same instance afterwards.
        /// </summary>
        private static global::System.Resources.ResourceManager s_ResourceManager;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the embedded resource's full name in this assembly. If
                // it does not, the first lookup throws MissingManifestResourceException.
                if (s_ResourceManager == null)
                    s_ResourceManager = new global::System.Resources.ResourceManager("VPResX.MasterDataDetailsPage", typeof(MasterDataDetailsPage).Assembly);
                return s_ResourceManager;
            }
        }

        /// <summary>
        /// When null, lookups use the current thread's UI culture. A new value applies to every
        /// later read, but these properties raise no change notice, so bound texts keep their old
        /// value until they are read again.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Each key is the property name exactly. Lookup is case-sensitive, and GetString returns
        /// null when no culture, not even the neutral one, holds the key.
        /// </summary>
        public static string AccountNumber_Label => ResourceManager.GetString("AccountNumber_Label", Culture);
        public static string Birthday_Label => ResourceManager.GetString("Birthday_Label", Culture);
        public static string CancelButton_Content => ResourceManager.GetString("CancelButton_Content", Culture);
        public static string City_Label => ResourceManager.GetString("City_Label", Culture);
        public static string EmailAddress_Label => ResourceManager.GetString("EmailAddress_Label", Culture);
        public static string FamilyName_Label => ResourceManager.GetString("FamilyName_Label", Culture);
        public static string GivenName_Label => ResourceManager.GetString("GivenName_Label", Culture);
        public static string MissingInputDialogText => ResourceManager.GetString("MissingInputDialogText", Culture);
        public static string MissingInputDialogTitle => ResourceManager.GetString("MissingInputDialogTitle", Culture);
        public static string PostalCode_Label => ResourceManager.GetString("PostalCode_Label", Culture);
        public static string Remarks_Label => ResourceManager.GetString("Remarks_Label", Culture);
        public static string SaveButton_Content => ResourceManager.GetString("SaveButton_Content", Culture);
        public static string SaveFailedDialogText => ResourceManager.GetString("SaveFailedDialogText", Culture);
        public static string SaveFailedDialogTitle => ResourceManager.GetString("SaveFailedDialogTitle", Culture);
        public static string Street_Label => ResourceManager.GetString("Street_Label", Culture);
        public static string Tags_Label => ResourceManager.GetString("Tags_Label", Culture);
        public static string TelephoneNumber_Label => ResourceManager.GetString("TelephoneNumber_Label", Culture);
    }
}

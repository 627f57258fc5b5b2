/*
 * Holds a server's account and password policy: a login-try limit, a minimum password length and
 * minimum counts of special characters, digits and capitals, two switches for continuous
 * characters, a password blacklist, a default administrator account, and an SQLCypherSecretKey
 * generated randomly for each new instance. Each property setter raises PropertyChanged. Edits
 * inside the blacklist are forwarded as PropertyChanged for "PasswordBlacklist", so bindings also
 * see items being added or removed. The copy constructor and CopyTo copy every value and give the
 * receiving object a blacklist collection of its own.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace VisuPress.Sources.Authentication
{
    public class ServerConfigModel : INotifyPropertyChanged
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's name, so the setters call this with no
        /// argument.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Constructors
        public ServerConfigModel()
        {
            // Removing before adding keeps the handler from being attached twice; removing a
            // handler that is not attached does nothing.
            PasswordBlacklist.CollectionChanged -= PasswordBlacklist_CollectionChanged;
            PasswordBlacklist.CollectionChanged += PasswordBlacklist_CollectionChanged;
        }

        /// <summary>
        /// The field initializers run here too, so a random key is generated first and then
        /// replaced by the source's key. The blacklist setter attaches the change handler to the
        /// copied collection.
        /// </summary>
        public ServerConfigModel(ServerConfigModel other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            LoginTryLimit = other.LoginTryLimit;
            MinimalPasswordLength = other.MinimalPasswordLength;
            MinimalCountOfSpecialCharInPassword = other.MinimalCountOfSpecialCharInPassword;
            MinimalCountOfNumbersInPassword = other.MinimalCountOfNumbersInPassword;
            MinimalCountOfCapitalLettersInPassword = other.MinimalCountOfCapitalLettersInPassword;
            AllowContinuousCharacters = other.AllowContinuousCharacters;
            AllowReversedContinuousCharacters = other.AllowReversedContinuousCharacters;
            // A new collection holding the same strings, so later edits to either blacklist do not
            // reach the other.
            PasswordBlacklist = new ObservableCollection<string>(other.PasswordBlacklist);
            DefaultAdministratorAccountId = other.DefaultAdministratorAccountId;
            DefaultAdministratorPassword = other.DefaultAdministratorPassword;
            SQLCypherSecretKey = other.SQLCypherSecretKey;
        }

        #endregion Constructors

        #region Methodes

        /// <summary>
        /// Every assignment goes through a setter, so the target raises PropertyChanged once for
        /// each of the 11 properties.
        /// </summary>
        public void CopyTo(ServerConfigModel target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            target.LoginTryLimit = LoginTryLimit;
            target.MinimalPasswordLength = MinimalPasswordLength;
            target.MinimalCountOfSpecialCharInPassword = MinimalCountOfSpecialCharInPassword;
            target.MinimalCountOfNumbersInPassword = MinimalCountOfNumbersInPassword;
            target.MinimalCountOfCapitalLettersInPassword = MinimalCountOfCapitalLettersInPassword;
            target.AllowContinuousCharacters = AllowContinuousCharacters;
            target.AllowReversedContinuousCharacters = AllowReversedContinuousCharacters;
            target.PasswordBlacklist = new ObservableCollection<string>(PasswordBlacklist);
            target.DefaultAdministratorAccountId = DefaultAdministratorAccountId;
            target.DefaultAdministratorPassword = DefaultAdministratorPassword;
            target.SQLCypherSecretKey = SQLCypherSecretKey;
        }

        /// <summary>
        /// Every add, remove, replace or reset in the list is reported as a change of the whole
        /// PasswordBlacklist property.
        /// </summary>
        private void PasswordBlacklist_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("PasswordBlacklist");
        }

        #endregion Methodes

        #region Properties
        /// <summary>
        /// 77 characters: 26 capitals, 15 symbols and brackets, 26 small letters and 10 digits. An
        /// index into this string picks each character of the generated key.
        /// </summary>
        private const string OneTimeTokenValidElements = "ABCDEFGHIJKLMNOPQRSTUVWXYZ_-#+$%!?.{}()[]abcdefghijklmnopqrstuvwxyz0123456789";

        private uint m_LoginTryLimit = 10;
        private uint m_MinimalPasswordLength = 8;
        private uint m_MinimalCountOfSpecialCharInPassword = 1;
        private uint m_MinimalCountOfNumbersInPassword = 1;
        private uint m_MinimalCountOfCapitalLettersInPassword = 1;
        private bool m_AllowContinuousCharacters;
        private bool m_AllowReversedContinuousCharacters;
        private ObservableCollection<string> m_PasswordBlacklist = new ObservableCollection<string>() { "password", "Password", "passwort", "Passwort" };
        private string m_DefaultAdministratorAccountId = "Admin";
        private string m_DefaultAdministratorPassword = "Admin.123";
        /// <summary>
        /// Runs on every construction, so each instance starts with a different 32-character value,
        /// or null if generation failed.
        /// </summary>
        private string m_SQLCypherSecretKey = CreateRandomizedStringAsPassword();

        public uint LoginTryLimit
        {
            get { return m_LoginTryLimit; }
            set { m_LoginTryLimit = value; NotifyPropertyChanged(); }
        }

        public uint MinimalPasswordLength
        {
            get { return m_MinimalPasswordLength; }
            set { m_MinimalPasswordLength = value; NotifyPropertyChanged(); }
        }

        public uint MinimalCountOfSpecialCharInPassword
        {
            get { return m_MinimalCountOfSpecialCharInPassword; }
            set { m_MinimalCountOfSpecialCharInPassword = value; NotifyPropertyChanged(); }
        }

        public uint MinimalCountOfNumbersInPassword
        {
            get { return m_MinimalCountOfNumbersInPassword; }
            set { m_MinimalCountOfNumbersInPassword = value; NotifyPropertyChanged(); }
        }

        public uint MinimalCountOfCapitalLettersInPassword
        {
            get { return m_MinimalCountOfCapitalLettersInPassword; }
            set { m_MinimalCountOfCapitalLettersInPassword = value; NotifyPropertyChanged(); }
        }

        public bool AllowContinuousCharacters
        {
            get { return m_AllowContinuousCharacters; }
            set { m_AllowContinuousCharacters = value; NotifyPropertyChanged(); }
        }

        public bool AllowReversedContinuousCharacters
        {
            get { return m_AllowReversedContinuousCharacters; }
            set { m_AllowReversedContinuousCharacters = value; NotifyPropertyChanged(); }
        }

        public ObservableCollection<string> PasswordBlacklist
        {
            get
            {
                return m_PasswordBlacklist;
            }
            set
            {
                // The field is assigned before the handler is attached, so a null value is stored
                // and the following line then throws NullReferenceException.
                m_PasswordBlacklist = value;
                m_PasswordBlacklist.CollectionChanged -= PasswordBlacklist_CollectionChanged;
                m_PasswordBlacklist.CollectionChanged += PasswordBlacklist_CollectionChanged;
                NotifyPropertyChanged();
            }
        }

        public string DefaultAdministratorAccountId
        {
            get { return m_DefaultAdministratorAccountId; }
            set { m_DefaultAdministratorAccountId = value; NotifyPropertyChanged(); }
        }

        public string DefaultAdministratorPassword
        {
            get { return m_DefaultAdministratorPassword; }
            set { m_DefaultAdministratorPassword = value; NotifyPropertyChanged(); }
        }

        public string SQLCypherSecretKey
        {
            get { return m_SQLCypherSecretKey; }
            set { m_SQLCypherSecretKey = value; NotifyPropertyChanged(); }
        }
        private static int OneTimeTokenLength { get; } = 32;

        /// <summary>
        /// Builds OneTimeTokenLength characters. Each character comes from 4 fresh random bytes
        /// read as a uint, taken modulo the alphabet length; for example 100 % 77 = 23 picks 'X'.
        /// Any exception is written to the console, and the method then returns null.
        /// </summary>
        private static string CreateRandomizedStringAsPassword()
        {
            try
            {
                StringBuilder stringBuilder = new StringBuilder(OneTimeTokenLength);

                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    byte[] buffer = new byte[4];
                    for (int i = 0; i < OneTimeTokenLength; i++)
                    {
                        rng.GetBytes(buffer);
                        uint randomValue = BitConverter.ToUInt32(buffer, 0);
                        stringBuilder.Append(OneTimeTokenValidElements[(int)(randomValue % (uint)OneTimeTokenValidElements.Length)]);
                    }
                }

                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine("CreateRandomizedStringAsPassword() failed unexpected!", ex);
            }

            return null;
        }
        #endregion Properties
    }
}

/*
 * Plain data object for an account: AccountId is the key and Password is required, beside a
 * display name, an optional email, a login-try counter and a Role that starts as "User". The copy
 * constructor and CopyTo carry the same six values between two instances.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VisuPress.Authentication
{
    /// <summary>
    /// Model for the user authentication provider
    /// </summary>
    public class UserModel
    {
        #region Constructors

        public UserModel()
        {
        }
        public UserModel(string accountId, string password)
        {
            AccountId = accountId;
            Password = password;
        }

        /// <summary>
        /// A null source throws ArgumentNullException instead of yielding an empty copy.
        /// </summary>
        public UserModel(UserModel other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            AccountId = other.AccountId;
            Username = other.Username;
            Password = other.Password;
            EmailAddress = other.EmailAddress;
            LoginTryCounter = other.LoginTryCounter;
            Role = other.Role;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Copies only onto an object that already has the same AccountId, so it updates one
        /// account and never re-keys another; a mismatch throws, and a null target throws
        /// NullReferenceException at the comparison.
        /// </summary>
        public void CopyTo(UserModel other)
        {
            if (other.AccountId != AccountId)
                throw new System.Exception("Primary key 'AccountId' does not match!");

            other.AccountId = AccountId;
            other.Username = Username;
            other.Password = Password;
            other.EmailAddress = EmailAddress;
            other.LoginTryCounter = LoginTryCounter;
            other.Role = Role;
        }
        #endregion Methods

        #region Properties

        [Key]
        public string AccountId { get; set; }

        [Required]
        public string Password { get; set; }

        /// <summary>
        /// Username - for display
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Optional email address
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Unsigned, so the count starts at zero and cannot go negative; nothing in this class
        /// changes it.
        /// </summary>
        public uint LoginTryCounter { get; set; }

        public string Role { get; set; } = "User";

        #endregion Properties
    }
}

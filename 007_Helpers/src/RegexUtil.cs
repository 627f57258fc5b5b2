using System.Text.RegularExpressions;

namespace Helpers
{
    /// <summary>
    /// Regular expressions shared by the file dialogs.
    /// </summary>
    public static class RegexUtil
    {
        /// <summary>
        /// Matches every character Windows does not allow in a file name (&lt; &gt; : " / \ | ? * and
        /// the control characters), so Replace(name, "") leaves a valid file name.
        /// </summary>
        public static readonly Regex RgxFilterInvalidFileName = new Regex("[<>:\"/\\\\|?*\\x00-\\x1F]", RegexOptions.Compiled);
    }
}

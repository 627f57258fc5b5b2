/*
 * Holds build constants: a short commit hash and a build description string.
 */
namespace Talmevio.GitInformation
{
    internal class HelpersGitInfo
    {
        public const string BuildHashShort = "8C6FFBE";
        public const string BuildDescription = "1.2.23.1";

        public HelpersGitInfo()
        {
        }
    }
}

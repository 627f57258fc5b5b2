/*
 * Exposes compile-time constants identifying the build's commit and version text.
 */
namespace Talmevio.GitInformation
{
    internal class TACKGitInfo
    {
        public const string BuildHashShort = "2E14E36";
        public const string BuildDescription = "1.1.4.0+";
    }
}

/*
 * String constants identifying the build. Being const, their values are embedded at each use site
 * at compile time.
 */
namespace Talmevio.GitInformation
{

    internal class VPPBaseGitInfo
    {
        public VPPBaseGitInfo() : base()
        {
        }

        public const string BuildHashShort = "26AB6ED";

        public const string BuildDescription = "1.0.13.0+";

    }
}

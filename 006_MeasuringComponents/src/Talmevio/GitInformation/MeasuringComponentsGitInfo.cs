/*
 * Two compile-time string constants: a short build hash and a build description.
 */
namespace Talmevio.GitInformation
{
    internal class MeasuringComponentsGitInfo
    {
        public const string BuildHashShort = "E4B8326";
        public const string BuildDescription = "1.7.5.0";
    }
}

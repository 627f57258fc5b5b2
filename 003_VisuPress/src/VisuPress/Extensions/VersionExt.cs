using System;

namespace VisuPress.Extensions
{
    /// <summary>
    /// Compares versions against patterns such as "3.3.*.*"; any error is logged and the result is
    /// false.
    /// </summary>
    public static class VersionExt
    {
        /// <summary>
        /// Validates whether the updated version is valid
        /// </summary>
        /// <param name="possibleHigherVersion">Full version ! Filling in '*' specifies that current version is always true for that place - '3.3.*.*'</param>
        /// <param name="includeCurrentVersion">Should the possiblehigher version also match when they are equal, otherwise continous update proces is not possible</param>
        /// <returns></returns>
        public static bool ValidateVersionUpdate(this Version currentVersion, string possibleHigherVersion, bool includeCurrentVersion = false)
        {
            bool result = false;

            try
            {
                // Get the leftbound levels of both versions
                int[] possibleUpdateVersion = new int[4] { int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue };
                // Missing or "*" parts become int.MaxValue, so those places never limit the match.
                // Example: "3.3" means 3.3.MaxValue.MaxValue. More than four parts throw, which
                // gives false.
                var possibleUpdatePartials = possibleHigherVersion.Split('.');
                for (int i = 0; i < possibleUpdatePartials.Length; i++)
                {
                    if (possibleUpdatePartials[i] != "*")
                        possibleUpdateVersion[i] = int.Parse(possibleUpdatePartials[i]);
                }

                // Compare versions - versionToCheck should be greater or equal than the current version
                if (includeCurrentVersion)
                    result = currentVersion <= new Version(possibleUpdateVersion[0], possibleUpdateVersion[1], possibleUpdateVersion[2], possibleUpdateVersion[3]);
                else
                    result = currentVersion < new Version(possibleUpdateVersion[0], possibleUpdateVersion[1], possibleUpdateVersion[2], possibleUpdateVersion[3]);
            }
            catch (Exception ex)
            {
                // A parse failure is only logged and leaves result as false.
                VisuPress.Logging.Logger.LogException("ValidateVersionUpdate() failed!", ex);
            }

            return result;
        }

        public static bool ValidateVersionMatch(this Version currentVersion, string versiontoCheckAgainst)
        {
            bool result = false;

            try
            {
                // Get the leftbound levels of both versions
                int[] currentVersionAr = new int[4] {
                                currentVersion.Major,
                                currentVersion.Minor,
                                currentVersion.Build,
                                currentVersion.Revision
                            };

                // Here "*" copies the current version's part, so that place always matches; parts
                // that are left out stay at int.MaxValue and never match.
                int[] upstreamVersion = new int[4] { int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue };
                var upstreamVersionPartials = versiontoCheckAgainst.Split('.');
                for (int i = 0; i < upstreamVersionPartials.Length; i++)
                {
                    if (upstreamVersionPartials[i] != "*")
                        upstreamVersion[i] = int.Parse(upstreamVersionPartials[i]);
                    else
                        upstreamVersion[i] = currentVersionAr[i];
                }

                // Compare versions - versionToCheck should be equal to current
                result = currentVersion == new Version(upstreamVersion[0], upstreamVersion[1], upstreamVersion[2], upstreamVersion[3]);
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("ValidateVersionMatch() failed!", ex);
            }

            return result;
        }
    }
}

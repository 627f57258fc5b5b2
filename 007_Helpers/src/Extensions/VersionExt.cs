/*
 * Compares a Version against a dotted version string in which any part may be the wildcard *.
 * ValidateVersionUpdate treats a wildcard or absent part as int.MaxValue, the highest possible
 * value, while ValidateVersionMatch replaces a wildcard with the current version's own part. Both
 * log and return false when parsing fails.
 */
using System;

namespace Helpers.Extensions
{
    public static class VersionExt
    {
        /// <summary>
        /// Checks if the current build version is lower then the 
        /// proposed (higher) version. Returns true if the current version is lower and
        /// an update is possible.
        /// </summary>
        /// <param name="currentVersion"></param>
        /// <param name="possibleHigherVersion"></param>
        public static bool ValidateVersionUpdate(this Version currentVersion, string possibleHigherVersion, bool includeCurrentVersion = false)
        {
            bool retVal = false;
            try
            {
                int[] higherVersionStrings = new int[4] { int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue };
                // A string with more than four parts or a non-numeric part throws, which the catch
                // turns into a false result.
                string[] versionstrings = possibleHigherVersion.Split('.');
                for (int i = 0; i < versionstrings.Length; i++)
                    if (versionstrings[i] != "*")
                        higherVersionStrings[i] = int.Parse(versionstrings[i]);
                // includeCurrentVersion switches between <= and <, so an equal version counts as
                // an update only when it is true.
                retVal = includeCurrentVersion ? currentVersion <= new Version(higherVersionStrings[0], higherVersionStrings[1], higherVersionStrings[2], higherVersionStrings[3]) : currentVersion < new Version(higherVersionStrings[0], higherVersionStrings[1], higherVersionStrings[2], higherVersionStrings[3]);
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("ValidateVersionUpdate() failed!", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Methods to compare current version against a given version, returns true if equal
        /// </summary>
        /// <param name="currentVersion"></param>
        /// <param name="versiontoCheckAgainst"></param>
        public static bool ValidateVersionMatch(this Version currentVersion, string versiontoCheckAgainst)
        {
            bool retVal = false;
            try
            {
                int[] currentVersionStrings = new int[4] { currentVersion.Major, currentVersion.Minor, currentVersion.Build, currentVersion.Revision };
                // Absent parts stay int.MaxValue and so never equal a real part; "1.2" does not
                // match 1.2.0.0.
                int[] versiontoCheckAgainstStrings = new int[4] { int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue };
                string[] versionstrings = versiontoCheckAgainst.Split('.');
                for (int i = 0; i < versionstrings.Length; i++)
                {
                    if (versionstrings[i] != "*")
                    {
                        versiontoCheckAgainstStrings[i] = int.Parse(versionstrings[i]);
                    }
                    else
                    {
                        versiontoCheckAgainstStrings[i] = currentVersionStrings[i];
                    }
                }
                retVal = currentVersion == new Version(versiontoCheckAgainstStrings[0], versiontoCheckAgainstStrings[1], versiontoCheckAgainstStrings[2], versiontoCheckAgainstStrings[3]);
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("ValidateVersionMatch() failed!", ex);
            }
            return retVal;
        }
    }
}

/*
 * Provides string extension methods for version checks. CheckMajorVersion accepts a version that
 * starts, case-insensitively, with any of the listed major prefixes, and an empty list always
 * yields false. IsNewerOrEqualVersion parses both strings with System.Version and compares them,
 * logging and returning false when parsing throws.
 */
using System;
using System.Collections.Generic;
using VisuPress.Logging;

namespace Helpers
{
    public static class VersionCheck
    {
        public static bool CheckMajorVersion(this string strVersionToCheck, List<string> lstCompatibleMajorVersions)
        {
            for (int i = 0; i < lstCompatibleMajorVersions.Count; i++)
            {
                string strCheckMajor = lstCompatibleMajorVersions[i];
                // The trailing dot stops "1" from matching "10.2": the prefix becomes "1.", so
                // "1.4" matches and "10.2" does not.
                if (!strCheckMajor.EndsWith("."))
                {
                    strCheckMajor = strCheckMajor + ".";
                }
                if (strVersionToCheck.ToLower().StartsWith(strCheckMajor.ToLower()) || strVersionToCheck.ToLower().StartsWith(strCheckMajor.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsNewerOrEqualVersion(this string strVersionToCheck, string strReferenceVersion)
        {
            try
            {
                Version version2Check = new Version(strVersionToCheck);
                Version versionRef = new Version(strReferenceVersion);
                // System.Version compares component by component as numbers, so "1.10" counts as
                // newer than "1.9".
                if (version2Check >= versionRef)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("IsNewerOrEqualVersion(...) failed! Could not parse version string!", ex);
            }
            return false;
        }
    }
}

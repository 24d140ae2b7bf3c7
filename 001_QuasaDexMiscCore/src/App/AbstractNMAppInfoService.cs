/*
 * Base for app info services: subclasses supply the app id and the raw version name and code, and
 * this class builds the display version string. It also answers version comparisons by passing the
 * version name, not the code, to VersionUtils.
 */
using System;

namespace QuasaDex.Misc.Core.App
{
    public abstract class AbstractNMAppInfoService : INMAppInfoService
    {
        public abstract string AppId { get; }

        public abstract string CurrentVersionName { get; }

        public abstract string CurrentVersionCode { get; }

        public string CurrentVersionString
        {
            get
            {
                // The code is appended only when it parses as a nonzero int. For example, name
                // "2.1" with code "57" gives "2.1 (57)". A code of "0", an empty code or "abc"
                // yields just the name.
                if (!string.IsNullOrEmpty(CurrentVersionCode))
                {
                    try
                    {
                        int currentVersionCode = int.Parse(CurrentVersionCode);

                        if (currentVersionCode != 0)
                        {
                            return string.Format("{0} ({1})", CurrentVersionName, currentVersionCode);
                        }
                    }
                    catch (FormatException)
                    {
                        // Ignore.
                    }
                }

                return CurrentVersionName;
            }
        }

        public bool IsVersionNewerComparedToCurrentVersion(string versionToCompare)
        {
            var currentVersion = this.CurrentVersionName;

            return VersionUtils.IsVersionNewerComparedToCurrentVersion(currentVersion, versionToCompare);
        }
    }
}

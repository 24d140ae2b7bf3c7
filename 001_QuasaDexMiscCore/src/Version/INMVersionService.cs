/*
 * Obsolete version contract; INMAppInfoService declares the same four version members plus AppId.
 */
using System;

namespace QuasaDex.Misc.Core.Version
{
    [Obsolete("This service has been superseded by the INMAppInfoService")]
    public interface INMVersionService
    {
        string CurrentVersionName { get; }
        string CurrentVersionCode { get; }

        string CurrentVersionString { get; }

        bool IsVersionNewerComparedToCurrentVersion(string versionToCompare);
    }
}

/*
 * Version service that forwards every member to the injected INMAppInfoService. The version name,
 * code, display string and comparison all come from that single source.
 */
using QuasaDex.Misc.Core.App;

namespace QuasaDex.Misc.Core.Version
{
    public class NMVersionService : INMVersionService
    {
        private readonly INMAppInfoService _appInfoService;

        public NMVersionService(INMAppInfoService appInfoService)
        {
            _appInfoService = appInfoService;
        }

        public string CurrentVersionName => _appInfoService.CurrentVersionName;

        public string CurrentVersionCode => _appInfoService.CurrentVersionCode;

        public string CurrentVersionString => _appInfoService.CurrentVersionString;

        public bool IsVersionNewerComparedToCurrentVersion(string versionToCompare)
        {
            return _appInfoService.IsVersionNewerComparedToCurrentVersion(versionToCompare);
        }
    }
}

/*
 * Copies a database bundled as an app resource into platform file storage under the fixed name
 * database.db, and reports whether that file already exists, so a caller can check first and copy
 * only when needed.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace ZendaTra.Core
{
    public class MoveBundledDatabaseToPlatformStorage : IMoveBundledDatabaseToPlatformStorage
    {
        private readonly IMvxFileStore _fileStore;
        private readonly IConfigurationService _configurationService;

        public MoveBundledDatabaseToPlatformStorage(IMvxFileStore fileStore, IConfigurationService configurationService)
        {
            _fileStore = fileStore;
            _configurationService = configurationService;
        }

        public bool ExistsDatabaseInStorage()
        {
            return _fileStore.Exists("database.db");
        }

        public void MoveBundledDatabaseToStorage()
        {
            var resourceLoader = Mvx.Resolve<MvvmCross.Platform.Platform.IMvxResourceLoader>();

            // The resource name comes from configuration while the target name is fixed; if the
            // resource is missing, nothing is written and no error is raised.
            if (resourceLoader.ResourceExists(_configurationService.DatabaseName))
            {
                resourceLoader.GetResourceStream(_configurationService.DatabaseName, readStream =>
                {
                    using (readStream)
                    {
                        using (var writeStream = _fileStore.OpenWrite("database.db"))
                        {
                            readStream.CopyTo(writeStream);
                        }
                    }
                });
            }
        }
    }
}

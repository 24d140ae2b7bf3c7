// Stand-in for MvvmCross 5's ResourceLoader plugin interface (not served here): the members this
// project calls; the platform part reads the app's bundled resources.
using System;
using System.IO;

namespace MvvmCross.Platform.Platform
{
    public interface IMvxResourceLoader
    {
        bool ResourceExists(string resourcePath);
        void GetResourceStream(string resourcePath, Action<Stream> streamAction);
    }
}

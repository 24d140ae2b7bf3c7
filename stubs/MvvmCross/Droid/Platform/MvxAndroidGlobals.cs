// Stand-in for MvvmCross 5's Android globals (not served here): the application context and the
// activity on top, as the setup registers them.
using Android.App;
using Android.Content;

namespace MvvmCross.Platform.Droid
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
    }
}

namespace MvvmCross.Platform.Droid.Platform
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

// Stand-in for the Android parts of the MvvmCross 5 plugins this app bootstraps (not served
// here): each X.Droid.Plugin registers its services on the Android stand-in when its loader runs.
using System;
using System.Globalization;
using System.IO;
using Android.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.Plugins;
using Newtonsoft.Json;

namespace MvvmCross.Plugins.Messenger.Droid
{
    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
    }
}

namespace MvvmCross.Plugins.File.Droid
{
    /// <summary>Files live under the app's files folder (Context.FilesDir).</summary>
    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore(Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.FilesDir.AbsolutePath));
    }
}

namespace MvvmCross.Plugins.Json
{
    /// <summary>Text serialization on Newtonsoft.Json; the setup registers it as the IMvxTextSerializer.</summary>
    public class MvxJsonConverter : IMvxTextSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture };

        public string SerializeObject(object toSerialise) => JsonConvert.SerializeObject(toSerialise, Settings);

        public T DeserializeObject<T>(string inputText) => JsonConvert.DeserializeObject<T>(inputText, Settings);
    }
}

namespace MvvmCross.Plugins.Json.Droid
{
    /// <summary>Nothing in the app resolves the plugin's converter; the setup already registers the text serializer.</summary>
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
        }
    }
}

namespace MvvmCross.Plugins.ResourceLoader.Droid
{
    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<IMvxResourceLoader>(new MvxAndroidResourceLoader());
    }

    /// <summary>Resources are the app's assets.</summary>
    public class MvxAndroidResourceLoader : IMvxResourceLoader
    {
        private static Android.Content.Res.AssetManager Assets => Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.Assets;

        public bool ResourceExists(string resourcePath)
        {
            try
            {
                using (Assets.Open(resourcePath))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }

        public void GetResourceStream(string resourcePath, Action<Stream> streamAction)
        {
            using (var stream = Assets.Open(resourcePath))
            {
                streamAction(stream);
            }
        }
    }
}

namespace MvvmCross.Plugins.WebBrowser.Droid
{
    /// <summary>Nothing in the app resolves the plugin's browser task.</summary>
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
        }
    }
}

namespace MvvmCross.Plugins.Sqlite.Droid
{
    /// <summary>Nothing in the app resolves the plugin's services (QuasaDex.Data.Sqlite opens its own connections).</summary>
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
        }
    }
}

namespace MvvmCross.Plugins.Color.Droid
{
    /// <summary>The app binds no colours through the plugin.</summary>
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
        }
    }
}

namespace MvvmCross.Plugins.Visibility
{
    /// <summary>"Visibility": true, a non-zero number, a non-empty text or any other object shows the view; false, 0, "" or null hides it (Gone).</summary>
    public class VisibilityValueConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IsVisible(value) ? ViewStates.Visible : ViewStates.Gone;
        }

        private static bool IsVisible(object value)
        {
            if (value == null)
            {
                return false;
            }
            if (value is bool)
            {
                return (bool)value;
            }
            if (value is string)
            {
                return ((string)value).Length > 0;
            }
            if (value is ViewStates)
            {
                return (ViewStates)value == ViewStates.Visible;
            }
            if (value is IConvertible && value.GetType().IsPrimitive)
            {
                return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
            }
            return true;
        }
    }
}

namespace MvvmCross.Plugins.Visibility.Droid
{
    /// <summary>The converters are found by the setup's value-converter scan; nothing to register.</summary>
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
        }
    }
}

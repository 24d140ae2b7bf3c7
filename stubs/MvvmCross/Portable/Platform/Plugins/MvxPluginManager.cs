// Stand-in for MvvmCross 5's plugin system (not served here). A plugin's portable loader
// `X.PluginLoader` has its platform adaption in the type `X.Droid.Plugin` (assembly `X.Droid`),
// which the manager creates and loads once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform.Plugins
{
    public interface IMvxPlugin
    {
        void Load();
    }

    public interface IMvxPluginLoader
    {
        void EnsureLoaded();
    }

    public interface IMvxPluginManager
    {
        void EnsurePlatformAdaptionLoaded<T>() where T : IMvxPluginLoader;
    }

    public class MvxPluginManager : IMvxPluginManager
    {
        private const string PlatformName = "Droid";

        private readonly HashSet<Type> _loaded = new HashSet<Type>();

        public void EnsurePlatformAdaptionLoaded<T>() where T : IMvxPluginLoader
        {
            lock (_loaded)
            {
                if (!_loaded.Add(typeof(T)))
                {
                    return;
                }
            }

            var pluginTypeName = typeof(T).Namespace + "." + PlatformName + ".Plugin";
            var pluginType = FindType(typeof(T).Namespace + "." + PlatformName, pluginTypeName);
            if (pluginType == null)
            {
                throw new InvalidOperationException("No platform adaption " + pluginTypeName + " for " + typeof(T).FullName);
            }
            ((IMvxPlugin)Activator.CreateInstance(pluginType)).Load();
        }

        private static Type FindType(string assemblyName, string typeName)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                                .Select(a => a.GetType(typeName, false))
                                .FirstOrDefault(t => t != null);
            if (type != null)
            {
                return type;
            }
            try
            {
                return Assembly.Load(new AssemblyName(assemblyName)).GetType(typeName, false);
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }
        }
    }

    /// <summary>Runs a plugin's loader when the setup finds this bootstrap action.</summary>
    public class MvxPluginBootstrapAction<TLoader> : IMvxBootstrapAction where TLoader : IMvxPluginLoader
    {
        public virtual void Run()
        {
            // The loader comes from its static Instance field, or from a new instance, and is run
            // at once, unlike MvvmCross 5, whose bootstrap action waits until an IMvxPluginManager
            // is registered and asks it to load the plugin.
            var field = typeof(TLoader).GetField("Instance", BindingFlags.Public | BindingFlags.Static);
            var loader = field != null ? (TLoader)field.GetValue(null) : Activator.CreateInstance<TLoader>();
            loader.EnsureLoaded();
        }
    }

    public interface IMvxBootstrapAction
    {
        void Run();
    }
}

// Stand-in for MvvmCross 5's Android setup (not served here), written from this app's Setup and
// NMAndroidSetup: the sequence that makes the container, the platform services, the plugins, the
// app, the binding and the views, run once per process from the splash screen.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Json;
using MvvmCross.Plugins.Visibility;

namespace MvvmCross.Droid.Platform
{
    public abstract class MvxAndroidSetup
    {
        private readonly Context _applicationContext;

        protected MvxAndroidSetup(Context applicationContext)
        {
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Runs the whole setup on the calling (main) thread: trace, a fresh container, platform
        /// services, plugins, the app, binding, views container, presenter and lifetime monitor.
        /// </summary>
        public virtual void Initialize()
        {
            // This stub runs every step in this one call on the caller's thread, whereas MvvmCross
            // splits setup into a primary and a secondary phase and, when started from a splash
            // screen, runs the secondary phase on a background thread.
            MvxTrace.Output = CreateDebugTrace();
            MvxIoCProvider.Initialize();
            var mainThread = SynchronizationContext.Current;

            Mvx.RegisterSingleton<IMvxAndroidGlobals>(new MvxAndroidGlobals(_applicationContext));
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidActivityTracker());
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxSynchronizationContextDispatcher(mainThread));
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            var serializer = new MvxJsonConverter();
            Mvx.RegisterSingleton<IMvxTextSerializer>(serializer);
            Mvx.RegisterSingleton<IMvxNavigationSerializer>(new MvxNavigationSerializer(serializer));
            Mvx.RegisterSingleton<IMvxMultipleViewModelCache>(new MvxMultipleViewModelCache());
            Mvx.RegisterSingleton<IMvxSavedStateConverter>(new MvxSavedStateConverter());
            InitializePlatformServices();

            Mvx.RegisterSingleton<IMvxPluginManager>(new MvxPluginManager());
            PerformBootstrapActions();

            var app = CreateApp();
            Mvx.RegisterSingleton(app);
            app.Initialize();

            var viewModelAssemblies = new[] { app.GetType().Assembly, GetType().Assembly }.Distinct().ToList();
            var typeFinder = new MvxViewModelTypeFinder(viewModelAssemblies);
            Mvx.RegisterSingleton<IMvxViewModelTypeFinder>(typeFinder);

            var converters = new MvxValueConverterLookup();
            foreach (var assembly in new[] { typeof(VisibilityValueConverter).Assembly }.Concat(viewModelAssemblies).Distinct())
            {
                converters.AddAll(assembly);
            }
            Mvx.RegisterSingleton<IMvxValueConverterLookup>(converters);
            var registry = new MvxTargetBindingFactoryRegistry();
            MvxAndroidTargetBindings.FillDefaults(registry);
            FillTargetFactories(registry);
            Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);

            var container = CreateViewsContainer(_applicationContext);
            foreach (var viewType in GetType().Assembly.CreatableTypes().Where(t => typeof(IMvxView).IsAssignableFrom(t)))
            {
                var viewModelType = typeFinder.FindTypeOrNull(viewType);
                if (viewModelType != null && container.GetViewType(viewModelType) == null)
                {
                    container.Add(viewModelType, viewType);
                }
            }
            Mvx.RegisterSingleton<IMvxViewsContainer>(container);
            Mvx.RegisterSingleton(container);

            var presenter = CreateViewPresenter();
            Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
            Mvx.RegisterSingleton(presenter);
            var dispatcher = new MvxViewDispatcher(presenter, mainThread);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);

            Mvx.RegisterSingleton<IMvxAndroidActivityLifetimeListener>(CreateLifetimeMonitor());
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual IMvxTrace CreateDebugTrace() => new MvxConsoleTrace();

        protected virtual void InitializePlatformServices()
        {
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected virtual IMvxAndroidViewsContainer CreateViewsContainer(Context applicationContext) => new MvxAndroidViewsContainer(applicationContext);

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter();

        protected virtual MvxAndroidLifetimeMonitor CreateLifetimeMonitor() => new MvxAndroidLifetimeMonitor();

        /// <summary>
        /// Runs every bootstrap action of the setup's assembly: MvvmCross's own plugins first (the
        /// Messenger before the rest, as others' plugins resolve it), then the others by name.
        /// </summary>
        private void PerformBootstrapActions()
        {
            var actions = GetType().Assembly.CreatableTypes()
                                   .Where(t => typeof(IMvxBootstrapAction).IsAssignableFrom(t))
                                   .OrderBy(t => BootstrapRank(t))
                                   .ThenBy(t => t.Name, StringComparer.Ordinal);
            foreach (var action in actions)
            {
                ((IMvxBootstrapAction)Activator.CreateInstance(action)).Run();
            }
        }

        private static int BootstrapRank(Type bootstrapType)
        {
            var type = bootstrapType;
            while (type != null && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(MvxPluginBootstrapAction<>)))
            {
                type = type.BaseType;
            }
            var loaderNamespace = type?.GetGenericArguments()[0].Namespace ?? "";
            return loaderNamespace == "MvvmCross.Plugins.Messenger" ? 0 : loaderNamespace.StartsWith("MvvmCross.Plugins.", StringComparison.Ordinal) ? 1 : 2;
        }
    }

    /// <summary>Runs the app's setup once per process (per Application object), on the main thread.</summary>
    public static class MvxAndroidSetupSingleton
    {
        private static readonly object Lock = new object();
        private static Context _initializedFor;

        public static void EnsureInitialized(Activity splashScreen)
        {
            var applicationContext = splashScreen.ApplicationContext ?? splashScreen;
            lock (Lock)
            {
                if (_initializedFor == applicationContext)
                {
                    return;
                }
                var setupType = FindSetupType(splashScreen.GetType().Assembly);
                var setup = (MvxAndroidSetup)Activator.CreateInstance(setupType, applicationContext);
                setup.Initialize();
                _initializedFor = applicationContext;
            }
        }

        private static Type FindSetupType(Assembly assembly)
        {
            var candidates = assembly.CreatableTypes().Where(t => typeof(MvxAndroidSetup).IsAssignableFrom(t)).ToList();
            // When no class is named Setup, this stub falls back to the first MvxAndroidSetup it
            // finds in the splash screen's assembly, whereas MvvmCross looks only for a class
            // named Setup.
            return candidates.FirstOrDefault(t => t.Name == "Setup") ?? candidates.FirstOrDefault()
                   ?? throw new MvxException("No Setup class (a MvxAndroidSetup with a (Context) constructor) in " + assembly.GetName().Name);
        }
    }

    public class MvxAndroidGlobals : IMvxAndroidGlobals
    {
        public MvxAndroidGlobals(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public Context ApplicationContext { get; }
    }

    public interface IMvxSavedStateConverter
    {
        void Write(Bundle bundle, IMvxBundle savedState);
    }

    /// <summary>Keeps a view model's saved state in the Android bundle as one serialized entry.</summary>
    public class MvxSavedStateConverter : IMvxSavedStateConverter
    {
        private const string ExtrasKey = "MvxSaveState";

        public void Write(Bundle bundle, IMvxBundle savedState)
        {
            if (savedState.Data.Count > 0)
            {
                bundle.PutString(ExtrasKey, Mvx.Resolve<IMvxTextSerializer>().SerializeObject(savedState.Data));
            }
        }
    }
}

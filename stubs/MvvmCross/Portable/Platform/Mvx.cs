// Stand-in for MvvmCross 5 (not served by the package registries here): the Mvx statics, written
// from the calls this project makes. They forward to the IoC container and the trace.
using System;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        private static MvxIoCProvider IocProvider => MvxIoCProvider.Instance;

        public static T Resolve<T>() where T : class => IocProvider.Resolve<T>();
        public static bool TryResolve<T>(out T resolved) where T : class => IocProvider.TryResolve(out resolved);

        public static void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => IocProvider.RegisterType(typeof(TFrom), typeof(TTo));
        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class => IocProvider.RegisterSingleton(typeof(TInterface), instance);
        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class => IocProvider.RegisterLazySingleton(typeof(TInterface), () => constructor());
        public static void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface => IocProvider.RegisterSingleton(typeof(TInterface), IocProvider.IocConstruct(typeof(TType)));
        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface => IocProvider.RegisterLazySingleton(typeof(TInterface), () => IocProvider.IocConstruct(typeof(TType)));
        public static T IocConstruct<T>() where T : class => (T)IocProvider.IocConstruct(typeof(T));
        public static object IocConstruct(Type type) => IocProvider.IocConstruct(type);

        public static void Trace(string format, params object[] args) => MvxTrace.Trace(format, args);
        public static void Warning(string format, params object[] args) => MvxTrace.Warning(format, args);
        public static void Error(string format, params object[] args) => MvxTrace.Error(format, args);
        public static void TaggedTrace(string tag, string format, params object[] args) => MvxTrace.TaggedTrace(tag, format, args);
        public static void TaggedWarning(string tag, string format, params object[] args) => MvxTrace.TaggedWarning(tag, format, args);
        public static void TaggedError(string tag, string format, params object[] args) => MvxTrace.TaggedError(tag, format, args);
    }
}
